/*
 * Starts the database once for the whole test collection and prepares the application the way site
 * startup does, before any test touches a repository. xUnit builds StandIn once for the "database"
 * collection, and every test class joins that collection, so all tests run one after another
 * against one server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using CALVADOR.FrameWork;
using CALVADOR.Example;
using CALVADOR.Model;
using SqlServerStandIn;
using Xunit;

namespace CALVADOR.Tests
{
    /// <summary>
    /// 启动 SQL Server 替身（App.config 中 connection 指向它），并像站点启动时一样关闭各实体的数据库初始化。
    /// 所有测试都在这个集合中依次运行
    /// </summary>
    public class StandIn
    {
        public StandIn()
        {
            // The schema script runs before Start, so the tables exist before the first connection
            // arrives.
            var server = new TdsServer(Path.Combine(Path.GetTempPath(), "calvador-tests-14331.db"));
            server.RunScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
            server.Start(IPAddress.Loopback, 14331);
            MvcApplication.TurnOffInitialization();
            // 测试中 HttpRuntime 一经使用，ConfigurationManager 便改读站点的 Web.config（这里没有），
            // 所以在任何测试之前读出 App.config 中的连接字符串
            foreach (var type in typeof(BaseEntity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity))))
                RuntimeHelpers.RunClassConstructor(typeof(Repository<>).MakeGenericType(type).TypeHandle);
            // CommonService's static constructor is also run now, for the same reason as the
            // repositories'.
            RuntimeHelpers.RunClassConstructor(typeof(CommonService).TypeHandle);
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<StandIn>
    {
    }
}
