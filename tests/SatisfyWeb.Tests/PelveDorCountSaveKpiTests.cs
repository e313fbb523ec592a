/*
 * Drives PelveDor.aspx through its counting, saving and KPI actions. Each test marks its rows with
 * its own tag, and the actions are filtered on that tag. Person and Plan build the people and
 * training-plan bills that J5 and J6 count; Kpi supplies departments and KPI definitions. Every
 * action takes name-value pairs and returns JSON or a plain string. Sorted is used where the order
 * of the returned items is not fixed.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>PelveDor.aspx over HTTP: J5 counts and alerts, J6 save / numbering / checks, J7 KPI value and dashboard.</summary>
    public class PelveDorCountSaveKpiTests
    {
        static string[] Sorted(string json)
        {
            // Sorting makes the comparison independent of the order in which the action returns
            // items.
            return new JavaScriptSerializer().Deserialize<string[]>(json).OrderBy(s => s).ToArray();
        }

        /// <summary>A person with an attribute row under father (a department of the agent tree).</summary>
        static long Person(string name, long father)
        {
            long key = Db.AddAgent(name, name + "s", "", "", "");
            // Moves the person under father and sets FatherKeyValue to 部门, which
            // GetAgentNotinCubeJson reports as the fourth field.
            Db.Exec("update OLAPAgentDim set FatherKey=@f,FatherKeyValue='部门' where OLAPKey=@k", "@f", father, "@k", key);
            // The path is rebuilt after FatherKey changes.
            Db.Exec("exec SetFatherPath '" + key + "'");
            return key;
        }

        static void Plan(long agent, string tag, string kind, DateTime day, int num)
        {
            // tag goes into Script, which WhereCondition filters on, and kind goes into support4,
            // the column the counts group by.
            Db.Exec("insert into TrainingPlanFactBill(RoleID,CubeID,AgentKey,Script,support4,StartTimeFrom,OAOrderNum) values ('1','CubeTrainingPlanFact',@a,@t,@k,@d,@n)",
                "@a", agent, "@t", tag, "@k", kind, "@d", day, "@n", num);
        }

        [Fact]
        public void J5CountsByDimensionAndSubtreePeopleWithoutRowsAndAlerts()
        {
            string tag = Db.Unique("J5");
            long d = Kpi.Agent(tag + "部", 2, false), p1 = Person(tag + "甲", d), p2 = Person(tag + "乙", d), p3 = Person(tag + "丙", 2);
            DateTime day = new DateTime(2023, 5, 2);
            Plan(p1, tag, "A", day, 1); Plan(p1, tag, "B", day, 2); Plan(p2, tag, "A", day, 3); Plan(p3, tag, "A", day.AddMonths(3), 4);
            string where = "where Script='" + tag + "'";
            // Over all tagged plans, A occurs three times (p1, p2, p3) and B once.
            Assert.Equal(new[] { "A|3", "B|1" }, Sorted(Db.PelveDor("GetCubebyDimCountJson", "DimName", "support4", "TableName", "TrainingPlanFactBill", "WhereCondition", where)));
            string[] part = { "chosedimname", "support4", "DimName", "Agent", "TableName", "TrainingPlanFactBill", "WhereCondition", where };
            // With FatherKey d, only d's subtree counts, so p3's plan drops out: A|2.
            Assert.Equal(new[] { "A|2", "B|1" }, Sorted(Db.PelveDor("GetCubebyDimPartCountJson", part.Concat(new[] { "FatherKey", d.ToString() }).ToArray())));
            Assert.Equal(new[] { "A|3", "B|1" }, Sorted(Db.PelveDor("GetCubebyDimPartCountJson", part.Concat(new[] { "FatherKey", "" }).ToArray())));   // no father: everybody
            string[] count = { "DimName", "Agent", "CubeTable", "TrainingPlanFactBill", "SelectColumn", "Script", "SelectValue", tag };
            // Each key gets the number of tagged plans in its subtree, as key:count in input
            // order. d has 3 (p1 twice, p2 once), node 2 has all 4, and leaf p3 has its own 1.
            Assert.Equal(d + ":3,2:4," + p3 + ":1", Db.PelveDor("CountCubebyFatherIDArray", count.Concat(new[] { "FatherKeyArray", d + ",2," + p3 }).ToArray()));
            Assert.Equal("", Db.PelveDor("CountCubebyFatherIDArray", count.Concat(new[] { "FatherKeyArray", "" }).ToArray()));   // no key: nothing

            // The exists clause uses a.OLAPKey and the @StartTime and @EndTime the action fills
            // in.
            long m1 = Convert.ToInt64(Db.Scalar("insert into WorkModel(RoleID,WorkModelName,WorkModelDLL,PilotType) values ('1','有培训计划',@f,'1');select SCOPE_IDENTITY()",
                "@f", "exists (select TableID from TrainingPlanFactBill t where t.AgentKey=a.OLAPKey and t.StartTimeFrom>=@StartTime and t.StartTimeFrom<=@EndTime)"));
            long m2 = Convert.ToInt64(Db.Scalar("insert into WorkModel(RoleID,WorkModelName,WorkModelDLL,PilotType) values ('1','经理','b.PositionKeyValue=''经理''','1');select SCOPE_IDENTITY()"));
            // This model has PilotType 0, so it raises no alert; that is why exactly two alerts
            // are expected.
            Db.Exec("insert into WorkModel(RoleID,WorkModelName,WorkModelDLL,PilotType) values ('1','不预警','a.OLAPKey>0','0')");
            string[] alerts = new JavaScriptSerializer().Deserialize<string[]>(Db.PelveDor("GetAlert", "RoleID", "1", "StartTime", "2023-1-1", "EndTime", "2023-6-30", "SearchConditionStr", "a.MainDemoName?like?" + tag));
            // An alert reads key|count plus model name|OLAPKey!(keys joined by ';'). Only p1 and
            // p2 have plans between 2023-1-1 and 2023-6-30, because p3's plan falls on 2023-8-2.
            // All three people match the 经理 model.
            Assert.Equal(new[] { m1 + "|2个有培训计划|OLAPKey!(" + p1 + ";" + p2 + ")", m2 + "|3个经理|OLAPKey!(" + p1 + ";" + p2 + ";" + p3 + ")" },
                alerts.Where(s => s.StartsWith(m1 + "|") || s.StartsWith(m2 + "|")).ToArray());
            Assert.Equal(2, alerts.Length);

            long p4 = Person(tag + "丁", d), p5 = Person(tag + "戊", d);
            // p5 is deleted in the attribute table, and p1, p2 and p3 have tagged plans, so among
            // tagged leaves only p4 is reported.
            Db.Exec("update OLAPAgentAttriDim set ifDel=1 where OLAPKey=@k", "@k", p5);
            Assert.Equal(new[] { p4 + "|" + tag + "丁|" + tag + "丁s|部门|经理|x@y.com" }, new JavaScriptSerializer().Deserialize<string[]>(Db.PelveDor("GetAgentNotinCubeJson",
                "TableName", "TrainingPlanFactBill", "WhereCondition", "and b.Script='" + tag + "' where a.MainDemoName like '" + tag + "%' and a.ifLeaf=1")));
        }

        [Fact]
        public void J6SaveNumberingAndDuplicateCheck()
        {
            string tag = Db.Unique("J6");
            long p1 = Person(tag + "甲", 2), p2 = Person(tag + "乙", 2), p3 = Person(tag + "丙", 2);
            // Reads one column of an agent row from the table to check what the save wrote.
            Func<long, string, object> col = (k, c) => Db.Scalar("select " + c + " from OLAPAgentDim where OLAPKey=@k", "@k", k);
            string[] save = { "TableName", "OLAPAgentDim", "InputName", "OLAPKey", "InputValue", p1.ToString(), "TargetName", "Email", "TargetValue", "new@x.com", "WhereCondition", "", "UpdateCach", "Agent" };
            // Writes Email only where OLAPKey is p1, returns "", and leaves p2's email unchanged.
            Assert.Equal("", Db.PelveDor("SaveNameValuesJson", save));
            Assert.Equal(new object[] { "new@x.com", "x@y.com" }, new[] { col(p1, "Email"), col(p2, "Email") });
            // WhereCondition narrows the FatherKey = 2 match to the tagged people other than p3,
            // so p3's Script stays null.
            Db.PelveDor("SaveNameValuesJson", "TableName", "OLAPAgentDim", "InputName", "FatherKey", "InputValue", "2", "TargetName", "Script", "TargetValue", tag,
                "WhereCondition", "MainDemoName like '" + tag + "%' and OLAPKey<>" + p3, "UpdateCach", "AssessTo");
            Assert.Equal(new object[] { tag, tag, null }, new[] { col(p1, "Script"), col(p2, "Script"), col(p3, "Script") });

            Db.Exec("update OLAPAgentDim set Script=@t,StartTime=@d,ShowOrder=@o where OLAPKey=@k", "@t", tag, "@d", new DateTime(2023, 2, 1), "@o", 4, "@k", p1);
            Db.Exec("update OLAPAgentDim set Script=@t,StartTime=@d,ShowOrder=@o where OLAPKey=@k", "@t", tag, "@d", new DateTime(2023, 11, 30), "@o", 6, "@k", p2);
            Db.Exec("update OLAPAgentDim set Script=@t,StartTime=@d,ShowOrder=@o where OLAPKey=@k", "@t", tag, "@d", new DateTime(2024, 1, 1), "@o", 99, "@k", p3);
            // ParaValue 2023-7-1 selects the year 2023, which leaves out p3's 2024 row. The top
            // ShowOrder is then 6, and the result is 7.
            string[] year = { "SelectColumn", "Script", "SearchValue", tag, "ParaValue", "2023-7-1" };
            Assert.Equal("7", Db.PelveDor("GetYearMaxValueJson", year.Concat(new[] { "FromWhere", "Dim", "NameKey", "Agent", "Para", "StartTime", "TargetColumn", "ShowOrder" }).ToArray()));
            Plan(p1, tag, "A", new DateTime(2023, 1, 1), 3); Plan(p2, tag, "A", new DateTime(2023, 12, 31), 11); Plan(p2, tag, "A", new DateTime(2022, 12, 31), 50);
            string[] cube = { "FromWhere", "Cube", "NameKey", "CubeTrainingPlanFact", "Para", "StartTimeFrom", "TargetColumn", "OAOrderNum" };
            // The 2022 plan with 50 is outside the year, so the top 2023 number is 11, and the
            // result is 12.
            Assert.Equal("12", Db.PelveDor("GetYearMaxValueJson", year.Concat(cube).ToArray()));
            // SearchValue becomes "x", which no plan matches, so the result is empty rather than a
            // number.
            Assert.Equal("", Db.PelveDor("GetYearMaxValueJson", year.Take(3).Concat(new[] { "x", "ParaValue", "2023-7-1" }).Concat(cube).ToArray()));   // nothing in that year

            // With length 4, tag0003 and tag0011 qualify and the result is tag0012. With length 3,
            // only tag123 qualifies and the result is 124. The X-prefixed number does not start
            // with tag.
            foreach (string num in new[] { tag + "0003", tag + "0011", tag + "123", "X" + tag + "0500" })
                Db.Exec("insert into OAOrderFactBill(RoleID,FullOrderNum) values ('1',@n)", "@n", num);
            Assert.Equal(tag + "0012", Db.PelveDor("GetNextOrderNum", "Prefix", tag, "TableName", "OAOrderFactBill", "SelectColumn", "FullOrderNum", "numlengh", "4"));
            Assert.Equal(tag + "124", Db.PelveDor("GetNextOrderNum", "Prefix", tag, "TableName", "OAOrderFactBill", "SelectColumn", "FullOrderNum", "numlengh", "3"));

            // p3 now holds tag乙s, so a search for that value that excludes p2 still finds a row.
            Db.Exec("update OLAPAgentDim set SourceKey=@s where OLAPKey=@k", "@s", tag + "乙s", "@k", p3);
            Func<string, string, string> dup = (exclude, value) => Db.PelveDor("ifCheckDimDunplicate", "ExcludeKey", exclude, "SelectColumn", "SourceKey", "RoleID", "1", "SearchValue", value, "NameKey", "Agent");
            Assert.Equal("1", dup(p2.ToString(), tag + "乙s"));   // a duplicate
            Assert.Equal("0", dup(p1.ToString(), tag + "甲s"));
            // Excluding p1 frees tag甲s, but with no key excluded the same value counts as taken.
            Assert.Equal("1", dup("", tag + "甲s"));
            Assert.Equal("", Db.PelveDor("ClearDemicCach", "key", tag));
        }

        [Fact]
        public void J7KPIValueForAUserScopeAndDashBoard()
        {
            string name = Db.Unique("销售额");
            long k = Kpi.Add(name, "cast(Amount1 as decimal(18,2))"), rate = Kpi.Add(Db.Unique("达成率"), "cast(Amount2 as decimal(18,4))", "%");
            long d = Kpi.Agent(Db.Unique("部"), 2, false), p1 = Kpi.Agent(Db.Unique("甲"), d, true), p2 = Kpi.Agent(Db.Unique("乙"), d, true), other = Kpi.Agent(Db.Unique("外"), 2, true);
            Kpi.Fact(p1, new DateTime(2023, 3, 5), 100, 0.125m); Kpi.Fact(p2, new DateTime(2023, 3, 31), 50, 0.25m);
            Kpi.Fact(p1, new DateTime(2023, 4, 1), 7); Kpi.Fact(other, new DateTime(2023, 3, 9), 1000);
            Func<long, string, string> kpi = (id, str) => Db.PelveDor("GetKPIJson", "SearchValue", id.ToString(), "GetKPIStr", str);
            // USER d with LEVEL 1 sums d's people for March 2023: 100 + 50 = 150. The outside
            // agent's 1000 is not under d.
            Assert.Equal("150", kpi(k, "TIMETYPE?x?YM~SEARCHTIME?x?2023-3-9~USER?x?" + d + "~LEVEL?x?1"));
            // The year adds p1's April 7, giving 157.
            Assert.Equal("157", kpi(k, "TIMETYPE?x?Y~SEARCHTIME?x?2023-3-9~LEVEL?x?1~USER?x?" + d));
            // LEVEL -1 with USER p1 takes p1 alone: 100 + 7 = 107.
            Assert.Equal("107", kpi(k, "TIMETYPE?x?Y~SEARCHTIME?x?2023-3-9~USER?x?" + p1 + "~LEVEL?x?-1"));
            // The % unit shows the March figure 0.125 + 0.25 = 0.375 as 37.5.
            Assert.Equal("37.5", kpi(rate, "TIMETYPE?x?YM~SEARCHTIME?x?2023-3-9~USER?x?" + d + "~LEVEL?x?1"));
            // An unknown user gives an empty string, not 0.
            Assert.Equal("", kpi(k, "TIMETYPE?x?YM~SEARCHTIME?x?2023-3-9~USER?x?99999999~LEVEL?x?1"));   // an unknown user

            string sol = Db.Unique("OA");
            Db.Exec("insert into OAMainCubeDefination(RoleID,CubeID,OASolutionKey,SQLColumnName,DimDemoName,DefaultSearch) values ('1','CubeOAMain',@s,'Amount','金额',1)", "@s", sol);
            // Orders fall on March 2 and 6 (passed), March 3 (refused), March 4 (no decision), and
            // 400 days later (passed, but outside March).
            foreach (object[] o in new[] { new object[] { "1", 1 }, new object[] { "1", 5 }, new object[] { "0", 2 }, new object[] { null, 3 }, new object[] { "1", 400 } })
                Db.Exec("insert into OAOrderFactBill(RoleID,OASolutionKey,Passed,GenerateTime) values ('1',@s,@p,@g)", "@s", sol, "@p", o[0], "@g", new DateTime(2023, 3, 1).AddDays((int)o[1]));
            // Inserts a dashboard node and returns its key. KPIScript fields are '~'-separated:
            // here the KPI key, a number, d or -1, and YM.
            Func<string, long, int, int, string, string, string, long> board = (n, father, leaf, level, type, kpiScript, roles) => Convert.ToInt64(Db.Scalar(
                "insert into OLAPDashBoardDim(RoleID,MainDemoName,FatherKey,IfLeaf,Level,IfDel,ShowOrder,ItemTypeKey,ItemOASolutionKey,KPIScript,RoleScript) values ('1',@n,@f,@l,@v,0,1,@t,@s,@k,@r);select SCOPE_IDENTITY()",
                "@n", n, "@f", father, "@l", leaf, "@v", level, "@t", type, "@s", sol, "@k", kpiScript, "@r", roles));
            long b2 = board("总览", 2, 0, 2, "", "", ""), b3 = board("流程", b2, 0, 3, "", "", "");
            board("审批", b3, 1, 4, "1", k + "~100~~" + d + "~~~~YM", "Agent" + d + ":部");
            board("达成", b3, 1, 4, "2", rate + "~0.2~~-1~~~~YM", "Agent" + d + ":部");
            // This item is tied only to the outside agent, so p1 does not see it.
            board("外部", b3, 1, 4, "1", "", "Agent" + other + ":外");
            string[] args = { "FatherKey", b2.ToString(), "TimeStart", "2023-3-1", "TimeEnd", "2023-3-31" };
            // p1 sees 审批 with its solution, the Amount column and 100:150. It also sees 达成 at
            // 0.125, which is p1's own rate because that item's script has -1, shown with the %
            // unit.
            Assert.Equal(b2 + ".总览." + b3 + "~流程~1|" + sol + "|审批|Amount|金额|2|2|100:150:?2|||||||达成:0.125:%",
                Db.PelveDor("GetDashBoard", args.Concat(new[] { "UserID", p1.ToString() }).ToArray()));
            // An unknown user still gets both folder nodes, but no items.
            Assert.Equal(b2 + ".总览." + b3 + "~流程~", Db.PelveDor("GetDashBoard", args.Concat(new[] { "UserID", "99999999" }).ToArray()));   // an unknown user sees no item
        }
    }
}
