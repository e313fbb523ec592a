// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// SQL Server column types, how they are stored in SQLite, and value conversion (dates above all).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Maps SQL Server type names to a small set of kinds and combines kinds by precedence and
    /// decimal precision rules. It encodes each type as a SQLite declared type and reads it back.
    /// It converts stored SQLite values (long, double, string, byte[]) to the .NET value for a
    /// column type, parsing dates against a fixed list of formats. It infers a type for computed
    /// columns from their values.
    /// </summary>
    enum Kind { Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Real, Float, DateTime, Text, Binary }

    class SqlType
    {
        public Kind K;
        public byte P = 18, S = 0;
        public bool Max;          // nvarchar(max) / varbinary(max): sent as PLP
        public string Name = "";  // the SQL Server spelling, e.g. "nvarchar(50)"

        public SqlType(Kind k) { K = k; Name = k.ToString().ToLowerInvariant(); if (k == Kind.Text) Name = "nvarchar"; }

        public static readonly SqlType Int = new SqlType(Kind.Int), BigInt = new SqlType(Kind.BigInt),
            Float = new SqlType(Kind.Float), Real = new SqlType(Kind.Real), Text = new SqlType(Kind.Text),
            DateTime = new SqlType(Kind.DateTime), Bit = new SqlType(Kind.Bit), Binary = new SqlType(Kind.Binary),
            Identity = new SqlType(Kind.Decimal) { P = 38, S = 0, Name = "numeric(38,0)" };

        public bool IsInteger { get { return K == Kind.Bit || K == Kind.TinyInt || K == Kind.SmallInt || K == Kind.Int || K == Kind.BigInt; } }
        public bool IsNumeric { get { return IsInteger || K == Kind.Decimal || K == Kind.Real || K == Kind.Float; } }

        // SQL Server data type precedence (higher wins), used to combine CASE branches and arithmetic.
        public int Rank
        {
            get
            {
                switch (K)
                {
                    case Kind.DateTime: return 10; case Kind.Float: return 9; case Kind.Real: return 8;
                    case Kind.Decimal: return 7; case Kind.BigInt: return 6; case Kind.Int: return 5;
                    case Kind.SmallInt: return 4; case Kind.TinyInt: return 3; case Kind.Bit: return 2;
                    case Kind.Text: return 1; default: return 0;
                }
            }
        }

        public static SqlType Higher(SqlType a, SqlType b)
        {
            if (a == null) return b; if (b == null) return a;
            return b.Rank > a.Rank ? b : a;
        }

        /// <summary>Type of a op b: decimal (with integers as decimal(10,0) etc.) takes SQL Server's precision and
        /// scale rules, so division keeps at least 6 decimals (50.0/200.0 = 0.250000); else the higher type.</summary>
        public static SqlType Arith(SqlType a, string op, SqlType b)
        {
            var h = Higher(a, b);
            if (a == null || b == null || h.K != Kind.Decimal) return h;
            int p1 = DecP(a), s1 = a.K == Kind.Decimal ? a.S : 0, p2 = DecP(b), s2 = b.K == Kind.Decimal ? b.S : 0, p, s;
            switch (op)
            {
                case "+": case "-": s = Math.Max(s1, s2); p = s + Math.Max(p1 - s1, p2 - s2) + 1; if (p > 38) s = Math.Max(0, 38 - Math.Max(p1 - s1, p2 - s2)); break;
                case "*": s = s1 + s2; p = p1 + p2 + 1; break;
                case "/": s = Math.Max(6, s1 + p2 + 1); p = p1 - s1 + s2 + s; break;
                default: s = Math.Max(s1, s2); p = Math.Min(p1 - s1, p2 - s2) + s; break;
            }
            if (p > 38 && (op == "*" || op == "/")) s = p - s < 32 ? Math.Min(s, 38 - (p - s)) : Math.Min(s, 6);
            // Scale is capped at 28 here, while SQL Server keeps result scales up to 38.
            s = Math.Min(s, 28); // a .NET decimal holds no more
            return new SqlType(Kind.Decimal) { P = (byte)Math.Min(38, p), S = (byte)s, Name = "numeric(" + Math.Min(38, p) + "," + s + ")" };
        }

        static int DecP(SqlType t)
        {
            switch (t.K)
            {
                case Kind.Decimal: return t.P == 0 ? 18 : t.P; case Kind.BigInt: return 19; case Kind.Int: return 10;
                case Kind.SmallInt: return 5; case Kind.TinyInt: return 3; default: return 1;
            }
        }

        /// <summary>Parses a SQL Server type: base name and its arguments ("max" or numbers).</summary>
        public static SqlType Parse(string baseName, IList<string> args)
        {
            string b = baseName.ToLowerInvariant();
            string n = b + (args != null && args.Count > 0 ? "(" + string.Join(",", args) + ")" : "");
            bool max = args != null && args.Count > 0 && args[0].Equals("max", StringComparison.OrdinalIgnoreCase);
            SqlType t;
            switch (b)
            {
                case "int": case "integer": t = new SqlType(Kind.Int); break;
                case "bigint": t = new SqlType(Kind.BigInt); break;
                case "smallint": t = new SqlType(Kind.SmallInt); break;
                case "tinyint": t = new SqlType(Kind.TinyInt); break;
                case "bit": t = new SqlType(Kind.Bit); break;
                case "real": t = new SqlType(Kind.Real); break;
                case "float": case "double":
                    int fp; t = new SqlType(args != null && args.Count > 0 && int.TryParse(args[0], out fp) && fp <= 24 ? Kind.Real : Kind.Float); break;
                case "decimal": case "numeric": case "dec":
                    t = new SqlType(Kind.Decimal);
                    byte p, s;
                    // A precision above 38 is cut to 38 and a scale larger than the precision is
                    // kept, where SQL Server rejects both declarations.
                    if (args != null && args.Count > 0 && byte.TryParse(args[0], out p)) t.P = Math.Min((byte)38, p); else t.P = 18;
                    if (args != null && args.Count > 1 && byte.TryParse(args[1], out s)) t.S = s; else t.S = 0;
                    break;
                case "money": t = new SqlType(Kind.Decimal) { P = 19, S = 4 }; break;
                case "smallmoney": t = new SqlType(Kind.Decimal) { P = 10, S = 4 }; break;
                // All five date types share one kind and one millisecond text form, so the ranges
                // and precisions that tell them apart in SQL Server are not kept; a date value
                // here still carries its time of day.
                case "datetime": case "smalldatetime": case "date": case "datetime2": case "datetimeoffset":
                    t = new SqlType(Kind.DateTime); break;
                case "binary": case "varbinary": case "image": case "timestamp": case "rowversion":
                    t = new SqlType(Kind.Binary) { Max = max || b == "image" }; break;
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext":
                // time and uniqueidentifier are held as text here, while SQL Server has them as
                // their own types.
                case "uniqueidentifier": case "xml": case "sysname": case "time": case "sql_variant":
                    t = new SqlType(Kind.Text) { Max = max || b == "text" || b == "ntext" || b == "xml" }; break;
                default: return null;
            }
            t.Name = n;
            return t;
        }

        public static SqlType ParseName(string s)
        {
            var m = Regex.Match(s.Trim(), @"^([A-Za-z_0-9]+)\s*(?:\(([^)]*)\))?");
            if (!m.Success) return null;
            var args = new List<string>();
            if (m.Groups[2].Success) foreach (var a in m.Groups[2].Value.Split(',')) args.Add(a.Trim());
            return Parse(m.Groups[1].Value, args);
        }

        // ---- storage in SQLite: the declared type "AFF_name_arg_arg" gives SQLite the right affinity,
        // keeps the SQL Server type readable from the column's decltype, and is unknown to Mono.Data.Sqlite
        // (which would otherwise convert values itself).
        public string StorageDecl()
        {
            var m = Regex.Match(Name, @"^([a-z_0-9]+)(?:\(([^)]*)\))?");
            string enc = m.Groups[1].Value;
            if (m.Groups[2].Success) foreach (var a in m.Groups[2].Value.Split(',')) enc += "_" + a.Trim().ToLowerInvariant();
            switch (K)
            {
                case Kind.Bit: case Kind.TinyInt: case Kind.SmallInt: case Kind.Int: case Kind.BigInt: return "INT_" + enc;
                case Kind.Real: case Kind.Float: return "REAL_" + enc;
                case Kind.Decimal: return "NUM_" + enc;
                case Kind.DateTime: return "TEXT_" + enc;
                case Kind.Binary: return "BLOB_" + enc;
                default: return "TEXT_" + enc + " COLLATE NOCASE";
            }
        }

        public static SqlType FromStorageDecl(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return null;
            int us = decl.IndexOf('_');
            string pre = us > 0 ? decl.Substring(0, us).ToUpperInvariant() : "";
            if (pre == "INT" || pre == "REAL" || pre == "NUM" || pre == "TEXT" || pre == "BLOB")
            {
                var parts = decl.Substring(us + 1).Split('_');
                var args = new List<string>();
                for (int i = 1; i < parts.Length; i++) args.Add(parts[i]);
                return Parse(parts[0], args);
            }
            if (decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase)) return BigInt;
            return ParseName(decl);
        }

        public override string ToString() { return Name; }
    }

    static class Dates
    {
        public const string Iso = "yyyy-MM-dd HH:mm:ss.fff";
        public static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        static readonly string[] Formats = {
            "yyyy-MM-dd HH:mm:ss.fff", "yyyy-M-d H:m:s.FFFFFFF", "yyyy-M-d H:m:s", "yyyy-M-d H:m", "yyyy-M-d",
            "yyyy-M-dTH:m:s.FFFFFFF", "yyyy-M-dTH:m:s", "yyyy-M-dTH:m",
            "yyyy/M/d H:m:s.FFFFFFF", "yyyy/M/d H:m:s", "yyyy/M/d H:m", "yyyy/M/d", "yyyy.M.d", "yyyy.M.d H:m:s",
            "yyyy/M/d tt h:m:s", "yyyy/M/d h:m:s tt", "yyyyMMdd", "yyyyMMdd H:m:s",
            "M/d/yyyy h:m:s tt", "M/d/yyyy h:m tt", "M/d/yyyy H:m:s", "M/d/yyyy H:m", "M/d/yyyy",
            "d.M.yyyy H:m:s", "d.M.yyyy", "yyyy年M月d日", "yyyy年M月d日 H:m:s",
            "MMM d yyyy h:mmtt", "MMM  d yyyy h:mmtt", "MMM d yyyy", "d MMM yyyy", "d MMM yyyy H:m:s",
        };
        static readonly Regex Looks = new Regex(@"^\s*(\d{4}[-/.]\d{1,2}[-/.]\d{1,2}([ T]\d{1,2}:\d{1,2}(:\d{1,2}(\.\d+)?)?\s*([AaPp][Mm])?)?|\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{1,2}(:\d{1,2})?\s*([AaPp][Mm])?)?|\d{8})\s*$");

        public static bool LooksLikeDate(string s) { return s != null && Looks.IsMatch(s) && TryParse(s, out _); }

        public static bool TryParse(string s, out DateTime d)
        {
            d = default(DateTime);
            if (s == null) return false;
            s = s.Trim();
            if (s.Length == 0) return false;
            if (DateTime.TryParseExact(s, Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
            if (DateTime.TryParse(s, CultureInfo.GetCultureInfo("zh-CN"), DateTimeStyles.AllowWhiteSpaces, out d)) return true;
            return false;
        }

        /// <summary>Any stored or sent value as a date: '' is 1900-01-01 as in SQL Server.</summary>
        public static bool TryValue(object v, out DateTime d)
        {
            d = default(DateTime);
            if (v == null || v is DBNull) return false;
            if (v is DateTime) { d = (DateTime)v; return true; }
            if (v is long || v is int || v is double)
            {   // SQL Server: a number is days since 1900-01-01
                d = Base1900.AddDays(Convert.ToDouble(v, CultureInfo.InvariantCulture)); return true;
            }
            var s = Convert.ToString(v, CultureInfo.InvariantCulture);
            if (s.Trim().Length == 0) { d = Base1900; return true; }
            return TryParse(s, out d);
        }

        /// <summary>
        /// The fff format cuts fractions to whole milliseconds, without SQL Server datetime's
        /// rounding to .000, .003 or .007 seconds.
        /// </summary>
        public static string Format(DateTime d) { return d.ToString(Iso, CultureInfo.InvariantCulture); }

        /// <summary>Normalises a date-like string to the stored form; other strings come back as they are.</summary>
        public static string Normalize(string s)
        {
            DateTime d;
            if (s != null && Looks.IsMatch(s) && TryParse(s, out d)) return Format(d);
            return s;
        }
    }

    static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool IsNull(object v) { return v == null || v is DBNull; }

        /// <summary>Converts a SQLite value to the .NET value sent for the given type; false if it can't.</summary>
        public static bool TryConvert(object v, SqlType t, out object r)
        {
            r = null;
            if (IsNull(v)) return true;
            try
            {
                switch (t.K)
                {
                    case Kind.Bit:
                        if (v is string)
                        {
                            var s = ((string)v).Trim();
                            if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) { r = true; return true; }
                            if (s.Equals("false", StringComparison.OrdinalIgnoreCase) || s == "") { r = false; return true; }
                            double dd; if (!double.TryParse(s, NumberStyles.Float, Inv, out dd)) return false;
                            r = dd != 0; return true;
                        }
                        r = Convert.ToDouble(v, Inv) != 0; return true;
                    case Kind.TinyInt: case Kind.SmallInt: case Kind.Int: case Kind.BigInt:
                        {
                            long l;
                            if (v is long) l = (long)v;
                            else if (v is double)
                            {
                                double d = (double)v;
                                // A float with a fraction fails here, while SQL Server truncates
                                // it toward zero when converting to an integer type.
                                if (d != Math.Floor(d) || Math.Abs(d) > 9.2e18) return false;
                                l = (long)d;
                            }
                            else if (v is string)
                            {
                                var s = ((string)v).Trim();
                                if (s == "") l = 0;
                                else if (!long.TryParse(s, NumberStyles.Integer, Inv, out l))
                                {
                                    // A whole-number string with a decimal point or exponent, such
                                    // as '3.0', is accepted here, while SQL Server fails to
                                    // convert such a string to an integer type.
                                    double d; if (!double.TryParse(s, NumberStyles.Float, Inv, out d) || d != Math.Floor(d)) return false;
                                    l = (long)d;
                                }
                            }
                            else if (v is bool) l = (bool)v ? 1 : 0;
                            else l = Convert.ToInt64(v, Inv);
                            switch (t.K)
                            {
                                case Kind.TinyInt: if (l < 0 || l > 255) return false; r = (byte)l; break;
                                case Kind.SmallInt: if (l < short.MinValue || l > short.MaxValue) return false; r = (short)l; break;
                                case Kind.Int: if (l < int.MinValue || l > int.MaxValue) return false; r = (int)l; break;
                                default: r = l; break;
                            }
                            return true;
                        }
                    case Kind.Real: case Kind.Float:
                        {
                            double d;
                            if (v is string)
                            {
                                var s = ((string)v).Trim();
                                if (s == "") d = 0; else if (!double.TryParse(s, NumberStyles.Float, Inv, out d)) return false;
                            }
                            else d = Convert.ToDouble(v, Inv);
                            if (t.K == Kind.Real) r = (float)d; else r = d;
                            return true;
                        }
                    case Kind.Decimal:
                        {
                            decimal m;
                            if (v is string)
                            {
                                var s = ((string)v).Trim();
                                // An empty string gives 0 here, while SQL Server raises a
                                // conversion error for '' to decimal.
                                if (s == "") m = 0; else if (!decimal.TryParse(s, NumberStyles.Float, Inv, out m)) return false;
                            }
                            else if (v is double) m = (decimal)(double)v;
                            else m = Convert.ToDecimal(v, Inv);
                            // Only the scale is applied, so a value with more integer digits than
                            // the precision allows is kept, where SQL Server reports an arithmetic
                            // overflow.
                            r = Math.Round(m, t.S, MidpointRounding.AwayFromZero);
                            return true;
                        }
                    case Kind.DateTime:
                        {
                            DateTime d;
                            if (v is long || v is double) return false;
                            if (!Dates.TryValue(v, out d)) return false;
                            r = d; return true;
                        }
                    case Kind.Binary:
                        if (v is byte[]) { r = v; return true; }
                        if (v is string) { r = Encoding.Unicode.GetBytes((string)v); return true; }
                        return false;
                    default:
                        r = ToText(v); return true;
                }
            }
            catch (Exception) { return false; }
        }

        public static string ToText(object v)
        {
            if (IsNull(v)) return null;
            if (v is string) return (string)v;
            if (v is double) return FormatFloat((double)v);
            if (v is float) return FormatFloat((float)v);
            if (v is byte[]) return "0x" + BitConverter.ToString((byte[])v).Replace("-", "");
            if (v is DateTime) return Dates.Format((DateTime)v);
            if (v is bool) return (bool)v ? "1" : "0";
            return Convert.ToString(v, Inv);
        }

        public static string FormatFloat(double d)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 1e15) return ((long)d).ToString(Inv);
            return d.ToString("R", Inv);
        }

        /// <summary>The type a computed column gets from its values.</summary>
        public static SqlType FromValues(List<object[]> rows, int i)
        {
            bool anyInt = false, anyReal = false, anyText = false, allDates = true, anyBlob = false, big = false, anyText2 = false;
            foreach (var row in rows)
            {
                var v = row[i];
                if (IsNull(v)) continue;
                if (v is long) { anyInt = true; long l = (long)v; if (l > int.MaxValue || l < int.MinValue) big = true; allDates = false; }
                else if (v is double) { anyReal = true; allDates = false; }
                else if (v is byte[]) { anyBlob = true; allDates = false; }
                else
                {
                    anyText = true;
                    var s = v as string;
                    if (s == null || s.Length < 19 || !(s.Length >= 19 && s[4] == '-' && s[10] == ' ' && Dates.LooksLikeDate(s))) allDates = false;
                    anyText2 = true;
                }
            }
            if (anyBlob && !anyText && !anyInt && !anyReal) return SqlType.Binary;
            if (anyText) return (allDates && !anyInt && !anyReal && anyText2) ? SqlType.DateTime : SqlType.Text;
            if (anyReal) return SqlType.Float;
            if (anyInt) return big ? SqlType.BigInt : SqlType.Int;
            return SqlType.Text;
        }
    }
}
