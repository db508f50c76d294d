using System.Linq;
using System.Linq.Expressions;

namespace CALVADOR.FrameWork.Query
{
    /// <summary>
    /// 查询
    /// </summary>
    public interface ISearchService:IQuery
    {
        /// <summary>
        /// 查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filterAction"></param>
        /// <returns></returns>
        IQueryable<T> Search<T>(GridAction filterAction) where T : class, new();


        /// <summary>
        /// 扩充方法，得到 IQueryable<T>
        /// </summary>
        /// <param name="filterAction"></param>
        /// <returns></returns>
        IQueryable<T> ExtensionSearch<T>(GridAction filterAction) where T : class, new();

        /// <summary>
        /// Returns the filtered query without ordering or paging. The caller does the counting, so
        /// the total covers all matches.
        /// </summary>
        IQueryable<T> Count<T>(GridAction filterAction) where T : class, new();
    }
}
