/*
 * Builds HTML list items for dimension pickers. Each method reads key and name rows from an
 * OLAP…Dim table chosen by SearchValue, narrows them with include and exclude lists parsed from a
 * comma-separated FilterStr, and returns a string of <li><span> elements whose onclick calls a
 * named client-side handler. Seven of the methods share one body and differ only in that handler
 * name; they query through the DLLforSatisfyWeb helper over a connection built from the HROK
 * connection string. GetSimpleDimJsonTreeforpositioneditproperty instead assembles its own SQL for
 * single-table, attribute-join and code-rule filters, reads it with SqlDataReader and binds RoleID
 * as a parameter. Each method creates, opens and closes its own connection and helper instance.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections;
using System.Data.SqlClient;
namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// Returns the &lt;li&gt; markup for the rows of the chosen dimension table that pass the
        /// deletion test and the include and exclude filters, each span wired to
        /// ClickshowDimbychose. An empty result set gives an empty string.
        /// </summary>
        protected string GetSimpleDimJsonTree2(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn, string fromAttri, string FilterStr)
        {
            string Str = "";
            string appendStr2 = "";
            string appendStr = "";
            string filterStr = "";
            string filterStr2 = "";
            // FilterStr is reused: the raw comma-separated input is kept in sourceStr, FilterStr
            // is rebuilt as the quoted include list, and appendStr collects the quoted exclude
            // list.
            string sourceStr = FilterStr;
            FilterStr = "";
            if (sourceStr != "")
            {
                // Example: "A,!B,O'N" splits into three items; "A" and "O'N" become FilterStr =
                // 'A','O''N' and "!B" becomes appendStr = 'B'. An empty item, as from a trailing
                // comma, still adds '' to the include list. A null FilterStr is not equal to ""
                // and would throw at Split.
                string[] filterstring = sourceStr.Split(char.Parse(","));
                for (int i = 0; i < filterstring.Length; i++)
                {
                    // Any item containing "!" anywhere counts as an exclusion, and every "!" in it
                    // is removed before quoting.
                    if (filterstring[i].Contains("!"))
                    {
                        // Single quotes are doubled so each value stays one T-SQL string literal;
                        // only the first value is written without a leading comma.
                        if (appendStr == "") appendStr = "'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                        else appendStr = appendStr + ",'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (FilterStr == "") FilterStr = "'" + filterstring[i].Replace("'", "''") + "'";
                        else FilterStr = FilterStr + ",'" + filterstring[i].Replace("'", "''") + "'";
                    }
                }
            }
            // The connection is handed to the helper through cnOKcon and opened there; it has to
            // be open before GetValuesFromDB runs and is closed and disposed at the end of the
            // method.
            DLLforSatisfyWeb.DLLforSatisfyWeb SatisfyDll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection SqlCon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            SatisfyDll.cnOKcon = SqlCon;
            SatisfyDll.cnOKcon.Open();
            // With no FilterColumn, the parsed include and exclude lists are dropped, and only the
            // deletion test and constr restrict the rows.
            if (FilterColumn == "")
            {
                appendStr2 = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    // The column name goes into the SQL text directly rather than as a bound
                    // value, so it is passed through CheckIdentifier first.
                    filterStr = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (appendStr != "")
                {
                    filterStr2 = " and " + CheckIdentifier(FilterColumn) + " not in (" + appendStr + ")";
                }
                // Example: with the lists above and a checked column <col>, this gives " and <col>
                // in ('A','O''N')  and <col> not in ('B')"; either half is left out when its list
                // is empty.
                appendStr2 = filterStr + filterStr2;
            }
            System.Collections.ArrayList c = new System.Collections.ArrayList();
            string strofif = "";
            // Agent rows get a wider deletion test: besides rows with IfDel=0, deleted rows are
            // kept when LeaveResonKey is not 61 and ifclosekey is 1. Every other dimension shows
            // only IfDel=0 rows.
            if (SearchValue == "Agent")
            {
                strofif = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else strofif = " IfDel=0 ";
            // The where text is the deletion test, then the FilterColumn clauses, then constr as
            // raw text, then the sort. A non-empty constr therefore has to continue the condition,
            // for example by beginning with " and ".
            c = SatisfyDll.GetValuesFromDB("", "RoleID", "1", SatisfyDll.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName", strofif + appendStr2 + constr + " order by showorder,MainDemoName");
            // GetSubString splits each entry of c on "|"; part 1 is used as the key and part 2 as
            // the display name, in the same order as the OLAPKey,MainDemoName column list passed
            // above.
            for (int i = 0; i < c.Count; i++)
            {
                Str += "<li>";
                // The id joins "OLAPKey", SearchValue and the key, so key 12 in Dept gives
                // OLAPKeyDept12. The title carries SearchValue:sqlcolumnname:num. SearchValue, the
                // title text and the name are HTML-encoded before insertion.
                Str += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + SatisfyDll.GetSubString(c[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) + "' onclick='ClickshowDimbychose.apply(this)' class='file'>" +
                    HttpUtility.HtmlEncode(SatisfyDll.GetSubString(c[i].ToString(), "|", 2)) + "</span>";
                Str += "</li>";
            }
            SatisfyDll.cnOKcon.Close();
            SatisfyDll.cnOKcon.Dispose();
            SatisfyDll.DisposeAll();
            return Str;
        }
        /// <summary>
        /// Runs the same query and builds the same markup as GetSimpleDimJsonTree2; the only
        /// difference is that each span calls ClickshowDimbychose2 on click.
        /// </summary>
        protected string GetSimpleDimJsonTree22(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn, string fromAttri, string FilterStr)
        {
            string Str = "";
            string appendStr2 = "";
            string appendStr = "";
            string filterStr = "";
            string filterStr2 = "";
            string sourceStr = FilterStr;
            FilterStr = "";
            if (sourceStr != "")
            {
                string[] filterstring = sourceStr.Split(char.Parse(","));
                for (int i = 0; i < filterstring.Length; i++)
                {
                    // Exclusion is decided per item by Contains("!"), so "A!" and "!A" both
                    // exclude A.
                    if (filterstring[i].Contains("!"))
                    {
                        if (appendStr == "") appendStr = "'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                        else appendStr = appendStr + ",'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (FilterStr == "") FilterStr = "'" + filterstring[i].Replace("'", "''") + "'";
                        else FilterStr = FilterStr + ",'" + filterstring[i].Replace("'", "''") + "'";
                    }
                }
            }
            DLLforSatisfyWeb.DLLforSatisfyWeb SatisfyDll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection SqlCon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            SatisfyDll.cnOKcon = SqlCon;
            SatisfyDll.cnOKcon.Open();
            // Example: an empty FilterColumn with FilterStr "A,!B" returns every undeleted row;
            // the lists only take effect once a column is named.
            if (FilterColumn == "")
            {
                appendStr2 = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    filterStr = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (appendStr != "")
                {
                    filterStr2 = " and " + CheckIdentifier(FilterColumn) + " not in (" + appendStr + ")";
                }
                appendStr2 = filterStr + filterStr2;
            }
            System.Collections.ArrayList c = new System.Collections.ArrayList();
            string strofif = "";
            if (SearchValue == "Agent")
            {
                strofif = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else strofif = " IfDel=0 ";
            c = SatisfyDll.GetValuesFromDB("", "RoleID", "1", SatisfyDll.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName", strofif + appendStr2 + constr + " order by showorder,MainDemoName");
            for (int i = 0; i < c.Count; i++)
            {
                Str += "<li>";
                // Key and name come from parts 1 and 2 of the helper's "|"-joined entry.
                // SearchValue, the title parts and the name are HTML-encoded before they are
                // placed in the markup.
                Str += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + SatisfyDll.GetSubString(c[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) + "' onclick='ClickshowDimbychose2.apply(this)' class='file'>" +
                    HttpUtility.HtmlEncode(SatisfyDll.GetSubString(c[i].ToString(), "|", 2)) + "</span>";
                Str += "</li>";
            }
            SatisfyDll.cnOKcon.Close();
            SatisfyDll.cnOKcon.Dispose();
            SatisfyDll.DisposeAll();
            return Str;
        }
        /// <summary>
        /// Builds picker items for ClickshowDimbyeditproperty from SQL assembled here. FilterType
        /// chooses the filter kind: 0 filters on a column, and 1 filters on the sourcekey of a
        /// joined code table. fromAttri 0 reads only the Dim table, and 1 also joins the AttriDim
        /// table. Only RoleID is bound as a parameter. There is no order by, so rows come back in
        /// whatever order the server returns.
        /// </summary>
        protected string GetSimpleDimJsonTreeforpositioneditproperty(string RoleID, string num, string SearchValue, string sqlcolumnname, string FilterType, string FilterColumn, string fromAttri, string FilterStr, string Constr, string getType, string DimType, string Pre)
        {
            // Later code tests DimType only for equality with "Simple", so the "Comon" default,
            // like any other value, lets the leaf clause be added.
            if (DimType == "")
            { DimType = "Comon"; }
            
            string Str = "";  //保存字符串
            string filterStr3 = "";//限制过滤条件不等于
            string filterStr = ""; //两种过滤等于
            string filterStr2 = ""; //限制过滤条件不等于
            string IfLeafStr="";
            string whereStr = "";
            // Uses the same split as the other builders, but exclusions go to filterStr3: "X,!Y"
            // yields FilterStr 'X' and filterStr3 'Y'.
            string sourceStr = FilterStr;
            string[] filterstring;
            FilterStr = "";
            if (sourceStr != "")
            {
                filterstring = sourceStr.Split(char.Parse(","));
                for (int i = 0; i < filterstring.Length; i++)
                {
                    if (filterstring[i].Contains("!"))
                    {
                        if (filterStr3 == "") filterStr3 = "'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                        else filterStr3 = filterStr3 + ",'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (FilterStr == "") FilterStr = "'" + filterstring[i].Replace("'", "''") + "'";
                        else FilterStr = FilterStr + ",'" + filterstring[i].Replace("'", "''") + "'";
                    }
                    
                }
            }
            // Both names are run through CheckIdentifier once here, and the checked values are
            // used everywhere below, including the "Agent" comparisons and the HTML id.
            SearchValue = CheckIdentifier(SearchValue); FilterColumn = CheckIdentifier(FilterColumn);
            // This connection is used directly rather than through the helper. It is opened before
            // the switch, so it is already open in whichever branch builds the SQL.
            SqlConnection SqlCon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);     
            SqlCon.Open();
            string SQLStr = "";
            switch (FilterType)
            {
                case "0": //数据库列过滤
                    switch (fromAttri)
                    {
                        // Single-table query: an extra ifleaf=1 clause is added only when DimType
                        // is not Simple and getType is non-empty; an empty getType leaves
                        // IfLeafStr empty.
                        case "0":
                            //判断节点是否叶子
                            if (DimType != "Simple")
                            {
                                if (getType == "")
                                {
                                    IfLeafStr = "";
                                }
                                else
                                {
                                    IfLeafStr = "and ifleaf=1";
                                }
                            }                            
                            //添加过滤条件
                            if (FilterColumn == "") { 
                                whereStr="";
                            }
                            else
                            {
                                if (FilterStr != "")
                                {
                                    filterStr = " and " + FilterColumn + " in (" + FilterStr + ") ";
                                }
                                //添加限制过滤条件
                                if (filterStr3 != "")
                                {
                                    filterStr2 = " and " + FilterColumn + " not in (" + filterStr3 + ")";
                                }
                                whereStr = filterStr + filterStr2;
                            }
                            // The query below has no table aliases, so every "a." and "b."
                            // sequence is deleted from Constr and whereStr. Those two characters
                            // are removed wherever they appear, not only where they form a prefix.
                            Constr = Constr.Replace("a.", "").Replace("b.", "");
                            whereStr = whereStr.Replace("a.", "").Replace("b.", "");
                            // The base condition keeps undeleted leaf rows of the role; this
                            // branch gives Agent no wider deletion test. With column <col> and
                            // FilterStr "1", the tail reads "ifleaf=1  and <col> in ('1') "
                            // followed by IfLeafStr and Constr.
                            SQLStr = "select olapkey,maindemoname from OLAP" + SearchValue + "Dim where ifdel=0 and RoleID=@RoleID and ifleaf=1 " + whereStr + IfLeafStr + Constr;
                            break;
                        // Attribute branch: the Dim table as a is left-joined to the AttriDim
                        // table as b on olapkey. The a. and b. prefixes are kept here, so Constr
                        // can refer to either alias.
                        case "1":
                            //添加过滤条件
                            //判断节点是否叶子
                            if (DimType != "Simple")
                            {
                                if (getType == "")
                                {
                                    IfLeafStr = "";
                                }
                                else
                                {
                                    IfLeafStr = "and a.ifleaf=1";
                                }
                            }                            
                            string strofif2 = "";
                            if (FilterColumn == "")
                            {
                                whereStr = "";
                            }
                            else
                            {
                                if (FilterStr != "")
                                {
                                    filterStr = " and " + FilterColumn + " in (" + FilterStr + ") ";
                                }
                                //添加限制过滤条件
                                if (filterStr3 != "")
                                {
                                    filterStr2 = " and " + FilterColumn + " not in (" + filterStr3 + ")";
                                }
                                whereStr = filterStr + filterStr2;
                            }
                            
                            // For Agent, deleted rows stay when a.LeaveResonKey is not 61,
                            // a.ifclosekey is 1 and b.ifLeaveKey is 2; otherwise both a and b must
                            // be undeleted. Every alternative tests a column of b in the where
                            // clause, so rows of a with no matching b row are dropped despite the
                            // left join.
                            if (SearchValue == "Agent")
                            {
                                strofif2 = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                            }
                            else strofif2 = " a.IfDel=0 and b.ifdel=0 ";
                            SQLStr = "select a.olapkey,a.maindemoname from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey where " + strofif2 + " and a.RoleID=@RoleID and a.ifleaf=1 " + whereStr + IfLeafStr + Constr;
                            break;
                    }
                    break;
                case "1": //属性代码规则过滤
                    switch (fromAttri)
                    {
                        // Code-rule branch without attributes: the code table name is FilterColumn
                        // upper-cased with KEY removed. For example, DeptKey gives olapDEPTdim,
                        // joined as c on a.DeptKey = c.olapkey. Here IfLeafStr is set whenever
                        // DimType is not Simple, regardless of getType.
                        case "0":
                            //判断节点是否叶子
                            if (DimType != "Simple")
                            {
                                IfLeafStr = "and a.ifleaf=1";
                            }
                            string strofif = "";
                            if (SearchValue == "Agent")
                            {
                                strofif = " (a.IfDel=0 or (a.IfDel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1)) ";
                            }
                            else strofif = " a.IfDel=0 ";
                           
                            //添加过滤条件
                            if (FilterStr != "")
                            {
                                // The include and exclude lists are matched against c.sourcekey,
                                // and unlike in FilterType 0 they are not gated on FilterColumn
                                // being non-empty.
                                filterStr = " and c.sourcekey in (" + FilterStr + ") ";
                            }
                            //添加限制过滤条件
                            if (filterStr3 != "")
                            {
                                filterStr2 = " and c.sourcekey not in (" + filterStr3 + ")";
                            }

                            // c is left-joined, but whenever either list is non-empty, the
                            // sourcekey test in the where clause drops rows that have no c match,
                            // because a NULL sourcekey fails both in and not in.
                            SQLStr = "select a.olapkey,a.maindemoname from OLAP" + SearchValue + "Dim as a left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on a." + FilterColumn + "=c.olapkey where " + strofif + " and a.RoleID=@RoleID and a.ifleaf=1 " + filterStr + filterStr2 + IfLeafStr + Constr;
                            break;
                        // Attribute plus code-rule branch: a joins b on olapkey, and the code
                        // table c is joined on b.<FilterColumn>, so the filter column is read from
                        // the attribute table rather than from a.
                        case "1":
                            string strofif2 = "";
                            //添加过滤条件
                            //判断节点是否叶子
                            if (DimType != "Simple")
                            {
                                IfLeafStr = "and a.ifleaf=1";
                            }                         
                            if (SearchValue == "Agent")
                            {
                                strofif2 = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                            }
                            else strofif2 = " a.IfDel=0 and b.ifdel=0 ";
                            if (FilterStr != "")
                            {
                                filterStr = " and c.sourcekey in (" + FilterStr + ") ";
                            }
                            //添加限制过滤条件
                            if (filterStr3 != "")
                            {
                                filterStr2 = " and c.sourcekey not in (" + filterStr3 + ")";
                            }


                            SQLStr = "select a.olapkey,a.maindemoname from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on b." + FilterColumn + "=c.olapkey where " + strofif2 + " and a.RoleID=@RoleID and a.ifleaf=1 " + filterStr + filterStr2 + IfLeafStr + Constr;
                            break;
                    }
                    break;
            }

            // When FilterType or fromAttri is anything other than "0" or "1", no case sets SQLStr.
            // It stays empty, and ExecuteReader throws because the command has no text.
            SqlCommand mycommand = new SqlCommand(SQLStr, SqlCon);
            // RoleID is the only bound value; a null RoleID is sent as an empty string rather than
            // as DBNull.
            mycommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            SqlDataReader myreader = null;
            myreader = mycommand.ExecuteReader();
            // Column 0 is read with GetInt64 and column 1 with GetString, so olapkey has to come
            // back as bigint and maindemoname as non-null text. The id is OLAPKey + SearchValue +
            // key, and Pre is copied into its own encoded attribute.
            while (myreader.Read())
            {
                Str += "<li>";
                Str +="<span style='cursor:pointer;' id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myreader.GetInt64(0).ToString() + "' Pre='" + HttpUtility.HtmlEncode(Pre) +  "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) + "'  onclick='ClickshowDimbyeditproperty.apply(this)' class='file'>" + HttpUtility.HtmlEncode(myreader.GetString(1).ToString()) + "</span>";
                Str += "</li>";
            }
            // The reader is closed before the connection; Str is empty when no row matched.
            myreader.Close();
            SqlCon.Close();
            SqlCon.Dispose();
            return Str;
        }
        /// <summary>
        /// Copy of the GetSimpleDimJsonTree2 body bound to ClickshowDimbychose3; any change to the
        /// filter or query rules has to be made in each of these copies.
        /// </summary>
        protected string GetSimpleDimJsonTree3(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn, string fromAttri, string FilterStr)
        {
            string Str = "";
            string appendStr2 = "";
            string appendStr = "";
            string filterStr = "";
            string filterStr2 = "";
            string sourceStr = FilterStr;
            FilterStr = "";
            // An empty FilterStr skips parsing entirely and leaves both quoted lists empty, so no
            // in or not in clause is produced.
            if (sourceStr != "")
            {
                string[] filterstring = sourceStr.Split(char.Parse(","));
                for (int i = 0; i < filterstring.Length; i++)
                {
                    if (filterstring[i].Contains("!"))
                    {
                        if (appendStr == "") appendStr = "'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                        else appendStr = appendStr + ",'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (FilterStr == "") FilterStr = "'" + filterstring[i].Replace("'", "''") + "'";
                        else FilterStr = FilterStr + ",'" + filterstring[i].Replace("'", "''") + "'";
                    }
                }
            }
            DLLforSatisfyWeb.DLLforSatisfyWeb SatisfyDll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection SqlCon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            SatisfyDll.cnOKcon = SqlCon;
            SatisfyDll.cnOKcon.Open();
            if (FilterColumn == "")
            {
                appendStr2 = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    filterStr = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (appendStr != "")
                {
                    filterStr2 = " and " + CheckIdentifier(FilterColumn) + " not in (" + appendStr + ")";
                }
                appendStr2 = filterStr + filterStr2;
            }
            System.Collections.ArrayList c = new System.Collections.ArrayList();
            string strofif = "";
            // The Agent test compares the raw SearchValue, whereas the table name below uses the
            // value returned by CheckIdentifier.
            if (SearchValue == "Agent")
            {
                strofif = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else strofif = " IfDel=0 ";
            c = SatisfyDll.GetValuesFromDB("", "RoleID", "1", SatisfyDll.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName", strofif + appendStr2 + constr + " order by showorder,MainDemoName");
            for (int i = 0; i < c.Count; i++)
            {
                Str += "<li>";
                Str += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + SatisfyDll.GetSubString(c[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) + "' onclick='ClickshowDimbychose3.apply(this)' class='file'>" +
                    HttpUtility.HtmlEncode(SatisfyDll.GetSubString(c[i].ToString(), "|", 2)) + "</span>";
                Str += "</li>";
            }
            // The connection is closed through the helper's cnOKcon reference, which is the same
            // SqlConnection object created above.
            SatisfyDll.cnOKcon.Close();
            SatisfyDll.cnOKcon.Dispose();
            SatisfyDll.DisposeAll();
            return Str;
        }
        /// <summary>
        /// Same as GetSimpleDimJsonTree2 except for the onclick handler, ClickshowDimbychose33.
        /// </summary>
        protected string GetSimpleDimJsonTree33(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn, string fromAttri, string FilterStr)
        {
            string Str = "";
            string appendStr2 = "";
            string appendStr = "";
            string filterStr = "";
            string filterStr2 = "";
            string sourceStr = FilterStr;
            FilterStr = "";
            if (sourceStr != "")
            {
                string[] filterstring = sourceStr.Split(char.Parse(","));
                for (int i = 0; i < filterstring.Length; i++)
                {
                    if (filterstring[i].Contains("!"))
                    {
                        // The "!" marker is removed before quotes are doubled and the value is
                        // wrapped, so O'N becomes 'O''N' and the marker never reaches the SQL.
                        if (appendStr == "") appendStr = "'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                        else appendStr = appendStr + ",'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (FilterStr == "") FilterStr = "'" + filterstring[i].Replace("'", "''") + "'";
                        else FilterStr = FilterStr + ",'" + filterstring[i].Replace("'", "''") + "'";
                    }
                }
            }
            DLLforSatisfyWeb.DLLforSatisfyWeb SatisfyDll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection SqlCon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            SatisfyDll.cnOKcon = SqlCon;
            SatisfyDll.cnOKcon.Open();
            if (FilterColumn == "")
            {
                appendStr2 = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    filterStr = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (appendStr != "")
                {
                    filterStr2 = " and " + CheckIdentifier(FilterColumn) + " not in (" + appendStr + ")";
                }
                appendStr2 = filterStr + filterStr2;
            }
            System.Collections.ArrayList c = new System.Collections.ArrayList();
            string strofif = "";
            if (SearchValue == "Agent")
            {
                strofif = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else strofif = " IfDel=0 ";
            // Rows are sorted by showorder and then MainDemoName, so rows with equal showorder
            // values fall back to name order.
            c = SatisfyDll.GetValuesFromDB("", "RoleID", "1", SatisfyDll.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName", strofif + appendStr2 + constr + " order by showorder,MainDemoName");
            for (int i = 0; i < c.Count; i++)
            {
                Str += "<li>";
                Str += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + SatisfyDll.GetSubString(c[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) + "' onclick='ClickshowDimbychose33.apply(this)' class='file'>" +
                    HttpUtility.HtmlEncode(SatisfyDll.GetSubString(c[i].ToString(), "|", 2)) + "</span>";
                Str += "</li>";
            }
            SatisfyDll.cnOKcon.Close();
            SatisfyDll.cnOKcon.Dispose();
            SatisfyDll.DisposeAll();
            return Str;
        }
        /// <summary>
        /// Builds the same list as GetSimpleDimJsonTree2 and wires each span to
        /// ClickshowDimbychose4.
        /// </summary>
        protected string GetSimpleDimJsonTree4(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn, string fromAttri, string FilterStr)
        {
            string Str = "";
            string appendStr2 = "";
            string appendStr = "";
            string filterStr = "";
            string filterStr2 = "";
            string sourceStr = FilterStr;
            FilterStr = "";
            if (sourceStr != "")
            {
                string[] filterstring = sourceStr.Split(char.Parse(","));
                for (int i = 0; i < filterstring.Length; i++)
                {
                    if (filterstring[i].Contains("!"))
                    {
                        if (appendStr == "") appendStr = "'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                        else appendStr = appendStr + ",'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (FilterStr == "") FilterStr = "'" + filterstring[i].Replace("'", "''") + "'";
                        else FilterStr = FilterStr + ",'" + filterstring[i].Replace("'", "''") + "'";
                    }
                }
            }
            DLLforSatisfyWeb.DLLforSatisfyWeb SatisfyDll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection SqlCon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            SatisfyDll.cnOKcon = SqlCon;
            SatisfyDll.cnOKcon.Open();
            if (FilterColumn == "")
            {
                appendStr2 = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    filterStr = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (appendStr != "")
                {
                    // The not in clause ends without a space, unlike the in clause; the order by
                    // text starts with its own space, so an empty constr still leaves the clauses
                    // separated.
                    filterStr2 = " and " + CheckIdentifier(FilterColumn) + " not in (" + appendStr + ")";
                }
                appendStr2 = filterStr + filterStr2;
            }
            System.Collections.ArrayList c = new System.Collections.ArrayList();
            string strofif = "";
            if (SearchValue == "Agent")
            {
                strofif = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else strofif = " IfDel=0 ";
            c = SatisfyDll.GetValuesFromDB("", "RoleID", "1", SatisfyDll.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName", strofif + appendStr2 + constr + " order by showorder,MainDemoName");
            for (int i = 0; i < c.Count; i++)
            {
                Str += "<li>";
                // Example: SearchValue "Agent", sqlcolumnname "col" and num "3" give the title
                // "Agent:col:3" on every span of this list.
                Str += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + SatisfyDll.GetSubString(c[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) + "' onclick='ClickshowDimbychose4.apply(this)' class='file'>" +
                    HttpUtility.HtmlEncode(SatisfyDll.GetSubString(c[i].ToString(), "|", 2)) + "</span>";
                Str += "</li>";
            }
            SatisfyDll.cnOKcon.Close();
            SatisfyDll.cnOKcon.Dispose();
            SatisfyDll.DisposeAll();
            return Str;
        }
        /// <summary>
        /// Identical to GetSimpleDimJsonTree2 apart from calling ClickshowDimbychose44 on click.
        /// </summary>
        protected string GetSimpleDimJsonTree44(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn, string fromAttri, string FilterStr)
        {
            string Str = "";
            string appendStr2 = "";
            string appendStr = "";
            string filterStr = "";
            string filterStr2 = "";
            string sourceStr = FilterStr;
            FilterStr = "";
            if (sourceStr != "")
            {
                string[] filterstring = sourceStr.Split(char.Parse(","));
                for (int i = 0; i < filterstring.Length; i++)
                {
                    if (filterstring[i].Contains("!"))
                    {
                        if (appendStr == "") appendStr = "'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                        else appendStr = appendStr + ",'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (FilterStr == "") FilterStr = "'" + filterstring[i].Replace("'", "''") + "'";
                        else FilterStr = FilterStr + ",'" + filterstring[i].Replace("'", "''") + "'";
                    }
                }
            }
            DLLforSatisfyWeb.DLLforSatisfyWeb SatisfyDll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection SqlCon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            SatisfyDll.cnOKcon = SqlCon;
            SatisfyDll.cnOKcon.Open();
            // Both clauses use the same checked column, so "X,!X" yields in ('X') and not in
            // ('X'), and rows with X are filtered out.
            if (FilterColumn == "")
            {
                appendStr2 = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    filterStr = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (appendStr != "")
                {
                    filterStr2 = " and " + CheckIdentifier(FilterColumn) + " not in (" + appendStr + ")";
                }
                appendStr2 = filterStr + filterStr2;
            }
            System.Collections.ArrayList c = new System.Collections.ArrayList();
            string strofif = "";
            if (SearchValue == "Agent")
            {
                strofif = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else strofif = " IfDel=0 ";
            c = SatisfyDll.GetValuesFromDB("", "RoleID", "1", SatisfyDll.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName", strofif + appendStr2 + constr + " order by showorder,MainDemoName");
            // An empty ArrayList from the helper means the loop never runs, and the method returns
            // "".
            for (int i = 0; i < c.Count; i++)
            {
                Str += "<li>";
                Str += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + SatisfyDll.GetSubString(c[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) + "' onclick='ClickshowDimbychose44.apply(this)' class='file'>" +
                    HttpUtility.HtmlEncode(SatisfyDll.GetSubString(c[i].ToString(), "|", 2)) + "</span>";
                Str += "</li>";
            }
            SatisfyDll.cnOKcon.Close();
            SatisfyDll.cnOKcon.Dispose();
            SatisfyDll.DisposeAll();
            return Str;
        }
        /// <summary>
        /// Last copy of the GetSimpleDimJsonTree2 body, differing only in the ClickshowDimbychose5
        /// handler.
        /// </summary>
        protected string GetSimpleDimJsonTree5(string RoleID, string num, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn, string fromAttri, string FilterStr)
        {
            string Str = "";
            string appendStr2 = "";
            string appendStr = "";
            string filterStr = "";
            string filterStr2 = "";
            string sourceStr = FilterStr;
            FilterStr = "";
            if (sourceStr != "")
            {
                string[] filterstring = sourceStr.Split(char.Parse(","));
                for (int i = 0; i < filterstring.Length; i++)
                {
                    if (filterstring[i].Contains("!"))
                    {
                        if (appendStr == "") appendStr = "'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                        else appendStr = appendStr + ",'" + filterstring[i].Replace("!", "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (FilterStr == "") FilterStr = "'" + filterstring[i].Replace("'", "''") + "'";
                        else FilterStr = FilterStr + ",'" + filterstring[i].Replace("'", "''") + "'";
                    }
                }
            }
            DLLforSatisfyWeb.DLLforSatisfyWeb SatisfyDll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection SqlCon = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            SatisfyDll.cnOKcon = SqlCon;
            SatisfyDll.cnOKcon.Open();
            if (FilterColumn == "")
            {
                appendStr2 = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    filterStr = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                }
                if (appendStr != "")
                {
                    filterStr2 = " and " + CheckIdentifier(FilterColumn) + " not in (" + appendStr + ")";
                }
                appendStr2 = filterStr + filterStr2;
            }
            System.Collections.ArrayList c = new System.Collections.ArrayList();
            string strofif = "";
            // The deletion test is always the first term of the where text, so appendStr2 and
            // constr both follow it.
            if (SearchValue == "Agent")
            {
                strofif = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else strofif = " IfDel=0 ";
            c = SatisfyDll.GetValuesFromDB("", "RoleID", "1", SatisfyDll.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName", strofif + appendStr2 + constr + " order by showorder,MainDemoName");
            for (int i = 0; i < c.Count; i++)
            {
                Str += "<li>";
                Str += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + SatisfyDll.GetSubString(c[i].ToString(), "|", 1) +
                    "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num) + "' onclick='ClickshowDimbychose5.apply(this)' class='file'>" +
                    HttpUtility.HtmlEncode(SatisfyDll.GetSubString(c[i].ToString(), "|", 2)) + "</span>";
                Str += "</li>";
            }
            // The method returns the concatenated <li> items; no surrounding list element is added
            // here.
            SatisfyDll.cnOKcon.Close();
            SatisfyDll.cnOKcon.Dispose();
            SatisfyDll.DisposeAll();
            return Str;
        }
    }
}
