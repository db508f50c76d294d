using System.Collections.Generic;

namespace CALVADOR.FrameWork.Query
{
    /// <summary>
    /// Grid request state. pageIndex counts from 1. A null dicOrder means no secondary sorting.
    /// </summary>
    public class GridAction
    {
        /// <summary>
        /// 当前显示页
        /// </summary>
        public int pageIndex { get; set; }
        /// <summary>
        /// 每页显示条数
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 排序的字段
        /// </summary>
        public string orderName { get; set; }
        /// <summary>
        /// 排序方式
        /// </summary>
        public string orderType { get; set; }
        /// <summary>
        /// 查询参数
        /// </summary>
        public List<FilterField> filters { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public Dictionary<string, string> dicOrder { get; set; }


        public GridAction() 
        {
            // Starts empty so the search service can call Any() without a null check.
            this.filters = new List<FilterField>();
        }
 
    }
}
