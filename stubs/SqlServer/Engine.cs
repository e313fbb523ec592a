// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// Runs a T-SQL batch: splits it into statements, keeps @variables, runs each statement on SQLite
// (or natively: DECLARE/SET, EXEC of the three stored procedures, transactions, CREATE TABLE) and writes
// the TDS result tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class Var { public object Value; public SqlType Type; }

    class SqlError : Exception { public int Number; public SqlError(string m, int n = 50000) : base(m) { Number = n; } }

    partial class Engine
    {
        object LastIdentity;   // per client connection, for SCOPE_IDENTITY()
        Dictionary<string, Var> vars;
        TdsWriter w;
        bool rpc, inTran, pending;
        ushort pStatus, pCmd; long pCount;

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public void Run(string sql, Dictionary<string, Param> ps, TdsWriter writer, bool isRpc)
        {
            lock (Database.Lock)
            {
                w = writer; rpc = isRpc; pending = false; inTran = false;
                vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                if (ps != null) foreach (var p in ps.Values) vars[p.Name.StartsWith("@") ? p.Name : "@" + p.Name] = new Var { Value = p.Value, Type = p.Type };
                Translate.VarType = n => { Var v; return vars.TryGetValue(n, out v) ? (v.Type ?? TypeOfValue(v.Value)) : null; };
                try
                {
                    foreach (var st in Lexer.Split(Lexer.Lex(sql))) Statement(st);
                    // A transaction still open when the batch ends is committed here, whereas SQL
                    // Server leaves it open on the connection.
                    if (inTran) { Database.Exec("COMMIT"); inTran = false; }
                }
                catch (Exception ex)
                {
                    // Any error ends the whole batch and rolls back the open transaction here,
                    // while SQL Server, with XACT_ABORT off, ends only the failing statement for
                    // most errors and keeps the transaction.
                    if (inTran) { try { Database.Exec("ROLLBACK"); } catch { } inTran = false; }
                    Flush(true);
                    string msg = ex is SqlError ? ex.Message : (ex is SqliteException ? ex.Message.Replace("SQLite error\n", "").Replace("SQLite error\r\n", "") : ex.GetType().Name + ": " + ex.Message);
                    msg = msg.Replace("\r", " ").Replace("\n", " ");
                    Console.Error.WriteLine("error: " + msg + "\n  in: " + sql.Replace("\r", " ").Replace("\n", " "));
                    w.Error(ex is SqlError ? ((SqlError)ex).Number : 50000, msg);
                    if (rpc) { w.Done(Tok.DoneInProc, Tok.DoneError, 0, 0); w.Byte(Tok.ReturnStatus); w.Int(0); w.Done(Tok.DoneProc, Tok.DoneError, 0, 0); }
                    else w.Done(Tok.Done, Tok.DoneError, 0, 0);
                    return;
                }
                if (rpc)
                {
                    Flush(true);
                    w.Byte(Tok.ReturnStatus); w.Int(0);
                    w.Done(Tok.DoneProc, 0, 0, 0);
                }
                else
                {
                    if (pending) Flush(false);
                    else w.Done(Tok.Done, 0, 0, 0);
                }
            }
        }

        /// <summary>Runs a schema script (CREATE TABLE / INSERT ...) without a client; returns the number of failed statements.</summary>
        public int RunScript(string sql)
        {
            int errors = 0;
            lock (Database.Lock)
            {
                w = new TdsWriter(); rpc = false;
                vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                Database.Exec("BEGIN");
                foreach (var st in Lexer.Split(Lexer.Lex(sql)))
                {
                    try { w = new TdsWriter(); Statement(st); }
                    catch (Exception ex)
                    {
                        errors++;
                        if (errors <= 30) Console.Error.WriteLine("schema: " + ex.Message + "\n  in: " + Shorten(Lexer.Render(st)));
                    }
                }
                Database.Exec("COMMIT");
                inTran = false;
            }
            return errors;
        }

        static string Shorten(string s) { return s.Length > 300 ? s.Substring(0, 300) + "..." : s; }

        void Done(ushort status, ushort cmd, long count)
        {
            Flush(true);
            pending = true; pStatus = status; pCmd = cmd; pCount = count;
        }

        void Flush(bool more)
        {
            if (!pending) return;
            w.Done(rpc ? Tok.DoneInProc : Tok.Done, (ushort)(pStatus | (more ? Tok.DoneMore : 0)), pCmd, pCount);
            pending = false;
        }

        // ------------------------------------------------------------------ statements
        void Statement(List<Token> st)
        {
            if (st.Count == 0) return;
            string w0 = st[0].T == TT.Ident ? st[0].Lower : "";
            switch (w0)
            {
                case "declare": Declare(st); return;
                case "set":
                    if (st.Count > 2 && st[1].T == TT.Var) SetVar(st);
                    // SET NOCOUNT ON is ignored too, so every DONE token still carries its row
                    // count, which SQL Server would leave out.
                    return; // SET NOCOUNT / FMTONLY / NO_BROWSETABLE / ANSI_* / DATEFORMAT ...: accepted
                case "exec": ExecProc(st); return;
                case "begin":
                    if (st.Count > 1 && st[1].Is("tran"))
                    {
                        // A nested BEGIN TRAN is ignored and the first COMMIT ends everything,
                        // whereas SQL Server counts @@TRANCOUNT and needs one COMMIT per BEGIN.
                        if (!inTran) { Database.Exec("BEGIN"); inTran = true; }
                        return;
                    }
                    throw new SqlError("BEGIN ... END blocks are not supported by the stand-in");
                // COMMIT with no open transaction does nothing here; SQL Server raises error 3902
                // for it.
                case "commit": if (inTran) { Database.Exec("COMMIT"); inTran = false; } return;
                case "create": Create(st); return;
                case "select": Query(st); return;
                default: NonQuery(st, w0); return;
            }
        }

        // ------------------------------------------------------------------ variables and literals
        static SqlType TypeOfValue(object v)
        {
            if (v is long || v is int) return SqlType.Int;
            if (v is double) return SqlType.Float;
            if (v is DateTime) return SqlType.DateTime;
            if (v is bool) return SqlType.Bit;
            if (v is decimal) return new SqlType(Kind.Decimal) { P = 38, S = 4 };
            if (v is byte[]) return SqlType.Binary;
            return SqlType.Text;
        }

        public static Token Literal(object v)
        {
            if (v == null || v is DBNull) return Token.Id("NULL");
            if (v is bool) return Token.Num((bool)v ? "1" : "0");
            if (v is long || v is int || v is short || v is byte) return Token.Num(Convert.ToString(v, Inv));
            if (v is double || v is float)
            {
                double d = Convert.ToDouble(v, Inv);
                if (double.IsNaN(d) || double.IsInfinity(d)) return Token.Id("NULL");
                var s = d.ToString("R", Inv);
                if (!s.Contains(".") && !s.Contains("E")) s += ".0";
                return Token.Num(s);
            }
            if (v is decimal) return Token.Num(((decimal)v).ToString(Inv));
            if (v is DateTime) return Token.Str(Dates.Format((DateTime)v));
            if (v is byte[]) return new Token(TT.Blob, BitConverter.ToString((byte[])v).Replace("-", ""));
            return Token.Str(Convert.ToString(v, Inv));
        }

        Var GetVar(string name)
        {
            Var v;
            if (!vars.TryGetValue(name, out v)) throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);
            return v;
        }

        /// <summary>Replaces @variables and SCOPE_IDENTITY() by literal values.</summary>
        List<Token> Subst(List<Token> st)
        {
            var o = new List<Token>(st.Count);
            for (int i = 0; i < st.Count; i++)
            {
                var t = st[i];
                if (t.T == TT.Var) o.Add(Literal(GetVar(t.V).Value));
                else if (t.Is("scope_identity") && i + 1 < st.Count && st[i + 1].T == TT.LP) { o.Add(Literal(LastIdentity)); i = Lexer.Match(st, i + 1); }
                else o.Add(t);
            }
            return o;
        }

        object Eval(List<Token> expr)
        {
            var e = Subst(expr);
            if (e.Count == 1)
            {
                if (e[0].T == TT.Str) return e[0].V;
                if (e[0].Is("null")) return null;
                if (e[0].T == TT.Num)
                {
                    long l; if (long.TryParse(e[0].V, NumberStyles.Integer, Inv, out l)) return l;
                    return double.Parse(e[0].V, Inv);
                }
            }
            var sel = new List<Token> { Token.Id("SELECT") }; sel.AddRange(e);
            var r = Database.Scalar(Translate.ToSqlite(sel));
            return r is DBNull ? null : r;
        }

        static object ToVarType(object v, SqlType t)
        {
            if (v == null || t == null) return v;
            object r;
            if (t.K == Kind.Text) return Values.ToText(v);
            if (t.K == Kind.DateTime) { DateTime d; return Dates.TryValue(v, out d) ? (object)d : v; }
            if (Values.TryConvert(v, t, out r))
            {
                if (r is int || r is short || r is byte) return Convert.ToInt64(r);
                if (r is float) return Convert.ToDouble(r);
                return r;
            }
            return v;
        }

        void Declare(List<Token> st)
        {
            int i = 1;
            while (i < st.Count)
            {
                if (st[i].T != TT.Var) throw new SqlError("Incorrect syntax near '" + st[i].V + "' in DECLARE");
                string name = st[i].V; i++;
                if (i < st.Count && st[i].Is("as")) i++;
                var ty = new List<Token>(); int d = 0;
                while (i < st.Count && !(d == 0 && (st[i].T == TT.Comma || st[i].IsOp("="))))
                {
                    if (st[i].T == TT.LP) d++; else if (st[i].T == TT.RP) d--;
                    ty.Add(st[i]); i++;
                }
                if (ty.Count > 0 && ty[0].Is("table")) throw new SqlError("table variables are not supported by the stand-in");
                var v = new Var { Type = Translate.TypeOf(ty) };
                if (i < st.Count && st[i].IsOp("="))
                {
                    i++;
                    var e = new List<Token>(); d = 0;
                    while (i < st.Count && !(d == 0 && st[i].T == TT.Comma))
                    {
                        if (st[i].T == TT.LP) d++; else if (st[i].T == TT.RP) d--;
                        e.Add(st[i]); i++;
                    }
                    v.Value = ToVarType(Eval(e), v.Type);
                }
                vars[name] = v;
                if (i < st.Count && st[i].T == TT.Comma) i++;
            }
        }

        void SetVar(List<Token> st)
        {
            var v = GetVar(st[1].V);
            if (st[2].V != "=") throw new SqlError("Incorrect syntax near '" + st[2].V + "'.");
            v.Value = ToVarType(Eval(st.GetRange(3, st.Count - 3)), v.Type);
        }

        // ------------------------------------------------------------------ queries
        static bool IsIdentName(string s)
        {
            if (string.IsNullOrEmpty(s) || !(char.IsLetter(s[0]) || s[0] == '_' || s[0] == '#')) return false;
            foreach (var c in s) if (!(char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$')) return false;
            return true;
        }

        void Query(List<Token> st)
        {
            List<Translate.Item> items = null;
            if (st[0].Is("select")) { try { items = Translate.Items(st, 0); } catch { items = null; } }
            string sql = Translate.ToSqlite(Subst(st));
            using (var cmd = Database.Conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var r = cmd.ExecuteReader())
                {
                    int n = r.FieldCount;
                    if (n == 0) { Done(Tok.DoneCount, 0, r.RecordsAffected < 0 ? 0 : r.RecordsAffected); return; }
                    if (items != null && (items.Count != n || items.Any(x => x.Star))) items = null;
                    var names = new string[n]; var decl = new string[n];
                    for (int i = 0; i < n; i++) { names[i] = r.GetName(i); decl[i] = r.GetDataTypeName(i); }
                    var rows = new List<object[]>();
                    while (r.Read())
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++) { var v = r.GetValue(i); row[i] = v is DBNull ? null : v; }
                        rows.Add(row);
                    }
                    var types = new SqlType[n];
                    var outRows = rows.Select(x => new object[n]).ToList();
                    for (int i = 0; i < n; i++)
                    {
                        SqlType t = SqlType.FromStorageDecl(decl[i]);
                        if (t != null)
                        {
                            for (int k = 0; k < rows.Count; k++) { object o; outRows[k][i] = Values.TryConvert(rows[k][i], t, out o) ? o : null; }
                        }
                        else
                        {
                            t = items != null ? Translate.Infer(items[i].Expr) : null;
                            bool ok = t != null;
                            if (ok)
                                for (int k = 0; k < rows.Count; k++)
                                {
                                    object o;
                                    if (!Values.TryConvert(rows[k][i], t, out o))
                                    {
                                        // an int that outgrew int: bigint; otherwise type from the values
                                        if (t.K == Kind.Int && rows[k][i] is long) { t = SqlType.BigInt; k = -1; continue; }
                                        ok = false; break;
                                    }
                                    outRows[k][i] = o;
                                }
                            if (!ok)
                            {
                                t = Values.FromValues(rows, i);
                                for (int k = 0; k < rows.Count; k++) { object o; outRows[k][i] = Values.TryConvert(rows[k][i], t, out o) ? o : null; }
                            }
                        }
                        if (t.K == Kind.Text && !t.Max && outRows.Any(x => x[i] is string && ((string)x[i]).Length > 4000))
                            t = new SqlType(Kind.Text) { Max = true, Name = "nvarchar(max)" };
                        if (t.K == Kind.Binary && !t.Max && outRows.Any(x => x[i] is byte[] && ((byte[])x[i]).Length > 8000))
                            t = new SqlType(Kind.Binary) { Max = true, Name = "varbinary(max)" };
                        types[i] = t;
                        if (items != null) { if (items[i].Alias == null && !items[i].ColRef) names[i] = ""; }
                        else if (!IsIdentName(names[i])) names[i] = "";
                    }
                    Flush(true);
                    w.ColMetadata(names, types);
                    foreach (var row in outRows) w.Row(row, types);
                    Done(Tok.DoneCount, Tok.CmdSelect, rows.Count);
                }
            }
        }

        void NonQuery(List<Token> st, string w0)
        {
            string sql = Translate.ToSqlite(Subst(st));
            int n;
            using (var cmd = Database.Conn.CreateCommand()) { cmd.CommandText = sql; n = cmd.ExecuteNonQuery(); }
            if (n < 0) n = 0;
            ushort c = 0;
            // SCOPE_IDENTITY() takes SQLite's last_insert_rowid after any INSERT that adds rows,
            // so an insert into a table without an identity column changes it too, which SQL
            // Server would not do.
            if (w0 == "insert") { c = Tok.CmdInsert; if (n > 0) LastIdentity = Database.Scalar("select last_insert_rowid()"); }
            else if (w0 == "update") c = Tok.CmdUpdate;
            else if (w0 == "delete") c = Tok.CmdDelete;
            Done(Tok.DoneCount, c, n);
        }
    }
}
