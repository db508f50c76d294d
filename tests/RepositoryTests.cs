/*
 * Runs Repository<T> against the SQL Server database that the collection fixture starts, covering
 * insert, lookup, update, removal and raw SQL. Each step uses a new Repository, so reads go back
 * to the database instead of to entities the writing repository still holds. Rows are never
 * deleted afterwards, so each test tells its own rows apart by unique names or keys.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using CALVADOR.FrameWork;
using CALVADOR.Model.Entity;
using Xunit;

namespace CALVADOR.Tests
{
    /// <summary>
    /// Repository&lt;T&gt; 通过 SQL Server 替身
    /// </summary>
    [Collection("database")]
    public class RepositoryTests
    {
        private static string Unique(string prefix)
        {
            // The prefix plus the first 8 hex digits of a new GUID, for example "insert" +
            // "3f9a0c12". This keeps a test's rows distinct from rows already in the shared
            // tables.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void Insert_returns_the_entity_with_its_Id_and_FindById_and_GetSingle_read_it()
        {
            string content = Unique("insert");
            var saved = new Repository<MessageEntity>().Insert(new MessageEntity { IP = "10.1.2.3", Content = content, CreateTime = new DateTime(2024, 5, 6, 7, 8, 9) });
            // Insert returns the same entity with its database-generated Id filled in.
            Assert.True(saved.Id > 0);

            var found = new Repository<MessageEntity>().FindById(saved.Id);
            Assert.Equal(content, found.Content);
            // The full date and time, down to seconds, survives the round trip.
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), found.CreateTime);
            Assert.Equal(saved.Id, new Repository<MessageEntity>().GetSingle(m => m.Content == content).Id);
            // GetSingle with a predicate that matches nothing returns null instead of throwing.
            Assert.Null(new Repository<MessageEntity>().GetSingle(m => m.Content == content + "x"));
        }

        [Fact]
        public void Insert_list_and_Save_add_rows()
        {
            string name = Unique("user");
            var list = new List<UserEntity>
            {
                new UserEntity { UserName = name, PassWord = "a".MD5Encode(), CreateTime = DateTime.Now },
                new UserEntity { UserName = name, PassWord = "b".MD5Encode(), CreateTime = DateTime.Now },
            };
            // Insert of a list returns the number of rows written, here 2. Save of one new entity
            // returns 1.
            Assert.Equal(2, new Repository<UserEntity>().Insert(list));
            Assert.Equal(1, new Repository<UserEntity>().Save(new UserEntity { UserName = name, PassWord = "c", CreateTime = DateTime.Now }));
            // All three rows share the unique name, so the count is exactly 3 whatever else the
            // table holds.
            Assert.Equal(3, new Repository<UserEntity>().Query.Count(u => u.UserName == name));
        }

        [Fact]
        public void Query_filters_and_loads_Childs_through_ParentId()
        {
            string name = Unique("type");
            var types = new Repository<ProductTypeEntity>();
            // The root is inserted first because the children need its generated Id as their
            // ParentId.
            var root = types.Insert(new ProductTypeEntity { Name = name });
            types.Insert(new List<ProductTypeEntity>
            {
                new ProductTypeEntity { Name = name + "-b", ParentId = root.Id },
                new ProductTypeEntity { Name = name + "-a", ParentId = root.Id },
            });

            var loaded = new Repository<ProductTypeEntity>().Query.Where(t => t.Name == name && t.ParentId == null).Single();
            // Childs is filled from the rows whose ParentId is the root's Id. Names are sorted
            // because the database gives no fixed order.
            Assert.Equal(new[] { name + "-a", name + "-b" }, loaded.Childs.Select(c => c.Name).OrderBy(n => n));
            // Parent leads from a child back to the same root row.
            Assert.Equal(name, loaded.Childs.First().Parent.Name);
        }

        [Fact]
        public void Update_writes_an_entity_that_another_repository_loaded()
        {
            int id = new Repository<NewEntity>().Insert(new NewEntity { Title = "old", TypeId = 1, CreateTime = DateTime.Now, Content = "c" }).Id;
            var item = new Repository<NewEntity>().FindById(id);
            item.Title = "new";
            item.IsTop = true;

            // The entity came from another repository, so Update must attach it before saving. It
            // returns 1 for the one row changed.
            Assert.Equal(1, new Repository<NewEntity>().Update(item));
            var read = new Repository<NewEntity>().FindById(id);
            Assert.Equal("new", read.Title);
            Assert.True(read.IsTop);
        }

        [Fact]
        public void Remove_by_entity_by_list_of_keys_and_by_predicate()
        {
            string name = Unique("album");
            var albums = new Repository<AlbumEntity>();
            var ids = Enumerable.Range(0, 4).Select(i => albums.Insert(new AlbumEntity { Name = name, Path = "/p" + i }).Id).ToList();

            // A new entity that carries only the key is enough to remove the row.
            Assert.Equal(1, new Repository<AlbumEntity>().Remove(new AlbumEntity { Id = ids[0] }));
            Assert.Equal(2, new Repository<AlbumEntity>().Remove(new List<AlbumEntity> { new AlbumEntity { Id = ids[1] }, new AlbumEntity { Id = ids[2] } }));
            // Removal by predicate deletes whatever still matches, here the fourth album, and
            // returns the count. A second call finds nothing and returns 0.
            Assert.Equal(1, new Repository<AlbumEntity>().Remove(a => a.Name == name));
            Assert.Equal(0, new Repository<AlbumEntity>().Remove(a => a.Name == name));
            Assert.False(new Repository<AlbumEntity>().Query.Any(a => a.Name == name));
        }

        [Fact]
        public void Raw_sql_runs_with_parameters()
        {
            // A random AlbumId of 100000 or more keeps these two rows apart from other detail
            // rows.
            int albumId = new Random().Next(100000, int.MaxValue);
            var details = new Repository<AlbumDetailEntity>();
            details.Insert(new List<AlbumDetailEntity> { new AlbumDetailEntity { AlbumId = albumId, Path = "a" }, new AlbumDetailEntity { AlbumId = albumId, Path = "b" } });

            // Parameters bind by position to @p0, @p1 and @p2. Only the row with Path "a" changes,
            // so 1 row is affected.
            Assert.Equal(1, details.ExecuteSqlCommand("UPDATE ZH_AlbumDetail SET Path = @p0 WHERE AlbumId = @p1 AND Path = @p2", "c", albumId, "a"));
            var all = details.GetMultiQuery("SELECT * FROM ZH_AlbumDetail WHERE AlbumId = @p0 ORDER BY Path", albumId).ToList();
            Assert.Equal(new[] { "b", "c" }, all.Select(d => d.Path));
            // After ORDER BY Path, all[1] is the "c" row. A key that matches no row gives null.
            Assert.Equal("c", details.GetSingle("SELECT * FROM ZH_AlbumDetail WHERE Id = @p0", all[1].Id).Path);
            Assert.Null(details.GetSingle("SELECT * FROM ZH_AlbumDetail WHERE Id = @p0", -1));
        }

        [Fact]
        public void A_message_IP_over_20_characters_is_refused()
        {
            // Entity Framework validates before sending any SQL, so the 21-character IP fails with
            // DbEntityValidationException and nothing is written.
            Assert.Throws<DbEntityValidationException>(() =>
                new Repository<MessageEntity>().Insert(new MessageEntity { IP = new string('1', 21), Content = "x", CreateTime = DateTime.Now }));
        }
    }
}
