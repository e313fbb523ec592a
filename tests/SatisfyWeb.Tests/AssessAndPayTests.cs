/*
 * Checks two scoring paths against the database. AssessForMe, built for one person and month,
 * totals a formula item from seeded facts, reads a stored hand mark and persists the computed
 * score. CubeItemSingling computes payroll formula columns, saves them, recomputes them after a
 * new fact and then saves a whole department. Each test seeds its own KPIs, agents, facts and
 * targets under unique names and runs on one open connection from Kpi.Web. Tests check both the
 * returned values and the written rows, which Pay reads back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SurveyModel;
using Xunit;

namespace SatisfyWeb.Tests
{
    public class AssessAndPayTests
    {
        [Fact]
        public void AssessForMeScoresOneEmployeeForOnePeriod()
        {
            string s = Db.Unique("销量");
            long k = Kpi.Add(s, "cast(Amount1 as decimal(18,2))");
            long p = Kpi.Agent(Db.Unique("王"), 2, true);
            // Derived from the agent key so that each run assesses under its own type ID.
            long type = p + 700000;
            // Only the two June facts fall in the assessed month, giving 40 + 3.8 = 43.8; the July
            // 500 must stay out of every expected value below.
            Kpi.Fact(p, new DateTime(2023, 6, 3), 40); Kpi.Fact(p, new DateTime(2023, 6, 28), 3.8m); Kpi.Fact(p, new DateTime(2023, 7, 1), 500);
            Kpi.Target(k, p, new DateTime(2023, 6, 1), 80);
            Db.Exec("insert into AssessTo(RoleID,TypeID,AssessToID,Chosen) values ('1',@t,@p,'1')", "@t", type, "@p", p);
            // Step s1 matches the first entry of the step string passed to AssessForMe, and
            // FromKey u9 becomes the inner key under which the 4.5 is read back.
            Db.Exec("insert into AssessMark(RoleID,FromType,TypeID,TypeTimeType,AssessTime,AssessUser,ItemID,ItemMark,RealStepID,FromKey) values ('1','assess',@t,'YM','2023-6-1',@p,12,4.5,'s1','u9')", "@t", type, "@p", p);
            // ItemFun doubles the KPI named by s, so the expected score is 43.8 × 2 = 87.6,
            // returned as "88"; Power 0.5 does not show in that value.
            AssessItem calc = new AssessItem { ID = "11", Name = "销量得分", ItemType = "2", ItemFun = "[" + s + "]*2", Power = "0.5", ItemImportKey = "1" };
            AssessItem mark = new AssessItem { ID = "12", Name = "态度", ItemType = "1", ItemKPI = k + "~" + s + "~销量~-1~~~0~-1", SearchTime = "2023-6-15", TimeType = "YM" };
            using (SqlConnection cn = Db.Open())
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb web = Kpi.Web(cn);
                AssessForMe a = new AssessForMe("1", p.ToString(), "s1;x~", type.ToString(), type.ToString(), "YM", "2023-6-15", new List<AssessItem> { calc, mark }, "assess", web, "0", "", "");
                Assert.Equal("88", a.Evaluatings[calc]["kpisolutionmark"]["kpisolutionmark"]);
                Assert.Equal("88", a.Evaluatings[calc]["kpi"]["kpi"]);
                Assert.Equal("4.5", a.Evaluatings[mark]["assesss1"]["u9"]);
                // The attached KPI string gains the June actual 43.8 and the target 80, marked Bad
                // since the actual is below target.
                Assert.Equal(mark.ItemKPI + "~~43.8~80~2023年-6月~Bad~", a.Evaluatings[mark]["atachkpi"]["0"]);
            }
            Assert.Equal(88f, Convert.ToSingle(Db.Scalar("select ItemMark from AssessSolutionMark where AssessUser=@p and ItemID=11", "@p", p)));
        }

        [Fact]
        public void CubeItemSinglingCalculatesAndSavesPayroll()
        {
            string basic = Db.Unique("基本工资"), sales = Db.Unique("销售额");
            Kpi.Add(basic, "cast(Amount2 as decimal(18,2))"); Kpi.Add(sales, "cast(Amount1 as decimal(18,2))");
            long d = Kpi.Agent(Db.Unique("门店"), 2, false), p = Kpi.Agent(Db.Unique("赵"), d, true), q = Kpi.Agent(Db.Unique("钱"), d, true);
            DateTime m = new DateTime(2022, 8, 5);
            // Judging by the payroll results, the first amount is sales (Amount1) and the second
            // is basic pay (Amount2): p sells 500 on 1000 basic, q sells 200 on 900.
            Kpi.Fact(p, m, 500, 1000); Kpi.Fact(q, m, 200, 900);
            string sol = (p + 500000).ToString();
            using (SqlConnection cn = Db.Open())
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb web = Kpi.Web(cn);
                CubeItemSingle f = new CubeItemSingle { CubeID = "CubeFactPayFact", SpecialCube = "Salary", FromType = "addnew", RoleID = "1", TimeType = "YM", TimeTargetStr = "2022-8", UserID = p.ToString(), UserName = "赵", SalarySolutionKey = sol, ConditionStr = "SalarySolutionKey!(" + sol + ")" };
                web.ChoseTime("YM", m, ref f.TimeTarget);
                // Each entry holds column, formula, column again, label and a trailing 0; Salary3
                // refers to the earlier columns by name, so it is Salary1 + Salary2.
                f.inputArray.Add("Salary1|[" + basic + "]|Salary1|基本工资|0");
                f.inputArray.Add("Salary2|[" + sales + "]*0.1|Salary2|提成|0");
                f.inputArray.Add("Salary3|[Salary1]+[Salary2]|Salary3|应发|0");
                CubeItemSingling c = new CubeItemSingling();
                // A plain KPI reference sums only the user's own facts, here p's sales of 500.
                Assert.Equal(500m, decimal.Parse(c.CaculKPI("Salary2", 0, 0, new DLLforSatisfyWeb.baseKPIClass(), web, ref f, "[" + sales + "]", new Dictionary<string, string>(), "")));
                // The POINTDEPARTKEY suffix widens the sum to the department reached through
                // FatherKey: 500 from p plus 200 from q gives 700.
                Assert.Equal(700m, decimal.Parse(c.CaculKPI("Salary2", 0, 0, new DLLforSatisfyWeb.baseKPIClass(), web, ref f, "[" + sales + ".POINTDEPARTKEY=1:FatherKey]", new Dictionary<string, string>(), "")));
                Assert.Equal(d.ToString(), web.GetSalesDepart(p.ToString(), "2022-8-1", "2022-9-1"));
                c.SaveSingle(web, cn, ref f);
                // 1000 basic, 500 × 0.1 = 50 commission, 1050 in total.
                Assert.Equal(new[] { 1000m, 50m, 1050m }, Pay(sol, p));

                // A second sales fact lifts p's August sales to 800 while basic pay stays 1000.
                Kpi.Fact(p, m, 300);
                f.FromType = "updatesingle";
                new CubeItemSingling().UpdateSingle(web, cn, ref f, "");
                // Recomputed in the same row: 800 × 0.1 = 80 and 1000 + 80 = 1080.
                Assert.Equal(new[] { 1000m, 80m, 1080m }, Pay(sol, p));

                DataTable to = new DataTable();
                // The person table SaveSalaryAll works from; only ToID, TypeID, MainDemoName and
                // ifdel carry values here.
                foreach (string col in "ToID,TypeID,MainDemoName,FatherKeyValue,PositionKeyValue,SourceKey,RoleStr,PersonSiSolutionKey,ifdel,EndTime".Split(',')) to.Columns.Add(col);
                to.Rows.Add(p.ToString(), "1", "赵", "", "", "", "", "", "0", "");
                to.Rows.Add(q.ToString(), "1", "钱", "", "", "", "", "", "0", "");
                // Appending 1 to the key string gives a new solution, so the rows of the bulk save
                // are checked apart from those written above.
                f.FromType = "addnew"; f.SalarySolutionKey = sol + "1"; f.ConditionStr = "SalarySolutionKey!(" + f.SalarySolutionKey + ")";
                new CubeItemSingling().SaveSalaryAll(web, cn, ref f, to);
                Assert.Equal(new[] { 1000m, 80m, 1080m }, Pay(f.SalarySolutionKey, p));
                // q gets 900 basic, 200 × 0.1 = 20 commission and 920 in total.
                Assert.Equal(new[] { 900m, 20m, 920m }, Pay(f.SalarySolutionKey, q));
            }
        }

        /// <summary>
        /// Reads the one August row of a solution and agent; the salary columns come back as text
        /// and are parsed, and a missing or second row fails the test.
        /// </summary>
        static decimal[] Pay(string solution, long agent)
        {
            using (SqlConnection cn = Db.Open())
            using (SqlCommand cmd = new SqlCommand("select Salary1,Salary2,Salary3 from FactPayFactBill where SalarySolutionKey=@s and AgentKey=@a and StartTimeFrom='2022-8-1'", cn))
            {
                cmd.Parameters.AddWithValue("@s", long.Parse(solution));
                cmd.Parameters.AddWithValue("@a", agent);
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    decimal[] v = { decimal.Parse(r.GetString(0)), decimal.Parse(r.GetString(1)), decimal.Parse(r.GetString(2)) };
                    Assert.False(r.Read());
                    return v;
                }
            }
        }
    }
}
