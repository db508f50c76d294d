using System;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Routing;
using CALVADOR.FrameWork.Extensions;
using CALVADOR.Model;

namespace CALVADOR.Example
{
    /// <summary>
    /// 示例站点
    /// </summary>
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}", new { controller = "Message", action = "Grid" });
            DependencyResolver.SetResolver(new ServiceResolver());
            TurnOffInitialization();
        }

        /// <summary>
        /// 关闭各实体的数据库初始化（表由 schema.sql 建好），须在首次使用仓储之前调用
        /// </summary>
        public static void TurnOffInitialization()
        {
            foreach (var type in Assembly.Load("CALVADOR.Model").GetBaseClass().Where(t => t.IsSubclassOf(typeof(BaseEntity))))
                ((BaseEntity)Activator.CreateInstance(type)).Excute();
        }
    }
}
