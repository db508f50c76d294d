using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using CALVADOR.FrameWork;
using CALVADOR.FrameWork.Query;

namespace CALVADOR.Example
{
    /// <summary>
    /// 依赖解析：IRepository&lt;T&gt; 由 Repository&lt;T&gt; 回答，ISearchService 由 SearchService，
    /// ICommonService 由 CommonService；其余交回 MVC 的默认做法
    /// </summary>
    public class ServiceResolver : IDependencyResolver
    {
        public object GetService(Type serviceType)
        {
            if (serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(IRepository<>))
                return Activator.CreateInstance(typeof(Repository<>).MakeGenericType(serviceType.GetGenericArguments()));
            if (serviceType == typeof(ISearchService))
                return new SearchService();
            if (serviceType == typeof(ICommonService))
                return new CommonService();
            return null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return Enumerable.Empty<object>();
        }
    }
}
