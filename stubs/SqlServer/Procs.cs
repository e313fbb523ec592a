// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// EXEC of the three stored procedures the code calls (run natively, as worked out from their
// callers), and CREATE TABLE with SQL Server types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    partial class Engine
    {
        static string Q(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        /// <summary>
        /// Only the three procedure names in the switch run, as native code, with arguments taken
        /// by position. A procedure created in the database under any other name is not looked up
        /// and gives error 2812, unlike SQL Server, which runs it.
        /// </summary>
        void ExecProc(List<Token> st)
        {
            if (st.Count < 2 || !st[1].IsName) throw new SqlError("Incorrect syntax near 'exec'.");
            string proc = st[1].V;
            var args = new List<object>(); var outs = new List<string>();
            foreach (var a0 in Lexer.SplitCommas(st, 2, st.Count))
            {
                var a = a0;
                string outVar = null;
                if (a.Count == 2 && a[0].T == TT.Var && a[1].Is("output")) { outVar = a[0].V; a = a.GetRange(0, 1); }
                args.Add(Eval(a)); outs.Add(outVar);
            }
            object[] res;
            switch (proc.ToLowerInvariant())
            {
                case "getchildren": res = GetChildren(args); break;
                case "getnextrecordernum": res = GetNextRecorderNum(args); break;
                case "setfatherpath": res = SetFatherPath(args); break;
                default: throw new SqlError("Could not find stored procedure '" + proc + "'.", 2812);
            }
            for (int k = 0; k < outs.Count && k < res.Length; k++)
                if (outs[k] != null) { var v = GetVar(outs[k]); v.Value = ToVarType(res[k], v.Type); }
        }

        static string Arg(List<object> a, int i) { return i < a.Count && a[i] != null ? Values.ToText(a[i]) : ""; }

        string DimTable(string name)
        {
            if (!Database.Tables.ContainsKey(name)) throw new SqlError("Invalid object name '" + name + "'.", 208);
            return name;
        }

        List<long[]> Children(string table, IEnumerable<long> fathers)
        {
            // rows (OLAPKey, number of children) under the given fathers
            var res = new List<long[]>();
            var list = string.Join(",", fathers.Select(x => x.ToString(Inv)));
            if (list.Length == 0) return res;
            using (var c = Database.Conn.CreateCommand())
            {
                c.CommandText = "select a.OLAPKey, (select count(*) from " + Q(table) + " b where b.FatherKey = a.OLAPKey) from " + Q(table) +
                                " a where a.FatherKey in (" + list + ") and a.OLAPKey not in (" + list + ") order by a.OLAPKey";
                using (var r = c.ExecuteReader())
                    while (r.Read()) res.Add(new[] { Convert.ToInt64(r.GetValue(0), Inv), Convert.ToInt64(r.GetValue(1), Inv) });
            }
            return res;
        }

        /// <summary>getChildren(@CubeType, @OLAPKeyStr, @flag, @Result OUTPUT): comma list of the descendant OLAPKeys
        /// of the node in OLAP&lt;CubeType&gt;Dim ('' when none); flag '1': leaves only.</summary>
        object[] GetChildren(List<object> a)
        {
            string table = DimTable("OLAP" + Arg(a, 0) + "Dim");
            bool leavesOnly = Arg(a, 2).Trim() == "1";
            var seen = new HashSet<long>(); var result = new List<long>();
            var frontier = new List<long>();
            foreach (var part in Arg(a, 1).Split(','))
            {
                long k; if (long.TryParse(part.Trim().Trim('\''), NumberStyles.Integer, Inv, out k)) { frontier.Add(k); seen.Add(k); }
            }
            while (frontier.Count > 0)
            {
                var next = new List<long>();
                foreach (var row in Children(table, frontier))
                {
                    if (!seen.Add(row[0])) continue;
                    if (!leavesOnly || row[1] == 0) result.Add(row[0]);
                    next.Add(row[0]);
                }
                frontier = next;
            }
            var r = new object[Math.Max(4, a.Count)];
            r[3] = string.Join(",", result.Select(x => x.ToString(Inv)));
            return r;
        }

        /// <summary>getNextRecorderNum(@Prefix, @Table, @Column, @Length, @ReturnStr OUTPUT): the prefix followed by the
        /// next number (largest existing numeric suffix + 1), zero-padded to @Length digits.</summary>
        object[] GetNextRecorderNum(List<object> a)
        {
            string prefix = Arg(a, 0), table = DimTable(Arg(a, 1)), col = Arg(a, 2);
            long max = 0; int width = 0;
            using (var c = Database.Conn.CreateCommand())
            {
                c.CommandText = "select " + Q(col) + " from " + Q(table) + " where " + Q(col) + " like '" + prefix.Replace("'", "''").Replace("%", "") + "%'";
                using (var r = c.ExecuteReader())
                    while (r.Read())
                    {
                        var v = r.IsDBNull(0) ? "" : Convert.ToString(r.GetValue(0), Inv);
                        if (!v.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
                        var suf = v.Substring(prefix.Length).Trim();
                        long n; if (suf.Length > 0 && long.TryParse(suf, NumberStyles.None, Inv, out n)) { if (n > max) max = n; width = Math.Max(width, suf.Length); }
                    }
            }
            int len; if (!int.TryParse(Arg(a, 3).Trim(), out len)) len = width > 0 ? width : 4;
            var res = new object[Math.Max(5, a.Count)];
            res[4] = prefix + (max + 1).ToString(Inv).PadLeft(Math.Min(len, 30), '0');
            return res;
        }

        /// <summary>SetFatherPath(@OLAPKey): recomputes OLAPAgentDim.FatherPath (the names of the ancestors from the top
        /// down, without the root row 1, joined with '/') for the node and its whole subtree.</summary>
        object[] SetFatherPath(List<object> a)
        {
            const string table = "OLAPAgentDim";
            DimTable(table);
            long key; if (!long.TryParse(Arg(a, 0).Trim(), NumberStyles.Integer, Inv, out key)) throw new SqlError("SetFatherPath: bad OLAPKey '" + Arg(a, 0) + "'");
            var names = new Dictionary<long, string>(); var father = new Dictionary<long, long>();
            using (var c = Database.Conn.CreateCommand())
            {
                c.CommandText = "select OLAPKey, FatherKey, MainDemoName from " + table;
                using (var r = c.ExecuteReader())
                    while (r.Read())
                    {
                        long k = Convert.ToInt64(r.GetValue(0), Inv);
                        long f = r.IsDBNull(1) ? 0 : Convert.ToInt64(r.GetValue(1), Inv);
                        names[k] = r.IsDBNull(2) ? "" : Convert.ToString(r.GetValue(2), Inv);
                        father[k] = f;
                    }
            }
            if (!names.ContainsKey(key)) return new object[a.Count];
            Func<long, string> pathOf = k =>
            {
                var parts = new List<string>(); var seen = new HashSet<long> { k };
                long f; long cur = k;
                while (father.TryGetValue(cur, out f) && f != 0 && f != 1 && names.ContainsKey(f) && seen.Add(f)) { parts.Add(names[f]); cur = f; }
                parts.Reverse();
                return string.Join("/", parts);
            };
            var todo = new List<long> { key }; var done = new HashSet<long>();
            var kids = father.GroupBy(kv => kv.Value).ToDictionary(g => g.Key, g => g.Select(x => x.Key).ToList());
            using (var c = Database.Conn.CreateCommand())
            {
                c.CommandText = "update " + table + " set FatherPath = @p where OLAPKey = @k";
                var pp = c.CreateParameter(); pp.ParameterName = "@p"; c.Parameters.Add(pp);
                var pk = c.CreateParameter(); pk.ParameterName = "@k"; c.Parameters.Add(pk);
                while (todo.Count > 0)
                {
                    long k = todo[todo.Count - 1]; todo.RemoveAt(todo.Count - 1);
                    if (!done.Add(k)) continue;
                    pp.Value = pathOf(k); pk.Value = k; c.ExecuteNonQuery();
                    List<long> ch; if (kids.TryGetValue(k, out ch)) todo.AddRange(ch.Where(x => x != k));
                }
            }
            return new object[a.Count];
        }

        // ------------------------------------------------------------------ DDL: CREATE TABLE (the schema file)
        void Create(List<Token> st)
        {
            // Only CREATE TABLE name ( ... ) is accepted here, while other CREATE statements that
            // SQL Server runs, such as views, indexes or procedures, raise an error.
            if (st.Count < 4 || !st[1].Is("table") || st[3].T != TT.LP) throw new SqlError("only CREATE TABLE is supported by the stand-in");
            string table = st[2].V;
            var cols = new List<string>();
            string identity = null; SqlType identityType = null;
            foreach (var def in Lexer.SplitCommas(st, 4, Lexer.Match(st, 3)))
            {
                bool isId; SqlType ct;
                cols.Add(ColumnDef(def, out isId, out ct));
                if (isId) { identity = def[0].V; identityType = ct; }
            }
            Database.Exec("CREATE TABLE " + Q(table) + " (" + string.Join(", ", cols) + ")");
            if (identity != null)
                Database.Exec("INSERT INTO " + Database.IdentityTable + " (tbl, col, type) VALUES ('" + table.Replace("'", "''") + "', '" + identity.Replace("'", "''") + "', '" + identityType.Name.Replace("'", "''") + "')");
            Database.Reload();
            Done(0, 0, 0);
        }

        /// <summary>One SQL Server column definition, name type [IDENTITY(s,i)] [PRIMARY KEY] [NOT NULL] [DEFAULT literal],
        /// as a SQLite one.</summary>
        string ColumnDef(List<Token> def, out bool identity, out SqlType type)
        {
            identity = false;
            int i = 2;
            if (i < def.Count && def[i].T == TT.LP) i = Lexer.Match(def, i) + 1;
            type = Translate.TypeOf(def.GetRange(1, i - 1));
            var sb = new StringBuilder(Q(def[0].V) + " " + type.StorageDecl());
            // Column options are limited to those in the summary. NULL, CONSTRAINT, UNIQUE, CHECK
            // and REFERENCES, all valid in SQL Server, raise an error here, and DEFAULT takes its
            // value as one token only.
            for (; i < def.Count; i++)
            {
                if (def[i].Is("identity")) { identity = true; if (i + 1 < def.Count && def[i + 1].T == TT.LP) i = Lexer.Match(def, i + 1); }
                else if (def[i].Is("primary") || def[i].Is("not")) { sb.Append(def[i].Is("not") ? " NOT NULL" : " PRIMARY KEY"); i++; }
                else if (def[i].Is("default") && i + 1 < def.Count) { sb.Append(" DEFAULT " + def[i + 1].Render()); i++; }
                else throw new SqlError("column option '" + def[i].V + "' is not supported by the stand-in");
            }
            // An identity column becomes a SQLite AUTOINCREMENT key. The seed and increment inside
            // IDENTITY(s,i) are skipped, so numbering follows SQLite rather than the given seed
            // and step as in SQL Server, and any NOT NULL or DEFAULT options on that column are
            // dropped.
            return identity ? Q(def[0].V) + " INTEGER PRIMARY KEY AUTOINCREMENT" : sb.ToString();
        }
    }
}
