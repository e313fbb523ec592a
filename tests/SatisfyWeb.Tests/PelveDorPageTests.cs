/*
 * Calls handlers of the PelveDor page, chosen by SearchInput, that build print-field strings,
 * paged JSON grids, XML tree grids and HTML <li> trees from seeded dimension members and
 * definitions. It checks exact output, HTML or XML encoding of names with markup, and that a bad
 * dimension name or an unknown handler is refused. The AddDim helper fixes IfDel and ShowOrder at
 * 0 and passes SourceKey, TagValue and Rate through as given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>PelveDor.aspx over HTTP (dispatcher SearchInput=&lt;handler&gt;): J1 definition strings, J2 grids, J3 trees.</summary>
    public class PelveDorPageTests
    {
        static long AddDim(string dim, string name, long father, int leaf, string sourceKey, string tag, string rate)
        {
            return Db.AddDim(dim, name, father, leaf, "IfDel", 0, "SourceKey", sourceKey, "TagValue", tag, "Rate", rate, "ShowOrder", 0);
        }

        [Fact]
        public void J1PrintTreeGivesTheShownFieldsWithTheirPrintFlag()
        {
            string sol = Db.Unique("S");
            // Amount is shown and printed (order 2), Remark is shown but not printed (order 1),
            // and Hidden is not shown.
            foreach (object[] f in new[] { new object[] { "Amount", 1, 1, 2 }, new object[] { "Remark", 1, 0, 1 }, new object[] { "Hidden", 0, 1, 3 } })
                Db.Exec("insert into CubeDefination(RoleID,CubeID,OASolutionKey,SQLColumnName,DimDemoName,ifShow,ifHide,ifPrint,showorder,DimSolutionID,isTemplate,SolutionRoleKey) values ('1','CubeOA',@s,@c,@c,@show,0,@p,@o,0,0,'r1')",
                    "@s", sol, "@c", f[0], "@show", f[1], "@p", f[2], "@o", f[3]);
            string[] rows = Db.PelveDor("GetCubeOAFactPrintTree", "solutionid", sol, "ifUseOAMainTable", "0").Split('#');
            // Hidden is dropped and the rows follow showorder: Remark (1) before Amount (2).
            Assert.Equal(new[] { "Remark", "Amount" }, rows.Select(r => r.Split('|')[0]).ToArray());
            Assert.All(rows, r => Assert.Equal(33, r.Split('|').Length));
            // Remark, with ifPrint 0, is expected to carry "1".
            Assert.Equal(new[] { "1", "0" }, rows.Select(r => r.Split('|')[8]).ToArray());   // field 9: 1 = not printed
            // Field 28 carries the SolutionRoleKey.
            Assert.Equal("r1", rows[0].Split('|')[27]);
        }

        [Fact]
        public void J2GridPagesAFilteredDimensionAndTreeGridListsOneLevel()
        {
            string tag = Db.Unique("P"), sol = new Random().Next(100000, 999999).ToString();
            // Two definitions for this solution: MainDemoName and TagValue, and only TagValue has
            // ifSumary 1, which makes the userdata total.
            Db.Exec("insert into DimDefination(RoleID,NameKey,SQLColumnName,DimDemoName,ControlNameStr,fromAttri,ifShow,ifSumary,showorder,DimSolutionID) values ('1','Position','MainDemoName','名称','1','0',1,0,1,@d)", "@d", sol);
            Db.Exec("insert into DimDefination(RoleID,NameKey,SQLColumnName,DimDemoName,ControlNameStr,fromAttri,ifShow,ifSumary,showorder,DimSolutionID) values ('1','Position','TagValue','人数','4','0',1,1,2,@d)", "@d", sol);
            // Three Positions carry Rate tag with TagValue 3, 4 and 5. The fourth member below has
            // another Rate and must not be counted.
            long a = AddDim("Position", "甲", 2, 1, "", "3", tag), b = AddDim("Position", "乙", 2, 1, "", "4", tag), c = AddDim("Position", "丙", 2, 1, "", "5", tag);
            AddDim("Position", "丁", 2, 1, "", "100", Db.Unique("other"));
            // Page 2 of size 2 over 3 records ordered by OLAPKey asc holds only the last one, c.
            string json = Db.PelveDor("GetChildFromDimJsonforEdit", "RoleID", "1", "PagerIndex", "2", "PagerNum", "2", "OrderName", "OLAPKey", "sord", "asc",
                "FromWhere", "Dim", "NameKey", "Position", "DimType", "Simple", "SearchConditionStr", "Rate?=?" + tag, "IfDel", "0", "DimsolutionID", sol);
            Dictionary<string, object> grid = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            Assert.Equal(3, Convert.ToInt32(grid["records"]));
            // total is the page count, ceil(3/2) = 2.
            Assert.Equal(2, Convert.ToInt32(grid["total"]));
            ArrayList rows = (ArrayList)grid["rows"];
            Assert.Single(rows);
            Dictionary<string, object> row = (Dictionary<string, object>)rows[0];
            Assert.Equal("1", row["id"].ToString());   // row number on the page
            // The cells follow the definitions: OLAPKey, then MainDemoName, then TagValue.
            Assert.Equal(new[] { c.ToString(), "丙", "5" }, ((ArrayList)row["cell"]).Cast<object>().Select(x => x.ToString()).ToArray());
            // The sum covers every filtered record, not just the page: 3+4+5 = 12.
            Assert.Equal("12", ((Dictionary<string, object>)grid["userdata"])["TagValue"].ToString());
            // no sort column given: the grid still pages
            Assert.Contains("\"records\":3", Db.PelveDor("GetChildFromDimJsonforEdit", "RoleID", "1", "PagerIndex", "1", "PagerNum", "2", "OrderName", "", "sord", "asc",
                "FromWhere", "Dim", "NameKey", "Position", "DimType", "Simple", "SearchConditionStr", "Rate?=?" + tag, "IfDel", "0", "DimsolutionID", sol));

            // Under top: two non-leaf members s1 and s2 and the leaf 门店.
            long top = AddDim("Region", "华东", 2, 0, "", "", ""), s1 = AddDim("Region", "上海", top, 0, "", "t", "r"), s2 = AddDim("Region", "杭州", top, 0, "", "", "");
            AddDim("Region", "门店", top, 1, "", "", "");
            Db.Exec("update OLAPRegionDim set Script='R&D <北>',TagValue='R&D' where OLAPKey=@k", "@k", s1);
            // One level under top is expected to give two rows, s1 and s2; the leaf is not
            // counted.
            string xml = Db.PelveDor("GetdimStruc", "RoleID", "1", "DimName", "Region", "nodeid", top.ToString(), "n_level", "1");
            // The third cell is the Script text, with '&' and '<', read back intact after XML
            // parsing.
            Assert.Equal("R&D <北>", XDocument.Parse(xml).Root.Element("row").Elements("cell").ElementAt(2).Value);
            long dept = Db.AddDim("Agent", Db.Unique("部"), 2, 0, "IfDel", 0), team = Db.AddDim("Agent", "组", dept, 0, "IfDel", 0, "Script", "R&D <北>", "TagValue", "R&D");
            string agentXml = Db.PelveDor("GetagentStruc", "RoleID", "1", "DimName", "Agent", "nodeid", dept.ToString(), "n_level", "1");
            Assert.Equal(new[] { team.ToString(), "组", "R&D <北>" }, XDocument.Parse(agentXml).Root.Element("row").Elements("cell").Take(3).Select(e => e.Value).ToArray());
            // The header, the counts and the CDATA-wrapped names are checked as exact text.
            Assert.StartsWith("<?xml version='1.0' encoding='utf-8'?>\n<rows><page>1</page><total>1</total><records>1</records><row><cell>" + s1 + "</cell><cell><![CDATA[上海]]></cell>", xml);
            Assert.Contains("<row><cell>" + s2 + "</cell><cell><![CDATA[杭州]]></cell>", xml);
            Assert.Equal(2, xml.Split(new[] { "<row>" }, StringSplitOptions.None).Length - 1);
            Assert.EndsWith("</rows>", xml);
        }

        [Fact]
        public void J3NormalFilteredAndUnionTrees()
        {
            // Under top: leaves shop (SourceKey x1) and shop2 (x2) and the non-leaf sub; rd is a
            // separate top-level member whose name has markup.
            long top = AddDim("Region", "华南", 2, 0, "", "", ""), shop = AddDim("Region", "A店", top, 1, "x1", "", ""), shop2 = AddDim("Region", "B店", top, 1, "x2", "", ""), sub = AddDim("Region", "广州", top, 0, "", "", "");
            long rd = AddDim("Region", "R&D <North>", 2, 0, "", "", "");
            // The placeholders are {0} key, {1} name, {2} filter column, {3} filter string, {4}
            // click handler and {5} CSS class.
            string li = "<li><span style='cursor:pointer;' Pre='p' id ='OLAPKeyRegion{0}' title='Region:RegionKey:Leaf:0:{2}:0:{3}' ConstrLeaf='' onclick='{4}.apply(this)' class='{5}'>{1}</span></li>";
            // Only sub, the non-leaf, gets ClickshowNoleaf and the folder class.
            Func<long, string, string, string, string> item = (k, n, fc, fs) => string.Format(li, k, n, fc, fs, k == sub ? "ClickshowNoleaf" : "ClickshowDim", k == sub ? "folder" : "file");
            string[] args = { "RoleID", "1", "SearchValue", "Region", "getType", "Leaf", "FatherKey", top.ToString(), "sqlcolumnname", "RegionKey", "FilterType", "0", "fromAttri", "0", "Pre", "p", "ConstrLeaf", "" };
            Assert.Equal(item(shop, "A店", "", "") + item(shop2, "B店", "", "") + item(sub, "广州", "", ""),
                Db.PelveDor("GetNormalDimJsonTree", args.Concat(new[] { "FilterColumn", "", "FilterStr", "" }).ToArray()));
            // "!x2" on SourceKey drops shop2. sub, with an empty SourceKey, stays.
            Assert.Equal(item(shop, "A店", "SourceKey", "!x2") + item(sub, "广州", "SourceKey", "!x2"),
                Db.PelveDor("GetNormalDimJsonTree", args.Concat(new[] { "FilterColumn", "SourceKey", "FilterStr", "!x2" }).ToArray()));

            // A NoLeaf union over top, shop, sub and rd.
            string union = Db.PelveDor("GetNormalDimUnionJsonTree", "RoleID", "1", "SearchValue", "Region", "getType", "NoLeaf", "DataType", "CurrentKey",
                "CurrentOrFatherKey", top + ":华南," + shop + ":A店," + sub + ":广州," + rd + ":R", "ColumnName", "RegionKey", "sendID", "7", "sendPara", "", "encodedContextFilterStr", "", "Constr", "", "ConstrLeaf", "");
            // It is expected to give 3 items: the leaf shop is left out, and the ids carry sendID
            // as "_7_".
            Assert.Equal(3, union.Split(new[] { "<li>" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("id ='OLAPKeyRegion_7_" + top + "'", union);
            Assert.Contains("id ='OLAPKeyRegion_7_" + sub + "'", union);
            Assert.DoesNotContain("_7_" + shop + "'", union);
            Assert.Contains("'>R&amp;D &lt;North&gt;</span>", union);

            string other = Db.Unique("乙");
            // A role-2 member, used to check that the edit tree follows RoleID.
            Db.Exec("insert into OLAPRegionDim(RoleID,MainDemoName,FatherKey,ifLeaf,IfDel,ShowOrder) values ('2',@n,2,1,0,0)", "@n", other);
            // The tree for role 2 has this member and not role 1's A店.
            string edit = Db.PelveDor("GetSimpleDimJsonTreeeditproperty", "RoleID", "2", "SearchValue", "Region", "sqlcolumnname", "RegionKey", "constr", "", "FilterType", "0", "FilterColumn", "", "fromAttri", "0", "FilterStr", "");
            Assert.Contains(">" + other + "</span>", edit);
            Assert.DoesNotContain(">A店</span>", edit);
        }

        [Fact]
        public void J3SimpleTreeListsTheMembersOfTheFilterValues()
        {
            string tag = Db.Unique("S");
            // Two members carry TagValue tag; the third has another value and is expected to be
            // left out.
            long rd = AddDim("Region", "R&D <North>" + tag, 2, 1, "", tag, ""), hz = AddDim("Region", "杭州" + tag, 2, 1, "", tag, "");
            AddDim("Region", "南京" + tag, 2, 1, "", Db.Unique("other"), "");
            string li = "<li><span style='cursor:pointer;' Pre='p' id ='OLAPKeyRegion{0}' title='Region:RegionKey' onclick='ClickshowDim.apply(this)' class='file'>{1}</span></li>";
            // The name with markup comes back HTML-encoded in the <li> text.
            Assert.Equal(string.Format(li, rd, "R&amp;D &lt;North&gt;" + tag) + string.Format(li, hz, "杭州" + tag), Db.PelveDor("GetSimpleDimJsonTree", "RoleID", "1", "SearchValue", "Region",
                "sqlcolumnname", "RegionKey", "constr", "", "FilterColumn", "TagValue", "FilterStr", tag, "Pre", "p"));
        }

        [Fact]
        public void J3TreesShowNamesWithMarkupAsText()
        {
            // The same name with markup is used for a Region folder and its leaf, an Agent member,
            // an agent and a cube field caption.
            string name = "R&D <North> " + Db.Unique("");
            long folder = AddDim("Region", name, 2, 0, "x", "", "");
            AddDim("Region", name, folder, 1, "x", "", "");
            long agent = Db.AddDim("Agent", name, 2, 0, "IfDel", 0);
            Db.AddAgent(name, "", "", "", "");
            string sol = Db.Unique("S");
            Db.Exec("insert into CubeDefination(RoleID,OASolutionKey,SQLColumnName,DimDemoName,ControlNameStr,XMLDataType,XMLData,XMLDataCondition,isTemplate,ifShow,showorder) values ('1',@s,'Boss',@n,'6','Dim','Agent','Leaf',0,1,1)", "@s", sol, "@n", name);
            // Pre and FilterStr carry an apostrophe; the check is that the raw "O'Neil" never
            // shows up in any tree.
            object[] args = { "RoleID", "1", "SearchValue", "Region", "getType", "Leaf", "FatherKey", "2", "AgentKeystr", folder + ":x", "FilterType", "0", "fromAttri", "0",
                "SearchValuestr", agent, "Pre", "O'Neil", "FilterStr", "O'Neil", "oasolutionkey", sol };
            foreach (string handler in new[] { "GetNormalDimJsonTree", "GetNormalDimJsonTreeeditproperty", "GetNormalDimJsonTree2", "GetNormalDimJsonTree33", "GetNormalDimJsonFilterTree",
                "GetNormalDimJsonFilterTreeeditproperty", "GetMultiDimJsonFilterTree", "GetNormalDimJsonTree44", "GetUserByNodeStrString", "GetSimpleDimJsonTreeforpositioneditproperty", "GetSimpleDimJsonTree2",
                "GetSimpleDimJsonTreeeditproperty", "GetSimpleDimJsonTreeforsalary", "GetSimpleDimJsonTreeforuserkeystr", "GetSimpleDimJsonTreeforsearch44", "GetSimpleDimJsonTreeforposition",
                "GetSimpleDimJsonTree22", "GetSimpleDimJsonTree3", "GetSimpleDimJsonTree33", "GetSimpleDimJsonTree4", "GetSimpleDimJsonTree44", "GetSimpleDimJsonTree5",
                "GetNormalDimJsonTree4", "GetNormalDimJsonTree3", "GetNormalDimJsonTree22", "GetNormalDimJsonTree5", "GetSimpleDimUnionJsonTree" })
            {
                string tree = Db.PelveDor(handler, args);
                // Each of these handlers must show the name as encoded text.
                Assert.Contains(">R&amp;D &lt;North&gt; ", tree);
                Assert.DoesNotContain("O'Neil", tree);
            }
        }

        [Fact]
        public void ABadDimensionNameIsRefused()
        {
            // The SysPara count is read before the request so the check below can show the table
            // was not changed.
            object paras = Db.Scalar("select count(*) from SysPara");
            using (HttpClient http = new HttpClient())
            {
                // The dimension name carries a second SQL statement after ';'. The page is
                // expected to answer 500 with "Invalid name" and to leave SysPara as it was.
                HttpResponseMessage r = http.GetAsync(Db.Url("/PelveDor/PelveDor.aspx?SearchInput=GetSimpleDimJson&RoleID=1&SearchValue=" + Uri.EscapeDataString("Agent;delete from SysPara;--"))).Result;
                Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
                Assert.Contains("Invalid name", r.Content.ReadAsStringAsync().Result);
                Assert.Equal(paras, Db.Scalar("select count(*) from SysPara"));
                // A SearchInput that names no handler gives 404.
                Assert.Equal(HttpStatusCode.NotFound, http.GetAsync(Db.Url("/PelveDor/PelveDor.aspx?SearchInput=getpointstr")).Result.StatusCode);
            }
        }
    }
}
