/*
 * Seeds CubeNameTrans and KPINameTransBill rows and checks the text CubeHelper.aspx returns for
 * three SearchInput values. These are the cube tree as HTML list items, the KPIs of one cube, and
 * a look-up by ETLFactMGName. Unique tree numbers, cube IDs and ETL names keep each test's rows
 * apart.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>CubeHelper.aspx over HTTP: cube tree, cube KPI list, CubeNameTrans look-up.</summary>
    public class CubeHelperPageTests
    {
        static string Cube(string searchInput, string searchValue)
        {
            return Db.Page("/CubeHelper/CubeHelper.aspx?SearchInput=" + Uri.EscapeDataString(searchInput) + "&SearchValue=" + Uri.EscapeDataString(searchValue));
        }

        static long AddCubeRow(string cubeID, string name, long father, int leaf, int order, string treeNum, string etl)
        {
            // Inserts one row and returns its identity from SCOPE_IDENTITY; a null etl is stored
            // as NULL.
            return Convert.ToInt64(Db.Scalar("insert into CubeNameTrans(RoleID,CubeID,MainDemoName,FatherKey,ifLeaf,ShowOrder,TreeNum,ETLFactMGName) values ('1',@c,@n,@f,@l,@o,@t,@e);select SCOPE_IDENTITY()",
                "@c", cubeID, "@n", name, "@f", father, "@l", leaf, "@o", order, "@t", treeNum, "@e", etl));
        }

        [Fact]
        public void CubeTreeListsFoldersWithTheirCubesInShowOrder()
        {
            string tree = Db.Unique("T");
            long f2 = AddCubeRow("", "人事", 0, 0, 2, tree, null);
            long f1 = AddCubeRow("CubeFolderA", "销售", 0, 0, 1, tree, null);
            AddCubeRow("CubeSalesB", "回款", f1, 1, 2, tree, null);
            AddCubeRow("CubeSalesA", "订单", f1, 1, 1, tree, null);
            // Folders and their files follow ShowOrder rather than insert order. A folder's span
            // id uses its CubeID, or its key when CubeID is empty, and a folder without files has
            // no inner list.
            Assert.Equal("<li><span id ='CubeTypeCubeFolderA' class='folder'>销售</span><ul>"
                + "<li><span style='cursor:pointer;'  id = 'CubeItemCubeSalesA-1' onclick='TemplateShowCube.apply(this)' class='file'>订单</span></li>"
                + "<li><span style='cursor:pointer;'  id = 'CubeItemCubeSalesB-1' onclick='TemplateShowCube.apply(this)' class='file'>回款</span></li></ul></li>"
                + "<li><span id ='CubeType" + f2 + "' class='folder'>人事</span></li>", Cube("cubetree", tree));
        }

        [Fact]
        public void CubeKpisListsTheKPIsOfTheCubesFactTable()
        {
            string cube = Db.Unique("CubeK");
            AddCubeRow(cube, "考勤", 0, 1, 1, "x", null);
            // The fact table name is the cube ID with Cube removed plus Bill; for example,
            // CubeK1a2b3c4d gives K1a2b3c4dBill.
            long k1 = Convert.ToInt64(Db.Scalar("insert into KPINameTransBill(RoleID,MainDemoName,FactTable) values ('1','出勤天数',@t);select SCOPE_IDENTITY()", "@t", cube.Replace("Cube", "") + "Bill"));
            long k2 = Convert.ToInt64(Db.Scalar("insert into KPINameTransBill(RoleID,MainDemoName,FactTable) values ('1','迟到次数',@t);select SCOPE_IDENTITY()", "@t", cube.Replace("Cube", "") + "Bill"));
            Db.Exec("insert into KPINameTransBill(RoleID,MainDemoName,FactTable) values ('1','别的','OtherBill')");
            Assert.Equal("[{编号:'" + k1 + "',指标名称:'出勤天数'},{编号:'" + k2 + "',指标名称:'迟到次数'}]", Cube("cubekpis", "CubeItem" + cube + "-1"));
            // A cube with no matching KPIs yields an empty array.
            Assert.Equal("[]", Cube("cubekpis", "CubeItem" + Db.Unique("CubeNone") + "-1"));
        }

        [Fact]
        public void LookupReturnsCubeNameTransRowsAndAnEmptyValueWritesNothing()
        {
            string etl = Db.Unique("MG");
            AddCubeRow("CubeL1", "甲", 0, 1, 1, "x", etl);
            AddCubeRow("CubeL2", "乙", 0, 1, 2, "x", etl);
            List<string> rows = new JavaScriptSerializer().Deserialize<List<string>>(Cube("ETLFactMGName", etl));
            // Each row is the CubeID and the ETL name joined by a bar, in ShowOrder.
            Assert.Equal(new[] { "CubeL1|" + etl, "CubeL2|" + etl }, rows.ToArray());
            // An empty value returns the page markup itself instead of rows.
            string page = Cube("ETLFactMGName", "");
            Assert.Contains("form1", page);
            Assert.DoesNotContain("CubeL1", page);
        }
    }
}
