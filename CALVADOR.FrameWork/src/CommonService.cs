/*
 * Runs SQL against the one database named by the "connection" connection string. Two methods fill
 * a DataTable or DataSet from query text, and one bulk-loads a DataTable into a table inside a
 * transaction, optionally emptying the table first. Each call opens and disposes its own
 * connection, so the only state shared between calls is the static connection string, read once
 * when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using CALVADOR.FrameWork.Cache;
using CALVADOR.FrameWork.Query;

namespace CALVADOR.FrameWork
{
    public class CommonService : ICommonService, IQuery
    {
        /// <summary>
        /// Sql连接语句
        /// </summary>
        private static readonly string connection = ConfigurationManager.ConnectionStrings["connection"].ConnectionString;

        #region ICommonService 成员

        /// <summary>
        /// Adapter 填充方式 -- 普通查询1
        /// </summary>
        /// <param name="sql">sql string</param>
        /// <returns></returns>
        public DataTable GetDataTable(string sql)
        {
            DataTable dt = new DataTable();
            using (var conn = new SqlConnection(connection))
            {
                try
                {
                    conn.Open();
                    // This adapter creates its own connection from the connection string, and Fill
                    // opens and closes it around the query.
                    SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sql, connection);
                    // Columns come from the query's result schema, so a query that returns no rows
                    // still leaves dt with columns and zero rows.
                    sqlDataAdapter.Fill(dt);
                    conn.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                }
            }
            return dt;
        }

        /// <summary>
        /// Adapter 填充方式 -- 普通查询2
        /// </summary>
        /// <param name="sql">sql string</param>
        /// <returns></returns>
        public DataSet GetDataSet(string sql)
        {
            DataSet ds = new DataSet();
            using (var conn = new SqlConnection(connection))
            {
                try
                {
                    conn.Open();
                    SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sql, connection);
                    // Each result set becomes its own table, named Table, Table1, Table2 and so
                    // on, in order.
                    sqlDataAdapter.Fill(ds);
                    conn.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// SqlBulkCopy 大量数据插入
        /// </summary>
        /// <param name="tableName">插入数据的表名</param>
        /// <param name="table">数据源</param>
        /// <param name="dic">列名映射,key： source列名 ，value:destination 列名</param>
        /// <param name="IsDelSource">是否删除原数据源</param>
        /// <returns></returns>
        public bool SqlBulkCopy(string tableName, DataTable table, Dictionary<string, string> dic = null, bool IsDelSource = false)
        {
            bool result = false;
            using (var conn = new SqlConnection(connection))
            {
                conn.Open();
                // The truncate and the copy share this transaction, so a failed copy also rolls
                // back the truncate and the table keeps its old rows.
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        //是否删除原来的数据
                        if (IsDelSource)
                        {
                            string del = string.Format("truncate table {0}", tableName);
                            SqlCommand del_cmd = new SqlCommand(del, conn, trans);
                            del_cmd.ExecuteNonQuery();
                        }
                        //执行数据导入
                        using (var sqlbulkcopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.KeepIdentity, trans))
                        {
                            //列映射定义数据源中的列和目标表中的列之间的关系
                            if (dic != null)
                            {
                                // Without mappings, columns are matched by ordinal position; once
                                // any mapping is added, only mapped columns are copied.
                                foreach (var item in dic)
                                {
                                    sqlbulkcopy.ColumnMappings.Add(item.Key, item.Value);
                                }
                            }
                            sqlbulkcopy.BulkCopyTimeout = 600;
                            // One batch holds every row; with an empty table this is 0, which
                            // SqlBulkCopy also treats as a single batch.
                            sqlbulkcopy.BatchSize = table.Rows.Count;
                            //服务器上目标表的名称
                            sqlbulkcopy.DestinationTableName = tableName;                         
                            //将数据写到服务器
                            sqlbulkcopy.WriteToServer(table);
                            //提交事务
                            trans.Commit();

                            result = true;
                        }                      
                    }
                    catch
                    {
                        // Any failure, including a null table, is reported only by the false
                        // return; the exception itself is not passed on.
                        result = false;
                        trans.Rollback();
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                            conn.Close();

                        if (trans != null)
                            trans.Dispose();
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
