using System.Collections.Generic;
using System.Data;

namespace CALVADOR.FrameWork
{
    /// <summary>
    /// Adds raw SQL and bulk copy to IQuery. GetDataTable and GetDataSet take only a SQL string.
    /// SqlBulkCopy's map and IsDelSource default to null and false.
    /// </summary>
    public interface ICommonService:CALVADOR.FrameWork.Query.IQuery
    {
        /// <summary>
        /// 是否从数据库中得到DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        DataTable GetDataTable(string sql);
        /// <summary>
        /// 是否从数据库中得到DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        DataSet GetDataSet(string sql);
        /// <summary>
        /// 批量复制
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="table"></param>
        /// <param name="dic"></param>
        /// <param name="IsDelSource"></param>
        /// <returns></returns>
        bool SqlBulkCopy(string tableName, DataTable table, Dictionary<string, string> dic = null, bool IsDelSource = false);
    }
}
