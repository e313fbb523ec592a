/*
 * Requests ChartHelper.aspx from the running web program and checks the chart JSON it returns,
 * both for a live KPI trend and for charts saved through ChartSerieIteming. Each test seeds its
 * own KPIs, a department with its people, and monthly facts. It then parses the response into
 * nested dictionaries and uses small helpers to pull out the elements and their values. The last
 * test counts established TCP connections to the database port before and after repeated requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using SurveyModel;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>ChartHelper.aspx over HTTP on the started web program (SATISFYWEB_URL).</summary>
    public class ChartHelperPageTests
    {
        static Dictionary<string, object> Chart(string query)
        {
            // JavaScriptSerializer turns JSON objects into dictionaries and arrays into ArrayList,
            // which the helpers below cast back.
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Db.Page("/ChartHelper/ChartHelper.aspx?" + query));
        }

        static List<Dictionary<string, object>> Elements(Dictionary<string, object> chart)
        {
            return ((ArrayList)chart["elements"]).Cast<Dictionary<string, object>>().ToList();
        }

        static decimal[] Values(Dictionary<string, object> element)
        {
            // A value is either a bare number or an object whose value field holds the number;
            // both become decimals.
            return ((ArrayList)element["values"]).Cast<object>().Select(v => Convert.ToDecimal(v is Dictionary<string, object> ? ((Dictionary<string, object>)v)["value"] : v)).ToArray();
        }

        static long AddChart(string kpis, string user, string shift, string radio, string type)
        {
            ChartSerieItem c = new ChartSerieItem { RoleID = "1", ChartName = "c", ChartTimeType = "YM", ChartShift = shift, ChartRadioType = radio, ChartKPI = kpis, Chart3D = "0", ChartType = type, updateTag = "add" };
            // SaveSingle fills TableID, which the update below and the returned key depend on.
            new ChartSerieIteming().SaveSingle(ref c);
            Db.Exec("update ChartSeries set ChartUser=@u,ChartUserLevel='1' where TableID=@k", "@u", user, "@k", c.TableID);   // no fields of ChartSerieItem
            return c.TableID;
        }

        [Fact]
        public void KPITrendDrawsTheLastThreeMonthsOfTheScopeWithTheGoalLine()
        {
            long k = Kpi.Add(Db.Unique("回款"), "cast(Amount1 as decimal(18,2))");
            long d = Kpi.Agent(Db.Unique("二部"), 2, false), p1 = Kpi.Agent(Db.Unique("周"), d, true), p2 = Kpi.Agent(Db.Unique("吴"), d, true);
            Kpi.Fact(p1, Kpi.Month(2), 10); Kpi.Fact(p2, Kpi.Month(2), 5); Kpi.Fact(p2, Kpi.Month(0), 7); Kpi.Fact(p1, Kpi.Month(5), 99);
            Kpi.Fact(Kpi.Agent(Db.Unique("外"), 2, true), Kpi.Month(0), 1000);   // outside the scope
            for (int i = 0; i < 3; i++) Kpi.Target(k, d, Kpi.Month(i), 8 + i);
            Dictionary<string, object> c = Chart("SearchType=KPI&LogicalKPIID=" + k + "-0-0-0&TimeType=YM&KPIUser=x;" + d + ";1&SearchN=3&ifGoal=true");
            List<Dictionary<string, object>> e = Elements(c);
            Assert.Equal("bar_3d", e[0]["type"]);
            // Oldest month first: Month(2) is 10 + 5 = 15, Month(1) has no facts and shows 0, and
            // Month(0) is 7; p1's 99 five months back and the outsider's 1000 are not counted.
            Assert.Equal(new[] { 15m, 0m, 7m }, Values(e[0]));
            Assert.Equal("line", e[1]["type"]);
            // Targets of 8 + i set at Month(i) read 10, 9, 8 in the same oldest-first order.
            Assert.Equal(new[] { 10m, 9m, 8m }, Values(e[1]));
            Assert.EndsWith("3月趋势图", (string)((Dictionary<string, object>)c["title"])["text"]);
            Assert.Equal(3, ((ArrayList)((Dictionary<string, object>)((Dictionary<string, object>)c["x_axis"])["labels"])["labels"]).Count);
        }

        [Fact]
        public void PercentKPITrendKeepsTwoDecimalsAndAPositiveYStep()
        {
            long k = Kpi.Add(Db.Unique("达成率"), "cast(Amount2 as decimal(18,2))", "%");
            long p = Kpi.Agent(Db.Unique("冯"), 2, true);
            Kpi.Fact(p, Kpi.Month(0), 0, 0.35m);
            Dictionary<string, object> c = Chart("SearchType=KPI&LogicalKPIID=" + k + "-0-0-0&TimeType=YM&KPIUser=x;" + p + ";1&SearchN=2&ifGoal=false");
            // The previous month has no fact and reads 0; the current 0.35 stays a fraction here
            // and is not scaled to a percent.
            Assert.Equal(new[] { 0m, 0.35m }, Values(Elements(c)[0]));
            Assert.Equal(2, c["num_decimals"]);
            // The axis step stays above zero even when the largest value is only 0.35.
            Assert.True((int)((Dictionary<string, object>)c["y_axis"])["steps"] > 0);
        }

        [Fact]
        public void SavedChartsSimpleUserCompareAndPie()
        {
            long k1 = Kpi.Add(Db.Unique("产量"), "cast(Amount1 as decimal(18,2))"), k2 = Kpi.Add(Db.Unique("良率"), "cast(Amount2 as decimal(18,2))", "%");
            long d = Kpi.Agent(Db.Unique("车间"), 2, false), p1 = Kpi.Agent(Db.Unique("孙"), d, true), p2 = Kpi.Agent(Db.Unique("郑"), d, true);
            Kpi.Fact(p1, Kpi.Month(1), 4, 0.5m); Kpi.Fact(p1, Kpi.Month(0), 6, 0.25m); Kpi.Fact(p2, Kpi.Month(0), 2, 0.5m);
            Kpi.Target(k1, d, Kpi.Month(0), 9);

            // k1's entry ends in -1-bar and k2's in -0-line; three elements come back, and the
            // third holds k1's target of 9.
            List<Dictionary<string, object>> e = Elements(Chart("SearchType=Chart&ChartID=" + AddChart(k1 + "-0-0-0-1-bar?" + k2 + "-0-0-0-0-line?", "x;" + d, "2", "0", "")));
            Assert.Equal(3, e.Count);
            // k1 shows p1's 4 last month, then 6 + 2 = 8 this month across the department.
            Assert.Equal(new[] { 4m, 8m }, Values(e[0]));
            // k2 is a percent KPI and appears scaled by 100: 0.5 becomes 50, and 0.25 + 0.5
            // becomes 75.
            Assert.Equal(new[] { 50m, 75m }, Values(e[1]));
            Assert.Equal(new[] { 0m, 9m }, Values(e[2]));

            // An empty ChartUser with ChartTo rows gives one series per listed person, named by
            // its UserName in insert order.
            long compare = AddChart(k1 + "-0-0-0-0-bar?", "", "2", "1", "");
            Db.Exec("insert into ChartTo(TypeID,ChartToID,UserLevel,UserName,ChartType) values (@c,@u,'1','孙','bar')", "@c", compare, "@u", p1);
            Db.Exec("insert into ChartTo(TypeID,ChartToID,UserLevel,UserName,ChartType) values (@c,@u,'1','郑','line')", "@c", compare, "@u", p2);
            e = Elements(Chart("SearchType=Chart&ChartID=" + compare));
            Assert.Equal(new[] { "孙", "郑" }, e.Select(x => (string)x["text"]).ToArray());
            Assert.Equal(new[] { 4m, 6m }, Values(e[0]));
            Assert.Equal(new[] { 0m, 2m }, Values(e[1]));

            e = Elements(Chart("SearchType=Chart&ChartID=" + AddChart(k1 + "-0-0-0-0-bar?" + k2 + "-0-0-0-0-bar?", "x;" + d, "1", "0", "pie")));
            Assert.Equal("pie", e.Single()["type"]);
            // With shift 1, each KPI gives one current-month value: 8 for k1 and 75 for k2.
            Assert.Equal(new[] { 8m, 75m }, Values(e[0]));
        }

        /// <summary>Open client connections to the SQL Server stand-in (its port from the HROK connection string).</summary>
        static int SqlConnections()
        {
            // Takes the number between the comma and the semicolon of the connection string as the
            // port and writes it as four upper-case hex digits, as /proc/net/tcp does; for
            // example, 1433 becomes 0599.
            string port = int.Parse(Db.ConnStr.Split(',')[1].Split(';')[0]).ToString("X4");
            // Counts IPv4 rows whose remote address ends in that port and whose state is 01,
            // established.
            return System.IO.File.ReadAllLines("/proc/net/tcp").Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Count(f => f[2].EndsWith(":" + port) && f[3] == "01");
        }

        [Fact]
        public void ChartRequestsGiveTheirConnectionBack()
        {
            long k = Kpi.Add(Db.Unique("工时"), "cast(Amount1 as decimal(18,2))"), p = Kpi.Agent(Db.Unique("褚"), 2, true);
            string kpi = "SearchType=KPI&LogicalKPIID=" + k + "-0-0-0&TimeType=YM&KPIUser=x;" + p + ";1&SearchN=2&ifGoal=false", chart = "SearchType=Chart&ChartID=" + AddChart(k + "-0-0-0-0-bar?", "x;" + p, "2", "0", "");
            // Warm-up requests open the pooled connections the page keeps, so the baseline already
            // includes them.
            Chart(kpi); Chart(chart);
            int before = SqlConnections();
            for (int i = 0; i < 6; i++) { Chart(kpi); Chart(chart); }
            // Twelve more requests may add at most one connection; the lower bound allows idle
            // connections to close in the meantime.
            Assert.InRange(SqlConnections() - before, -12, 1);
        }
    }
}
