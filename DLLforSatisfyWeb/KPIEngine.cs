/*
 * Computes KPI values for chart series from definitions stored in KPINameTransBill and
 * ChartSeries. Each time range text is parsed into a half-open date interval. A KPI is then either
 * aggregated over its fact table or, when its formula holds [..] references, evaluated reference
 * by reference and combined by a select on the database. Actual values fill FactResultDt and
 * targets fill GoalResultDt, one row per range in input order, after each fill method clears its
 * table. EvalKPI and GoalOf turn failures into the markers ERROR, TimeOutBound or UserOutBound
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace DLLforSatisfyWeb
{
    /// <summary>
    /// 基础指标：KPINameTransBill 的一行。
    /// SQLFomula 有两种写法：
    ///   1. 事实表上的取值表达式（如 Amount），按 FactTable / TimeColumn / AgentColumn 聚合；
    ///   2. 含 [指标名] 的公式（如 [销售额]/[销售目标]），先算出各指标再算公式。
    /// 公式后面可跟 "~#排名键"，计算时去掉。
    /// </summary>
    public class baseKPIClass
    {
        public string ID = "";
        public string MainDemoName = "";
        public string SQLFomula = "";
        public string ScriptSQLFomula = "";
        /// <summary>"2" 调用方给的公式，"1" 脚本公式，其他 = 指标自己的定义</summary>
        public string FromManual = "";
        /// <summary>"1" 数值</summary>
        public string DataTypeKey = "";
        /// <summary>"3" 没有目标值</summary>
        public string HasTargetKey = "";
        /// <summary>
        /// A unit of exactly "%" makes GoalOf average target rows instead of summing them.
        /// </summary>
        public string OriginalKPIUnit = "";
        /// <summary>状态规则："2" 越小越好，其他越大越好</summary>
        public string DetailSum = "";
        /// <summary>
        /// An empty FactTable makes EvalFact return ERROR without querying; empty TimeColumn and
        /// AgentColumn fall back to StartTimeFrom and AgentKey.
        /// </summary>
        public string FactTable = "";
        public string TimeColumn = "";
        public string AgentColumn = "";
        /// <summary>事实表上的附加条件，可带 @参数（取自 paras）</summary>
        public string ConditionStr = "";

        public baseKPIClass()
        {
        }
    }

    /// <summary>
    /// 逻辑指标："指标ID-维度列-维度值-聚合方式"：基础指标按一个维度值切片，可换聚合方式
    /// </summary>
    public class LogicalKPIClass
    {
        public string KPIName = "";
        public string KPIUnit = "";
        public baseKPIClass BaseKPI;
        /// <summary>
        /// A non-empty DimColumn adds an equality filter with DimValue in EvalFact; a non-empty
        /// Aggregate overrides the aggregate passed to GetKPIValue.
        /// </summary>
        public string DimColumn = "";
        public string DimValue = "";
        public string Aggregate = "";
    }

    /// <summary>保存的图表（ChartSeries 的一行）</summary>
    public class ChartItem
    {
        public long ID;
        /// <summary>
        /// Stored upper-cased by GetChartItem, so it can match the Y/Q/YM cases of PeriodStart
        /// directly.
        /// </summary>
        public string ChartTimeType = "";
        public string ChartShift = "";
        public string ChartRadioType = "";
        public string ChartKPI = "";
        public string ChartUser = "";
        public string ChartUserLevel = "";
        public string Chart3D = "";
        public string ChartType = "";
    }

    public partial class DLLforSatisfyWeb
    {
        #region KPI 准备
        /// <summary>
        /// Column order must match the reader indexes 0 to 11 used in ReadKPI; adding or moving a
        /// column here shifts every field that follows it.
        /// </summary>
        const string KPIColumns = "TableID,MainDemoName,SQLFomula,ScriptSQLFomula,DataTypeKey,HasTargetKey,OriginalKPIUnit,DetailSum,FactTable,TimeColumn,AgentColumn,ConditionStr";

        /// <summary>按名称找过的基础指标（本对象内有效）</summary>
        Dictionary<string, baseKPIClass> kpiByName = new Dictionary<string, baseKPIClass>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 准备结果表 FactResultDt / GoalResultDt（列 TimeRange、Value）。不用连接。
        /// </summary>
        public void GetKPIPrepare()
        {
            // New tables replace any earlier ones, and clearing the cache makes later name lookups
            // read KPINameTransBill again.
            FactResultDt = NewResultTable("FactResult");
            GoalResultDt = NewResultTable("GoalResult");
            kpiByName.Clear();
        }

        static DataTable NewResultTable(string name)
        {
            // Columns are added without a type, so they hold strings, which lets numbers and
            // marker texts share one Value column.
            DataTable dt = new DataTable(name);
            dt.Columns.Add("TimeRange");
            dt.Columns.Add("Value");
            return dt;
        }

        /// <summary>
        /// Lets the fill methods run even if GetKPIPrepare was never called; unlike it, this keeps
        /// the name cache.
        /// </summary>
        void EnsureResultTables()
        {
            if (FactResultDt == null) FactResultDt = NewResultTable("FactResult");
            if (GoalResultDt == null) GoalResultDt = NewResultTable("GoalResult");
        }
        #endregion

        #region 时间段
        /// <summary>
        /// 把 date 所在的 timeType（Y/Q/YM/YMD）时间段加进 timeRanges，形如 "2024-1-1,2024-3-31"（含首尾两天）
        /// </summary>
        public void ChoseTime(string timeType, DateTime date, ref ArrayList timeRanges)
        {
            // Existing entries are kept, so repeated calls append. Example: "Q" with 2024-5-17
            // gives start 2024-4-1 and end 2024-6-30, adding "2024-4-1,2024-6-30".
            if (timeRanges == null) timeRanges = new ArrayList();
            DateTime start = PeriodStart(timeType, date);
            timeRanges.Add(RangeText(start, PeriodEnd(timeType, start)));
        }

        /// <summary>
        /// 以 currentRange 为最后一段，往前共 count 段（最早的在前）放进 timeRanges
        /// </summary>
        public void GetOldTimeTargetN(int count, string timeType, string currentRange, ref ArrayList timeRanges)
        {
            if (timeRanges == null) timeRanges = new ArrayList();
            timeRanges.Clear();
            // Parsed with the invariant culture and not caught, so bad range text throws here
            // rather than becoming a marker.
            DateTime current = DateTime.Parse(GetSubString(currentRange, ",", 1), CultureInfo.InvariantCulture);
            // Runs from count-1 down to 0 so the earliest period comes first. Example: count 3,
            // "YM", current 2024-3-1 gives January, February, then March 2024; a count of 0 or
            // less leaves the list empty.
            for (int i = count - 1; i >= 0; i--)
            {
                // Shifts before snapping to the period start: 2024-3-31 shifted back one month
                // clamps to 2024-2-29 and snaps to 2024-2-1, so month-end dates never skip a
                // period.
                DateTime start = PeriodStart(timeType, ShiftPeriod(timeType, current, -i));
                timeRanges.Add(RangeText(start, PeriodEnd(timeType, start)));
            }
        }

        static DateTime PeriodStart(string timeType, DateTime d)
        {
            switch ((timeType ?? "").ToUpper())
            {
                case "Y": return new DateTime(d.Year, 1, 1);
                // Integer division picks the quarter's first month: May gives (5-1)/3*3+1 = 4,
                // December gives 10.
                case "Q": return new DateTime(d.Year, (d.Month - 1) / 3 * 3 + 1, 1);
                case "YM": return new DateTime(d.Year, d.Month, 1);
                // Any other type, including "YMD", empty or null, is a single day with the time of
                // day dropped.
                default: return d.Date;
            }
        }

        static DateTime PeriodEnd(string timeType, DateTime start)
        {
            switch ((timeType ?? "").ToUpper())
            {
                // Ends are the inclusive last day, e.g. a year starting 2024-1-1 ends 2024-12-31.
                case "Y": return start.AddYears(1).AddDays(-1);
                case "Q": return start.AddMonths(3).AddDays(-1);
                case "YM": return start.AddMonths(1).AddDays(-1);
                default: return start;
            }
        }

        static DateTime ShiftPeriod(string timeType, DateTime d, int n)
        {
            switch ((timeType ?? "").ToUpper())
            {
                case "Y": return d.AddYears(n);
                case "Q": return d.AddMonths(3 * n);
                case "YM": return d.AddMonths(n);
                default: return d.AddDays(n);
            }
        }

        static string RangeText(DateTime start, DateTime end)
        {
            // Month and day carry no leading zeros, e.g. "2024-4-1,2024-6-30"; ParseRange reads
            // this form back with the invariant culture.
            return start.Year + "-" + start.Month + "-" + start.Day + "," + end.Year + "-" + end.Month + "-" + end.Day;
        }

        /// <summary>"开始,结束" -> [开始, 结束后一天)；解析不了返回 false</summary>
        static bool ParseRange(object range, out DateTime start, out DateTime endExclusive)
        {
            start = endExclusive = DateTime.MinValue;
            string[] parts = (range == null ? "" : range.ToString()).Split(',');
            DateTime end;
            // Needs exactly two comma-separated dates; a single date or extra commas fail, and
            // callers then return TimeOutBound.
            if (parts.Length != 2
                || !DateTime.TryParse(parts[0].Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                || !DateTime.TryParse(parts[1].Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
                return false;
            // The end becomes exclusive: "2024-4-1,2024-6-30" gives [2024-4-1, 2024-7-1), so rows
            // at any time on the last day still pass the "<" comparisons.
            endExclusive = end.Date.AddDays(1);
            return true;
        }
        #endregion

        #region 指标定义
        /// <summary>按 ID 取基础指标（KPINameTransBill.TableID），没有则 null</summary>
        public baseKPIClass GetbaselKPI(SqlConnection cn, string kpiID)
        {
            long id;
            // Empty or non-numeric IDs return null without a query.
            if (!long.TryParse((kpiID ?? "").Trim(), out id)) return null;
            return ReadKPI(cn, "TableID", id);
        }

        /// <summary>逻辑指标：id1 = 指标ID，id2/id3 = 维度列/维度值（可空），id4 = 聚合方式（可空）</summary>
        public LogicalKPIClass GetLogicalKPI(SqlConnection cn, string id1, string id2, string id3, string id4)
        {
            baseKPIClass b = GetbaselKPI(cn, id1);
            if (b == null) return null;
            LogicalKPIClass l = new LogicalKPIClass();
            l.BaseKPI = b;
            l.KPIName = b.MainDemoName;
            l.KPIUnit = b.OriginalKPIUnit;
            // Both empty and "0" mean no dimension; a given column with a null value filters on
            // the empty string.
            if ((id2 ?? "") != "" && id2 != "0")
            {
                l.DimColumn = id2;
                l.DimValue = id3 ?? "";
            }
            // Otherwise Aggregate stays "", so GetKPIValue falls back to its aggregate argument.
            if ((id4 ?? "") != "" && id4 != "0") l.Aggregate = id4;
            return l;
        }

        baseKPIClass GetKPIByName(string name)
        {
            baseKPIClass k;
            // Misses are cached as null too, so an unknown name is queried once per object until
            // GetKPIPrepare clears the cache; keys compare case-insensitively.
            if (kpiByName.TryGetValue(name, out k)) return k;
            long id;
            k = ReadKPI(cnOKcon, "MainDemoName", name);
            // A reference such as [12] is tried as a TableID when no KPI has that name.
            if (k == null && long.TryParse(name, out id)) k = ReadKPI(cnOKcon, "TableID", id);
            kpiByName[name] = k;
            return k;
        }

        static baseKPIClass ReadKPI(SqlConnection cn, string keyColumn, object key)
        {
            // Only the first row is read, and the key value goes in as a parameter.
            using (SqlCommand cmd = new SqlCommand("select top 1 " + KPIColumns + " from KPINameTransBill where " + keyColumn + "=@Key", cn))
            {
                cmd.Parameters.AddWithValue("@Key", key);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read()) return null;
                    baseKPIClass k = new baseKPIClass();
                    k.ID = Text(dr, 0);
                    k.MainDemoName = Text(dr, 1);
                    k.SQLFomula = Text(dr, 2);
                    k.ScriptSQLFomula = Text(dr, 3);
                    k.DataTypeKey = Text(dr, 4);
                    k.HasTargetKey = Text(dr, 5);
                    k.OriginalKPIUnit = Text(dr, 6);
                    k.DetailSum = Text(dr, 7);
                    k.FactTable = Text(dr, 8);
                    k.TimeColumn = Text(dr, 9);
                    k.AgentColumn = Text(dr, 10);
                    k.ConditionStr = Text(dr, 11);
                    return k;
                }
            }
        }

        static string Text(SqlDataReader dr, int i)
        {
            // Database nulls become "", so callers test for "" rather than null; other values
            // convert with the invariant culture, so 12.5 becomes "12.5".
            return dr.IsDBNull(i) ? "" : Convert.ToString(dr.GetValue(i), CultureInfo.InvariantCulture);
        }

        /// <summary>图表定义（ChartSeries.TableID），没有则 null</summary>
        public ChartItem GetChartItem(string chartID)
        {
            long id;
            if (!long.TryParse((chartID ?? "").Trim(), out id)) return null;
            using (SqlCommand cmd = new SqlCommand("select TableID,ChartTimeType,ChartShift,ChartRadioType,ChartKPI,ChartUser,ChartUserLevel,Chart3D,ChartType from ChartSeries where TableID=@TableID", cnOKcon))
            {
                cmd.Parameters.AddWithValue("@TableID", id);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read()) return null;
                    ChartItem c = new ChartItem();
                    // The ID is the parsed argument rather than column 0.
                    c.ID = id;
                    c.ChartTimeType = Text(dr, 1).ToUpper();
                    c.ChartShift = Text(dr, 2);
                    c.ChartRadioType = Text(dr, 3);
                    c.ChartKPI = Text(dr, 4);
                    c.ChartUser = Text(dr, 5);
                    c.ChartUserLevel = Text(dr, 6);
                    c.Chart3D = Text(dr, 7);
                    c.ChartType = Text(dr, 8);
                    return c;
                }
            }
        }
        #endregion

        #region 实际值
        /// <summary>逻辑指标的实际值（ChartHelper），每个时间段一行写进 FactResultDt</summary>
        public void GetKPIValue(LogicalKPIClass kpi, string timeType, ArrayList timeRanges, string user, string level, bool flag, ref string sqlOut, string users, string aggregate)
        {
            // Starts empty, so no @names in the KPI's condition get parameters from this overload.
            Dictionary<string, string> paras = new Dictionary<string, string>();
            EnsureResultTables();
            FactResultDt.Rows.Clear();
            // The KPI's own aggregate wins over the argument.
            string agg = kpi.Aggregate != "" ? kpi.Aggregate : aggregate;
            foreach (object range in timeRanges)
                FactResultDt.Rows.Add(range.ToString(), EvalKPI(kpi.BaseKPI, range, ScopeOf(user, users), agg, paras, kpi.DimColumn, kpi.DimValue, 0, ref sqlOut));
        }

        /// <summary>
        /// 基础指标 kpi 在每个时间段、人员范围 users（逗号分隔的键，可带引号；"2" = 全部；空则用 user）的值，
        /// 每段一行写进 FactResultDt；值为文本，或 ERROR / TimeOutBound / UserOutBound，没有数据为 ""。
        /// paras：公式条件里的 @参数值。level、flag 不用：人员范围已由调用方按层级算好放在 users 里。
        /// </summary>
        public void GetKPIValue(baseKPIClass kpi, string timeType, ArrayList timeRanges, string user, string level, bool flag, ref string sqlOut, string users, string aggregate, Dictionary<string, string> paras)
        {
            EnsureResultTables();
            FactResultDt.Rows.Clear();
            // A null paras is replaced by an empty dictionary, so condition handling never sees
            // null.
            foreach (object range in timeRanges)
                FactResultDt.Rows.Add(range.ToString(), EvalKPI(kpi, range, ScopeOf(user, users), aggregate, paras ?? new Dictionary<string, string>(), "", "", 0, ref sqlOut));
        }

        static string ScopeOf(string user, string users)
        {
            // users wins whenever it is not blank; users "" with user "15" gives "15".
            return (users ?? "").Trim() != "" ? users : (user ?? "");
        }

        /// <summary>一个指标在一个时间段的值</summary>
        string EvalKPI(baseKPIClass kpi, object range, string scope, string aggregate, Dictionary<string, string> paras, string dimColumn, string dimValue, int depth, ref string sqlOut)
        {
            DateTime start, end;
            // Null comes from an unknown reference name; the depth limit stops formulas that
            // reference each other in a cycle, which give ERROR after 21 levels.
            if (kpi == null || depth > 20) return "ERROR";
            if (!ParseRange(range, out start, out end)) return "TimeOutBound";
            // A blank scope returns UserOutBound before any query is built.
            if (scope.Trim() == "") return "UserOutBound";
            string formula = FormulaOf(kpi.SQLFomula);
            try
            {
                // A FromManual of "1" or "2", or any "[" in the formula, sends the KPI down the
                // formula path; anything else is a fact-table expression.
                if (kpi.FromManual == "1" || kpi.FromManual == "2" || formula.Contains("["))
                    return EvalFormula(formula, range, scope, aggregate, paras, depth, ref sqlOut);
                return EvalFact(kpi, formula, start, end, scope, aggregate, paras, dimColumn, dimValue, ref sqlOut);
            }
            catch (Exception)
            {
                return "ERROR";
            }
        }

        /// <summary>去掉公式后面的 "~#排名键"</summary>
        static string FormulaOf(string sqlFomula)
        {
            string f = sqlFomula ?? "";
            // Cuts at the first "~#": "[A]/[B]~#Key" becomes "[A]/[B]".
            int p = f.IndexOf("~#");
            return (p >= 0 ? f.Substring(0, p) : f).Trim();
        }

        /// <summary>公式：逐个算出 [引用] 再算整个式子。引用写法 [指标名.参数=值...]（如 [销售额.POINTDEPARTKEY=1:FatherKey]），POINTDEPARTKEY 用 paras 的 AgentFatherKey（部门）及其下级作人员范围</summary>
        string EvalFormula(string formula, object range, string scope, string aggregate, Dictionary<string, string> paras, int depth, ref string sqlOut)
        {
            ArrayList names = new ArrayList();
            bool ifAll = true;
            GetOriginalKPIFromFomula(formula, ref names, ref ifAll);
            ArrayList values = new ArrayList();
            foreach (string name in names)
            {
                // The first item is the KPI name and later items are key=value settings;
                // "[A.POINTDEPARTKEY=1:FatherKey]" splits into "A" and
                // "POINTDEPARTKEY=1:FatherKey".
                string[] items = name.Split('.');
                // A per-reference copy keeps one reference's settings out of the others and out of
                // the caller's dictionary.
                Dictionary<string, string> p = new Dictionary<string, string>(paras);
                string refScope = scope;
                for (int i = 1; i < items.Length; i++)
                {
                    string key = GetSubString(GetSubString(items[i], "=", 1), ":", 1).Trim();
                    string val = GetSubString(items[i], "=", 2).Trim();
                    if (key.ToUpper() == "POINTDEPARTKEY")
                    {
                        // The value after "=" is not read for this key; without a non-empty
                        // AgentFatherKey the reference keeps the outer scope.
                        if (paras.ContainsKey("AgentFatherKey") && paras["AgentFatherKey"] != "") refScope = DepartScope(paras["AgentFatherKey"]);
                    }
                    else if (key != "") p[key] = val;
                }
                baseKPIClass k = GetKPIByName(items[0].Trim());
                string v = EvalKPI(k, range, refScope, aggregate, p, "", "", depth + 1, ref sqlOut);
                // The first marker aborts the whole formula, while empty values continue and are
                // later written as (0.0).
                if (v == "ERROR" || v == "TimeOutBound" || v == "UserOutBound") return v;
                values.Add(v);
            }
            // values was filled in the same order as names, which GetFactResultSQL relies on to
            // pair them.
            string expr = GetFactResultSQL(formula, names, values);
            // A lone reference returns the inner value as is, with no extra query, and sqlOut
            // keeps the inner query text.
            if (IsSingleRef(formula, names)) return expr;
            // Overwrites the fact query text left by the references with the substituted
            // expression.
            sqlOut = expr;
            return FomulaCaculate(expr, "1");
        }

        /// <summary>部门键（逗号分隔）及其全部下级</summary>
        string DepartScope(string departs)
        {
            List<string> keys = new List<string>();
            foreach (string d in departs.Split(','))
                if (d.Trim() != "") keys.Add(GetChildsbyFatherID("Agent", d.Trim()) ?? "");
            return string.Join(",", keys.ToArray());
        }

        static bool IsSingleRef(string formula, ArrayList names)
        {
            string f = formula.Trim();
            // "[A]" and " [A] " match the single name "A"; "[A]*1" does not.
            return names.Count == 1 && f == "[" + names[0] + "]";
        }

        /// <summary>事实表聚合：select 聚合(表达式) from 事实表 where 时间在段内 and 人员在范围内 [and 维度] [and 条件]</summary>
        string EvalFact(baseKPIClass kpi, string expression, DateTime start, DateTime end, string scope, string aggregate, Dictionary<string, string> paras, string dimColumn, string dimValue, ref string sqlOut)
        {
            if (kpi.FactTable == "" || expression == "") return "ERROR";
            string agg = (aggregate ?? "").ToUpper();
            // Anything outside these five, including empty, becomes SUM.
            if (agg != "SUM" && agg != "AVG" && agg != "COUNT" && agg != "MAX" && agg != "MIN") agg = "SUM";
            string timeCol = kpi.TimeColumn != "" ? kpi.TimeColumn : "StartTimeFrom";
            string agentCol = kpi.AgentColumn != "" ? kpi.AgentColumn : "AgentKey";
            using (SqlCommand cmd = new SqlCommand("", cnOKcon))
            {
                StringBuilder sql = new StringBuilder("select " + agg + "(" + expression + ") from " + kpi.FactTable
                    + " where " + timeCol + ">=@StartTime and " + timeCol + "<@EndTime");
                // Half-open interval using the exclusive end from ParseRange.
                cmd.Parameters.AddWithValue("@StartTime", start);
                cmd.Parameters.AddWithValue("@EndTime", end);
                string inList = InList(cmd, "@U", scope);
                // A null list (the "2" case) adds no agent filter; a scope that yields no keys
                // gives "in ('')".
                if (inList != null) sql.Append(" and " + agentCol + " in (" + inList + ")");
                if (dimColumn != "")
                {
                    // The column name goes into the text; only the value is a parameter.
                    sql.Append(" and " + dimColumn + "=@DimValue");
                    cmd.Parameters.AddWithValue("@DimValue", dimValue);
                }
                if (kpi.ConditionStr.Trim() != "")
                    sql.Append(" and (" + ConditionWithParas(cmd, kpi.ConditionStr, paras) + ")");
                cmd.CommandText = sql.ToString();
                // sqlOut holds the text with parameter placeholders, not their values.
                sqlOut = cmd.CommandText;
                // An aggregate over no rows returns NULL, which ValueText turns into "".
                return ValueText(cmd.ExecuteScalar());
            }
        }

        /// <summary>逗号分隔的键（可带引号）变成参数列表；"2" = 全部，返回 null（不加条件）</summary>
        static string InList(SqlCommand cmd, string prefix, string keys)
        {
            // Parameter names are numbered by how many keys were added (@U0, @U1, ...) so they
            // stay unique within the command.
            List<string> names = new List<string>();
            foreach (string part in keys.Split(','))
            {
                // Strips spaces and single quotes, so "'15', '16'" yields keys 15 and 16.
                string key = part.Trim().Trim('\'').Trim();
                if (key == "") continue;
                // A "2" anywhere means no filter, even after other keys; parameters added for
                // earlier keys remain on the command.
                if (key == "2") return null;
                string pn = prefix + names.Count;
                long l;
                // Numeric keys are sent as long, all others as strings.
                if (long.TryParse(key, out l)) cmd.Parameters.AddWithValue(pn, l);
                else cmd.Parameters.AddWithValue(pn, key);
                names.Add(pn);
            }
            return names.Count == 0 ? "''" : string.Join(",", names.ToArray());
        }

        /// <summary>条件里的 @名称 取 paras 的值作参数；"in (@名称)" 且值含逗号时展开成多个参数</summary>
        static string ConditionWithParas(SqlCommand cmd, string condition, Dictionary<string, string> paras)
        {
            // The counter gives each expanded list its own prefix (@P0_, @P1_, ...), keeping names
            // apart from @U parameters and from each other.
            int n = 0;
            foreach (KeyValuePair<string, string> p in paras)
            {
                string pn = "@" + p.Key;
                if (condition.IndexOf(pn, StringComparison.OrdinalIgnoreCase) < 0) continue;
                string inForm = "(" + pn + ")";
                int at = condition.IndexOf(inForm, StringComparison.OrdinalIgnoreCase);
                // Only the "(@name)" form with a comma in the value expands: "Dept in (@Dept)"
                // with "3,4" becomes "Dept in (@P0_0,@P0_1)".
                if (at >= 0 && (p.Value ?? "").Contains(","))
                {
                    string list = InList(cmd, "@P" + (n++) + "_", p.Value);
                    // A "2" in the value makes InList return null, which yields "('')" here
                    // instead of dropping the condition.
                    condition = condition.Substring(0, at) + "(" + (list ?? "''") + ")" + condition.Substring(at + inForm.Length);
                }
                else if (!cmd.Parameters.Contains(pn))
                    cmd.Parameters.AddWithValue(pn, (object)p.Value ?? DBNull.Value);
            }
            return condition;
        }

        static string ValueText(object o)
        {
            if (o == null || o == DBNull.Value) return "";
            // Up to ten decimals with trailing zeros dropped: 12.500000 gives "12.5".
            if (o is decimal) return ((decimal)o).ToString("0.##########", CultureInfo.InvariantCulture);
            // The round-trip format keeps every digit of a double.
            if (o is double || o is float) return Convert.ToDouble(o).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }
        #endregion

        #region 目标值
        /// <summary>逻辑指标的目标值（ChartHelper）：KPITargetFactBill 中 user 自己的目标，每段一行写进 GoalResultDt</summary>
        public void GetKPIGoal(LogicalKPIClass kpi, string timeType, ArrayList timeRanges, string user, string level, bool flag, ref string sqlOut)
        {
            EnsureResultTables();
            GoalResultDt.Rows.Clear();
            // This overload looks up targets for user alone.
            foreach (object range in timeRanges)
                GoalResultDt.Rows.Add(range.ToString(), GoalOf(kpi.BaseKPI, range, user ?? "", ref sqlOut));
        }

        /// <summary>基础指标的目标值：人员范围 users（空则 user）的目标，每段一行写进 GoalResultDt</summary>
        public void GetKPIGoal(baseKPIClass kpi, string timeType, ArrayList timeRanges, string user, string level, bool flag, string unknown, string users, string aggregate, Dictionary<string, string> paras)
        {
            // The query text goes to a local, so callers of this overload do not receive it.
            string sqlOut = "";
            EnsureResultTables();
            GoalResultDt.Rows.Clear();
            foreach (object range in timeRanges)
                GoalResultDt.Rows.Add(range.ToString(), GoalOf(kpi, range, ScopeOf(user, users), ref sqlOut));
        }

        /// <summary>目标值：时间段内各目标行之和（% 单位取平均）；没有目标为 ""</summary>
        string GoalOf(baseKPIClass kpi, object range, string scope, ref string sqlOut)
        {
            DateTime start, end;
            // Missing ID or HasTargetKey "3" means no target and returns "" before any range or
            // scope check.
            if (kpi == null || kpi.ID == "" || kpi.HasTargetKey == "3") return "";
            if (!ParseRange(range, out start, out end)) return "TimeOutBound";
            if (scope.Trim() == "") return "UserOutBound";
            try
            {
                using (SqlCommand cmd = new SqlCommand("", cnOKcon))
                {
                    // Percent targets are averaged: rows of 80 and 90 give 85 rather than 170.
                    string agg = kpi.OriginalKPIUnit == "%" ? "AVG" : "SUM";
                    string sql = "select " + agg + "(TargetValue) from KPITargetFactBill where KPIKey=@KPIKey and StartTimeFrom>=@StartTime and StartTimeFrom<@EndTime";
                    // A non-numeric ID throws here and is caught below as ERROR.
                    cmd.Parameters.AddWithValue("@KPIKey", long.Parse(kpi.ID));
                    cmd.Parameters.AddWithValue("@StartTime", start);
                    cmd.Parameters.AddWithValue("@EndTime", end);
                    string inList = InList(cmd, "@U", scope);
                    if (inList != null) sql += " and AgentKey in (" + inList + ")";
                    cmd.CommandText = sql;
                    sqlOut = sql;
                    return ValueText(cmd.ExecuteScalar());
                }
            }
            catch (Exception)
            {
                return "ERROR";
            }
        }

        /// <summary>
        /// 状态：实际/目标（规则 "2" 越小越好时 目标/实际）≥1.2 Excellent，≥1 Good，≥0.8 Well，否则 Bad；缺值为 ""
        /// </summary>
        public string GetKPIStatus(string detailSum, string fact, string goal)
        {
            decimal f, g;
            // Both texts must parse as numbers; "" or a marker gives "".
            if (!decimal.TryParse(fact, NumberStyles.Float, CultureInfo.InvariantCulture, out f)
                || !decimal.TryParse(goal, NumberStyles.Float, CultureInfo.InvariantCulture, out g))
                return "";
            // Example: rule "1", fact 110, goal 100 gives 1.1, Good; rule "2", fact 80, goal 100
            // gives 100/80 = 1.25, Excellent.
            decimal num = detailSum == "2" ? g : f;
            decimal den = detailSum == "2" ? f : g;
            // A zero denominator returns "" instead of dividing.
            if (den == 0) return "";
            decimal r = num / den;
            if (r >= 1.2m) return "Excellent";
            if (r >= 1m) return "Good";
            if (r >= 0.8m) return "Well";
            return "Bad";
        }
        #endregion

        #region 公式
        /// <summary>公式中 [..] 引用的内容依次放进 kpiNames（不重复）；ifAll：括号都配对时为 true</summary>
        public void GetOriginalKPIFromFomula(string formula, ref ArrayList kpiNames, ref bool ifAll)
        {
            // ifAll is only ever set to false here, so callers must start it as true; existing
            // kpiNames entries are kept.
            if (kpiNames == null) kpiNames = new ArrayList();
            string f = formula ?? "";
            int pos = 0;
            while (true)
            {
                int a = f.IndexOf('[', pos);
                if (a < 0) break;
                int b = f.IndexOf(']', a + 1);
                if (b < 0) { ifAll = false; break; }
                string name = f.Substring(a + 1, b - a - 1);
                // Names are kept untrimmed so the later Replace matches the exact bracket text;
                // "[A]+[B]/[A]" yields A, B.
                if (name.Trim() != "" && !kpiNames.Contains(name)) kpiNames.Add(name);
                pos = b + 1;
            }
        }

        /// <summary>
        /// 把 kpiValues[i] 代进公式中的 [kpiNames[i]]。公式只有一个引用时原样返回该值；
        /// 否则数值写成带 6 位以上小数的 (数)，"" 当 0，NULL 为 NULL，其他文本加引号。
        /// </summary>
        public string GetFactResultSQL(string formula, ArrayList kpiNames, ArrayList kpiValues)
        {
            string f = formula ?? "";
            // A lone reference returns the raw value, even "" or text, without SQL formatting.
            if (IsSingleRef(f, kpiNames) && kpiValues.Count > 0) return Convert.ToString(kpiValues[0]);
            for (int i = 0; i < kpiNames.Count && i < kpiValues.Count; i++)
                f = f.Replace("[" + kpiNames[i] + "]", SqlLiteral(Convert.ToString(kpiValues[i])));
            return f;
        }

        static string SqlLiteral(string v)
        {
            decimal d;
            string t = (v ?? "").Trim();
            // Example: "[A]/[B]" with A "" and B "4" becomes "(0.0)/(4.000000)".
            if (t == "") return "(0.0)";
            if (t.ToUpper() == "NULL") return "NULL";
            if (decimal.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                // 至少 6 位小数：除法结果的小数位数跟着文字量走，位数少了会被舍入
                string s = d.ToString(CultureInfo.InvariantCulture);
                // Examples: "2.5" has scale 1 and becomes "(2.500000)"; "3" becomes "(3.000000)";
                // "1.1234567" already has 7 decimals and stays "(1.1234567)".
                int scale = s.Contains(".") ? s.Length - s.IndexOf('.') - 1 : 0;
                return "(" + s + (scale == 0 ? "." : "") + new string('0', Math.Max(0, 6 - scale)) + ")";
            }
            // Other text becomes a Unicode literal with quotes doubled: O'Brien becomes
            // N'O''Brien'.
            return "N'" + t.Replace("'", "''") + "'";
        }

        /// <summary>
        /// 在数据库上算出表达式的值（select 表达式）。mode "1"：先把 if(c){A}else{B} 写法换成 IIF(c,A,B)。
        /// 返回数值文本、""（空）或其他文本。
        /// </summary>
        public string FomulaCaculate(string expression, string mode)
        {
            string expr = (expression ?? "").Trim();
            // Empty input returns "" without a query.
            if (expr == "") return "";
            // Converts only when both "if" (any case) and "{" occur, so plain arithmetic goes
            // straight to SQL.
            if (mode == "1" && expr.IndexOf("if", StringComparison.OrdinalIgnoreCase) >= 0 && expr.Contains("{"))
                expr = RegexFun.RegexClass1.Convert(expr);
            // The whole expression becomes the select list, and its single value is formatted by
            // ValueText.
            using (SqlCommand cmd = new SqlCommand("select " + expr, cnOKcon))
                return ValueText(cmd.ExecuteScalar());
        }
        #endregion

        #region 销售人员部门
        /// <summary>
        /// 销售人员 userID 在 [startDate, endDate) 内所属过的部门（OLAPAgentAttriDim 各版本的 FatherKey，
        /// 没有版本时取 OLAPAgentDim 的当前 FatherKey），逗号分隔；没有为 ""
        /// </summary>
        public string GetSalesDepart(string userID, string startDate, string endDate)
        {
            List<string> departs = new List<string>();
            // Picks versions overlapping [startDate, endDate): starting before the end and either
            // open-ended or ending on or after the start; distinct drops repeated departments.
            using (SqlCommand cmd = new SqlCommand("select distinct FatherKey from OLAPAgentAttriDim where OLAPKey=@OLAPKey and FatherKey is not null and StartTime<@EndDate and (EndTime is null or EndTime>=@StartDate)", cnOKcon))
            {
                // A non-numeric userID or unparseable dates throw here, and nothing in this method
                // catches them.
                cmd.Parameters.AddWithValue("@OLAPKey", long.Parse(userID));
                cmd.Parameters.AddWithValue("@StartDate", DateTime.Parse(startDate, CultureInfo.InvariantCulture));
                cmd.Parameters.AddWithValue("@EndDate", DateTime.Parse(endDate, CultureInfo.InvariantCulture));
                using (SqlDataReader dr = cmd.ExecuteReader())
                    while (dr.Read())
                        departs.Add(Text(dr, 0));
            }
            // With no overlapping version, the current FatherKey is used, but only if the lookup
            // returns a non-empty value.
            if (departs.Count == 0)
            {
                string f = GetValueFromDB("OLAPKey", userID, cnOKcon, "OLAPAgentDim", "FatherKey", "");
                if (f != "") departs.Add(f);
            }
            // Departments 3 and 7 give "3,7"; none give "".
            return string.Join(",", departs.ToArray());
        }
        #endregion
    }
}
