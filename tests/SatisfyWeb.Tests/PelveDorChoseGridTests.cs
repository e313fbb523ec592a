/*
 * Defines three columns of the CubeFactPayFact cube under a new solution key and adds two pay
 * bills under a new role. It then asks PelveDor.aspx for the chooser grid. In the JSON, each row's
 * cell array starts with one extra cell and then has one cell per CubeStr column; userdata holds
 * the totals row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>PelveDor.aspx over HTTP, issue 12 item 1: the chooser grid of a cube's bills.</summary>
    public class PelveDorChoseGridTests
    {
        [Fact]
        public void ChoseGridListsTheBillsWithTheirSumsAndChangedRows()
        {
            string oa = Db.Unique("O"), role = Db.Unique("R");
            // Each array gives the column, ControlNameStr, ifSumary and fromAttri. Salary1 has
            // ifSumary 1, AgentKeyValue has 2 and later carries the 合计: label, and PositionName
            // comes from attributes.
            foreach (string[] d in new[] { new[] { "AgentKeyValue", "1", "2", "0" }, new[] { "Salary1", "4", "1", "0" }, new[] { "PositionName", "1", "0", "1" } })
                Db.Exec("insert into CubeDefination(RoleID,CubeID,OASolutionKey,SQLColumnName,ControlNameStr,fromAttri,ifShow,ifSumary,showorder,DimSolutionID,isTemplate) values ('1','CubeFactPayFact',@o,@c,@t,@f,1,@s,1,0,1)",
                    "@o", oa, "@c", d[0], "@t", d[1], "@s", d[2], "@f", d[3]);
            Db.Exec("insert into FactPayFactBill(RoleID,AgentKeyValue,Salary1,PositionName) values (@r,'张','100','经理'),(@r,'李','20','专员')", "@r", role);
            Dictionary<string, object> grid = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Db.PelveDor("GetCubeContextJsonforChose",
                "NameKey", "CubeFactPayFact", "CubeStr", "a:AgentKeyValue,b:Salary1,c:PositionName", "isTemplate", "1", "OASolutionKey", oa, "RoleID", role, "PagerIndex", "1", "PagerNum", "10",
                "ChangeRowSearchKey", "AgentKeyValue", "ChangeRowSearchKeyValue", "李"));
            // The first cell is skipped; the rest follow the CubeStr order a, b, c.
            Assert.Equal(new[] { "张|100|经理", "李|20|专员" }, ((ArrayList)grid["rows"]).Cast<Dictionary<string, object>>().Select(r => string.Join("|", ((ArrayList)r["cell"]).Cast<object>().Skip(1))).ToArray());
            Dictionary<string, object> sums = (Dictionary<string, object>)grid["userdata"];
            // Salary1 totals 100 + 20 = 120, and with the 李 search key Changeuirows reports "2".
            Assert.Equal(new object[] { "合计:", "120", "2" }, new[] { sums["AgentKeyValue"], sums["Salary1"], sums["Changeuirows"] });
        }
    }
}
