/*
 * Adds, updates and deletes one OATo target and one AssessTo target through their Iteming classes,
 * checking the rows by the TableID that the add is expected to fill. Each update method writes one
 * group of fields, and the count query that follows checks all of them at once.
 */
using System;
using SurveyModel;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>Issue 4, job 6: the people an OA flow or an appraisal goes to (OATo, AssessTo).</summary>
    public class ToUserTests
    {
        [Fact]
        public void OAToUseringSavesUpdatesAndDeletesATarget()
        {
            // UserName is stored in the MainDemoName column, which is what this check reads.
            OAToUser to = new OAToUser { RoleID = "1", TypeID = 5, OAToID = 7, UserName = "甲", ActionStr = "a", RoleStr = "1", updateTag = "add" };
            new OAToUsering().SaveSingle(ref to);
            Assert.Equal("甲", Db.Scalar("select MainDemoName from OATo where TableID=@k", "@k", to.TableID));
            to.SelectConditionStr = "x>1";
            new OAToUsering().UpdateSelectConditionStr(ref to);
            to.RootCondition = "root";
            new OAToUsering().UpdateRootCondition(ref to);
            to.SubFlow = "sub";
            new OAToUsering().UpdateSubFlow(ref to);
            // UpdateRole is expected to store an empty RoleStr as NULL, while RoleStrValue is
            // stored as given.
            to.RoleStr = "";
            to.RoleStrValue = "无";
            new OAToUsering().UpdateRole(ref to);
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("select count(*) from OATo where TableID=@k and SelectConditionStr='x>1' and RootCondition='root' and SubFlow='sub' and RoleStr is null and RoleStrValue='无'", "@k", to.TableID)));
            to.updateTag = "del";
            new OAToUsering().SaveSingle(ref to);
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from OATo where TableID=@k", "@k", to.TableID)));
        }

        [Fact]
        public void AssessToUseringSavesUpdatesAndDeletesATarget()
        {
            // The same flow for AssessTo; here UpdateRole sets a real role, so RoleStr is stored
            // as 2 rather than NULL.
            AssessToUser to = new AssessToUser { RoleID = "1", TypeID = 6, AssessToID = 8, UserName = "乙", RoleStr = "1", updateTag = "add" };
            new AssessToUsering().SaveSingle(ref to);
            Assert.Equal("乙", Db.Scalar("select MainDemoName from AssessTo where TableID=@k", "@k", to.TableID));
            to.RootCondition = "root";
            new AssessToUsering().UpdateRootCondition(ref to);
            to.RoleStr = "2";
            to.RoleStrValue = "经理";
            new AssessToUsering().UpdateRole(ref to);
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("select count(*) from AssessTo where TableID=@k and RootCondition='root' and RoleStr='2' and RoleStrValue='经理'", "@k", to.TableID)));
            to.updateTag = "del";
            // The del tag turns SaveSingle into a delete of this target's row.
            new AssessToUsering().SaveSingle(ref to);
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from AssessTo where TableID=@k", "@k", to.TableID)));
        }
    }
}
