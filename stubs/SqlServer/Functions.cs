// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// T-SQL built-in functions that SQLite lacks or evaluates differently, registered as SQLite functions.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Adds T-SQL built-ins to SQLite as scalar functions, registered by reflection from each
    /// SqliteFunction subclass in this assembly that carries the attribute. Unit maps a datepart
    /// name or abbreviation to the one canonical name that DateDiff and DatePart switch on.
    /// </summary>
    static class Functions
    {
        public static void Register()
        {
            foreach (var t in typeof(Functions).Assembly.GetTypes())
                if (t.IsSubclassOf(typeof(SqliteFunction)) && t.GetCustomAttributes(typeof(SqliteFunctionAttribute), false).Length > 0)
                    SqliteFunction.RegisterFunction(t);
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static string S(object v) { return Values.ToText(v); }

        public static string Unit(object u)
        {
            switch ((S(u) ?? "").Trim().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                // iso_week, isowk and isoww are treated as plain week here, so DATEPART returns
                // the Sunday-based week counted from January 1 rather than SQL Server's ISO 8601
                // week number.
                case "week": case "wk": case "ww": case "iso_week": case "isowk": case "isoww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                // Parts such as microsecond and nanosecond throw here, although SQL Server accepts
                // them.
                default: throw new ArgumentException("'" + S(u) + "' is not a recognized datepart option.");
            }
        }

        /// <summary>
        /// Returns a long, so a span too large for int comes back whole; SQL Server's DATEDIFF
        /// raises an overflow error for it instead.
        /// </summary>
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

        /// <summary>T-SQL ISNUMERIC: 1 for anything convertible to some numeric type ('$', '+', '-', ',', '1e5' included).</summary>
        public static int IsNumeric(object v)
        {
            if (Values.IsNull(v)) return 0;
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
            if (Values.IsNull(v)) return null;
            string s = S(v);
            if (len > 0 && s.Length > len) s = s.Substring(0, (int)len);
            return s;
        }
    }

    [SqliteFunction(Name = "ISNUMERIC", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnIsNumeric : SqliteFunction { public override object Invoke(object[] a) { return (long)Functions.IsNumeric(a[0]); } }

    [SqliteFunction(Name = "tsql_newid", Arguments = 0, FuncType = FunctionType.Scalar)]
    class FnNewId : SqliteFunction { public override object Invoke(object[] a) { return Guid.NewGuid().ToString().ToUpperInvariant(); } }

    [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
    class FnDateDiff : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            string u = Functions.Unit(a[0]); DateTime x, y;
            if (!Dates.TryValue(a[1], out x) || !Dates.TryValue(a[2], out y)) return null;
            return Functions.DateDiff(u, x, y);
        }
    }

    [SqliteFunction(Name = "tsql_datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnDatePart : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            string u = Functions.Unit(a[0]); DateTime x;
            if (!Dates.TryValue(a[1], out x)) return null;
            return Functions.DatePart(u, x);
        }
    }

    [SqliteFunction(Name = "tsql_tostr", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FnToStr : SqliteFunction { public override object Invoke(object[] a) { return Functions.ToStr(a[0], Convert.ToInt64(a[1])); } }

    [SqliteFunction(Name = "tsql_tofloat", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FnToFloat : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            var v = a[0];
            if (Values.IsNull(v)) return null;
            if (v is long) return (double)(long)v;
            if (v is double) return v;
            var s = Values.ToText(v).Trim();
            if (s == "") return 0.0;
            double d; if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) return d;
            decimal m; if (decimal.TryParse(s, NumberStyles.Currency, CultureInfo.InvariantCulture, out m)) return (double)m;
            throw new FormatException("Error converting data type varchar to float ('" + s + "').");
        }
    }

}
