/*
 * Drives the salary and position union-picker actions of PelveDor.aspx through Db.PelveDor and
 * checks the markup they return. The first test builds two positions and two people who share one
 * random SalaryTo type. It then passes a context filter, and the pickers are expected to drop the
 * person whose position code is C0 plus the tag. The second test stores a name full of
 * HTML-special characters and expects both pickers to show it as encoded text.
 */
using System;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>PelveDor.aspx over HTTP, issue 12 items 4-5: union pickers filtered on a position (attribute) code.</summary>
    public class PelveDorUnionPickerTests
    {
        [Fact]
        public void UnionPickersLeaveOutPeopleOfAnExcludedPosition()
        {
            // The tag from Db.Unique goes into every position name and code, so the filter can
            // single out this run's first position; sol is a six-digit SalaryTo type that both
            // people share.
            string tag = Db.Unique("U"), sol = new Random().Next(100000, 999999).ToString();
            long[] people = new long[2];
            for (int i = 0; i < 2; i++)
            {
                long pos = Db.AddDim("Position", "岗" + i + tag, 2, 1, "IfDel", 0, "SourceKey", "C" + i + tag);
                people[i] = Db.AddAgent("人" + i + tag, Db.Unique("E"), null, null, null);
                Db.Exec("update OLAPAgentAttriDim set PositionKey=@p where OLAPKey=@k", "@p", pos, "@k", people[i]);
                Db.Exec("insert into SalaryTo(RoleID,TypeID,SalaryToID) values ('1',@s,@k)", "@s", sol, "@k", people[i]);
            }
            string filter = "1:PositionKey:1:!C0" + tag;
            string salary = Db.PelveDor("GetSimpleDimJsonTreeforsalaryeditpropertyUnion", "RoleID", "1", "sendID", sol, "getType", "Leaf", "ColumnName", "AgentKey", "encodeContextFilterStr", filter);
            string position = Db.PelveDor("GetSimpleDimJsonTreeforpositioneditpropertyUnion", "RoleID", "1", "SearchValue", "Agent", "encodeContextFilterStr", filter, "Constr", " and a.ifLeaf=1");
            foreach (string picked in new[] { salary, position })
            {
                Assert.Contains("OLAPKey='" + people[1] + "'", picked);
                Assert.DoesNotContain("OLAPKey='" + people[0] + "'", picked);
            }
        }

        [Fact]
        public void UnionPickersShowNamesWithMarkupAsText()
        {
            string sol = new Random().Next(100000, 999999).ToString();
            long person = Db.AddAgent("O'Neil <R&D>", Db.Unique("E"), null, null, null);
            Db.Exec("insert into SalaryTo(RoleID,TypeID,SalaryToID) values ('1',@s,@k)", "@s", sol, "@k", person);
            string salary = Db.PelveDor("GetSimpleDimJsonTreeforsalaryeditpropertyUnion", "RoleID", "1", "sendID", sol, "getType", "Leaf", "ColumnName", "AgentKey", "sendPara", "O'Neil");
            string position = Db.PelveDor("GetSimpleDimJsonTreeforpositioneditpropertyUnion", "RoleID", "1", "SearchValue", "Agent", "sendPara", "O'Neil", "Constr", " and a.ifLeaf=1");
            foreach (string picked in new[] { salary, position })
            {
                // Each special character is expected to be encoded: ' as &#39;, < as &lt;, & as
                // &amp; and > as &gt;. The searched text is echoed the same way in a SendPara
                // attribute.
                Assert.Contains(">O&#39;Neil &lt;R&amp;D&gt;</span>", picked);
                Assert.Contains("SendPara='O&#39;Neil'", picked);
            }
        }
    }
}
