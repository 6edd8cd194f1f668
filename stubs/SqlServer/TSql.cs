// Stand-in for Microsoft SQL Server (which cannot run here): runs the program's T-SQL on SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// T-SQL to SQLite: statement rewriting, script batches, stored procedures, and the SQLite
    /// functions/collation the rewritten SQL relies on.
    /// Text is handled "hidden": string literals are replaced by \u0001n\u0002 markers and comments are
    /// dropped, so the rewrites never touch literal text.
    /// </summary>
    static class TSql
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly object registerLock = new object();
        static bool registered;

        /// <summary>Registers tsql_conv() and the TSQL collation for every SQLite connection opened afterwards.</summary>
        internal static void Register()
        {
            lock (registerLock)
            {
                if (registered) return;
                SqliteFunction.RegisterFunction(typeof(ConvFunction));
                SqliteFunction.RegisterFunction(typeof(TsqlCollation));
                registered = true;
            }
        }

        // ---------------------------------------------------------------- literals and splitting

        internal static string Hide(string sql, List<string> lits)
        {
            var sb = new StringBuilder();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int j = Closing(sql, i, '\'');
                    if (j < 0) throw new SqlServerException("Unclosed quotation mark after the character string '" + sql.Substring(i + 1) + "'.");
                    lits.Add(sql.Substring(i, j - i + 1));
                    sb.Append('\u0001').Append(lits.Count - 1).Append('\u0002');
                    i = j + 1;
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = j < 0 ? n : j + 2;
                    sb.Append(' ');
                }
                else if (c == '[' || c == '"')
                {
                    int j = Closing(sql, i, c == '[' ? ']' : '"');
                    if (j < 0) j = n - 1;
                    sb.Append(sql, i, j - i + 1);
                    i = j + 1;
                }
                else { sb.Append(c); i++; }
            }
            return sb.ToString();
        }

        static int Closing(string s, int start, char close)
        {
            for (int j = start + 1; j < s.Length; j++)
            {
                if (s[j] != close) continue;
                if (j + 1 < s.Length && s[j + 1] == close) { j++; continue; }
                return j;
            }
            return -1;
        }

        internal static string Unhide(string code, List<string> lits)
        {
            return Regex.Replace(code, "\u0001(\\d+)\u0002", m => lits[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>Text of a hidden literal marker, e.g. the message of RAISERROR.</summary>
        static string Literal(string marker, List<string> lits)
        {
            string q = lits[int.Parse(marker)];
            return q.Substring(1, q.Length - 2).Replace("''", "'");
        }

        /// <summary>Splits hidden text on ';' outside parentheses and BEGIN/CASE ... END blocks.</summary>
        internal static List<string> Split(string s)
        {
            var parts = new List<string>();
            int depth = 0, block = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '[') { int j = Closing(s, i, ']'); i = j < 0 ? s.Length - 1 : j; }
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ';' && depth == 0 && block == 0)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
                else if (char.IsLetter(c) && (i == 0 || !(char.IsLetterOrDigit(s[i - 1]) || s[i - 1] == '_' || s[i - 1] == '.' || s[i - 1] == '@')))
                {
                    int j = i;
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_')) j++;
                    string w = s.Substring(i, j - i).ToUpperInvariant();
                    if (w == "CASE" || (w == "BEGIN" && !Regex.IsMatch(s.Substring(j), @"^\s+TRAN", I))) block++;
                    else if (w == "END" && block > 0) block--;
                    i = j - 1;
                }
            }
            parts.Add(s.Substring(start));
            parts.RemoveAll(p => p.Trim().Length == 0);
            return parts;
        }

        static int MatchParen(string s, int open)
        {
            int depth = 0;
            for (int i = open; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        static List<string> SplitArgs(string s)
        {
            var args = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (s[i] == ',' && depth == 0) { args.Add(s.Substring(start, i - start).Trim()); start = i + 1; }
            }
            args.Add(s.Substring(start).Trim());
            return args;
        }

        static int DepthAt(string s, int index)
        {
            int depth = 0;
            for (int i = 0; i < index; i++) { if (s[i] == '(') depth++; else if (s[i] == ')') depth--; }
            return depth;
        }

        static string Unbracket(string name)
        {
            return name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
        }

        // ---------------------------------------------------------------- statement rewriting

        /// <summary>Rewrites one hidden T-SQL statement into hidden SQLite text.</summary>
        internal static string Translate(string s, SqlServerConnection conn)
        {
            s = s.Trim();
            s = Regex.Replace(s, @"(?<![\w\]])N(?=\u0001)", "");
            s = Regex.Replace(s, @"(?<![\w\].])(\[dbo\]|dbo)\.(?=[\[\w])", "", I);
            // [db]..table and db..table
            s = Regex.Replace(s, @"(\[(?:[^\]]|\]\])+\]|(?<![\w.\]])\w+)\s*\.\.\s*(?=[\[\w])", m =>
            {
                string db = Unbracket(m.Groups[1].Value);
                if (string.Equals(db, conn.Database, StringComparison.OrdinalIgnoreCase)) return "";
                conn.Attach(db);
                return "[" + db.Replace("]", "]]") + "].";
            });
            // functions
            s = Call(s, "CONVERT", ConvertTo);
            s = Call(s, "LEN", a => "length(rtrim(" + a[0] + "))");
            s = Call(s, "LEFT", a => "substr(" + a[0] + ", 1, " + a[1] + ")");
            s = Call(s, "RIGHT", a => "substr(" + a[0] + ", -(" + a[1] + "), " + a[1] + ")");
            // ifnull returns whichever value is not null with its own type, while SQL Server's
            // ISNULL converts the replacement to the type of the first argument and can truncate
            // it.
            s = Regex.Replace(s, @"(?<![\w.])ISNULL\s*\(", "ifnull(", I);
            // SQLite's datetime() has whole-second precision, while SQL Server's GETDATE returns
            // fractions of a second.
            s = Regex.Replace(s, @"(?<![\w.])GETDATE\s*\(\s*\)", "datetime('now','localtime')", I);

            if (Regex.IsMatch(s, @"^CREATE\s+TABLE\b", I)) return CreateTable(s);

            // SELECT TOP n ... -> SELECT ... LIMIT n
            var top = Regex.Match(s, @"^(SELECT\s+(?:DISTINCT\s+)?)TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))\s*", I);
            if (top.Success)
                s = top.Groups[1].Value + s.Substring(top.Length) + " LIMIT " + top.Groups[2].Value + top.Groups[3].Value;
            // DELETE T WHERE -> DELETE FROM T WHERE
            s = Regex.Replace(s, @"^DELETE\s+(?!FROM\b)", "DELETE FROM ", I);
            // UPDATE T SET T.col = .. WHERE T.col = .. -> unqualified (outside sub-queries)
            var upd = Regex.Match(s, @"^UPDATE\s+(\[[^\]]+\]|\w+)", I);
            if (upd.Success)
            {
                string t = Regex.Escape(Unbracket(upd.Groups[1].Value));
                string head = s.Substring(0, upd.Length), body = s.Substring(upd.Length);
                body = Regex.Replace(body, @"(?<![\w.\]])(?:\[" + t + @"\]|" + t + @")\.(?=[\[\w])",
                    m => DepthAt(body, m.Index) == 0 ? "" : m.Value, I);
                s = head + body;
            }
            return s;
        }

        /// <summary>Rewrites every call NAME(args), innermost first.</summary>
        static string Call(string s, string name, Func<List<string>, string> rewrite)
        {
            var ms = Regex.Matches(s, @"(?<![\w.\]@])" + name + @"\s*\(", I);
            for (int k = ms.Count - 1; k >= 0; k--)
            {
                var m = ms[k];
                int open = m.Index + m.Length - 1, close = MatchParen(s, open);
                if (close < 0) continue;
                string repl = rewrite(SplitArgs(s.Substring(open + 1, close - open - 1)));
                s = s.Substring(0, m.Index) + repl + s.Substring(close + 1);
            }
            return s;
        }

        static string ConvertTo(List<string> a)
        {
            if (a.Count < 2) throw new SqlServerException("CONVERT needs a type and an expression.");
            // Any third argument, the style, is dropped, so CONVERT(varchar, d, 103) formats
            // exactly like CONVERT(varchar, d); SQL Server uses the style to choose the text
            // format.
            string type = Regex.Replace(a[0].Trim().ToLowerInvariant(), @"\s*\(.*\)$", "");
            switch (type)
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "bit":
                    // SQLite's CAST of non-numeric text such as 'abc' to INTEGER gives 0, where
                    // SQL Server raises a conversion error.
                    return "CAST(" + a[1] + " AS INTEGER)";
                case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext":
                    return "CAST(" + a[1] + " AS TEXT)";
                case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real":
                    // Exact decimal, numeric and money values become floating point REAL here, so
                    // they can pick up binary rounding that SQL Server's exact types do not have.
                    return "CAST(" + a[1] + " AS REAL)";
                case "datetime": case "smalldatetime": case "date": case "datetime2":
                    return "tsql_conv(" + a[1] + ", 'datetime')";
                default:
                    return "CAST(" + a[1] + " AS " + a[0] + ")";
            }
        }

        static readonly string[] CharTypes = { "char", "nchar", "varchar", "nvarchar", "text", "ntext", "sysname" };
        static readonly string[] NumberTypes = { "int", "bigint", "smallint", "tinyint", "bit", "decimal", "numeric", "money", "smallmoney", "float", "real" };
        static readonly string[] DecimalTypes = { "decimal", "numeric", "money", "smallmoney" };
        static readonly string[] DateTypes = { "datetime", "smalldatetime", "date", "datetime2" };

        /// <summary>
        /// CREATE TABLE with T-SQL types: each type is declared as tsql_&lt;type&gt; (same SQLite affinity,
        /// and the reader maps it back to the SQL Server result type); decimal and money as tsql_&lt;type&gt; real,
        /// so whole values stay REAL and an expression over them reads as decimal; IDENTITY becomes INTEGER PRIMARY KEY
        /// AUTOINCREMENT; text columns get the TSQL collation (case-insensitive, trailing blanks ignored).
        /// Triggers store '' and numeric text as numbers and normalise datetime text to yyyy-MM-dd HH:mm:ss.
        /// </summary>
        static string CreateTable(string s)
        {
            var m = Regex.Match(s, @"^CREATE\s+TABLE\s+(\[[^\]]+\]|[\w.]+)\s*\(", I);
            if (!m.Success) throw new SqlServerException("Incorrect CREATE TABLE syntax.");
            string table = m.Groups[1].Value;
            int open = m.Length - 1, close = MatchParen(s, open);
            if (close < 0) throw new SqlServerException("Incorrect CREATE TABLE syntax near '('.");
            var cols = new List<string>();
            var conv = new List<KeyValuePair<string, string>>();  // column, kind
            foreach (string def in SplitArgs(s.Substring(open + 1, close - open - 1)))
            {
                string d = Regex.Replace(def, @"\b(NON)?CLUSTERED\b", "", I);
                if (Regex.IsMatch(d, @"^(CONSTRAINT|PRIMARY|UNIQUE|FOREIGN|CHECK)\b", I)) { cols.Add(d); continue; }
                var c = Regex.Match(d, @"^(\[[^\]]+\]|""[^""]+""|\w+)\s+(\w+)\s*(\([^)]*\))?(.*)$", I);
                if (!c.Success) throw new SqlServerException("Incorrect column definition: " + d);
                string name = c.Groups[1].Value, type = c.Groups[2].Value.ToLowerInvariant(), args = c.Groups[3].Value, rest = c.Groups[4].Value;
                rest = Regex.Replace(rest, @"\bCOLLATE\s+\w+", "", I);
                rest = Regex.Replace(rest, @"DEFAULT\s+(datetime\('now','localtime'\))", "DEFAULT ($1)", I);
                if (Regex.IsMatch(rest, @"\bIDENTITY\b", I))
                {
                    // The seed and increment are dropped: IDENTITY(100, 5) numbers rows 1, 2, 3 as
                    // SQLite AUTOINCREMENT does, not 100, 105, 110 as SQL Server would.
                    rest = Regex.Replace(rest, @"\bIDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?", "", I);
                    rest = Regex.Replace(rest, @"\bPRIMARY\s+KEY\b", "", I);
                    cols.Add(name + " INTEGER PRIMARY KEY AUTOINCREMENT " + rest.Trim());
                    continue;
                }
                if (args.IndexOf("max", StringComparison.OrdinalIgnoreCase) >= 0) args = "";
                if (Array.IndexOf(CharTypes, type) >= 0) rest += " COLLATE TSQL";
                else if (Array.IndexOf(NumberTypes, type) >= 0) conv.Add(new KeyValuePair<string, string>(name, "number"));
                else if (Array.IndexOf(DateTypes, type) >= 0) conv.Add(new KeyValuePair<string, string>(name, "datetime"));
                string real = Array.IndexOf(DecimalTypes, type) >= 0 ? " real" : "";
                // The length in args is kept only as declared text; SQLite does not enforce it, so
                // a value too long for varchar(10) is stored whole, where SQL Server rejects it as
                // truncated data.
                cols.Add(name + " tsql_" + type + real + args + " " + rest.Trim());
            }
            var sb = new StringBuilder();
            sb.Append("CREATE TABLE ").Append(table).Append(" (\n  ").Append(string.Join(",\n  ", cols)).Append("\n);\n");
            if (conv.Count > 0)
            {
                string bare = Unbracket(table).Replace(".", "_").Replace("]", "");
                var checks = new StringBuilder();
                var sets = new List<string>();
                var texts = new List<string>();
                var names = new List<string>();
                foreach (var kv in conv)
                {
                    string msg = kv.Value == "datetime"
                        ? "Conversion failed when converting date and/or time from character string."
                        : "Error converting data type varchar to numeric.";
                    checks.Append("  SELECT RAISE(ABORT, '").Append(msg).Append("') WHERE NEW.").Append(kv.Key)
                          .Append(" IS NOT NULL AND tsql_conv(NEW.").Append(kv.Key).Append(", '").Append(kv.Value).Append("') IS NULL;\n");
                    sets.Add(kv.Key + " = tsql_conv(" + kv.Key + ", '" + kv.Value + "')");
                    texts.Add("typeof(" + kv.Key + ") = 'text'");
                    names.Add(kv.Key);
                }
                string body = " BEGIN\n" + checks + "  UPDATE " + table + " SET " + string.Join(", ", sets)
                    + " WHERE rowid = NEW.rowid AND (" + string.Join(" OR ", texts) + ");\nEND;\n";
                sb.Append("CREATE TRIGGER [tsql_").Append(bare).Append("_ins] AFTER INSERT ON ").Append(table).Append(body);
                sb.Append("CREATE TRIGGER [tsql_").Append(bare).Append("_upd] AFTER UPDATE OF ").Append(string.Join(", ", names))
                  .Append(" ON ").Append(table).Append(body);
            }
            return sb.ToString();
        }

        // ---------------------------------------------------------------- scripts and procedures

        /// <summary>Runs a T-SQL script: batches split on lines that are just GO; CREATE PROCEDURE is stored.</summary>
        internal static void RunScript(SqlServerConnection conn, string text)
        {
            foreach (string batch in Regex.Split(text, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                var lits = new List<string>();
                string hidden = Hide(batch, lits);
                if (hidden.Trim().Length == 0) continue;
                var proc = Regex.Match(hidden.Trim(), @"^CREATE\s+PROC(?:EDURE)?\s+(\[[^\]]+\]|[\w.]+)(.*?)\bAS\b(.*)$", I);
                if (proc.Success)
                {
                    StoreProcedure(conn, proc.Groups[1].Value, Unhide(proc.Groups[2].Value, lits), Unhide(proc.Groups[3].Value, lits));
                    continue;
                }
                foreach (string stmt in Split(hidden))
                    Execute(conn, null, Translate(stmt, conn), lits, null);
            }
        }

        static string ProcName(string name)
        {
            name = Regex.Replace(name.Trim(), @"^(\[dbo\]|dbo)\.", "", RegexOptions.IgnoreCase);
            return Unbracket(name);
        }

        static void StoreProcedure(SqlServerConnection conn, string name, string parameters, string body)
        {
            Execute(conn, null, "CREATE TABLE IF NOT EXISTS __Procedures (Name TEXT PRIMARY KEY COLLATE NOCASE, Params TEXT, Body TEXT)", null, null);
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "@Name", ProcName(name) }, { "@Params", parameters.Trim() }, { "@Body", body.Trim() }
            };
            Execute(conn, null, "INSERT OR REPLACE INTO __Procedures (Name, Params, Body) VALUES (@Name, @Params, @Body)", null, values);
        }

        /// <summary>
        /// Runs a stored procedure inside a savepoint. Body subset (statements end with ';'):
        /// UPDATE / INSERT / DELETE / SELECT, IF [NOT] EXISTS (query) statement-or-BEGIN..END,
        /// RAISERROR('msg', ...) (throws and rolls back), RETURN, SET NOCOUNT.
        /// </summary>
        internal static int ExecuteProcedure(SqlServerConnection conn, SqliteTransaction tx, string name, Func<string, object> parameterValue)
        {
            string pname = ProcName(Regex.Replace(name, @"^\s*EXEC(UTE)?\s+", "", RegexOptions.IgnoreCase));
            string parameters = null, body = null;
            try
            {
                using (var c = new SqliteCommand("SELECT Params, Body FROM __Procedures WHERE Name = @n", conn.Inner))
                {
                    c.Parameters.Add(new SqliteParameter("@n", pname));
                    using (var r = c.ExecuteReader())
                        if (r.Read()) { parameters = r.GetString(0); body = r.GetString(1); }
                }
            }
            catch (SqliteException) { }
            if (body == null) throw new SqlServerException("Could not find stored procedure '" + pname + "'.");

            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (Match p in Regex.Matches(parameters, @"@\w+")) values[p.Value] = parameterValue(p.Value) ?? DBNull.Value;

            var lits = new List<string>();
            string hidden = Hide(body, lits).Trim();
            var block = Regex.Match(hidden, @"^BEGIN\b(.*)\bEND\s*;?$", I);
            if (block.Success) hidden = block.Groups[1].Value;

            // On error the whole procedure is undone back to this savepoint; SQL Server by default
            // keeps the statements that already succeeded unless XACT_ABORT or an explicit
            // transaction rolls them back.
            Execute(conn, tx, "SAVEPOINT tsql_proc", null, null);
            try
            {
                int count = 0;
                RunBlock(conn, tx, hidden, lits, values, ref count);
                Execute(conn, tx, "RELEASE tsql_proc", null, null);
                return count;
            }
            catch
            {
                Execute(conn, tx, "ROLLBACK TO tsql_proc", null, null);
                Execute(conn, tx, "RELEASE tsql_proc", null, null);
                throw;
            }
        }

        /// <summary>Runs the statements of a procedure block; returns true when RETURN was reached.</summary>
        static bool RunBlock(SqlServerConnection conn, SqliteTransaction tx, string block, List<string> lits, Dictionary<string, object> values, ref int count)
        {
            foreach (string part in Split(block))
            {
                string s = part.Trim();
                Match m;
                // SET NOCOUNT is skipped, so the summed row count is still returned; in SQL Server
                // SET NOCOUNT ON makes ExecuteNonQuery return -1 for the procedure.
                if (Regex.IsMatch(s, @"^SET\s+NOCOUNT\b", I)) continue;
                // Any value after RETURN is ignored, and the caller gets the row count rather than
                // the procedure's return status.
                if (Regex.IsMatch(s, @"^RETURN\b", I)) return true;
                // Every RAISERROR throws with its message, whatever its severity, and its
                // arguments are not substituted; in SQL Server a severity of 10 or less is only an
                // informational message and does not stop the procedure.
                if ((m = Regex.Match(s, @"^RAISERROR\s*\(\s*N?\u0001(\d+)\u0002", I)).Success)
                    throw new SqlServerException(Literal(m.Groups[1].Value, lits));
                if ((m = Regex.Match(s, @"^IF\s+(NOT\s+)?EXISTS\s*\(", I)).Success)
                {
                    int open = m.Length - 1, close = MatchParen(s, open);
                    if (close < 0) throw new SqlServerException("Incorrect syntax near 'IF'.");
                    string cond = "SELECT EXISTS(" + Translate(s.Substring(open + 1, close - open - 1), conn) + ")";
                    bool exists = Convert.ToInt64(Scalar(conn, tx, cond, lits, values)) != 0;
                    string rest = s.Substring(close + 1).Trim();
                    var b = Regex.Match(rest, @"^BEGIN\b(.*)\bEND\s*;?$", I);
                    if (b.Success) rest = b.Groups[1].Value;
                    if (exists != m.Groups[1].Success && RunBlock(conn, tx, rest, lits, values, ref count)) return true;
                    continue;
                }
                // These statements raise an error here, and so does IF with any condition other
                // than EXISTS; SQL Server runs them.
                if (Regex.IsMatch(s, @"^(IF|WHILE|DECLARE|BEGIN|EXEC)\b", I))
                    throw new SqlServerException("The SQL Server stand-in does not support this statement in a procedure: " + Unhide(s, lits));
                count += Math.Max(0, Execute(conn, tx, Translate(s, conn), lits, values));
            }
            return false;
        }

        // ---------------------------------------------------------------- execution helpers

        /// <summary>Makes a SQLite command for hidden, translated text, binding the @parameters it uses.</summary>
        internal static SqliteCommand Command(SqlServerConnection conn, SqliteTransaction tx, string hidden, List<string> lits, Func<string, object> parameterValue)
        {
            var cmd = new SqliteCommand(lits == null ? hidden : Unhide(hidden, lits), conn.Inner);
            if (tx != null) cmd.Transaction = tx;
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (Match m in Regex.Matches(hidden, @"(?<![@\w])@\w+"))
            {
                if (!seen.Add(m.Value)) continue;
                object v = parameterValue == null ? null : parameterValue(m.Value);
                if (v == null) { cmd.Dispose(); throw new SqlServerException("Must declare the scalar variable \"" + m.Value + "\"."); }
                cmd.Parameters.Add(new SqliteParameter(m.Value, Bind(v)));
            }
            return cmd;
        }

        static Func<string, object> Lookup(Dictionary<string, object> values)
        {
            if (values == null) return null;
            return name => { object v; return values.TryGetValue(name, out v) ? v : null; };
        }

        static int Execute(SqlServerConnection conn, SqliteTransaction tx, string hidden, List<string> lits, Dictionary<string, object> values)
        {
            try
            {
                using (var cmd = Command(conn, tx, hidden, lits, Lookup(values))) return cmd.ExecuteNonQuery();
            }
            catch (SqliteException e) { throw Error(e); }
        }

        static object Scalar(SqlServerConnection conn, SqliteTransaction tx, string hidden, List<string> lits, Dictionary<string, object> values)
        {
            try
            {
                using (var cmd = Command(conn, tx, hidden, lits, Lookup(values))) return cmd.ExecuteScalar();
            }
            catch (SqliteException e) { throw Error(e); }
        }

        internal static SqlServerException Error(SqliteException e)
        {
            string msg = e.Message.Replace("\r", "").Trim('\n', ' ');
            // Only the last line of SQLite's message is kept, so callers see SQLite's wording and
            // not SQL Server's error text.
            return new SqlServerException(msg.Substring(msg.LastIndexOf('\n') + 1), e);
        }

        /// <summary>A .NET value as SQLite stores it (bit 0/1, decimal as REAL, datetime as text).</summary>
        internal static object Bind(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is bool) return (bool)v ? 1L : 0L;
            // Decimal parameters are passed as double, so a value such as 0.1m is stored as the
            // nearest binary fraction and not as SQL Server's exact decimal.
            if (v is decimal) return (double)(decimal)v;
            if (v is float) return (double)(float)v;
            if (v is DateTime) return FormatDate((DateTime)v);
            if (v is Guid) return v.ToString();
            if (v is Enum) return Convert.ToInt64(v);
            if (v is int || v is long || v is short || v is byte || v is uint || v is ushort || v is sbyte) return Convert.ToInt64(v);
            if (v is char) return v.ToString();
            return v;
        }

        // ---------------------------------------------------------------- values

        internal static string FormatDate(DateTime d)
        {
            return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv);
        }

        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm", "yyyy-M-d",
            "yyyy/M/d H:mm:ss", "yyyy/M/d H:mm", "yyyy/M/d", "yyyyMMdd", "yyyyMMdd H:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyy.M.d", "yyyy.M.d H:mm:ss"
        };

        /// <summary>Parses datetime text the way the program writes it; '' is 1900-01-01 like SQL Server.</summary>
        internal static DateTime? ParseDate(string s)
        {
            s = s.Trim();
            if (s.Length == 0) return new DateTime(1900, 1, 1);
            DateTime d;
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            if (DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            return null;
        }

        /// <summary>Parses numeric text; '' is 0 like SQL Server's int conversion.</summary>
        internal static decimal? ParseNumber(string s)
        {
            s = s.Trim();
            // An empty string becomes 0 for every numeric column type; SQL Server gives 0 only for
            // the integer types and raises a conversion error for decimal and numeric.
            if (s.Length == 0) return 0m;
            decimal d;
            if (decimal.TryParse(s, NumberStyles.Float, Inv, out d)) return d;
            // The texts 'true' and 'false' become 1 and 0 for every numeric type, while SQL Server
            // accepts them only when converting to bit.
            if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase)) return 1m;
            if (string.Equals(s, "false", StringComparison.OrdinalIgnoreCase)) return 0m;
            return null;
        }

        /// <summary>tsql_conv(value, 'datetime'|'number'): normalises text for storage; NULL when it cannot convert.</summary>
        [SqliteFunction(Name = "tsql_conv", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class ConvFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string s = args[0] as string;
                if (s == null) return args[0];
                if (Convert.ToString(args[1]) == "datetime")
                {
                    DateTime? d = ParseDate(s);
                    return d.HasValue ? (object)FormatDate(d.Value) : DBNull.Value;
                }
                decimal? n = ParseNumber(s);
                if (!n.HasValue) return DBNull.Value;
                if (n.Value == decimal.Truncate(n.Value) && Math.Abs(n.Value) < long.MaxValue) return (long)n.Value;
                return (double)n.Value;
            }
        }

        /// <summary>SQL Server-like text comparison: case-insensitive, trailing blanks ignored.</summary>
        [SqliteFunction(Name = "TSQL", FuncType = FunctionType.Collation)]
        sealed class TsqlCollation : SqliteFunction
        {
            public override int Compare(string a, string b)
            {
                // The comparison is ordinal after case folding, so ordering follows character
                // codes instead of the linguistic order of SQL Server's collations, and only
                // spaces, not other blanks, are trimmed.
                return string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
