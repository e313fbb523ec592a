/*
 * Kpi seeds KPI definitions, facts, targets and agent-tree members, and builds a ready
 * DLLforSatisfyWeb. KPIEngineTests uses it to check period ranges and KPI values. Every KPI row
 * names EquipmentMaintainFactBill as its fact table, with StartTimeFrom as the time column and
 * AgentKey as the agent column, so the rows written by Fact are what a formula sums. Web calls
 * GetKPIPrepare before setting cnOKcon; the caller owns the connection and disposes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>Seeds KPI definitions (KPINameTransBill), facts (EquipmentMaintainFactBill.Amount1/2) and targets (KPITargetFactBill).</summary>
    public static class Kpi
    {
        public static long Add(string name, string formula, string unit = "", string hasTarget = "1")
        {
            // Returns the new key from SCOPE_IDENTITY. The formula is either SQL over the fact
            // columns or, as in the ratio test, other KPI names in brackets.
            return Convert.ToInt64(Db.Scalar("insert into KPINameTransBill(RoleID,CubeID,MainDemoName,SQLFomula,ScriptSQLFomula,DataTypeKey,HasTargetKey,OriginalKPIUnit,DetailSum,FactTable,TimeColumn,AgentColumn,ConditionStr)" +
                " values ('1','CubeKPINameTrans',@n,@f,'','1',@h,@u,'1','EquipmentMaintainFactBill','StartTimeFrom','AgentKey','');select SCOPE_IDENTITY()",
                "@n", name, "@f", formula, "@h", hasTarget, "@u", unit));
        }

        public static void Fact(long agent, DateTime day, decimal amount1, decimal amount2 = 0)
        {
            // amount2 defaults to 0, so a single-amount fact still fills Amount2.
            Db.Exec("insert into EquipmentMaintainFactBill(RoleID,CubeID,StartTimeFrom,AgentKey,Amount1,Amount2) values ('1','CubeEquipmentMaintainFact',@d,@a,@v,@w)",
                "@d", day, "@a", agent, "@v", amount1.ToString(), "@w", amount2.ToString());
        }

        public static void Target(long kpi, long agent, DateTime day, decimal value)
        {
            Db.Exec("insert into KPITargetFactBill(RoleID,CubeID,KPIKey,AgentKey,StartTimeFrom,TargetValue) values ('1','CubeKPITargetFact',@k,@a,@d,@v)",
                "@k", kpi, "@a", agent, "@d", day, "@v", value);
        }

        /// <summary>An agent-tree member under father (department when leaf is false).</summary>
        public static long Agent(string name, long father, bool leaf)
        {
            // Level is always 3, and leaf is stored as 1 or 0.
            long key = Convert.ToInt64(Db.Scalar("insert into OLAPAgentDim(RoleID,MainDemoName,FatherKey,ifLeaf,Level,IfDel) values ('1',@n,@f,@l,3,0);select SCOPE_IDENTITY()",
                "@n", name, "@f", father, "@l", leaf ? 1 : 0));
            // SetFatherPath can run only after the insert has produced the key.
            Db.Exec("exec SetFatherPath '" + key + "'");
            return key;
        }

        public static DLLforSatisfyWeb.DLLforSatisfyWeb Web(SqlConnection cn)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            web.GetKPIPrepare();
            web.cnOKcon = cn;
            return web;
        }

        public static DateTime Month(int back)
        {
            DateTime now = DateTime.Now;
            // Uses day 10, which every month has, so AddMonths never clamps; in July, Month(1)
            // gives June 10.
            return new DateTime(now.Year, now.Month, 10).AddMonths(-back);
        }
    }

    public class KPIEngineTests
    {
        [Fact]
        public void PeriodRangesForYQYMAndYMD()
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            ArrayList r = new ArrayList();
            DateTime d = new DateTime(2024, 5, 17);
            // Each call appends one unpadded "start,end" pair. For 2024-5-17, Y gives the year, Q
            // the second quarter, YM May and YMD the single day.
            foreach (string t in new[] { "Y", "Q", "YM", "YMD" }) web.ChoseTime(t, d, ref r);
            Assert.Equal(new object[] { "2024-1-1,2024-12-31", "2024-4-1,2024-6-30", "2024-5-1,2024-5-31", "2024-5-17,2024-5-17" }, r.ToArray());
            ArrayList n = new ArrayList();
            // Lists n periods that end with the given one, oldest first, stepping back across the
            // year boundary to 2023-10-1.
            web.GetOldTimeTargetN(3, "Q", "2024-4-1,2024-6-30", ref n);
            Assert.Equal(new object[] { "2023-10-1,2023-12-31", "2024-1-1,2024-3-31", "2024-4-1,2024-6-30" }, n.ToArray());
            // Afterwards n holds only these two entries, so the call replaces its contents;
            // February 2024 ends on the 29th.
            web.GetOldTimeTargetN(2, "YM", "2024-3-1,2024-3-31", ref n);
            Assert.Equal(new object[] { "2024-2-1,2024-2-29", "2024-3-1,2024-3-31" }, n.ToArray());
        }

        [Fact]
        public void FormulaOverTwoKPIsGivesAPercentRatio()
        {
            string a = Db.Unique("成交额"), b = Db.Unique("报价额");
            long ka = Kpi.Add(a, "cast(Amount1 as decimal(18,2))"), kb = Kpi.Add(b, "cast(Amount2 as decimal(18,2))");
            long kc = Kpi.Add(Db.Unique("成交率"), "[" + a + "]/[" + b + "]~#OK", "%");
            long p = Kpi.Agent(Db.Unique("甲"), 2, true);
            Kpi.Fact(p, new DateTime(2023, 3, 5), 30, 100);
            Kpi.Fact(p, new DateTime(2023, 3, 20), 20, 100);
            // The large April amount must stay out of the March figures.
            Kpi.Fact(p, new DateTime(2023, 4, 1), 999, 1);
            using (SqlConnection cn = Db.Open())
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb web = Kpi.Web(cn);
                ArrayList r = new ArrayList();
                web.ChoseTime("YM", new DateTime(2023, 3, 9), ref r);
                DLLforSatisfyWeb.LogicalKPIClass l = web.GetLogicalKPI(cn, kc.ToString(), "0", "0", "0");
                Assert.Equal("%", l.KPIUnit);
                string sql = "";
                // Both sums are taken before dividing: (30 + 20) / (100 + 100) = 0.25.
                web.GetKPIValue(l, "YM", r, p.ToString(), "1", true, ref sql, "'" + p + "'", "Sum");
                Assert.Equal(0.25m, decimal.Parse(web.FactResultDt.Rows[0]["Value"].ToString()));
                // The base KPI alone sums Amount1 for March: 30 + 20 = 50.
                web.GetKPIValue(web.GetbaselKPI(cn, ka.ToString()), "YM", r, "", "-1", true, ref sql, p.ToString(), "SUM", new Dictionary<string, string>());
                Assert.Equal(50m, decimal.Parse(web.FactResultDt.Rows[0]["Value"].ToString()));
                // Equal values give Good, 1 against 2 gives Bad, and a NULL first value gives an
                // empty status.
                Assert.Equal("Good", web.GetKPIStatus("1", "0.25", "0.25"));
                Assert.Equal("Bad", web.GetKPIStatus("1", "1", "2"));
                Assert.Equal("", web.GetKPIStatus("1", "NULL", "2"));
            }
        }
    }
}
