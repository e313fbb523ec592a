/*
 * Exercises the agent-tree helpers on a tree seeded under node 2: department d holds group s and
 * leaf p1, and s holds leaf p2. Every call runs over web.cnOKcon, which the using block opens and
 * disposes.
 */
using System;
using System.Data;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>DLLforSatisfyWeb hierarchy helpers on the agent tree: leaves only, the root, ancestor test read from the table, search condition (the pages' descendant lists are in PelveDorLookupTests).</summary>
    public class HierarchyTests
    {
        [Fact]
        public void LeafDescendantsTheRootAncestorsAndSearchCondition()
        {
            long d = Kpi.Agent(Db.Unique("部"), 2, false), s = Kpi.Agent(Db.Unique("组"), d, false), p1 = Kpi.Agent(Db.Unique("甲"), d, true), p2 = Kpi.Agent(Db.Unique("乙"), s, true);
            DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            using (web.cnOKcon = Db.Open())
            {
                // With flag "1", only leaves are listed, quoted and comma-joined, so group s is
                // left out while its leaf p2 is kept.
                Assert.Equal(string.Format("'{0}','{1}'", p1, p2), web.GetChildsbyFatherID("Agent", d.ToString(), "1"));
                Assert.Equal("2", web.GetChildsbyFatherID("Agent", "2", ""));
                // isAnce gives "1" for an ancestor at any depth (d over p2, through s) and "0"
                // across branches (s and p1).
                Assert.Equal("1", web.isAnce("Agent", web.cnOKcon, d.ToString(), p2.ToString(), null));
                Assert.Equal("0", web.isAnce("Agent", web.cnOKcon, s.ToString(), p1.ToString(), null));
                string where = "", cols = "", sub = "", contrast = "";
                // Conditions are '~'-separated column?operator?value triples. PositionKey is an
                // attribute column by the "PositionKey|1|6|1" entry, so it takes alias b (d in the
                // sub query) and the others take a (c). "in" becomes a quoted list, "like" wraps
                // the value in %, and the contrast string moves the date back a year, from
                // 2024-3-1 to 2023-3-1.
                web.getSearchConditionStr("Dim", "Complex", "Agent", new System.Collections.ArrayList { "PositionKey|1|6|1" }, null,
                    "PositionKey?in?3,4~MainDemoName?like?王~StartTime?>=?2024-3-1", "", "1", ref where, ref cols, ref sub, ref contrast);
                Assert.Equal("b.PositionKey in ('3','4') and a.MainDemoName like '%王%' and a.StartTime>='2024-3-1'", where);
                Assert.Equal("d.PositionKey in ('3','4') and c.MainDemoName like '%王%' and c.StartTime>='2024-3-1'", sub);
                Assert.Equal("b.PositionKey in ('3','4') and a.MainDemoName like '%王%' and a.StartTime>='2023-3-1'", contrast);
            }
        }
    }
}
