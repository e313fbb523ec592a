/*
 * Exercises three savers of OLAP dimension data against the Region and Agent dimensions and the
 * KPI bill table. DimIteming saves whole members, DimItemCelling saves single cells, and
 * DimStrucing saves tree nodes. Each test builds the item object, calls SaveSingle, and reads the
 * stored columns back with plain SQL. Several tests reuse one object across calls, relying on
 * SaveSingle to write the new key and switch updateTag from add to edit through the ref parameter.
 */
using System;
using System.Collections.Generic;
using SurveyModel;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>Issue 4, jobs 2-4: DimIteming, DimItemCelling and DimStrucing SaveSingle.</summary>
    public class DimTests
    {
        /// <summary>
        /// Builds a simple Region member that takes its column values from the given map; updateTag
        /// selects the action, and the add tests pass -1 as the key.
        /// </summary>
        static DimItem Region(string tag, long key, Dictionary<string, string> values)
        {
            return new DimItem { RoleID = "1", NameKey = "Region", DimType = "Simple", FromWhere = "Dim", updateTag = tag, OLAPKey = key, fromDimPropertyValue = values };
        }

        static object RegionValue(long key, string column)
        {
            // Db.Scalar returns null for a database NULL, which the EndTime checks rely on.
            return Db.Scalar("select " + column + " from OLAPRegionDim where OLAPKey=@k", "@k", key);
        }

        [Fact]
        public void DimItemingAddsEditsDeletesRecoversAndRemovesAMember()
        {
            string name = Db.Unique("华东");
            using (var cn = Db.Open())
            {
                DimItem fact = Region("add", -1, new Dictionary<string, string> { { "MainDemoName", name }, { "FatherKey", "2" } });
                new DimIteming().SaveSingle(cn, ref fact);
                long key = fact.OLAPKey;
                // After the insert, the same object carries the new key and is switched to edit,
                // so the next call updates the row.
                Assert.Equal("edit", fact.updateTag);
                Assert.Equal(name, RegionValue(key, "MainDemoName"));

                fact.fromDimPropertyValue = new Dictionary<string, string> { { "MainDemoName", name + "2" } };
                new DimIteming().SaveSingle(cn, ref fact);
                Assert.Equal(name + "2", RegionValue(key, "MainDemoName"));

                DimItem del = Region("del", key, null);
                new DimIteming().SaveSingle(cn, ref del);
                Assert.Equal(1, Convert.ToInt32(RegionValue(key, "IfDel")));
                // A soft delete sets IfDel to 1 and fills EndTime while keeping the row.
                Assert.NotNull(RegionValue(key, "EndTime"));

                DimItem recover = Region("recoverdel", key, null);
                new DimIteming().SaveSingle(cn, ref recover);
                Assert.Equal(0, Convert.ToInt32(RegionValue(key, "IfDel")));
                // recoverdel undoes both changes, leaving EndTime NULL.
                Assert.Null(RegionValue(key, "EndTime"));

                DimItem realdel = Region("realdel", key, null);
                new DimIteming().SaveSingle(cn, ref realdel);
                // realdel removes the row itself.
                Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from OLAPRegionDim where OLAPKey=@k", "@k", key)));
            }
        }

        [Fact]
        public void DimItemingTakesTheFastCodeFromGetNextRecorderNum()
        {
            using (var cn = Db.Open())
            {
                DimItem a = Region("add", -1, new Dictionary<string, string> { { "MainDemoName", Db.Unique("区") } });
                // Both adds share one FastCode default, yet their stored codes must differ, so a
                // code is produced per insert rather than copied.
                a.defaultValues = new Dictionary<string, string> { { "FastCode", "RG#4" } };
                DimItem b = Region("add", -1, new Dictionary<string, string> { { "MainDemoName", Db.Unique("区") } });
                b.defaultValues = a.defaultValues;
                new DimIteming().SaveSingle(cn, ref a);
                new DimIteming().SaveSingle(cn, ref b);
                string codeA = (string)RegionValue(a.OLAPKey, "FastCode"), codeB = (string)RegionValue(b.OLAPKey, "FastCode");
                Assert.False(string.IsNullOrEmpty(codeA));
                Assert.NotEqual(codeA, codeB);
            }
        }

        [Fact]
        public void DimItemingRefusesADuplicateName()
        {
            string name = Db.Unique("华南");
            using (var cn = Db.Open())
            {
                DimItem first = Region("add", -1, new Dictionary<string, string> { { "MainDemoName", name } });
                new DimIteming().SaveSingle(cn, ref first);
                DimItem second = Region("add", -1, new Dictionary<string, string> { { "MainDemoName", name } });
                // The check string is colon-separated; the returnkey built from it starts with -1
                // and carries its first and fourth parts, and no second row is written.
                second.CheckDunplicateStr = "MainDemoName:OLAPRegionDim:MainDemoName:名称:Dim";
                new DimIteming().SaveSingle(cn, ref second);
                Assert.Equal("-1:MainDemoName:名称", second.returnkey);
                Assert.Equal(1, Convert.ToInt32(Db.Scalar("select count(*) from OLAPRegionDim where MainDemoName=@n", "@n", name)));
            }
        }

        [Fact]
        public void DimItemingCubeaddeditInsertsOnceThenUpdatesTheSameBillRow()
        {
            string name = Db.Unique("指标");
            using (var cn = Db.Open())
            {
                // ifexistcheckStr is the condition used to look for an existing bill row; the
                // generated name keeps other runs from matching it.
                DimItem fact = new DimItem { RoleID = "1", CubeID = "CubeKPINameTrans", NameKey = "CubeKPINameTrans", FromWhere = "Cube", updateTag = "cubeaddedit",
                    ifexistcheckStr = "MainDemoName='" + name + "'", fromDimPropertyValue = new Dictionary<string, string> { { "MainDemoName", name }, { "Script", "a" } } };
                new DimIteming().SaveSingle(cn, ref fact);
                long id = fact.TableID;
                fact.updateTag = "cubeaddedit";
                fact.fromDimPropertyValue["Script"] = "b";
                new DimIteming().SaveSingle(cn, ref fact);
                // The second call finds the row by name and updates it, so the key stays the same
                // and only one row exists.
                Assert.Equal(id, fact.TableID);
                Assert.Equal("b", Db.Scalar("select Script from KPINameTransBill where MainDemoName=@n", "@n", name));
                Assert.Equal(1, Convert.ToInt32(Db.Scalar("select count(*) from KPINameTransBill where MainDemoName=@n", "@n", name)));
            }
        }

        [Fact]
        public void DimItemingNeverDeletesAgents975And475()
        {
            // Agents 975 and 475 are seeded when missing so that their protection can be checked
            // on a fresh database.
            foreach (long key in new long[] { 975, 475 })
                if (Convert.ToInt32(Db.Scalar("select count(*) from OLAPAgentDim where OLAPKey=@k", "@k", key)) == 0)
                    Db.Exec("insert into OLAPAgentDim(OLAPKey,RoleID,MainDemoName,FatherKey,ifLeaf,IfDel) values (@k,'1','内置',2,1,0)", "@k", key);
            using (var cn = Db.Open())
                foreach (string tag in new[] { "del", "realdel" })
                {
                    // Both a soft and a hard delete are tried on each key through one reused
                    // object.
                    DimItem fact = new DimItem { RoleID = "1", NameKey = "Agent", DimType = "Complex", FromWhere = "Dim", updateTag = tag, OLAPKey = 975 };
                    new DimIteming().SaveSingle(cn, ref fact);
                    fact.OLAPKey = 475;
                    new DimIteming().SaveSingle(cn, ref fact);
                }
            // Neither row is marked deleted, and both still exist.
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("select sum(IfDel) from OLAPAgentDim where OLAPKey in (975,475)")));
            Assert.Equal(2, Convert.ToInt32(Db.Scalar("select count(*) from OLAPAgentDim where OLAPKey in (975,475)")));
        }

        [Fact]
        public void DimItemCellingEditsOneCell()
        {
            // AddDim writes the member with IfDel 0 and Script old, giving a cell to change.
            long key = Db.AddDim("Region", Db.Unique("区"), 2, 1, "IfDel", 0, "Script", "old");
            DimItemCell cell = new DimItemCell { RoleID = "1", NameKey = "Region", DimType = "Simple", FromWhere = "Dim", updateTag = "edit", OLAPKey = key,
                fromDimPropertyValue = new Dictionary<string, string> { { "Script", "new" } } };
            // Only Script is supplied, so the edit touches that one cell.
            new DimItemCelling().SaveSingle(ref cell);
            Assert.Equal("new", RegionValue(key, "Script"));
        }

        [Fact]
        public void DeletingAComplexMemberWithoutAttributeValuesClosesItsAttributeRow()
        {
            long a = Db.AddDim("Region", Db.Unique("区"), 2, 1, "IfDel", 0), b = Db.AddDim("Region", Db.Unique("区"), 2, 1, "IfDel", 0);
            // Each member gets an attribute row with IfDel 0 and ifLeaveKey 1, a sum of 1.
            foreach (long k in new[] { a, b })
                Db.Exec("insert into OLAPRegionAttriDim(OLAPKey,RoleID,IfDel,ifLeaveKey) values (@k,'1',0,1)", "@k", k);
            // Member a is deleted through DimItemCelling with no property values at all.
            DimItemCell cell = new DimItemCell { RoleID = "1", NameKey = "Region", DimType = "Complex", FromWhere = "Dim", updateTag = "edit", OLAPKey = a, ifDel = 1 };
            new DimItemCelling().SaveSingle(ref cell);
            // Member b is deleted through DimIteming, again with no property values; only this
            // path sets ETLDatafilled.
            DimItem item = new DimItem { RoleID = "1", NameKey = "Region", DimType = "Complex", FromWhere = "Dim", updateTag = "edit", OLAPKey = b, ifDel = 1, ETLDatafilled = "1" };
            using (var cn = Db.Open())
                new DimIteming().SaveSingle(cn, ref item);
            // Both paths must change the attribute row so that IfDel + ifLeaveKey reaches 3; only
            // the sum is checked.
            foreach (long k in new[] { a, b })
                Assert.Equal(3, Convert.ToInt32(Db.Scalar("select IfDel+ifLeaveKey from OLAPRegionAttriDim where OLAPKey=@k", "@k", k)));
        }

        [Fact]
        public void DimStrucingAddsEditsAndDeletesANodeWithItsDescendants()
        {
            using (var cn = Db.Open())
            {
                // A top node under root key 2; after saving, it carries its new key and is
                // switched to edit.
                DimStruc top = new DimStruc { RoleID = "1", TargetTable = "OLAPRegionDim", DimType = "Simple", MainDemoName = Db.Unique("省"), FatherKey = 2, FatherKeyValue = "全部", Level = 2, updateTag = "add" };
                new DimStrucing().SaveSingle(cn, ref top);
                Assert.Equal("edit", top.updateTag);
                DimStruc child = new DimStruc { RoleID = "1", TargetTable = "OLAPRegionDim", DimType = "Simple", MainDemoName = Db.Unique("市"), FatherKey = top.OLAPKey, Level = 3, ifLeaf = 1, updateTag = "add" };
                new DimStrucing().SaveSingle(cn, ref child);
                // InputType TagValue stores InputValue in the TagValue column of the new row.
                DimStruc grandchild = new DimStruc { RoleID = "1", TargetTable = "OLAPRegionDim", DimType = "Simple", MainDemoName = Db.Unique("县"), FatherKey = child.OLAPKey, Level = 4, ifLeaf = 1, InputType = "TagValue", InputValue = "TV9", updateTag = "add" };
                new DimStrucing().SaveSingle(cn, ref grandchild);
                Assert.Equal(top.OLAPKey, Convert.ToInt64(RegionValue(child.OLAPKey, "FatherKey")));
                Assert.Equal("1", RegionValue(grandchild.OLAPKey, "RoleID"));
                Assert.Equal("TV9", RegionValue(grandchild.OLAPKey, "TagValue"));

                top.MainDemoName = top.MainDemoName + "2";
                // A second save of the same object updates the name in place.
                new DimStrucing().SaveSingle(cn, ref top);
                Assert.Equal(top.MainDemoName, RegionValue(top.OLAPKey, "MainDemoName"));

                top.updateTag = "del";
                // Deleting the top node also marks its child and grandchild as deleted.
                new DimStrucing().SaveSingle(cn, ref top);
                foreach (long k in new[] { top.OLAPKey, child.OLAPKey, grandchild.OLAPKey })
                    Assert.Equal(1, Convert.ToInt32(RegionValue(k, "IfDel")));
            }
        }
    }
}
