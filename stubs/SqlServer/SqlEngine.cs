// Part of the SQL Server stand-in (see TdsServer.cs): keeps one SQLite file per database, a catalog
// of the database names in master.db, and rewrites the T-SQL shapes the program sends for SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public enum ValueKind { Text, Int, Long, Float, Bit, DateTime }

    public class StatementResult
    {
        public List<string> Columns;
        public List<ValueKind> Kinds;
        public List<object[]> Rows = new List<object[]>();
        public int RowsAffected = -1;
    }

    /// <summary>Database names and their files (master.db: sysdatabases).</summary>
    public class Catalog
    {
        private readonly string folder;
        private readonly object sync = new object();
        public readonly string MasterFile;

        public Catalog(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            MasterFile = Path.Combine(folder, "master.db");
            InitDatabase(MasterFile);
            Master("CREATE TABLE IF NOT EXISTS sysdatabases (name TEXT PRIMARY KEY COLLATE NOCASE, filename TEXT)");
            Master("INSERT OR REPLACE INTO sysdatabases VALUES ('master', @f)", null, MasterFile);
        }

        private object Master(string sql, string name = null, string file = null)
        {
            lock (sync)
                using (var conn = new SqliteConnection("Data Source=" + MasterFile + ";Version=3;"))
                {
                    conn.Open();
                    using (var cmd = new SqliteCommand(sql, conn))
                    {
                        if (name != null) cmd.Parameters.Add(new SqliteParameter("@n", name));
                        if (file != null) cmd.Parameters.Add(new SqliteParameter("@f", file));
                        return cmd.ExecuteScalar();
                    }
                }
        }

        public static string LocalPath(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>A new database file with the sysobjects view SqlClient users expect.</summary>
        public static void InitDatabase(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var conn = new SqliteConnection("Data Source=" + file + ";Version=3;"))
            {
                conn.Open();
                using (var cmd = new SqliteCommand("CREATE VIEW IF NOT EXISTS sysobjects AS SELECT name, "
                    + "CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'S' END AS xtype FROM sqlite_master", conn))
                    cmd.ExecuteNonQuery();
            }
        }

        public string Lookup(string name)
        {
            return Master("SELECT filename FROM sysdatabases WHERE name = @n", name) as string;
        }

        /// <summary>Where a database named without a file lives: the data folder.</summary>
        public string DefaultFile(string name)
        {
            return Path.Combine(folder, name + ".mdf");
        }

        public string OpenOrCreate(string name)
        {
            string file = Lookup(name);
            if (file != null) return file;
            file = DefaultFile(name);
            InitDatabase(file);
            Register(name, file);
            return file;
        }

        public void Create(string name, string file)
        {
            if (Lookup(name) != null) throw new Exception("Database '" + name + "' already exists. Choose a different database name.");
            if (File.Exists(file)) throw new Exception("Cannot create file '" + file + "' because it already exists.");
            InitDatabase(file);
            Register(name, file);
        }

        public void Register(string name, string file)
        {
            Master("INSERT OR REPLACE INTO sysdatabases (name, filename) VALUES (@n, @f)", name, file);
        }

        public void Forget(string name)
        {
            if (Lookup(name) == null) throw new Exception("The database '" + name + "' does not exist. Supply a valid database name.");
            Master("DELETE FROM sysdatabases WHERE name = @n", name);
        }
    }

    [SqliteFunction(Name = "tds_date", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class TdsDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            DateTime d;
            string s = Convert.ToString(args[0]);
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return args[0];
        }
    }

    /// <summary>Runs statements of one session against its database file.</summary>
    public class SqlEngine : IDisposable
    {
        static SqlEngine()
        {
            SqliteFunction.RegisterFunction(typeof(TdsDateFunction));
        }

        private readonly Catalog catalog;
        private readonly SqliteConnection conn;

        public SqlEngine(Catalog catalog, string file)
        {
            this.catalog = catalog;
            conn = new SqliteConnection("Data Source=" + file + ";Version=3;Default Timeout=30;");
            conn.Open();
        }

        public void Dispose()
        {
            conn.Dispose();
        }

        // ---- statement splitting and literal protection

        private static readonly Regex literalRg = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""", RegexOptions.Compiled);

        public static List<string> SplitStatements(string sql)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                Match m = literalRg.Match(sql, i);
                int end = m.Success ? m.Index : sql.Length;
                for (; i < end; i++)
                {
                    if (sql[i] == ';') { list.Add(sb.ToString()); sb.Clear(); }
                    else sb.Append(sql[i]);
                }
                if (m.Success) { sb.Append(m.Value); i = m.Index + m.Length; }
            }
            list.Add(sb.ToString());
            return list.FindAll(s => s.Trim() != "");
        }

        private static readonly Regex nPrefixRg = new Regex(@"(?<![\w@#$])N(?=\u0001)", RegexOptions.Compiled);
        /// <summary>
        /// Only a TOP n right after the leading SELECT becomes LIMIT; TOP (n), TOP ... PERCENT and
        /// TOP in subqueries pass through unchanged, unlike on SQL Server, which accepts them all.
        /// </summary>
        private static readonly Regex topRg = new Regex(@"^(\s*select\s+)top\s+(\d+)\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex identityRg = new Regex(@"\b(?:big)?int\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex getdateRg = new Regex(@"\bgetdate\s*\(\s*\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex maxRg = new Regex(@"\(\s*max\s*\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex dboRg = new Regex(@"\b(?:master\.)?dbo\.", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex placeRg = new Regex(@"\u0001(\d+)\u0001", RegexOptions.Compiled);

        /// <summary>Rewrites one T-SQL statement for SQLite; string literals and [names] stay as they are.</summary>
        public static string Translate(string sql)
        {
            var saved = new List<string>();
            string code = literalRg.Replace(sql, m => { saved.Add(m.Value); return "\u0001" + (saved.Count - 1) + "\u0001"; });
            code = nPrefixRg.Replace(code, "");
            string limit = "";
            code = topRg.Replace(code, m => { limit = " LIMIT " + m.Groups[2].Value; return m.Groups[1].Value; });
            code = identityRg.Replace(code, "INTEGER PRIMARY KEY AUTOINCREMENT");
            code = getdateRg.Replace(code, "datetime('now','localtime')");
            code = maxRg.Replace(code, "");
            code = dboRg.Replace(code, "");
            code = code.TrimEnd() + limit;
            return placeRg.Replace(code, m => saved[int.Parse(m.Groups[1].Value)]);
        }

        // ---- statements the server itself carries out

        private const string Arg = @"(N?'(?:[^']|'')*'|\[[^\]]*\]|[@\w.]+)";
        private static readonly Regex createDbRg = new Regex(@"^\s*CREATE\s+DATABASE\s+" + Arg + @"(?:.*?FILENAME\s*=\s*" + Arg + ")?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex backupRg = new Regex(@"^\s*BACKUP\s+DATABASE\s+" + Arg + @"\s+TO\s+DISK\s*=\s*" + Arg, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex fileListRg = new Regex(@"^\s*RESTORE\s+FILELISTONLY\s+FROM\s+DISK\s*=\s*" + Arg, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex restoreRg = new Regex(@"^\s*RESTORE\s+DATABASE\s+" + Arg + @"\s+FROM\s+DISK\s*=\s*" + Arg + @"(?:.*?\bMOVE\s+" + Arg + @"\s+TO\s+" + Arg + ")?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex detachRg = new Regex(@"^\s*(?:EXEC(?:UTE)?\s+)?(?:master\.dbo\.)?sp_detach_db\s+(?:@dbname\s*=\s*)?" + Arg, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// These statements are accepted and do nothing, so SET options, database options and
        /// column type changes never take effect, unlike on SQL Server.
        /// </summary>
        private static readonly Regex noOpRg = new Regex(@"^\s*(ALTER\s+DATABASE\b|SET\s|ALTER\s+TABLE\s+\S+\s+ALTER\s+COLUMN\b)", RegexOptions.IgnoreCase);
        private static readonly Regex writeRg = new Regex(@"^\s*(?:insert\s+into|update)\s+(\[[^\]]+\]|\w+)", RegexOptions.IgnoreCase);

        private static string Value(Group g, Dictionary<string, object> parameters)
        {
            string s = g.Value;
            object v;
            if (s.StartsWith("@")) return parameters.TryGetValue(s, out v) ? Convert.ToString(v) : "";
            if (s.StartsWith("N'")) s = s.Substring(1);
            if (s.StartsWith("'")) return s.Substring(1, s.Length - 2).Replace("''", "'");
            if (s.StartsWith("[")) return s.Substring(1, s.Length - 2);
            return s;
        }

        public StatementResult Run(string sql, Dictionary<string, object> parameters)
        {
            var result = new StatementResult();
            Match m;
            if ((m = createDbRg.Match(sql)).Success)
            {
                string name = Value(m.Groups[1], parameters);
                string file = m.Groups[2].Success ? Catalog.LocalPath(Value(m.Groups[2], parameters)) : null;
                catalog.Create(name, file ?? catalog.DefaultFile(name));
            }
            else if ((m = backupRg.Match(sql)).Success)
            {
                string file = catalog.Lookup(Value(m.Groups[1], parameters));
                if (file == null) throw new Exception("Could not locate entry in sysdatabases for database '" + Value(m.Groups[1], parameters) + "'.");
                string target = Catalog.LocalPath(Value(m.Groups[2], parameters));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // The backup is a plain copy of the SQLite file rather than SQL Server backup
                // media, so SQL Server cannot restore it.
                File.Copy(file, target, true);
            }
            else if ((m = fileListRg.Match(sql)).Success)
            {
                string file = Value(m.Groups[1], parameters);
                if (!File.Exists(Catalog.LocalPath(file))) throw new Exception("Cannot open backup device '" + file + "'.");
                // Fixed rows with three columns whatever the backup holds; SQL Server reads the
                // logical names from the backup and returns many more columns.
                result.Columns = new List<string> { "LogicalName", "PhysicalName", "Type" };
                result.Kinds = new List<ValueKind> { ValueKind.Text, ValueKind.Text, ValueKind.Text };
                result.Rows.Add(new object[] { "Data", file, "D" });
                result.Rows.Add(new object[] { "Data_log", file, "L" });
            }
            else if ((m = restoreRg.Match(sql)).Success)
            {
                string name = Value(m.Groups[1], parameters);
                string source = Catalog.LocalPath(Value(m.Groups[2], parameters));
                if (!File.Exists(source)) throw new Exception("Cannot open backup device '" + source + "'.");
                string target = m.Groups[4].Success ? Catalog.LocalPath(Value(m.Groups[4], parameters)) : catalog.Lookup(name) ?? catalog.DefaultFile(name);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                catalog.Register(name, target);
            }
            else if ((m = detachRg.Match(sql)).Success)
                catalog.Forget(Value(m.Groups[1], parameters));
            else if (!noOpRg.IsMatch(sql))
                RunSqlite(Translate(sql), parameters, result);
            return result;
        }

        private void RunSqlite(string sql, Dictionary<string, object> parameters, StatementResult result)
        {
            using (var cmd = new SqliteCommand(sql, conn))
            {
                foreach (var p in parameters)
                    if (sql.IndexOf(p.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                        cmd.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount > 0)
                    {
                        result.Columns = new List<string>();
                        for (int c = 0; c < reader.FieldCount; c++) result.Columns.Add(reader.GetName(c));
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            for (int c = 0; c < row.Length; c++) row[c] = ReadValue(reader, c);
                            result.Rows.Add(row);
                        }
                        result.Kinds = new List<ValueKind>();
                        for (int c = 0; c < result.Columns.Count; c++) result.Kinds.Add(KindOf(result.Rows, c));
                    }
                    else
                        result.RowsAffected = reader.RecordsAffected;
                }
            }
            Match m = writeRg.Match(sql);
            if (m.Success && result.Columns == null) NormaliseDates(m.Groups[1].Value);
        }

        private static object ReadValue(SqliteDataReader reader, int c)
        {
            try
            {
                object v = reader.GetValue(c);
                return v is DBNull ? null : v;
            }
            catch (Exception)
            {
                try { return reader.GetString(c); } catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// Kinds come from the values read, not from declared column types: a column with no rows
        /// or only nulls is sent as text, and mixed kinds fall back to text.
        /// </summary>
        private static ValueKind KindOf(List<object[]> rows, int c)
        {
            ValueKind? kind = null;
            foreach (object[] row in rows)
            {
                object v = row[c];
                if (v == null) continue;
                ValueKind k = v is string ? ValueKind.Text
                    : v is long || v is int || v is short || v is byte ? (Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue ? ValueKind.Int : ValueKind.Long)
                    : v is double || v is float || v is decimal ? ValueKind.Float
                    : v is bool ? ValueKind.Bit
                    : v is DateTime ? ValueKind.DateTime : ValueKind.Text;
                if (kind == null) kind = k;
                else if (kind != k)
                {
                    if ((kind == ValueKind.Int && k == ValueKind.Long) || (kind == ValueKind.Long && k == ValueKind.Int)) kind = ValueKind.Long;
                    else return ValueKind.Text;
                }
            }
            return kind ?? ValueKind.Text;
        }

        /// <summary>Dates written as culture text are stored as yyyy-MM-dd HH:mm:ss so they sort and read back.</summary>
        private void NormaliseDates(string table)
        {
            var dateColumns = new List<string>();
            // Dates stay text in SQLite and are only rewritten after an insert or update, so a
            // date column can still hold unparsable text where SQL Server would refuse it.
            using (var cmd = new SqliteCommand("PRAGMA table_info(" + table + ")", conn))
            using (SqliteDataReader r = cmd.ExecuteReader())
                while (r.Read())
                    if (Convert.ToString(r["type"]).IndexOf("date", StringComparison.OrdinalIgnoreCase) >= 0)
                        dateColumns.Add(Convert.ToString(r["name"]));
            foreach (string col in dateColumns)
                using (var cmd = new SqliteCommand("UPDATE " + table + " SET [" + col + "] = tds_date([" + col + "]) WHERE [" + col
                    + "] IS NOT NULL AND [" + col + "] NOT GLOB '[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]*'", conn))
                    cmd.ExecuteNonQuery();
        }
    }
}
