/*
 * Builds HTML `<li>` markup for several pick-lists, each drawn from dimension tables in the
 * database named by the "HROK" connection string. Every method opens its own connection, runs one
 * query, appends one `<li>` holding a clickable `<span>` per returned row, and closes the
 * connection before returning the accumulated string. The `<span>` carries an id, a
 * colon-separated title and an onclick that names a client-side handler. Three methods share one
 * parsing step: FilterStr is split on commas into an include list and an exclude list (tokens
 * marked with '!'), and these become `in` / `not in` clauses. Caller-supplied constraint text is
 * appended to the WHERE clause as given.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// For gets the simple dim json tree for edit proper ty.
        /// </summary>
        /// <param name="RoleID">The role ID.</param>
        /// <param name="SearchValue">The search value.</param>
        /// <param name="constr">The constr.</param>
        /// <param name="FilterType">Type of the filter.</param>
        /// <param name="FilterColumn">The filter column.</param>
        /// <param name="fromAttri">From attri.</param>
        /// <param name="FilterStr">The filter STR.</param>
        /// <returns>The tree items as HTML list markup.</returns>
        protected string GetSimpleDimJsonTreeeditproperty(string RoleID, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn,
            string fromAttri, string FilterStr)
        {
            // Accumulates the markup row by row, so an empty result returns an empty string rather
            // than an empty list element.
            string json = "";
            string FilterColumnWhere = "";
            string PreChoseColumn = "";
            string constrstrtemp = "";
            string constrstrtemp1 = "";
            // Keeps the raw value so the emptiness test below still works after FilterStr is
            // cleared and reused for the quoted include list.
            string PreFilterStr = FilterStr;
            // Splitting an empty string yields one empty token, so the loop is guarded by
            // PreFilterStr rather than by the array length.
            string[] newarray = FilterStr.Split(char.Parse(","));
            FilterStr = "";
            if (PreFilterStr != "")
            {
                for (int i = 0; i < newarray.Length; i++)
                {
                    // Worked example: "A,!B,C'D" ends as FilterStr "'A','C''D'" and PreChoseColumn
                    // "'B'". Every '!' in a token is removed, not only a leading one, and "A,,B"
                    // keeps an empty token as ''.
                    if (newarray[i].Contains("!"))
                    {
                        if (PreChoseColumn == "")
                        {
                            // Doubling single quotes keeps each token inside its own T-SQL string
                            // literal.
                            PreChoseColumn = "'" + newarray[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            PreChoseColumn += ",'" + newarray[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr == "")
                        {
                            FilterStr = "'" + newarray[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            FilterStr += ",'" + newarray[i].Replace("'", "''") + "'";
                        }
                    }
                }
            }
            // The helper object is handed the open connection through cnOKcon and queried through
            // GetValuesFromDB, so it must be opened before that call.
            DLLforSatisfyWeb.DLLforSatisfyWeb ws = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection OKcon = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            //组合成可执行的SQL语句              
            ws.cnOKcon = OKcon;
            ws.cnOKcon.Open();
            // With no FilterColumn, both parsed lists are ignored. With a column but both lists
            // empty, FilterColumnWhere also ends up "".
            if (FilterColumn == "")
            {
                FilterColumnWhere = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    // Each clause starts with " and ", so it can follow the deletion condition
                    // directly.
                    constrstrtemp = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (PreChoseColumn != "")
                {
                    constrstrtemp1 = " and " + CheckIdentifier(FilterColumn) + " not in (" + PreChoseColumn + ")";
                }
                FilterColumnWhere = constrstrtemp + constrstrtemp1;
            }

            ArrayList OLAPDimTree = new ArrayList();
            string ifdelwhere = "";
            // For the Agent dimension, rows with IfDel=1 are still listed when LeaveResonKey is
            // not 61 and ifclosekey is 1. Other dimensions list only IfDel=0 rows.
            if (SearchValue == "Agent")
            {
                ifdelwhere = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else
            {
                ifdelwhere = " IfDel=0 ";
            }
            // The table name is composed as "OLAP" + SearchValue + "Dim", for example
            // OLAPAgentDim. The RoleID column and value are passed separately from the where text.
            // Because constr is placed between the filter clauses and the order by, it must be
            // empty or begin with " and".
            OLAPDimTree = ws.GetValuesFromDB("", "RoleID", RoleID, ws.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim",
                "OLAPKey,MainDemoName", ifdelwhere + FilterColumnWhere + constr + " order by showorder,MainDemoName");
            // The row text is handed to GetSubString with '|' and 1 for the id suffix, and with
            // '|' and 2 for the shown label.
            for (int i = 0; i < OLAPDimTree.Count; i++)
            {
                json += "<li>";
                // For SearchValue "Agent" and suffix 15, the id is "OLAPKeyAgent15" and the title
                // is "Agent:" followed by sqlcolumnname. The client handler
                // ClickshowDimbyeditproperty receives the span as this.
                json += "<span style='cursor:pointer;' " + "id ='" + "OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + ws.GetSubString(OLAPDimTree[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) +
                    "' onclick='" + "ClickshowDimbyeditproperty.apply(this)" + "' class='file'>" + HttpUtility.HtmlEncode(ws.GetSubString(OLAPDimTree[i].ToString(), "|", 2)) + "</span>";
                json += "</li>";
            }
            // Closing and disposing happen only on the normal path, after the whole loop has run.
            ws.cnOKcon.Close();//关闭数据库连接
            ws.cnOKcon.Dispose();
            ws.DisposeAll();
            return json;
        }

        /// <summary>
        /// For gets the simple dim json treeforsalary.
        /// </summary>
        /// <param name="RoleID">The role ID.</param>
        /// <param name="num">The num.</param>
        /// <param name="SearchValue">The search value.</param>
        /// <param name="constr">The constr.</param>
        /// <param name="salarysolutionid">The salarysolutionid.</param>
        /// <returns>The tree items as HTML list markup.</returns>
        protected string GetSimpleDimJsonTreeforsalary(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string salarysolutionid)
        {
            // This variant bypasses GetValuesFromDB and reads a joined result with a
            // SqlDataReader, binding RoleID and the solution id as parameters.
            string json = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb ws = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection OKcon = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            ws.cnOKcon = OKcon;
            ws.cnOKcon.Open();//打开状态
            // Agents deleted in OLAPAgentDim stay listed only when LeaveResonKey is not 61,
            // ifclosekey is 1 and the attribute row has ifLeaveKey 2. Otherwise both the dimension
            // and attribute rows must be undeleted.
            String Ifstr = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
            // The inner join drops agents without an OLAPAgentAttriDim row. The left join keeps
            // agents without a salaryto row of this TypeID, in which case RoleStr reads as null.
            // Key 1 is excluded, constr is appended last, and there is no order by.
            string sql = "select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.personsisolutionkey,b.positionkeyvalue,c.RoleStr,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left join salaryto as c on a.olapkey=c.SalaryToID and c.TypeID=@TypeID where " + Ifstr + " and a.OLAPKey<>1 and a.RoleID=@RoleID " + constr;
            SqlCommand cmd = new SqlCommand(sql, OKcon);
            // A null argument is sent as DBNull, so the equality on c.TypeID matches nothing and
            // RoleStr stays null for every row.
            cmd.Parameters.AddWithValue("@TypeID", (object)salarysolutionid ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@RoleID", (object)RoleID ?? DBNull.Value);
            SqlDataReader datareader = null;
            datareader = cmd.ExecuteReader();
            while (datareader.Read())
            {
                string sourcekey = "";
                // Column ordinals follow the select list: 3 SourceKey, 4 personsisolutionkey, 5
                // positionkeyvalue, 6 RoleStr, 7 FatherKeyValue, 8 fatherpath. Each null becomes
                // an empty string.
                if (!datareader.IsDBNull(3))
                {
                    sourcekey = datareader.GetString(3);
                }
                // Defaults to "1" when the attribute has no solution key. The column is read with
                // GetInt64, so it must be bigint or the read throws InvalidCastException.
                string personsisolutionkey = "1";
                if (!datareader.IsDBNull(4))
                {
                    personsisolutionkey = datareader.GetInt64(4).ToString();
                }
                string positionkeyvalue = "";
                if (!datareader.IsDBNull(5))
                {
                    positionkeyvalue = datareader.GetString(5);
                }
                string rolestr = "";
                if (!datareader.IsDBNull(6))
                {
                    rolestr = datareader.GetString(6);
                }
                string fatherkeyvalue = "";
                if (!datareader.IsDBNull(7))
                {
                    fatherkeyvalue = datareader.GetString(7);
                }
                string fatherpath = "";
                if (!datareader.IsDBNull(8))
                {
                    fatherpath = datareader.GetString(8);
                }
                json += "<li>";
                // The title joins nine fields with ':' and keeps empty fields, so positions stay
                // fixed for the client. For example, "Agent:Col:3:Leaf:S1::2::10" has no position
                // value and no RoleStr. OLAPKey is read as Int64 and MainDemoName as a string.
                json += "<span style='cursor:pointer;' " + "id = '" + "OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + datareader.GetInt64(0).ToString() +
                     "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + "Leaf" + ":" + sourcekey + ":" + positionkeyvalue
                      + ":" + personsisolutionkey + ":" + rolestr + ":" + fatherkeyvalue) +
                    "'" + "  onclick='" + "ClickshowDimbychose.apply(this)" + "' class='file'>" + HttpUtility.HtmlEncode(datareader.GetString(1).ToString()) +
                    "</span><span>" + HttpUtility.HtmlEncode(fatherpath) + "</span>";
                json += "</li>";
            }
            // The reader is closed before the connection it was opened on.
            datareader.Close();
            ws.cnOKcon.Close();//关闭数据库连接
            ws.cnOKcon.Dispose();
            ws.DisposeAll();
            return json;
        }

        /// <summary>
        /// For gets the simple dim json treeforuserkeystr.
        /// </summary>
        /// <param name="oasolutionkey">The OASolutionKey.</param>
        /// <param name="ifUseOAMainTable">The IfUseOAMainTable.</param>
        /// <returns>The tree items as HTML list markup.</returns>
        protected string GetSimpleDimJsonTreeforuserkeystr(string oasolutionkey, string ifUseOAMainTable)
        {
            string DefinationTable = "";
            // Only the exact value "1" selects the OA main definition table. Any other value, null
            // included, uses CubeDefination.
            if (ifUseOAMainTable == "1")
            {
                DefinationTable = "OAMainCubeDefination";
            }
            else
            {
                DefinationTable = "CubeDefination";
            }
            string json = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb ws = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection OKcon = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            ws.cnOKcon = OKcon;
            ws.cnOKcon.Open();//打开状态
            ArrayList OLAPDimTree = new ArrayList();
            // Lists the Agent leaf dimension columns whose ControlNameStr is '6' or '66',
            // excluding templates and hidden ones, in showorder. The OASolutionKey column and
            // value are passed separately.
            OLAPDimTree = ws.GetValuesFromDB("", "OASolutionKey", oasolutionkey, ws.cnOKcon, DefinationTable,
                "TableID,SQLColumnName,DimDemoName", "(ControlNameStr='6' or ControlNameStr='66') and XMLDataType='Dim' and XMLData='Agent' and XMLDataCondition='Leaf' and istemplate=0 and ifshow=1 order by showorder");
            for (int i = 0; i < OLAPDimTree.Count; i++)
            {
                json += "<li>";
                // The three pieces requested from GetSubString, positions 1 to 3, feed the
                // "UserKey" id, the title and the visible label respectively, matching the order
                // of the column list above.
                json += "<span style='cursor:pointer;' " + "id ='" + "UserKey" + ws.GetSubString(OLAPDimTree[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(ws.GetSubString(OLAPDimTree[i].ToString(), "|", 2)) +
                    "' onclick='" + "ClickshowDimbyuserkeystr.apply(this)" + "' class='file'>" + HttpUtility.HtmlEncode(ws.GetSubString(OLAPDimTree[i].ToString(), "|", 3)) + "</span>";
                json += "</li>";
            }
            ws.cnOKcon.Close();//关闭数据库连接
            ws.cnOKcon.Dispose();
            ws.DisposeAll();
            return json;
        }

        /// <summary>
        /// For gets the simple dim json treeforsearch44.
        /// </summary>
        /// <param name="RoleID">The role ID.</param>
        /// <param name="num">The num.</param>
        /// <param name="SearchValue">The search value.</param>
        /// <param name="sqlcolumnname">The sqlcolumnname.</param>
        /// <param name="constr">The constr.</param>
        /// <param name="FilterType">Type of the filter.</param>
        /// <param name="FilterColumn">The filter column.</param>
        /// <param name="fromAttri">From attri.</param>
        /// <param name="FilterStr">The filter STR.</param>
        /// <returns>The tree items as HTML list markup.</returns>
        protected string GetSimpleDimJsonTreeforsearch44(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn,
            string fromAttri, string FilterStr)
        {
            // The parsing of FilterStr into include and exclude lists below is the same as in
            // GetSimpleDimJsonTreeeditproperty.
            string json = "";
            string FilterColumnWhere = "";
            string PreChoseColumn = "";
            string constrstrtemp = "";
            string constrstrtemp1 = "";
            string PreFilterStr = FilterStr;
            string[] newarray = FilterStr.Split(char.Parse(","));
            FilterStr = "";
            if (PreFilterStr != "")
            {
                for (int i = 0; i < newarray.Length; i++)
                {
                    if (newarray[i].Contains("!"))
                    {
                        if (PreChoseColumn == "")
                        {
                            PreChoseColumn = "'" + newarray[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            PreChoseColumn += ",'" + newarray[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr == "")
                        {
                            FilterStr = "'" + newarray[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            FilterStr += ",'" + newarray[i].Replace("'", "''") + "'";
                        }
                    }
                }
            }
            DLLforSatisfyWeb.DLLforSatisfyWeb ws = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection OKcon = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            //组合成可执行的SQL语句              
            ws.cnOKcon = OKcon;
            ws.cnOKcon.Open();
            // An empty FilterColumn disables both parsed lists here as well.
            if (FilterColumn == "")
            {
                FilterColumnWhere = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    constrstrtemp = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (PreChoseColumn != "")
                {
                    constrstrtemp1 = " and " + CheckIdentifier(FilterColumn) + " not in (" + PreChoseColumn + ")";
                }
                FilterColumnWhere = constrstrtemp + constrstrtemp1;
            }
            String sql = "";
            String Ifstr = "";
            if (SearchValue == "Agent")
            {
                Ifstr = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else
            {
                Ifstr = " IfDel=0 ";
            }
            // Builds the SELECT directly instead of using GetValuesFromDB. Only RoleID is a
            // parameter; the deletion condition, filter clauses and constr are spliced into the
            // text in that order before the order by.
            sql = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from " + " OLAP" + CheckIdentifier(SearchValue) + "Dim " + " where " + Ifstr + " and RoleID=@RoleID " + FilterColumnWhere + constr + " order by showorder,MainDemoName";
            SqlCommand cmd = new SqlCommand(sql, OKcon);
            cmd.Parameters.AddWithValue("@RoleID", (object)RoleID ?? DBNull.Value);
            SqlDataReader datareader = null;
            datareader = cmd.ExecuteReader();
            // Only ordinals 0, 1 and 3 are read. ifLeaf is selected but not used in the markup.
            while (datareader.Read())
            {
                string sourcekey = "";
                if (!datareader.IsDBNull(3))
                {
                    sourcekey = datareader.GetString(3);
                }
                json += "<li>";
                // The title carries five fields, for example "Agent:Col:2:Leaf:S1", with an empty
                // source key left as a trailing empty field. The handler is ClickshowDimbychose2.
                json += "<span style='cursor:pointer;' " + "id = '" + "OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + datareader.GetInt64(0).ToString() +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + "Leaf" + ":" + sourcekey) +
                    "' onclick='" + "ClickshowDimbychose2.apply(this)" + "' class='file'>" + HttpUtility.HtmlEncode(datareader.GetString(1).ToString()) + "</span>";
                json += "</li>";
            }
            datareader.Close();
            ws.cnOKcon.Close();//关闭数据库连接
            ws.cnOKcon.Dispose();
            ws.DisposeAll();
            return json;

        }

        /// <summary>
        /// For gets the simple dim json treeforposition.
        /// </summary>
        /// <param name="RoleID">The role ID.</param>
        /// <param name="num">The num.</param>
        /// <param name="SearchValue">The search value.</param>
        /// <param name="sqlcolumnname">The sqlcolumnname.</param>
        /// <param name="FilterType">Type of the filter.</param>
        /// <param name="FilterColumn">The filter column.</param>
        /// <param name="fromAttri">From attri.</param>
        /// <param name="FilterStr">The filter STR.</param>
        /// <param name="Constr">The constr.</param>
        /// <param name="getType">Type of the get.</param>
        /// <param name="DimType">Type of the dim.</param>
        /// <param name="Pre">The pre.</param>
        /// <returns>The tree items as HTML list markup.</returns>
        protected string GetSimpleDimJsonTreeforposition(string RoleID, string num, string SearchValue, string sqlcolumnname, string
            FilterType, string FilterColumn,
            string fromAttri, string FilterStr, string Constr, string getType, string DimType, string Pre)
        {

            // Any DimType other than "Simple", including this default, lets the leaf restriction
            // below apply.
            if (DimType == "")
            {
                DimType = "Comon";
            }
            string json = "";
            string PreFilterStr = FilterStr;
            string[] newarray = FilterStr.Split(char.Parse(","));
            string PreChoseColumn = "";
            string constrstrtemp = "";
            string constrstrtemp1 = "";
            string FilterColumnWhere = "";
            FilterStr = "";
            if (PreFilterStr != "")
            {
                for (int i = 0; i < newarray.Length; i++)
                {
                    if (newarray[i].Contains("!"))
                    {
                        if (PreChoseColumn == "")
                        {
                            PreChoseColumn = "'" + newarray[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            PreChoseColumn += ",'" + newarray[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr == "")
                        {
                            FilterStr = "'" + newarray[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            FilterStr += ",'" + newarray[i].Replace("'", "''") + "'";
                        }
                    }
                }
            }
            // Uses a plain connection without the helper object, so only OKcon needs closing at
            // the end.
            SqlConnection OKcon = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            OKcon.Open();
            String sql = "";
            string getTypeSql = "";
            // FilterType "0" filters on FilterColumn of the dimension or attribute table itself.
            // "1" filters on sourcekey of a third dimension joined through FilterColumn. For any
            // other FilterType or fromAttri, sql stays empty and ExecuteReader below throws.
            if (FilterType == "0")
            {
                if (fromAttri == "0")
                {
                    // With FilterType "0", the leaf restriction needs both a non-"Simple" DimType
                    // and a non-empty getType.
                    if (DimType != "Simple")
                    {
                        if (getType == "")
                        {
                            getTypeSql = "";
                        }
                        else
                        {
                            getTypeSql = "and ifleaf=1";
                        }
                    }
                    if (FilterColumn == "")
                    {
                        FilterColumnWhere = "";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            constrstrtemp = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                        }
                        if (PreChoseColumn != "")
                        {
                            constrstrtemp1 = " and " + CheckIdentifier(FilterColumn) + " not in (" + PreChoseColumn + ")";
                        }
                        FilterColumnWhere = constrstrtemp + constrstrtemp1;
                    }
                    // This branch queries one unaliased table, so alias prefixes are stripped as
                    // plain text. For example, " and a.DeptKey=3" becomes " and DeptKey=3".
                    Constr = Constr.Replace("a.", "").Replace("b.", "");
                    FilterColumnWhere = FilterColumnWhere.Replace("a.", "").Replace("b.", "");

                    string ifdelwhere = "";
                    if (SearchValue == "Agent")
                    {
                        ifdelwhere = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
                    }
                    else
                    {
                        ifdelwhere = " IfDel=0 ";
                    }
                    sql = "select olapkey,maindemoname from OLAP" + CheckIdentifier(SearchValue) + "Dim where "
                       + ifdelwhere + " and RoleID=@RoleID " + getTypeSql + FilterColumnWhere +
                       Constr;
                }
                else if (fromAttri == "1")
                {
                    // fromAttri "1" joins the attribute table as b, so leaf and deletion tests use
                    // the a. and b. prefixes and Constr keeps its aliases.
                    if (DimType != "Simple")
                    {
                        if (getType == "")
                        {
                            getTypeSql = "";
                        }
                        else
                        {
                            getTypeSql = "and a.ifleaf=1";
                        }
                    }
                    if (FilterColumn == "")
                    {
                        FilterColumnWhere = "";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            // The filter column is taken from the attribute table, not from the
                            // dimension table.
                            constrstrtemp = " and b." + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                        }
                        if (PreChoseColumn != "")
                        {
                            constrstrtemp1 = " and b." + CheckIdentifier(FilterColumn) + " not in (" + PreChoseColumn + ")";
                        }
                        FilterColumnWhere = constrstrtemp + constrstrtemp1;
                    }
                    String Ifstr = "";
                    if (SearchValue == "Agent")
                    {
                        // Same Agent deletion rule as the salary list, with b.ifLeaveKey=2
                        // required for kept deleted rows.
                        Ifstr = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    }
                    else
                    {
                        Ifstr = " a.IfDel=0 and b.ifdel=0 ";
                    }
                    sql = "select a.olapkey,a.maindemoname from OLAP" + CheckIdentifier(SearchValue) + "Dim as a left outer join OLAP" + CheckIdentifier(SearchValue) + "AttriDim as b on a.olapkey=b.olapkey where "
                       + Ifstr + " and a.RoleID=@RoleID " + getTypeSql + FilterColumnWhere + Constr;
                }
            }
            else if (FilterType == "1")
            {
                // In this mode the parsed values are compared with c.sourcekey, the joined
                // dimension's source key, rather than with FilterColumn itself.
                string IfleftValuesql = "";
                if (FilterStr != "")
                {
                    IfleftValuesql = " and c.sourcekey in (" + FilterStr + ") ";
                }
                string IfdelSearchValueleftValuesql = "";
                if (PreChoseColumn != "")
                {
                    IfdelSearchValueleftValuesql = " and c.sourcekey not in (" + PreChoseColumn + ")";
                }
                if (fromAttri == "0")
                {
                    // getType is not consulted here; a non-"Simple" DimType adds a leaf clause
                    // that repeats the fixed a.ifleaf=1 below.
                    if (DimType != "Simple")
                    {
                        getTypeSql = "and a.ifleaf=1";
                    }
                    String Ifstr = "";
                    if (SearchValue == "Agent")
                    {
                        Ifstr = " (a.IfDel=0 or (a.IfDel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1)) ";
                    }
                    else
                    {
                        Ifstr = " a.IfDel=0 ";
                    }



                    // The joined table name comes from FilterColumn, upper-cased with "KEY"
                    // removed. For example, "DeptKey" gives olapDEPTdim joined on
                    // a.DeptKey=c.olapkey. Leaf rows are always required in this mode.
                    sql = "select a.olapkey,a.maindemoname from OLAP" + CheckIdentifier(SearchValue) + "Dim as a left outer join olap"
                        + CheckIdentifier(FilterColumn).ToUpper().Replace("KEY", "") + "dim as c on a." + CheckIdentifier(FilterColumn) + "=c.olapkey where " + Ifstr + " and a.RoleID=@RoleID and a.ifleaf=1 "
                        + IfleftValuesql + IfdelSearchValueleftValuesql + getTypeSql + Constr;
                }
                else if (fromAttri == "1")
                {
                    if (DimType != "Simple")
                    {
                        getTypeSql = "and a.ifleaf=1";
                    }
                    String Ifstr = "";
                    if (SearchValue == "Agent")
                    {
                        Ifstr = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    }
                    else
                    {
                        Ifstr = " a.IfDel=0 and b.ifdel=0 ";
                    }
                    // Same as the branch above, except that the joining column is read from the
                    // attribute table b.
                    sql = "select a.olapkey,a.maindemoname from OLAP" + CheckIdentifier(SearchValue) + "Dim as a left outer join OLAP" + CheckIdentifier(SearchValue) + "AttriDim as b on a.olapkey=b.olapkey left outer join olap"
                        + CheckIdentifier(FilterColumn).ToUpper().Replace("KEY", "") + "dim as c on b." + CheckIdentifier(FilterColumn) + "=c.olapkey where " + Ifstr + " and a.RoleID=@RoleID and a.ifleaf=1 "
                        + IfleftValuesql + IfdelSearchValueleftValuesql + getTypeSql + Constr;
                }
            }
            SqlCommand cmd = new SqlCommand(sql, OKcon);
            // RoleID is the only bound parameter; every other value is already part of the command
            // text.
            cmd.Parameters.AddWithValue("@RoleID", (object)RoleID ?? DBNull.Value);
            SqlDataReader datareader = null;
            datareader = cmd.ExecuteReader();
            while (datareader.Read())
            {
                json += "<li>";
                // Besides the id and a three-field title such as "Agent:Col:2", each span carries
                // a Pre attribute with the caller's value for the client handler ClickshowDim.
                json += "<span style='cursor:pointer;' " + "id = '" + "OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + datareader.GetInt64(0).ToString() +
                    "' Pre='" + HttpUtility.HtmlEncode(Pre) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) +
                    "'  onclick='" + "ClickshowDim.apply(this)" + "' class='file'>" + HttpUtility.HtmlEncode(datareader.GetString(1).ToString()) + "</span>";
                json += "</li>";
            }
            datareader.Close();
            // Closes the connection only after the reader is closed. There is no helper object to
            // dispose in this method.
            OKcon.Close();
            OKcon.Dispose();
            return json;
        }
    }
}
