/*
 * Builds one level of a tree as an HTML unordered list. It reads the children of FatherID from an
 * OLAP dimension table chosen by SearchValue, optionally narrowed by a URL-encoded context filter,
 * and renders each row as a clickable span. The filter string yields a level, a column, a flag and
 * a key list. The keys become @showkey parameters, and the other three parts choose among the
 * query shapes built below. Each span echoes the request's arguments back as attributes, so the
 * client click handlers can ask for the next level with the same filter.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Linq;


namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {

        ///--后台处理代码--
        private string writenodeonelevelunion(string RoleID, string FatherID, string SearchValue, string sendID, string getType, string ColumnName, string sendPara, string encodeContextFilterStr, string ConstrLeaf)
        {
            // With an empty filter these defaults stay "0", "0" and "", so the level-0, flag-0
            // query runs and only ConstrLeaf narrows the leaves.
            string ChoseLevel = "0";
            string ifhaveconstr = "0";
            string showconstrtype = "";
            string showkeystr = "";
            // The decoded filter has the form level:column:flag:keys, e.g. "0:DeptKey:1:5,!7". A
            // non-empty filter with fewer than four colon-separated parts makes the index reads
            // below throw.
            string defaultconstr = Server.UrlDecode(encodeContextFilterStr);
            string[] defaultkeyArrUnion = null;
            if (defaultconstr != "")
            {
                defaultkeyArrUnion = defaultconstr.Split(':');
                ChoseLevel = defaultkeyArrUnion[0];
                // The column part goes through CheckIdentifier before it is concatenated into the
                // SQL text as a column and table name.
                showconstrtype = CheckIdentifier(defaultkeyArrUnion[1]);
                ifhaveconstr = defaultkeyArrUnion[2];
                showkeystr = defaultkeyArrUnion[3];
            }
            string xmlOut = "";
            string ifincStr = "";
            string ifnotincStr = "";
            // The raw key list is kept here because showkeystr is cleared and rebuilt as a list of
            // parameter names.
            string calDefaultKeyStrArr = showkeystr;
            string[] showkeyArrUnion = calDefaultKeyStrArr.Split(',');
            Dictionary<string, string> keyParams = new Dictionary<string, string>();
            showkeystr = "";
            if (calDefaultKeyStrArr != "")
            {
                for (int keycount = 0; keycount < showkeyArrUnion.Length; keycount++)
                {
                    string keyPara = "@showkey" + keycount;
                    // A key containing "!" is an exclusion. For "5,!7", @showkey0 = "5" goes to
                    // the include list and @showkey1 = "7" to the exclude list. Replace removes
                    // every "!" in the key, not just a leading one.
                    if (showkeyArrUnion[keycount].Contains("!"))
                    {
                        keyParams.Add(keyPara, showkeyArrUnion[keycount].Replace("!", ""));
                        if (ifnotincStr == "")
                        {
                            ifnotincStr = keyPara;
                        }
                        else
                        {
                            ifnotincStr = ifnotincStr + "," + keyPara;
                        }
                    }
                    else
                    {
                        keyParams.Add(keyPara, showkeyArrUnion[keycount]);
                        if (showkeystr == "")
                        {
                            showkeystr = keyPara;
                        }
                        else
                        {
                            showkeystr = showkeystr + "," + keyPara;
                        }
                    }
                }
            }
            // SearchValue becomes part of table names and ColumnName is written into HTML
            // attributes, so any character outside letters, digits and underscore ends the request
            // with an empty list. This check runs before the connection is opened.
            if (!Regex.IsMatch(SearchValue ?? "", "^\\w*$") || !Regex.IsMatch(ColumnName ?? "", "^\\w*$"))
            {
                return "<ul></ul>";
            }
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            conn.Open();
            string sql = "";
            string getsqlConstrLeaf = "";
            // Level 0 filters on a column of the dimension row itself. Level 1 instead joins a
            // lookup table and filters on its sourcekey.
            if (ChoseLevel == "0")
            {
                if (ifhaveconstr == "0")
                {
                    if (showconstrtype == "")
                    {
                        // Without a column only ConstrLeaf is added. It sits inside the ifleaf=1
                        // branch, so it restricts leaves only, and folders (ifleaf=0) always pass.
                        getsqlConstrLeaf = " and ((a.ifleaf=1 " + ConstrLeaf + ") or a.ifleaf=0)";
                    }
                    else
                    {
                        if (showkeystr != "")
                        {
                            // Flag "0" places the include and exclude lists on the dimension table
                            // alias a.
                            ifincStr = " and a." + showconstrtype + " in (" + showkeystr + ") ";
                        }
                        if (ifnotincStr != "")
                        {
                            ifnotincStr = " and a." + showconstrtype + " not in (" + ifnotincStr + ")";
                        }

                        getsqlConstrLeaf = " and ((a.ifleaf=1 " + ifincStr + ifnotincStr + ConstrLeaf + ") or a.ifleaf=0)";
                    }
                    string filterstr = "";

                    if (SearchValue == "Agent")
                    {
                        // Agent rows pass when both the agent and its attributes are undeleted, or
                        // when a deleted agent meets the listed leave and close conditions.
                        filterstr = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        sql = " select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.positionkeyvalue,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey where a.FatherKey=@FatherID and " + filterstr + " and a.OLAPKey<>1 and a.RoleID=@RoleID " + getsqlConstrLeaf + " order by showorder,MainDemoName";
                    }
                    else
                    {
                        filterstr = " IfDel=0 ";
                        // This query uses no aliases, so the "a." and "b." prefixes are stripped.
                        // The replace also applies to any such text inside ConstrLeaf.
                        getsqlConstrLeaf = getsqlConstrLeaf.Replace("a.", "").Replace("b.", "");
                        // SourceKey is selected four times so the column layout matches the Agent
                        // query, which the reader reads by index. As a result, fatherpath equals
                        // SourceKey for these tables.
                        sql = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey,SourceKey,SourceKey,SourceKey from  OLAP" + SearchValue + "Dim  where FatherKey=@FatherID and " + filterstr + " and OLAPKey<>1 and RoleID=@RoleID " + getsqlConstrLeaf + " order by showorder,MainDemoName";

                    }

                }
                else if (ifhaveconstr == "1")
                {
                    if (showconstrtype == "")
                    {
                        getsqlConstrLeaf = " and ((a.ifleaf=1 " + ConstrLeaf + ") or a.ifleaf=0)";
                    }
                    else
                    {
                        if (showkeystr != "")
                        {
                            // Flag "1" places the lists on the attribute table alias b. For
                            // non-Agent tables, b is the left-joined OLAP<SearchValue>AttriDim.
                            ifincStr = " and b." + showconstrtype + " in (" + showkeystr + ") ";
                        }
                        if (ifnotincStr != "")
                        {
                            ifnotincStr = " and b." + showconstrtype + " not in (" + ifnotincStr + ")";
                        }
                        getsqlConstrLeaf = " and ((a.ifleaf=1 " + ifincStr + ifnotincStr + ConstrLeaf + ") or a.ifleaf=0)";
                    }

                    string filterstr = "";
                    if (SearchValue == "Agent")
                    {
                        filterstr = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        sql = "select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.positionkeyvalue,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey where a.FatherKey=@FatherID and " + filterstr + " and a.OLAPKey<>1 and a.RoleID=@RoleID " + getsqlConstrLeaf + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        filterstr = " a.IfDel=0 and b.ifdel=0 ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf,a.SourceKey,a.SourceKey,a.SourceKey,a.SourceKey from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey where " + filterstr + " and a.FatherKey=@FatherID and a.olapkey<>1 and a.RoleID=@RoleID " + getsqlConstrLeaf + " order by a.showorder,a.MainDemoName";
                    }
                }
            }
            else if (ChoseLevel == "1")
            {
                if (ifhaveconstr == "0")
                {
                    // Level 1 ignores the flag for the include and exclude conditions. Both flags
                    // compare the keys with c.sourcekey.
                    if (showkeystr != "")
                    {
                        ifincStr = " and c.sourcekey in (" + showkeystr + ") ";
                    }
                    if (ifnotincStr != "")
                    {
                        ifnotincStr = " and c.sourcekey not in (" + ifnotincStr + ")";
                    }
                    getsqlConstrLeaf = " and ((a.ifleaf=1 " + ifincStr + ifnotincStr + ConstrLeaf + ") or a.ifleaf=0)";
                    string filterstr = "";

                    if (SearchValue == "Agent")
                    {
                        filterstr = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        // The lookup table name comes from the column name: "DeptKey" gives
                        // "DEPTKEY" and then "DEPT", so the join targets olapDEPTdim on a.DeptKey
                        // = c.olapkey.
                        sql = "select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.positionkeyvalue,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left outer join olap" + showconstrtype.ToUpper().Replace("KEY", "") + "dim as c  on a." + showconstrtype + "=c.olapkey  where a.FatherKey=@FatherID and " + filterstr + " and a.OLAPKey<>1 and a.RoleID=@RoleID " + getsqlConstrLeaf + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        filterstr = " a.IfDel=0 ";

                        // Unlike the level-0 queries, the level-1 non-Agent queries do not exclude
                        // OLAPKey 1.
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf,a.SourceKey,a.SourceKey,a.SourceKey,a.SourceKey from OLAP" + SearchValue + "Dim as a left outer join olap" + showconstrtype.ToUpper().Replace("KEY", "") + "dim as c on a." + showconstrtype + "=c.olapkey where " + filterstr + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + getsqlConstrLeaf + " order by a.showorder,a.MainDemoName";
                    }
                }
                else if (ifhaveconstr == "1")
                {
                    if (showkeystr != "")
                    {
                        ifincStr = " and c.sourcekey in (" + showkeystr + ") ";
                    }
                    if (ifnotincStr != "")
                    {
                        ifnotincStr = " and c.sourcekey not in (" + ifnotincStr + ")";
                    }
                    getsqlConstrLeaf = " and ((a.ifleaf=1 " + ifincStr + ifnotincStr + ConstrLeaf + ") or a.ifleaf=0)";
                    string filterstr = "";

                    if (SearchValue == "Agent")
                    {
                        filterstr = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        sql = "select a.OLAPKey,a.MainDemoName,a.ifLeaf,a.SourceKey,b.positionkeyvalue,a.FatherKeyValue,a.fatherpath from OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left outer join olap" + showconstrtype.ToUpper().Replace("KEY", "") + "dim as c  on a." + showconstrtype + "=c.olapkey  where a.FatherKey=@FatherID and " + filterstr + " and a.OLAPKey<>1 and a.RoleID=@RoleID " + getsqlConstrLeaf + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        filterstr = " a.IfDel=0 and b.ifdel=0 ";
                        // With flag "1", non-Agent tables join the lookup table through the
                        // attribute table column b.<column>. The Agent query above still joins
                        // through a.<column>.
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf,a.SourceKey,a.SourceKey,a.SourceKey,a.SourceKey from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey left outer join olap" + showconstrtype.ToUpper().Replace("KEY", "") + "dim as c on b." + showconstrtype + "=c.olapkey where " + filterstr + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + getsqlConstrLeaf + " order by a.showorder,a.MainDemoName";
                    }
                }
            }

            // A level or flag other than "0" or "1" leaves sql empty, and ExecuteReader then
            // throws.
            SqlCommand sqlcmd = new SqlCommand(sql, conn);
            sqlcmd.Parameters.AddWithValue("@FatherID", FatherID);
            sqlcmd.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            // One parameter is added for each key, whether it is an include or an exclude,
            // matching the @showkeyN names already placed in the SQL text.
            foreach (KeyValuePair<string, string> keyParam in keyParams)
            {
                sqlcmd.Parameters.AddWithValue(keyParam.Key, keyParam.Value);
            }

            SqlDataReader reader = null;

            // ifcell is declared outside the loop, so a row with a null ifLeaf keeps the previous
            // row's type, or "" on the first row.
            string ifcell = "";
            reader = sqlcmd.ExecuteReader();

            xmlOut += "<ul>";

            while (reader.Read())
            {
                if (!reader.IsDBNull(2))
                {
                    // GetFloat expects ifLeaf as a SQL real. A value printing as "0" marks a
                    // folder, and anything else marks a file.
                    if (reader.GetFloat(2).ToString() == "0") { ifcell = "folder"; }
                    else { ifcell = "file"; }
                }
                string OLAPKey = "";
                // GetInt64 expects OLAPKey to be a bigint column.
                if (!reader.IsDBNull(0)) { OLAPKey = (reader.GetInt64(0)).ToString(); }

                string MainDemoName = "";
                if (!reader.IsDBNull(1)) { MainDemoName = reader.GetString(1); }
                string sourcekey = "";
                if (!reader.IsDBNull(3)) { sourcekey = reader.GetString(3); }
                string positionkeyvalue = "";
                if (!reader.IsDBNull(4)) { positionkeyvalue = reader.GetString(4); }
                string fatherkeyvalue = "";
                if (!reader.IsDBNull(5)) { fatherkeyvalue = reader.GetString(5); }
                string fatherpath = "";
                if (!reader.IsDBNull(6)) { fatherpath = reader.GetString(6); }

                // "Leaf" mode lists every row, folders and files alike.
                if (getType == "Leaf")
                {
                    xmlOut += "<li>";
                    if (ifcell == "folder")
                    {
                        // The id joins the table name, sender and key, e.g. SearchValue "Agent",
                        // sendID "x1", OLAPKey 42 give "OLAPKeyAgent_x1_42". Folder spans call
                        // ClickshowNoleafbychoseUnion to expand the next level.
                        xmlOut += "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + "_" + HttpUtility.HtmlEncode(sendID) + "_" + OLAPKey + "' " +
                     "SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + getType + "' SourceKey='" + HttpUtility.HtmlEncode(sourcekey) + "' OLAPKey='" + OLAPKey + "' NameKey='" + SearchValue + "' ColumnName='" + ColumnName + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' " +
                     "ContextFilterStr='" + HttpUtility.HtmlEncode(encodeContextFilterStr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowNoleafbychoseUnion.apply(this);' " +
                     "class='" + ifcell + "'>" + HttpUtility.HtmlEncode(MainDemoName) + "</span>";
                    }
                    else
                    {
                        // File spans call ClickshowDimbychoseUnion and also carry FatherKeyValue
                        // and PositionKeyValue. A non-empty fatherpath is shown in a second span
                        // after the name.
                        if (fatherpath == "")
                        {
                            xmlOut += "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + "_" + HttpUtility.HtmlEncode(sendID) + "_" + OLAPKey + "' " +
                     "SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + getType + "' SourceKey='" + HttpUtility.HtmlEncode(sourcekey) + "' FatherKeyValue='" + HttpUtility.HtmlEncode(fatherkeyvalue) + "' PositionKeyValue='" + HttpUtility.HtmlEncode(positionkeyvalue) + "' OLAPKey='" + OLAPKey + "' NameKey='" + SearchValue + "' ColumnName='" + ColumnName + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' " +
                     "ContextFilterStr='" + HttpUtility.HtmlEncode(encodeContextFilterStr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowDimbychoseUnion.apply(this);' " +
                     "class='" + ifcell + "'>" + HttpUtility.HtmlEncode(MainDemoName) + "</span>";
                        }
                        else
                        {
                            xmlOut += "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + "_" + HttpUtility.HtmlEncode(sendID) + "_" + OLAPKey + "' " +
                    "SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + getType + "' SourceKey='" + HttpUtility.HtmlEncode(sourcekey) + "' FatherKeyValue='" + HttpUtility.HtmlEncode(fatherkeyvalue) + "' PositionKeyValue='" + HttpUtility.HtmlEncode(positionkeyvalue) + "' OLAPKey='" + OLAPKey + "' NameKey='" + SearchValue + "' ColumnName='" + ColumnName + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' " +
                    "ContextFilterStr='" + HttpUtility.HtmlEncode(encodeContextFilterStr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowDimbychoseUnion.apply(this);' " +
                    "class='" + ifcell + "'>" + HttpUtility.HtmlEncode(MainDemoName) + "</span><span>" + HttpUtility.HtmlEncode(fatherpath) + "</span>";
                        }

                    }
                    xmlOut += "</li>";
                }
                else if (getType == "NoLeaf")
                {
                    // "NoLeaf" mode emits only folder rows, and files are skipped. Any getType
                    // other than these two yields an empty list.
                    if (ifcell == "folder")
                    {
                        xmlOut += "<li>";
                        xmlOut += "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + "_" + HttpUtility.HtmlEncode(sendID) + "_" + OLAPKey + "' " +
                        "SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + getType + "' SourceKey='" + HttpUtility.HtmlEncode(sourcekey) + "' OLAPKey='" + OLAPKey + "' NameKey='" + SearchValue + "' ColumnName='" + ColumnName + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' " +
                        "ContextFilterStr='" + HttpUtility.HtmlEncode(encodeContextFilterStr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowNoleafbychoseUnion.apply(this);' " +
                        "class='" + ifcell + "'>" + HttpUtility.HtmlEncode(MainDemoName) + "</span>";
                        xmlOut += "</li>";
                    }
                }

            }//end while
            // The list is closed even when no row matched, so an empty level returns "<ul></ul>".
            xmlOut += "</ul>";

            reader.Close();
            conn.Close();
            conn.Dispose();

            return xmlOut;
        }

    }//end partial class PelveDor
}//end namespace
