/*
 * Runs the SurveyModel step handlers for salary, OA and appraisal flows, and the mark and status
 * writers of AssessMarking, directly against the database. Results are read back through Rows as
 * flat strings. Every test takes fresh TypeID values from NewType, so it finds only its own rows.
 * The step tests add a parent, attach children by the parent's TableID, change fields through one
 * Update method each, check every column in one string, and delete a child before the parent. The
 * status tests check which existing rows a call updates, matched by ID lists or by the period unit
 * Y, Q, YM or YMD.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SurveyModel;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>Issue 3: salary/OA/appraisal step handlers (…TrueFrom, SalaryTo) and the marks and status rows of AssessMarking.</summary>
    public class SurveyStateTests
    {
        /// <summary>
        /// Starts at a random point between 1,000,000 and 900,000,000 and only counts up, so no
        /// TypeID repeats within one run.
        /// </summary>
        static long next = new Random().Next(1000000, 900000000);
        static long NewType() { return ++next; }

        /// <summary>All rows of a query: columns joined by '|', rows by ';'.</summary>
        static string Rows(string sql, params object[] nameValues)
        {
            List<string> rows = new List<string>();
            using (SqlConnection cn = Db.Open())
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                // Arguments come in name, value pairs; the bound i + 1 < Length ignores a trailing
                // name that has no value.
                for (int i = 0; i + 1 < nameValues.Length; i += 2) cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
                using (SqlDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        string[] c = new string[r.FieldCount];
                        // Convert.ToString turns DBNull into an empty string, so a null column
                        // shows as nothing between separators, as in 子2| for a child with no
                        // order.
                        for (int i = 0; i < c.Length; i++) c[i] = Convert.ToString(r.GetValue(i));
                        rows.Add(string.Join("|", c));
                    }
            }
            // A query with no rows gives an empty string, which is how the delete assertions check
            // that nothing is left.
            return string.Join(";", rows);
        }

        [Fact]
        public void SalaryTrueFromAddsEditsAndDeletesAnApprover()
        {
            SalaryTrueFromUser f = new SalaryTrueFromUser { RoleID = "1", TypeID = NewType(), SalaryFromID = 5, UserName = "甲", PartName = "财务", ActionStr = "a", updateTag = "add" };
            new SalaryTrueFromUsering().SaveSingle(ref f);
            // The add is expected to fill TableID from the inserted row.
            Assert.True(f.TableID > 0);
            // UserName is stored in the MainDemoName column.
            Assert.Equal("5|甲|财务|a", Rows("select SalaryFromID,MainDemoName,PartName,ActionStr from SalaryTrueFrom where TableID=@k", "@k", f.TableID));
            f.ActionStr = "b";
            new SalaryTrueFromUsering().SaveSingle(ref f);
            // This reads by TypeID, so getting just b also proves that the edit added no second
            // row.
            Assert.Equal("b", Rows("select ActionStr from SalaryTrueFrom where TypeID=@t", "@t", f.TypeID));
            f.updateTag = "del";
            new SalaryTrueFromUsering().SaveSingle(ref f);
            Assert.Equal("", Rows("select TableID from SalaryTrueFrom where TypeID=@t", "@t", f.TypeID));
        }

        [Fact]
        public void SalaryToAddsAndDeletesAPerson()
        {
            SalaryToUser to = new SalaryToUser { RoleID = "1", TypeID = NewType(), SalaryToID = 9, UserName = "乙", SourceKey = "s9", updateTag = "add" };
            new SalaryToUsering().SaveSingle(ref to);
            new SalaryToUsering().SaveSingle(ref to);   // saved again after the add: no second row
            // One row here proves the repeated save did not insert again; Chosen is expected to
            // come out as 1.
            Assert.Equal(to.TableID + "|9|1|乙|s9", Rows("select TableID,SalaryToID,Chosen,MainDemoName,SourceKey from SalaryTo where TypeID=@t", "@t", to.TypeID));
            to.updateTag = "del";
            new SalaryToUsering().SaveSingle(ref to);
            Assert.Equal("", Rows("select TableID from SalaryTo where TypeID=@t", "@t", to.TypeID));
        }

        [Fact]
        public void OATrueFromKeepsStepsAndTheirChildren()
        {
            OATrueFromUsering u = new OATrueFromUsering();
            OATrueFromUser p = new OATrueFromUser { RoleID = "1", TypeID = NewType(), OAFromID = 3, UserName = "丙", ActionStr = "同意", updateTag = "add" };
            u.SaveSingle(ref p);
            OATrueFromUser c1 = new OATrueFromUser { RoleID = "1", TypeID = p.TypeID, OATrueFromID = p.TableID, UserName = "子1", updateTag = "add" }, c2 = new OATrueFromUser { RoleID = "1", TypeID = p.TypeID, OATrueFromID = p.TableID, UserName = "子2", updateTag = "add" };
            // Children point at the parent through OATrueFromID set to the parent's TableID, so
            // the parent must be saved first.
            u.SaveSingleChild(ref c1); u.SaveSingleChild(ref c2);
            p.ActionStr = "驳回"; p.OAOrder = "2"; u.SaveSingle(ref p);
            c1.OAOrder = "5"; u.SaveSingleChild(ref c1);
            // Each Update call below changes its own group of fields; the single assertion after
            // them checks that no later call undid an earlier one.
            p.RoleStr = "3"; p.RoleStrValue = "经理"; u.UpdateRole(ref p);
            p.SolutionStepKey = "4"; p.SolutionStepKeyValue = "初审"; u.UpdateStep(ref p);
            p.UserKeyStr = "7,8"; u.UpdateUserKeyStr(ref p);
            p.OAFromID = 9; p.UserName = "丁"; p.StepType = "1"; p.TrueFromUserType = "2"; u.UpdateUserFix(ref p);
            p.SelectConditionStr = "s"; u.UpdateSelectConditionStr(ref p);
            p.RootCondition = "r"; u.UpdateRootCondition(ref p);
            p.SubFlow = "f"; u.UpdateSubFlow(ref p);
            p.StopCondition = "x"; u.UpdateStopCondition(ref p);
            p.DepartKey = "12"; p.PartName = "销售部"; u.UpdateDepart(ref p);
            Assert.Equal("驳回|2|3|经理|4|初审|7,8|9|丁|1|2|s|r|f|x|12|销售部", Rows("select ActionStr,OAOrder,RoleStr,RoleStrValue,SolutionStepKey,SolutionStepKeyValue,UserKeyStr,OAFromID,MainDemoName,StepType,TrueFromUserType,SelectConditionStr,RootCondition,SubFlow,StopCondition,DepartKey,PartName from OATrueFrom where TableID=@k", "@k", p.TableID));
            // c2 never got an order, so its OAOrder reads back empty.
            Assert.Equal("子1|5;子2|", Rows("select MainDemoName,OAOrder from OATrueFromChild where OATrueFromID=@k order by TableID", "@k", p.TableID));
            c1.updateTag = "del"; u.SaveSingleChild(ref c1);
            Assert.Equal("子2", Rows("select MainDemoName from OATrueFromChild where OATrueFromID=@k", "@k", p.TableID));
            p.updateTag = "del"; u.SaveSingle(ref p);
            // Deleting the parent is expected to remove its remaining child as well; the union all
            // checks both tables by TypeID.
            Assert.Equal("", Rows("select TableID from OATrueFrom where TypeID=@t union all select TableID from OATrueFromChild where TypeID=@t", "@t", p.TypeID));
        }

        [Fact]
        public void AssessTrueFromKeepsStepsAndTheirChildren()
        {
            AssessTrueFromUsering u = new AssessTrueFromUsering();
            AssessTrueFromUser p = new AssessTrueFromUser { RoleID = "1", TypeID = NewType(), AssessFromID = 3, UserName = "丙", updateTag = "add" };
            u.SaveSingle(ref p);
            AssessTrueFromUser c1 = new AssessTrueFromUser { RoleID = "1", TypeID = p.TypeID, AssessTrueFromID = p.TableID, UserName = "子1", updateTag = "add" }, c2 = new AssessTrueFromUser { RoleID = "1", TypeID = p.TypeID, AssessTrueFromID = p.TableID, UserName = "子2", updateTag = "add" };
            u.SaveSingleChild(ref c1); u.SaveSingleChild(ref c2);
            p.AssessTo = "to"; p.ItemIDStr = "1,2"; p.ActionStr = "a"; p.DataTo = "d"; p.DataItemIDStr = "3"; p.AssessOrder = "2"; u.SaveSingle(ref p);
            c1.AssessOrder = "5"; u.SaveSingleChild(ref c1);
            p.RoleStr = "3"; p.RoleStrValue = "经理"; u.UpdateRole(ref p);
            p.SolutionStepKey = "4"; p.SolutionStepKeyValue = "初审"; u.UpdateStep(ref p);
            // RoleStr is blanked before UpdateUserKeyStr. The expected row shows it stored empty
            // while RoleStrValue keeps 经理, so this update writes RoleStr as well.
            p.RoleStr = ""; p.UserKeyStr = "7,8"; u.UpdateUserKeyStr(ref p);
            p.AssessFromID = 9; p.UserName = "丁"; p.StepType = "1"; p.TrueFromUserType = "2"; u.UpdateUserFix(ref p);
            p.RootCondition = "r"; u.UpdateRootCondition(ref p);
            p.StopCondition = "x"; u.UpdateStopCondition(ref p);
            p.DepartKey = "12"; p.PartName = "销售部"; u.UpdateDepart(ref p);
            Assert.Equal("to|1,2|a|d|3|2||经理|4|初审|7,8|9|丁|1|2|r|x|12|销售部", Rows("select AssessTo,ItemIDStr,ActionStr,DataTo,DataItemIDStr,AssessOrder,RoleStr,RoleStrValue,SolutionStepKey,SolutionStepKeyValue,UserKeyStr,AssessFromID,MainDemoName,StepType,TrueFromUserType,RootCondition,StopCondition,DepartKey,PartName from AssessTrueFrom where TableID=@k", "@k", p.TableID));
            Assert.Equal("子1|5;子2|", Rows("select MainDemoName,AssessOrder from AssessTrueFromChild where AssessTrueFromID=@k order by TableID", "@k", p.TableID));
            c1.updateTag = "del"; u.SaveSingleChild(ref c1);
            Assert.Equal("子2", Rows("select MainDemoName from AssessTrueFromChild where AssessTrueFromID=@k", "@k", p.TableID));
            AssessTrueFromUser other = new AssessTrueFromUser { RoleID = "2", TableID = p.TableID, updateTag = "del" };
            u.SaveSingle(ref other);   // another role's delete matches no step and leaves its children
            Assert.Equal("子2", Rows("select MainDemoName from AssessTrueFromChild where AssessTrueFromID=@k", "@k", p.TableID));
            p.updateTag = "del"; u.SaveSingle(ref p);
            // The parent's delete is expected to remove the AssessTrueFromChild rows still linked
            // to it.
            Assert.Equal("", Rows("select TableID from AssessTrueFrom where TypeID=@t union all select TableID from AssessTrueFromChild where TypeID=@t", "@t", p.TypeID));
        }

        [Fact]
        public void AssessMarkingLogsActionMarksOfAppraisalAndOA()
        {
            string t = NewType().ToString();
            AssessMarking m = new AssessMarking();
            using (SqlConnection cn = Db.Open())
            {
                m.InsertMarkSingleFromAssess("1", cn, t, "10", "甲", "经理", "部", "20", "r1", "5", "初审", "a1", "2023-6-5", "YM", "同意");
                // The update passes 2023-6-30 with unit YM, a different day in the same month as
                // the insert's 2023-6-5, and still finds the row. AssessTime keeps the inserted
                // date; only Script changes.
                m.UpdateMarkSingleFromAssess("1", cn, t, "10", "20", "r1", "5", "a1", "备注", "2023-6-30", "YM");
                // Style 120 cut to varchar(10) gives yyyy-mm-dd, so 2023-6-5 reads back as
                // 2023-06-05; FromType is expected to be action.
                Assert.Equal("action|甲|5|初审|同意|备注|2023-06-05", Rows("select FromType,AssessMaker,AssessMakerSolutionStepKey,AssessMakerSolutionStepKeyValue,ActionStr,Script,convert(varchar(10),AssessTime,120) from AssessMark where TypeID=@t", "@t", t));
                // 2023-6-1 falls in the same month, so with unit YM the delete matches the row.
                m.DeleteMarkSingleFromAssess("1", cn, t, "10", "20", "r1", "a1", "2023-6-1", "YM");
                Assert.Equal("", Rows("select TableID from AssessMark where TypeID=@t", "@t", t));

                // The OA variants take an order number such as o1 and no date or period unit.
                m.InsertMarkSingleFromOA("1", cn, t, "10", "甲", "经理", "部", "20", "o1", "r1", "5", "初审", "a1");
                m.UpdateMarkSingleFromOA("1", cn, t, "10", "20", "o1", "r1", "5", "a1", "备注");
                Assert.Equal("action|甲|o1|5|初审|备注", Rows("select FromType,OAMaker,OANum,StepID,StepName,Script from OAMark where TypeID=@t", "@t", t));
                m.DeleteMarkSingleFromOA("1", cn, t, "10", "20", "o1", "r1", "5", "a1");
                Assert.Equal("", Rows("select TableID from OAMark where TypeID=@t", "@t", t));
            }
        }

        [Fact]
        public void AssessMarkingKeepsStatusRowsOfAppraisalOAAndPayroll()
        {
            string t = NewType().ToString();
            AssessMarking m = new AssessMarking();
            using (SqlConnection cn = Db.Open())
            {
                // The list 10,11 becomes one row per FromID with status 1. The second call names
                // only FromID 10, with status 2, so the result is 10|20|2;11|20|1.
                m.SaveStatusSingleFromAssess(cn, "1", "", "1", t, "10,11", "20", "YM", "2023-6-5", "s1", "r1");
                m.SaveStatusSingleFromAssess(cn, "1", "1", "2", t, "10", "20", "YM", "2023-6-28", "s1", "r1");
                Assert.Equal("10|20|2;11|20|1", Rows("select FromID,UserID,AssessStatus from AssessStatus where TypeID=@t order by FromID", "@t", t));

                // User IDs 20,21 pair with order numbers o1,o2 by position; the next call then
                // sets only user 20 to status 3.
                m.SaveStatusSingleFromOA(cn, "1", "", "1", t, "10", "20,21", "o1,o2", "YM", "2023-6-5", "s1", "r1");
                m.SaveStatusSingleFromOA(cn, "1", "", "3", t, "10", "20", "o1", "YM", "2023-6-5", "s1", "r1");
                Assert.Equal("20|o1|3;21|o2|1", Rows("select UserID,OrderNum,OAStatus from OAStatus where TypeID=@t order by UserID", "@t", t));
            }
            // Two pay bills under the same solution key, one in June and one in July.
            Db.Exec("insert into FactPayFactBill(RoleID,SalarySolutionKey,StartTimeFrom,AgentKey) values ('1',@t,'2023-6-1',1),('1',@t,'2023-7-1',2)", "@t", t);
            // The date 2023-6-15 matches only the June bill, so agent 1 gets Passed 1 and agent
            // 2's value stays null, which reads back as empty.
            m.SavePassSingleFromSalary("1", "1", t, "2023-6-15");
            Assert.Equal("1|1;2|", Rows("select AgentKey,Passed from FactPayFactBill where SalarySolutionKey=@t order by AgentKey", "@t", t));
        }

        [Fact]
        public void UpdatingOneSalaryStatusFromIDLeavesTheOthers()
        {
            string t = NewType().ToString();
            AssessMarking m = new AssessMarking();
            // The first two calls create one row each for FromID 10 and 11 with status 1. The
            // later calls update only the FromID they name, so 10 ends at 2 with no CheckID and 11
            // ends at 3 with c1.
            m.SaveStatusSingleFromSalary("1", "1", t, "10", "", "YM", "2023-6-5");
            m.SaveStatusSingleFromSalary("1", "1", t, "11", "", "YM", "2023-6-5");
            m.SaveStatusSingleFromSalary("1", "2", t, "10", "", "YM", "2023-6-9");
            m.SaveStatusSingleFromSalary("1", "3", t, "11", "c1", "YM", "2023-6-9");
            Assert.Equal("10|2|;11|3|c1", Rows("select FromID,SalaryStatus,CheckID from SalaryStatus where TypeID=@t order by FromID", "@t", t));
        }

        [Fact]
        public void StatusRowsAreMatchedByYearQuarterMonthOrDay()
        {
            // unit, the stored time in the period, a stored time just outside it, the time passed in
            string[][] cases = { new[] { "Y", "2023-1-1", "2022-12-31", "2023-12-31" }, new[] { "Q", "2023-4-1", "2023-3-31", "2023-6-30" },
                new[] { "YM", "2023-6-1", "2023-5-31", "2023-6-30" }, new[] { "YMD", "2023-6-5 23:30", "2023-6-6", "2023-6-5 08:00" } };
            foreach (string[] c in cases)
            {
                string t = NewType().ToString();
                // Two rows per unit: c[1] lies in the same period as the time passed and c[2] just
                // outside it. For Q, the passed 2023-6-30 shares the second quarter with 2023-4-1
                // but not with 2023-3-31.
                Db.Exec("insert into AssessStatus(RoleID,TypeID,TypeTimeType,AssessTime) values ('1',@t,@u,@a),('1',@t,@u,@b)", "@t", t, "@u", c[0], "@a", c[1], "@b", c[2]);
                new AssessMarking().SaveStatusCheckOut("1", "9", t, c[0], c[3]);
                // Only the first-inserted row should get CheckStatus 9, which gives 9; followed by
                // an empty value. The unit prefix shows in the failure message which case broke.
                Assert.Equal(c[0] + ":9;", c[0] + ":" + Rows("select CheckStatus from AssessStatus where TypeID=@t order by TableID", "@t", t));
            }
        }
    }
}
