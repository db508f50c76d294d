/*
 * Exercises the framework parts that work in memory: string helpers, the filter-string parser, the
 * expression builders that run parsed rules and sort names as LINQ over a list, the model's
 * mapping-type scan, and the cache wrapper. The parser's output feeds the GridAction tests
 * directly, so a change to the rule format shows up in both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALVADOR.FrameWork;
using CALVADOR.FrameWork.Cache;
using CALVADOR.FrameWork.Extensions;
using CALVADOR.FrameWork.Query;
using CALVADOR.Model.Entity;
using Xunit;

namespace CALVADOR.Tests
{
    /// <summary>
    /// 不需要数据库和请求的部分
    /// </summary>
    [Collection("database")]
    public class FrameWorkTests
    {
        [Fact]
        public void StringHelper_truncates_and_hashes()
        {
            // Truncate cuts to the given length. The suffix is added only when something was cut,
            // so "ab" stays "ab" with or without "...".
            Assert.Equal("abc", "abcdef".Truncate(3));
            Assert.Equal("ab", "ab".Truncate(3));
            Assert.Equal("abc...", "abcdef".Truncate(3, "..."));
            Assert.Equal("ab", "ab".Truncate(3, "..."));
            // The expected value is the lowercase hexadecimal MD5 digest of "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".MD5Encode());
        }

        [Fact]
        public void FilterFactory_parses_rules_and_skips_a_malformed_one()
        {
            // Each rule has the form name~operator~value~type, and rules are split on "|". The
            // type word decides the conversion, so "3" becomes int 3 and "2024-01-02" becomes a
            // DateTime.
            var rules = FilterFactory.Create("Content~contains~hi~string|Id~greater~3~int|IsTop~equal~true~bool|CreateTime~less~2024-01-02~datetime");
            Assert.Equal(new[] { "Content", "Id", "IsTop", "CreateTime" }, rules.Select(r => r.propertyName));
            Assert.Equal(new object[] { "hi", 3, true, new DateTime(2024, 1, 2) }, rules.Select(r => r.propertyValue));
            // The operator ends up in propertyType.
            Assert.Equal("greater", rules[1].propertyType);

            // A segment without four parts is dropped and the rules around it still parse. Null
            // input gives an empty list.
            Assert.Equal(new object[] { 1, 2 }, FilterFactory.Create("Id~equal~1~int|broken|Id~equal~2~int").Select(r => r.propertyValue));
            Assert.Empty(FilterFactory.Create(null));
        }

        /// <summary>
        /// Ids 2 and 3 share an IP, so sorting by IP alone leaves a tie. Only ids 1 and 2 start
        /// with "hello".
        /// </summary>
        private static readonly List<MessageEntity> Messages = new List<MessageEntity>
        {
            new MessageEntity { Id = 1, IP = "10.0.0.1", Content = "hello world", CreateTime = new DateTime(2024, 1, 1) },
            new MessageEntity { Id = 2, IP = "10.0.0.2", Content = "hello there", CreateTime = new DateTime(2024, 1, 2) },
            new MessageEntity { Id = 3, IP = "10.0.0.2", Content = "bye", CreateTime = new DateTime(2024, 1, 3) },
        };

        [Fact]
        public void CommandFunc_joins_and_rules_with_or_rules()
        {
            var grid = new GridAction { filters = FilterFactory.Create("Content~startswith~hello~string|Id~greaterorequal~2~int") };
            // Both and-rules must hold: startswith keeps 1 and 2, and Id >= 2 leaves only 2.
            Assert.Equal(new[] { 2 }, Messages.AsQueryable().Where(grid.CommandFunc<MessageEntity>()).Select(m => m.Id));

            grid.filters.Add(new FilterField { propertyName = "Id", propertyType = "equal", propertyValue = 3, qureyType = "or" });
            grid.filters.Add(new FilterField { propertyName = "Id", propertyType = "equal", propertyValue = 2, qureyType = "or" });
            // The or-rules form one group that is ANDed with the and-rules. The group keeps 2 and
            // 3, and intersecting that with {2} still gives {2}. If they were ORed onto the whole
            // predicate, 3 would appear.
            Assert.Equal(new[] { 2 }, Messages.AsQueryable().Where(grid.CommandFunc<MessageEntity>()).Select(m => m.Id));

            // A rule that names a property the entity lacks makes CommandFunc return null instead
            // of a predicate.
            Assert.Null(new GridAction { filters = FilterFactory.Create("Missing~equal~1~int") }.CommandFunc<MessageEntity>());
        }

        [Fact]
        public void CommandOrder_then_CommandThenOrder_sorts_by_both()
        {
            var ids = Messages.AsQueryable().CommandOrder("IP", "desc").CommandThenOrder("Id", "asc").Select(m => m.Id);
            // IP descending puts the two rows with the shared higher IP first. The Id ascending
            // tie-break orders them 2, 3, and id 1 comes last.
            Assert.Equal(new[] { 2, 3, 1 }, ids);
        }

        [Fact]
        public void WhereIn_matches_the_values_and_nothing_without_values()
        {
            // Results keep the source order, not the order of the values passed in. With no
            // values, nothing matches.
            Assert.Equal(new[] { 1, 3 }, Messages.AsQueryable().WhereIn(m => m.Id, 3, 1).Select(m => m.Id));
            Assert.Empty(Messages.AsQueryable().WhereIn(m => m.Id));
        }

        [Fact]
        public void GainGeneric_finds_the_seven_mappings_of_the_model()
        {
            var names = Assembly.Load("CALVADOR.Model").GainGeneric().Select(t => t.Name).OrderBy(n => n);
            Assert.Equal(new[] { "AlbumDetailMapping", "AlbumMapping", "MessageMapping", "NewMapping", "ProductMapping", "ProductTypeMapping", "UserMapping" }, names);
        }

        [Fact]
        public void DataCache_sets_gets_expires_and_removes()
        {
            DataCache.SetCache("k", "v");
            Assert.Equal("v", DataCache.GetCache("k"));
            DataCache.RemoveCache("k");
            Assert.Null(DataCache.GetCache("k"));

            // The absolute expiry is already past, so the next read finds nothing. The cache takes
            // NoSlidingExpiration alongside an absolute time.
            DataCache.SetCache("t", 1, DateTime.Now.AddMilliseconds(-1), System.Web.Caching.Cache.NoSlidingExpiration);
            Assert.Null(DataCache.GetCache("t"));
        }
    }
}
