// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is Windows-only and not served.
// It runs the callers' SQL CE text unchanged over SQLite (Microsoft.Data.Sqlite), mapping the dialect
// at run time, and hands values back typed by each column's declared type, as SQL CE does.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, int nativeError, Exception inner = null) : base(message, inner)
        {
            NativeError = nativeError;
        }

        /// <summary>SQL CE's error number: 25016 lock time-out, 25046 file not found, 25114 file exists.</summary>
        public int NativeError { get; private set; }

        internal static SqlCeException From(SqliteException e)
        {
            int native = e.SqliteErrorCode == 5 || e.SqliteErrorCode == 6 ? 25016 : e.SqliteErrorCode == 14 ? 25046 : e.SqliteErrorCode;
            return new SqlCeException(e.Message, native, e);
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal SqliteConnection Inner;
        internal SqlCeTransaction Current;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = DataSourceOf(connectionString),
                Mode = SqliteOpenMode.ReadWrite,
                DefaultTimeout = 5,
                Pooling = false
            }.ToString());
        }

        public string ConnectionString { get; private set; }

        public ConnectionState State { get { return Inner.State; } }

        /// <summary>The file named by "Data Source=" in a SQL CE connection string; other keys are ignored.</summary>
        internal static string DataSourceOf(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Replace(" ", "").Equals("DataSource", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim().Trim('"', '\'');
            }
            throw new ArgumentException("The connection string has no Data Source.");
        }

        /// <summary>The file of a connection string, which must exist, as SQL CE requires of a database it opens.</summary>
        internal static string ExistingDataSourceOf(string connectionString)
        {
            string file = DataSourceOf(connectionString);
            if (!File.Exists(file))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + file + " ]", 25046);
            return file;
        }

        public void Open()
        {
            ExistingDataSourceOf(ConnectionString);
            try { Inner.Open(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public SqlCeTransaction BeginTransaction()
        {
            try { return Current = new SqlCeTransaction(this, Inner.BeginTransaction(true)); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class SqlCeTransaction : IDisposable
    {
        internal SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            Connection = connection;
            Inner = inner;
        }

        public SqlCeConnection Connection { get; private set; }

        public void Commit()
        {
            try { Inner.Commit(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
            finally { Connection.Current = null; }
        }

        public void Rollback()
        {
            Inner.Rollback();
            Connection.Current = null;
        }

        public void Dispose()
        {
            Inner.Dispose();
            if (Connection.Current == this)
                Connection.Current = null;
        }
    }

    public class SqlCeParameter
    {
        public SqlCeParameter(string name, SqlDbType type, int size = 0)
        {
            ParameterName = name;
            SqlDbType = type;
            Size = size;
        }

        public string ParameterName { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public int Size { get; set; }
        public object Value { get; set; }

        /// <summary>The value as SQLite stores it: enums as numbers, dates as sortable text.</summary>
        internal object Bound()
        {
            object v = Value;
            if (v == null || v == DBNull.Value)
                return DBNull.Value;
            if (v is Enum)
                v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()), CultureInfo.InvariantCulture);
            if (v is DateTime)
                return ((DateTime)v).ToString(SqlCeDataReader.DateFormat, CultureInfo.InvariantCulture);
            if (SqlDbType == SqlDbType.Bit && !(v is bool))
                return Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
            if (v is char)
                return v.ToString();
            return v;
        }
    }

    public class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public SqlCeParameter Add(string name, SqlDbType type)
        {
            return Add(name, type, 0);
        }

        public SqlCeParameter Add(string name, SqlDbType type, int size)
        {
            SqlCeParameter p = new SqlCeParameter(name, type, size);
            Add(p);
            return p;
        }

        public SqlCeParameter AddWithValue(string name, object value)
        {
            SqlCeParameter p = Add(name, value is byte[] ? SqlDbType.Image : SqlDbType.Variant);
            p.Value = value;
            return p;
        }

        public SqlCeParameter this[string name]
        {
            get { return Find(p => Bare(p.ParameterName).Equals(Bare(name), StringComparison.OrdinalIgnoreCase)); }
        }

        internal static string Bare(string name)
        {
            return name.TrimStart('@', ':', '$');
        }
    }

    public class SqlCeCommand : IDisposable
    {
        public SqlCeCommand() : this(null, null, null) { }

        public SqlCeCommand(string commandText, SqlCeConnection connection) : this(commandText, connection, null) { }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
        {
            CommandText = commandText;
            Connection = connection;
            Transaction = transaction;
            CommandType = CommandType.Text;
            Parameters = new SqlCeParameterCollection();
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public SqlCeConnection Connection { get; set; }
        public SqlCeTransaction Transaction { get; set; }
        public SqlCeParameterCollection Parameters { get; private set; }

        SqliteCommand Build()
        {
            SqliteCommand c = Connection.Inner.CreateCommand();
            c.CommandText = SqlCeDialect.ToSqlite(CommandText);
            SqlCeTransaction t = Transaction ?? Connection.Current;
            if (t != null)
                c.Transaction = t.Inner;
            HashSet<string> named = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // SQL CE binds a name once; a later duplicate of the same name is ignored.
            foreach (SqlCeParameter p in Parameters)
                if (named.Add(SqlCeParameterCollection.Bare(p.ParameterName)))
                    c.Parameters.AddWithValue("@" + SqlCeParameterCollection.Bare(p.ParameterName), p.Bound());
            return c;
        }

        public int ExecuteNonQuery()
        {
            try
            {
                using (SqliteCommand c = Build())
                    return c.ExecuteNonQuery();
            }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public object ExecuteScalar()
        {
            using (SqlCeDataReader r = ExecuteReader())
                return r.Read() ? r.GetValue(0) : null;
        }

        public SqlCeDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            SqliteCommand c = Build();
            try { return new SqlCeDataReader(c, c.ExecuteReader()); }
            catch (SqliteException e) { c.Dispose(); throw SqlCeException.From(e); }
        }

        public void Dispose() { }
    }

    public class SqlCeDataReader : IDisposable
    {
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        readonly SqliteCommand command;
        readonly SqliteDataReader inner;

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader inner)
        {
            this.command = command;
            this.inner = inner;
        }

        public int FieldCount { get { return inner.FieldCount; } }

        public bool Read()
        {
            try { return inner.Read(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public string GetName(int i) { return inner.GetName(i); }
        public bool IsDBNull(int i) { return inner.IsDBNull(i); }
        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public string GetString(int i) { return (string)GetValue(i); }
        public DateTime GetDateTime(int i) { return (DateTime)GetValue(i); }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] data = (byte[])GetValue(i);
            if (buffer == null)
                return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - fieldOffset));
            Array.Copy(data, fieldOffset, buffer, bufferOffset, n);
            return n;
        }

        /// <summary>The value typed as SQL CE types the column's declared type (COUNT(*) an int).</summary>
        public object GetValue(int i)
        {
            object raw = inner.GetValue(i);
            if (raw == DBNull.Value)
                return raw;
            string type = Regex.Replace(inner.GetDataTypeName(i).ToLowerInvariant(), @"\s*\(.*$", "");
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "tinyint": return Convert.ToByte(raw, inv);
                case "smallint": return Convert.ToInt16(raw, inv);
                case "bigint": return Convert.ToInt64(raw, inv);
                case "bit": return Convert.ToInt64(raw, inv) != 0;
                case "datetime": return raw is string ? DateTime.Parse((string)raw, inv) : Convert.ToDateTime(raw, inv);
                case "image": case "varbinary": case "binary": case "blob":
                    return raw as byte[] ?? Encoding.UTF8.GetBytes(raw.ToString());
                case "nvarchar": case "nchar": case "ntext": case "varchar": case "text":
                    return raw as string ?? Convert.ToString(raw, inv);
                case "float": case "real": return Convert.ToDouble(raw, inv);
                case "numeric": case "decimal": case "money": return Convert.ToDecimal(raw, inv);
            }
            if (raw is long && (long)raw >= int.MinValue && (long)raw <= int.MaxValue)
                return (int)(long)raw;
            return raw;
        }

        public void Close() { inner.Close(); }

        public void Dispose()
        {
            inner.Dispose();
            command.Dispose();
        }
    }

    /// <summary>Creates the database file that a SQL CE connection string names.</summary>
    public class SqlCeEngine : IDisposable
    {
        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        public void CreateDatabase()
        {
            string file = SqlCeConnection.DataSourceOf(LocalConnectionString);
            if (File.Exists(file))
                throw new SqlCeException("File already exists. Try using a different database name. [ File name = " + file + " ]", 25114);
            using (SqliteConnection c = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                c.Open();
                using (SqliteCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA user_version = 1";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Tells whether the file is a sound database (SQLite's integrity check).</summary>
        public bool Verify()
        {
            try
            {
                using (SqliteConnection c = Open(SqlCeConnection.ExistingDataSourceOf(LocalConnectionString)))
                    return "ok".Equals(Scalar(c, "PRAGMA integrity_check"));
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the database from the rows it can read, in place or into the file that
        /// connectionString names. RecoverAllOrFail fails when a row can't be read; the other
        /// options keep the rows read before a damaged one.
        /// </summary>
        public void Repair(string connectionString, RepairOption options)
        {
            string source = SqlCeConnection.ExistingDataSourceOf(LocalConnectionString);
            string target = connectionString == null ? source + ".repair" : SqlCeConnection.DataSourceOf(connectionString);
            File.Delete(target);
            try
            {
                using (SqliteConnection from = Open(source))
                using (SqliteConnection to = Open(target))
                {
                    List<string[]> tables = new List<string[]>();
                    using (SqliteCommand cmd = new SqliteCommand("SELECT name, sql FROM sqlite_master WHERE type = 'table' AND sql IS NOT NULL", from))
                    using (SqliteDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            tables.Add(new[] { r.GetString(0), r.GetString(1) });
                    foreach (string[] table in tables)
                    {
                        new SqliteCommand(table[1], to).ExecuteNonQuery();
                        CopyRows(from, to, table[0], options);
                    }
                }
            }
            catch (SqliteException e)
            {
                File.Delete(target);
                throw SqlCeException.From(e);
            }
            if (connectionString == null)
                File.Move(target, source, true);
        }

        static void CopyRows(SqliteConnection from, SqliteConnection to, string table, RepairOption options)
        {
            using (SqliteTransaction t = to.BeginTransaction())
            {
                try
                {
                    using (SqliteCommand read = new SqliteCommand("SELECT * FROM \"" + table + "\"", from))
                    using (SqliteDataReader r = read.ExecuteReader())
                        while (r.Read())
                        {
                            SqliteCommand insert = new SqliteCommand("", to, t);
                            List<string> names = new List<string>();
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                names.Add("@p" + i);
                                insert.Parameters.AddWithValue("@p" + i, r.GetValue(i));
                            }
                            insert.CommandText = "INSERT INTO \"" + table + "\" VALUES (" + string.Join(", ", names) + ")";
                            insert.ExecuteNonQuery();
                        }
                }
                catch (SqliteException) when (options != RepairOption.RecoverAllOrFail)
                {
                }
                t.Commit();
            }
        }

        /// <summary>Compacts the database in place, or into the file that connectionString names.</summary>
        public void Compact(string connectionString)
        {
            using (SqliteConnection c = Open(SqlCeConnection.ExistingDataSourceOf(LocalConnectionString)))
            using (SqliteCommand cmd = new SqliteCommand(connectionString == null ? "VACUUM" : "VACUUM INTO @target", c))
            {
                if (connectionString != null)
                    cmd.Parameters.AddWithValue("@target", SqlCeConnection.DataSourceOf(connectionString));
                try { cmd.ExecuteNonQuery(); }
                catch (SqliteException e) { throw SqlCeException.From(e); }
            }
        }

        static SqliteConnection Open(string file)
        {
            SqliteConnection c = new SqliteConnection("Data Source=" + file + ";Pooling=False");
            c.Open();
            return c;
        }

        static object Scalar(SqliteConnection c, string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, c))
                return cmd.ExecuteScalar();
        }

        public void Dispose() { }
    }

    public enum RepairOption
    {
        DeleteCorruptedRows,
        RecoverAllPossibleRows,
        RecoverAllOrFail
    }

    /// <summary>Maps SQL CE's dialect to SQLite's outside string literals.</summary>
    internal static class SqlCeDialect
    {
        static readonly Regex Literal = new Regex(@"N?'(?:[^']|'')*'");

        internal static string ToSqlite(string sql)
        {
            StringBuilder sb = new StringBuilder();
            int at = 0;
            foreach (Match m in Literal.Matches(sql))
            {
                sb.Append(MapCode(sql.Substring(at, m.Index - at), at > 0, true));
                sb.Append(m.Value.StartsWith("N") ? m.Value.Substring(1) : m.Value);
                at = m.Index + m.Length;
            }
            sb.Append(MapCode(sql.Substring(at), at > 0, false));
            string s = sb.ToString();
            s = MapCharIndex(s);
            Match top = Regex.Match(s, @"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            if (top.Success)
                s = s.Remove(top.Index, top.Length).Insert(top.Index, "SELECT").TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            return s;
        }

        static string MapCode(string code, bool afterLiteral, bool beforeLiteral)
        {
            // '+' that joins a string literal becomes '||'.
            if (afterLiteral)
                code = Regex.Replace(code, @"^\s*\+", " ||");
            if (beforeLiteral)
                code = Regex.Replace(code, @"\+\s*$", "|| ");
            code = Regex.Replace(code, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"(?:\[[^\]]+\]\.){2,}(\[[^\]]+\])", "$1");
            code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\bLEN\s*\(", "LENGTH(", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(code, @"^\s*CREATE\s+TABLE", RegexOptions.IgnoreCase))
                code = Regex.Replace(code, @"\b(nvarchar|nchar|ntext)\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
            return code;
        }

        /// <summary>CHARINDEX(find, text) becomes INSTR(text, find).</summary>
        static string MapCharIndex(string s)
        {
            Match m;
            while ((m = Regex.Match(s, @"\bCHARINDEX\s*\(", RegexOptions.IgnoreCase)).Success)
            {
                List<string> args = new List<string>();
                int depth = 0, start = m.Index + m.Length, i = start;
                bool quoted = false;
                for (; i < s.Length; i++)
                {
                    char c = s[i];
                    if (c == '\'') quoted = !quoted;
                    if (quoted) continue;
                    if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) break;
                    else if (c == ',' && depth == 0) { args.Add(s.Substring(start, i - start)); start = i + 1; }
                }
                args.Add(s.Substring(start, i - start));
                s = s.Substring(0, m.Index) + "INSTR(" + args[1].Trim() + ", " + args[0].Trim() + ")" + s.Substring(i + 1);
            }
            return s;
        }
    }
}
