/*
 * Builds HTML <li> fragments for dimension-picker trees by querying OLAP dimension tables in SQL
 * Server, running one query for each key in a comma-separated key list. Each method opens its own
 * connection from the "HROK" connection string and builds a SELECT whose table names come from
 * SearchValue through QuoteName. Key and role are bound as @OLAPKey and @RoleID, and one
 * SqlCommand is reused for every key, with its parameters cleared and its reader closed between
 * runs. Each row becomes a span carrying an id built from SearchValue and OLAPKey, a title holding
 * colon-joined request settings, a folder or file class taken from ifLeaf, and an onclick naming a
 * client function. The two filter-tree methods build the same SQL and differ only in the Pre
 * attribute and the handler names; the other two methods take no filter and keep only rows with
 * ifLeaf 0.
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
using System.Data.OleDb;
using System.Web.Script.Serialization;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// Wraps a name in SQL Server brackets and doubles any closing bracket so it stays inside
        /// the identifier. For example "a]b" becomes "[a]]b]" and null becomes "[]". Every table
        /// and column name concatenated into the queries below goes through here.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        //构造平铺树
        protected string GetNormalDimJsonFilterTree(string RoleID, string SearchValue, string getType, string AgentKeystr, string sqlcolumnname,string FilterType,string FilterColumn,string fromAttri,string FilterStr,string Pre)
        {

            // strtemp collects the returned HTML; it stays empty when no key is given or no row
            // matches.
            string strtemp = "";
            //维度过滤id
            string filterstrtemp = FilterStr;
            string delstr = "";
            string FilterColumnstr = "";
            string FilterColumndelstr = "";
            string Typestr="";
            // Split runs before the empty check, so a null FilterStr throws here; an empty one
            // yields a single empty item, which the guard below skips.
            string[] strarraysplite = filterstrtemp.Split(char.Parse(","));
            FilterStr = "";
            if (filterstrtemp != "")
            {
                for (int i = 0; i < strarraysplite.Length; i++)
                {
                    // Items containing "!" become exclusions and the rest become inclusions; each
                    // is wrapped in single quotes with embedded quotes doubled. For "3,!5,7",
                    // FilterStr becomes "'3','7'" and delstr becomes "'5'". Every "!" in an item
                    // is removed, and an empty item such as the one between ",," becomes ''.
                    string filteritem = strarraysplite[i].Replace("'", "''");
                    if (filteritem.Contains("!"))
                    {
                        if (delstr == "")
                        {
                            delstr = "'" + filteritem.Replace("!","") + "'";
                        }
                        else
                        {
                            delstr = delstr + ",'" + filteritem.Replace("!","") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr == "")
                        {
                            FilterStr = "'" + filteritem + "'";
                        }
                        else
                        {
                            FilterStr = FilterStr + ",'" + filteritem + "'";
                        }
                    }
                }
            }
            // The connection is opened before the SQL is chosen, and this one connection serves
            // every key in AgentKeystr.
            SqlConnection myConn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            myConn.Open();
            string sql = "";
            string wheresql = "";
            string wheresqlsearvalue = "";
            // Table names are built from SearchValue, so "Agent" selects [OLAPAgentDim] and
            // [OLAPAgentAttriDim].
            string dimTable = QuoteName("OLAP" + SearchValue + "Dim");
            string attriDimTable = QuoteName("OLAP" + SearchValue + "AttriDim");
            string filterColumnName = QuoteName(FilterColumn);
            // Uppercases the filter column and removes every "KEY", so "DeptKey" gives
            // "[olapDEPTdim]"; only the FilterType "1" joins use this table.
            string filterDimTable = QuoteName("olap" + (FilterColumn ?? "").ToUpper().Replace("KEY", "") + "dim");
           // FilterType "0" filters on FilterColumn itself, either in the dimension table
           // (fromAttri "0") or in the attribute table b (fromAttri "1"). FilterType "1" joins the
           // table derived from FilterColumn as c and filters on c.sourcekey. Any other FilterType
           // or fromAttri leaves sql empty.
           if (FilterType == "0")
            {
                if (fromAttri == "0")
                {
                    // An empty FilterColumn means no filter clause at all.
                    if (FilterColumn == "")
                    {
                        wheresql = "";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            FilterColumnstr = " and " + filterColumnName + " in (" + FilterStr + ") ";
                        }
                        if (delstr != "")
                        {
                            FilterColumndelstr = " and " + filterColumnName + " not in (" + delstr + ")";
                        }
                        // The include and exclude lists apply only to leaf rows; rows with
                        // ifleaf=0 always pass, so folders stay visible whatever the filter. With
                        // both lists empty, the clause reduces to "ifleaf=1 or ifleaf=0".
                        wheresql = " and ((ifleaf=1 " + FilterColumnstr + FilterColumndelstr + ") or ifleaf=0)";
                    }
                    // Strips every "a." and "b." from the clause, since the single-table query has
                    // no aliases. The replacement covers the whole text, so a filter value or
                    // column name containing those characters changes too.
                    wheresql = wheresql.Replace("a.","").Replace("b.","");
                    Typestr = "";
                    // For SearchValue "Agent", rows with IfDel=1 are also kept when LeaveResonKey
                    // is not 61 and ifclosekey is 1; other dimensions keep only IfDel=0 rows.
                    if (SearchValue == "Agent")
                    {
                        Typestr = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
                    }
                    else
                    {
                        Typestr=" IfDel=0 ";
                    }
                    // OLAPKey=@OLAPKey narrows each run to one key from AgentKeystr. The row with
                    // OLAPKey 1 is excluded, and rows sort by showorder, then by name.
                    sql = "Select OLAPKey,MainDemoName,ifLeaf from  " + dimTable + "  where OLAPKey=@OLAPKey and "+Typestr+" and OLAPKey<>1 and RoleID=@RoleID " + wheresql + " order by showorder,MainDemoName";
                    
                }
                else if (fromAttri == "1")
                {
                    if (FilterColumn == "")
                    {
                        wheresql = "";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            // b is the attribute table joined on olapkey, so the filter column is
                            // read from it instead of from the dimension table.
                            FilterColumnstr = " and b." + filterColumnName + " in (" + FilterStr + ") ";
                        }
                        if (delstr != "")
                        {
                            FilterColumndelstr = " and b." + filterColumnName + " not in (" + delstr + ")";
                        }
                        wheresql = " and ((ifleaf=1 " + FilterColumnstr + FilterColumndelstr + ") or ifleaf=0)";
                    }
                    wheresqlsearvalue = "";
                    if (SearchValue == "Agent")
                    {
                        // These conditions test b columns in WHERE. A dimension row with no
                        // matching attribute row has a NULL b.ifdel and is dropped even though the
                        // join is a left join.
                        wheresqlsearvalue = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    }
                    else
                    {
                        wheresqlsearvalue = " a.IfDel=0 and b.ifdel=0 ";
                    }
                    // Applies the same key, role and OLAPKey<>1 rules as the single-table query,
                    // with the dimension columns qualified by a.
                    sql = "select a.olapkey,a.maindemoname,a.ifLeaf from " + dimTable + " as a left outer join " + attriDimTable + " as b on a.olapkey=b.olapkey where "+wheresqlsearvalue+" and a.OLAPKey=@OLAPKey and a.olapkey<>1 and a.RoleID=@RoleID " + wheresql + " order by a.showorder,a.MainDemoName";
                }
            }
            else if (FilterType == "1")
            {
                // This branch does not check FilterColumn, so an empty one still produces the
                // join, on column [] and table [olapdim].
                if (fromAttri == "0")
                {
                    if (FilterStr != "")
                    {
                        // The quoted filter items are compared with c.sourcekey, so here the lists
                        // hold values of that joined column rather than values of FilterColumn.
                        FilterColumnstr = " and c.sourcekey in (" + FilterStr + ") ";
                    }
                    if (delstr != "")
                    {
                        FilterColumndelstr = " and c.sourcekey not in (" + delstr + ")";
                    }
                    // Leaf rows with no c match have a NULL sourcekey, which fails both IN and NOT
                    // IN. Such rows drop out as soon as either list is non-empty.
                    wheresql = " and ((a.ifleaf=1 " + FilterColumnstr + FilterColumndelstr + ") or a.ifleaf=0)";
                    wheresqlsearvalue = "";
                    if (SearchValue == "Agent")
                    {
                        wheresqlsearvalue = " (a.IfDel=0 or (a.IfDel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1)) ";
                    }
                    else
                    {
                        wheresqlsearvalue = " a.IfDel=0 ";
                    }
                    // Joins c on the dimension's own filter column. The FilterType "1" queries do
                    // not exclude OLAPKey 1.
                    sql = "select a.olapkey,a.maindemoname,a.ifLeaf from " + dimTable + " as a left outer join " + filterDimTable + " as c on a." + filterColumnName + "=c.olapkey where " + wheresqlsearvalue + " and a.OLAPKey=@OLAPKey and a.RoleID=@RoleID " + wheresql + " order by a.showorder,a.MainDemoName";
                }
                else if (fromAttri == "1")
                {
                    if (FilterStr != "")
                    {
                        FilterColumnstr = " and c.sourcekey in (" + FilterStr + ") ";
                    }
                    if (delstr != "")
                    {
                        FilterColumndelstr = " and c.sourcekey not in (" + delstr + ")";
                    }
                    wheresql = " and ((a.ifleaf=1 " + FilterColumnstr + FilterColumndelstr + ") or a.ifleaf=0)";
                    wheresqlsearvalue = "";
                    if (SearchValue == "Agent")
                    {
                        wheresqlsearvalue = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    }
                    else
                    {
                        wheresqlsearvalue = " a.IfDel=0 and b.ifdel=0 ";
                    }
                    // Chains both joins: b supplies the filter column and c is matched on it, so
                    // the filter reaches c.sourcekey through the attribute table.
                    sql = "select a.olapkey,a.maindemoname,a.ifLeaf from " + dimTable + " as a left outer join " + attriDimTable + " as b on a.olapkey=b.olapkey left outer join " + filterDimTable + " as c on b." + filterColumnName + "=c.olapkey where " + wheresqlsearvalue + " and a.OLAPKey=@OLAPKey and a.RoleID=@RoleID " + wheresql + " order by a.showorder,a.MainDemoName";
                }
            }
            // One command is reused for every key, and only its parameters change between runs.
            SqlCommand myComm = new SqlCommand(sql, myConn);
            SqlDataReader myReader = null;
            string flag = "";
            string[] strarr;
            string[] strarr3;
            string fenjifilterStr = "";
            // AgentKeystr is a comma-separated list whose items may carry extra fields after a
            // colon; only the part before the first colon is bound. "12:x,15" runs the query
            // twice, with @OLAPKey "12" and then "15", and appends the results in that order. A
            // null AgentKeystr throws at Split.
            strarr = AgentKeystr.Split(char.Parse(","));
            if (AgentKeystr != "")
            {
                for (int i = 0; i < strarr.Length; i++)
                {
                    string tempp = strarr[i];
                    strarr3 = tempp.Split(char.Parse(":"));
                    // Clearing is needed because the command is reused; without it, the next run
                    // would add a second @OLAPKey and a second @RoleID.
                    myComm.Parameters.Clear();
                    myComm.Parameters.AddWithValue("@OLAPKey", strarr3[0]);
                    // A null RoleID is sent as DBNull, and RoleID=NULL matches no row, so the
                    // result is empty.
                    myComm.Parameters.AddWithValue("@RoleID", (object)RoleID ?? DBNull.Value);
                    myReader = myComm.ExecuteReader();
                    while (myReader.Read())
                    {
                        // GetFloat needs ifLeaf to be a real column; 0 gives "folder" and anything
                        // else gives "file". A NULL ifLeaf skips this step, so flag keeps the
                        // previous row's value, or "" on the first row.
                        if (!myReader.IsDBNull(2))
                        {
                            if (myReader.GetFloat(2).ToString() == "0")
                            {
                                flag = "folder";
                            }
                            else
                            {
                                flag = "file";
                            }
                        }
                        // Holds the request settings in a fixed colon order, ending with the raw
                        // filter text, for example "Agent:Col:Leaf:0:DeptKey:0:3,!5". It is
                        // HTML-encoded into each span's title.
                        fenjifilterStr = SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + FilterType + ":" + FilterColumn + ":" + fromAttri + ":" + filterstrtemp;
                        // "Leaf" emits every row, sending folders to ClickshowNoleaf and all other
                        // rows to ClickshowDim. "NoLeaf" emits only folders, and any other getType
                        // emits nothing.
                        if (getType == "Leaf")
                        {
                            strtemp = strtemp + "<li>";
                            if (flag == "folder")
                            {
                                // The id joins "OLAPKey", SearchValue and the key read with
                                // GetInt64, so key 12 of Agent gives "OLAPKeyAgent12". Text values
                                // are HTML-encoded because the attributes are built by
                                // concatenation.
                                strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "' Pre='"+HttpUtility.HtmlEncode(Pre)+"' title='" + HttpUtility.HtmlEncode(fenjifilterStr) + "' onclick='ClickshowNoleaf.apply(this)' class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            }
                            else
                            {
                                strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "'  Pre='"+HttpUtility.HtmlEncode(Pre)+"' title='" + HttpUtility.HtmlEncode(fenjifilterStr) + "' onclick='ClickshowDim.apply(this)' class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            }
                            strtemp = strtemp + "</li>";
                        }
                        else if (getType == "NoLeaf" && flag == "folder")
                        {
                            strtemp = strtemp + "<li>";
                            strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "'  Pre='"+HttpUtility.HtmlEncode(Pre)+"' title='" + HttpUtility.HtmlEncode(fenjifilterStr) + "' onclick='ClickshowNoleaf.apply(this)'  class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            strtemp = strtemp + "</li>";
                        }
                    }
                    // The reader must be closed before the next ExecuteReader on this connection,
                    // which does not accept a second open reader.
                    myReader.Close();
                }
            }
            myConn.Close();
            myConn.Dispose();
            // Returns bare <li> items with no surrounding list element.
            return strtemp;
        }

        //构造编辑属性文本框平铺树
        protected string GetNormalDimJsonFilterTreeeditproperty( string RoleID,string SearchValue, string getType, string AgentKeystr, string sqlcolumnname, string FilterType, string FilterColumn, string fromAttri,string FilterStr)
        {

            // Builds the same SQL as GetNormalDimJsonFilterTree from the same parameters. The
            // markup differs only in having no Pre attribute and in calling the byeditproperty
            // click handlers.
            string strtemp = "";
            //维度过滤id
            string filterstrtemp = FilterStr;
            // As in the filter tree, a null FilterStr throws here and an empty one leaves both
            // lists empty.
            string[] strarraysplite = filterstrtemp.Split(char.Parse(","));
            string delstr = "";
            string FilterColumnstr = "";
            string FilterColumndelstr = "";
            FilterStr = "";
            string Typestr;
            if (filterstrtemp != "")
            {
                for (int i = 0; i < strarraysplite.Length; i++)
                {
                    // "!" items become the quoted exclusion list and the others the quoted
                    // inclusion list, so "3,!5" gives FilterStr "'3'" and delstr "'5'".
                    string filteritem = strarraysplite[i].Replace("'", "''");
                    if (filteritem.Contains("!"))
                    {
                        if (delstr == "")
                        {
                            delstr = "'" + filteritem.Replace("!", "") + "'";
                        }
                        else
                        {
                            delstr = delstr + ",'" + filteritem.Replace("!", "") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr == "")
                        {
                            FilterStr = "'" + filteritem + "'";
                        }
                        else
                        {
                            FilterStr = FilterStr + ",'" + filteritem + "'";
                        }
                    }
                }
            }

 
            SqlConnection myConn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            myConn.Open();
            string sql = "";
            string wheresql = "";
            string wheresqlsearvalue="";
            string dimTable = QuoteName("OLAP" + SearchValue + "Dim");
            string attriDimTable = QuoteName("OLAP" + SearchValue + "AttriDim");
            string filterColumnName = QuoteName(FilterColumn);
            string filterDimTable = QuoteName("olap" + (FilterColumn ?? "").ToUpper().Replace("KEY", "") + "dim");
            // The branch choice follows the filter tree: FilterType picks a direct column filter
            // or a c.sourcekey join, and fromAttri picks whether the attribute table b is joined.
            if (FilterType == "0")
            {
                if (fromAttri == "0")
                {
                    if (FilterColumn == "")
                    {
                        wheresql = "";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            FilterColumnstr = " and " + filterColumnName + " in (" + FilterStr + ") ";
                        }
                        if (delstr != "")
                        {
                            FilterColumndelstr = " and " + filterColumnName + " not in (" + delstr + ")";
                        }
                        wheresql = " and ((ifleaf=1 " + FilterColumnstr + FilterColumndelstr + ") or ifleaf=0)";
                    }
                    // Removes alias prefixes everywhere in the clause, including inside filter
                    // values.
                    wheresql = wheresql.Replace("a.", "").Replace("b.", "");
                    Typestr = "";
                    if (SearchValue == "Agent")
                    {
                        Typestr = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
                    }
                    else
                    {
                        Typestr = " IfDel=0 ";
                    }
                    sql = "Select OLAPKey,MainDemoName,ifLeaf from  " + dimTable + "  where OLAPKey=@OLAPKey and " + Typestr + " and OLAPKey<>1 and RoleID=@RoleID " + wheresql + " order by showorder,MainDemoName";
                }
                else if (fromAttri == "1")
                {
                    if (FilterColumn == "")
                    {
                        wheresql = "";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            FilterColumnstr = " and b." + filterColumnName + " in (" + FilterStr + ") ";
                        }
                        if (delstr != "")
                        {
                            FilterColumndelstr = " and b." + filterColumnName + " not in (" + delstr + ")";
                        }
                        wheresql = " and ((ifleaf=1 " + FilterColumnstr + FilterColumndelstr + ") or ifleaf=0)";
                    }
                    wheresqlsearvalue = "";
                    if (SearchValue == "Agent")
                    {
                        // Dimension rows without an attribute row fail these b conditions and are
                        // dropped.
                        wheresqlsearvalue = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    }
                    else
                    {
                        wheresqlsearvalue = " a.IfDel=0 and b.ifdel=0 ";
                    }
                    sql = "select a.olapkey,a.maindemoname,a.ifLeaf from " + dimTable + " as a left outer join " + attriDimTable + " as b on a.olapkey=b.olapkey where " + wheresqlsearvalue + " and a.OLAPKey=@OLAPKey and a.olapkey<>1  and a.RoleID=@RoleID " + wheresql + " order by a.showorder,a.MainDemoName";
                }
            }
            else if (FilterType == "1")
            {
                if (fromAttri == "0")
                {
                    if (FilterStr != "")
                    {
                        FilterColumnstr = " and c.sourcekey in (" + FilterStr + ") ";
                    }
                    if (delstr != "")
                    {
                        FilterColumndelstr = " and c.sourcekey not in (" + delstr + ")";
                    }
                    wheresql = " and ((a.ifleaf=1 " + FilterColumnstr + FilterColumndelstr + ") or a.ifleaf=0)";
                    wheresqlsearvalue = "";
                    if (SearchValue == "Agent")
                    {
                        wheresqlsearvalue = " (a.IfDel=0 or (a.IfDel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1)) ";
                    }
                    else
                    {
                        wheresqlsearvalue = " a.IfDel=0 ";
                    }
                    // Like the filter tree, the FilterType "1" queries keep OLAPKey 1.
                    sql = "select a.olapkey,a.maindemoname,a.ifLeaf from " + dimTable + " as a left outer join " + filterDimTable + " as c on a." + filterColumnName + "=c.olapkey where " + wheresqlsearvalue + " and a.OLAPKey=@OLAPKey and a.RoleID=@RoleID " + wheresql + " order by a.showorder,a.MainDemoName";
                }
                else if (fromAttri == "1")
                {
                    if (FilterStr != "")
                    {
                        FilterColumnstr = " and c.sourcekey in (" + FilterStr + ") ";
                    }
                    if (delstr != "")
                    {
                        FilterColumndelstr = " and c.sourcekey not in (" + delstr + ")";
                    }
                    wheresql = " and ((a.ifleaf=1 " + FilterColumnstr + FilterColumndelstr + ") or a.ifleaf=0)";
                    wheresqlsearvalue = "";
                    if (SearchValue == "Agent")
                    {
                        wheresqlsearvalue = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    }
                    else
                    {
                        wheresqlsearvalue = " a.IfDel=0 and b.ifdel=0 ";
                    }
                    sql = "select a.olapkey,a.maindemoname,a.ifLeaf from " + dimTable + " as a left outer join " + attriDimTable + " as b on a.olapkey=b.olapkey left outer join " + filterDimTable + " as c on b." + filterColumnName + "=c.olapkey where " + wheresqlsearvalue + " and a.OLAPKey=@OLAPKey and a.RoleID=@RoleID " + wheresql + " order by a.showorder,a.MainDemoName";
                }
            }

            SqlCommand myComm = new SqlCommand(sql, myConn);
            SqlDataReader myReader = null;
            string flag = "";
            string[] strarr;
            string[] strarr3;
            string fenjifilterStr = "";
            // Only the text before the first colon of each comma-separated item is bound as
            // @OLAPKey, one query per item.
            strarr = AgentKeystr.Split(char.Parse(","));
            if (AgentKeystr != "")
            {
                for (int i = 0; i < strarr.Length; i++)
                {
                    string tempp = strarr[i];
                    strarr3 = tempp.Split(char.Parse(":"));
                    myComm.Parameters.Clear();
                    // Parameters are cleared first so each run binds exactly one @OLAPKey and one
                    // @RoleID.
                    myComm.Parameters.AddWithValue("@OLAPKey", strarr3[0]);
                    myComm.Parameters.AddWithValue("@RoleID", (object)RoleID ?? DBNull.Value);
                    myReader = myComm.ExecuteReader();
                    while (myReader.Read())
                    {
                        if (!myReader.IsDBNull(2))
                         {
                            // A NULL ifLeaf keeps the flag from the previous row.
                            if (myReader.GetFloat(2).ToString() == "0")
                            {
                                flag = "folder";
                            }
                            else
                            {
                                flag = "file";
                            }
                        }
                        // The title keeps the raw filter text, so the "!" exclusion markers
                        // survive into the markup.
                        fenjifilterStr = SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + FilterType + ":" + FilterColumn + ":" + fromAttri + ":" + filterstrtemp;
                        if (getType == "Leaf")
                        {
                            strtemp = strtemp + "<li>";
                            if (flag == "folder")
                            {
                                // No Pre attribute is written here, unlike the filter tree.
                                strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "' title='" + HttpUtility.HtmlEncode(fenjifilterStr) + "' onclick='ClickshowNoleafbyeditproperty.apply(this)' class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            }
                            else
                            {
                                strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "' title='" + HttpUtility.HtmlEncode(fenjifilterStr) + "' onclick='ClickshowDimbyeditproperty.apply(this)' class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            }
                            strtemp = strtemp + "</li>";
                        }
                        else if (getType == "NoLeaf" && flag == "folder")
                        {
                            strtemp = strtemp + "<li>";
                            strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "' title='" + HttpUtility.HtmlEncode(fenjifilterStr) + "' onclick='ClickshowNoleafbyeditproperty.apply(this)'  class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            strtemp = strtemp + "</li>";
                        }
                    }
                    // Closing the reader lets the next key's query run on the same connection.
                    myReader.Close();
                }
            }
            myConn.Close();
            myConn.Dispose();
            return strtemp;
        }

        /// <summary>
        /// 构造数据源树
        /// </summary>
        protected string GetMultiDimJsonFilterTree(string RoleID, string SearchValue,string AgentKeystr,string sqlcolumnname)
        {
            // Lists only folder rows of the requested keys for a multi-select tree and takes no
            // filter parameters.
            string strtemp="";
                      
            SqlConnection myConn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            myConn.Open();
            string Typestr = "";
            if (SearchValue == "Agent")
            {
                Typestr = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else
            {
                Typestr = " IfDel=0 ";
            }
            // ifLeaf='0' keeps only folder rows; unlike the filter trees, this query does not
            // exclude OLAPKey 1.
            string sql = "Select OLAPKey,MainDemoName,ifLeaf from  " + QuoteName("OLAP" + SearchValue + "Dim") + "  where OLAPKey=@OLAPKey and "+Typestr+" and RoleID=@RoleID and ifLeaf='0' order by showorder,MainDemoName";
            SqlCommand myComm = new SqlCommand(sql, myConn);
            SqlDataReader myReader = null;
            string flag = "";
            string[] strarr;
            string[] strarr2;
            // An empty key list is replaced by "2", so the query always runs at least once and the
            // non-empty check below always passes.
            if (AgentKeystr == "")
            {
                AgentKeystr = "2";
            }
            strarr = AgentKeystr.Split(char.Parse(","));
            if (AgentKeystr != "")
            {
                for (int i = 0; i < strarr.Length; i++)
                {
                    string tempp = strarr[i];
                    strarr2 = tempp.Split(char.Parse(":"));
                    myComm.Parameters.Clear();
                    // Only the part before the first colon of each item is bound.
                    myComm.Parameters.AddWithValue("@OLAPKey", strarr2[0]);
                    myComm.Parameters.AddWithValue("@RoleID", (object)RoleID ?? DBNull.Value);
                    myReader = myComm.ExecuteReader();
                    while (myReader.Read())
                    {
                        if (!myReader.IsDBNull(2))
                        {
                            // Because the query keeps only rows with ifLeaf 0, each row read here
                            // sets flag to "folder".
                            if (myReader.GetFloat(2).ToString() == "0")
                            {
                                flag = "folder";
                            }
                            else
                            {
                                flag = "file";
                            }
                        }
                        // The <li> wrapper is written for every row, and the span only when flag
                        // is "folder".
                        strtemp = strtemp + "<li>";
                        if (flag == "folder")
                        {
                            // The id prefix "OLAPKeybymulti" differs from the "OLAPKey" prefix the
                            // other methods use, and the title carries only SearchValue and
                            // sqlcolumnname.
                            strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKeybymulti" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + "' onclick='ClickshowNoleafbymulti.apply(this)' class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                        }
                        strtemp = strtemp + "</li>";
                    }
                    // The reader is closed before the next key's query on the same connection.
                    myReader.Close();
                }

            }
            myConn.Close();
            myConn.Dispose();

            return strtemp;
        }


        #region 多选返回后台联动树桩文件
        /// <summary>
        /// Lists rows of the requested keys that have ifleaf=0 and IfDel=0, with no Agent exception
        /// and no filter. It also reads SourceKey so it can be echoed in each title together with
        /// num and getType.
        /// </summary>
        protected string GetNormalDimJsonTree44(string RoleID, string num, string SearchValue, string getType, string AgentKeystr, string sqlcolumnname)
        {
            string strtemp = "";
            SqlConnection myConn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            myConn.Open();
            // SourceKey, the fourth column, is read with GetString, so it has to be a string
            // column.
            string sql = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  " + QuoteName("OLAP" + SearchValue + "Dim") + "  where OLAPKey=@OLAPKey and IfDel=0 and RoleID=@RoleID  and ifleaf=0 order by showorder,MainDemoName";
            SqlCommand myComm = new SqlCommand(sql, myConn);
            SqlDataReader myReader = null;
            string flag = "";
            string[] strarr;
            string[] strarr2;
            string souercestr;
            // Split runs before the empty check, so an empty list yields one empty item, which the
            // guard skips, and a null list throws.
            strarr = AgentKeystr.Split(char.Parse(","));
            if (AgentKeystr != "")
            {
                for (int i = 0; i < strarr.Length; i++)
                {
                    string tempp = strarr[i];
                    strarr2 = tempp.Split(char.Parse(":"));
                    myComm.Parameters.Clear();
                    // As in the other methods, only the part before the first colon is bound and
                    // the parameters are rebuilt on each run.
                    myComm.Parameters.AddWithValue("@OLAPKey", strarr2[0]);
                    myComm.Parameters.AddWithValue("@RoleID", (object)RoleID ?? DBNull.Value);
                    myReader = myComm.ExecuteReader();
                    while (myReader.Read())
                    {
                        if (!myReader.IsDBNull(2))
                        {
                            if (myReader.GetFloat(2).ToString() == "0")
                            {
                                flag = "folder";
                            }
                            else
                            {
                                flag = "file";
                            }
                        }
                        souercestr = "";
                        // A NULL SourceKey becomes an empty string, so the title then ends with a
                        // colon.
                        if (!myReader.IsDBNull(3))
                        {
                            souercestr = myReader.GetString(3);
                        }
                        // The query keeps only ifleaf=0 rows, so each row gets "folder" and both
                        // "Leaf" and "NoLeaf" emit spans calling ClickshowNoleafbychose2.
                        if (getType == "Leaf")
                        {
                            strtemp = strtemp + "<li>";
                            if (flag == "folder")
                            {
                                // The title is colon-joined in a fixed order, for example
                                // "Agent:Col:3:Leaf:S1" for num "3" and SourceKey "S1".
                                strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + souercestr) + "' onclick='ClickshowNoleafbychose2.apply(this)' class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            }
                            else
                            {
                                strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + souercestr) + "' onclick='ClickshowDimbychose2.apply(this)' class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            }
                            strtemp = strtemp + "</li>";
                        }
                        else if (getType == "NoLeaf" && flag == "folder")
                        {
                            strtemp = strtemp + "<li>";
                            strtemp = strtemp + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader.GetInt64(0) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + souercestr) + "' onclick='ClickshowNoleafbychose2.apply(this)'  class='" + flag + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1)) + "</span>";
                            strtemp = strtemp + "</li>";
                        }
                    }
                    // The reader is closed before the next key's query runs on this connection.
                    myReader.Close();
                }
            }
            myConn.Close();
            myConn.Dispose();
            // Returns bare <li> items, empty when AgentKeystr is empty or no row matches.
            return strtemp;
        }
        #endregion







    }
}
