/*
 * Builds one page of grid data as a JSON string from a bill table chosen by NameKey, with an
 * optional join to OAOrderFactBill. The sort, name, dimension and attribute inputs are cleaned
 * first, and SearchConditionStr is turned into a SQL filter by the model. Column definitions are
 * then loaded from CubeDefination and counted and summed. A select list is built from the
 * definitions, and the reader index of each special column (user, KPI, date, highlight key) is
 * noted along the way. The page is read with a TOP / NOT IN query, and each cell is formatted by
 * its column kind. KPI cells are computed per row through model.GetKPIValue, and the rows, totals
 * and summary data are serialized together.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;                      
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Web.Security;
using System.Collections;
using System.Web.Services.Protocols;
using System.Configuration;
using System.Data;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        
        #region "获得Json的数据"
        /// <summary>
        /// Returns the serialized JQGrid for page PagerIndex (1-based) of PagerNum rows. Only
        /// RoleID goes in as a SQL parameter; OrderName, sord, NameKey, DimsolutionID and the
        /// attribute names are put into the SQL text after the checks below. isTemplate "0" reads
        /// the bill table joined to OAOrderFactBill with aliases a and b. "1" reads the bill table
        /// alone with no aliases. For any other value no count query text is built for this
        /// command.
        /// </summary>
        protected string GetCubeContextJsonforChose(string RoleID,
                                            Int16 PagerIndex, Int16 PagerNum,
                                            string OrderName,
                                            string sord,
                                                string NameKey, string CubeID, string DimsolutionID, string SearchConditionStr,
                                                string CubeStr, string OASolutionKey, string isTemplate,
                                                string ChangeRowSearchKey, string ChangeRowSearchKeyValue, string SearchTimeType, string SearchTimeStart)
        {
            // Filled by getSearchConditionStr; when non-empty it is prefixed with " and " into
            // OtherCondition, which is appended after the RoleID predicate of the count, sum and
            // page queries.
            string NewSearchConditionStr = string.Empty;
            string OtherCondition = "";
            int J = 0;
            int PagerCount = 0;
            int penum = 0;
            // Counts the columns placed in the select list so far, so it is also the reader index
            // of the next column. It starts at 2 for TableID and FullOrderNum in the joined form
            // and is set to 1 for the template form. Every branch of the field loop must add
            // exactly as many as it appends, or the recorded positions point at the wrong reader
            // columns.
            int FieldNum = 2;
            string RowValue = "";
            int RetrunRowNum = 0;
            string SqlText = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb model = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            JQGrid jqGrid = new JQGrid();


            // Reader indexes of the column named ChangeRowSearchKey; per row its value is compared
            // with ChangeRowSearchKeyValue to collect row ids into userdata.
            ArrayList PasswordField = new ArrayList();
            // Becomes jqGrid.userdata: column name to a sum or the "合计:" label, plus the
            // "Changeuirows" entry added after reading.
            Dictionary<string, string> SumaryField = new Dictionary<string, string>();
            // Reader positions of KPI columns (control type 8), whose cell text is computed per
            // row instead of read.
            ArrayList KPIField = new ArrayList();
            // Reader positions of control type 11 columns, whose text is passed through
            // model.GetPassword.
            ArrayList UserField = new ArrayList();
            // Reader positions of date columns (control type 5), reformatted by the time type
            // stored in DateTable.
            ArrayList DateField = new ArrayList();
            // KPI definition per KPI column position, fetched once while building the select list
            // so the row loop does not fetch it again for every row.
            Dictionary<int, DLLforSatisfyWeb.baseKPIClass> baseKPIField = new Dictionary<int, DLLforSatisfyWeb.baseKPIClass>();
            // Named KPI parameters for one KPI cell; cleared before each parameter string is
            // parsed and handed to GetKPIValue.
            Dictionary<string, string> KPIParaValue = new Dictionary<string, string>();

            // One row per KPI column: its reader position, the KPI id from definition field 5 and
            // the "~"-separated parameter string from field 6.
            DataTable KPITable = new DataTable();
            KPITable.Columns.Add("positionid");
            KPITable.Columns.Add("kpiid");
            KPITable.Columns.Add("kpipara");


            // One row per date column: the time type from definition field 5 and the reader
            // position it formats.
            DataTable DateTable = new DataTable();
            DateTable.Columns.Add("timetype");
            DateTable.Columns.Add("timeid");
            DataRow tmprow = null;

            bool useCurrentUser = false;

            string bosFieldStr = "";
            // Each name taken from CubeStr is wrapped in single quotes with inner quotes doubled
            // before joining into this list.
            string attriFieldStr = "''";//没有列时 in ('') 不取定义列
            // Holds the first GetChildsbyFatherID result for a literal current-user parameter,
            // reused by every later KPI cell and row in this call.
            string kpifatheridValue = "";

            // Disposed in the finally block, so a failing query still releases it; the exception
            // itself goes to the caller.
            SqlConnection HROKcon3 = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);

            try
            {
                HROKcon3.Open();
                // The model's methods below use this open connection, so it is assigned right
                // after Open and before any of them is called.
                model.cnOKcon = HROKcon3;
                // OrderName goes straight into ORDER BY, so anything but word characters falls
                // back to TableID; for example "Name desc" becomes TableID.
                if (OrderName == null || !Regex.IsMatch(OrderName, @"^\w+$"))
                {
                    OrderName = "TableID";
                }
                // Any case of asc or desc is kept; anything else becomes empty, which leaves SQL
                // Server's default ascending order.
                if (sord == null || (sord.ToLower() != "asc" && sord.ToLower() != "desc"))
                {
                    sord = "";
                }
                // Non-word characters are dropped, for example "Sale-Cube" becomes "SaleCube". The
                // table name later is NameKey with every "Cube" removed plus "Bill", so "SaleCube"
                // reads SaleBill.
                NameKey = Regex.Replace(NameKey ?? "", @"[^\w]", "");

                string OASolutionStr = "";
                // A null key also passes this test, since null differs from "", and then yields
                // the filter OASolutionKey =''.
                if (OASolutionKey != "")
                {
                    OASolutionStr = " and OASolutionKey ='" + (OASolutionKey ?? "").Replace("'", "''") + "'";
                }
                string NameKeytmp = "Cube";
                string CubeColumn = "";
                string OperatorLinkby = "";
                string SearchValue = "";

                string OtherSearchConditionStr = "";
                string SearchValueType = "";
                string SearchValueFrom = "";
                // Only the cube id and SearchConditionStr are passed with content here. The
                // translated filter comes back through the ref NewSearchConditionStr, along with
                // the other ref outputs.
                model.getSearchConditionStr(NameKeytmp, CubeColumn, CubeID, null, null, SearchConditionStr, OperatorLinkby, SearchValue, ref NewSearchConditionStr, ref SearchValueType, ref SearchValueFrom, ref OtherSearchConditionStr);

                if (NewSearchConditionStr != "")
                {
                    // The leading " and " lets the text be appended after "RoleID=@RoleID"
                    // unchanged.
                    OtherCondition = " and " + NewSearchConditionStr;
                }

                if (OtherSearchConditionStr != "")
                {
                    OtherSearchConditionStr = " and " + OtherSearchConditionStr;
                }
                ArrayList FieldList = new ArrayList();
                // CubeStr is a comma-separated list of items, and each must contain a colon. The
                // part after the first colon is taken as the column name, so "x:Amount,y:Rate"
                // gives 'Amount','Rate'.
                if (CubeStr != "")
                {
                    if (model.CountSubString(CubeStr, ",") == 0)
                    {
                        string[] valuetmp3 = CubeStr.Split(char.Parse(":"));
                        attriFieldStr = "'" + valuetmp3[1].Replace("'", "''") + "'";
                    }
                    else
                    {
                        // Runs once more than the comma count, asking GetSubString for piece i+1,
                        // so every comma-separated item is visited once.
                        for (int i = 0; i < model.CountSubString(CubeStr, ",") + 1; i++)
                        {
                            if (i == 0)
                            {
                                string[] valuetmp3 = model.GetSubString(CubeStr, ",", (i + 1)).Split(char.Parse(":"));
                                attriFieldStr = "'" + valuetmp3[1].Replace("'", "''") + "'";
                            }
                            else
                            {
                                string[] valuetmp3 = model.GetSubString(CubeStr, ",", (i + 1)).Split(char.Parse(":"));
                                attriFieldStr = attriFieldStr + ",'" + valuetmp3[1].Replace("'", "''") + "'";
                            }
                        }
                    }
                }

                // Only digits and commas may reach the IN list; other text is cleared. Dimension 0
                // is always prepended, so "" gives "0,1" and "3,5" gives "0,3,5".
                if (DimsolutionID != null && !Regex.IsMatch(DimsolutionID, @"^[0-9,]*$"))
                {
                    DimsolutionID = "";
                }
                if (DimsolutionID == "")
                {
                    DimsolutionID = "0,1";
                }
                else
                {
                    DimsolutionID = "0," + DimsolutionID;
                }
                // Each entry of FieldList is a "|"-separated string read below by 1-based position
                // in the order of this column list. Position 1 is the column name, 2 the show
                // flag, 3 the control type, 4 fromAttri, 5 and 6 the XML data and condition, 7
                // DimType, 8 the summary flag and 9 the unit. Rows come back ordered by
                // DimsolutionID and then showorder, which fixes the grid's column order.
                FieldList = model.GetValuesFromDB("", "CubeID", NameKey, model.cnOKcon, "CubeDefination", "SQLColumnName,ifShow,ControlNameStr,fromAttri,XMLData,XMLDataCondition,DimType,ifSumary,Unit", "DimsolutionID in (" + DimsolutionID + ") " + OASolutionStr + " and isTemplate='" + (isTemplate ?? "").Replace("'", "''") + "' and ifshow=1 and SQLColumnName in (" + attriFieldStr + ") order by DimsolutionID,showorder");

                SqlCommand command = new SqlCommand();
                command.Connection = HROKcon3;
                // The same command and its RoleID parameter are reused for the count, every sum
                // and the page query.
                command.Parameters.AddWithValue("@RoleID", RoleID ?? "");


                // PagerCount is the total number of rows passing the role and search filters. It
                // drives the page count and the records value returned to the grid.
                if (isTemplate == "0")
                {
                    if (OtherCondition != "")
                    {
                        SqlText = "SELECT count(*) FROM " + NameKey.Replace("Cube", "") + "Bill as a inner join OAOrderFactBill as b on a.OAOrderNum=b.tableid   where a.RoleID=@RoleID" + OtherCondition;
                    }
                    else
                    {
                        SqlText = "SELECT count(*) FROM " + NameKey.Replace("Cube", "") + "Bill as a inner join OAOrderFactBill as b on a.OAOrderNum=b.tableid where a.RoleID=@RoleID";
                    }
                }
                else if (isTemplate == "1")
                {//模版化条件中不能出现JOIN，表名与字段名。
                    // This rewritten OtherCondition is also the one used by the later sum and page
                    // queries in template mode.
                    OtherCondition = OtherCondition.Replace("a.", "").Replace("b.", "");
                    if (OtherCondition != "")
                    {
                        SqlText = "SELECT count(*) FROM " + NameKey.Replace("Cube", "") + @"Bill where RoleID=@RoleID" + OtherCondition;
                    }
                    else
                    {
                        SqlText = "SELECT count(*) FROM " + NameKey.Replace("Cube", "") + @"Bill where RoleID=@RoleID";
                    }
                }


                command.CommandText = SqlText;
                PagerCount = int.Parse(command.ExecuteScalar().ToString());
                // These leading columns fill reader indexes 0 and 1 in the joined form and only 0
                // in the template form, matching the FieldNum start values.
                if (isTemplate == "0")
                {
                    bosFieldStr = "a.TableID,b.FullOrderNum";
                }
                else if (isTemplate == "1")
                {//模版化后表名中不用a.
                    bosFieldStr = "TableID";
                    FieldNum = 1;
                }

                // Only definitions whose show flag (field 2) is "1" add columns; the rest leave
                // the select list and FieldNum unchanged.
                for (J = 0; J < FieldList.Count; J++)
                {
                    if (model.GetSubString(FieldList[J].ToString(), "|", 2) == "1")
                    {
                        RowValue = model.GetSubString(FieldList[J].ToString(), "|", 1);
                        // Summary work only runs for definitions whose field 4 is "0". Summary
                        // flag 1 on a control type 4 column runs a SUM; flag 2 only places the
                        // "合计:" label.
                        if (model.GetSubString(FieldList[J].ToString(), "|", 4) == "0")
                        {
                            string columnname = model.GetSubString(FieldList[J].ToString(), "|", 1);
                            if (model.GetSubString(FieldList[J].ToString(), "|", 8) == "1" && model.GetSubString(FieldList[J].ToString(), "|", 3) == "4")
                            {
                                if (isTemplate == "0")
                                {
                                    if (model.GetSubString(FieldList[J].ToString(), "|", 9) == "%")
                                    {
                                        // Values that ISNUMERIC rejects count as 0, and a "%" unit
                                        // multiplies each value by 100. So "0.25", "abc" and "0.5"
                                        // sum to 75.
                                        SqlText = @"select sum(case when ISNUMERIC(a." + columnname + @")=0 then 0 else cast(a." + columnname + @" as real)*100 end) FROM " + NameKey.Replace("Cube", "") + "Bill as a inner join OAOrderFactBill as b on a.OAOrderNum=b.tableid where a.RoleID=@RoleID" + OtherCondition;
                                    }
                                    else
                                    {
                                        SqlText = @"select sum(case when ISNUMERIC(a." + columnname + @")=0 then 0 else cast(a." + columnname + @" as real) end) FROM " + NameKey.Replace("Cube", "") + "Bill as a inner join OAOrderFactBill as b on a.OAOrderNum=b.tableid where a.RoleID=@RoleID" + OtherCondition;
                                    }
                                }
                                else if (isTemplate == "1")
                                {
                                    if (model.GetSubString(FieldList[J].ToString(), "|", 9) == "%")
                                    {
                                        SqlText = @"select sum(case when ISNUMERIC(" + columnname + @")=0 then 0 else cast(" + columnname + @" as real)*100 end) FROM " + NameKey.Replace("Cube", "") + @"Bill where RoleID=@RoleID" + OtherCondition;
                                    }
                                    else
                                    {
                                        SqlText = @"select sum(case when ISNUMERIC(" + columnname + @")=0 then 0 else cast(" + columnname + @" as real) end) FROM " + NameKey.Replace("Cube", "") + @"Bill where RoleID=@RoleID" + OtherCondition;
                                    }
                                }

                                command.CommandText = SqlText;
                                // Stored as text under the plain column name; a sum over no rows
                                // returns NULL, which becomes an empty string here.
                                SumaryField[columnname] = command.ExecuteScalar().ToString();
                            }
                            else if (model.GetSubString(FieldList[J].ToString(), "|", 8) == "2")
                            {
                                if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "6" || model.GetSubString(FieldList[J].ToString(), "|", 3) == "66" || model.GetSubString(FieldList[J].ToString(), "|", 3) == "2")
                                {//判断是否是合并显示的红线字段,若果是,就把数值放在第二个字段上，第一个字段为名称
                                    // Types 6, 66 and 2 emit a name column and a Value column, so
                                    // the label key gets the "Value" suffix to match the second
                                    // one.
                                    SumaryField[columnname + "Value"] = "合计:";
                                }
                                else
                                {
                                    SumaryField[columnname] = "合计:";
                                }
                            }
                        }

                        // Types 6 and 66 emit two columns, or three when field 7 is "Complex". The
                        // third is the name with "Key" removed plus "AttriKey". In the joined form
                        // "DeptKey" at FieldNum 2 adds a.DeptKey (index 2), a.DeptKeyValue (3) and
                        // a.DeptAttriKey (4). The highlight position is 2 and FieldNum ends at 5.
                        if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "6" || model.GetSubString(FieldList[J].ToString(), "|", 3) == "66")
                        {
                            if (model.GetSubString(FieldList[J].ToString(), "|", 7) == "Complex")
                            {
                                if (isTemplate == "0")
                                {
                                    bosFieldStr = bosFieldStr + ",a." + RowValue + ",a." + RowValue + "Value,a." + RowValue.Replace("Key", "") + "AttriKey";
                                }
                                else if (isTemplate == "1")
                                {
                                    bosFieldStr = bosFieldStr + "," + RowValue + "," + RowValue + "Value,"  + RowValue.Replace("Key", "") + "AttriKey";
                                }

                                // The first increment makes FieldNum - 1 the index of the name
                                // column just added; the later increment skips the remaining Value
                                // columns.
                                FieldNum = FieldNum + 1;
                                if (RowValue == ChangeRowSearchKey)
                                {
                                    PasswordField.Add(FieldNum - 1);
                                }
                                FieldNum = FieldNum + 2;
                            }
                            else
                            {
                                if (isTemplate == "0")
                                {
                                    bosFieldStr = bosFieldStr + ",a." + RowValue + ",a." + RowValue + "Value";
                                }
                                else if (isTemplate == "1")
                                {
                                    bosFieldStr = bosFieldStr + "," + RowValue + "," + RowValue + "Value";
                                }
                                FieldNum = FieldNum + 1;
                                if (RowValue == ChangeRowSearchKey)
                                {
                                    PasswordField.Add(FieldNum - 1);
                                }
                                FieldNum = FieldNum + 1;
                            }
                        }
                        else if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "5")
                        {
                            if (isTemplate == "0")
                            {
                                bosFieldStr = bosFieldStr + ",a." + RowValue;
                            }
                            else if (isTemplate == "1")
                            {
                                bosFieldStr = bosFieldStr + "," + RowValue;
                            }
                            FieldNum = FieldNum + 1;
                            DateField.Add(FieldNum - 1);
                            tmprow = DateTable.NewRow();
                            tmprow["timetype"] = model.GetSubString(FieldList[J].ToString(), "|", 5);
                            tmprow["timeid"] = FieldNum - 1;
                            DateTable.Rows.Add(tmprow);
                        }
                        else if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "2")
                        {
                            if (isTemplate == "0")
                            {
                                bosFieldStr = bosFieldStr + ",a." + RowValue + ",a." + RowValue + "Value";
                            }
                            else if (isTemplate == "1")
                            {
                                bosFieldStr = bosFieldStr + "," + RowValue + "," + RowValue + "Value";
                            }
                            FieldNum = FieldNum + 1;
                            if (RowValue == ChangeRowSearchKey)
                            {
                                PasswordField.Add(FieldNum - 1);
                            }
                            FieldNum = FieldNum + 1;
                        }
                        else if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "7")
                        {
                            if (isTemplate == "0")
                            {
                                bosFieldStr = bosFieldStr + ",a." + RowValue + ",a." + RowValue;
                            }
                            else if (isTemplate == "1")
                            {
                                bosFieldStr = bosFieldStr + "," + RowValue + "," + RowValue;
                            }
                            FieldNum = FieldNum + 1;
                            if (RowValue == ChangeRowSearchKey)
                            {
                                PasswordField.Add(FieldNum - 1);
                            }
                            FieldNum = FieldNum + 1;
                        }
                        else if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "8")
                        {
                            bosFieldStr = bosFieldStr + ",1";
                            FieldNum = FieldNum + 1;
                            if (RowValue == ChangeRowSearchKey)
                            {
                                PasswordField.Add(FieldNum - 1);
                            }
                        }
                        else if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "9")
                        {
                            bosFieldStr = bosFieldStr + ",1";
                            FieldNum = FieldNum + 1;
                            if (RowValue == ChangeRowSearchKey)
                            {
                                PasswordField.Add(FieldNum - 1);
                            }
                        }
                        else if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "12")
                        {
                            if (isTemplate == "0")
                            {
                                bosFieldStr = bosFieldStr + ",a." + RowValue + ",a." + RowValue + "Value";
                            }
                            else if (isTemplate == "1")
                            {
                                bosFieldStr = bosFieldStr + "," + RowValue + "," + RowValue + "Value";
                            }
                            FieldNum = FieldNum + 1;
                            if (RowValue == ChangeRowSearchKey)
                            {
                                PasswordField.Add(FieldNum - 1);
                            }
                            FieldNum = FieldNum + 1;
                        }
                        else if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "13")
                        {
                            bosFieldStr = bosFieldStr + ",1";
                            FieldNum = FieldNum + 1;
                            if (RowValue == ChangeRowSearchKey)
                            {
                                PasswordField.Add(FieldNum - 1);
                            }
                        }
                        else if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "14")
                        {
                            bosFieldStr = bosFieldStr + ",1";
                            FieldNum = FieldNum + 1;
                            if (RowValue == ChangeRowSearchKey)
                            {
                                PasswordField.Add(FieldNum - 1);
                            }
                        }
                        else
                        {
                            if (isTemplate == "0")
                            {
                                bosFieldStr = bosFieldStr + ",a." + RowValue;
                            }
                            else if (isTemplate == "1")
                            {
                                bosFieldStr = bosFieldStr + "," + RowValue;
                            }
                            FieldNum = FieldNum + 1;
                            if (RowValue == ChangeRowSearchKey)
                            {
                                PasswordField.Add(FieldNum - 1);
                            }
                        }

                        if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "11")
                        {
                            UserField.Add(FieldNum - 1);
                        }
                        // Records the KPI column and fetches its definition by the id in field 5
                        // on the open connection before the page reader is opened.
                        if (model.GetSubString(FieldList[J].ToString(), "|", 3) == "8")
                        {
                            KPIField.Add(FieldNum - 1);
                            tmprow = KPITable.NewRow();
                            tmprow["positionid"] = FieldNum - 1;
                            tmprow["kpiid"] = model.GetSubString(FieldList[J].ToString(), "|", 5);
                            tmprow["kpipara"] = model.GetSubString(FieldList[J].ToString(), "|", 6);
                            KPITable.Rows.Add(tmprow);

                            DLLforSatisfyWeb.baseKPIClass baseKPIClassvalue = new DLLforSatisfyWeb.baseKPIClass();

                            baseKPIClassvalue = model.GetbaselKPI(HROKcon3, tmprow["kpiid"].ToString());
                            baseKPIField[FieldNum - 1] = baseKPIClassvalue;
                        }
                    }
                }

                if (FieldNum > 0)
                {
                    // Pages needed, rounded up: 45 rows at 20 per page gives 3.
                    penum = (int)Math.Ceiling((double)PagerCount / PagerNum);
                }
                else
                {
                    penum = 0;
                }

                // Number of rows to skip: page 3 at 20 per page skips 40; page 1 gives TOP 0, so
                // nothing is excluded.
                J = (PagerIndex - 1) * PagerNum;

                if (isTemplate == "0")
                {
                    SqlText = "SELECT top " + PagerNum.ToString() + " " + bosFieldStr + " FROM " + NameKey.Replace("Cube", "") + "Bill as a inner join OAOrderFactBill as b on a.OAOrderNum=b.tableid ";
                }
                else if (isTemplate == "1")
                {
                    SqlText = "SELECT top " + PagerNum.ToString() + " " + bosFieldStr + " FROM " + NameKey.Replace("Cube", "") + "Bill ";
                }

                if (NewSearchConditionStr == "")
                {
                    if (isTemplate == "0")
                    {
                        // A page is the TOP PagerNum rows whose TableID is not among the first J
                        // rows of the same filter and order. The subquery renames a/b to c/d so
                        // its aliases do not collide with the outer query.
                        SqlText = SqlText + " WHERE a.RoleID=@RoleID and a.TableID not in (select top " + J.ToString() + " c.TableID from " + NameKey.Replace("Cube", "") + "Bill as c inner join OAOrderFactBill as d on c.OAOrderNum=d.tableid  where c.RoleID=@RoleID " + OtherCondition.Replace("a.", "c.").Replace("b.", "d.") + " order by c." + OrderName + " " + sord + ") " + OtherCondition + " order by a." + OrderName + " " + sord;
                    }
                    else
                    {
                        // Same paging in the template form, with unaliased columns taken from the
                        // single bill table.
                        SqlText = SqlText + " WHERE RoleID=@RoleID and TableID not in (select top " + J.ToString() + " TableID from " + NameKey.Replace("Cube", "") + "Bill where RoleID=@RoleID " + OtherCondition + " order by " + OrderName + " " + sord + ") " + OtherCondition + " order by " + OrderName + " " + sord;
                    }
                }
                else
                {
                    if (isTemplate == "0")
                    {
                        SqlText = SqlText + " WHERE a.RoleID=@RoleID and a.TableID not in (select top " + J.ToString() + " c.TableID from " + NameKey.Replace("Cube", "") + "Bill as c inner join OAOrderFactBill as d on c.OAOrderNum=d.tableid  where c.RoleID=@RoleID " + OtherCondition.Replace("a.", "c.").Replace("b.", "d.") + " order by c." + OrderName + " " + sord + ") " + OtherCondition + " order by a." + OrderName + " " + sord;
                    }
                    else
                    {
                        SqlText = SqlText + " WHERE RoleID=@RoleID and TableID not in (select top " + J.ToString() + " TableID from " + NameKey.Replace("Cube", "") + "Bill where RoleID=@RoleID " + OtherCondition + " order by " + OrderName + " " + sord + ") " + OtherCondition + " order by " + OrderName + " " + sord;
                    }
                }

                command.CommandText = SqlText;
                SqlDataReader idr = command.ExecuteReader();
                // Collects the 1-based ids of matching rows joined by "~", for example "2~5",
                // returned under "Changeuirows".
                string tmpChangeRowID = "";
                while (idr.Read())
                {
                    // GetKPIValue writes into model.FactResultDt, so it is cleared per row to keep
                    // the previous row's result from being read.
                    model.FactResultDt.Rows.Clear();
                    RetrunRowNum = RetrunRowNum + 1;
                    JQGrid.Row r = new JQGrid.Row();
                    // Ids count rows within this page starting at 1; they are not TableID values.
                    r.id = RetrunRowNum;
                    // Position i is both the reader column index and the cell index, because the
                    // select list was built in the same order that FieldNum was counted.
                    for (int i = 0; i < FieldNum; i++)
                    {

                        // User columns are passed through model.GetPassword; a NULL or empty value
                        // gives the fixed literal instead.
                        if (UserField.Contains(i))
                        {
                            if (!idr.IsDBNull(i))
                            {
                                if (idr[i].ToString() != "")
                                {
                                    RowValue = model.GetPassword(idr[i].ToString());
                                }
                                else
                                {
                                    RowValue = "12345678";
                                }
                            }
                            else
                            {
                                RowValue = "12345678";
                            }
                        }
                        else if (KPIField.Contains(i))
                        {
                            // Finds the KPITable row for this position; both outcomes below break
                            // after the first match, so one value is produced per cell.
                            for (int j = 0; j < KPITable.Rows.Count; j++)
                            {
                                if (KPITable.Rows[j]["positionid"].ToString() == i.ToString())
                                {
                                    DLLforSatisfyWeb.baseKPIClass baseKPI = new DLLforSatisfyWeb.baseKPIClass();
                                    baseKPI = baseKPIField[i];
                                    string[] kpiParaT = null;

                                    string ifCMvalue = "";
                                    string Extend2value = "";
                                    // When the formula contains "~#", its second "~#" part decides
                                    // ifCMvalue. "OK" in any case or blank, ignoring spaces and
                                    // newlines, gives ""; anything else gives "1". The value is
                                    // passed to GetChildsbyFatherID.
                                    if (baseKPI.SQLFomula.Contains("~#"))
                                    {
                                        Extend2value = model.GetSubString(baseKPI.SQLFomula, "~#", 2).Replace("\r", "").Replace("\n", "");

                                        if (Extend2value.Replace(" ", "").ToUpper() == "OK" || Extend2value.Replace(" ", "") == "")
                                        {
                                            ifCMvalue = "";
                                        }
                                        else
                                        {
                                            ifCMvalue = "1";
                                        }
                                    }

                                    string kpipara = KPITable.Rows[j]["kpipara"].ToString();
                                    // Items are "~"-separated and each is "name?source?value".
                                    // Source 0 means a literal value, 1 a column of the current
                                    // row named by value, and 2 a request value. For example
                                    // "TIMETYPE?0?YM~LEVEL?1?Lvl" sets the time type to YM and
                                    // reads the level from column Lvl. Sources 0 and 1 need all
                                    // three parts.
                                    string[] kpiParaDetail = kpipara.Split(char.Parse("~"));

                                    // Defaults when the string does not set them: yearly time
                                    // type, agent "2" (which means no user narrowing below) and
                                    // level "1".
                                    string Timevalue = "Y";
                                    string ParaAgentValue = "2";
                                    string ParaLevelvalue = "1";

                                    ArrayList SearchTimeField = new ArrayList();
                                    KPIParaValue.Clear();
                                    for (int tmpi = 0; tmpi < kpiParaDetail.Length; tmpi++)
                                    {
                                        // The flag is reset for every item, so after the loop it
                                        // is true only when the last item was a literal USER or
                                        // CURRENTUSER.
                                        useCurrentUser = false;
                                        kpiParaT = kpiParaDetail[tmpi].Split(char.Parse("?"));
                                        if (kpiParaT[0].ToUpper() == "TIMETYPE")
                                        {//参数含timetype
                                            if (kpiParaT[1].ToUpper() == "0")
                                            {
                                                Timevalue = kpiParaT[2].ToUpper();
                                            }
                                            else if (kpiParaT[1].ToUpper() == "1")
                                            {
                                                // A column named by a source-1 item must be in this
                                                // page's select list; a NULL value reads as an empty
                                                // string.
                                                if (idr[kpiParaT[2]] != null)
                                                {
                                                    Timevalue = idr[kpiParaT[2]].ToString().ToUpper();
                                                }
                                            }
                                            else if (kpiParaT[1].ToUpper() == "2")
                                            {
                                                Timevalue = SearchTimeType.ToUpper();
                                            }
                                        }
                                        else if (kpiParaT[0].ToUpper() == "SEARCHTIME")
                                        {//参数中含要统计的时间
                                            // ChoseTime uses the Timevalue current at this point,
                                            // so a TIMETYPE item must precede SEARCHTIME in the
                                            // string to take effect. Text that DateTime.Parse
                                            // rejects throws.
                                            if (kpiParaT[1].ToUpper() == "0")
                                            {
                                                if (kpiParaT[2] != "")
                                                {
                                                    model.ChoseTime(Timevalue, DateTime.Parse(kpiParaT[2]), ref SearchTimeField);
                                                }
                                            }
                                            else if (kpiParaT[1].ToUpper() == "1")
                                            {
                                                if (idr[kpiParaT[2]] != null)
                                                {
                                                    if (idr[kpiParaT[2]].ToString() != "")
                                                    {
                                                        model.ChoseTime(Timevalue, DateTime.Parse(idr[kpiParaT[2]].ToString()), ref SearchTimeField);
                                                    }
                                                }
                                            }
                                            else if (kpiParaT[1].ToUpper() == "2")
                                            {
                                                if (!string.IsNullOrEmpty(SearchTimeStart))
                                                {
                                                    model.ChoseTime(Timevalue, DateTime.Parse(SearchTimeStart), ref SearchTimeField);
                                                }
                                            }
                                        }
                                        else if (kpiParaT[0].ToUpper() == "USER" || kpiParaT[0].ToUpper() == "CURRENTUSER")
                                        {//参数中存在用户信息
                                            if (kpiParaT[1].ToUpper() == "0")
                                            {
                                                ParaAgentValue = kpiParaT[2];
                                                useCurrentUser = true;
                                            }
                                            else if (kpiParaT[1].ToUpper() == "1")
                                            {
                                                if (idr[kpiParaT[2]] != null)
                                                {
                                                    ParaAgentValue = idr[kpiParaT[2]].ToString();
                                                }
                                            }
                                        }
                                        else if (kpiParaT[0].ToUpper() == "LEVEL")
                                        {//参数中存在级别
                                            if (kpiParaT[1].ToUpper() == "0")
                                            {
                                                ParaLevelvalue = kpiParaT[2];
                                            }
                                            else if (kpiParaT[1].ToUpper() == "1")
                                            {
                                                if (idr[kpiParaT[2]] != null)
                                                {
                                                    ParaLevelvalue = idr[kpiParaT[2]].ToString();
                                                }
                                            }
                                        }
                                        else if (kpiParaT[1].ToUpper() == "0")
                                        {//参数就是一个值
                                            KPIParaValue[kpiParaT[0]] = kpiParaT[2];
                                        }
                                        else if (kpiParaT[1].ToUpper() == "1")
                                        {//参数从数据库中获得
                                            if (idr[kpiParaT[2]] != null)
                                            {
                                                KPIParaValue[kpiParaT[0]] = idr[kpiParaT[2]].ToString();
                                            }
                                        }
                                    }

                                    string tmpselect = "";
                                    string changeSearchUser = "";
                                    // Agent "2" keeps the search user at "2". Level "-1" uses the
                                    // agent value as it is, and any other level expands it through
                                    // GetChildsbyFatherID.
                                    if (ParaAgentValue != "2")
                                    {
                                        if (ParaLevelvalue != "-1")
                                        {
                                            if (useCurrentUser == true)
                                            {//如果Changeschema已经存在，并且以前已经通过getchlidren计算过，则不在通过查询数据库再一次获得，防止查询出来的结果不同。
                                                if (kpifatheridValue == "")
                                                {
                                                    kpifatheridValue = model.GetChildsbyFatherID("Agent", ParaAgentValue, ifCMvalue);
                                                    changeSearchUser = kpifatheridValue;
                                                }
                                                else
                                                {
                                                    changeSearchUser = kpifatheridValue;
                                                }
                                            }
                                            else
                                            {
                                                changeSearchUser = model.GetChildsbyFatherID("Agent", ParaAgentValue, ifCMvalue);
                                            }
                                        }
                                        else
                                        {
                                            changeSearchUser = ParaAgentValue;
                                        }
                                    }
                                    else
                                    {
                                        changeSearchUser = "2";
                                    }

                                    // With no time given by the parameters, the period is derived
                                    // from the current time with the chosen time type.
                                    if (SearchTimeField.Count == 0)
                                    {
                                        model.ChoseTime(Timevalue, DateTime.Now, ref SearchTimeField);
                                    }

                                    // Computes the KPI as a SUM for the resolved time periods,
                                    // user set and parameters; the result is read back from
                                    // model.FactResultDt.
                                    model.GetKPIValue(baseKPI, Timevalue, SearchTimeField, ParaAgentValue, ParaLevelvalue, true, ref tmpselect, changeSearchUser, "SUM", KPIParaValue);
                                    string st = "";

                                    if (model.FactResultDt.Rows.Count > 0)
                                    {
                                        st = model.FactResultDt.Rows[0]["Value"].ToString();

                                        // The marker texts "ERROR", "TimeOutBound" and
                                        // "UserOutBound" become an empty cell.
                                        if (st == "ERROR")
                                        {
                                            st = "";
                                        }
                                        else if (st == "TimeOutBound")
                                        {
                                            st = "";
                                        }
                                        else if (st == "UserOutBound")
                                        {
                                            st = "";
                                        }

                                        // Numeric KPIs (data type "1") are rounded to two
                                        // decimals, and a "%" unit multiplies by 100 first, so
                                        // 0.1234 shows 12.34. Text that does not parse stays as
                                        // returned.
                                        if (baseKPI.DataTypeKey == "1" && st != "")
                                        {
                                            double number = 0;
                                            if (double.TryParse(st, out number))
                                            {
                                                if (baseKPI.OriginalKPIUnit == "%")
                                                {
                                                    st = Math.Round(number * 100, 2).ToString();
                                                }
                                                else
                                                {
                                                    st = Math.Round(number, 2).ToString();
                                                }
                                            }
                                        }



                                        RowValue = st;
                                        break;
                                    }
                                    else
                                    {
                                        RowValue = "";
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Plain columns use the reader's text; date columns may still override
                            // it below.
                            RowValue = idr[i].ToString();

                            if (DateField.Contains(i))
                            {//判断是否在这一列内，一样的时间格式不一样的显示
                                // This literal is how the server's culture formats the default
                                // 1900 date, and it is shown as "待定". Under another culture that
                                // date takes the branch below instead.
                                if (RowValue == "1/1/1900 12:00:00 AM")
                                {
                                    RowValue = "待定";
                                }
                                else
                                {
                                    // Only dates on or after the 1900 start are reformatted: year
                                    // only for "Y", year-month for "YM", and year-month-day for
                                    // "YMD" or a blank type, with no zero padding. Unparsable text
                                    // and other types stay as read.
                                    DateTime dt = DateTime.Parse("1900-1-1");
                                    DateTime rst;
                                    if (DateTime.TryParse(RowValue, out rst))
                                    {
                                        if (rst >= dt)
                                        {
                                            for (int id = 0; id < DateTable.Rows.Count; id++)
                                            {
                                                if (DateTable.Rows[id]["timeid"].ToString() == i.ToString())
                                                {
                                                    if (DateTable.Rows[id]["timetype"].ToString() == "Y")
                                                    {
                                                        RowValue = rst.Year.ToString();
                                                        break;
                                                    }
                                                    else if (DateTable.Rows[id]["timetype"].ToString() == "YM")
                                                    {
                                                        RowValue = rst.Year.ToString() + "-" + rst.Month.ToString();
                                                        break;
                                                    }
                                                    else if (DateTable.Rows[id]["timetype"].ToString() == "YMD" || DateTable.Rows[id]["timetype"].ToString().Replace(" ", "") == "")
                                                    {
                                                        RowValue = rst.Year.ToString() + "-" + rst.Month.ToString() + "-" + rst.Day.ToString();
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (!idr.IsDBNull(i))
                            {
                                // A match adds this row's id to the highlight list, and the cell
                                // keeps its value.
                                if (PasswordField.Contains(i))
                                {//判断是否在这一列内，判断是否与标红同一行
                                    if (idr[i].ToString() == ChangeRowSearchKeyValue)
                                    {
                                        if (tmpChangeRowID == "")
                                        {
                                            tmpChangeRowID = r.id.ToString();
                                        }
                                        else
                                        {
                                            tmpChangeRowID = tmpChangeRowID + "~" + r.id.ToString();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // NULL in any column other than a date, user or KPI column gives
                                // an empty cell.
                                RowValue = "";
                            }
                        }
                        // Exactly one cell is added per position, so every row has FieldNum cells
                        // in select-list order.
                        r.cell.Add(RowValue);
                    }
                    jqGrid.rows.Add(r);
                }
                idr.Close();
                // Set after the loop so the highlight list covers every row of the page before
                // userdata is attached.
                SumaryField["Changeuirows"] = tmpChangeRowID;
                jqGrid.userdata = SumaryField;
                if (HROKcon3.State == ConnectionState.Open)
                {
                    HROKcon3.Close();
                }
                HROKcon3.Dispose();
            }
            finally
            {
                // Runs even when a query or the page loop throws, so the connection is released in
                // either case.
                if (HROKcon3 != null) ((IDisposable)HROKcon3).Dispose();
            }

            // total, page and records follow the jqGrid JSON reader: page count, current page and
            // matching row count.
            jqGrid.total = penum;
            jqGrid.page = PagerIndex;
            jqGrid.records = PagerCount;

            // Serializes total, page, records, the rows (each with id and cell) and userdata into
            // the returned JSON.
            JavaScriptSerializer ser = new JavaScriptSerializer();
            return ser.Serialize(jqGrid);
        }
        #endregion




    }
}
