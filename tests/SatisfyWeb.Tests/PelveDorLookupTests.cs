/*
 * Seeds agent trees, dimension and cube definitions, plan bills, orders and reports through SQL,
 * then calls look-up handlers of the PelveDor page by name with name/value argument pairs and
 * checks their plain or JSON answers against what those rows imply. The Agent helper builds the
 * department and person rows that the first two tests use. Json turns flat JSON string arrays into
 * arrays. Sorted puts comma key lists in numeric order so that handler output order does not
 * matter. The tests share no fields; each reads only the rows it inserted, or the fallbacks for
 * keys it never inserted.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>PelveDor.aspx over HTTP, issue 8 job group J4: look-ups (JSON / plain values) on seeded rows.</summary>
    public class PelveDorLookupTests
    {
        /// <summary>
        /// Only a flat JSON array of strings deserializes here; any other shape makes
        /// JavaScriptSerializer throw, so the handlers checked through this helper must answer a
        /// string array.
        /// </summary>
        static string[] Json(string json)
        {
            return new JavaScriptSerializer().Deserialize<string[]>(json);
        }

        /// <summary>
        /// Orders the keys numerically so lists can be compared as sets, e.g. "12,3,7" becomes
        /// "3,7,12". Every item must parse as a long, so an empty string or a trailing comma throws
        /// FormatException instead of comparing.
        /// </summary>
        static string Sorted(string commaList)
        {
            return string.Join(",", commaList.Split(',').OrderBy(k => long.Parse(k)));
        }

        /// <summary>A member of the agent tree (department when position is null) with Mobile name+"-m"; people get an attribute row.</summary>
        static long Agent(string name, long father, string fatherName, string position, string passKey = null)
        {
            // The row gets ifLeaf 1 only for people (a position is given) and 0 for departments,
            // with Level 3, RegionKey 3 / RegionKeyValue 上海, Mobile name+"-m" and Email built from
            // the name. SCOPE_IDENTITY returns the new OLAPKey, which is the member's key
            // everywhere below.
            long k = Convert.ToInt64(Db.Scalar("insert into OLAPAgentDim(RoleID,MainDemoName,FatherKey,FatherKeyValue,ifLeaf,Level,IfDel,SourceKey,Mobile,Email,RegionKey,RegionKeyValue,PassKey)" +
                " values ('1',@n,@f,@fn,@l,3,0,@s,@m,@e,3,'上海',@p);select SCOPE_IDENTITY()",
                "@n", name, "@f", father, "@fn", fatherName, "@l", position == null ? 0 : 1, "@s", Db.Unique("E"), "@m", name + "-m", "@e", name + "@x.com", "@p", passKey));
            // Only people get an attribute row, keyed by the new OLAPKey, with PositionKey 7 and
            // the position text; later assertions read the 7 back as field 19 and the text from
            // GetAttriValuesJson.
            if (position != null)
                Db.Exec("insert into OLAPAgentAttriDim(OLAPKey,RoleID,IfDel,ifEnterKey,ifLeaveKey,PositionKey,PositionKeyValue) values (@k,'1',0,2,1,7,@v)", "@k", k, "@v", position);
            return k;
        }

        [Fact]
        public void J4PeopleLookupsFollowTheAgentTree()
        {
            string dn = Db.Unique("部"), plan = Db.Unique("P");
            // The tree has dept under key 2 and team under dept.
            long dept = Agent(dn, 2, "全部", null), team = Agent("组" + dn, dept, dn, null);
            // zhang and li sit directly under dept and wang under team, two levels below dept;
            // only li has a PassKey, the SetPassword form of "pw9".
            long zhang = Agent("张" + dn, dept, dn, "经理"), li = Agent("李" + dn, dept, dn, "专员", new DLLforSatisfyWeb.DLLforSatisfyWeb().SetPassword("pw9")), wang = Agent("王" + dn, team, "组" + dn, "专员");

            // The list includes dept itself and wang from the second level. So
            // GetChildsbyFatherIDs and GetDimStr are expected to give the father plus descendants
            // at any depth.
            string all = Sorted(dept + "," + team + "," + zhang + "," + li + "," + wang);
            Assert.Equal(all, Sorted(Db.PelveDor("GetChildsbyFatherIDs", "DimName", "Agent", "FatherKey", dept)));
            Assert.Equal(all, Sorted(Db.PelveDor("GetDimStr", "Namekey", "Agent", "FatherKey", dept)));
            // GetStrucStr is expected to keep only department nodes: dept and team, none of the
            // three people.
            Assert.Equal(Sorted(dept + "," + team), Sorted(Db.PelveDor("GetStrucStr", "Namekey", "Agent", "FatherKey", dept)));
            // "1" because one of the listed fathers, dept, is li's father.
            Assert.Equal("1", Db.PelveDor("GetIfAnce", "RoleID", "1", "NameKey", "Agent", "FatherKeystr", team + "," + dept, "childKey", li));
            // team alone is not above li, so the answer is "0".
            Assert.Equal("0", Db.PelveDor("GetIfAnce", "RoleID", "1", "NameKey", "Agent", "FatherKeystr", team, "childKey", li));

            // The expected '|' fields are name, an empty field, mobile, email, an empty field,
            // department name and position.
            Assert.Equal("张" + dn + "||张" + dn + "-m|张" + dn + "@x.com||" + dn + "|经理", Db.PelveDor("GetPersonInfo", "userid", zhang));
            // Only people directly under dept are expected: wang, under team, and the two
            // departments are left out.
            string[] staff = Json(Db.PelveDor("GetChildUserDimJson", "RoleID", "1", "FatherKey", dept));
            // The order is asserted exactly: zhang, inserted first, before li.
            Assert.Equal(new[] { zhang + "|张" + dn, li + "|李" + dn }, staff.Select(r => string.Join("|", r.Split('|').Take(2))).ToArray());
            // Field 24 is PassKey; zhang's null PassKey is expected as an empty string.
            Assert.Equal(new[] { "", new DLLforSatisfyWeb.DLLforSatisfyWeb().SetPassword("pw9") }, staff.Select(r => r.Split('|')[24]).ToArray());   // stored form, as for one person
            string[] single = Json(Db.PelveDor("GetChildUserSingleDimJson", "RoleID", "1", "OLAPKey", li));
            Assert.Equal(new DLLforSatisfyWeb.DLLforSatisfyWeb().SetPassword("pw9"), single.Single().Split('|')[24]);   // stored form
            // Field 19 carries the PositionKey 7 written by the attribute insert.
            Assert.Equal("7", single[0].Split('|')[19]);

            string attriKey = Db.PelveDor("GetAttriKeyJson", "SearchValue", wang, "NameKey", "Agent");
            // The expected answer is the attribute key, then the father's name, then the position
            // text, all comma-joined; for wang the father is "组"+dn.
            Assert.Equal(attriKey + ",组" + dn + ",专员", Db.PelveDor("GetAttriValuesJson", "SearchValue", wang, "NameKey", "Agent"));

            // Three role-1 bills share the plan key in support4. The role-2 bill for li below must
            // be filtered out by RoleID.
            foreach (long p in new[] { zhang, li, wang })
                Db.Exec("insert into TrainingPlanFactBill(RoleID,AgentKey,Script,support4) values ('1',@a,@s,@p)", "@a", p, "@s", "课" + p, "@p", plan);
            Db.Exec("insert into TrainingPlanFactBill(RoleID,AgentKey,Script,support4) values ('2',@a,'其他角色',@p)", "@a", li, "@p", plan);
            string[] args = { "RoleID", "1", "TargetTable", "TrainingPlanFactBill", "TargetColumn", "support4", "SearchValue", plan, "CubeStr", "AgentKey,Script" };
            // Father key 2 covers the whole tree, so all three role-1 rows are counted and the
            // role-2 row is not: 3.
            Assert.Equal(3, Json(Db.PelveDor("GetCubeContextFreeJson", args.Concat(new[] { "ContextFilterStr", "", "FatherKeySelectStr", "2" }).ToArray())).Length);
            // Selecting team keeps only wang's bill. Each item is the CubeStr columns joined with
            // '|'.
            Assert.Equal(new[] { wang + "|课" + wang }, Json(Db.PelveDor("GetCubeContextFreeJson", args.Concat(new[] { "ContextFilterStr", "", "FatherKeySelectStr", team.ToString() }).ToArray())));
            // no right-tree selection: the role and the left-tree condition still hold
            Assert.Equal(new[] { li + "|课" + li }, Json(Db.PelveDor("GetCubeContextFreeJson", args.Concat(new[] { "ContextFilterStr", "AgentKey=" + li, "FatherKeySelectStr", "" }).ToArray())));
        }

        [Fact]
        public void J4ValueLookupsReadTheDefinedColumnsOfOneRow()
        {
            // A random six-digit id is used as DimSolutionID. sol+"1" has seven digits, so it
            // names a solution with no definition rows in these tests.
            string dn = Db.Unique("部"), sol = new Random().Next(100000, 999999).ToString();
            long dept = Agent(dn, 2, "全部", null), zhang = Agent("张" + dn, dept, dn, "经理"), li = Agent("李" + dn, dept, dn, "专员");
            // Three definitions: OLAPKey with control 1 and RegionKey with control 6 from the main
            // table, and PositionKey with control 6 from the attribute table (fromAttri 1). The
            // expected answer pairs only the control-6 columns with their …Value partners.
            foreach (string[] d in new[] { new[] { "OLAPKey", "1", "0" }, new[] { "RegionKey", "6", "0" }, new[] { "PositionKey", "6", "1" } })
                Db.Exec("insert into DimDefination(RoleID,NameKey,SQLColumnName,ControlNameStr,fromAttri,DimSolutionID) values ('1','Agent',@c,@t,@a,@d)", "@c", d[0], "@t", d[1], "@a", d[2], "@d", sol);
            // Agent complex dimension: main-table (a) and attribute (b) columns, with their …Value partners (jobs.md §7 item 4)
            Assert.Equal(new[] { "OLAPKey~" + li, "RegionKey~3", "RegionKeyValue~上海", "PositionKey~7", "PositionKeyValue~专员" },
                Json(Db.PelveDor("GetValueJson", "SearchValue", li, "FromWhere", "", "GetValueStr", "a:OLAPKey,b:RegionKey,c:PositionKey", "SelectColumn", "OLAPKey", "fatherstatus", "", "ifDel", "0", "DimsolutionID", sol, "filstr", dept + ":x")));
            // no definition row for OLAPKey: read from the main table, with its name
            Assert.Equal(new[] { "OLAPKey~" + li, "MainDemoName~李" + dn },
                Json(Db.PelveDor("GetValueJson", "SearchValue", li, "FromWhere", "", "GetValueStr", "a:OLAPKey,a:MainDemoName", "SelectColumn", "OLAPKey", "fatherstatus", "", "ifDel", "0", "DimsolutionID", sol + "1", "filstr", "")));
            // a requested column whose name is part of another one is still read
            foreach (string dimType in new[] { "Simple", "Complex" })
                Assert.Equal(new[] { "RegionKeyValue~上海", "RegionKey~3" },
                    Json(Db.PelveDor("GetValueJson", "SearchValue", li, "FromWhere", "Dim", "NameKey", "Agent", "DimType", dimType, "GetValueStr", "a:RegionKeyValue,a:RegionKey", "SelectColumn", "OLAPKey", "fatherstatus", "", "ifDel", "0", "DimsolutionID", sol + "1", "filstr", "")));
            // In the Complex type the ":1" suffix takes PositionKeyValue from the attribute row
            // and ":0" takes columns from the main table. The answer is an object literal in the
            // order requested.
            Assert.Equal("{MainDemoName:'张" + dn + "',PositionKeyValue:'经理',Mobile:'张" + dn + "-m'}",
                Db.PelveDor("GetManyValuesByDimSingleJson", "OLAPKey", zhang, "NameKey", "Agent", "DimType", "Complex", "TargetColumn", "MainDemoName:0,PositionKeyValue:1,Mobile:0"));
            // The empty items made by ",," and the trailing comma are expected to be skipped,
            // leaving two pairs.
            Assert.Equal("{MainDemoName:'张" + dn + "',Mobile:'张" + dn + "-m'}",
                Db.PelveDor("GetManyValuesByDimSingleJson", "OLAPKey", zhang, "NameKey", "Agent", "DimType", "Simple", "TargetColumn", "MainDemoName:0,,Mobile:0,"));
            // The row is found by InputName=InputValue in TableName, narrowed by WhereCondition;
            // li is a leaf, so ifLeaf=1 keeps him.
            Assert.Equal("{MainDemoName:'李" + dn + "',Email:'李" + dn + "@x.com'}",
                Db.PelveDor("GetManyValuesByItemSingleJson", "InputName", "OLAPKey", "InputValue", li, "TableName", "OLAPAgentDim", "OutPutName", "MainDemoName,Email", "WhereCondition", "ifLeaf=1", "Para", "^"));
            // A single OutPutName gives the bare value with no braces.
            Assert.Equal("李" + dn + "-m", Db.PelveDor("GetNameValuesJson", "InputName", "OLAPKey", "InputValue", li, "TableName", "OLAPAgentDim", "OutPutName", "Mobile", "WhereCondition", "ifDel=0"));
            // The look-up finds children of dept with ifLeaf=1, i.e. zhang and li. Each item is
            // Prex, then the OutPutName columns joined by Para: "#"+key+"~"+name.
            string[] many = { "Prex", "#", "InputName", "FatherKey", "InputValue", dept.ToString(), "TableName", "OLAPAgentDim", "OutPutName", "OLAPKey,MainDemoName", "WhereCondition", "ifLeaf=1", "Para", "~",
                "DimType", "Simple", "NameKey", "Agent", "SpecialCube", "" };
            Assert.Equal(new[] { "#" + zhang + "~张" + dn, "#" + li + "~李" + dn }, Json(Db.PelveDor("GetManyValuesJson", many.Concat(new[] { "FromWhere", "", "SearchConditionStr", "" }).ToArray())));
            // With FromWhere Dim, the SearchConditionStr "MainDemoName?=?name" (with "?=?" as the
            // operator) narrows the two people to li.
            Assert.Equal(new[] { "#" + li + "~李" + dn }, Json(Db.PelveDor("GetManyValuesJson", many.Concat(new[] { "FromWhere", "Dim", "SearchConditionStr", "MainDemoName?=?李" + dn }).ToArray())));

            // cube: <X>Bill joined to OAOrderFactBill, matched on the order (b) or on the bill itself ("frommain")
            string oa = Db.Unique("OA"), src = Db.Unique("B");
            // Cube definitions for CubeTrainingPlanFact under solution oa: AgentKey with control 6
            // and Script with control 1. As with dimensions, only the control-6 column is expected
            // with its …Value partner.
            foreach (string[] d in new[] { new[] { "AgentKey", "6" }, new[] { "Script", "1" } })
                Db.Exec("insert into CubeDefination(RoleID,CubeID,OASolutionKey,SQLColumnName,ControlNameStr,DimSolutionID,isTemplate) values ('1','CubeTrainingPlanFact',@o,@c,@t,0,0)", "@o", oa, "@c", d[0], "@t", d[1]);
            // One order, and two bills pointing at it through OAOrderNum; zhang's bill carries
            // SourceKey src and li's has an empty one.
            long order = Convert.ToInt64(Db.Scalar("insert into OAOrderFactBill(RoleID,OASolutionKey,FullOrderNum) values ('1',@o,'PX1');select SCOPE_IDENTITY()", "@o", oa));
            Db.Exec("insert into TrainingPlanFactBill(RoleID,OAOrderNum,AgentKey,AgentKeyValue,Script,SourceKey) values ('1',@n,@a,'张','课一',@s)", "@n", order, "@a", zhang, "@s", src);
            Db.Exec("insert into TrainingPlanFactBill(RoleID,OAOrderNum,AgentKey,AgentKeyValue,Script,SourceKey) values ('1',@n,@a,'李','课二','')", "@n", order, "@a", li);
            string[] cube = { "FromWhere", "Cube", "GetValueStr", "a:AgentKey,b:Script,c:SourceKey", "NameKey", "CubeTrainingPlanFact", "OASolutionKey", oa, "ifDel", "0", "DimsolutionID", "" };
            // Searching by the order's TableID is expected to give only zhang's bill, the first
            // one. TableID here echoes the order key, not the bill's own key.
            Assert.Equal(new[] { "AgentKey~" + zhang, "AgentKeyValue~张", "Script~课一", "SourceKey~" + src, "TableID~" + order },
                Json(Db.PelveDor("GetValueJson", cube.Concat(new[] { "SearchValue", order.ToString(), "SelectColumn", "TableID", "fatherstatus", "" }).ToArray())));
            // With "frommain" the SourceKey src matches the bill itself. The expected answer
            // leaves out SourceKey although c:SourceKey is requested.
            Assert.Equal(new[] { "AgentKey~" + zhang, "AgentKeyValue~张", "Script~课一", "TableID~" + order },
                Json(Db.PelveDor("GetValueJson", cube.Concat(new[] { "SearchValue", src, "SelectColumn", "SourceKey", "fatherstatus", "frommain" }).ToArray())));
        }

        [Fact]
        public void J4DimensionListsAndDefinitionEnumerations()
        {
            string tag = Db.Unique("T");
            // Each member is a Position row named n+tag, with its level and IfDel flag, SourceKey
            // "S"+n+tag, TagValue tag and FastCode "fc".
            Func<string, long, int, int, int, long> member = (n, father, leaf, level, del) => Db.AddDim("Position", n + tag, father, leaf, "Level", level, "IfDel", del, "SourceKey", "S" + n + tag, "TagValue", tag, "FastCode", "fc");
            // top is at level 2 under key 2. a and b are live leaves, gone is a deleted leaf
            // (IfDel 1), and sub is a live non-leaf, all under top.
            long top = member("总部", 2, 0, 2, 0), a = member("甲", top, 1, 3, 0), b = member("乙", top, 1, 3, 0), gone = member("丙", top, 1, 3, 1), sub = member("分部", top, 0, 3, 0);
            string[] simple = Json(Db.PelveDor("GetSimpleDimJson", "RoleID", "1", "SearchValue", "Position"));
            // Except leaves nothing only if all four live members appear; other rows in the list
            // do not matter.
            Assert.Empty(new[] { top + "|总部" + tag, a + "|甲" + tag, b + "|乙" + tag, sub + "|分部" + tag }.Except(simple));
            Assert.DoesNotContain(gone + "|丙" + tag, simple);
            // No item may start with key 1.
            Assert.DoesNotContain(simple, r => r.StartsWith("1|"));
            // Only top has Level 2, so it is expected here and the level-3 leaf a is not.
            string[] level2 = Json(Db.PelveDor("GetFatherLevelDimJson", "RoleID", "1", "SearchValue", "Position"));
            Assert.Contains(top + "|总部" + tag, level2);
            Assert.DoesNotContain(a + "|甲" + tag, level2);
            // Only live leaves under top are expected: sub (non-leaf) and gone (deleted) are
            // excluded. Fields are key|name|SourceKey|TagValue.
            Assert.Equal(new[] { a + "|甲" + tag + "|S甲" + tag + "|" + tag, b + "|乙" + tag + "|S乙" + tag + "|" + tag },
                Json(Db.PelveDor("GetChild2LevelDimJson", "RoleID", "1", "SearchValue", "Position", "FatherKey", top)));
            // Fields are key|name|SourceKey|an empty field|FastCode|TagValue.
            Assert.Equal(new[] { b + "|乙" + tag + "|S乙" + tag + "||fc|" + tag }, Json(Db.PelveDor("GetChildSingleDimJson", "RoleID", "1", "SearchValue", "Position", "OLAPKey", b)));

            // code-name enumerations kept in the definitions (XMLDataCondition of column <SearchValue>Key)
            string dim = Db.Unique("D"), cubeId = Db.Unique("Cube");
            // XMLDataCondition holds code-name pairs separated by ';', and the name may contain
            // '&'. The row sits on column GradeKey, i.e. <SearchValue>Key for SearchValue "Grade".
            Db.Exec("insert into DimDefination(RoleID,NameKey,SQLColumnName,XMLDataCondition,DimSolutionID) values ('1',@n,'GradeKey','A-优;B-良 & 中',0)", "@n", dim);
            Db.Exec("insert into CubeDefination(RoleID,CubeID,SQLColumnName,XMLDataCondition,DimSolutionID,isTemplate) values ('1',@c,'LevelKey','1-高;2-中;3-低 & 无',0,0)", "@c", cubeId);
            // The placeholders are {0} the SearchValue, {1} the code, {2} the HTML-encoded name
            // and {3} the title's second part.
            string li = "<li><span style='cursor:pointer;' id ='OLAPKey{0}{1}' title='{0}:{3}' onclick='ClickshowDimbychose.apply(this)' class='file'>{2}</span></li>";
            // The title ends with the sqlcolumnname "g" as passed, and "&" in a name comes back as
            // &amp;.
            Assert.Equal(string.Format(li, "Grade", "A", "优", "g") + string.Format(li, "Grade", "B", "良 &amp; 中", "g"),
                Db.PelveDor("GetAttriDimJsonTree", "RoleID", "1", "SearchValue", "Grade", "fatherkey", dim, "sqlcolumnname", "g"));
            Assert.Equal(string.Format(li, "Level", "1", "高", "LevelKey") + string.Format(li, "Level", "2", "中", "LevelKey") + string.Format(li, "Level", "3", "低 &amp; 无", "LevelKey"),
                Db.PelveDor("GetAttriCubeJsonTree", "RoleID", "1", "SearchValue", "Level", "fatherkey", cubeId, "sqlcolumnname", "LevelKey"));
            // GetCubeStr2 gives the stored condition as it is, without encoding.
            Assert.Equal("1-高;2-中;3-低 & 无", Db.PelveDor("GetCubeStr2", "RoleID", "1", "SearchValue", "Level", "fatherkey", cubeId));

            long r1 = Convert.ToInt64(Db.Scalar("insert into ReportSeries(RoleID,ReportName,ReportSQLDB,ReportLink) values ('1','r1','select 1','/r/1');select SCOPE_IDENTITY()"));
            long r2 = Convert.ToInt64(Db.Scalar("insert into ReportSeries(RoleID,ReportName,ReportSQLDB,ReportLink) values ('1','r2','select 2','/r/2');select SCOPE_IDENTITY()"));
            // GetSQLStr reads ReportSQLDB of r2 and GetLinkStr reads ReportLink of r1, joined here
            // with '|' to check both in one assertion.
            Assert.Equal("select 2|/r/1", Db.PelveDor("GetSQLStr", "RoleID", "1", "InputValue", r2) + "|" + Db.PelveDor("GetLinkStr", "RoleID", "1", "InputValue", r1));
            Assert.Equal("", Db.PelveDor("GetSQLStr", "RoleID", "9", "InputValue", r2));   // another role's report
        }

        [Fact]
        public void UnknownPeopleAndEmptyKeysGiveTheFallbacksTheCodeSets()
        {
            // An unknown user gives an empty answer, not an error.
            Assert.Equal("", Db.PelveDor("GetPersonInfo", "userid", "987654321"));
            Assert.Equal("1,,", Db.PelveDor("GetAttriValuesJson", "SearchValue", "987654321", "NameKey", "Agent"));   // no attribute row: key "1"
            Assert.Equal("2", Db.PelveDor("GetChildsbyFatherIDs", "DimName", "Agent", "FatherKey", ""));   // no father: the "everything" key
            // With no father, GetDimStr is expected to be empty, while GetChildsbyFatherIDs above
            // falls back to "2".
            Assert.Equal("", Db.PelveDor("GetDimStr", "Namekey", "Agent", "FatherKey", ""));
        }
    }
}
