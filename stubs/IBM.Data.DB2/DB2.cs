// Stand-in for the IBM.Data.DB2 provider: connection, command, reader and enumerator with the provider's names,
// handing on to Npgsql against a PostgreSQL stand-in server (settings from the DB2_STUB_* environment variables).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace IBM.Data.DB2
{
    static class Stub
    {
        internal static string Env(string name, string def)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? def : v;
        }

        internal static NpgsqlConnection Connect(string database, string user, string password)
        {
            var b = new NpgsqlConnectionStringBuilder
            {
                Host = Env("DB2_STUB_HOST", "localhost"),
                Port = int.Parse(Env("DB2_STUB_PORT", "5432")),
                Database = database.ToLowerInvariant(),
                Username = user,
                Password = password
            };
            return new NpgsqlConnection(b.ConnectionString);
        }

        internal static NpgsqlConnection Connect()
        {
            return Connect(Env("DB2_STUB_DATABASE", "sample"), Env("DB2_STUB_USER", "db2inst1"), Env("DB2_STUB_PASSWORD", "db2inst1"));
        }
    }

    public class DB2Connection : IDisposable
    {
        internal readonly NpgsqlConnection Conn;

        public DB2Connection(string connectionString)
        {
            var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) keys[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
            }
            Func<string, string, string, string> get = (a, b, def) =>
                keys.ContainsKey(a) ? keys[a] : b != null && keys.ContainsKey(b) ? keys[b] : def;
            // Only the database, user id or uid, and password keys are read. A server key in the
            // string is ignored, and the host and port come from DB2_STUB_HOST and DB2_STUB_PORT,
            // unlike the real provider, which connects to the server the string names.
            Conn = Stub.Connect(get("database", null, Stub.Env("DB2_STUB_DATABASE", "sample")),
                get("user id", "uid", Stub.Env("DB2_STUB_USER", "db2inst1")),
                get("password", "pwd", Stub.Env("DB2_STUB_PASSWORD", "db2inst1")));
        }

        public void Open() { Conn.Open(); }
        public void Close() { Conn.Close(); }
        public void Dispose() { Conn.Dispose(); }
    }

    public class DB2Command : IDisposable
    {
        const string Ident = "(\"(?:[^\"]|\"\")*\"|[^\\s.\";]+)";
        static readonly Regex DropSpecific = new Regex(
            @"^\s*DROP\s+SPECIFIC\s+(PROCEDURE|FUNCTION)\s+" + Ident + @"\s*\.\s*" + Ident + @"\s*;?\s*$", RegexOptions.IgnoreCase);
        static readonly Regex DropTrigger = new Regex(
            @"^\s*DROP\s+TRIGGER\s+" + Ident + @"\s*\.\s*" + Ident + @"\s*;?\s*$", RegexOptions.IgnoreCase);

        readonly string text;
        readonly DB2Connection connection;
        NpgsqlCommand cmd;

        public DB2Command(string commandText, DB2Connection connection)
        {
            text = commandText;
            this.connection = connection;
        }

        /// <summary>
        /// A plain list of values bound by position to ? markers, unlike the real provider's
        /// DB2ParameterCollection of DB2Parameter objects.
        /// </summary>
        public List<object> Parameters { get; } = new List<object>();

        public DB2DataReader ExecuteReader() { return new DB2DataReader(Prepare().ExecuteReader()); }
        public int ExecuteNonQuery() { return Prepare().ExecuteNonQuery(); }
        public void Dispose() { if (cmd != null) cmd.Dispose(); }

        NpgsqlCommand Prepare()
        {
            // DROP SPECIFIC PROCEDURE or FUNCTION and DROP TRIGGER on schema.name are turned into
            // a PostgreSQL catalog lookup and drop. A name with no match throws
            // InvalidOperationException here, where the real provider raises a DB2Exception.
            Match m = DropSpecific.Match(text);
            if (m.Success)
            {
                string kind = m.Groups[1].Value.ToUpperInvariant();
                return Command(Lookup(
                    "SELECT format('DROP " + kind + " %s', p.oid::regprocedure) FROM pg_proc p " +
                    "JOIN pg_namespace n ON n.oid = p.pronamespace WHERE p.prokind = '" + char.ToLowerInvariant(kind[0]) +
                    "' AND n.nspname = @s AND p.proname || '_' || p.oid = @n",
                    Unquote(m.Groups[2].Value), Unquote(m.Groups[3].Value), "specific " + kind.ToLowerInvariant()), false);
            }
            m = DropTrigger.Match(text);
            if (m.Success)
                return Command(Lookup(
                    "SELECT format('DROP TRIGGER %I ON %I.%I', t.tgname, n.nspname, c.relname) FROM pg_trigger t " +
                    "JOIN pg_class c ON c.oid = t.tgrelid JOIN pg_namespace n ON n.oid = c.relnamespace " +
                    "WHERE NOT t.tgisinternal AND n.nspname = @s AND t.tgname = @n",
                    Unquote(m.Groups[1].Value), Unquote(m.Groups[2].Value), "trigger"), false);
            return Command(Parameters.Count == 0 ? text : Markers(text), true);
        }

        NpgsqlCommand Command(string sql, bool bind)
        {
            if (cmd != null) cmd.Dispose();
            cmd = new NpgsqlCommand(sql, connection.Conn);
            for (int i = 0; bind && i < Parameters.Count; i++)
                cmd.Parameters.AddWithValue("p" + (i + 1), Parameters[i] ?? DBNull.Value);
            return cmd;
        }

        string Lookup(string sql, string schema, string name, string what)
        {
            using (var q = new NpgsqlCommand(sql, connection.Conn))
            {
                q.Parameters.AddWithValue("s", schema);
                q.Parameters.AddWithValue("n", name);
                object found = q.ExecuteScalar();
                if (found == null || found is DBNull)
                    throw new InvalidOperationException("No " + what + " named " + schema + "." + name + " was found.");
                return (string)found;
            }
        }

        static string Unquote(string part)
        {
            return part.StartsWith("\"") ? part.Substring(1, part.Length - 2).Replace("\"\"", "\"") : part.ToUpperInvariant();
        }

        static string Markers(string sql)
        {
            var sb = new StringBuilder();
            char quote = '\0';
            int n = 0;
            foreach (char ch in sql)
            {
                if (quote != '\0') { if (ch == quote) quote = '\0'; }
                else if (ch == '\'' || ch == '"') quote = ch;
                else if (ch == '?') { sb.Append("@p").Append(++n); continue; }
                sb.Append(ch);
            }
            return sb.ToString();
        }
    }

    public class DB2DataReader : IDisposable
    {
        readonly NpgsqlDataReader reader;

        internal DB2DataReader(NpgsqlDataReader reader) { this.reader = reader; }

        public int FieldCount { get { return reader.FieldCount; } }
        /// <summary>
        /// Column names are always upper-cased here, even quoted mixed-case ones, which the real
        /// provider returns as stored.
        /// </summary>
        public string GetName(int i) { return reader.GetName(i).ToUpperInvariant(); }
        public bool Read() { return reader.Read(); }
        public object GetValue(int i) { return reader.GetValue(i); }
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
        public void Dispose() { reader.Dispose(); }
    }

    public class DB2Enumerator
    {
        public class DB2EnumInstance { public string InstanceName { get; set; } }
        public class DB2EnumDatabase { public string DatabaseName { get; set; } }

        static string Instance { get { return Stub.Env("DB2_STUB_INSTANCE", "DB2"); } }

        public List<DB2EnumInstance> GetInstances()
        {
            var list = new List<DB2EnumInstance>();
            try
            {
                using (var c = Stub.Connect()) c.Open();
                list.Add(new DB2EnumInstance { InstanceName = Instance });
            }
            catch (Exception) { }
            return list;
        }

        public List<DB2EnumDatabase> GetDatabases(string instanceName)
        {
            var list = new List<DB2EnumDatabase>();
            if (!string.Equals(instanceName, Instance, StringComparison.OrdinalIgnoreCase)) return list;
            using (var c = Stub.Connect())
            {
                c.Open();
                using (var q = new NpgsqlCommand("SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY 1", c))
                using (var r = q.ExecuteReader())
                    while (r.Read()) list.Add(new DB2EnumDatabase { DatabaseName = r.GetString(0).ToUpperInvariant() });
            }
            return list;
        }
    }
}
