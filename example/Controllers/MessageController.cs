using System;
using System.Linq;
using System.Web.Mvc;
using CALVADOR.FrameWork;
using CALVADOR.FrameWork.Query;
using CALVADOR.Model.Entity;

namespace CALVADOR.Example.Controllers
{
    /// <summary>
    /// 访客留言
    /// </summary>
    public class MessageController : Controller
    {
        private readonly IRepository<MessageEntity> repository = DependencyResolver.Current.GetService<IRepository<MessageEntity>>();
        private readonly ISearchService searchService = DependencyResolver.Current.GetService<ISearchService>();

        /// <summary>
        /// 添加留言，返回保存后的留言
        /// </summary>
        [HttpPost]
        public ActionResult Add(string content)
        {
            var message = repository.Insert(new MessageEntity { Content = content, IP = IpHelper.GetUserIp(), CreateTime = DateTime.Now });
            return Json(message);
        }

        /// <summary>
        /// 留言表格（jQuery EasyUI datagrid）：page、rows、sort、order、filter
        /// </summary>
        [FilterAction]
        public ActionResult Grid(GridAction filterAction)
        {
            return Json(new
            {
                total = searchService.Count<MessageEntity>(filterAction).Count(),
                rows = searchService.Search<MessageEntity>(filterAction).ToList()
            }, JsonRequestBehavior.AllowGet);
        }
    }
}
