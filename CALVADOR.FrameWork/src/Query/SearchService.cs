/*
 * Builds Entity Framework grid queries from a GridAction. Each method resolves IRepository<T>
 * through the MVC DependencyResolver, starts from a no-tracking query and adds the predicate built
 * from the filters. Search then orders and pages, ExtensionSearch orders without paging, and Count
 * returns the filtered but unordered, unpaged query for the caller to count. No SQL runs here;
 * each returned IQueryable runs when it is enumerated.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using CALVADOR.FrameWork.Query;

namespace CALVADOR.FrameWork.Query
{
    public class SearchService:ISearchService
    {

        public IQueryable<T> Search<T>(GridAction filterAction) where T : class, new()
        {
            if (filterAction == null)
                throw new ArgumentNullException("filterAction is null");

            var repository = DependencyResolver.Current.GetService<IRepository<T>>();

            if (repository == null)
                throw new ArgumentNullException("repository is null");

            // AsNoTracking leaves the returned entities unattached, so edits to them are not saved
            // through this repository's context.
            IQueryable<T> query = repository.Query.AsNoTracking();


            // This assumes filters is not null; GridAction's constructor starts it as an empty
            // list.
            if (filterAction.filters.Any())
            {

                var predicate = filterAction.CommandFunc<T>();


                // CommandFunc may return null, and then no Where clause is added.
                if (predicate != null)
                    query = query.Where(predicate);
            }
            // The primary order has to come first, because each CommandThenOrder adds a secondary
            // key to the ordering already applied.
            query = query.CommandOrder<T>(filterAction.orderName, filterAction.orderType);

            if (filterAction.dicOrder != null)
            {
                foreach (var item in filterAction.dicOrder)
                {
                    // Each dictionary entry is a field name and an order type, applied in the
                    // dictionary's enumeration order.
                    query = query.CommandThenOrder(item.Key, item.Value);
                }
            }

            // pageIndex counts from 1: with pageIndex 3 and pageSize 20, skip is 40 and rows 41 to
            // 60 are returned.
            int skip = (filterAction.pageIndex - 1) * filterAction.pageSize;
            return query.Skip(skip).Take(filterAction.pageSize);

        }



        public IQueryable<T> Count<T>(GridAction filterAction) where T : class, new()
        {
            if (filterAction == null)
                throw new ArgumentNullException("filterAction is null");

            var repository = DependencyResolver.Current.GetService<IRepository<T>>();

            if (repository == null)
                throw new ArgumentNullException("repository is null");

            IQueryable<T> query = repository.Query.AsNoTracking();

            if (filterAction.filters.Any())
            {

                var predicate = filterAction.CommandFunc<T>();


                if (predicate != null)
                    query = query.Where(predicate);

            }

            // Skipping ordering and paging here means the caller's Count() counts every filtered
            // row, not just one page.
            return query;
        }




        public IQueryable<T> ExtensionSearch<T>(GridAction filterAction) where T : class, new()
        {
            if (filterAction == null)
                throw new ArgumentNullException("filterAction is null");

            var repository = DependencyResolver.Current.GetService<IRepository<T>>();

            if (repository == null)
                throw new ArgumentNullException("repository is null");

            IQueryable<T> query = repository.Query.AsNoTracking();

            if (filterAction.filters.Any())
            {

                var predicate = filterAction.CommandFunc<T>();


                if (predicate != null)
                    query = query.Where(predicate);

            }

            query = query.CommandOrder<T>(filterAction.orderName, filterAction.orderType);
            if (filterAction.dicOrder != null)
            {
                foreach (var item in filterAction.dicOrder)
                {
                    query = query.CommandThenOrder(item.Key, item.Value);
                }
            }
            // This has the same filters and ordering as Search, but the caller pages or
            // materializes the result.
            return query;

        }
    }
}
