/*
 * Builds one page of grid data as a JSON string from column definitions stored in database tables.
 * The source is a dimension table (FromWhere "Dim"), a cube bill or template table ("Cube"), or
 * the WorkForm table. GetChildFromDimJsonforEdit first walks the definition entries to build a
 * SELECT column list and a running column count. It also records lists of result positions that
 * mark time, KPI, percentage, marker and row-change columns, and computes column totals and label
 * cells. It then counts the matching rows, works out page totals, and fetches the page with a TOP
 * n query that skips earlier rows through NOT IN (TOP k ...) under the same ordering. Rows stream
 * from one connection while the other serves per-row contrast lookups and the later leaver query,
 * each cell passes through getpointstr, and totals, labels and "~"-joined markers go into userdata
 * before JavaScriptSerializer returns the JQGrid object as text.
 */
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Collections;
using System.Text.RegularExpressions;
using DLLforSatisfyWeb;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// Returns the serialized JQGrid for page PagerIndex, which is 1-based since page 1 skips
        /// zero rows, holding PagerNum rows. FromWhere picks the source family, DimType the
        /// dimension layout, SpecialCube the cube variant and IfDel the deleted-flag value for
        /// dimensions. A non-empty byRandom switches to randomly ordered rows, with RandomNum as
        /// the record count. ChangeRowSearchKey and ChangeRowSearchKeyValue name a column and a
        /// value whose matching row ids come back in userdata. Errors in the page query and row
        /// loop are rethrown with the command text in front; errors in the earlier count and sum
        /// queries pass out unchanged.
        /// </summary>
        protected string GetChildFromDimJsonforEdit(string RoleID, short PagerIndex, short PagerNum, string OrderName,
            string sord, string FromWhere, string NameKey, string CubeID, string DimType, string SearchConditionStr, string IfDel, string DimsolutionID, string SpecialCube,
            string ChangeRowSearchKey, string ChangeRowSearchKeyValue, string isTemplate, string OASolutionKey, string OAOrderNum,
            string Passed, string ShowTable, string CurrentContrastType, string byRandom, string RandomNum, string ifUseOAMainTable,
            string OAMainOrderNum, string SearchTimeType, string SearchTimeStart)
        {
            // Only the Complex dimension branch fills this. It holds the sort column under the
            // inner paging query's aliases c or d, matching the a or b prefix that OrderName gets
            // for the outer query.
            string complexOrderName = "";//复杂维度才用,排序的对象
            // Number of rows on earlier pages, which the NOT IN subquery skips; page 3 with
            // PagerNum 20 gives (3-1)*20 = 40.
            int trirows = 0;
            // Row count from the count query, or RandomNum in random mode; it is returned as
            // grid.records and used to work out total.
            int records = 0;
            // Page count, the rounded-up quotient of records by PagerNum; returned as grid.total.
            int total = 0;
            // Counts the columns placed in rowstr. Because the key column is already counted,
            // selcolnum-1 after an increment is the zero-based reader position of the column just
            // appended. The cell loop later reads positions 0 to selcolnum-1.
            int selcolnum = 1;//先自己加个key列
            // Comma-separated SELECT list grown from the definitions. Once the page query text is
            // built, the same variable holds each cell's display value inside the reader loop.
            string rowstr = "";
            // Row counter within the page. Each row's id is this value after the increment, so ids
            // run 1, 2, 3 on every page and do not continue across pages.
            int showrownum = 0;
            // Used only for Salary contrasts: the SELECT top 1 text for the compared row. It gets
            // a WHERE clause after the page query is built, and an AgentKey filter for each row.
            string Currentkeybefore20 = "";
            // Column name of the definition entry being processed, as it is spliced into SQL; in
            // the Complex branch it carries an a. or b. table prefix.
            string firstColumn = "";
            // Ids of rows whose change-key cell holds ChangeRowSearchKeyValue, joined with "~"
            // (for example "2~5"); sent back as userdata Changeuirows.
            string currentshowmulline = "";

            // Keeps only letters, digits, underscore and dots, since OrderName is spliced into
            // ORDER BY text. The dot survives so prefixes such as a. can be added later. A null
            // becomes empty, which each branch replaces with its default sort column.
            OrderName = Regex.Replace(OrderName ?? "", @"[^\w.]", "");
            // Any value other than desc (in any letter case, with blanks trimmed) becomes asc, so
            // the direction spliced into every ORDER BY is one of the two keywords.
            sord = (sord ?? "").Trim().ToLower() == "desc" ? "desc" : "asc";
            // NameKey becomes part of table names such as OLAP + NameKey + Dim, so everything but
            // letters, digits and underscore is removed; "Dept Key;" becomes "DeptKey".
            NameKey = Regex.Replace(NameKey ?? "", @"[^\w]", "");

            // Helper used throughout for definition reads, search conditions, KPI data, child
            // lookups and field splitting; it receives linkconn before its first query.
            DLLforSatisfyWeb.DLLforSatisfyWeb fromhelper = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            // Result object: rows are added in the reader loop, and userdata, total, page and
            // records are set before serialization.
            JQGrid grid = new JQGrid();
            // Zero-based result positions of columns whose name equals ChangeRowSearchKey. The
            // entries are boxed ints, and ArrayList.Contains compares them by value with the loop
            // index.
            ArrayList changeuirows = new ArrayList();
            // Keyed by SQL column name, or by the name plus Value for key-and-Value controls, and
            // sent as userdata. It holds SQL totals, running totals, the total label and the
            // Changeuirows, Contractcells and Leaveagentcells markers.
            Dictionary<string, string> Sumarycolums = new Dictionary<string, string>();
            // Result positions of control type 11 entries, handed to getpointstr for every cell.
            ArrayList oilplatformConstColumns = new ArrayList();
            // Result positions of control type 8 entries. These are selected as the constant 1 and
            // handed to getpointstr together with MyKPI.
            ArrayList needForwardColumn = new ArrayList();
            // Result positions of control type 5 entries; needprepareKIPTime holds the same
            // positions with their time types.
            ArrayList contimecolumsolidlist = new ArrayList();
            // Result positions of control type 4 entries whose unit field is "%".
            ArrayList percentColumns = new ArrayList();
            // Maps a row id, as text, to the AGENTKEY value shown in that row, so leaver dates
            // found after the loop can be tied back to row ids.
            Dictionary<string, string> userRow = new Dictionary<string, string>();
            // Base KPI information per result position, fetched once for each control type 8 entry
            // while the column list is built.
            Dictionary<int, DLLforSatisfyWeb.baseKPIClass> MyKPI = new Dictionary<int, DLLforSatisfyWeb.baseKPIClass>();
            // This method never writes it; the same dictionary goes to getpointstr for every cell
            // of the page, so whatever it gathers is shared across rows.
            Dictionary<string, string> needforwardvalues = new Dictionary<string, string>();

            // One row per control type 5 column: the entry's field 5 as time type and its result
            // position as timeid, for getpointstr.
            DataTable needprepareKIPTime = new DataTable();
            needprepareKIPTime.Columns.Add("timetype");
            needprepareKIPTime.Columns.Add("timeid");

            //需要预处理的KPI
            DataTable needprepareKPI = new DataTable();
            // One row per control type 8 column: result position, fields 5 and 6 as KPI id and
            // parameter, and, only in the Cube branch, a needsumary flag with the SQL column name.
            needprepareKPI.Columns.Add("positionid");
            needprepareKPI.Columns.Add("kpiid");
            needprepareKPI.Columns.Add("kpipara");
            needprepareKPI.Columns.Add("needsumary");
            needprepareKPI.Columns.Add("sqlcolumn");

            // Scratch row reused for each new row of the two tables above; each row is added to
            // its table before the variable is replaced.
            DataRow needR = null;

            // Two connections on the same HROK connection string. The page's data reader keeps
            // myconn busy, so the per-row contrast fills and the helper's reads use linkconn. The
            // using block disposes both even when a query throws.
            using (SqlConnection linkconn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString),
                myconn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                // The helper gets linkconn here; GetKPIPrepare and every helper read after it
                // depend on this connection being set and open.
                linkconn.Open();
                fromhelper.cnOKcon = linkconn;

                // Command on linkconn for the per-row Salary contrast lookups; its text is set
                // inside the reader loop, and it is the data adapter's select command.
                SqlCommand Mycom = new SqlCommand();
                Mycom.Connection = linkconn;
                Mycom.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                Mycom.Parameters.AddWithValue("@Passed", Passed ?? "");
                // Declared empty here and given each row's AgentKey value before every contrast
                // fill.
                Mycom.Parameters.AddWithValue("@AgentKey", "");

                // GetKPIPrepare runs only after both connections are open and the helper holds
                // linkconn.
                myconn.Open();
                fromhelper.GetKPIPrepare();
                // Command on myconn that runs the count, the sum and the page queries in turn.
                // Each step overwrites CommandText, so the page query must be the last text set
                // before ExecuteReader.
                SqlCommand Mycom2 = new SqlCommand();
                Mycom2.Connection = myconn;
                Mycom2.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                Mycom2.Parameters.AddWithValue("@IfDel", IfDel ?? "");
                Mycom2.Parameters.AddWithValue("@isTemplate", isTemplate ?? "");
                // @IfDel and @isTemplate are referenced only by the dimension and template-table
                // queries; @Passed is referenced wherever strpassedTwo is added.
                Mycom2.Parameters.AddWithValue("@Passed", Passed ?? "");

                string conchangeKPIcolumn = "";
                ArrayList valuesFromDB = new ArrayList();
                // Filled by getSearchConditionStr. keyColumn becomes tableString with a leading
                // and, gotorderby3 feeds the Complex inner paging query, and gotFromWhere is used
                // in the Salary type 1 contrast query.
                string keyColumn = "";
                string tableString = "";
                string gotFromWhere = "";
                string searchCondition = "";
                string gotorderby3 = "";
                string subSearchCondition = "";

                // Dimension source: tables named OLAP + NameKey + Dim, plus OLAP + NameKey +
                // AttriDim for Complex dimensions.
                if (FromWhere == "Dim")
                {
                    // With no sort column requested, dimension pages sort on their key OLAPKey.
                    if (OrderName == "")
                    {
                        OrderName = "OLAPKey";
                    }
                    // Solution 0 is always included with the requested ones; an empty request
                    // gives "0,1".
                    if (DimsolutionID == "")
                    {
                        DimsolutionID = "0,1";
                    }
                    else
                    {
                        // Keeps digits and commas only, so "3,5" becomes "0,3,5" inside the IN
                        // list of the definition query.
                        DimsolutionID = "0," + Regex.Replace(DimsolutionID ?? "", "[^0-9,]", "");
                    }

                    //读取该维度下的定义表
                    valuesFromDB = fromhelper.GetValuesFromDB("", "NameKey", NameKey, linkconn, "DimDefination", "SQLColumnName,ifShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "DimsolutionID in (" + DimsolutionID + ") and ifShow=1 order by DimsolutionID,showorder");

                    //简单维度
                    if (DimType == "Simple")
                    {
                        //获取查询条件
                        fromhelper.getSearchConditionStr(FromWhere, DimType, NameKey, valuesFromDB, null,
                            SearchConditionStr, SpecialCube, CurrentContrastType, ref keyColumn, ref searchCondition, ref gotorderby3, ref gotFromWhere);
                        // keyColumn comes back as a bare condition; the leading and lets it follow
                        // the fixed WHERE terms of the count, sum and page queries.
                        if (keyColumn != "")
                        {
                            tableString = " and " + keyColumn;
                        }
                        if (gotFromWhere != "")
                        {
                            gotFromWhere = " and " + gotFromWhere;
                        }

                        //通用维度查询条数
                        Mycom2.CommandText = "SELECT count(*) FROM OLAP" + NameKey +
                            "Dim  where RoleID=@RoleID and IfDel = @IfDel and olapkey<>1 " + tableString;
                        // Counts this role's rows with the requested deleted flag, excluding key 1
                        // and narrowed by the search condition; paging is based on this figure.
                        records = (int)Mycom2.ExecuteScalar();

                        // The key column comes first, matching selcolnum's starting count of 1.
                        rowstr = "OLAPKey";

                        //获取要查询的条件列
                        for (int i = 0; i < valuesFromDB.Count; i++)
                        {
                            // Fields are read by position with GetSubString on "|". Positions 1 to
                            // 9 follow the order of the nine requested columns: SQLColumnName,
                            // ifShow, ControlNameStr, fromAttri, XMLData, XMLDataCondition,
                            // DimType, ifSumary, Unit. Only entries with field 2 equal to 1
                            // produce columns.
                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 2) == "1") //取出每一行的值
                            {
                                // The bare name from field 1, used as the Sumarycolums key.
                                string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                // Summary mode 1 on a control type 4 column: the total is computed
                                // in SQL over every matching row, not only the current page.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                {
                                    // A "%" unit scales each value by 100 before summing, so
                                    // stored 0.25 and 0.5 give a total of 75.
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                    {
                                        // ISNUMERIC guards the cast by counting a non-numeric
                                        // value as 0, so "0.25", "abc" and "0.5" sum to 25 + 0 +
                                        // 50 = 75.
                                        Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                   ")=0 then 0 else cast(" + getColumnName + " as real)*100 end) " +
                                   "FROM OLAP" + NameKey + "Dim  where RoleID=@RoleID and IfDel = @IfDel and olapkey<>1 " + tableString;
                                    }
                                    else
                                    {
                                        // The same sum without scaling; its WHERE terms match the
                                        // count query, so the total covers the same rows as
                                        // records.
                                        Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                   ")=0 then 0 else cast(" + getColumnName + " as real) end) " +
                                   "FROM OLAP" + NameKey + "Dim  where RoleID=@RoleID and IfDel = @IfDel and olapkey<>1 " + tableString;
                                    }

                                    // A SUM over no rows yields NULL, which ExecuteScalar returns
                                    // as DBNull whose text is empty; a later Double.TryParse on
                                    // that text fails, so the row loop adds nothing to it.
                                    Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2") //合计列
                                {
                                    // Summary mode 2 marks where the total label goes. Control
                                    // types 6, 66 and 2 select a key and a Value column, so their
                                    // label is keyed to the name plus Value, the second column
                                    // they add.
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                    {
                                        // Label keyed by the Value column of the pair.
                                        Sumarycolums[getColumnName + "Value"] = "合计:";
                                    }
                                    else
                                    {
                                        // Label keyed by the plain column name for every other
                                        // control type.
                                        Sumarycolums[getColumnName] = "合计:";
                                    }
                                }

                                // firstColumn changes only for entries whose field 4 is 0; the
                                // branches below splice whatever name it holds at that point.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 4) == "0")//主表列
                                {
                                    firstColumn = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                }

                                // Control types 6 and 66 add the key and a Value column, plus an
                                // attribute key column when field 7 is Complex.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6" || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66")
                                {
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 7) == "Complex")
                                    {
                                        // For "DeptKey" this appends
                                        // ",DeptKey,DeptKeyValue,DeptAttriKey". Replace removes
                                        // every "Key" in the name before AttriKey is added.
                                        rowstr += "," + firstColumn + "," + firstColumn + "Value," + firstColumn.Replace("Key", "") + "AttriKey";
                                        // If selcolnum is 1 before this entry, the key lands at
                                        // position 1, which changeuirows records. The next two
                                        // columns take positions 2 and 3, leaving selcolnum at 4.
                                        selcolnum++;
                                        if (firstColumn == ChangeRowSearchKey)
                                        {
                                            changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                        }
                                        selcolnum += 2;
                                    }
                                    else
                                    {
                                        // Two columns, key then Value; the recorded change-key
                                        // position is the key's.
                                        rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                        selcolnum++;
                                        if (firstColumn == ChangeRowSearchKey)
                                        {
                                            changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                        }
                                        selcolnum++;
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "5")
                                {
                                    // Control type 5 adds one column and records its position
                                    // twice: once in the position list and once in a
                                    // needprepareKIPTime row carrying field 5 as the time type.
                                    rowstr += "," + firstColumn;
                                    selcolnum++;
                                    contimecolumsolidlist.Add(selcolnum - 1);

                                    needR = needprepareKIPTime.NewRow();
                                    needR["timetype"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 5);
                                    needR["timeid"] = selcolnum - 1;
                                    needprepareKIPTime.Rows.Add(needR);
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")
                                {
                                    // Control type 2 adds a key and Value pair, like the
                                    // non-Complex case of 6 and 66.
                                    rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "7")
                                {
                                    // Control type 7 selects the same column twice, so it still
                                    // takes two result positions and keeps later positions
                                    // aligned.
                                    rowstr += "," + firstColumn + "," + firstColumn;
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列 image
                                    }
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "8")
                                {
                                    // Control type 8 selects the constant 1, which holds one
                                    // result position; getpointstr receives the KPI data prepared
                                    // below for that position.
                                    rowstr += ",1";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "9")
                                {
                                    // Control type 9 also selects the constant 1 to hold one
                                    // position.
                                    rowstr += ",1";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "12")
                                {
                                    // Control type 12 adds a key and Value pair, like type 2.
                                    rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "13")
                                {
                                    // Control types 13 and 14 also select the constant 1 for one
                                    // position each.
                                    rowstr += ",1";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "14")
                                {
                                    rowstr += ",1";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4")
                                {
                                    // Control type 4 adds one column; a "%" unit also records its
                                    // position in percentColumns.
                                    rowstr += "," + firstColumn;
                                    selcolnum++;
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                    {
                                        // With the key at position 0 and one column before it,
                                        // this would record position 2.
                                        percentColumns.Add(selcolnum - 1);
                                    }
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else
                                {
                                    // Any other control type adds its column once.
                                    rowstr += "," + firstColumn;
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }

                                // Checked after the column is appended so that selcolnum-1 is its
                                // position; type 11 falls into the single-column case above.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "11")
                                {
                                    oilplatformConstColumns.Add(selcolnum - 1);//获取油水图的标记
                                }
                                // For control type 8, the position goes into needForwardColumn and
                                // needprepareKPI, and the KPI's base information is read now on
                                // linkconn.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "8")
                                {
                                    needForwardColumn.Add(selcolnum - 1);
                                    //获取预处理数据
                                    needR = needprepareKPI.NewRow();
                                    needR["positionid"] = selcolnum - 1;
                                    needR["kpiid"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 5);
                                    needR["kpipara"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 6);
                                    needprepareKPI.Rows.Add(needR);
                                    baseKPIClass baseKPIInfo = new baseKPIClass();
                                    // Stored under the same result position as the needprepareKPI
                                    // row, so all three KPI structures share one index.
                                    baseKPIInfo = fromhelper.GetbaselKPI(linkconn, needR["kpiid"].ToString());
                                    MyKPI[selcolnum - 1] = baseKPIInfo;
                                }
                            }
                        }
                        if (selcolnum > 0)
                        {
                            // Rounded-up page count: 45 records at 20 per page give 3, where the
                            // last page holds 5 rows.
                            total = (int)Math.Ceiling((double)records / PagerNum);
                        }
                        else
                        {
                            total = 0;
                        }

                        // Page 1 skips 0 rows, page 2 skips PagerNum rows.
                        trirows = (PagerIndex - 1) * PagerNum;

                        // A page query is built only for IfDel "0" or "1"; each spells its flag
                        // into both the inner and the outer WHERE.
                        if (IfDel == "0")
                        {
                            // The outer query returns at most PagerNum rows of the built column
                            // list.
                            Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr +
                                " FROM OLAP" + NameKey + "Dim";

                            // The inner query takes the first trirows keys under the same filter
                            // and order, and the outer query returns the next rows by excluding
                            // them. Both halves must keep identical filters and ORDER BY, or rows
                            // would repeat or be missed between pages.
                            Mycom2.CommandText = Mycom2.CommandText +
                                " WHERE RoleID=@RoleID and OLAPKey not in (select top " + trirows.ToString() +
                                " olapkey from OLAP" + NameKey + "Dim where RoleID=@RoleID and IfDel = 0 and olapkey<>1 " + tableString +
                                " order by " + OrderName + " " + sord + ")   AND (IfDel = 0 and olapkey<>1) " +
                                tableString + " order by " + OrderName + " " + sord;
                        }
                        else if (IfDel == "1")
                        {
                            // The same paging for rows flagged deleted.
                            Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr +
                                " FROM OLAP" + NameKey + "Dim";

                            // Inner and outer halves both carry IfDel = 1 and the search
                            // condition.
                            Mycom2.CommandText = Mycom2.CommandText +
                                " WHERE RoleID=@RoleID and OLAPKey not in (select top " + trirows.ToString() +
                                " olapkey from OLAP" + NameKey + "Dim where RoleID=@RoleID and IfDel = 1 and olapkey<>1 " + tableString +
                                " order by " + OrderName + " " + sord + ")   AND (IfDel = 1 and olapkey<>1) " +
                                tableString + " order by " + OrderName + " " + sord;
                        }
                    }
                    else if (DimType == "Comon") //公共模型维度
                    {
                        // Comon dimensions repeat the Simple steps, with one difference in every
                        // query: only rows with ifleaf=1 are counted, summed and listed.
                        fromhelper.getSearchConditionStr(FromWhere, DimType, NameKey, valuesFromDB, null,
                            SearchConditionStr, SpecialCube, CurrentContrastType, ref keyColumn, ref searchCondition, ref gotorderby3, ref gotFromWhere);
                        if (keyColumn != "")
                        {
                            tableString = " and " + keyColumn;
                        }
                        if (gotFromWhere != "")
                        {
                            gotFromWhere = " and " + gotFromWhere;
                        }

                        //通用维度查询条数
                        Mycom2.CommandText = "SELECT count(*) FROM OLAP" + NameKey +
                            "Dim  where RoleID=@RoleID and ifleaf=1 and olapkey<>1 and  IfDel = @IfDel " + tableString;
                        // Leaf rows only, still excluding key 1.
                        records = (int)Mycom2.ExecuteScalar();

                        // Key column first, as in the Simple branch.
                        rowstr = "OLAPKey";

                        //获取要查询的条件列
                        for (int i = 0; i < valuesFromDB.Count; i++)
                        {
                            // Only entries whose field 2 is 1 produce columns.
                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 2) == "1") //取出每一行的值
                            {
                                string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                {
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                    {
                                        // The same ISNUMERIC sum as in the Simple branch, limited
                                        // to leaf rows.
                                        Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                   ")=0 then 0 else cast(" + getColumnName + " as real)*100 end) " +
                                   "FROM OLAP" + NameKey + "Dim  where RoleID=@RoleID and ifleaf=1 and  IfDel = @IfDel " + tableString;
                                    }
                                    else
                                    {
                                        Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                   ")=0 then 0 else cast(" + getColumnName + " as real) end) " +
                                   "FROM OLAP" + NameKey + "Dim  where RoleID=@RoleID and ifleaf=1 and  IfDel = @IfDel " + tableString;
                                    }

                                    // Stored under the bare column name for userdata.
                                    Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2") //合计列
                                {
                                    // Label placement as in the Simple branch: Value-column key
                                    // for the pair-producing types.
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                    {
                                        Sumarycolums[getColumnName + "Value"] = "合计:";
                                    }
                                    else
                                    {
                                        Sumarycolums[getColumnName] = "合计:";
                                    }
                                }

                                // Here too, firstColumn moves only on entries whose field 4 is 0.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 4) == "0")//主表列
                                {
                                    firstColumn = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                }

                                // The column emission below matches the Simple branch position by
                                // position, so the same definitions give the same indexes in
                                // changeuirows, percentColumns and the KPI lists.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6" || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66")//枚举
                                {
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 7) == "Complex")
                                    {
                                        // Three columns for a Complex enum entry: key, Value and
                                        // the attribute key.
                                        rowstr += "," + firstColumn + "," + firstColumn + "Value," + firstColumn.Replace("Key", "") + "AttriKey";
                                        selcolnum++;
                                        if (firstColumn == ChangeRowSearchKey)
                                        {
                                            changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                        }
                                        selcolnum += 2;
                                    }
                                    else
                                    {
                                        rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                        selcolnum++;
                                        if (firstColumn == ChangeRowSearchKey)
                                        {
                                            changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                        }
                                        selcolnum++;
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "5")//时间
                                {
                                    // Control type 5 again records both its position and its time
                                    // type.
                                    rowstr += "," + firstColumn;
                                    selcolnum++;
                                    contimecolumsolidlist.Add(selcolnum - 1);

                                    needR = needprepareKIPTime.NewRow();
                                    needR["timetype"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 5);
                                    needR["timeid"] = selcolnum - 1;
                                    needprepareKIPTime.Rows.Add(needR);
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//外键
                                {
                                    rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "7")//standar
                                {
                                    // The duplicated column keeps two positions for type 7.
                                    rowstr += "," + firstColumn + "," + firstColumn;
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列 image
                                    }
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "8")//简单维度的KPI
                                {
                                    // Types 8, 9, 13 and 14 each select the constant 1 for one
                                    // position.
                                    rowstr += ",1";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "9")//组合维度的KPI
                                {
                                    rowstr += ",1";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "12")//文件
                                {
                                    // Key and Value pair, two positions.
                                    rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "13")
                                {
                                    rowstr += ",1";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "14")
                                {
                                    rowstr += ",1";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //数字
                                {
                                    // Percent columns are recorded as in the Simple branch.
                                    rowstr += "," + firstColumn;
                                    selcolnum++;
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                    {
                                        percentColumns.Add(selcolnum - 1);
                                    }
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }
                                else
                                {
                                    rowstr += "," + firstColumn;
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                }

                                // Type 11 and type 8 positions are recorded after the column is
                                // appended, as in the Simple branch.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "11")
                                {
                                    oilplatformConstColumns.Add(selcolnum - 1);//获取油水图的标记
                                }
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "8")
                                {
                                    // KPI base information is read once for each type 8 column.
                                    needForwardColumn.Add(selcolnum - 1);
                                    //获取预处理数据
                                    needR = needprepareKPI.NewRow();
                                    needR["positionid"] = selcolnum - 1;
                                    needR["kpiid"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 5);
                                    needR["kpipara"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 6);
                                    needprepareKPI.Rows.Add(needR);
                                    baseKPIClass baseKPIInfo = new baseKPIClass();
                                    baseKPIInfo = fromhelper.GetbaselKPI(linkconn, needR["kpiid"].ToString());
                                    MyKPI[selcolnum - 1] = baseKPIInfo;
                                }
                            }
                        }
                        if (selcolnum > 0)
                        {
                            // Rounded-up page count: 41 records at 20 per page give 3.
                            total = (int)Math.Ceiling((double)records / PagerNum);
                        }
                        else
                        {
                            total = 0;
                        }

                        // Rows skipped for earlier pages.
                        trirows = (PagerIndex - 1) * PagerNum;

                        // The leaf filter appears in both the outer WHERE and the NOT IN subquery,
                        // so the two halves rank the same rows.
                        if (IfDel == "0")
                        {
                            Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr +
                                " FROM OLAP" + NameKey + "Dim";

                            // Only the key column list of the outer query differs from the inner
                            // one; filters and ordering are shared.
                            Mycom2.CommandText = Mycom2.CommandText +
                                " WHERE RoleID=@RoleID and ifleaf=1 and OLAPKey not in (select top " + trirows.ToString() +
                                " olapkey from OLAP" + NameKey + "Dim where RoleID=@RoleID and ifleaf=1 and olapkey<>1 and IfDel = 0 " + tableString +
                                " order by " + OrderName + " " + sord + ") AND (IfDel = 0 and olapkey<>1 ) " +
                                tableString + " order by " + OrderName + " " + sord;
                        }
                        else if (IfDel == "1")
                        {
                            Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr +
                                " FROM OLAP" + NameKey + "Dim";

                            // Deleted-row page with the same leaf filter in both halves.
                            Mycom2.CommandText = Mycom2.CommandText +
                                " WHERE RoleID=@RoleID and ifleaf=1 and OLAPKey not in (select top " + trirows.ToString() +
                                " olapkey from OLAP" + NameKey + "Dim where RoleID=@RoleID and ifleaf=1 and olapkey<>1 and IfDel = 1 " + tableString +
                                " order by " + OrderName + " " + sord + ") AND (IfDel = 1 and olapkey<>1 ) " +
                                tableString + " order by " + OrderName + " " + sord;
                        }
                    }
                    else if (DimType == "Complex")//复杂维度
                    {
                        // Complex dimensions join OLAP + NameKey + Dim (alias a) with its AttriDim
                        // table (alias b), so the key carries the a. prefix.
                        rowstr = "a.OLAPKey";

                        //过滤条件
                        fromhelper.getSearchConditionStr(FromWhere, DimType, NameKey, valuesFromDB, null,
                            SearchConditionStr, SpecialCube, CurrentContrastType, ref keyColumn, ref searchCondition, ref gotorderby3, ref gotFromWhere);
                        // When a search condition exists, tableString filters the outer query over
                        // a and b. subSearchCondition, built from gotorderby3, filters the inner
                        // paging query, which uses the aliases c and d.
                        if (keyColumn != "")
                        {
                            tableString = " and " + keyColumn;
                            subSearchCondition = " and " + gotorderby3;
                        }
                        if (gotFromWhere != "")
                        {
                            gotFromWhere = " and " + gotFromWhere;
                        }

                        //通用维度查询条数
                        Mycom2.CommandText = "SELECT  count(distinct a.OLAPKey) FROM OLAP" + NameKey +
                           "Dim AS a LEFT OUTER JOIN OLAP" + NameKey +
                           "AttriDim AS b ON a.OLAPKey = b.OLAPKey";
                        // The left join can return several attribute rows for one key, so the
                        // count uses count(distinct a.OLAPKey).
                        Mycom2.CommandText = Mycom2.CommandText + " WHERE a.RoleID=@RoleID and a.ifleaf=1 and a.olapkey<>1 and a.IfDel = @IfDel " + tableString;

                        // records counts distinct keys, not joined rows.
                        records = (int)Mycom2.ExecuteScalar();

                        for (int i = 0; i < valuesFromDB.Count; i++)
                        {
                            // Only entries whose field 2 is 1 produce columns.
                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 2) == "1") //取出每一行的值
                            {
                                // Field 4 of 0 places the column in the main table, alias a.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 4) == "0")
                                {
                                    string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                    // Totals for a main-table number column are summed over the
                                    // joined rows, with the a. prefix on the column.
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                        {
                                            // Percent scaling as in the other branches, over a's
                                            // column.
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(a." + getColumnName +
                                       ")=0 then 0 else cast(a." + getColumnName + " as real)*100 end) " +
                                       "FROM OLAP" + NameKey + "Dim AS a LEFT OUTER JOIN OLAP" + NameKey +
                                       "AttriDim AS b ON a.OLAPKey = b.OLAPKey where a.RoleID=@RoleID and a.ifleaf=1 and  a.IfDel = @IfDel " + tableString;
                                        }
                                        else
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(a." + getColumnName +
                                   ")=0 then 0 else cast(a." + getColumnName + " as real) end) " +
                                   "FROM OLAP" + NameKey + "Dim AS a LEFT OUTER JOIN OLAP" + NameKey +
                                   "AttriDim AS b ON a.OLAPKey = b.OLAPKey where a.RoleID=@RoleID and a.ifleaf=1 and  a.IfDel = @IfDel " + tableString;
                                        }
                                        // Stored under the bare name without the alias.
                                        Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                    }
                                    else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2")
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                       || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                        {
                                            Sumarycolums[getColumnName + "Value"] = "合计:";
                                        }
                                        else
                                        {
                                            Sumarycolums[getColumnName] = "合计:";
                                        }
                                    }

                                    // Main-table columns are selected with the a. prefix.
                                    firstColumn = "a." + fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                    // A sort name ending in KeyValue belongs to the entry without
                                    // Value. "DeptKeyValue" matches the "DeptKey" entry and
                                    // becomes a.DeptKeyValue outside and c.DeptKeyValue inside.
                                    if ((OrderName.EndsWith("KeyValue")))
                                    {
                                        if (OrderName.Replace("Value", "") == fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1))
                                        {
                                            complexOrderName = "c." + OrderName;
                                            // Once prefixed, OrderName no longer equals any bare
                                            // column name, so only the first matching entry sets
                                            // the aliases.
                                            OrderName = "a." + OrderName;
                                        }
                                    }
                                    else
                                    {
                                        // Plain sort names must equal the column name exactly.
                                        if (OrderName == fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1))
                                        {
                                            complexOrderName = "c." + OrderName;
                                            OrderName = "a." + OrderName;
                                        }
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 4) == "1")
                                {
                                    // Field 4 of 1 places the column in the attribute table, alias
                                    // b.
                                    string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                    {
                                        // Sums read b's column and filter on b.IfDel. With IfDel
                                        // other than "0", they also require b.ifLeaveKey=2, as the
                                        // deleted-row page query does. Attribute-table sums are
                                        // not scaled for "%" units.
                                        if (IfDel == "0")
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(b." + getColumnName +
                                 ")=0 then 0 else cast(b." + getColumnName + " as real) end) " +
                                 "FROM OLAP" + NameKey + "Dim AS a LEFT OUTER JOIN OLAP" + NameKey +
                                 "AttriDim AS b ON a.OLAPKey = b.OLAPKey where a.RoleID=@RoleID and a.ifleaf=1 and  b.IfDel = @IfDel " + tableString;
                                        }
                                        else
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(b." + getColumnName +
                                  ")=0 then 0 else cast(b." + getColumnName + " as real) end) " +
                                  "FROM OLAP" + NameKey + "Dim AS a LEFT OUTER JOIN OLAP" + NameKey +
                                  "AttriDim AS b ON a.OLAPKey = b.OLAPKey where a.RoleID=@RoleID and a.ifleaf=1 and  b.IfDel = @IfDel and b.ifLeaveKey=2 " + tableString;
                                        }
                                        // Stored under the bare name, like main-table totals.
                                        Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                    }
                                    else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2")
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                        {
                                            // Label keyed by the Value column for pair-producing
                                            // types.
                                            Sumarycolums[getColumnName + "Value"] = "合计:";
                                        }
                                        else
                                        {
                                            Sumarycolums[getColumnName] = "合计:";
                                        }
                                    }

                                    // Attribute-table columns are selected with the b. prefix.
                                    firstColumn = "b." + fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                    if ((OrderName.EndsWith("KeyValue")))
                                    {
                                        if (OrderName.Replace("Value", "") == fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1))
                                        {
                                            // Attribute-table sort columns use d. inside and b.
                                            // outside.
                                            complexOrderName = "d." + OrderName;
                                            OrderName = "b." + OrderName;
                                        }
                                    }
                                    else
                                    {
                                        if (OrderName == fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1))
                                        {
                                            complexOrderName = "d." + OrderName;
                                            OrderName = "b." + OrderName;
                                        }
                                    }
                                }

                                // Column emission follows the other branches, but no changeuirows
                                // entries are added here, so Changeuirows is empty for Complex
                                // dimensions. Multi-column types raise selcolnum in one step.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6" || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66")
                                {
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 7) == "Complex")
                                    {
                                        // For "a.DeptKey" this appends
                                        // ",a.DeptKey,a.DeptKeyValue,a.DeptAttriKey".
                                        rowstr += "," + firstColumn + "," + firstColumn + "Value," + firstColumn.Replace("Key", "") + "AttriKey";
                                        selcolnum += 3;
                                    }
                                    else
                                    {
                                        rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                        selcolnum += 2;
                                    }
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "5")
                                {
                                    // A time column takes one position, which both time lists
                                    // record.
                                    rowstr += "," + firstColumn;
                                    selcolnum++;

                                    contimecolumsolidlist.Add(selcolnum - 1);

                                    needR = needprepareKIPTime.NewRow();
                                    needR["timetype"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 5);
                                    needR["timeid"] = selcolnum - 1;
                                    needprepareKIPTime.Rows.Add(needR);
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")
                                {
                                    // Types 2 and 12 take two positions; type 7 selects its column
                                    // twice for the same reason as elsewhere.
                                    rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                    selcolnum += 2;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "7")
                                {
                                    rowstr += "," + firstColumn + "," + firstColumn;
                                    selcolnum += 2;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "8")
                                {
                                    // The constant 1 holds the KPI column's position.
                                    rowstr += ",1";
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "9")
                                {
                                    rowstr += ",1";
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "12")
                                {
                                    rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                    selcolnum += 2;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "13")
                                {
                                    rowstr += ",1";
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "14")
                                {
                                    rowstr += ",1";
                                    selcolnum++;
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //数字
                                {
                                    // Percent columns keep their position for getpointstr.
                                    rowstr += "," + firstColumn;
                                    selcolnum++;
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                    {
                                        percentColumns.Add(selcolnum - 1);
                                    }
                                }
                                else
                                {
                                    rowstr += "," + firstColumn;
                                    selcolnum++;
                                }

                                // Type 11 positions are recorded after the column is appended.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "11")
                                {
                                    oilplatformConstColumns.Add(selcolnum - 1);//获取油水图的标记
                                }

                                // KPI preparation as in the other dimension branches.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "8")
                                {
                                    needForwardColumn.Add(selcolnum - 1);
                                    //获取预处理数据
                                    needR = needprepareKPI.NewRow();
                                    needR["positionid"] = selcolnum - 1;
                                    needR["kpiid"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 5);
                                    needR["kpipara"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 6);
                                    needprepareKPI.Rows.Add(needR);
                                    baseKPIClass baseKPIInfo = new baseKPIClass();
                                    baseKPIInfo = fromhelper.GetbaselKPI(linkconn, needR["kpiid"].ToString());
                                    MyKPI[selcolnum - 1] = baseKPIInfo;
                                }
                            }
                        }
                        // A sort name that no entry matched is taken as a main-table column; with
                        // the OLAPKey default this gives a.OLAPKey and c.OLAPKey.
                        if (OrderName != "" && complexOrderName == "")//没有列认领的排序列,按主表排
                        {
                            complexOrderName = "c." + OrderName;
                            OrderName = "a." + OrderName;
                        }
                        if (selcolnum > 0)
                        {
                            // Rounded-up page count from the distinct-key count.
                            total = (int)Math.Ceiling((double)records / PagerNum);
                        }
                        else
                        {
                            total = 0;
                        }

                        // Rows skipped for earlier pages.
                        trirows = (PagerIndex - 1) * PagerNum;

                        // The inner query over c and d uses complexOrderName and
                        // subSearchCondition. The outer query over a and b uses OrderName and
                        // tableString and keeps only rows with b.IfDel = 0.
                        if (IfDel == "0")
                        {
                            // Both halves require leaf, non-key-1 rows of this role.
                            Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr +
                                " FROM OLAP" + NameKey + "Dim AS a LEFT OUTER JOIN OLAP" + NameKey +
                                "AttriDim AS b ON a.OLAPKey = b.OLAPKey";
                            //排序的列，要切换字段到sql
                            Mycom2.CommandText = Mycom2.CommandText + " WHERE a.RoleID=@RoleID and a.ifdel=0 and a.ifleaf=1 and a.olapkey<>1 and a.OLAPKey not in (select top " +
                                trirows.ToString() + " c.olapkey from OLAP" + NameKey + "Dim as c LEFT OUTER JOIN OLAP" + NameKey +
                                "AttriDim as d ON c.OLAPKey = d.OLAPKey where c.RoleID=@RoleID and c.ifleaf=1 and c.olapkey<>1  and c.IfDel = 0 and d.IfDel = 0 " +
                                subSearchCondition + " order by " + complexOrderName + " " + sord + ")  AND (b.IfDel = 0) " +
                                tableString + " order by " + OrderName + " " + sord;
                        }
                        else if (IfDel == "1")
                        {
                            // The deleted-row page also requires b.ifLeaveKey=2 in the outer
                            // WHERE, as the attribute sums for this case do.
                            Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr +
                                " FROM OLAP" + NameKey + "Dim AS a LEFT OUTER JOIN OLAP" + NameKey +
                                "AttriDim AS b ON a.OLAPKey = b.OLAPKey";
                            //排序的列，要切换字段到sql
                            Mycom2.CommandText = Mycom2.CommandText + " WHERE a.RoleID=@RoleID and a.ifdel=1 and a.ifleaf=1 and a.olapkey<>1 and a.OLAPKey not in (select top " +
                                trirows.ToString() + " c.olapkey from OLAP" + NameKey + "Dim as c LEFT OUTER JOIN OLAP" + NameKey +
                                "AttriDim as d ON c.OLAPKey = d.OLAPKey where c.RoleID=@RoleID and c.ifleaf=1 and c.olapkey<>1 and c.IfDel = 1 and d.IfDel = 1 " +
                                subSearchCondition + " order by " + complexOrderName + " " + sord + ")  AND (b.ifLeaveKey=2) AND (b.IfDel = 1) " +
                                tableString + " order by " + OrderName + " " + sord;
                        }
                    }
                }
                else if (FromWhere == "Cube")
                {
                    // Comma list of agent keys for the needemailnum variant, or "2" when no
                    // FatherKey is given, which drops the key filter.
                    string cubeAttriDim = "";

                    // Salary reads its definitions from SalarySolutionFactBill for the solution in
                    // DimsolutionID. ShowTable chooses which flag column fills the show slot and
                    // which order column sorts the entries.
                    if (SpecialCube == "Salary")//这个是工资的动态条件,工资的工资单维度的 当对比年度
                    {
                        // With no solution given, solution "1" is used.
                        if (DimsolutionID == "")
                        {
                            DimsolutionID = "1";
                        }
                        // Single quotes are doubled because the key is spliced between quotes in
                        // the filter text.
                        string salarySolutionKey = (DimsolutionID ?? "").Replace("'", "''");
                        // If ShowTable matches none of the names, valuesFromDB stays empty and
                        // only TableID is selected.
                        if (ShowTable == "SalaryMain")
                        {
                            valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", linkconn, "SalarySolutionFactBill",
                                "SQLColumnName,ifManageShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "1=1 and  SalarySolutionKey='" + salarySolutionKey + "' order by showorder");
                        }
                        else if (ShowTable == "Performance")
                        {
                            valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", linkconn, "SalarySolutionFactBill",
                                "SQLColumnName,ifRewordShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "1=1 and  SalarySolutionKey='" + salarySolutionKey + "' order by RewordShowOrder");
                        }
                        else if (ShowTable == "Duty")
                        {
                            valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", linkconn, "SalarySolutionFactBill",
                                "SQLColumnName,ifDutyShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "1=1 and  SalarySolutionKey='" + salarySolutionKey + "' order by DutyShowOrder");
                        }
                        else if (ShowTable == "Insure")
                        {
                            valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", linkconn, "SalarySolutionFactBill",
                                "SQLColumnName,ifInsureShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "1=1 and  SalarySolutionKey='" + salarySolutionKey + "' order by InsureShowOrder");
                        }
                        else if (ShowTable == "Employee")
                        {
                            valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", linkconn, "SalarySolutionFactBill",
                                "SQLColumnName,ifEmployeeShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "1=1 and  SalarySolutionKey='" + salarySolutionKey + "' order by EmployeeShowOrder");
                        }
                        else if (ShowTable == "Bankreport")
                        {
                            valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", linkconn, "SalarySolutionFactBill",
                                "SQLColumnName,ifBankreportShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "1=1 and  SalarySolutionKey='" + salarySolutionKey + "' order by BankreportShowOrder");
                        }
                    }
                    else if (SpecialCube == "OA")//OA的动态条件,OA的模板,和表名
                    {
                        // OA, OAMain and Dim read template definitions (isTemplate=1) for the
                        // CubeID equal to NameKey, with solution 0 always included.
                        if (DimsolutionID == "")
                        {
                            DimsolutionID = "0,1";
                        }
                        else
                        {
                            DimsolutionID = "0," + Regex.Replace(DimsolutionID ?? "", "[^0-9,]", "");
                        }
                        // OA definitions come from CubeDefination.
                        valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", NameKey, linkconn, "CubeDefination", "SQLColumnName,ifShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "DimSolutionID in (" + DimsolutionID + ") and isTemplate=1 and ifshow=1 order by DimsolutionID,showorder");
                    }
                    else if (SpecialCube == "OAMain")
                    {
                        if (DimsolutionID == "")
                        {
                            DimsolutionID = "0,1";
                        }
                        else
                        {
                            DimsolutionID = "0," + Regex.Replace(DimsolutionID ?? "", "[^0-9,]", "");
                        }
                        // OAMain definitions come from OAMainCubeDefination.
                        valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", NameKey, linkconn, "OAMainCubeDefination", "SQLColumnName,ifShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "DimSolutionID in (" + DimsolutionID + ") and isTemplate=1 and ifshow=1 order by DimsolutionID,showorder");
                    }
                    else if (SpecialCube == "Dim")
                    {
                        if (DimsolutionID == "")
                        {
                            DimsolutionID = "0,1";
                        }
                        else
                        {
                            DimsolutionID = "0," + Regex.Replace(DimsolutionID ?? "", "[^0-9,]", "");
                        }
                        // The Dim variant takes its definitions from CubeDefination, while its
                        // count, totals and page rows come from DimDefination.
                        valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", NameKey, linkconn, "CubeDefination", "SQLColumnName,ifShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "DimSolutionID in (" + DimsolutionID + ") and isTemplate=1 and ifshow=1 order by DimsolutionID,showorder");
                    }
                    else if (SpecialCube != "needemailnum")
                    {
                        // Every remaining cube except needemailnum: definitions filtered by
                        // solution, OASolutionKey and isTemplate.
                        if (DimsolutionID == "")
                        {
                            DimsolutionID = "0,1";
                        }
                        else
                        {
                            DimsolutionID = "0," + Regex.Replace(DimsolutionID ?? "", "[^0-9,]", "");
                        }

                        string usecubename = "";
                        // ifUseOAMainTable "1" reads definitions from OAMainCubeDefination instead
                        // of CubeDefination.
                        if (ifUseOAMainTable == "1")
                        {
                            usecubename = "OAMainCubeDefination";
                        }
                        else
                        {
                            usecubename = "CubeDefination";
                        }

                        // OASolutionKey and isTemplate are spliced between quotes with single
                        // quotes doubled; a null becomes empty.
                        valuesFromDB = fromhelper.GetValuesFromDB("", "CubeID", NameKey, linkconn, usecubename,
                            "SQLColumnName,ifShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit",
                            "DimSolutionID in (" + DimsolutionID + ") and OASolutionKey='" + (OASolutionKey ?? "").Replace("'", "''") + "' and isTemplate='" + (isTemplate ?? "").Replace("'", "''") + "' and ifshow=1  order by DimsolutionID,showorder");
                    }

                    // Cube search conditions are built against CubeID rather than NameKey.
                    fromhelper.getSearchConditionStr(FromWhere, DimType, CubeID, valuesFromDB, null,
                        SearchConditionStr, SpecialCube, CurrentContrastType, ref keyColumn, ref searchCondition, ref gotorderby3, ref gotFromWhere);

                    // The search condition gets a leading and so it can follow the fixed WHERE
                    // terms.
                    if (keyColumn != "")
                    {
                        tableString = " and " + keyColumn;
                    }
                    if (gotFromWhere != "")
                    {
                        gotFromWhere = " and " + gotFromWhere;
                    }

                    // The Passed filter is added only when Passed differs from "", and the value
                    // travels as @Passed on both commands. A null Passed also differs from "", so
                    // it adds the filter with @Passed set to empty.
                    string strpassedTwo = "";
                    if (Passed != "")
                    {
                        strpassedTwo = " and Passed=@Passed";
                    }

                    // The count source follows the variant: template tables for OA, OAMain and
                    // Dim, an agent query for needemailnum, and the bill table otherwise.
                    if (SpecialCube == "OA")
                    {
                        if (tableString != "")
                        {
                            // Template counts filter on @isTemplate, the search condition and
                            // Passed.
                            Mycom2.CommandText = "SELECT count(*) FROM CubeDefination where isTemplate=@isTemplate " + tableString + strpassedTwo;
                        }
                        else
                        {
                            Mycom2.CommandText = "SELECT count(*) FROM CubeDefination where isTemplate=@isTemplate " + strpassedTwo;
                        }
                    }
                    else if (SpecialCube == "OAMain")
                    {
                        if (tableString != "")
                        {
                            // OAMain counts use OAMainCubeDefination with the same filters.
                            Mycom2.CommandText = "SELECT count(*) FROM OAMainCubeDefination where isTemplate=@isTemplate " + tableString + strpassedTwo;
                        }
                        else
                        {
                            Mycom2.CommandText = "SELECT count(*) FROM OAMainCubeDefination where isTemplate=@isTemplate " + strpassedTwo;
                        }
                    }
                    else if (SpecialCube == "Dim")
                    {
                        if (tableString != "")
                        {
                            // Dim-variant counts use DimDefination.
                            Mycom2.CommandText = "SELECT count(*) FROM DimDefination where isTemplate=@isTemplate " + tableString + strpassedTwo;
                        }
                        else
                        {
                            Mycom2.CommandText = "SELECT count(*) FROM DimDefination where isTemplate=@isTemplate " + strpassedTwo;
                        }
                    }
                    else if (SpecialCube == "needemailnum")//需要邮件投递效果的
                    {
                        // needemailnum lists agents: leaf, non-deleted olapagentdim rows with no
                        // TrainingPlanFactBill rows, joined to a non-deleted olapagentattridim
                        // row.
                        string getOrgKey = "";
                        // FatherKey is read from the request, not from a parameter.
                        if (Request["FatherKey"] != null)
                        {
                            getOrgKey = Request["FatherKey"];
                        }
                        if (getOrgKey != "")
                        {
                            // Child agent keys of FatherKey, stripped to digits and commas before
                            // they go into an IN list.
                            cubeAttriDim = Regex.Replace(fromhelper.GetChildsbyFatherID("Agent", getOrgKey, "") ?? "", "[^0-9,]", "");
                        }
                        else
                        {
                            // The value "2" makes both the count and the page query leave out the
                            // IN filter.
                            cubeAttriDim = "2";
                        }

                        // The grouped derived table has one row per agent, so the count is the
                        // number of agents with needmailnum 0.
                        Mycom2.CommandText = "select count(dev.olapkey) from " +
                            "(select a.olapkey,a.maindemoname,a.sourcekey,a.fatherkeyvalue,a.email,count(b.agentkey) as needmailnum " +
                            "from olapagentdim as a left join TrainingPlanFactBill as b on a.olapkey=b.agentkey where a.ifdel=0 and a.ifleaf=1 " +
                            (cubeAttriDim == "2" ? "" : "and a.olapkey in (" + cubeAttriDim + ") ") + "group by a.olapkey,a.maindemoname,a.sourcekey,a.fatherkeyvalue,a.email) as dev " +
                            "inner join olapagentattridim as c on dev.olapkey = c.olapkey " +
                            "where dev.needmailnum=0 and c.ifdel=0";

                        // Fixed six-column result of the page query below: TableID, maindemoname,
                        // sourcekey, fatherkeyvalue, positionkeyvalue and email.
                        selcolnum = 6;
                    }
                    else
                    {
                        // Default and Salary variants count rows of the bill table named after
                        // NameKey.
                        string ourOrderNum = "";
                        if (OAOrderNum == "")
                        {
                            ourOrderNum = "";
                        }
                        else
                        {
                            // OAOrderNum is a comma list. Each item is quoted with single quotes
                            // doubled, so "A1,B'2" becomes 'A1','B''2' inside IN.
                            string[] allmyOAOrderNum = OAOrderNum.Split(new char[] { char.Parse(",") });
                            string ordertosql = "";
                            for (int iorder = 0; iorder < allmyOAOrderNum.Length; iorder++)
                            {
                                if (ordertosql == "")
                                {
                                    ordertosql = "'" + allmyOAOrderNum[iorder].Replace("'", "''") + "'";
                                }
                                else
                                {
                                    ordertosql = ordertosql + ",'" + allmyOAOrderNum[iorder].Replace("'", "''") + "'";
                                }
                            }
                            // An empty OAOrderNum adds no filter.
                            ourOrderNum = " and OAOrderNum in (" + ordertosql + ") ";
                        }

                        if (tableString != "")
                        {
                            // The table name is NameKey with every "Cube" removed, plus Bill;
                            // "CubeTrip" gives "TripBill".
                            Mycom2.CommandText = "SELECT count(*) FROM " + NameKey.Replace("Cube", "") +
                                "Bill where RoleID=@RoleID" + ourOrderNum + tableString + strpassedTwo;
                        }
                        else
                        {
                            Mycom2.CommandText = "SELECT count(*) FROM " + NameKey.Replace("Cube", "") +
                                "Bill where RoleID=@RoleID" + ourOrderNum + strpassedTwo;
                        }
                    }

                    // In random mode this adds a newid() column named Random after the defined
                    // columns.
                    string currentrandom = "";

                    // Normal mode runs the count and falls back to TableID for sorting.
                    if (byRandom == "")
                    {
                        records = (int)Mycom2.ExecuteScalar();
                        if (OrderName == "")
                        {
                            OrderName = "TableID";
                        }
                    }
                    else//随机取数据
                    {
                        // Random mode skips the count and uses RandomNum as the record count; a
                        // non-integer RandomNum throws FormatException, and a null gives 0.
                        records = Convert.ToInt32(RandomNum);

                        // newid() yields a new value per row, so sorting on Random returns rows in
                        // random order. The Random column lies beyond position selcolnum-1, so the
                        // cell loop never reads it.
                        currentrandom = ",newid() as Random";
                        OrderName = "Random";
                    }

                    // Cube rows are keyed by TableID, the first result column.
                    rowstr = "TableID";

                    //获取要查询的条件列
                    for (int i = 0; i < valuesFromDB.Count; i++)
                    {
                        // Only entries whose field 2 is 1 produce columns.
                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 2) == "1") //取出每一行的值
                        {
                            // Unlike the dimension branches, firstColumn is taken from every shown
                            // entry.
                            firstColumn = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                            // Totals and labels are set only for main-table entries, those with
                            // field 4 equal to 0.
                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 4) == "0")//主表列
                            {
                                // Salary totals exist only without a contrast; with
                                // CurrentContrastType 1 or 2, no totals or labels are set.
                                if (SpecialCube == "Salary")//工资
                                {
                                    if (CurrentContrastType == "")
                                    {
                                        string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                        {
                                            // The same OAOrderNum IN list as the count query,
                                            // rebuilt for this sum.
                                            string ourOrderNum = "";
                                            if (OAOrderNum == "")
                                            {
                                                ourOrderNum = "";
                                            }
                                            else
                                            {
                                                string[] allmyOAOrderNum = OAOrderNum.Split(new char[] { char.Parse(",") });
                                                string ordertosql = "";
                                                for (int iorder = 0; iorder < allmyOAOrderNum.Length; iorder++)
                                                {
                                                    if (ordertosql == "")
                                                    {
                                                        ordertosql = "'" + allmyOAOrderNum[iorder].Replace("'", "''") + "'";
                                                    }
                                                    else
                                                    {
                                                        ordertosql = ordertosql + ",'" + allmyOAOrderNum[iorder].Replace("'", "''") + "'";
                                                    }
                                                }
                                                ourOrderNum = " and OAOrderNum in (" + ordertosql + ") ";
                                            }

                                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                            {
                                                // Salary sums skip rows whose SalaryReleaseKey is
                                                // '2'; otherwise they share the count's filters.
                                                Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                           ")=0 then 0 else cast(" + getColumnName + " as real)*100 end) " +
                                           "FROM " + NameKey.Replace("Cube", "") + "Bill  where SalaryReleaseKey<>'2'and RoleID=@RoleID" + ourOrderNum + tableString + strpassedTwo;
                                            }
                                            else
                                            {
                                                Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                            ")=0 then 0 else cast(" + getColumnName + " as real) end) " +
                                            "FROM " + NameKey.Replace("Cube", "") + "Bill  where SalaryReleaseKey<>'2'and RoleID=@RoleID" + ourOrderNum + tableString + strpassedTwo;
                                            }

                                            // Stored under the bare column name for userdata.
                                            Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                        }
                                        else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2") //合计列
                                        {
                                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                        || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                            {
                                                // Value-column label for pair-producing types.
                                                Sumarycolums[getColumnName + "Value"] = "合计:";
                                            }
                                            else
                                            {
                                                Sumarycolums[getColumnName] = "合计:";
                                            }
                                        }
                                    }
                                }
                                else if (SpecialCube == "OA")
                                {
                                    // OA sums read CubeDefination with the same template, search
                                    // and Passed filters as its count.
                                    string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                       ")=0 then 0 else cast(" + getColumnName + " as real)*100 end) " +
                                       "FROM CubeDefination  where isTemplate=@isTemplate " + tableString + strpassedTwo;
                                        }
                                        else
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                       ")=0 then 0 else cast(" + getColumnName + " as real) end) " +
                                       "FROM CubeDefination  where isTemplate=@isTemplate " + tableString + strpassedTwo;
                                        }
                                        // Stored for userdata like the other totals.
                                        Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                    }
                                    else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2") //合计列
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                       || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                       || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                        {
                                            Sumarycolums[getColumnName + "Value"] = "合计:";
                                        }
                                        else
                                        {
                                            Sumarycolums[getColumnName] = "合计:";
                                        }
                                    }
                                }
                                else if (SpecialCube == "OAMain")
                                {
                                    // OAMain sums read OAMainCubeDefination.
                                    string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                       ")=0 then 0 else cast(" + getColumnName + " as real)*100 end) " +
                                       "FROM OAMainCubeDefination  where isTemplate=@isTemplate " + tableString + strpassedTwo;
                                        }
                                        else
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                       ")=0 then 0 else cast(" + getColumnName + " as real) end) " +
                                       "FROM OAMainCubeDefination  where isTemplate=@isTemplate " + tableString + strpassedTwo;
                                        }
                                        Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                    }
                                    else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2") //合计列
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                       || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                       || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                        {
                                            Sumarycolums[getColumnName + "Value"] = "合计:";
                                        }
                                        else
                                        {
                                            Sumarycolums[getColumnName] = "合计:";
                                        }
                                    }
                                }
                                else if (SpecialCube == "Dim")
                                {
                                    // Dim-variant sums read DimDefination.
                                    string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                       ")=0 then 0 else cast(" + getColumnName + " as real)*100 end) " +
                                       "FROM DimDefination  where isTemplate=@isTemplate " + tableString + strpassedTwo;
                                        }
                                        else
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                       ")=0 then 0 else cast(" + getColumnName + " as real) end) " +
                                       "FROM DimDefination  where isTemplate=@isTemplate " + tableString + strpassedTwo;
                                        }
                                        Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                    }
                                    else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2") //合计列
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                      || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                       || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                        {
                                            Sumarycolums[getColumnName + "Value"] = "合计:";
                                        }
                                        else
                                        {
                                            Sumarycolums[getColumnName] = "合计:";
                                        }
                                    }
                                }
                                else
                                {
                                    // Default cube sums read the bill table with the role,
                                    // OAOrderNum, search and Passed filters of its count, and
                                    // without the SalaryReleaseKey filter.
                                    string getColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                    if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1" && fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4") //求和
                                    {
                                        string ourOrderNum = "";
                                        if (OAOrderNum == "")
                                        {
                                            ourOrderNum = "";
                                        }
                                        else
                                        {
                                            string[] allmyOAOrderNum = OAOrderNum.Split(new char[] { char.Parse(",") });
                                            string ordertosql = "";
                                            for (int iorder = 0; iorder < allmyOAOrderNum.Length; iorder++)
                                            {
                                                if (ordertosql == "")
                                                {
                                                    ordertosql = "'" + allmyOAOrderNum[iorder].Replace("'", "''") + "'";
                                                }
                                                else
                                                {
                                                    ordertosql = ordertosql + ",'" + allmyOAOrderNum[iorder].Replace("'", "''") + "'";
                                                }
                                            }
                                            ourOrderNum = " and OAOrderNum in (" + ordertosql + ") ";
                                        }

                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                        {
                                            // Percent scaling as elsewhere: stored 0.1 counts as
                                            // 10.
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                       ")=0 then 0 else cast(" + getColumnName + " as real)*100 end) " +
                                       "FROM " + NameKey.Replace("Cube", "") + "Bill  where RoleID=@RoleID" + ourOrderNum + tableString + strpassedTwo;
                                        }
                                        else
                                        {
                                            Mycom2.CommandText = "select sum(case when ISNUMERIC(" + getColumnName +
                                       ")=0 then 0 else cast(" + getColumnName + " as real) end) " +
                                       "FROM " + NameKey.Replace("Cube", "") + "Bill  where RoleID=@RoleID" + ourOrderNum + tableString + strpassedTwo;
                                        }
                                        // Stored under the bare column name.
                                        Sumarycolums[getColumnName] = Mycom2.ExecuteScalar().ToString();
                                    }
                                    else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2") //合计列
                                    {
                                        if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6"
                                       || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66"
                                       || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")//带外键的复杂控件
                                        {
                                            Sumarycolums[getColumnName + "Value"] = "合计:";
                                        }
                                        else
                                        {
                                            Sumarycolums[getColumnName] = "合计:";
                                        }
                                    }
                                }
                            }

                            // Column emission and position bookkeeping match the Simple dimension
                            // branch.
                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "6" || fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "66")
                            {
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 7) == "Complex")
                                {
                                    // Three columns for a Complex enum entry: key, Value and
                                    // attribute key.
                                    rowstr += "," + firstColumn + "," + firstColumn + "Value," + firstColumn.Replace("Key", "") + "AttriKey";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                    selcolnum += 2;
                                }
                                else
                                {
                                    rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                    selcolnum++;
                                    if (firstColumn == ChangeRowSearchKey)
                                    {
                                        changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                    }
                                    selcolnum++;
                                }
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "5")
                            {
                                // A time column records its position in both time structures.
                                rowstr += "," + firstColumn;
                                selcolnum++;
                                contimecolumsolidlist.Add(selcolnum - 1);

                                needR = needprepareKIPTime.NewRow();
                                needR["timetype"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 5);
                                needR["timeid"] = selcolnum - 1;
                                needprepareKIPTime.Rows.Add(needR);
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "2")
                            {
                                // Key and Value pair, two positions.
                                rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                selcolnum++;
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                }
                                selcolnum++;
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "7")
                            {
                                // The duplicated column keeps two positions.
                                rowstr += "," + firstColumn + "," + firstColumn;
                                selcolnum++;
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列 image
                                }
                                selcolnum++;
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "8")
                            {
                                // Types 8, 9, 13 and 14 select the constant 1 for one position
                                // each.
                                rowstr += ",1";
                                selcolnum++;
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                }
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "9")
                            {
                                rowstr += ",1";
                                selcolnum++;
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                }
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "12")
                            {
                                rowstr += "," + firstColumn + "," + firstColumn + "Value";
                                selcolnum++;
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                }
                                selcolnum++;
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "13")
                            {
                                rowstr += ",1";
                                selcolnum++;
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                }
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "14")
                            {
                                rowstr += ",1";
                                selcolnum++;
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                }
                            }
                            else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "4")
                            {
                                // Percent positions are recorded for getpointstr.
                                rowstr += "," + firstColumn;
                                selcolnum++;
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 9) == "%")
                                {
                                    percentColumns.Add(selcolnum - 1);
                                }
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                }
                            }
                            else
                            {
                                rowstr += "," + firstColumn;
                                selcolnum++;
                                if (firstColumn == ChangeRowSearchKey)
                                {
                                    changeuirows.Add(selcolnum - 1);//获取每行动态更改的列
                                }
                            }

                            // Type 11 positions are recorded after the column is appended.
                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "11")
                            {
                                oilplatformConstColumns.Add(selcolnum - 1);//获取油水图的标记
                            }

                            // Cube type 8 columns also prepare KPI totals, which dimension
                            // branches do not.
                            if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 3) == "8")
                            {
                                needForwardColumn.Add(selcolnum - 1);
                                //获取预处理数据
                                needR = needprepareKPI.NewRow();
                                needR["positionid"] = selcolnum - 1;
                                needR["kpiid"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 5);
                                needR["kpipara"] = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 6);

                                string kpiColumnName = fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 1);
                                // Summary mode 1 sets needsumary and sqlcolumn on the KPI row and
                                // starts the total at "0". The row loop grows that total whenever
                                // getpointstr reports the cell as a summary column under this
                                // name.
                                if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "1")
                                {
                                    needR["needsumary"] = "1";
                                    needR["sqlcolumn"] = kpiColumnName;
                                    Sumarycolums[kpiColumnName] = "0";
                                }
                                else if (fromhelper.GetSubString(valuesFromDB[i].ToString(), "|", 8) == "2")
                                {
                                    // Summary mode 2 puts the label on the KPI column itself.
                                    Sumarycolums[kpiColumnName] = "合计:";
                                }
                                // The row is added only after the summary fields are set.
                                needprepareKPI.Rows.Add(needR);
                                baseKPIClass baseKPIInfo = new baseKPIClass();
                                // Base KPI information is read once per column, under the same
                                // position key.
                                baseKPIInfo = fromhelper.GetbaselKPI(linkconn, needR["kpiid"].ToString());
                                MyKPI[selcolnum - 1] = baseKPIInfo;
                            }
                        }
                    }

                    if (selcolnum > 0)
                    {
                        // Rounded-up page count; in random mode it comes from RandomNum, so 50 at
                        // 20 per page gives 3.
                        total = (int)Math.Ceiling((double)records / PagerNum);
                    }
                    else
                    {
                        total = 0;
                    }

                    // Rows skipped for earlier pages.
                    trirows = (PagerIndex - 1) * PagerNum;

                    // OA template page, filtered on @isTemplate, @RoleID and Passed in both halves
                    // and paged on TableID.
                    if (SpecialCube == "OA")
                    {
                        Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr + " FROM CubeDefination";
                        Mycom2.CommandText = Mycom2.CommandText + " WHERE isTemplate=@isTemplate and RoleID=@RoleID" +
                            strpassedTwo + " and TableID not in (select top " + trirows.ToString() +
                            " TableID from CubeDefination where isTemplate=@isTemplate and RoleID=@RoleID " + tableString + strpassedTwo +
                            " order by " + OrderName + " " + sord + ") " + tableString + " order by " + OrderName + " " + sord;
                    }
                    else if (SpecialCube == "OAMain")
                    {
                        // The same paging over OAMainCubeDefination.
                        Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr + " FROM OAMainCubeDefination";
                        Mycom2.CommandText = Mycom2.CommandText + " WHERE isTemplate=@isTemplate and RoleID=@RoleID" +
                            strpassedTwo + " and TableID not in (select top " + trirows.ToString() +
                            " TableID from OAMainCubeDefination where isTemplate=@isTemplate and RoleID=@RoleID " + tableString + strpassedTwo +
                            " order by " + OrderName + " " + sord + ") " + tableString + " order by " + OrderName + " " + sord;
                    }
                    else if (SpecialCube == "Dim")
                    {
                        // The same paging over DimDefination.
                        Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr + " FROM DimDefination";
                        Mycom2.CommandText = Mycom2.CommandText + " WHERE isTemplate=@isTemplate and RoleID=@RoleID" +
                            strpassedTwo + " and TableID not in (select top " + trirows.ToString() +
                            " TableID from DimDefination where isTemplate=@isTemplate and RoleID=@RoleID " + tableString + strpassedTwo +
                            " order by " + OrderName + " " + sord + ") " + tableString + " order by " + OrderName + " " + sord;
                    }
                    else if (SpecialCube == "needemailnum")
                    {
                        // The needemailnum page uses the same derived table as its count and
                        // exposes the agent key as TableID, so it sits in the key position.
                        Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " dev.olapkey as TableID,dev.maindemoname,dev.sourcekey,dev.fatherkeyvalue,c.positionkeyvalue,dev.email FROM " +
                            "(select a.olapkey,a.maindemoname,a.sourcekey,a.fatherkeyvalue,a.email,count(b.agentkey) as needmailnum from olapagentdim as a left " +
                            "join TrainingPlanFactBill as b on a.olapkey=b.agentkey where a.ifdel=0 and a.ifleaf=1 " + (cubeAttriDim == "2" ? "" : "and a.olapkey in (" + cubeAttriDim + ") ") + "group by " +
                            "a.olapkey,a.maindemoname,a.sourcekey,a.fatherkeyvalue,a.email) as dev inner join olapagentattridim as c on dev.olapkey = c.olapkey " +
                            "where dev.needmailnum=0 and c.ifdel=0";
                        // The exclusion subquery repeats the derived table under the aliases dev2,
                        // aa, bb and cc and orders it the same way, so it picks the agent keys of
                        // earlier pages.
                        Mycom2.CommandText = Mycom2.CommandText + " and dev.olapkey not in (SELECT top " + trirows.ToString() + " dev2.olapkey as TableID FROM " +
                            "(select aa.olapkey,aa.maindemoname,aa.sourcekey,aa.fatherkeyvalue,aa.email,count(bb.agentkey) as needmailnum from olapagentdim as aa left " +
                            "join TrainingPlanFactBill as bb on aa.olapkey=bb.agentkey where aa.ifdel=0 and aa.ifleaf=1 " + (cubeAttriDim == "2" ? "" : "and aa.olapkey in (" + cubeAttriDim + ") ") + "group by " +
                            "aa.olapkey,aa.maindemoname,aa.sourcekey,aa.fatherkeyvalue,aa.email) as dev2 inner join olapagentattridim as cc on dev2.olapkey = cc.olapkey " +
                            "where dev2.needmailnum=0 and cc.ifdel=0 order by " + OrderName + " " + sord + ") order by " + OrderName + " " + sord;
                    }
                    else
                    {
                        // Row limit for the bill-table page.
                        int readflobnum = 0;

                        if (byRandom != "")
                        {
                            // Random mode caps the limit at the records left: RandomNum 50,
                            // PagerNum 20 and page 3 give trirows 40 and a limit of 10.
                            if ((records - trirows) > PagerNum)
                            {
                                readflobnum = PagerNum;
                            }
                            else
                            {
                                readflobnum = records - trirows;
                            }
                        }
                        else
                        {
                            // Normal mode always asks for a full page.
                            readflobnum = PagerNum;
                        }

                        // Bill-table page select; currentrandom is empty outside random mode.
                        Mycom2.CommandText = "SELECT top " + readflobnum.ToString() + " " + rowstr + currentrandom + " FROM " + NameKey.Replace("Cube", "") + "Bill";

                        // Salary contrasts build the lookup for the compared row from the same
                        // rowstr, so its columns line up with the page's columns.
                        if (SpecialCube == "Salary")
                        {
                            if (CurrentContrastType == "1") //同比
                            {
                                // Type 1 looks up the same bill table.
                                Currentkeybefore20 = "SELECT top 1 " + rowstr + " FROM " + NameKey.Replace("Cube", "") + "Bill";
                            }
                            else if (CurrentContrastType == "2")//环比
                            {
                                // Type 2 looks up FactImportPayFactBill.
                                Currentkeybefore20 = "SELECT top 1 " + rowstr + " FROM FactImportPayFactBill";
                            }
                        }

                        // OAOrderNum IN list, built the same way as for the count.
                        string ourOrderNum = "";
                        if (OAOrderNum == "")
                        {
                            ourOrderNum = "";
                        }
                        else
                        {
                            string[] allmyOAOrderNum = OAOrderNum.Split(new char[] { char.Parse(",") });
                            string ordertosql = "";
                            for (int iorder = 0; iorder < allmyOAOrderNum.Length; iorder++)
                            {
                                if (ordertosql == "")
                                {
                                    ordertosql = "'" + allmyOAOrderNum[iorder].Replace("'", "''") + "'";
                                }
                                else
                                {
                                    ordertosql = ordertosql + ",'" + allmyOAOrderNum[iorder].Replace("'", "''") + "'";
                                }
                            }
                            ourOrderNum = " and OAOrderNum in (" + ordertosql + ") ";
                        }

                        // In random mode the exclusion subquery has no ORDER BY, while the outer
                        // query sorts on the Random column.
                        if (byRandom != "")//随机取数据
                        {
                            Mycom2.CommandText = Mycom2.CommandText + " WHERE RoleID=@RoleID" + strpassedTwo + ourOrderNum + " and TableID not in (select top " + trirows.ToString() +
                                " TableID from " + NameKey.Replace("Cube", "") + "Bill where RoleID=@RoleID " + ourOrderNum + tableString + strpassedTwo +
                                ") " + tableString + " order by " + OrderName + " " + sord;
                        }
                        else
                        {
                            // Normal paging: the inner and outer halves share the role,
                            // OAOrderNum, search and Passed filters and the same ORDER BY.
                            Mycom2.CommandText = Mycom2.CommandText + " WHERE RoleID=@RoleID" + strpassedTwo + ourOrderNum + " and TableID not in (select top " + trirows.ToString() +
                                " TableID from " + NameKey.Replace("Cube", "") + "Bill where RoleID=@RoleID " + ourOrderNum + tableString + strpassedTwo + " order by " + OrderName + " " + sord +
                                ") " + tableString + " order by " + OrderName + " " + sord;
                        }

                        if (SpecialCube == "Salary")
                        {
                            if (CurrentContrastType == "1") //同比
                            {
                                // Type 1 completes the lookup with gotFromWhere; the AgentKey
                                // filter is appended per row.
                                Currentkeybefore20 = Currentkeybefore20 + " WHERE RoleID=@RoleID" + strpassedTwo + ourOrderNum + gotFromWhere;
                            }
                            else if (CurrentContrastType == "2")//环比
                            {
                                // Type 2 completes the lookup with tableString instead.
                                Currentkeybefore20 = Currentkeybefore20 + " WHERE RoleID=@RoleID" + strpassedTwo + ourOrderNum + tableString;
                            }
                        }
                    }
                }
                else if (FromWhere == "WorkForm")
                {
                    // WorkForm lists every row of the WorkForm table with a fixed column list and
                    // no role filter.
                    Mycom2.CommandText = "SELECT count(*) FROM WorkForm ";
                    rowstr = "WorkFormID, WFPID, WFID, NameKey, RealNameKey, WFPName, WorkFormName, WorkFormScipt, WorkFormFromWhere, WorkFormDimType,TargetPageID, ifshow,DimSolutionID,ShowOrder,Icon,ifAdd,ifModify,ifDel,ifImport,ifExport,ifMainTable";
                    // The 21 names in rowstr, so every selected column is read.
                    selcolnum = 21;
                    if (OrderName == "")
                    {
                        // Default sort is the WorkForm key.
                        OrderName = "WorkFormID";
                    }
                    // Count and paging follow the same arithmetic as the other sources.
                    records = (int)Mycom2.ExecuteScalar();
                    total = (int)Math.Ceiling((double)records / PagerNum);
                    trirows = (PagerIndex - 1) * PagerNum;

                    Mycom2.CommandText = "SELECT top " + PagerNum.ToString() + " " + rowstr + " FROM WorkForm";
                    // Paging on WorkFormID with NOT IN, as elsewhere.
                    Mycom2.CommandText = Mycom2.CommandText + " WHERE WorkFormID not in (select top " + trirows.ToString() +
                        " WorkFormID from  WorkForm order by " + OrderName + " " + sord + ") order by " + OrderName + " " + sord;
                }

                // Errors from here on are rethrown with the current command text in front. Any
                // FromWhere other than the three handled leaves CommandText empty, so
                // ExecuteReader fails here.
                try
                {
                    // The reader holds myconn until it is closed, which is why per-row lookups run
                    // on linkconn through Mycom.
                    SqlDataReader dr = Mycom2.ExecuteReader();
                    SqlDataAdapter da = new SqlDataAdapter();
                    DataSet ds = new DataSet();
                    // AddWithKey brings primary key information into the filled table.
                    da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    // The adapter fills from Mycom, whose text is set per row for Salary
                    // contrasts.
                    da.SelectCommand = Mycom;
                    SqlCommandBuilder custTablebuilder = new SqlCommandBuilder(da);

                    // Contrast differences as "rowid:column:difference" items joined with "~";
                    // sent as Contractcells.
                    string emailchangeRange = "";

                    // Comma list of the AGENTKEY values shown on this page, for the leaver query
                    // after the loop.
                    string agentkeylist = "";
                    while (dr.Read())
                    {
                        // Incremented first, so the first row's id is 1.
                        showrownum++; //记录行数
                        JQGrid.Row myrow = new JQGrid.Row();
                        myrow.id = showrownum;
                        // Holds the compared Salary row for this row, cell by cell in the same
                        // column order.
                        JQGrid.Row myconpo = new JQGrid.Row();

                        if (SpecialCube == "Salary")
                        {
                            // For each page row, the compared row is the top 1 match for the same
                            // AgentKey.
                            if (CurrentContrastType == "1" || CurrentContrastType == "2")
                            {
                                string agentkeyValue = "";
                                string searchagentkeyValue = "";
                                // Read by name, so a Salary contrast needs AgentKey among the
                                // selected columns; otherwise the reader throws
                                // IndexOutOfRangeException.
                                agentkeyValue = dr["AgentKey"].ToString(); //在工资中,用来对比的
                                // Appends the agent filter to the prebuilt contrast query; @RoleID
                                // and @Passed are already on Mycom.
                                searchagentkeyValue = Currentkeybefore20 + " and  AgentKey =@AgentKey";

                                Mycom.CommandText = searchagentkeyValue;
                                // Updates the parameter declared empty on Mycom.
                                Mycom.Parameters["@AgentKey"].Value = agentkeyValue;
                                // Clearing the DataSet first keeps Tables[0] to this agent's
                                // result.
                                ds.Clear();
                                da.Fill(ds, "contact");
                                // With no compared row, myconpo stays empty and no differences are
                                // recorded for this row.
                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    // Copies selcolnum columns, matching the cells the loop below
                                    // reads.
                                    for (int j = 0; j < selcolnum; j++)
                                    {
                                        myconpo.cell.Add(ds.Tables[0].Rows[0][j].ToString());
                                    }
                                }
                            }
                        }

                        // One pass per selected column; extra columns such as Random are not read.
                        for (int i = 0; i < selcolnum; i++)
                        {
                            string isSumarycolumn = "";
                            string isSumarycolumnName = "";
                            // Cleared before each cell so getpointstr starts with an empty
                            // FactResultDt.
                            fromhelper.FactResultDt.Rows.Clear();
                            // getpointstr receives the reader, position i and every position list
                            // built above, and returns the cell's text. Its out values say whether
                            // the cell adds to a running total, and under which Sumarycolums name.
                            rowstr = getpointstr(oilplatformConstColumns, needForwardColumn, MyKPI, needprepareKPI, percentColumns, contimecolumsolidlist,
                                needprepareKIPTime, needforwardvalues, i, dr, fromhelper, conchangeKPIcolumn, out isSumarycolumn, out isSumarycolumnName, OAMainOrderNum, OAOrderNum, SearchTimeType, SearchTimeStart);

                            // Column names are compared in upper case, so AgentKey, AGENTKEY and
                            // agentkey all count.
                            if (dr.GetName(i).ToUpper() == "AGENTKEY")
                            {
                                if (agentkeylist == "")
                                {
                                    // The first agent key starts the list without a comma.
                                    agentkeylist = rowstr;
                                }
                                else
                                {
                                    agentkeylist = agentkeylist + "," + rowstr;
                                }
                                // Stored by row id for the leaver lookup after the loop.
                                userRow[myrow.id.ToString()] = rowstr;
                            }

                            if (SpecialCube == "Salary")
                            {
                                if (CurrentContrastType == "1" || CurrentContrastType == "2")
                                {
                                    // A difference is recorded only when a compared row exists,
                                    // the column is not StartTimeFrom, and the two texts differ.
                                    if (myconpo.cell.Count > 0
                                   && dr.GetName(i) != "StartTimeFrom" && rowstr != myconpo.cell[i])
                                    {
                                        string conchangeRange = "";

                                        double conrowstrdouble = 0;
                                        double myconpo1double = 0;
                                        // When both values are numeric, a positive difference gets
                                        // a "+": 5200 against 5000 gives "+200", and 4800 gives
                                        // "-200". Otherwise the difference stays empty and only
                                        // the row and column are recorded.
                                        if (Double.TryParse(rowstr, out conrowstrdouble)
                                            && Double.TryParse(myconpo.cell[i].ToString(), out myconpo1double))
                                        {
                                            if ((conrowstrdouble - myconpo1double) > 0)
                                            {
                                                conchangeRange = "+" + (conrowstrdouble - myconpo1double).ToString();
                                            }
                                            else
                                            {
                                                conchangeRange = (conrowstrdouble - myconpo1double).ToString();
                                            }
                                        }

                                        // For example "3:Col:+200~4:Col:" after two changed cells.
                                        if (emailchangeRange == "")
                                        {
                                            emailchangeRange = myrow.id.ToString() + ":" + dr.GetName(i) + ":" + conchangeRange;
                                        }
                                        else
                                        {
                                            emailchangeRange = emailchangeRange + "~" + myrow.id.ToString() + ":" + dr.GetName(i) + ":" + conchangeRange;
                                        }
                                    }
                                }
                            }

                            // Running totals: a stored "1200.5" and a cell "300" give "1500.5". If
                            // either fails to parse, the stored text is unchanged. A name missing
                            // from Sumarycolums throws KeyNotFoundException.
                            if (isSumarycolumn == "1")
                            {
                                double sumarydouble = 0;
                                double realvaluedouble = 0;
                                if (Double.TryParse(Sumarycolums[isSumarycolumnName], out sumarydouble)
                                    && Double.TryParse(rowstr, out realvaluedouble))
                                {
                                    Sumarycolums[isSumarycolumnName] = (sumarydouble + realvaluedouble).ToString();
                                }
                            }

                            // Rows whose change-key cell equals ChangeRowSearchKeyValue are marked
                            // by id.
                            if (changeuirows.Contains(i) && rowstr == ChangeRowSearchKeyValue)//如果时change列
                            {
                                if (currentshowmulline == "")
                                {
                                    // The first marked row starts the list without a separator.
                                    currentshowmulline = myrow.id.ToString();
                                }
                                else
                                {
                                    currentshowmulline = currentshowmulline + "~" + myrow.id.ToString();
                                }
                            }
                            // Cells are added in result-column order, so a cell's index equals its
                            // reader position.
                            myrow.cell.Add(rowstr);
                        }

                        // The row is added after all its cells are in.
                        grid.rows.Add(myrow);
                    }
                    // Closing the reader frees myconn before the remaining reads.
                    dr.Close();

                    // Markers share userdata with the column totals under fixed key names.
                    Sumarycolums["Changeuirows"] = currentshowmulline;
                    // Empty unless a Salary contrast found differences.
                    Sumarycolums["Contractcells"] = emailchangeRange;

                    string leaveendTime = "";
                    // The leaver query runs only when the page showed an AGENTKEY column.
                    if (agentkeylist != "")
                    {
                        // Reads olapkey and endtime for shown agents whose ifdel is 1;
                        // agentkeylist is spliced into the IN list as the cell values were read.
                        ArrayList leaveusers = fromhelper.GetValuesFromDB("", "ifdel", "1", linkconn, "olapagentdim", "olapkey,endtime", "olapkey in (" + agentkeylist + ")");
                        if (leaveusers.Count > 0)
                        {
                            for (int ie = 0; ie < leaveusers.Count; ie++)
                            {
                                // Each leaver is matched against every row's agent key, so an
                                // agent shown in several rows marks each of them.
                                foreach (string getmi in userRow.Keys)
                                {
                                    if (userRow[getmi] == fromhelper.GetSubString(leaveusers[ie].ToString(), "|", 1))
                                    {
                                        // DateTime.Parse throws FormatException if an endtime
                                        // field does not parse.
                                        DateTime endtime = DateTime.Parse(fromhelper.GetSubString(leaveusers[ie].ToString(), "|", 2));
                                        // Year, month and day without zero padding, joined by "-";
                                        // each item is rowid:date, and items are joined with "~".
                                        string getleavetime = endtime.Year.ToString() + "-" + endtime.Month.ToString() + "-" + endtime.Day.ToString();

                                        if (leaveendTime == "")
                                        {
                                            leaveendTime = getmi + ":" + getleavetime;
                                        }
                                        else
                                        {
                                            leaveendTime = leaveendTime + "~" + getmi + ":" + getleavetime;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Empty when no shown agent has left.
                    Sumarycolums["Leaveagentcells"] = leaveendTime;
                    // All userdata collected so far is attached in one assignment, so later keys
                    // would not be sent.
                    grid.userdata = Sumarycolums;

                    // Closed here as well as at the end of the using block, which disposes both
                    // connections again if a failure skips this part.
                    if (linkconn.State == ConnectionState.Open)
                    {
                        linkconn.Close();
                    }
                    linkconn.Dispose();
                    if (myconn.State == ConnectionState.Open)
                    {
                        myconn.Close();
                    }
                    myconn.Dispose();
                    da.Dispose();
                    Mycom2.Dispose();
                    Mycom.Dispose();
                }
                catch (Exception e)
                {
                    // The new exception's text is the failing command text, "|", and the full
                    // original exception text; the original is not kept as InnerException.
                    throw new Exception(Mycom2.CommandText + "|" + e.ToString());
                }
            }

            // total, page and records are set after the using block; page echoes PagerIndex.
            grid.total = total;
            grid.page = PagerIndex;
            grid.records = records;

            // JavaScriptSerializer writes the grid's public members as JSON, with userdata as an
            // object keyed by the Sumarycolums names.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(grid);
        }
    }
}
