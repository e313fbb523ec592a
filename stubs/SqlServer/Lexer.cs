// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// T-SQL tokens, the tokenizer, statement splitting (T-SQL allows statements without ';') and rendering to SQLite text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    enum TT { Ident, QIdent, Str, Num, Var, Op, LP, RP, Comma, Dot, Semi, Blob }

    class Token
    {
        public TT T;
        public string V;
        public Token(TT t, string v) { T = t; V = v; }
        public bool Is(string kw) { return T == TT.Ident && string.Equals(V, kw, StringComparison.OrdinalIgnoreCase); }
        public bool IsOp(string o) { return T == TT.Op && V == o; }
        public bool IsName { get { return T == TT.Ident || T == TT.QIdent; } }
        public string Lower { get { return V.ToLowerInvariant(); } }
        public static Token Id(string s) { return new Token(TT.Ident, s); }
        public static Token Str(string s) { return new Token(TT.Str, s); }
        public static Token Num(string s) { return new Token(TT.Num, s); }
        public static Token Q(string s) { return new Token(TT.QIdent, s); }
        public override string ToString() { return Render(); }

        public string Render()
        {
            switch (T)
            {
                case TT.QIdent: return "\"" + V.Replace("\"", "\"\"") + "\"";
                case TT.Str: return "'" + V.Replace("'", "''") + "'";
                case TT.Blob: return "X'" + V + "'";
                case TT.LP: return "(";
                case TT.RP: return ")";
                case TT.Comma: return ",";
                case TT.Dot: return ".";
                case TT.Semi: return ";";
                default: return V;
            }
        }
    }

    static class Lexer
    {
        static bool IdStart(char c) { return char.IsLetter(c) || c == '_' || c == '#'; }
        static bool IdPart(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$'; }

        public static List<Token> Lex(string s)
        {
            var r = new List<Token>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c) || c == '\0' || c == '\uFEFF') { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    while (i < n)
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                        else i++;
                    }
                    continue;
                }
                // An N prefix is dropped here, so N'...' and '...' give the same string token,
                // while SQL Server types the first as nvarchar and the second as varchar.
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'') { r.Add(new Token(TT.Str, Quoted(s, ref i, '\''))); continue; }
                if (c == '[') { r.Add(new Token(TT.QIdent, Quoted(s, ref i, ']'))); continue; }
                // Double quotes always delimit an identifier here, while SQL Server does so only
                // while QUOTED_IDENTIFIER is ON and reads them as a string literal when it is OFF.
                if (c == '"') { r.Add(new Token(TT.QIdent, Quoted(s, ref i, '"'))); continue; }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i + 2; i = st;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                    string hex = s.Substring(st, i - st);
                    if (hex.Length % 2 == 1) hex = "0" + hex;
                    r.Add(new Token(TT.Blob, hex)); continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && char.IsDigit(s[i])) i++;
                    if (i < n && s[i] == '.') { i++; while (i < n && char.IsDigit(s[i])) i++; }
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < n && char.IsDigit(s[i + 2]))))
                    {
                        i += 2; while (i < n && char.IsDigit(s[i])) i++;
                    }
                    string num = s.Substring(st, i - st);
                    if (num.StartsWith(".")) num = "0" + num;
                    if (num.EndsWith(".")) num = num + "0";
                    r.Add(new Token(TT.Num, num)); continue;
                }
                if (c == '@')
                {
                    int st = i; i++;
                    if (i < n && s[i] == '@') i++;
                    while (i < n && IdPart(s[i])) i++;
                    r.Add(new Token(TT.Var, s.Substring(st, i - st))); continue;
                }
                if (IdStart(c))
                {
                    int st = i;
                    while (i < n && IdPart(s[i])) i++;
                    r.Add(new Token(TT.Ident, s.Substring(st, i - st))); continue;
                }
                switch (c)
                {
                    case '(': r.Add(new Token(TT.LP, "(")); i++; continue;
                    case ')': r.Add(new Token(TT.RP, ")")); i++; continue;
                    case ',': r.Add(new Token(TT.Comma, ",")); i++; continue;
                    case '.': r.Add(new Token(TT.Dot, ".")); i++; continue;
                    case ';': r.Add(new Token(TT.Semi, ";")); i++; continue;
                }
                if (i + 1 < n)
                {
                    string two = s.Substring(i, 2);
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "!<" || two == "!>" || two == "||" ||
                        two == "+=" || two == "-=" || two == "*=" || two == "/=")
                    {
                        r.Add(new Token(TT.Op, two)); i += 2; continue;
                    }
                }
                r.Add(new Token(TT.Op, c.ToString())); i++;
            }
            return r;
        }

        /// <summary>The text quoted from s[i] up to the closing character (doubled: itself); i moves past it.</summary>
        static string Quoted(string s, ref int i, char close)
        {
            var sb = new StringBuilder(); i++;
            while (i < s.Length)
            {
                if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                sb.Append(s[i++]);
            }
            return sb.ToString();
        }

        public static string Render(IList<Token> t)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < t.Count; i++)
            {
                if (i > 0 && t[i].T != TT.Dot && t[i - 1].T != TT.Dot && t[i].T != TT.Comma) sb.Append(' ');
                sb.Append(t[i].Render());
            }
            return sb.ToString();
        }

        /// <summary>Index of the parenthesis closing the one at i (or the last index).</summary>
        public static int Match(IList<Token> t, int i)
        {
            int d = 0;
            for (int k = i; k < t.Count; k++)
            {
                if (t[k].T == TT.LP) d++;
                else if (t[k].T == TT.RP) { d--; if (d == 0) return k; }
            }
            return t.Count - 1;
        }

        /// <summary>Splits tokens at depth-0 commas.</summary>
        public static List<List<Token>> SplitCommas(IList<Token> t, int a, int b)
        {
            var r = new List<List<Token>>(); var cur = new List<Token>(); int d = 0;
            for (int k = a; k < b; k++)
            {
                var x = t[k];
                if (x.T == TT.LP) d++; else if (x.T == TT.RP) d--;
                if (x.T == TT.Comma && d == 0) { r.Add(cur); cur = new List<Token>(); continue; }
                cur.Add(x);
            }
            if (cur.Count > 0 || r.Count > 0) r.Add(cur);
            return r;
        }

        /// <summary>
        /// Without a ';', only these ten words can start a new statement, and SET and SELECT are
        /// further limited by the checks in Split. SQL Server parses the full grammar, but here a
        /// statement that opens with any other word, such as IF or DROP, is joined to the statement
        /// before it.
        /// </summary>
        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "insert", "update", "delete", "declare", "exec", "begin", "commit", "create", "set", "select" };

        /// <summary>Splits a T-SQL batch into statements: at ';' and where a new statement keyword starts.</summary>
        public static List<List<Token>> Split(List<Token> toks)
        {
            var res = new List<List<Token>>();
            var cur = new List<Token>();
            int depth = 0; string kind = null; bool sawSet = false, sawValues = false;
            Action flush = () =>
            {
                if (cur.Count > 0) res.Add(cur);
                cur = new List<Token>(); kind = null; sawSet = false; sawValues = false;
            };
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                if (t.T == TT.Semi && depth == 0) { flush(); continue; }
                if (t.T == TT.Ident && depth == 0 && cur.Count > 0 && Starters.Contains(t.V))
                {
                    string w = t.Lower;
                    bool start = true;
                    if (w == "set") start = kind != "update" || sawSet;
                    else if (w == "select")
                        start = !(cur[cur.Count - 1].Is("all") || (kind == "insert" && !sawValues));   // UNION ALL SELECT, INSERT ... SELECT
                    if (start) flush();
                }
                if (t.T == TT.LP) depth++;
                else if (t.T == TT.RP) depth = Math.Max(0, depth - 1);
                if (cur.Count == 0 && t.T == TT.Ident) kind = t.Lower;
                if (kind == "update" && t.Is("set") && cur.Count > 0) sawSet = true;
                if (kind == "insert" && (t.Is("values") || (t.Is("select") && depth == 0))) sawValues = true;
                cur.Add(t);
            }
            flush();
            return res;
        }
    }
}
