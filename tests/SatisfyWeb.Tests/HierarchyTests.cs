using System;
using System.Data;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>DLLforSatisfyWeb hierarchy helpers on the agent tree: descendants, departments, ancestor test, search condition.</summary>
    public class HierarchyTests
    {
        static long Agent(string name, long father, bool leaf)
        {
            return Convert.ToInt64(Db.Scalar("insert into OLAPAgentDim(RoleID,MainDemoName,FatherKey,ifLeaf,IfDel) values ('1',@n,@f,@l,0);select SCOPE_IDENTITY()", "@n", name, "@f", father, "@l", leaf ? 1 : 0));
        }

        [Fact]
        public void DescendantsDepartmentsAndAncestors()
        {
            long d = Agent(Db.Unique("部"), 2, false), s = Agent(Db.Unique("组"), d, false), p1 = Agent(Db.Unique("甲"), d, true), p2 = Agent(Db.Unique("乙"), s, true);
            DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            using (web.cnOKcon = Db.Open())
            {
                Assert.Equal(string.Format("'{0}','{1}','{2}','{3}'", d, s, p1, p2), web.GetChildsbyFatherID("Agent", d.ToString()));
                Assert.Equal(string.Format("'{0}','{1}'", p1, p2), web.GetChildsbyFatherID("Agent", d.ToString(), "1"));
                Assert.Equal(string.Format("'{0}','{1}'", d, s), web.GetChildsbyFatherIDNoLeaf("Agent", d.ToString(), ""));
                Assert.Equal("2", web.GetChildsbyFatherID("Agent", "2", ""));
                Assert.Equal("1", web.isAnce("Agent", web.cnOKcon, d.ToString(), p2.ToString(), null));
                Assert.Equal("0", web.isAnce("Agent", web.cnOKcon, s.ToString(), p1.ToString(), null));
                string where = "", cols = "", sub = "", contrast = "";
                web.getSearchConditionStr("Dim", "Complex", "Agent", new System.Collections.ArrayList { "PositionKey|1|6|1" }, null,
                    "PositionKey?in?3,4~MainDemoName?like?王~StartTime?>=?2024-3-1", "", "1", ref where, ref cols, ref sub, ref contrast);
                Assert.Equal("b.PositionKey in ('3','4') and a.MainDemoName like '%王%' and a.StartTime>='2024-3-1'", where);
                Assert.Equal("d.PositionKey in ('3','4') and c.MainDemoName like '%王%' and c.StartTime>='2024-3-1'", sub);
                Assert.Equal("b.PositionKey in ('3','4') and a.MainDemoName like '%王%' and a.StartTime>='2023-3-1'", contrast);
            }
        }
    }
}
