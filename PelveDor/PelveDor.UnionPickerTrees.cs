/*
 * Builds the HTML for two picker trees on the PelveDor page. Each method decodes a URL-encoded
 * context filter, turns it into extra SQL conditions, runs one query on the HROK connection and
 * renders each returned row as a clickable span. The salary picker first collects, through a
 * DLLforSatisfyWeb helper and setUserTo, the IDs linked to the given type in SalaryTo, then limits
 * the person query to those IDs. The department picker instead queries OLAPAgentDim or another
 * OLAP...Dim table chosen by SearchValue. Both read the filter as a colon-separated
 * value:key-column:leaf-flag:key-list string, in which a '!' marks a key to exclude, and both
 * return the spans joined into one string.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        #region 界面过滤人员---GetSimpleDimJsonTreeforsalaryeditpropertyUnion
        /// <summary>
        /// Returns the span list for the people tied to SalaryTo entries of type sendID. It
        /// collects their ToIDs, applies the context filter, queries OLAPAgentDim joined to its
        /// attribute table and renders each row with ClickshowDimbysalaryUnion as the click
        /// handler. RoleID and sendID are bound as parameters in the tree query, while Constr is
        /// appended verbatim after the generated filter, so a non-empty value has to continue the
        /// WHERE clause.
        /// </summary>
        protected string GetSimpleDimJsonTreeforsalaryeditpropertyUnion(string RoleID, string sendID, string getType, string ColumnName, string sendPara, string encodeContextFilterStr, string Constr,string Pre)
        {
            string SearchConditionValue = "";
            // Keeps rows whose agent entry b is absent or not deleted, or is deleted with
            // LeaveResonKey other than 61, ifclosekey 1 and attribute ifLeaveKey 2. The 'b.ifdel
            // is null' arm keeps SalaryTo rows for which the left joins found no agent row.
            string searchCondition = @" ((b.ifdel is null) or ((b.ifdel=0 and c.ifdel=0) or (b.ifdel=1 and b.LeaveResonKey<>61 and b.ifclosekey =1 and c.ifLeaveKey=2)))";


            DataTable dt = new DataTable();
            DataTable dt1 = new DataTable();
            string strSQL = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            // The helper is handed this connection and opens it. The tree query later runs on the
            // same open connection, so it stays open until the end of the method.
            SqlConnection myCn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            web.cnOKcon = myCn;
            web.cnOKcon.Open();
            string SearchConditionSQLStr = "";
            // Reads the SalaryTo rows of type sendID under role '1', together with their agent and
            // attribute rows. sendID is inlined with its quotes doubled, so O'Neil becomes
            // 'O''Neil'.
            strSQL = "select a.TableID,a.SalaryToID as ToID,a.MainDemoName,b.FatherKeyValue,c.PositionKeyValue,b.SourceKey,a.RoleStr,a.tousertype,convert(varchar(50),c.PersonSiSolutionKey) as PersonSiSolutionKey,convert(varchar(50),a.TypeID) as TypeID,b.FatherKey,a.SearchConditionSQLStr,a.RootCondition,b.XMLIcon,a.subflow from SalaryTo as a left join OLAPAgentDim as b on a.SalaryToID=b.OLAPKey left join OLAPAgentAttriDim as c on a.SalaryToID=c.olapkey where "
            + searchCondition
            + @" and a.RoleID='1'  and a.TypeID='" + (sendID ?? "").Replace("'", "''") + "'";
            // The rows come back as a DataTable. setUserTo then receives them with empty condition
            // strings and returns the table whose ToID column drives the ID list below.
            dt1 = web.GetValueRunSQL(strSQL);
            dt = web.setUserTo(SearchConditionValue, dt1, dt, SearchConditionSQLStr);
            string ToIDStr = "";
            // Joins the ToIDs with commas for the IN list of the tree query, so rows 12 and 15
            // give "12,15".
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (ToIDStr == "")
                {
                    ToIDStr = dt.Rows[i]["ToID"].ToString();
                }
                else
                {
                    ToIDStr = ToIDStr + "," + dt.Rows[i]["ToID"].ToString();
                }
            }
            // With no ToIDs the list becomes -1, so 'a.olapkey in (...)' stays syntactically valid
            // instead of reading 'in ()'.
            if (ToIDStr == "")
            {
                ToIDStr = "-1";
            }
            //解码
            string valueStr = "0";
            string IsLeafVlaue = "0";
            string NameKeyStr = "";
            string olapkey = "";
            // The decoded filter has the form value:NameKey:IsLeaf:keys, for example
            // "0:DeptKey:0:5,!7,8". An empty filter keeps the defaults: value 0, leaf 0, no column
            // and no keys, which adds no extra condition.
            string decodeContextFilterStr = Server.UrlDecode(encodeContextFilterStr);
            string[] aa = decodeContextFilterStr.Split(':');
            if (decodeContextFilterStr != "")
            {
                valueStr = aa[0];
                // Removes every non-word character from the column name because it is spliced into
                // the SQL as an identifier, so "Dept-Key" becomes "DeptKey".
                NameKeyStr = Regex.Replace(aa[1], @"[^\w]", "");
                IsLeafVlaue = aa[2];
                olapkey = aa[3];
            }
            string strcheck = "";
            string InStr = "";
            string NotInStr = "";
            string olapkeyValue = olapkey;
            // Splits the key list into included and excluded keys, quoting each one and doubling
            // inner quotes. "5,!7,8" yields olapkey '5','8' and NotInStr '7'. A '!' anywhere in an
            // item marks it as excluded, and every '!' in it is removed.
            string[] olapkeyArr = olapkeyValue.Split(',');
            // olapkey is cleared here and rebuilt below as the quoted include list.
            olapkey = "";
            if (olapkeyValue != "")
            {
                for (int i = 0; i < olapkeyArr.Length; i++)
                {
                    if (olapkeyArr[i].Contains("!"))
                    {
                        if (NotInStr == "")
                        {
                            NotInStr = "'" + olapkeyArr[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            NotInStr = NotInStr + ",'" + olapkeyArr[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (olapkey == "")
                        {
                            olapkey = "'" + olapkeyArr[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            olapkey = olapkey + ",'" + olapkeyArr[i].Replace("'", "''") + "'";
                        }
                    }
                }
            }
            strSQL = "";
            string str = "";
            // With valueStr 0 the lists are matched against the key column of the tree rows
            // themselves. With valueStr 1 the code joins the dimension table named after the key
            // column and matches against its sourcekey.
            if (valueStr == "0")
            {
                // With IsLeaf 0 the key column is read from OLAPAgentDim (a); with IsLeaf 1 it is
                // read from OLAPAgentAttriDim (b).
                if (IsLeafVlaue == "0")
                {
                    if (NameKeyStr == "")
                    {
                        str = "";
                    }
                    else
                    {
                        if (olapkey != "")
                        {
                            InStr = " and a." + NameKeyStr + " in (" + olapkey + ") ";
                        }
                        if (NotInStr != "")
                        {
                            NotInStr = " and a." + NameKeyStr + " not in (" + NotInStr + ")";
                        }
                        // The include and exclude lists apply only to leaf rows; rows with
                        // ifleaf=0 always pass, so folder nodes stay visible. With NameKey DeptKey
                        // and the keys above, this gives " and ((a.ifleaf=1  and a.DeptKey in
                        // ('5','8')  and a.DeptKey not in ('7')) or a.ifleaf=0)".
                        str = " and ((a.ifleaf=1 "+InStr + NotInStr + ") or a.ifleaf=0)";
                    }
                    searchCondition = "";
                    // Unlike the SalaryTo query, the inner join requires both the agent row and
                    // the attribute row. Both must be live or meet the same leave conditions.
                    searchCondition = @" ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    // Restricts the result to the collected ToIDs and the caller's role and
                    // excludes OLAPKey 1. The left join to salaryto on TypeID supplies RoleStr for
                    // each row.
                    strSQL = @"select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.personsisolutionkey,b.positionkeyvalue,c.RoleStr,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left join salaryto as c on a.olapkey=c.SalaryToID and c.TypeID=@sendID where a.olapkey in (" + ToIDStr + ") and "
                    + searchCondition
                    + @" and a.OLAPKey<>1 and a.RoleID=@RoleID " + str + Constr;
                }
                else if (IsLeafVlaue == "1")
                {
                    if (NameKeyStr == "")
                    {
                        str = "";
                    }
                    else
                    {
                        if (olapkey != "")
                        {
                            InStr = " and b." + NameKeyStr + " in (" + olapkey + ") ";
                        }
                        if (NotInStr != "")
                        {
                            // Same as the branch above, except the key column is read from the
                            // attribute row b.
                            NotInStr = " and b." + NameKeyStr + " not in (" + NotInStr + ")";
                        }
                        str = " and ((a.ifleaf=1 " + InStr + NotInStr + ") or a.ifleaf=0)";
                    }
                    searchCondition = "";
                    searchCondition = @" ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    strSQL = @"select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.personsisolutionkey,b.positionkeyvalue,c.RoleStr,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left join salaryto as c on a.olapkey=c.SalaryToID and c.TypeID=@sendID where a.olapkey in (" + ToIDStr + ") and "
                    + searchCondition
                    + @" and a.OLAPKey<>1 and a.RoleID=@RoleID " + str + Constr;
                }
            }
            else if (valueStr == "1")
            {
                if (IsLeafVlaue == "0")
                {
                    if (olapkey != "")
                    {
                        InStr = " and d.sourcekey in (" + olapkey + ") ";
                    }
                    if (NotInStr != "")
                    {
                        NotInStr = " and d.sourcekey not in (" + NotInStr + ")";
                    }
                    // Here the lists are compared with d.sourcekey of the joined dimension table
                    // rather than with the key column itself.
                    str = " and ((a.ifleaf=1 "+InStr + NotInStr + ") or a.ifleaf=0)";
                    searchCondition = "";
                    searchCondition = @" ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    // The joined table name is derived from the key column. DeptKey is upper-cased
                    // to DEPTKEY, KEY is removed, and the result olapDEPTdim is joined on
                    // a.DeptKey = d.olapkey. Every occurrence of KEY is removed, not only the
                    // suffix.
                    strSQL = @"select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.personsisolutionkey,b.positionkeyvalue,c.RoleStr,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left join salaryto as c on a.olapkey=c.SalaryToID and c.TypeID=@sendID left outer join olap" + NameKeyStr.ToUpper().Replace("KEY", "") + "dim as d  on a.";
                    strSQL += NameKeyStr;
                    strSQL += "=d.olapkey where a.olapkey in (" + ToIDStr + ") and "
                   + searchCondition
                   + @" and a.OLAPKey<>1 and a.RoleID=@RoleID " + str + Constr;
                }
                else if (IsLeafVlaue == "1")
                {
                 if (olapkey != "")
                    {
                        InStr = " and d.sourcekey in (" + olapkey + ") ";
                    }
                    if (NotInStr != "")
                    {
                        NotInStr = " and d.sourcekey not in (" + NotInStr + ")";
                    }
                    str = " and ((a.ifleaf=1 "+InStr + NotInStr + ") or a.ifleaf=0)";
                    searchCondition = @" ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                 // Same join as the branch above, but on the attribute table's column, b.<NameKey>
                 // = d.olapkey.
                 strSQL = @"select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.personsisolutionkey,b.positionkeyvalue,c.RoleStr,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left join salaryto as c on a.olapkey=c.SalaryToID and c.TypeID=@sendID left outer join olap" + NameKeyStr.ToUpper().Replace("KEY", "") + "dim as d  on b.";
                    strSQL += NameKeyStr;
                    strSQL += "=d.olapkey where a.olapkey in (" + ToIDStr + ") and "
                   + searchCondition
                   + @" and a.OLAPKey<>1 and a.RoleID=@RoleID " + str + Constr;
                }
            }
            // Both placeholders are bound, and a null RoleID or sendID is sent as an empty string.
            SqlCommand myCommand = new SqlCommand(strSQL, myCn);
            myCommand.Parameters.AddWithValue("@sendID", sendID ?? "");
            myCommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");

            SqlDataReader result = null;

            result = myCommand.ExecuteReader();
            string iconclass = "";
            // Columns by position are 0 OLAPKey (read as Int64), 1 MainDemoName, 2 ifLeaf (read as
            // a float), 3 SourceKey, 4 personsisolutionkey (Int64), 5 positionkeyvalue, 6 RoleStr,
            // 7 FatherKeyValue and 8 fatherpath. The select lists above must keep this order and
            // these types.
            while (result.Read())
            {
                // An ifLeaf of 0 renders as a folder and any other value as a file. A null ifLeaf
                // keeps the previous row's class, which is empty for the first row.
                if (!result.IsDBNull(2))
                {
                    if (result.GetFloat(2).ToString() == "0")
                    {
                        iconclass = "folder";
                    }
                    else
                    {
                        iconclass = "file";
                    }
                }

                string olapkeyValue2 = "";
                if (!result.IsDBNull(0))
                {
                    olapkeyValue2 = result.GetInt64(0).ToString();
                }

                string MainDemoNames = "";
                if (!result.IsDBNull(1))
                {
                    MainDemoNames = result.GetString(1);
                }
                string SourceKey = "";
                if (!result.IsDBNull(3))
                {
                    SourceKey = result.GetString(3);
                }
                // SiSolutionKey defaults to 1 when the attribute row has no value.
                string SiSolutionKey = "1";
                if (!result.IsDBNull(4))
                {
                    SiSolutionKey = result.GetInt64(4).ToString();
                }
                string PositionKeyValue = "";
                if (!result.IsDBNull(5))
                {
                    PositionKeyValue = result.GetString(5);
                }
                string RoleStr = "";
                if (!result.IsDBNull(6))
                {
                    RoleStr = result.GetString(6);
                }
                string FatherKeyValue = "";
                if (!result.IsDBNull(7))
                {
                    FatherKeyValue = result.GetString(7);
                }
                string fatherpath = "";
                if (!result.IsDBNull(8))
                {
                    fatherpath = result.GetString(8);
                }

                // Each row becomes one span that carries its data as attributes for
                // ClickshowDimbysalaryUnion. Text values are HTML-encoded, while the numeric
                // OLAPKey and SiSolutionKey go in as they are. A non-empty fatherpath adds a
                // second span showing the path after the name.
                if (fatherpath == "")
                {
                    strcheck += "<span style='cursor:pointer;' id ='OLAPKeyAgent_" + HttpUtility.HtmlEncode(sendID) + "_" + olapkeyValue2 + "' MainDemoName='" + HttpUtility.HtmlEncode(MainDemoNames) + "' PositionName='" + HttpUtility.HtmlEncode(PositionKeyValue) + "' PartName='" + HttpUtility.HtmlEncode(FatherKeyValue) + "' SiSolutionKey='" + SiSolutionKey + "'  SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + HttpUtility.HtmlEncode(getType) + "' SourceKey='" + HttpUtility.HtmlEncode(SourceKey) + "' OLAPKey='" + olapkeyValue2 + "' NameKey='Agent' ColumnName='" + HttpUtility.HtmlEncode(ColumnName) + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' ContextFilterStr='" + HttpUtility.HtmlEncode(encodeContextFilterStr) + "' onclick='ClickshowDimbysalaryUnion.apply(this)' class='" + iconclass + "'>" + HttpUtility.HtmlEncode(MainDemoNames) + "</span>";
                }
                else
                {
                    strcheck += "<span style='cursor:pointer;' id ='OLAPKeyAgent_" + HttpUtility.HtmlEncode(sendID) + "_" + olapkeyValue2 + "' MainDemoName='" + HttpUtility.HtmlEncode(MainDemoNames) + "' PositionName='" + HttpUtility.HtmlEncode(PositionKeyValue) + "' PartName='" + HttpUtility.HtmlEncode(FatherKeyValue) + "' SiSolutionKey='" + SiSolutionKey + "'  SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + HttpUtility.HtmlEncode(getType) + "' SourceKey='" + HttpUtility.HtmlEncode(SourceKey) + "' OLAPKey='" + olapkeyValue2 + "' NameKey='Agent' ColumnName='" + HttpUtility.HtmlEncode(ColumnName) + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' ContextFilterStr='" + HttpUtility.HtmlEncode(encodeContextFilterStr) + "' onclick='ClickshowDimbysalaryUnion.apply(this)' class='" + iconclass + "'>" + HttpUtility.HtmlEncode(MainDemoNames) + "</span><span>" + HttpUtility.HtmlEncode(fatherpath) + "</span>";
                }

            }

            // The helper is released first, then the reader is closed before the connection it
            // reads from.
            web.DisposeAll();
            result.Close();

            myCn.Close();
            myCn.Dispose();
            // The spans are concatenated without separators; an empty string means no rows
            // matched.
            return strcheck;
        }
        #endregion

        #region 选择部门---GetSimpleDimJsonTreeforpositioneditpropertyUnion
        /// <summary>
        /// Returns the span list for a department or dimension picker. SearchValue "Agent" lists
        /// OLAPAgentDim people, and any other value names the OLAP&lt;SearchValue&gt;Dim table to
        /// list. It uses the same context filter as the salary picker but no SalaryTo restriction,
        /// orders rows by showorder and MainDemoName, and renders them with
        /// ClickshowDimbychoseUnion.
        /// </summary>
        protected string GetSimpleDimJsonTreeforpositioneditpropertyUnion(string RoleID, string SearchValue, string sendID, string getType, string ColumnName, string sendPara, string encodeContextFilterStr, string Constr)
        {

            //解码
            string valueStr = "0";
            string IsLeafVlaue = "0";
            string NameKeyStr = "";
            string olapkey = "";
            string decodeContextFilterStr = Server.UrlDecode(encodeContextFilterStr);
            string[] aa = decodeContextFilterStr.Split(':');
            if (decodeContextFilterStr != "")
            {
                valueStr = aa[0];
                NameKeyStr = Regex.Replace(aa[1], @"[^\w]", "");
                IsLeafVlaue = aa[2];
                olapkey = aa[3];
            }
            string strcheck = "";
            string InStr = "";
            string NotInStr = "";
            string olapkeyValue = olapkey;
            // Include and exclude lists are built as in the salary picker, so "5,!7,8" gives
            // '5','8' and '7'.
            string[] olapkeyArr = olapkeyValue.Split(',');
            olapkey = "";
            if (olapkeyValue != "")
            {
                for (int i = 0; i < olapkeyArr.Length; i++)
                {
                    if (olapkeyArr[i].Contains("!"))
                    {
                        if (NotInStr == "")
                        {
                            NotInStr = "'" + olapkeyArr[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            NotInStr = NotInStr + ",'" + olapkeyArr[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (olapkey == "")
                        {
                            olapkey = "'" + olapkeyArr[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            olapkey = olapkey + ",'" + olapkeyArr[i].Replace("'", "''") + "'";
                        }
                    }
                }
            }
            if (SearchValue != null)
            {
                // SearchValue is reduced to word characters because it becomes part of a table
                // name, so "Dept" selects OLAPDeptDim and OLAPDeptAttriDim. A null SearchValue
                // never equals "Agent", so it takes the dimension branches.
                SearchValue = Regex.Replace(SearchValue, @"[^\w]", "");
            }
            // This method opens its own connection and uses no helper object.
            SqlConnection myCn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            myCn.Open();
            string strSQL = "";
            string str = "";
            if (valueStr == "0")
            {
                if (IsLeafVlaue == "0")
                {
                    if (NameKeyStr == "")
                    {
                        str = "";
                    }
                    else
                    {
                        if (olapkey != "")
                        {
                            InStr = " and a." + NameKeyStr + " in (" + olapkey + ") ";
                        }
                        if (NotInStr != "")
                        {
                            NotInStr = " and a." + NameKeyStr + " not in (" + NotInStr + ")";
                        }
                        str = " and ((a.ifleaf=1 "+InStr + NotInStr + ") or a.ifleaf=0)";
                    }
                    string searchCondition = "";
                    // Agent trees join the attribute table and apply the leave conditions, while
                    // other dimensions only check IfDel.
                    if (SearchValue == "Agent")
                    {
                        searchCondition = @" ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        strSQL = @"select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.positionkeyvalue,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey where "
                  + searchCondition
                  + @" and a.OLAPKey<>1 and a.RoleID=@RoleID " + str + Constr + " order by showorder,MainDemoName";
                    }
                    else
                    {
                        searchCondition = @" IfDel=0 ";
                        // The non-Agent query reads one table without aliases, so every "a." and
                        // "b." is removed from the filter and from Constr. For example, " and
                        // a.DeptKey in ('5')" becomes " and DeptKey in ('5')". The same removal
                        // also applies inside any longer name that ends in a or b before a dot.
                        str = str.Replace("a.", "").Replace("b.", "");
                        Constr = Constr.Replace("a.", "").Replace("b.", "");
                        // SourceKey is repeated in columns 4 to 6 because the row reader expects
                        // seven columns. As a result, SourceKey also fills PositionKeyValue,
                        // FatherKeyValue and fatherpath, so a non-empty SourceKey is shown in the
                        // path span too.
                        strSQL = @"Select OLAPKey,MainDemoName,ifLeaf,SourceKey,SourceKey,SourceKey,SourceKey from  OLAP" + SearchValue + @"Dim  where "
                  + searchCondition
                  + @" and OLAPKey<>1 and RoleID=@RoleID " + str + Constr + " order by showorder,MainDemoName";
                    }
                }
                else if (IsLeafVlaue == "1")
                {
                    if (NameKeyStr == "")
                    {
                        str = "";
                    }
                    else
                    {
                        if (olapkey != "")
                        {
                            InStr = " and b." + NameKeyStr + " in (" + olapkey + ") ";
                        }
                        if (NotInStr != "")
                        {
                            NotInStr = " and b." + NameKeyStr + " not in (" + NotInStr + ")";
                        }
                        str = " and ((a.ifleaf=1 "+InStr + NotInStr + ") or a.ifleaf=0)";
                    }
                    string searchCondition = "";
                    if (SearchValue == "Agent")
                    {
                        searchCondition = @" ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        strSQL = @"select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.positionkeyvalue,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey where "
                 + searchCondition
                 + @" and a.OLAPKey<>1 and a.RoleID=@RoleID " + str + Constr + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        // Because IsLeaf 1 filters on b.<NameKey>, the non-Agent query joins the
                        // matching OLAP<SearchValue>AttriDim table as b.
                        searchCondition = @" a.IfDel=0 and b.ifdel=0 ";
                        strSQL = @"select a.olapkey,a.maindemoname,a.ifLeaf,a.SourceKey,a.SourceKey,a.SourceKey,a.SourceKey from OLAP" + SearchValue + @"Dim as a left outer join OLAP" + SearchValue + @"AttriDim as b on a.olapkey=b.olapkey where "
                  + searchCondition
                  + @" and a.olapkey<>1 and a.RoleID=@RoleID " + str + Constr + " order by a.showorder,a.MainDemoName";
                    }
                }
            }
            else if (valueStr == "1")
            {
                if (IsLeafVlaue == "0")
                {
                    if (olapkey != "")
                    {
                        InStr = " and c.sourcekey in (" + olapkey + ") ";
                    }
                    if (NotInStr != "")
                    {
                        NotInStr = " and c.sourcekey not in (" + NotInStr + ")";
                    }
                    str = " and ((a.ifleaf=1 "+InStr + NotInStr + ") or a.ifleaf=0)";
                    string searchCondition = "";
                    if (SearchValue == "Agent")
                    {
                        searchCondition = @" ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        // The keyed dimension table is joined as c, with its name derived from
                        // NameKey as in the salary picker, so DeptKey gives olapDEPTdim.
                        strSQL = @"select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.positionkeyvalue,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left outer join olap" + NameKeyStr.ToUpper().Replace("KEY", "") + @"dim as c  on a.";
                        strSQL += NameKeyStr;
                        strSQL += @"=c.olapkey  where "
                         + searchCondition
                         + @" and a.OLAPKey<>1 and a.RoleID=@RoleID " + str + Constr + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        // Unlike the Agent queries, the non-Agent queries with valueStr 1 do not
                        // exclude OLAPKey 1.
                        searchCondition = @" a.IfDel=0 ";
                        strSQL = @"select a.olapkey,a.maindemoname,a.ifLeaf,a.SourceKey,a.SourceKey,a.SourceKey,a.SourceKey from OLAP" + SearchValue + @"Dim as a left outer join olap" + NameKeyStr.ToUpper().Replace("KEY", "") + @"dim as c on a.";
                        strSQL += NameKeyStr;
                        strSQL += @"=c.olapkey where "
                         + searchCondition
                         + @" and a.RoleID=@RoleID " + str + Constr + " order by a.showorder,a.MainDemoName";

                    }
                }
                else if (IsLeafVlaue == "1")
                {
                    if (olapkey != "")
                    {
                        InStr = " and c.sourcekey in (" + olapkey + ") ";
                    }
                    if (NotInStr != "")
                    {
                        NotInStr = " and c.sourcekey not in (" + NotInStr + ")";
                    }
                    str = " and ((a.ifleaf=1 "+InStr + NotInStr + ") or a.ifleaf=0)";

                    string searchCondition = "";
                    if (SearchValue == "Agent")
                    {
                        searchCondition = @" ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        strSQL = @"select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.positionkeyvalue,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left outer join olap" + NameKeyStr.ToUpper().Replace("KEY", "") + @"dim as c  on b.";
                        strSQL += NameKeyStr;
                        strSQL += @"=c.olapkey  where "
                     + searchCondition
                     + @" and a.OLAPKey<>1 and a.RoleID=@RoleID " + str + Constr + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        searchCondition = @" a.IfDel=0 and b.ifdel=0 ";
                        // Joins both the attribute table b and the keyed dimension c, with c
                        // matched on b.<NameKey>.
                        strSQL = @"select a.olapkey,a.maindemoname,a.ifLeaf,a.SourceKey,a.SourceKey,a.SourceKey,a.SourceKey from OLAP" + SearchValue + @"Dim as a left outer join OLAP" + SearchValue + @"AttriDim as b on a.olapkey=b.olapkey left outer join olap" + NameKeyStr.ToUpper().Replace("KEY", "") + @"dim as c on b.";
                        strSQL += NameKeyStr;
                        strSQL += @"=c.olapkey where "
                         + searchCondition
                         + @" and a.RoleID=@RoleID " + str + Constr + " order by a.showorder,a.MainDemoName";


                    }
                }
            }
            SqlCommand myCommand = new SqlCommand(strSQL, myCn);
            // Only @RoleID occurs in these queries; sendID reaches the output only as span
            // attributes.
            myCommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");

            SqlDataReader result = null;

            result = myCommand.ExecuteReader();
            string iconclass = "";
            // Columns by position are 0 OLAPKey (Int64), 1 MainDemoName, 2 ifLeaf (float), 3
            // SourceKey, 4 position, 5 FatherKeyValue and 6 fatherpath. The non-Agent selects fill
            // columns 4 to 6 with SourceKey.
            while (result.Read())
            {
                // Folder or file follows ifLeaf as in the salary picker, and a null value keeps
                // the previous row's class.
                if (!result.IsDBNull(2))
                {
                    if (result.GetFloat(2).ToString() == "0")
                    {
                        iconclass = "folder";
                    }
                    else
                    {
                        iconclass = "file";
                    }
                }
                string olapkeyValue2 = "";
                if (!result.IsDBNull(0))
                {
                    olapkeyValue2 = result.GetInt64(0).ToString();
                }

                string MainDemoNames = "";
                if (!result.IsDBNull(1))
                {
                    MainDemoNames = result.GetString(1);
                }

                string SourceKey = "";
                if (!result.IsDBNull(3))
                {
                    SourceKey = result.GetString(3);
                }
                string PositionKeyValue = "";
                if (!result.IsDBNull(4))
                {
                    PositionKeyValue = result.GetString(4);
                }
                string FatherKeyValue = "";
                if (!result.IsDBNull(5))
                {
                    FatherKeyValue = result.GetString(5);
                }
                string fatherpath = "";
                if (!result.IsDBNull(6))
                {
                    fatherpath = result.GetString(6);
                }
                
                // The span id combines SearchValue, sendID and OLAPKey, giving for example
                // OLAPKeyDept_9_42. NameKey carries SearchValue to ClickshowDimbychoseUnion, and a
                // non-empty fatherpath adds a second span.
                if (fatherpath == "")
                {
                    strcheck += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue + "_" + sendID) + "_" + olapkeyValue2 + "' SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + HttpUtility.HtmlEncode(getType) + "' SourceKey='" + HttpUtility.HtmlEncode(SourceKey) + "' FatherKeyValue='" + HttpUtility.HtmlEncode(FatherKeyValue) + "' PositionKeyValue='" + HttpUtility.HtmlEncode(PositionKeyValue) + "' OLAPKey='" + olapkeyValue2 + "' NameKey='" + HttpUtility.HtmlEncode(SearchValue) + "' ColumnName='" + HttpUtility.HtmlEncode(ColumnName) + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' ContextFilterStr='" + HttpUtility.HtmlEncode(encodeContextFilterStr) + "' onclick='ClickshowDimbychoseUnion.apply(this)' class='" + iconclass + "'>" + HttpUtility.HtmlEncode(MainDemoNames) + "</span>";
                }
                else
                {
                    strcheck += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue + "_" + sendID) + "_" + olapkeyValue2 + "' SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + HttpUtility.HtmlEncode(getType) + "' SourceKey='" + HttpUtility.HtmlEncode(SourceKey) + "' FatherKeyValue='" + HttpUtility.HtmlEncode(FatherKeyValue) + "' PositionKeyValue='" + HttpUtility.HtmlEncode(PositionKeyValue) + "' OLAPKey='" + olapkeyValue2 + "' NameKey='" + HttpUtility.HtmlEncode(SearchValue) + "' ColumnName='" + HttpUtility.HtmlEncode(ColumnName) + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' ContextFilterStr='" + HttpUtility.HtmlEncode(encodeContextFilterStr) + "' onclick='ClickshowDimbychoseUnion.apply(this)' class='" + iconclass + "'>" + HttpUtility.HtmlEncode(MainDemoNames) + "</span><span>" + HttpUtility.HtmlEncode(fatherpath) + "</span>";
                }
            }
            // Closes the reader before the connection it uses. The returned string is empty when
            // no rows matched.
            result.Close();
            myCn.Close();
            myCn.Dispose();
            return strcheck;
        }
        #endregion
    }
}
