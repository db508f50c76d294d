/*
 * Tests CommonService's ADO.NET helpers and SearchService's grid queries against the database.
 * SearchService gets its repository through the MVC DependencyResolver, so tests set the Example
 * site's ServiceResolver first. The last test swaps in a resolver that returns null. Rows are
 * tagged or keyed so assertions see only their own data, except in the bulk-copy tests, which
 * replace the whole Product table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Mvc;
using CALVADOR.Example;
using CALVADOR.FrameWork;
using CALVADOR.FrameWork.Query;
using CALVADOR.Model.Entity;
using Xunit;

namespace CALVADOR.Tests
{
    /// <summary>
    /// CommonService 与 SearchService 通过 SQL Server 替身，SearchService 经示例站点的依赖解析取得仓储
    /// </summary>
    [Collection("database")]
    public class ServiceTests
    {
        [Fact]
        public void GetDataTable_and_GetDataSet_give_typed_columns_and_the_selected_rows()
        {
            string title = "table" + Guid.NewGuid().ToString("N").Substring(0, 8);
            new Repository<NewEntity>().Insert(new NewEntity { Title = title, TypeId = 7, IsTop = true, CreateTime = new DateTime(2024, 2, 3, 4, 5, 6) });
            var service = new CommonService();

            var table = service.GetDataTable("SELECT Id, Title, CreateTime, IsTop FROM ZH_New WHERE Title = '" + title + "'");
            // Column types follow the SQL column types: int, string, DateTime and bool.
            Assert.Equal(new[] { typeof(int), typeof(string), typeof(DateTime), typeof(bool) }, table.Columns.Cast<DataColumn>().Select(c => c.DataType));
            // Skip(1) drops the generated Id, whose value the test does not know.
            Assert.Equal(new object[] { title, new DateTime(2024, 2, 3, 4, 5, 6), true }, table.Rows.Cast<DataRow>().Single().ItemArray.Skip(1));

            var set = service.GetDataSet("SELECT TypeId FROM ZH_New WHERE Title = '" + title + "'; SELECT COUNT(*) FROM ZH_New WHERE Title = 'none'");
            // Each statement in the batch gives its own table. COUNT(*) over no rows still returns
            // one row holding 0.
            Assert.Equal(7, set.Tables[0].Rows[0][0]);
            Assert.Equal(0, set.Tables[1].Rows[0][0]);

            // SQL errors are not caught by the helper and reach the caller as SqlException.
            Assert.Throws<SqlException>(() => service.GetDataTable("SELECT Nothing FROM NoSuchTable"));
        }

        private static DataTable Products(params int[] ids)
        {
            var table = new DataTable();
            table.Columns.Add("Key", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("TypeId", typeof(int));
            table.Columns.Add("CreateTime", typeof(DateTime));
            foreach (int id in ids)
                table.Rows.Add(id, "product " + id, 3, new DateTime(2024, 1, id % 28 + 1));
            return table;
        }

        /// <summary>
        /// Maps source DataTable column names to destination column names: Key goes to Id and Name
        /// goes to Title.
        /// </summary>
        private static readonly Dictionary<string, string> ProductMap = new Dictionary<string, string>
        {
            { "Key", "Id" }, { "Name", "Title" }, { "TypeId", "TypeId" }, { "CreateTime", "CreateTime" }
        };

        [Fact]
        public void SqlBulkCopy_keeps_identity_maps_columns_and_can_replace_the_table()
        {
            var service = new CommonService();
            Assert.True(service.SqlBulkCopy("Product", Products(501, 502), ProductMap));
            // Row 502 is found by the Key value from the DataTable, so the identity values were
            // kept instead of generated.
            Assert.Equal("product 502", new Repository<ProductEntity>().FindById(502).Title);

            // With the last argument true, the table is emptied first, leaving only 503.
            Assert.True(service.SqlBulkCopy("Product", Products(503), ProductMap, true));
            Assert.Equal(new[] { 503 }, new Repository<ProductEntity>().Query.Select(p => p.Id));
        }

        [Fact]
        public void SqlBulkCopy_that_fails_returns_false_and_rolls_back()
        {
            var service = new CommonService();
            Assert.True(service.SqlBulkCopy("Product", Products(601), ProductMap, true));

            // An unknown destination table makes the copy return false instead of throwing.
            Assert.False(service.SqlBulkCopy("NoSuchTable", Products(602), ProductMap));
            var badMap = new Dictionary<string, string>(ProductMap);
            badMap["Name"] = "NoSuchColumn";
            Assert.False(service.SqlBulkCopy("Product", Products(603), badMap, true));
            // The failed replace with a bad mapping left 601 in place, so the emptying was undone
            // together with the failed copy.
            Assert.Equal(new[] { 601 }, new Repository<ProductEntity>().Query.Select(p => p.Id));
        }

        private static List<int> Messages(string tag)
        {
            var repository = new Repository<MessageEntity>();
            // Inserts five messages with IPs b, a, c, a, b and CreateTime of 1 March plus i days.
            // The Ids come back in insert order, so ids[i] is the row with index i.
            return new[] { "b", "a", "c", "a", "b" }
                .Select((ip, i) => repository.Insert(new MessageEntity { IP = ip, Content = tag + " " + i, CreateTime = new DateTime(2024, 3, 1).AddDays(i) }).Id)
                .ToList();
        }

        [Fact]
        public void Search_filters_sorts_and_pages_and_Count_and_ExtensionSearch_cover_every_match()
        {
            DependencyResolver.SetResolver(new ServiceResolver());
            string tag = "search" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var ids = Messages(tag);
            var grid = new GridAction
            {
                filters = FilterFactory.Create("Content~startswith~" + tag + "~string|CreateTime~greaterorequal~2024-03-01~datetime|Id~lessorequal~" + ids[4] + "~int"),
                orderName = "IP",
                orderType = "asc",
                dicOrder = new Dictionary<string, string> { { "CreateTime", "desc" } },
                pageIndex = 2,
                pageSize = 2,
            };
            var service = DependencyResolver.Current.GetService<ISearchService>();

            // Sorted by IP ascending and then CreateTime descending, the rows by index are 3, 1,
            // 4, 0, 2. pageIndex 2 with pageSize 2 skips the first page and gives 4 and 0, so
            // pageIndex counts from 1.
            Assert.Equal(new[] { ids[4], ids[0] }, service.Search<MessageEntity>(grid).Select(m => m.Id));
            // ExtensionSearch applies the same filters and order without paging.
            Assert.Equal(new[] { ids[3], ids[1], ids[4], ids[0], ids[2] }, service.ExtensionSearch<MessageEntity>(grid).Select(m => m.Id));
            // Count returns the unpaged matches as a sequence, here all five.
            Assert.Equal(5, service.Count<MessageEntity>(grid).Count());

            grid.filters = FilterFactory.Create("Content~endswith~" + tag + " 2~string|IP~contains~b~string");
            grid.filters.ForEach(f => f.qureyType = "or");
            // With every rule set to "or", a row matches either rule: index 2 by its Content, and
            // 0 and 4 by IP "b". Where(ids.Contains) drops other rows with IP "b", such as those
            // from the WhereIn test.
            Assert.Equal(new[] { ids[4], ids[0], ids[2] }, service.ExtensionSearch<MessageEntity>(grid).Select(m => m.Id).Where(ids.Contains));
        }

        [Fact]
        public void WhereIn_on_Repository_Query_selects_the_listed_keys()
        {
            var ids = Messages("wherein");
            // The keys are passed in reverse order. OrderBy fixes the result order because the
            // database does not keep it.
            Assert.Equal(new[] { ids[1], ids[3] }, new Repository<MessageEntity>().Query.WhereIn(m => m.Id, ids[3], ids[1]).OrderBy(m => m.Id).Select(m => m.Id));
            Assert.Empty(new Repository<MessageEntity>().Query.WhereIn(m => m.Id));
        }

        [Fact]
        public void Search_without_a_resolver_for_the_repository_throws()
        {
            // Both resolver functions return nothing, so SearchService gets no repository and
            // ArgumentNullException is expected.
            DependencyResolver.SetResolver(t => null, t => Enumerable.Empty<object>());
            Assert.Throws<ArgumentNullException>(() => new SearchService().Search<MessageEntity>(new GridAction { orderName = "Id", orderType = "asc" }));
        }
    }
}
