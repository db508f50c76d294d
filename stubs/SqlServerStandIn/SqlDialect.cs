// Microsoft SQL Server 的替身（stand-in）：把 Entity Framework 和本项目发出的 T-SQL 改写成 SQLite 的方言。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// 改写后的一条语句
    /// </summary>
    public class Statement
    {
        public string Text;
        /// <summary>
        /// SET FMTONLY ON：只返回列信息
        /// </summary>
        public bool MetaOnly;
        /// <summary>
        /// DONE 令牌中的 CurCmd
        /// </summary>
        public ushort Command;
    }

    /// <summary>
    /// T-SQL 到 SQLite 的改写
    /// </summary>
    public static class SqlDialect
    {
        private static readonly Regex Token = new Regex(@"\s+|--[^\n]*|/\*.*?\*/|[Nn]?'(?:[^']|'')*'|\[[^\]]*\]|@@?\w+|\w+|.", RegexOptions.Singleline);
        private static readonly HashSet<string> Starters = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "TRUNCATE", "CREATE", "DROP", "ALTER", "EXEC", "EXECUTE", "SET", "DECLARE" };
        private static readonly HashSet<string> DateTypes = new HashSet<string> { "DATETIME2", "DATETIME", "SMALLDATETIME", "DATE" };

        /// <summary>
        /// 把一个批处理拆成语句并逐条改写
        /// </summary>
        public static List<Statement> Translate(string tsql, int tranCount)
        {
            var tokens = Token.Matches(tsql).Cast<Match>().Select(m => m.Value).ToList();
            Func<int, int> next = i =>
            {
                do i++; while (i < tokens.Count && (char.IsWhiteSpace(tokens[i][0]) || tokens[i].StartsWith("--") || tokens[i].StartsWith("/*")));
                return i;
            };
            Func<int, string> upper = i => i < tokens.Count ? tokens[i].ToUpperInvariant() : "";
            Func<int, int> close = i =>
            {
                for (int d = 0; i < tokens.Count; i++)
                    if ((d += tokens[i] == "(" ? 1 : tokens[i] == ")" ? -1 : 0) == 0)
                        break;
                return i;
            };
            var result = new List<Statement>();
            var sb = new StringBuilder();
            var limits = new Stack<KeyValuePair<int, string>>();
            string first = null, prev = null;
            bool values = false, fmtOnly = false;
            int depth = 0;
            Action flush = () =>
            {
                while (limits.Count > 0)
                    sb.Append(" LIMIT " + limits.Pop().Value);
                if (first == "SET")
                {
                    var m = Regex.Match(sb.ToString(), @"FMTONLY\s+(ON|OFF)", RegexOptions.IgnoreCase);
                    if (m.Success)
                        fmtOnly = m.Groups[1].Value.ToUpperInvariant() == "ON";
                    else
                        Console.Error.WriteLine("stand-in: ignored " + sb.ToString().Trim());
                }
                else if (first != null)
                    result.Add(new Statement
                    {
                        Text = sb.ToString(),
                        MetaOnly = fmtOnly && first == "SELECT",
                        Command = (ushort)(first == "SELECT" ? 0xC1 : first == "INSERT" ? 0xC3 : first == "DELETE" ? 0xC4 : first == "UPDATE" ? 0xC5 : 0)
                    });
                sb.Clear();
                first = prev = null;
                values = false;
            };
            for (int i = 0; i < tokens.Count; i++)
            {
                string t = tokens[i], u = t.ToUpperInvariant();
                if (char.IsWhiteSpace(t[0]) || t.StartsWith("--") || t.StartsWith("/*"))
                {
                    sb.Append(t);
                    continue;
                }
                if (depth == 0 && (t == ";" || u == "GO"))
                {
                    flush();
                    continue;
                }
                if (depth == 0 && first != null && Starters.Contains(u) && Splits(u, first, prev, values))
                    flush();
                if (first == null)
                    first = u == "TRUNCATE" ? "DELETE" : u;
                if (u.StartsWith("N'"))
                    sb.Append(t.Substring(1));
                else if (u == "[DBO]" && upper(next(i)) == ".")
                {
                    i = next(i);
                    continue;
                }
                else if (t == "(")
                {
                    depth++;
                    sb.Append(t);
                }
                else if (t == ")")
                {
                    while (limits.Count > 0 && limits.Peek().Key == depth)
                        sb.Append(" LIMIT " + limits.Pop().Value);
                    depth--;
                    sb.Append(t);
                }
                else if (u == "SELECT" && upper(next(i)) == "TOP")
                {
                    int j = next(next(i));
                    int end = tokens[j] == "(" ? close(j) : j;
                    limits.Push(new KeyValuePair<int, string>(depth, string.Concat(tokens.Skip(j).Take(end - j + 1))));
                    sb.Append(t);
                    i = end;
                }
                else if (u == "INSERT" && upper(next(i)) != "INTO")
                    sb.Append(t + " INTO");
                else if (u == "DELETE" && prev != "ON" && upper(next(i)) != "FROM")
                    sb.Append(t + " FROM");
                else if (u == "TRUNCATE" && upper(next(i)) == "TABLE")
                {
                    sb.Append("DELETE FROM");
                    i = next(i);
                }
                else if (u == "INT" && upper(next(i)) == "IDENTITY")
                {
                    sb.Append("INTEGER");
                    i = next(i);
                    if (upper(next(i)) == "(")
                        i = close(next(i));
                }
                else if (u == "CAST" && (prev == "THEN" || prev == "ELSE") && Regex.IsMatch(string.Concat(tokens.Skip(i + 1).Take(7)), @"^\(\s*[01]\s+as\s+bit\s*\)$", RegexOptions.IgnoreCase))
                {
                    // CASE 中的 bit 常量写成一字节的 blob，结果列据此报为 bit
                    sb.Append("x'0" + tokens[next(next(i))] + "'");
                    i = close(next(i));
                }
                else if (u == "SCOPE_IDENTITY")
                    sb.Append("last_insert_rowid");
                else if (u == "@@ROWCOUNT")
                    sb.Append("changes()");
                else if (u == "@@TRANCOUNT")
                    sb.Append(tranCount);
                else if (u == "CONVERT" && upper(next(i)) == "(" && DateTypes.Contains(upper(next(next(i))))
                    && upper(next(next(next(i)))) == "," && upper(next(next(next(next(i))))).Contains("'"))
                {
                    int s = next(next(next(next(i))));
                    sb.Append(tokens[s].TrimStart('N', 'n'));
                    i = close(next(i));
                }
                else if ((u == "EXEC" || u == "EXECUTE") && tokens.Skip(i).Take(8).Any(x => x.StartsWith("sp_tablecollations", StringComparison.OrdinalIgnoreCase)))
                {
                    int s = tokens.FindIndex(i, x => x.Contains("'"));
                    string table = tokens[s].TrimStart('N', 'n').Trim('\'').Split('.').Last().Trim('[', ']').Replace("'", "''");
                    sb.Append("SELECT cid + 1 AS colid, name, CASE WHEN type LIKE '%char%' OR type LIKE '%text%' THEN x'0904D00034' END AS tds_collation_100, "
                        + "CASE WHEN type LIKE '%char%' OR type LIKE '%text%' THEN 'SQL_Latin1_General_CP1_CI_AS' END AS collation_name FROM pragma_table_info('" + table + "')");
                    first = "SELECT";
                    i = s;
                }
                else
                {
                    if (u == "VALUES" && depth == 0)
                        values = true;
                    sb.Append(t);
                }
                prev = u;
            }
            flush();
            return result;
        }

        /// <summary>
        /// 没有分号时，一个语句关键字是否开始新的语句
        /// </summary>
        private static bool Splits(string keyword, string first, string prev, bool values)
        {
            if (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT" || prev == "AS")
                return false;
            if ((keyword == "DELETE" || keyword == "UPDATE") && prev == "ON")
                return false;
            if (keyword == "SELECT" && first == "INSERT" && !values)
                return false;
            return !(keyword == "SET" && first == "UPDATE");
        }
    }
}
