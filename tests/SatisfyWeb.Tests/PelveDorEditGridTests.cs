/*
 * Calls GetChildFromDimJsonforEdit with role 1, page 1 and ten rows per page, and checks four
 * sources: a complex dimension sorted on an attribute, a payroll cube with totals, the mail list
 * of people without a training plan, and the WorkForm list. Each JSON row has a cell array whose
 * layout depends on the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>GetChildFromDimJsonforEdit over HTTP: sorting a complex dimension on an attribute column, payroll column totals.</summary>
    public class PelveDorEditGridTests
    {
        static Dictionary<string, object> Grid(params object[] nameValues)
        {
            // The paging and role pairs come first, so callers pass only the pairs specific to
            // their grid.
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Db.PelveDor("GetChildFromDimJsonforEdit",
                new object[] { "RoleID", "1", "PagerIndex", "1", "PagerNum", "10" }.Concat(nameValues).ToArray()));
        }

        [Fact]
        public void ComplexDimensionSortsOnAnAttributeColumn()
        {
            string tag = Db.Unique("E"), sol = new Random().Next(100000, 999999).ToString();
            // Under a random solution id, MainDemoName comes from the main table and PositionKey
            // from the attribute table (fromAttri 1).
            Db.Exec("insert into DimDefination(RoleID,NameKey,SQLColumnName,ControlNameStr,fromAttri,ifShow,showorder,DimSolutionID) values ('1','Agent','MainDemoName','1','0',1,1,@d),('1','Agent','PositionKey','6','1',1,2,@d)", "@d", sol);
            long x = Db.AddAgent("甲" + tag, tag, "", "", ""), y = Db.AddAgent("乙" + tag, tag, "", "", "");
            Db.Exec("update OLAPAgentAttriDim set PositionKeyValue=case when OLAPKey=@x then 'A' else 'B' end where OLAPKey in (@x,@y)", "@x", x, "@y", y);
            // Sorting desc on PositionKeyValue puts y (B) before x (A). Each row is key, name, 7,
            // position value.
            ArrayList rows = (ArrayList)Grid("OrderName", "PositionKeyValue", "sord", "desc", "FromWhere", "Dim", "NameKey", "Agent", "DimType", "Complex",
                "SearchConditionStr", "SourceKey?=?" + tag, "IfDel", "0", "DimsolutionID", sol)["rows"];
            Assert.Equal(new[] { y + "|乙" + tag + "|7|B", x + "|甲" + tag + "|7|A" },
                rows.Cast<Dictionary<string, object>>().Select(r => string.Join("|", ((ArrayList)r["cell"]).ToArray())).ToArray());
        }

        [Fact]
        public void PayrollGridTotalsTheSummedItems()
        {
            string sol = new Random().Next(100000, 999999).ToString();
            // ifSumary 1 totals Salary1 and 2 labels AgentKeyValue, which gives the userdata
            // values 350 = 100 + 250 and 合计:.
            Db.Exec("insert into SalarySolutionFactBill(RoleID,CubeID,SalarySolutionKey,SQLColumnName,ControlNameStr,fromAttri,ifManageShow,ifSumary,showorder) values ('1','CubeSalarySolutionFact',@s,'AgentKeyValue','1','0',1,2,1),('1','CubeSalarySolutionFact',@s,'Salary1','4','0',1,1,2),('1','CubeSalarySolutionFact',@s,'PositionName','1','1',1,0,3)", "@s", sol);
            Db.Exec("insert into FactPayFactBill(RoleID,SalarySolutionKey,SalaryReleaseKey,AgentKeyValue,Salary1,PositionName) values ('1',@s,1,'甲','100','经理'),('1',@s,1,'乙','250','专员')", "@s", sol);
            Dictionary<string, object> grid = Grid("sord", "asc", "FromWhere", "Cube", "NameKey", "CubeFactPayFact", "CubeID", "CubeFactPayFact",
                "SpecialCube", "Salary", "ShowTable", "SalaryMain", "DimsolutionID", sol, "SearchConditionStr", "SalarySolutionKey?=?" + sol), user = (Dictionary<string, object>)grid["userdata"];
            // The first cell is skipped, and the rest follow showorder.
            Assert.Equal(new[] { "甲|100|经理", "乙|250|专员" }, ((ArrayList)grid["rows"]).Cast<Dictionary<string, object>>().Select(r => string.Join("|", ((ArrayList)r["cell"]).Cast<object>().Skip(1))).ToArray());
            Assert.Equal("350", user["Salary1"].ToString());
            Assert.Equal("合计:", user["AgentKeyValue"].ToString());
        }

        [Fact]
        public void MailGridWithoutDepartmentListsEverybodyWithoutATrainingPlan()
        {
            long p = Db.AddAgent(Db.Unique("无"), "", null, null, null);
            // An empty FatherKey covers everybody, and TableID desc puts p first.
            ArrayList rows = (ArrayList)Grid("OrderName", "TableID", "sord", "desc", "FromWhere", "Cube", "SpecialCube", "needemailnum", "FatherKey", "")["rows"];
            Assert.Equal(p.ToString(), ((ArrayList)((Dictionary<string, object>)rows[0])["cell"])[0]);
        }

        [Fact]
        public void WorkFormGridGivesAllItsColumns()
        {
            string name = Db.Unique("表单");
            long id = Convert.ToInt64(Db.Scalar("insert into WorkForm(WorkFormName,ifAdd,ifModify,ifDel,ifImport,ifExport,ifMainTable) values (@n,'1','0','1','0','1','1');select SCOPE_IDENTITY()", "@n", name));
            ArrayList cell = (ArrayList)((Dictionary<string, object>)((ArrayList)Grid("OrderName", "WorkFormID", "sord", "desc", "FromWhere", "WorkForm")["rows"])[0])["cell"];
            // Only cell 0, cell 6 and cells 15 onward are compared: the id, the name, then the six
            // flags in insert order.
            Assert.Equal(new[] { id.ToString(), name, "1", "0", "1", "0", "1", "1" }, cell.Cast<object>().Where((c, i) => i == 0 || i == 6 || i >= 15).Select(c => c.ToString()).ToArray());
        }
    }
}
