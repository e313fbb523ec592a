// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// Rewrites one T-SQL statement (tokens, variables already replaced by literals) into SQLite SQL,
// and works out the SQL Server types of select-list items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlServerStandIn
{
    static class Translate
    {
        static readonly HashSet<string> CompareOps = new HashSet<string> { "=", "<>", "!=", "<", ">", "<=", ">=", "!<", "!>" };
        static readonly HashSet<string> NumericFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "datepart", "datediff", "isnumeric", "count" };
        static readonly HashSet<string> Boundary = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "and", "or", "not", "select", "from", "where", "when", "then", "else", "end", "case", "on", "set", "values", "as", "between",
          "like", "in", "is", "by", "order", "group", "having", "union", "all", "distinct", "top", "into", "join", "inner", "outer", "cross",
          "exists", "asc", "desc", "limit", "update", "insert", "delete", "exec", "execute", "declare", "with", "output", "escape", "collate" };

        public static readonly bool Trace = Environment.GetEnvironmentVariable("STANDIN_TRACE") == "1";

        public static string ToSqlite(List<Token> t)
        {
            t = RemoveSchema(t);
            t = UnionValues(t);
            Coerce(t);
            Concat(t, 0, t.Count);
            t = SelectAlias(t);
            t = Top(t);
            t = Funcs(t);
            t = Misc(t);
            var sql = Lexer.Render(t);
            if (Trace) Console.Error.WriteLine("sqlite: " + sql);
            return sql;
        }

        // ---- dbo.T, HROK.dbo.T, HROK..T -> T; WITH (NOLOCK) hints dropped
        static List<Token> RemoveSchema(List<Token> t)
        {
            var o = new List<Token>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.IsName && i + 1 < t.Count && t[i + 1].T == TT.Dot)
                {
                    // dbo and database prefixes are dropped, so dbo.T, db.dbo.T and db..T all name
                    // the same SQLite table; SQL Server resolves them in the named database and
                    // schema.
                    if (k.V.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 2 < t.Count && t[i + 2].IsName &&
                        !(o.Count > 0 && o[o.Count - 1].T == TT.Dot)) { i++; continue; }
                    if (i + 2 < t.Count && t[i + 2].T == TT.Dot) { i += 2; continue; }          // db..T
                    if (i + 4 < t.Count && t[i + 2].Is("dbo") && t[i + 3].T == TT.Dot && t[i + 4].IsName) { i += 3; continue; } // db.dbo.T
                }
                if (k.Is("with") && i + 2 < t.Count && t[i + 1].T == TT.LP && (t[i + 2].Is("nolock") || t[i + 2].Is("rowlock") || t[i + 2].Is("updlock") || t[i + 2].Is("readpast") || t[i + 2].Is("holdlock") || t[i + 2].Is("index")))
                {
                    // Locking and index hints are skipped together with their parentheses, so they
                    // have no effect, unlike in SQL Server, which honours them.
                    i = Lexer.Match(t, i + 1); continue;
                }
                o.Add(k);
            }
            return o;
        }

        static string ColName(List<Token> t, int i)
        {
            // the column named at i (i is the last name of a.b.c), or null
            if (i < 0 || i >= t.Count || !t[i].IsName) return null;
            if (t[i].T == TT.Ident && (Boundary.Contains(t[i].V) || t[i].Is("null"))) return null;
            if (i + 1 < t.Count && (t[i + 1].T == TT.LP || t[i + 1].T == TT.Dot)) return null;
            return t[i].V;
        }

        static bool IsNumericFuncResult(List<Token> t, int rp)
        {
            if (rp < 0 || t[rp].T != TT.RP) return false;
            int d = 0;
            for (int k = rp; k >= 0; k--)
            {
                if (t[k].T == TT.RP) d++;
                else if (t[k].T == TT.LP) { d--; if (d == 0) return k > 0 && t[k - 1].T == TT.Ident && NumericFuncs.Contains(t[k - 1].V); }
            }
            return false;
        }

        static Token CoerceFor(SqlType ct, Token lit)
        {
            if (ct == null || lit.T != TT.Str) return lit;
            switch (ct.K)
            {
                case Kind.DateTime:
                    return Token.Str(Dates.Normalize(lit.V));
                case Kind.Bit:
                    if (lit.V.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) return Token.Num("1");
                    if (lit.V.Trim().Equals("false", StringComparison.OrdinalIgnoreCase)) return Token.Num("0");
                    if (lit.V.Trim() == "") return Token.Num("0");
                    return lit;
                case Kind.TinyInt: case Kind.SmallInt: case Kind.Int: case Kind.BigInt: case Kind.Decimal: case Kind.Real: case Kind.Float:
                    if (lit.V.Trim() == "") return Token.Num("0");
                    return lit;
            }
            return lit;
        }

        /// <summary>Literals meeting typed columns: dates normalised, 'True' for bit, '' as 0; numbers vs numeric functions.</summary>
        static void Coerce(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].T != TT.Str) continue;
                string col = null;
                if (i >= 2 && t[i - 1].T == TT.Op && CompareOps.Contains(t[i - 1].V))
                {
                    col = ColName(t, i - 2);
                    if (col == null && IsNumericFuncResult(t, i - 2) && IsNumber(t[i].V)) { t[i] = Token.Num(t[i].V.Trim()); continue; }
                }
                if (col == null && i + 2 < t.Count && t[i + 1].T == TT.Op && CompareOps.Contains(t[i + 1].V))
                {
                    int k = i + 2;
                    while (k + 2 < t.Count && t[k].IsName && t[k + 1].T == TT.Dot) k += 2;
                    col = ColName(t, k);
                    if (col == null && t[i + 2].T == TT.Ident && NumericFuncs.Contains(t[i + 2].V) && i + 3 < t.Count && t[i + 3].T == TT.LP && IsNumber(t[i].V))
                    { t[i] = Token.Num(t[i].V.Trim()); continue; }
                }
                if (col == null && i >= 2 && t[i - 1].Is("between")) col = ColName(t, i - 2);
                if (col == null && i >= 4 && t[i - 1].Is("and") && t[i - 2].T == TT.Str && t[i - 3].Is("between")) col = ColName(t, i - 4);
                if (col == null && i >= 1 && (t[i - 1].T == TT.Comma || t[i - 1].T == TT.LP))
                {
                    // col IN ('a', 'b')
                    int k = i - 1;
                    while (k >= 0 && (t[k].T == TT.Comma || t[k].T == TT.Str || t[k].T == TT.Num)) k--;
                    if (k >= 1 && t[k].T == TT.LP && t[k - 1].Is("in")) col = ColName(t, k - 2 >= 0 && t[k - 2].Is("not") ? k - 3 : k - 2);
                    if (col != null && Database.ColumnType(col) != null && Database.ColumnType(col).K != Kind.DateTime) col = null;
                }
                if (col != null)
                {
                    var ct = Database.ColumnType(col);
                    t[i] = CoerceFor(ct, t[i]);
                    // SQL Server ignores trailing blanks when comparing strings
                    if (ct != null && ct.K == Kind.Text && t[i].T == TT.Str && t[i].V.EndsWith(" ") &&
                        ((i >= 1 && (t[i - 1].IsOp("=") || t[i - 1].IsOp("<>") || t[i - 1].IsOp("!="))) || (i + 1 < t.Count && (t[i + 1].IsOp("=") || t[i + 1].IsOp("<>") || t[i + 1].IsOp("!=")))) &&
                        !(i >= 3 && t[i - 1].IsOp("=") && t[i - 3].Is("set")) && !IsSetList(t, i))
                        t[i] = Token.Str(t[i].V.TrimEnd(' '));
                }
            }
            CoerceInsert(t);
        }

        /// <summary>INSERT ... SELECT a UNION ALL SELECT b ... (no FROM) -> INSERT ... VALUES (a), (b): SQLite limits
        /// compound SELECTs to 500 terms, VALUES lists are not limited.</summary>
        static List<Token> UnionValues(List<Token> t)
        {
            if (t.Count < 4 || !t[0].Is("insert")) return t;
            int sel = -1, d = 0;
            for (int i = 1; i < t.Count; i++)
            {
                if (t[i].T == TT.LP) d++; else if (t[i].T == TT.RP) d--;
                else if (d == 0 && t[i].Is("values")) return t;
                else if (d == 0 && t[i].Is("select")) { sel = i; break; }
            }
            if (sel < 0) return t;
            var rows = new List<List<Token>>();
            int at = sel;
            while (true)
            {
                int s, e; ListRange(t, at, out s, out e);
                if (s != at + 1) return t;                     // DISTINCT / TOP
                rows.Add(t.GetRange(s, e - s));
                if (e == t.Count) break;
                if (e + 2 < t.Count && t[e].Is("union") && t[e + 1].Is("all") && t[e + 2].Is("select")) { at = e + 2; continue; }
                return t;                                      // FROM, WHERE, plain UNION ...
            }
            var o = t.GetRange(0, sel);
            o.Add(Token.Id("VALUES"));
            for (int r = 0; r < rows.Count; r++)
            {
                if (r > 0) o.Add(new Token(TT.Comma, ","));
                o.Add(new Token(TT.LP, "(")); o.AddRange(rows[r]); o.Add(new Token(TT.RP, ")"));
            }
            return o;
        }

        // true when the literal at i is assigned in an UPDATE ... SET list (there trailing blanks are kept)
        static bool IsSetList(List<Token> t, int i)
        {
            if (t.Count == 0 || !t[0].Is("update")) return false;
            int d = 0;
            for (int k = i - 1; k >= 0; k--)
            {
                if (t[k].T == TT.RP) d++; else if (t[k].T == TT.LP) d--;
                if (d == 0 && t[k].Is("where")) return false;
                if (d == 0 && t[k].Is("set")) return true;
            }
            return false;
        }

        static bool IsNumber(string s)
        {
            double d; return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        static void CoerceInsert(List<Token> t)
        {
            if (t.Count < 4 || !t[0].Is("insert")) return;
            int i = 1;
            if (t[i].Is("into")) i++;
            if (i >= t.Count || !t[i].IsName) return;
            string table = t[i].V; i++;
            while (i + 1 < t.Count && t[i].T == TT.Dot) { table = t[i + 1].V; i += 2; }
            TableInfo ti;
            if (!Database.Tables.TryGetValue(table, out ti)) return;
            List<string> cols;
            if (i < t.Count && t[i].T == TT.LP)
            {
                int m = Lexer.Match(t, i);
                cols = Lexer.SplitCommas(t, i + 1, m).Select(x => x.Count > 0 ? x[x.Count - 1].V : "").ToList();
                i = m + 1;
            }
            else
            {
                // INSERT INTO T VALUES (...): SQL Server fills the columns other than the identity
                cols = ti.Columns.Where(c => c != ti.Identity).ToList();
                if (ti.Identity != null && i < t.Count && t[i].Is("values"))
                {
                    var list = new List<Token> { new Token(TT.LP, "(") };
                    for (int q = 0; q < cols.Count; q++) { if (q > 0) list.Add(new Token(TT.Comma, ",")); list.Add(Token.Q(cols[q])); }
                    list.Add(new Token(TT.RP, ")"));
                    t.InsertRange(i, list); i += list.Count;
                }
            }
            if (i < t.Count && t[i].Is("select"))
            {
                // INSERT ... SELECT 'lit', @p, col FROM ...: literals by position
                int s, e; ListRange(t, i, out s, out e);
                int ci = 0, st = s, d = 0;
                for (int k = s; k <= e; k++)
                {
                    if (k < e && t[k].T == TT.LP) d++; else if (k < e && t[k].T == TT.RP) d--;
                    if (k == e || (t[k].T == TT.Comma && d == 0))
                    {
                        if (k - st == 1 && t[st].T == TT.Str && ci < cols.Count) { SqlType ct; if (ti.Types.TryGetValue(cols[ci], out ct)) t[st] = CoerceFor(ct, t[st]); }
                        ci++; st = k + 1;
                    }
                }
                return;
            }
            if (i >= t.Count || !t[i].Is("values")) return;
            i++;
            while (i < t.Count && t[i].T == TT.LP)
            {
                int m = Lexer.Match(t, i);
                int k = i + 1, ci = 0, start = k, d = 0;
                for (; k <= m; k++)
                {
                    if (t[k].T == TT.LP) d++;
                    else if (t[k].T == TT.RP) { if (d == 0 && k == m) { } else { d--; continue; } }
                    if ((t[k].T == TT.Comma && d == 0) || k == m)
                    {
                        if (k - start == 1 && t[start].T == TT.Str && ci < cols.Count)
                        {
                            SqlType ct;
                            if (ti.Types.TryGetValue(cols[ci], out ct)) t[start] = CoerceFor(ct, t[start]);
                        }
                        ci++; start = k + 1;
                    }
                }
                i = m + 1;
                if (i < t.Count && t[i].T == TT.Comma) i++;
            }
        }

        // ---- '+' on strings -> '||'
        static void Concat(List<Token> t, int a, int b)
        {
            var operands = new List<KeyValuePair<int, int>>();
            var plus = new List<int>();
            int opStart = a;
            Action<int> close = end =>
            {
                operands.Add(new KeyValuePair<int, int>(opStart, end));
                if (plus.Count > 0)
                {
                    // SQL Server: '+' concatenates when the operands are strings; a string meeting a number is
                    // converted to the number. Decide from literals and declared column types.
                    bool strong = false, weak = false, num = false;
                    foreach (var op in operands)
                    {
                        var ot = t.GetRange(op.Key, op.Value - op.Key);
                        if (ot.Count == 1 && ot[0].T == TT.Num) { num = true; continue; }
                        if (ot.Count == 1 && ot[0].T == TT.Str) { if (IsNumber(ot[0].V)) weak = true; else strong = true; continue; }
                        // Operands whose type can't be inferred count for neither side, so a '+'
                        // between such operands stays '+'. SQL Server decides from each operand's
                        // actual type when the statement runs.
                        var ty = Infer(ot);
                        if (ty != null && ty.K == Kind.Text)
                        {
                            bool colRef = ot.All(x => x.IsName || x.T == TT.Dot);
                            if (colRef) weak = true; else strong = true;
                        }
                        else if (ty != null && ty.IsNumeric) num = true;
                    }
                    if (strong || (weak && !num)) foreach (var p in plus) t[p] = new Token(TT.Op, "||");
                }
                operands.Clear(); plus.Clear();
            };
            for (int i = a; i < b; i++)
            {
                var k = t[i];
                if (k.T == TT.LP)
                {
                    int m = Lexer.Match(t, i);
                    Concat(t, i + 1, m);
                    i = m; continue;
                }
                if (k.T == TT.Op && (k.V == "+" || k.V == "-") && i > opStart)
                {
                    operands.Add(new KeyValuePair<int, int>(opStart, i));
                    if (k.V == "+") plus.Add(i);
                    opStart = i + 1; continue;
                }
                bool boundary = k.T == TT.Comma || k.T == TT.Semi || (k.T == TT.Op && (CompareOps.Contains(k.V) || k.V == "||")) ||
                                (k.T == TT.Ident && Boundary.Contains(k.V) && !(i + 1 < b && t[i + 1].T == TT.LP && !k.Is("in") && !k.Is("exists")));
                if (boundary)
                {
                    if (i > opStart) close(i); else { operands.Clear(); plus.Clear(); }
                    opStart = i + 1;
                }
            }
            if (b > opStart) close(b); else { operands.Clear(); plus.Clear(); }
        }

        // ---- select-list items
        public class Item { public List<Token> Expr; public string Alias; public bool ColRef; public bool Star; }

        static readonly HashSet<string> ListEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "from", "where", "group", "order", "having", "union", "except", "intersect", "into", "limit", "for", "option" };

        /// <summary>The start (after SELECT [DISTINCT] [TOP n]) and end of the select list that begins at sel.</summary>
        public static void ListRange(List<Token> t, int sel, out int start, out int end)
        {
            int i = sel + 1;
            if (i < t.Count && (t[i].Is("distinct") || t[i].Is("all"))) i++;
            if (i < t.Count && t[i].Is("top"))
            {
                i++;
                if (i < t.Count && t[i].T == TT.LP) i = Lexer.Match(t, i) + 1;
                else { if (i < t.Count && t[i].T == TT.Op && t[i].V == "-") i++; i++; }
                if (i < t.Count && t[i].Is("percent")) i++;
                if (i + 1 < t.Count && t[i].Is("with") && t[i + 1].Is("ties")) i += 2;
            }
            start = i;
            int d = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].T == TT.LP) d++;
                else if (t[i].T == TT.RP) { if (d == 0) break; d--; }
                else if (d == 0 && (t[i].T == TT.Semi || (t[i].T == TT.Ident && ListEnd.Contains(t[i].V)))) break;
            }
            end = i;
        }

        public static List<Item> Items(List<Token> t, int sel)
        {
            int s, e; ListRange(t, sel, out s, out e);
            var res = new List<Item>();
            foreach (var it in Lexer.SplitCommas(t, s, e))
            {
                var item = new Item { Expr = it };
                if (it.Count == 0) { res.Add(item); continue; }
                if (it[it.Count - 1].IsOp("*")) item.Star = true;
                if (it.Count >= 3 && (it[0].IsName || it[0].T == TT.Str) && it[1].IsOp("="))
                { item.Alias = it[0].V; item.Expr = it.GetRange(2, it.Count - 2); }
                else
                {
                    int asAt = LastAs(it);
                    if (asAt > 0 && asAt + 1 < it.Count) { item.Alias = it[asAt + 1].V; item.Expr = it.GetRange(0, asAt); }
                    else if (it.Count >= 2)
                    {
                        var last = it[it.Count - 1]; var prev = it[it.Count - 2];
                        if ((last.IsName || last.T == TT.Str) && !last.Is("end") && prev.T != TT.Dot && prev.T != TT.Op && !(prev.T == TT.Ident && Boundary.Contains(prev.V) && !prev.Is("end")))
                        { item.Alias = last.V; item.Expr = it.GetRange(0, it.Count - 1); }
                    }
                }
                var x = item.Expr;
                item.ColRef = x.Count > 0 && x.All(k => k.IsName || k.T == TT.Dot) && x[x.Count - 1].IsName;
                res.Add(item);
            }
            return res;
        }

        // alias = expr  ->  expr AS alias
        static List<Token> SelectAlias(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("select")) continue;
                int s, e; ListRange(t, i, out s, out e);
                var items = Lexer.SplitCommas(t, s, e);
                bool any = items.Any(it => it.Count >= 3 && (it[0].IsName || it[0].T == TT.Str) && it[1].IsOp("="));
                if (!any) continue;
                var o = new List<Token>();
                for (int k = 0; k < items.Count; k++)
                {
                    var it = items[k];
                    if (k > 0) o.Add(new Token(TT.Comma, ","));
                    if (it.Count >= 3 && (it[0].IsName || it[0].T == TT.Str) && it[1].IsOp("="))
                    {
                        o.AddRange(it.Skip(2)); o.Add(Token.Id("AS")); o.Add(Token.Q(it[0].V));
                    }
                    else o.AddRange(it);
                }
                t = t.Take(s).Concat(o).Concat(t.Skip(e)).ToList();
            }
            return t;
        }

        // ---- TOP n -> LIMIT n at the end of that SELECT
        static List<Token> Top(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("select")) continue;
                int j = i + 1;
                if (j < t.Count && (t[j].Is("distinct") || t[j].Is("all"))) j++;
                if (j >= t.Count || !t[j].Is("top")) continue;
                int topAt = j; j++;
                List<Token> n;
                if (j < t.Count && t[j].T == TT.LP) { int m = Lexer.Match(t, j); n = t.GetRange(j + 1, m - j - 1); j = m + 1; }
                else if (j + 1 < t.Count && t[j].IsOp("-")) { n = t.GetRange(j, 2); j += 2; }
                else { n = t.GetRange(j, 1); j++; }
                // PERCENT and WITH TIES are removed and n becomes a plain row count. SQL Server
                // instead returns that percentage of the rows and adds the rows tied with the last
                // one.
                if (j < t.Count && t[j].Is("percent")) j++;
                if (j + 1 < t.Count && t[j].Is("with") && t[j + 1].Is("ties")) j += 2;
                t.RemoveRange(topAt, j - topAt);
                // end of this select's scope
                int d = 0, k = i + 1;
                for (; k < t.Count; k++)
                {
                    if (t[k].T == TT.LP) d++;
                    else if (t[k].T == TT.RP) { if (d == 0) break; d--; }
                    else if (d == 0 && (t[k].T == TT.Semi || t[k].Is("union") || t[k].Is("except") || t[k].Is("intersect"))) break;
                }
                var lim = new List<Token> { Token.Id("LIMIT") };
                long v;
                string txt = Lexer.Render(n).Replace(" ", "");
                // A negative literal count becomes LIMIT 0, whereas SQL Server rejects a negative
                // TOP value with an error. Any other expression is wrapped in max(0, ...).
                if (n.Count > 0 && n.All(x => x.T == TT.Num || x.T == TT.Str || x.IsOp("-")) && long.TryParse(txt.Trim('\''), NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                    lim.Add(Token.Num(Math.Max(0, v).ToString(CultureInfo.InvariantCulture)));
                else
                {
                    lim.Add(Token.Id("max")); lim.Add(new Token(TT.LP, "(")); lim.Add(Token.Num("0")); lim.Add(new Token(TT.Comma, ","));
                    lim.Add(new Token(TT.LP, "(")); lim.AddRange(n); lim.Add(new Token(TT.RP, ")")); lim.Add(new Token(TT.RP, ")"));
                }
                t.InsertRange(k, lim);
            }
            return t;
        }

        // ---- functions
        static readonly Dictionary<string, string> Renames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"isnull","ifnull"}, {"newid","tsql_newid"},
        };
        static readonly HashSet<string> DateFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "datediff", "datepart" };

        static List<Token> Funcs(List<Token> t)
        {
            var o = new List<Token>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                bool call = k.T == TT.Ident && i + 1 < t.Count && t[i + 1].T == TT.LP && !(i > 0 && (t[i - 1].T == TT.Dot || t[i - 1].Is("into") || t[i - 1].Is("table")));
                if (call)
                {
                    int m = Lexer.Match(t, i + 1);
                    var inner = t.GetRange(i + 2, Math.Max(0, m - i - 2));
                    string name = k.V;
                    if (name.Equals("convert", StringComparison.OrdinalIgnoreCase))
                    {
                        var args = Lexer.SplitCommas(inner, 0, inner.Count);
                        if (args.Count >= 2) { o.AddRange(Conversion(TypeOf(args[0]), Funcs(args[1]))); i = m; continue; }
                    }
                    if (name.Equals("cast", StringComparison.OrdinalIgnoreCase))
                    {
                        int asAt = LastAs(inner);
                        if (asAt > 0)
                        {
                            o.AddRange(Conversion(TypeOf(inner.GetRange(asAt + 1, inner.Count - asAt - 1)), Funcs(inner.GetRange(0, asAt))));
                            i = m; continue;
                        }
                    }
                    if (DateFuncs.Contains(name))
                    {
                        var args = Lexer.SplitCommas(inner, 0, inner.Count);
                        o.Add(Token.Id("tsql_" + name.ToLowerInvariant())); o.Add(new Token(TT.LP, "("));
                        for (int q = 0; q < args.Count; q++)
                        {
                            if (q > 0) o.Add(new Token(TT.Comma, ","));
                            if (q == 0 && args[q].Count == 1 && (args[q][0].IsName || args[q][0].T == TT.Str)) o.Add(Token.Str(args[q][0].V));
                            else o.AddRange(Funcs(args[q]));
                        }
                        o.Add(new Token(TT.RP, ")"));
                        i = m; continue;
                    }
                    string nn;
                    o.Add(Renames.TryGetValue(name, out nn) ? Token.Id(nn) : k);
                    o.Add(new Token(TT.LP, "("));
                    o.AddRange(Funcs(inner));
                    o.Add(new Token(TT.RP, ")"));
                    i = m; continue;
                }
                if (k.T == TT.LP)
                {
                    int m = Lexer.Match(t, i);
                    o.Add(k); o.AddRange(Funcs(t.GetRange(i + 1, Math.Max(0, m - i - 1)))); o.Add(new Token(TT.RP, ")"));
                    i = m; continue;
                }
                o.Add(k);
            }
            return o;
        }

        public static SqlType TypeOf(List<Token> ty)
        {
            if (ty.Count == 0) return null;
            var args = new List<string>();
            if (ty.Count > 1 && ty[1].T == TT.LP)
            {
                int m = Lexer.Match(ty, 1);
                for (int q = 2; q < m; q++) if (ty[q].T != TT.Comma) args.Add(ty[q].V);
            }
            string n = ty[0].V;
            if (n.Equals("double", StringComparison.OrdinalIgnoreCase)) n = "float";
            return SqlType.Parse(n, args) ?? SqlType.Text;
        }

        static List<Token> Call(string f, List<Token> arg, params Token[] extra)
        {
            var o = new List<Token> { Token.Id(f), new Token(TT.LP, "(") };
            o.AddRange(arg);
            foreach (var e in extra) { o.Add(new Token(TT.Comma, ",")); o.Add(e); }
            o.Add(new Token(TT.RP, ")"));
            return o;
        }

        static List<Token> Conversion(SqlType ty, List<Token> e)
        {
            switch (ty.K)
            {
                case Kind.Real: case Kind.Float: return Call("tsql_tofloat", e);
                // Decimal targets go through a float and are rounded to the scale, so digits
                // beyond double precision are lost and the precision is never checked. SQL Server
                // converts exactly and raises an overflow error when the value doesn't fit.
                case Kind.Decimal: return Call("round", Call("tsql_tofloat", e), Token.Num(ty.S.ToString(CultureInfo.InvariantCulture)));
                case Kind.Text:
                    {
                        var m = System.Text.RegularExpressions.Regex.Match(ty.Name, @"\((\d+)\)");
                        int len = ty.Max ? 0 : m.Success ? int.Parse(m.Groups[1].Value) : 30;
                        return Call("tsql_tostr", e, Token.Num(len.ToString(CultureInfo.InvariantCulture)));
                    }
                // Only float, real, decimal and string targets are handled here; int, bit,
                // datetime, binary and the other targets throw, though SQL Server converts to
                // them.
                default: throw new SqlError("CONVERT/CAST to " + ty.Name + " is not supported by the stand-in");
            }
        }

        // delete T where -> delete from T where
        static List<Token> Misc(List<Token> t)
        {
            if (t.Count >= 2 && t[0].Is("delete") && !t[1].Is("from")) t.Insert(1, Token.Id("FROM"));
            return t;
        }

        // ---- type inference for computed select items (on T-SQL tokens)
        public static Func<string, SqlType> VarType = v => null;

        public static SqlType Infer(List<Token> e)
        {
            // Any failure while inferring yields null, an unknown type, where SQL Server knows the
            // type of each result column.
            try { return InferImpl(e); } catch { return null; }
        }

        static SqlType InferImpl(List<Token> e)
        {
            while (e.Count >= 2 && e[0].T == TT.LP && Lexer.Match(e, 0) == e.Count - 1)
            {
                if (e.Count > 2 && e[1].Is("select"))
                {
                    var its = Items(e, 1);
                    return its.Count > 0 ? InferImpl(its[0].Expr) : null;
                }
                e = e.GetRange(1, e.Count - 2);
            }
            if (e.Count == 0) return null;
            // binary + - (lowest), then * / %
            foreach (var ops in new[] { new[] { "+", "-", "||" }, new[] { "*", "/", "%" } })
            {
                var parts = new List<List<Token>>(); var cur = new List<Token>(); var opl = new List<string>(); int d = 0; bool concat = false, cs = false;
                for (int i = 0; i < e.Count; i++)
                {
                    var k = e[i];
                    if (k.T == TT.LP) d++; else if (k.T == TT.RP) d--;
                    if (k.Is("case")) cs = true; // don't split inside CASE
                    if (d == 0 && !cs && k.T == TT.Op && ops.Contains(k.V) && cur.Count > 0 && !(cur[cur.Count - 1].T == TT.Op))
                    { if (k.V == "||") concat = true; parts.Add(cur); opl.Add(k.V); cur = new List<Token>(); continue; }
                    cur.Add(k);
                }
                parts.Add(cur);
                if (parts.Count > 1)
                {
                    if (concat) return SqlType.Text;
                    SqlType r = null; bool text = false;
                    for (int pi = 0; pi < parts.Count; pi++) { var pt = InferImpl(parts[pi]); if (pt != null && pt.K == Kind.Text) text = true; else r = pi == 0 ? pt : SqlType.Arith(r, opl[pi - 1], pt); }
                    if (text && ops[0] == "+")
                    {
                        // same rule as Concat: a string meeting a number becomes the number
                        bool strong = parts.Any(p => (p.Count == 1 && p[0].T == TT.Str && !IsNumber(p[0].V)) ||
                            (!(p.Count == 1 && p[0].T == TT.Str) && !p.All(x => x.IsName || x.T == TT.Dot) && InferImpl(p) != null && InferImpl(p).K == Kind.Text));
                        return strong || r == null ? SqlType.Text : r;
                    }
                    if (r != null && r.K == Kind.Bit) r = SqlType.Int;
                    return r;
                }
            }
            var f = e[0];
            if (f.Is("case"))
            {
                SqlType r = null; int d = 0, cd = 0;
                for (int i = 1; i < e.Count; i++)
                {
                    if (e[i].T == TT.LP) d++; else if (e[i].T == TT.RP) d--;
                    else if (e[i].Is("case")) cd++;
                    else if (e[i].Is("end")) { if (cd == 0) break; cd--; }
                    else if (d == 0 && cd == 0 && (e[i].Is("then") || e[i].Is("else")))
                    {
                        int j = i + 1, dd = 0, ccd = 0;
                        for (; j < e.Count; j++)
                        {
                            if (e[j].T == TT.LP) dd++; else if (e[j].T == TT.RP) dd--;
                            else if (e[j].Is("case")) ccd++;
                            else if (dd == 0 && ccd == 0 && (e[j].Is("when") || e[j].Is("else") || e[j].Is("end"))) break;
                            else if (e[j].Is("end")) ccd--;
                        }
                        var bt = InferImpl(e.GetRange(i + 1, j - i - 1));
                        r = SqlType.Higher(r, bt);
                    }
                }
                return r;
            }
            if (e.Count == 1)
            {
                switch (f.T)
                {
                    case TT.Num:
                        if (f.V.Contains("e") || f.V.Contains("E")) return SqlType.Float;
                        if (f.V.Contains(".")) { int sc = f.V.Length - f.V.IndexOf('.') - 1; return new SqlType(Kind.Decimal) { P = (byte)Math.Min(38, Math.Max(1, f.V.Substring(0, f.V.IndexOf('.')).TrimStart('0').Length + sc)), S = (byte)Math.Min(38, sc), Name = "numeric" }; }
                        long l; if (long.TryParse(f.V, out l) && l >= int.MinValue && l <= int.MaxValue) return SqlType.Int;
                        return new SqlType(Kind.Decimal) { P = (byte)Math.Min(38, f.V.Length), S = 0, Name = "numeric" };
                    case TT.Str: return SqlType.Text;
                    case TT.Var: return VarType(f.V);
                    case TT.Ident: if (f.Is("null")) return null; return Database.ColumnType(f.V);
                    case TT.QIdent: return Database.ColumnType(f.V);
                }
                return null;
            }
            if (e.Count == 2 && f.IsOp("-")) return InferImpl(e.GetRange(1, 1));
            if (e.All(x => x.IsName || x.T == TT.Dot) && e[e.Count - 1].IsName)
            {
                var tbl = e.Count >= 3 ? e[e.Count - 3].V : null;
                return Database.ColumnType(tbl, e[e.Count - 1].V) ?? Database.ColumnType(e[e.Count - 1].V);
            }
            if (f.T == TT.Ident && e[1].T == TT.LP && Lexer.Match(e, 1) == e.Count - 1)
            {
                var inner = e.GetRange(2, e.Count - 3);
                var args = Lexer.SplitCommas(inner, 0, inner.Count);
                string n = f.Lower;
                switch (n)
                {
                    case "count": case "datediff": case "datepart": case "isnumeric":
                        return SqlType.Int;
                    case "scope_identity": return SqlType.Identity;
                    case "newid": return SqlType.Text;
                    case "sum":
                        {
                            var at = args.Count > 0 ? InferImpl(StripDistinct(args[0])) : null;
                            if (at == null) return null;
                            // A bit argument gets int here, though SQL Server refuses SUM over a
                            // bit value with an error.
                            if (at.K == Kind.Bit || at.K == Kind.TinyInt || at.K == Kind.SmallInt || at.K == Kind.Int) return SqlType.Int;
                            if (at.K == Kind.BigInt) return SqlType.BigInt;
                            if (at.K == Kind.Real || at.K == Kind.Float) return SqlType.Float;
                            if (at.K == Kind.Decimal) return new SqlType(Kind.Decimal) { P = 38, S = at.S, Name = "decimal(38," + at.S + ")" };
                            return null;
                        }
                    case "max": return args.Count > 0 ? InferImpl(StripDistinct(args[0])) : null;
                    case "isnull": return args.Count > 0 ? (InferImpl(args[0]) ?? (args.Count > 1 ? InferImpl(args[1]) : null)) : null;
                    case "convert": return args.Count > 0 ? TypeOf(args[0]) : null;
                    case "cast":
                        {
                            int asAt = LastAs(inner);
                            return asAt > 0 ? TypeOf(inner.GetRange(asAt + 1, inner.Count - asAt - 1)) : null;
                        }
                }
                // Functions other than those listed give no type here, whereas SQL Server assigns
                // a result type to each built-in function.
                return null;
            }
            return null;
        }

        /// <summary>Index of the last AS outside parentheses, or -1.</summary>
        static int LastAs(List<Token> t)
        {
            int d = 0, at = -1;
            for (int k = 0; k < t.Count; k++)
            {
                if (t[k].T == TT.LP) d++; else if (t[k].T == TT.RP) d--;
                else if (d == 0 && t[k].Is("as")) at = k;
            }
            return at;
        }

        static List<Token> StripDistinct(List<Token> a)
        {
            if (a.Count > 1 && (a[0].Is("distinct") || a[0].Is("all"))) return a.GetRange(1, a.Count - 1);
            return a;
        }
    }
}
