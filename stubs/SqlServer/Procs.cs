// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// EXEC of the three stored procedures the code calls (run natively, as worked out from their
// callers), and DDL: CREATE/ALTER/DROP TABLE with SQL Server types.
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

        void ExecProc(List<Token> st)
        {
            int i = 1;
            if (i + 1 < st.Count && st[i].T == TT.Var && st[i + 1].IsOp("=")) i += 2;   // exec @ret = proc
            if (i >= st.Count || !st[i].IsName) throw new SqlError("Incorrect syntax near 'exec'.");
            string proc = st[i].V; i++;
            while (i + 1 < st.Count && st[i].T == TT.Dot && st[i + 1].IsName) { proc = st[i + 1].V; i += 2; }
            var args = new List<object>(); var outs = new List<string>();
            if (i < st.Count && st[i].T == TT.LP && Lexer.Match(st, i) == st.Count - 1) st = st.GetRange(0, st.Count - 1).Where((x, k) => k != i).ToList();
            foreach (var a0 in Lexer.SplitCommas(st, i, st.Count))
            {
                var a = a0;
                if (a.Count >= 2 && a[0].T == TT.Var && a[1].IsOp("=")) a = a.GetRange(2, a.Count - 2);  // @param = value
                string outVar = null;
                if (a.Count >= 2 && (a[a.Count - 1].Is("output") || a[a.Count - 1].Is("out")))
                {
                    a = a.GetRange(0, a.Count - 1);
                    if (a.Count == 1 && a[0].T == TT.Var) outVar = a[0].V;
                }
                object v;
                if (a.Count == 1 && a[0].T == TT.Ident && !a[0].Is("null") && !a[0].Is("default")) v = a[0].V;
                else if (a.Count == 1 && (a[0].Is("null") || a[0].Is("default"))) v = null;
                else if (a.Count == 0) v = null;
                else v = Eval(a);
                args.Add(v); outs.Add(outVar);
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

        // ------------------------------------------------------------------ DDL
        static List<Token> Clean(List<Token> st)
        {
            // drop dbo. prefixes
            var o = new List<Token>();
            for (int i = 0; i < st.Count; i++)
            {
                if (st[i].Is("dbo") && i + 1 < st.Count && st[i + 1].T == TT.Dot) { i++; continue; }
                o.Add(st[i]);
            }
            return o;
        }

        void Create(List<Token> st)
        {
            st = Clean(st);
            int i = 1;
            bool unique = false;
            while (i < st.Count && (st[i].Is("unique") || st[i].Is("clustered") || st[i].Is("nonclustered"))) { if (st[i].Is("unique")) unique = true; i++; }
            if (i >= st.Count) throw new SqlError("Incorrect syntax near 'create'.");
            if (st[i].Is("table")) { CreateTable(st, i + 1); return; }
            if (st[i].Is("index"))
            {
                string name = st[i + 1].V; int on = i + 2;
                if (!st[on].Is("on")) throw new SqlError("Incorrect syntax in CREATE INDEX");
                string table = st[on + 1].V;
                int lp = on + 2; int m = Lexer.Match(st, lp);
                var cols = Lexer.SplitCommas(st, lp + 1, m).Select(c => Q(c[0].V));
                Database.Exec("CREATE " + (unique ? "UNIQUE " : "") + "INDEX IF NOT EXISTS " + Q(name) + " ON " + Q(table) + " (" + string.Join(", ", cols) + ")");
                Done(0, 0, 0); return;
            }
            if (st[i].Is("view"))
            {
                string name = st[i + 1].V;
                int asAt = st.FindIndex(i + 2, x => x.Is("as"));
                var sel = st.GetRange(asAt + 1, st.Count - asAt - 1);
                Database.Exec("CREATE VIEW " + Q(name) + " AS " + Translate.ToSqlite(Subst(sel)));
                Database.Reload(); Done(0, 0, 0); return;
            }
            throw new SqlError("CREATE " + st[i].V.ToUpperInvariant() + " is not supported by the stand-in");
        }

        void CreateTable(List<Token> st, int i)
        {
            string table = st[i].V; i++;
            while (i + 1 < st.Count && st[i].T == TT.Dot) { table = st[i + 1].V; i += 2; }
            if (i >= st.Count || st[i].T != TT.LP) throw new SqlError("Incorrect syntax in CREATE TABLE " + table);
            int m = Lexer.Match(st, i);
            var defs = Lexer.SplitCommas(st, i + 1, m);
            var cols = new List<string>(); var constraints = new List<string>();
            string identity = null; SqlType identityType = null;
            foreach (var d in defs)
            {
                if (d.Count == 0) continue;
                var def = d;
                if (def[0].Is("constraint")) def = def.GetRange(2, def.Count - 2);
                if (def[0].Is("primary") || def[0].Is("unique"))
                {
                    int lp = def.FindIndex(x => x.T == TT.LP); if (lp < 0) continue;
                    int mm = Lexer.Match(def, lp);
                    var kc = Lexer.SplitCommas(def, lp + 1, mm).Select(c => c[0].V).ToList();
                    if (def[0].Is("primary") && identity != null && kc.Count == 1 && kc[0].Equals(identity, StringComparison.OrdinalIgnoreCase)) continue;
                    constraints.Add((def[0].Is("primary") ? "PRIMARY KEY" : "UNIQUE") + " (" + string.Join(", ", kc.Select(Q)) + ")");
                    continue;
                }
                if (def[0].Is("foreign") || def[0].Is("check") || def[0].Is("index")) continue;
                bool isId; SqlType ct;
                cols.Add(ColumnDef(def, out isId, out ct));
                if (isId) { identity = def[0].V; identityType = ct; }
            }
            // a separate PRIMARY KEY naming the identity column was skipped above; one naming others stays
            if (identity != null) constraints.RemoveAll(c => c.StartsWith("PRIMARY KEY"));
            var sql = "CREATE TABLE " + Q(table) + " (" + string.Join(", ", cols.Concat(constraints)) + ")";
            Database.Exec(sql);
            if (identity != null)
                Database.Exec("INSERT INTO " + Database.IdentityTable + " (tbl, col, type) VALUES ('" + table.Replace("'", "''") + "', '" + identity.Replace("'", "''") + "', '" + identityType.Name.Replace("'", "''") + "')");
            Database.Reload();
            Done(0, 0, 0);
        }

        /// <summary>One SQL Server column definition as a SQLite one.</summary>
        string ColumnDef(List<Token> def, out bool identity, out SqlType type)
        {
            identity = false;
            string name = def[0].V;
            int i = 1;
            var ty = new List<Token>();
            if (i < def.Count && def[i].IsName) { ty.Add(def[i]); i++; }
            if (ty.Count > 0 && ty[0].Is("double") && i < def.Count && def[i].Is("precision")) i++;
            if (i < def.Count && def[i].T == TT.LP) { int m = Lexer.Match(def, i); ty.AddRange(def.GetRange(i, m - i + 1)); i = m + 1; }
            type = ty.Count > 0 ? Translate.TypeOf(ty) : SqlType.Text;
            bool notNull = false, pk = false, unique = false; string dflt = null;
            while (i < def.Count)
            {
                var t = def[i];
                if (t.Is("identity")) { identity = true; i++; if (i < def.Count && def[i].T == TT.LP) i = Lexer.Match(def, i) + 1; continue; }
                if (t.Is("not") && i + 1 < def.Count && def[i + 1].Is("null")) { notNull = true; i += 2; continue; }
                if (t.Is("null")) { i++; continue; }
                if (t.Is("primary")) { pk = true; i += 2; while (i < def.Count && (def[i].Is("clustered") || def[i].Is("nonclustered") || def[i].Is("asc") || def[i].Is("desc"))) i++; continue; }
                if (t.Is("unique")) { unique = true; i++; while (i < def.Count && (def[i].Is("clustered") || def[i].Is("nonclustered"))) i++; continue; }
                if (t.Is("constraint")) { i += 2; continue; }
                if (t.Is("collate")) { i += 2; continue; }
                if (t.Is("default"))
                {
                    i++;
                    var e = new List<Token>();
                    if (i < def.Count && def[i].T == TT.LP) { int m = Lexer.Match(def, i); e = def.GetRange(i, m - i + 1); i = m + 1; }
                    else if (i < def.Count && def[i].IsOp("-")) { e = def.GetRange(i, 2); i += 2; }
                    else if (i < def.Count) { e.Add(def[i]); i++; }
                    while (e.Count >= 2 && e[0].T == TT.LP && Lexer.Match(e, 0) == e.Count - 1) e = e.GetRange(1, e.Count - 2);
                    string txt = Lexer.Render(e).ToLowerInvariant().Replace(" ", "");
                    if (txt == "getdate()" || txt == "sysdatetime()" || txt == "current_timestamp") dflt = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";
                    else if (txt == "getutcdate()") dflt = "(strftime('%Y-%m-%d %H:%M:%f','now'))";
                    else if (txt == "newid()") dflt = "(upper(hex(randomblob(16))))";
                    else if (e.Count == 1 && e[0].T == TT.Str)
                    {
                        var lit = e[0];
                        if (type.K == Kind.Bit && lit.V.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) dflt = "1";
                        else if (type.K == Kind.Bit && lit.V.Trim().Equals("false", StringComparison.OrdinalIgnoreCase)) dflt = "0";
                        else if (type.K == Kind.DateTime) dflt = Token.Str(Dates.Normalize(lit.V)).Render();
                        else dflt = lit.Render();
                    }
                    else dflt = "(" + Translate.ToSqlite(e) + ")";
                    continue;
                }
                if (t.Is("references") || t.Is("foreign"))
                {
                    i++;
                    while (i < def.Count && !(def[i].Is("not") || def[i].Is("null") || def[i].Is("default") || def[i].Is("constraint") || def[i].Is("check")))
                    {
                        if (def[i].T == TT.LP) i = Lexer.Match(def, i);
                        i++;
                    }
                    continue;
                }
                if (t.Is("check") && i + 1 < def.Count && def[i + 1].T == TT.LP) { i = Lexer.Match(def, i + 1) + 1; continue; }
                i++; // ROWGUIDCOL, SPARSE, CLUSTERED and the like
            }
            if (identity) return Q(name) + " INTEGER PRIMARY KEY AUTOINCREMENT";
            var sb = new StringBuilder(Q(name) + " " + type.StorageDecl());
            if (notNull) sb.Append(" NOT NULL");
            if (pk) sb.Append(" PRIMARY KEY");
            if (unique) sb.Append(" UNIQUE");
            if (dflt != null) sb.Append(" DEFAULT " + dflt);
            return sb.ToString();
        }

        void Alter(List<Token> st)
        {
            st = Clean(st);
            if (st.Count < 4 || !st[1].Is("table")) throw new SqlError("ALTER " + (st.Count > 1 ? st[1].V : "") + " is not supported by the stand-in");
            string table = st[2].V;
            int i = 3;
            if (st[i].Is("add"))
            {
                i++;
                if (i < st.Count && (st[i].Is("constraint") || st[i].Is("primary") || st[i].Is("foreign") || st[i].Is("check") || st[i].Is("unique"))) { Done(0, 0, 0); return; }
                if (i < st.Count && st[i].Is("column")) i++;
                foreach (var def in Lexer.SplitCommas(st, i, st.Count))
                {
                    bool isId; SqlType ct;
                    var cd = ColumnDef(def, out isId, out ct);
                    try { Database.Exec("ALTER TABLE " + Q(table) + " ADD COLUMN " + cd); }
                    catch (Mono.Data.Sqlite.SqliteException ex)
                    {
                        if (!ex.Message.Contains("non-constant default")) throw;
                        // SQLite can't add a column whose default is the current time: add it without the default
                        int k = cd.IndexOf(" DEFAULT ", StringComparison.Ordinal);
                        Database.Exec("ALTER TABLE " + Q(table) + " ADD COLUMN " + cd.Substring(0, k).Replace(" NOT NULL", ""));
                    }
                }
            }
            else if (st[i].Is("drop"))
            {
                i++;
                if (i < st.Count && st[i].Is("constraint")) { Done(0, 0, 0); return; }
                if (i < st.Count && st[i].Is("column")) i++;
                foreach (var c in Lexer.SplitCommas(st, i, st.Count))
                    Database.Exec("ALTER TABLE " + Q(table) + " DROP COLUMN " + Q(c[c.Count - 1].V));
            }
            else if (st[i].Is("alter"))
            {
                // ALTER COLUMN: SQLite keeps any value in any column; nothing to change
            }
            else throw new SqlError("ALTER TABLE ... " + st[i].V + " is not supported by the stand-in");
            Database.Reload();
            Done(0, 0, 0);
        }

        void Drop(List<Token> st)
        {
            st = Clean(st);
            if (st.Count < 3) throw new SqlError("Incorrect syntax near 'drop'.");
            string what = st[1].Lower;
            int i = 2; bool ifExists = false;
            if (i + 1 < st.Count && st[i].Is("if") && st[i + 1].Is("exists")) { ifExists = true; i += 2; }
            foreach (var n in Lexer.SplitCommas(st, i, st.Count))
            {
                string name = n[n.Count - 1].V;
                if (what == "table")
                {
                    if (!ifExists && !Database.Tables.ContainsKey(name))
                        throw new SqlError("Cannot drop the table '" + name + "', because it does not exist or you do not have permission.", 3701);
                    Database.Exec("DROP TABLE IF EXISTS " + Q(name));
                    Database.Exec("DELETE FROM " + Database.IdentityTable + " WHERE tbl = '" + name.Replace("'", "''") + "'");
                }
                else if (what == "view") Database.Exec("DROP VIEW " + (ifExists ? "IF EXISTS " : "") + Q(name));
                else if (what == "index") Database.Exec("DROP INDEX IF EXISTS " + Q(n.Count > 2 && n[1].T == TT.Dot ? n[2].V : n[0].V));
                else throw new SqlError("DROP " + what.ToUpperInvariant() + " is not supported by the stand-in");
            }
            Database.Reload();
            Done(0, 0, 0);
        }
    }
}
