/*
 * A generic Entity Framework DbContext that also serves as the repository for one entity type T.
 * Query caches the DbSet. Each write sets entity state and calls SaveChanges at once, so every
 * call is its own save. Raw SQL goes through Database. When the model is built, entity
 * configuration classes are loaded from the CALVADOR.Model assembly and table-name pluralization
 * is turned off.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Data.Entity.Validation;
using CALVADOR.FrameWork.Extensions;
using System.Reflection;

namespace CALVADOR.FrameWork
{
    public class Repository<T> : DbContext, IRepository<T> where T : class, new()
    {
        private DbSet<T> _dbSet;
        /// <summary>
        /// This static is read once for each closed generic type. If there is no "connection"
        /// entry, ConnectionStrings returns null and the type initializer throws.
        /// </summary>
        private static readonly string connection = System.Configuration.ConfigurationManager.ConnectionStrings["connection"].ConnectionString;


        public Repository()
            : base(connection)
        {

        }

        public DbSet<T> Query
        {
            get
            {
                if (_dbSet == null)
                    _dbSet = base.Set<T>();
                return _dbSet;
            }
        }

        /// <summary>
        /// 根据主键获取一条记录
        /// </summary>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public T FindById(params object[] keyValues)
        {
            // Find looks in the context's tracked entities before it queries the database. Key
            // values must follow the key's column order, and it returns null when nothing matches.
            return Query.Find(keyValues);
        }

        /// <summary>
        /// 删除（必须包含主键）
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public int Remove(T t)
        {

            return TryCatch(() =>
            {
                // Setting Deleted attaches a detached entity, so t must carry its key values;
                // Remove then works on an entity that is already tracked.
                Entry<T>(t).State = EntityState.Deleted;
                Query.Remove(t);
                return SaveChanges();
            });

        }

        /// <summary>
        /// 删除集合（必须包含主键）
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public int Remove(List<T> list)
        {

            return TryCatch(() =>
            {
                // Setting Deleted attaches a detached item, so each item must carry its key values.
                list.ForEach(item => Entry<T>(item).State = EntityState.Deleted);
                return SaveChanges();
            });
        }

        /// <summary>
        /// 条件删除（程序执行时，先查询，然后删除，可能效率不高）
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public int Remove(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            return TryCatch(() =>
            {
                // Matching rows are loaded first and each one is then deleted, so a predicate that
                // matches nothing saves nothing and returns 0.
                Query.Where(predicate).ToList().ForEach(item => Query.Remove(item));
                return SaveChanges();
            });
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public T Insert(T t)
        {

            return TryCatch(() =>
            {
                // After SaveChanges, store-generated keys are filled in on the returned entity.
                Entry<T>(t).State = EntityState.Added;
                T entity = Query.Add(t);
                SaveChanges();
                return entity;
            });

        }

        /// <summary>
        /// 批量添加
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public int Insert(List<T> list)
        {

            // With automatic change detection off, each Add skips a full DetectChanges scan; the
            // finally block turns it back on even if SaveChanges throws.
            Configuration.AutoDetectChangesEnabled = false;
            list.ForEach(item =>
            {
                Query.Add(item);
            });
            try
            {
                // One SaveChanges covers the whole list, so all the inserts succeed or fail
                // together.
                return SaveChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Configuration.AutoDetectChangesEnabled = true;
            }

        }

        public int Save(T t)
        {

            return TryCatch(() =>
            {
                // Works like Insert(T), except it returns SaveChanges' count of written entries
                // instead of the entity.
                Entry<T>(t).State = EntityState.Added;
                Query.Add(t);
                return SaveChanges();
            });

        }

        public int Update(T t)
        {
            return TryCatch(() =>
            {
                // Marking t modified attaches it when this context did not load it, and writes all
                // of its properties.
                Entry<T>(t).State = EntityState.Modified;
                return SaveChanges();
            });
        }


        public int ExecuteSqlCommand(string sql, params object[] parameters)
        {
            return TryCatch(() =>
            {
                // Returns the number of rows affected. Parameters may be DbParameter objects or
                // values for {0}-style placeholders.
                return Database.ExecuteSqlCommand(sql, parameters);
            });

        }

        public T GetSingle(string sql, params object[] parameters)
        {
            // SqlQuery maps result columns to T's properties by name, and the entities it returns
            // are not tracked. FirstOrDefault returns null when there are no rows.
            return base.Database.SqlQuery<T>(sql, parameters).FirstOrDefault();
        }

        public T GetSingle(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            return Query.FirstOrDefault(predicate);
        }

        public IEnumerable<T> GetMultiQuery(string sql, params object[] parameters)
        {
            // The result is deferred: the SQL runs on each enumeration, and the context must still
            // be alive at that point.
            return base.Database.SqlQuery<T>(sql, parameters);
        }

        private T TryCatch(Func<T> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private int TryCatch(Func<int> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (DbEntityValidationException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // CALVADOR.Model must be loadable by name at runtime.
            Assembly assembly = Assembly.Load("CALVADOR.Model");
            // GainGeneric keeps only types with a generic base, so GetGenericTypeDefinition cannot
            // throw here; then only direct EntityTypeConfiguration<> subclasses are kept.
            var configurationTypes = assembly.GainGeneric().Where(g => g.BaseType.GetGenericTypeDefinition() == typeof(System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<>));
            foreach (var configurationType in configurationTypes)
            {
                // dynamic lets the matching Add<TEntity> overload be chosen at runtime. Each
                // configuration type needs a public parameterless constructor.
                dynamic configurationInstance = Activator.CreateInstance(configurationType);
                modelBuilder.Configurations.Add(configurationInstance);
            }
            // With pluralization removed, entity Order maps to table Order, not Orders.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
            base.OnModelCreating(modelBuilder);
        }
    }
}
