// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// T-SQL built-in functions that SQLite lacks or evaluates differently, registered as SQLite functions.
using System;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        static bool done;
        public static void Register()
        {
            if (done) return; done = true;
            foreach (var t in typeof(Functions).Assembly.GetTypes())
                if (t.IsSubclassOf(typeof(SqliteFunction)) && t.GetCustomAttributes(typeof(SqliteFunctionAttribute), false).Length > 0)
                    SqliteFunction.RegisterFunction(t);
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static bool Null(object v) { return v == null || v is DBNull; }
        public static string S(object v) { return Values.ToText(v); }
        public static long L(object v)
        {
            if (v is long) return (long)v;
            if (v is double) return (long)Math.Floor((double)v);
            double d; double.TryParse(S(v), NumberStyles.Float, Inv, out d); return (long)d;
        }
        public static double D(object v)
        {
            if (v is long) return (long)v; if (v is double) return (double)v;
            double d; double.TryParse(S(v), NumberStyles.Float, Inv, out d); return d;
        }

        public static string Unit(object u)
        {
            switch ((S(u) ?? "").Trim().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": case "iso_week": case "isowk": case "isoww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                default: throw new ArgumentException("'" + S(u) + "' is not a recognized datepart option.");
            }
        }

        public static bool Date(object v, out DateTime d) { return Dates.TryValue(v, out d); }

        public static long DateDiff(string unit, DateTime a, DateTime b)
        {
            switch (unit)
            {
                case "year": return b.Year - a.Year;
                case "quarter": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
                case "month": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
                case "day": case "dayofyear": case "weekday": return (long)(b.Date - a.Date).TotalDays;
                case "week": return (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                case "hour": return (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                case "minute": return (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                case "second": return (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                default: return (long)(Trunc(b, TimeSpan.TicksPerMillisecond) - Trunc(a, TimeSpan.TicksPerMillisecond)) / TimeSpan.TicksPerMillisecond;
            }
        }
        static long Trunc(DateTime d, long unit) { return d.Ticks / unit * unit; }

        public static long DatePart(string unit, DateTime d)
        {
            switch (unit)
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "day": return d.Day;
                case "week": return (d.DayOfYear - 1 + (int)new DateTime(d.Year, 1, 1).DayOfWeek) / 7 + 1;
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                default: return d.Millisecond;
            }
        }

        public static DateTime DateAdd(string unit, long n, DateTime d)
        {
            switch (unit)
            {
                case "year": return d.AddYears((int)n);
                case "quarter": return d.AddMonths((int)n * 3);
                case "month": return d.AddMonths((int)n);
                case "week": return d.AddDays(n * 7);
                case "hour": return d.AddHours(n);
                case "minute": return d.AddMinutes(n);
                case "second": return d.AddSeconds(n);
                case "millisecond": return d.AddMilliseconds(n);
                default: return d.AddDays(n);
            }
        }

        /// <summary>T-SQL ISNUMERIC: 1 for anything convertible to some numeric type ('$', '+', '-', ',', '1e5' included).</summary>
        public static int IsNumeric(object v)
        {
            if (Null(v)) return 0;
            if (v is long || v is double) return 1;
            var s = S(v).Trim(' ', '\t', '\r', '\n');
            if (s.Length == 0) return 0;
            if (s.Length == 1 && "$+-.,\\".IndexOf(s[0]) >= 0) return 1;
            decimal m; double d;
            if (decimal.TryParse(s, NumberStyles.Currency | NumberStyles.AllowExponent, Inv, out m)) return 1;
            if (double.TryParse(s.Replace('d', 'e').Replace('D', 'E'), NumberStyles.Float | NumberStyles.AllowThousands, Inv, out d)) return 1;
            var t = s.TrimStart('$').Replace(",", "");
            if (t.Length > 0 && decimal.TryParse(t, NumberStyles.Float, Inv, out m)) return 1;
            return 0;
        }

        public static string ToStr(object v, long len)
        {
            if (Null(v)) return null;
            string s = S(v);
            if (len > 0 && s.Length > len) s = s.Substring(0, (int)len);
            return s;
        }
    }

    [SqliteFunction(Name = "ISNUMERIC", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnIsNumeric : SqliteFunction { public override object Invoke(object[] a) { return (long)Functions.IsNumeric(a[0]); } }

    [SqliteFunction(Name = "tsql_len", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnLen : SqliteFunction { public override object Invoke(object[] a) { if (Functions.Null(a[0])) return null; return (long)Functions.S(a[0]).TrimEnd(' ').Length; } }

    [SqliteFunction(Name = "tsql_charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
    class FnCharIndex : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (a.Length < 2 || Functions.Null(a[0]) || Functions.Null(a[1])) return null;
            string f = Functions.S(a[0]), s = Functions.S(a[1]);
            int start = a.Length > 2 && !Functions.Null(a[2]) ? (int)Math.Max(1, Functions.L(a[2])) : 1;
            if (start > s.Length) return 0L;
            if (f.Length == 0) return 0L;
            return (long)(s.IndexOf(f, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        }
    }

    [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnLeft : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (Functions.Null(a[0]) || Functions.Null(a[1])) return null;
            var s = Functions.S(a[0]); long n = Functions.L(a[1]);
            if (n < 0) throw new ArgumentException("Invalid length parameter passed to the left function.");
            return n >= s.Length ? s : s.Substring(0, (int)n);
        }
    }

    [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnRight : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (Functions.Null(a[0]) || Functions.Null(a[1])) return null;
            var s = Functions.S(a[0]); long n = Functions.L(a[1]);
            if (n < 0) throw new ArgumentException("Invalid length parameter passed to the right function.");
            return n >= s.Length ? s : s.Substring(s.Length - (int)n);
        }
    }

    [SqliteFunction(Name = "tsql_substring", Arguments = 3, FuncType = FunctionType.Scalar)]
    class FnSubstring : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (Functions.Null(a[0]) || Functions.Null(a[1]) || Functions.Null(a[2])) return null;
            var s = Functions.S(a[0]); long st = Functions.L(a[1]), n = Functions.L(a[2]);
            if (n < 0) throw new ArgumentException("Invalid length parameter passed to the substring function.");
            long from = st - 1, to = st - 1 + n;           // [from, to) in 0-based
            if (from < 0) from = 0; if (to > s.Length) to = s.Length;
            if (to <= from) return "";
            return s.Substring((int)from, (int)(to - from));
        }
    }

    [SqliteFunction(Name = "tsql_getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    class FnGetDate : SqliteFunction { public override object Invoke(object[] a) { return Dates.Format(DateTime.Now); } }

    [SqliteFunction(Name = "tsql_getutcdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    class FnGetUtcDate : SqliteFunction { public override object Invoke(object[] a) { return Dates.Format(DateTime.UtcNow); } }

    [SqliteFunction(Name = "tsql_newid", Arguments = 0, FuncType = FunctionType.Scalar)]
    class FnNewId : SqliteFunction { public override object Invoke(object[] a) { return Guid.NewGuid().ToString().ToUpperInvariant(); } }

    [SqliteFunction(Name = "tsql_year", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnYear : SqliteFunction { public override object Invoke(object[] a) { DateTime d; if (!Functions.Date(a[0], out d)) return null; return (long)d.Year; } }

    [SqliteFunction(Name = "tsql_month", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnMonth : SqliteFunction { public override object Invoke(object[] a) { DateTime d; if (!Functions.Date(a[0], out d)) return null; return (long)d.Month; } }

    [SqliteFunction(Name = "tsql_day", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnDay : SqliteFunction { public override object Invoke(object[] a) { DateTime d; if (!Functions.Date(a[0], out d)) return null; return (long)d.Day; } }

    [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
    class FnDateDiff : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            string u = Functions.Unit(a[0]); DateTime x, y;
            if (!Functions.Date(a[1], out x) || !Functions.Date(a[2], out y)) return null;
            return Functions.DateDiff(u, x, y);
        }
    }

    [SqliteFunction(Name = "tsql_datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnDatePart : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            string u = Functions.Unit(a[0]); DateTime x;
            if (!Functions.Date(a[1], out x)) return null;
            return Functions.DatePart(u, x);
        }
    }

    [SqliteFunction(Name = "tsql_datename", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnDateName : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            string u = Functions.Unit(a[0]); DateTime x;
            if (!Functions.Date(a[1], out x)) return null;
            if (u == "month") return x.ToString("MMMM", CultureInfo.InvariantCulture);
            if (u == "weekday") return x.DayOfWeek.ToString();
            return Functions.DatePart(u, x).ToString(CultureInfo.InvariantCulture);
        }
    }

    [SqliteFunction(Name = "tsql_dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
    class FnDateAdd : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            string u = Functions.Unit(a[0]); DateTime x;
            if (Functions.Null(a[1]) || !Functions.Date(a[2], out x)) return null;
            return Dates.Format(Functions.DateAdd(u, Functions.L(a[1]), x));
        }
    }

    [SqliteFunction(Name = "tsql_todate", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnToDate : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (Functions.Null(a[0])) return null;
            DateTime d;
            if (!Functions.Date(a[0], out d)) throw new FormatException("Conversion failed when converting date and/or time from character string.");
            return Dates.Format(d);
        }
    }

    [SqliteFunction(Name = "tsql_tostr", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnToStr : SqliteFunction { public override object Invoke(object[] a) { return Functions.ToStr(a[0], Functions.L(a[1])); } }

    [SqliteFunction(Name = "tsql_toint", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnToInt : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            var v = a[0];
            if (Functions.Null(v)) return null;
            if (v is long) return v;
            if (v is double) return (long)Math.Truncate((double)v);
            var s = Functions.S(v).Trim();
            if (s == "") return 0L;
            long l; if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            decimal m; if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out m)) return (long)decimal.Truncate(m);
            throw new FormatException("Conversion failed when converting the varchar value '" + s + "' to data type int.");
        }
    }

    [SqliteFunction(Name = "tsql_tofloat", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnToFloat : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            var v = a[0];
            if (Functions.Null(v)) return null;
            if (v is long) return (double)(long)v;
            if (v is double) return v;
            var s = Functions.S(v).Trim();
            if (s == "") return 0.0;
            double d; if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) return d;
            decimal m; if (decimal.TryParse(s, NumberStyles.Currency, CultureInfo.InvariantCulture, out m)) return (double)m;
            throw new FormatException("Error converting data type varchar to float ('" + s + "').");
        }
    }

    [SqliteFunction(Name = "tsql_ceiling", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnCeiling : SqliteFunction { public override object Invoke(object[] a) { if (Functions.Null(a[0])) return null; if (a[0] is long) return a[0]; return Math.Ceiling(Functions.D(a[0])); } }

    [SqliteFunction(Name = "tsql_floor", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnFloor : SqliteFunction { public override object Invoke(object[] a) { if (Functions.Null(a[0])) return null; if (a[0] is long) return a[0]; return Math.Floor(Functions.D(a[0])); } }

    [SqliteFunction(Name = "tsql_power", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnPower : SqliteFunction { public override object Invoke(object[] a) { if (Functions.Null(a[0]) || Functions.Null(a[1])) return null; return Math.Pow(Functions.D(a[0]), Functions.D(a[1])); } }

    [SqliteFunction(Name = "tsql_sqrt", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnSqrt : SqliteFunction { public override object Invoke(object[] a) { if (Functions.Null(a[0])) return null; return Math.Sqrt(Functions.D(a[0])); } }

    [SqliteFunction(Name = "tsql_replicate", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnReplicate : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (Functions.Null(a[0]) || Functions.Null(a[1])) return null;
            var sb = new StringBuilder(); var s = Functions.S(a[0]);
            for (long i = 0; i < Functions.L(a[1]); i++) sb.Append(s);
            return sb.ToString();
        }
    }

    [SqliteFunction(Name = "tsql_space", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnSpace : SqliteFunction { public override object Invoke(object[] a) { if (Functions.Null(a[0])) return null; return new string(' ', (int)Math.Max(0, Functions.L(a[0]))); } }

    [SqliteFunction(Name = "tsql_reverse", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnReverse : SqliteFunction { public override object Invoke(object[] a) { if (Functions.Null(a[0])) return null; var c = Functions.S(a[0]).ToCharArray(); Array.Reverse(c); return new string(c); } }

    [SqliteFunction(Name = "tsql_concat", Arguments = -1, FuncType = FunctionType.Scalar)]
    class FnConcat : SqliteFunction { public override object Invoke(object[] a) { var sb = new StringBuilder(); foreach (var x in a) if (!Functions.Null(x)) sb.Append(Functions.S(x)); return sb.ToString(); } }

    [SqliteFunction(Name = "tsql_stuff", Arguments = 4, FuncType = FunctionType.Scalar)]
    class FnStuff : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (Functions.Null(a[0]) || Functions.Null(a[1]) || Functions.Null(a[2])) return null;
            var s = Functions.S(a[0]); int st = (int)Functions.L(a[1]), n = (int)Functions.L(a[2]);
            if (st < 1 || st > s.Length || n < 0) return null;
            n = Math.Min(n, s.Length - st + 1);
            return s.Substring(0, st - 1) + (Functions.S(a[3]) ?? "") + s.Substring(st - 1 + n);
        }
    }

    [SqliteFunction(Name = "tsql_patindex", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnPatIndex : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (Functions.Null(a[0]) || Functions.Null(a[1])) return null;
            var p = Functions.S(a[0]);
            var rx = "^" + System.Text.RegularExpressions.Regex.Escape(p).Replace("%", ".*").Replace("_", ".");
            var s = Functions.S(a[1]);
            var inner = p.Trim('%');
            int i = s.IndexOf(inner, StringComparison.OrdinalIgnoreCase);
            return (long)(i + 1);
        }
    }
}
