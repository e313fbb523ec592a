// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// The SQLite database behind it: opening/creating it from the schema file, and the map of
// table columns to their declared SQL Server types.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class TableInfo
    {
        public string Name;
        public List<string> Columns = new List<string>();
        public Dictionary<string, SqlType> Types = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
        public string Identity;
    }

    static class Database
    {
        /// <summary>All SQLite work runs under this lock, one batch at a time.</summary>
        public static readonly object Lock = new object();
        public static SqliteConnection Conn;
        public static Dictionary<string, TableInfo> Tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        // column name -> SQL Server type, over all tables (null when the tables disagree)
        static Dictionary<string, SqlType> byName = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);

        public const string IdentityTable = "__standin_identity";

        public static void Open(string file, string schema)
        {
            Functions.Register();
            bool create = !File.Exists(file);
            if (create)
            {
                string tmp = file + ".creating";
                if (File.Exists(tmp)) File.Delete(tmp);
                var dir = Path.GetDirectoryName(Path.GetFullPath(file));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                Conn = new SqliteConnection("Data Source=" + tmp);
                Conn.Open();
                Exec("PRAGMA journal_mode=MEMORY");
                Exec("PRAGMA synchronous=OFF");
                Exec("CREATE TABLE IF NOT EXISTS " + IdentityTable + " (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, type TEXT)");
                Reload();
                if (schema != null && File.Exists(schema))
                {
                    var engine = new Engine();
                    int errors = engine.RunScript(File.ReadAllText(schema));
                    Console.Error.WriteLine("schema " + schema + " loaded, " + Tables.Count + " tables, " + errors + " statements failed");
                }
                else Console.Error.WriteLine("warning: schema file " + schema + " not found, starting with an empty database");
                Conn.Close(); Conn.Dispose(); Conn = null;
                SqliteConnection.ClearAllPools();
                File.Move(tmp, file);
            }
            Conn = new SqliteConnection("Data Source=" + file);
            Conn.Open();
            Exec("PRAGMA journal_mode=WAL");
            Exec("PRAGMA busy_timeout=10000");
            Exec("PRAGMA synchronous=NORMAL");
            Exec("CREATE TABLE IF NOT EXISTS " + IdentityTable + " (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, type TEXT)");
            Reload();
        }

        public static void Exec(string sql)
        {
            using (var c = Conn.CreateCommand()) { c.CommandText = sql; c.ExecuteNonQuery(); }
        }

        public static object Scalar(string sql)
        {
            using (var c = Conn.CreateCommand()) { c.CommandText = sql; return c.ExecuteScalar(); }
        }

        /// <summary>Reads the table list and column types back from SQLite.</summary>
        public static void Reload()
        {
            var tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
            var names = new List<string>();
            using (var c = Conn.CreateCommand())
            {
                c.CommandText = "select name from sqlite_master where type = 'table' and name not like 'sqlite_%' and name <> '" + IdentityTable + "'";
                using (var r = c.ExecuteReader()) while (r.Read()) names.Add(r.GetString(0));
            }
            var ident = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            using (var c = Conn.CreateCommand())
            {
                c.CommandText = "select tbl, col, type from " + IdentityTable;
                using (var r = c.ExecuteReader()) while (r.Read()) ident[r.GetString(0) + "." + r.GetString(1)] = SqlType.ParseName(r.GetString(2)) ?? SqlType.BigInt;
            }
            foreach (var n in names)
            {
                var ti = new TableInfo { Name = n };
                using (var c = Conn.CreateCommand())
                {
                    c.CommandText = "PRAGMA table_info(\"" + n.Replace("\"", "\"\"") + "\")";
                    using (var r = c.ExecuteReader())
                        while (r.Read())
                        {
                            string col = Convert.ToString(r.GetValue(1));
                            string decl = Convert.ToString(r.GetValue(2));
                            SqlType t;
                            if (!ident.TryGetValue(n + "." + col, out t))
                                t = SqlType.FromStorageDecl(decl) ?? SqlType.Text;
                            else ti.Identity = col;
                            // Any INTEGER primary-key column is taken as the table's identity
                            // column here, while SQL Server treats a column as identity only when
                            // it is declared with IDENTITY.
                            if (decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase) && Convert.ToInt64(r.GetValue(5)) > 0) ti.Identity = col;
                            ti.Columns.Add(col);
                            ti.Types[col] = t;
                        }
                }
                tables[n] = ti;
            }
            var bn = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            var conflict = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var ti in tables.Values)
                foreach (var kv in ti.Types)
                {
                    SqlType old;
                    if (bn.TryGetValue(kv.Key, out old))
                    {
                        if (old != null && old.K != kv.Value.K)
                        {
                            // int vs bigint: keep the wider; other disagreements: unknown
                            if (old.IsInteger && kv.Value.IsInteger) bn[kv.Key] = SqlType.Higher(old, kv.Value);
                            else conflict.Add(kv.Key);
                        }
                    }
                    else bn[kv.Key] = kv.Value;
                }
            foreach (var c in conflict) bn[c] = null;
            Tables = tables;
            byName = bn;
        }

        public static SqlType ColumnType(string col)
        {
            SqlType t;
            return col != null && byName.TryGetValue(col, out t) ? t : null;
        }

        public static SqlType ColumnType(string table, string col)
        {
            TableInfo ti; SqlType t;
            if (table != null && Tables.TryGetValue(table, out ti) && ti.Types.TryGetValue(col, out t)) return t;
            return null;
        }
    }
}
