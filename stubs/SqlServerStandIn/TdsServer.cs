// Microsoft SQL Server 的替身（stand-in）：在回环地址上监听 TDS，
// 把每条语句改写成 SQLite 的方言后交给 SQLite 执行，结果按 TDS 返回。
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// SQL Server 替身：每个 TDS 连接一个 SQLite 连接，共用一个数据库文件
    /// </summary>
    public class TdsServer
    {
        private readonly string dbFile;
        private TcpListener listener;

        /// <summary>
        /// 新建替身，数据库文件每次启动时清空
        /// </summary>
        public TdsServer(string dbFile)
        {
            this.dbFile = dbFile;
            if (File.Exists(dbFile))
                File.Delete(dbFile);
        }

        /// <summary>
        /// 执行脚本（如 schema.sql），与客户端的批处理走同一路径
        /// </summary>
        public void RunScript(string sql)
        {
            using (var session = new TdsSession(null, dbFile))
            {
                var w = new TdsWriter();
                session.Execute(sql, null, w, false);
                if (session.LastError != null)
                    throw new InvalidOperationException(session.LastError);
            }
        }

        /// <summary>
        /// 在后台线程中监听
        /// </summary>
        public void Start(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        using (client)
                        using (var session = new TdsSession(client.GetStream(), dbFile))
                        {
                            try { session.Run(); }
                            catch (IOException) { }
                            catch (Exception ex) { Console.Error.WriteLine("stand-in: " + ex); }
                        }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 参数：地址 端口 [schema.sql] [数据库文件]
        /// </summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(args[1]);
            var server = new TdsServer(args.Length > 3 ? args[3] : Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + port + ".db"));
            if (args.Length > 2)
                server.RunScript(File.ReadAllText(args[2]));
            server.Start(IPAddress.Parse(args[0]), port);
            Console.WriteLine("SQL Server stand-in listening on {0}:{1}", args[0], port);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// 一个 TDS 会话
    /// </summary>
    public class TdsSession : IDisposable
    {
        private readonly Stream stream;
        private readonly SqliteConnection db;
        private int packetSize = 4096;
        private long tranId;
        private int tranCount;
        private string bulkTable;

        /// <summary>
        /// 最近一次失败语句的消息
        /// </summary>
        public string LastError;

        public TdsSession(Stream stream, string dbFile)
        {
            this.stream = stream;
            db = new SqliteConnection("Data Source=" + dbFile + ";Version=3;");
            db.Open();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "PRAGMA foreign_keys = ON; PRAGMA busy_timeout = 10000;";
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            db.Dispose();
        }

        private byte[] ReadMessage(out byte type)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(header, 8))
                    return null;
                type = header[0];
                var payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(payload, payload.Length))
                    return null;
                body.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                    return body.ToArray();
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return false;
            return true;
        }

        private void Send(byte[] data)
        {
            int chunk = packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                var header = new byte[] { 0x04, (byte)(offset + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(data, offset, n);
                offset += n;
            } while (offset < data.Length);
            stream.Flush();
        }

        /// <summary>
        /// 处理请求直到客户端断开
        /// </summary>
        public void Run()
        {
            byte type;
            byte[] msg;
            while ((msg = ReadMessage(out type)) != null)
            {
                var w = new TdsWriter();
                var r = new TdsReader(msg);
                switch (type)
                {
                    case 0x12: // PRELOGIN：不加密
                        w.Bytes(0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                            10, 50, 0x06, 0x40, 0, 0, 2, 0, 0);
                        break;
                    case 0x10: // LOGIN7
                        Login(r, w);
                        break;
                    case 0x01: // SQL batch
                        r.SkipAllHeaders();
                        Execute(Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos), null, w, false);
                        break;
                    case 0x03:
                        Rpc(r, w);
                        break;
                    case 0x0E:
                        Transaction(r, w);
                        break;
                    case 0x07:
                        BulkLoad(r, w);
                        break;
                    case 0x06: // attention（SqlBulkCopy 结束时总会发送）
                        w.Done(0xFD, 0x20, 0, 0);
                        break;
                    default:
                        Console.Error.WriteLine("stand-in: unknown packet type 0x{0:X2}", type);
                        w.Done(0xFD, 0, 0, 0);
                        break;
                }
                Send(w.ToArray());
            }
            if (tranCount > 0)
                Sql("ROLLBACK");
        }

        private void Login(TdsReader r, TdsWriter w)
        {
            r.Pos = 8;
            packetSize = r.Int32();
            r.Pos = 68;
            int dbOffset = r.UInt16(), dbLength = r.UInt16();
            string database = dbLength > 0 ? Encoding.Unicode.GetString(r.Buffer, dbOffset, dbLength * 2) : "master";
            w.EnvChange(1, database, "master");
            w.Byte(0xE3); w.UInt16(8); w.Byte(7); w.Byte(5); w.Bytes(TdsWriter.Collation); w.Byte(0);
            w.EnvChange(4, packetSize.ToString(), "4096");
            string name = "Microsoft SQL Server";
            w.Byte(0xAD); w.UInt16(1 + 4 + 1 + name.Length * 2 + 4);
            w.Bytes(1, 0x73, 0x0B, 0x00, 0x03);
            w.BVarChar(name);
            w.Bytes(10, 50, 0x06, 0x40);
            w.Done(0xFD, 0, 0, 0);
        }

        private void Rpc(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int nameLength = r.UInt16();
            string proc = nameLength == 0xFFFF ? "#" + r.UInt16() : r.Unicode(nameLength);
            r.UInt16();
            var values = new List<KeyValuePair<string, object>>();
            while (r.Pos < r.Buffer.Length)
            {
                string name = r.Unicode(r.Byte());
                r.Byte();
                values.Add(new KeyValuePair<string, object>(name, r.Value(r.TypeInfo())));
            }
            if ((proc != "#10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) || values.Count == 0)
            {
                Console.Error.WriteLine("stand-in: unknown procedure " + proc);
                w.Error("Could not find stored procedure '" + proc + "'.");
                w.Done(0xFE, 0x02, 0, 0);
                return;
            }
            Execute((string)values[0].Value, values.GetRange(Math.Min(2, values.Count), values.Count - Math.Min(2, values.Count)), w, true);
        }

        private void Transaction(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int request = r.UInt16();
            var id = BitConverter.GetBytes(tranId);
            switch (request)
            {
                case 5:
                    Sql("BEGIN");
                    tranCount = 1;
                    id = BitConverter.GetBytes(++tranId);
                    w.Byte(0xE3); w.UInt16(11); w.Bytes(8, 8); w.Bytes(id); w.Byte(0);
                    break;
                case 7:
                case 8:
                    Sql(request == 7 ? "COMMIT" : "ROLLBACK");
                    tranCount = 0;
                    w.Byte(0xE3); w.UInt16(11); w.Bytes((byte)(request == 7 ? 9 : 10), 0, 8); w.Bytes(id);
                    break;
                default:
                    Console.Error.WriteLine("stand-in: unknown transaction request " + request);
                    break;
            }
            w.Done(0xFD, 0, 0, 0);
        }

        private void Sql(string text)
        {
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = text;
                cmd.ExecuteNonQuery();
            }
        }

        private void BulkLoad(TdsReader r, TdsWriter w)
        {
            var columns = new List<TdsType>();
            var names = new List<string>();
            int rows = 0;
            try
            {
                for (byte token; r.Pos < r.Buffer.Length && (token = r.Byte()) != 0xFD; )
                {
                    if (token == 0x81)
                    {
                        for (int i = 0, count = r.UInt16(); i < count; i++)
                        {
                            r.Pos += 6;
                            columns.Add(r.TypeInfo());
                            names.Add(r.Unicode(r.Byte()));
                        }
                        continue;
                    }
                    using (var cmd = db.CreateCommand())
                    {
                        var holders = new List<string>();
                        for (int i = 0; i < columns.Count; i++)
                        {
                            holders.Add("@p" + i);
                            cmd.Parameters.Add(new SqliteParameter("@p" + i, TdsReader.ToSqlite(r.Value(columns[i]))));
                        }
                        cmd.CommandText = string.Format("INSERT INTO {0} ([{1}]) VALUES ({2})", bulkTable, string.Join("], [", names), string.Join(", ", holders));
                        rows += cmd.ExecuteNonQuery();
                    }
                }
                w.Done(0xFD, 0x10, 0xC3, rows);
            }
            catch (Exception ex)
            {
                w.Error(ex.Message);
                w.Done(0xFD, 0x02, 0, 0);
            }
        }

        /// <summary>
        /// 执行一个批处理：逐条改写并执行，结果写入 w
        /// </summary>
        public void Execute(string tsql, List<KeyValuePair<string, object>> parameters, TdsWriter w, bool rpc)
        {
            byte done = (byte)(rpc ? 0xFF : 0xFD);
            ushort status = 0;
            var bulk = Regex.Match(tsql, @"^\s*insert\s+bulk\s+(?:\[dbo\]\.)?(\S+)", RegexOptions.IgnoreCase);
            try
            {
                if (bulk.Success)
                    bulkTable = bulk.Groups[1].Value;
                else
                    foreach (var statement in SqlDialect.Translate(tsql, tranCount))
                    {
                        using (var cmd = db.CreateCommand())
                        {
                            cmd.CommandText = statement.Text;
                            if (parameters != null)
                                foreach (var p in parameters)
                                    if (Regex.IsMatch(statement.Text, Regex.Escape(p.Key) + @"\b", RegexOptions.IgnoreCase))
                                        cmd.Parameters.Add(new SqliteParameter(p.Key, TdsReader.ToSqlite(p.Value)));
                            using (var reader = cmd.ExecuteReader())
                            {
                                if (reader.FieldCount > 0)
                                    w.Done(done, 0x11, 0xC1, w.Result(reader, statement.MetaOnly));
                                else
                                    w.Done(done, 0x11, statement.Command, Math.Max(0, reader.RecordsAffected));
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                Console.Error.WriteLine("stand-in: " + ex.Message + "\n  in: " + tsql);
                w.Error(ex.Message);
                status = 0x02;
            }
            if (rpc)
            {
                w.Byte(0x79); w.Int32(0);
                w.Done(0xFE, status, 0, 0);
            }
            else
                w.Done(0xFD, status, 0, 0);
        }
    }
}
