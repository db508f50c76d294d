using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;


namespace CALVADOR.FrameWork
{
    /// <summary>
    /// 数据访问实体
    /// </summary>
    public  interface IRepository<T> where T : class, new()
    {
        /// <summary>
        /// This is the tracked set itself. Queries built on it are tracked unless AsNoTracking is
        /// applied.
        /// </summary>
        DbSet<T> Query { get; }

        /// <summary>
        /// 根据主键获取数据
        /// </summary>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        T FindById(params object[] keyValues);

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        int Remove(T t);

        /// <summary>
        /// 删除集合
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        int Remove(List<T> list);

        /// <summary>
        /// 条件删除
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        int Remove(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// 添加实体
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        T Insert(T t);

        /// <summary>
        /// 批量
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        int Insert(List<T> list);

        /// <summary>
        /// Marks t as new and saves it, returning the affected row count instead of the entity.
        /// </summary>
        int Save(T t);

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        int Update(T t);


        /// <summary>
        /// 执行SQL，执行事务命令
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        int ExecuteSqlCommand(string sql, params object[] parameters);


        /// <summary>
        /// 获取单个实体，不使用list.frist()
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        T GetSingle(string sql, params object[] parameters);

        /// <summary>
        /// Returns the first match or null. Unlike the SQL overload, the entity comes through the
        /// set and is tracked.
        /// </summary>
        T GetSingle(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// 获取多个实体，不使用list.where()
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        IEnumerable<T> GetMultiQuery(string sql, params object[] parameters);
    }
}
