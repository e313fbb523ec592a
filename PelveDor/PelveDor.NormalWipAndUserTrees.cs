/*
 * Builds HTML list-item fragments for navigation trees on a Web Forms page, reading dimension
 * tables through the "HROK" connection string. Three methods read the non-leaf children of one
 * parent node from a table whose name DimTableName builds from a caller value. Each row becomes an
 * li holding a clickable span, and its id, title or sptitle attributes carry the key and context
 * that the client-side click handlers read. The WIP variant finds its parent key itself and, for
 * the node with key 3, counts EquipmentMaintainFactBill rows for a user and month and shows that
 * count beside the name. GetUserByNodeStrString starts from a comma-separated list of OLAPAgentDim
 * keys and hands descendants to writenode, which appends into the same string.
 */
#pragma warning disable 1591
#region

using System;
using System.Configuration;
using System.Web;

using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data;
using System.Data.SqlClient;

using System.Text;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


using SurveyModel;
using System.Web.Caching;

using System.Data.OleDb;

#endregion
namespace PelveDor
{
    public partial class PelveDor :Page
    {
        /// <summary>
        /// Returns the li fragments for the children of FatherKey, or an empty string when no row
        /// matches; it differs from GetNormalDimJsonTree2 only in calling the click handlers whose
        /// names end in 3.
        /// </summary>
        protected string GetNormalDimJsonTree33(string RoleID, string num, string SearchValue, string getType, string FatherKey,string sqlcolumnname)
        {
            string tree = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb mySatisfy = new DLLforSatisfyWeb.DLLforSatisfyWeb();

            // The connection is opened here and closed only after the reader loop, so an exception
            // in between leaves it to the pool's finalisation rather than the Close calls below.
            SqlConnection MyConn2 = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            MyConn2.Open();


            // The table name cannot be a SQL parameter, so DimTableName quotes it as an
            // identifier, while the parent key and role go in as parameters. The filter ifleaf=0
            // keeps only non-leaf rows, and key 1 is always excluded.
            string sql = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from "+" "+DimTableName(SearchValue)+"  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID and ifleaf=0 order by showorder,MainDemoName";
            SqlCommand cmd = new SqlCommand(sql, MyConn2);
            SqlDataReader reader2 = null;
            string classtype = "";
            // An empty parent key falls back to "2", so callers can pass "" to get the top level
            // under that node.
            if (FatherKey == "")
            {
                FatherKey = "2";
            }
            mySatisfy.DisposeAll();
            cmd.Parameters.AddWithValue("@FatherID", FatherKey);
            cmd.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            reader2 = cmd.ExecuteReader();

            while (reader2.Read())
            {
                // classtype is declared outside the loop, so a row whose ifLeaf is NULL keeps the
                // class of the previous row, or the empty class for the first row. Because the
                // query selects only ifleaf=0, a non-null value gives "folder" here.
                if (!reader2.IsDBNull(2))
                {
                    if (reader2.GetFloat(2).ToString() == "0")
                    {
                        classtype = "folder";
                    }
                    else
                    {
                        classtype = "file";
                    }
                }
                // SourceKey, column 3, becomes the last field of the colon-joined title; a NULL
                // leaves that field empty, e.g. "Agent:col:5:Leaf:".
                string tagvalue = "";
                if (!reader2.IsDBNull(3))
                {
                tagvalue =reader2.GetString(3);
                }
                // "Leaf" mode emits every row, choosing the handler by class. "NoLeaf" emits only
                // folder rows, and any other getType value emits nothing.
                if (getType == "Leaf")
                {
                    tree = tree + "<li>";

                    if (classtype == "folder")
                    {
                    // The id is "OLAPKey" plus the encoded SearchValue plus the numeric key, e.g.
                    // "OLAPKeyAgent42", so ids from different dimension tables on one page do not
                    // collide.
                    tree = tree + "<span style='cursor:pointer;' id ='OLAPKey" +HttpUtility.HtmlEncode(SearchValue)+ reader2.GetInt64(0).ToString() + "' title='" +HttpUtility.HtmlEncode(SearchValue+":"+sqlcolumnname+":"+num+":"+getType+":"+tagvalue)+ "' onclick='ClickshowNoleafbychose3.apply(this)' class='" + classtype + "'>" + HttpUtility.HtmlEncode(reader2.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                    tree = tree + "<span style='cursor:pointer;' id ='OLAPKey" +HttpUtility.HtmlEncode(SearchValue)+ reader2.GetInt64(0).ToString() + "' title='" +HttpUtility.HtmlEncode(SearchValue+":"+sqlcolumnname+":"+num+":"+getType+":"+tagvalue)+ "' onclick='ClickshowDimbychose3.apply(this)' class='" + classtype + "'>" + HttpUtility.HtmlEncode(reader2.GetString(1).ToString()) + "</span>";
                    }
                    tree = tree + "</li>";
                }
                else if (getType == "NoLeaf")
                {
                    // Folder rows use the same markup as in Leaf mode, so both modes wire folders
                    // to the same handler.
                    if (classtype == "folder")
                    {
                        tree = tree + "<li>";
                        tree = tree + "<span style='cursor:pointer;' id ='OLAPKey" +HttpUtility.HtmlEncode(SearchValue)+ reader2.GetInt64(0).ToString() + "' title='" +HttpUtility.HtmlEncode(SearchValue+":"+sqlcolumnname+":"+num+":"+getType+":"+tagvalue)+ "' onclick='ClickshowNoleafbychose3.apply(this)'  class='" + classtype + "'>" + HttpUtility.HtmlEncode(reader2.GetString(1).ToString()) + "</span>";
                        tree = tree + "</li>";
                    }
                }
            }
            reader2.Close();
            MyConn2.Close();
            MyConn2.Dispose();

            return tree;
        }
        /// <summary>
        /// Same query and markup as GetNormalDimJsonTree33, but wired to ClickshowNoleafbychose and
        /// ClickshowDimbychose.
        /// </summary>
        protected string GetNormalDimJsonTree2(string RoleID, string num, string SearchValue, string getType, string FatherKey,string sqlcolumnname)
        {
            string tree = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb mySatisfy = new DLLforSatisfyWeb.DLLforSatisfyWeb();

            SqlConnection MyConn2 = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            MyConn2.Open();


            string sql = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from " + " " + DimTableName(SearchValue) + "  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID and ifleaf=0 order by showorder,MainDemoName";
            SqlCommand cmd = new SqlCommand(sql, MyConn2);
            SqlDataReader reader2 = null;
            string classtype = "";
            if (FatherKey == "")
            {
                FatherKey = "2";
            }
            mySatisfy.DisposeAll();
            cmd.Parameters.AddWithValue("@FatherID", FatherKey);
            cmd.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            reader2 = cmd.ExecuteReader();

            while (reader2.Read())
            {
                if (!reader2.IsDBNull(2))
                {
                    if (reader2.GetFloat(2).ToString() == "0")
                    {
                        classtype = "folder";
                    }
                    else
                    {
                        classtype = "file";
                    }
                }
                string tagvalue = "";
                if (!reader2.IsDBNull(3))
                {
                    tagvalue = reader2.GetString(3);
                }
                // getType picks which rows are rendered: "Leaf" emits each row with its
                // class-specific handler, while "NoLeaf" emits only rows classed as folder.
                if (getType == "Leaf")
                {
                    tree = tree + "<li>";

                    if (classtype == "folder")
                    {
                        tree = tree + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + reader2.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + tagvalue) + "' onclick='ClickshowNoleafbychose.apply(this)' class='" + classtype + "'>" + HttpUtility.HtmlEncode(reader2.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        tree = tree + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + reader2.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + tagvalue) + "' onclick='ClickshowDimbychose.apply(this)' class='" + classtype + "'>" + HttpUtility.HtmlEncode(reader2.GetString(1).ToString()) + "</span>";
                    }
                    tree = tree + "</li>";
                }
                else if (getType == "NoLeaf")
                {
                    if (classtype == "folder")
                    {
                        tree = tree + "<li>";
                        tree = tree + "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + reader2.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + tagvalue) + "' onclick='ClickshowNoleafbychose.apply(this)'  class='" + classtype + "'>" + HttpUtility.HtmlEncode(reader2.GetString(1).ToString()) + "</span>";
                        tree = tree + "</li>";
                    }
                }
            }
            reader2.Close();
            MyConn2.Close();
            MyConn2.Dispose();

            return tree;
        }
        // 按照工时统计作为维度树的条件来选定，因为有一个报账截止日期的，需要把这个给弄出来
        protected string GetNormalDimJsonTreebywip(string RoleID,  string SearchValue,string searchtime, string getType,string agenttype,string userid)
        {

            // Unlike the other tree methods, the parent key is not passed in; it is fetched from
            // the role's dimension table before the child query runs, and searchtime and userid
            // feed only the count for key 3.
            string tree = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb mySatisfy = new DLLforSatisfyWeb.DLLforSatisfyWeb();

            SqlConnection MyConn2 = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            MyConn2.Open();


            string sql = "Select OLAPKey,MainDemoName,ifLeaf,TagValue from " + " " + DimTableName(SearchValue) + "  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID and ifleaf=0 order by showorder,MainDemoName";
            SqlCommand cmd = new SqlCommand(sql, MyConn2);
            SqlDataReader reader2 = null;
            string classtype = "";
            string FatherKey ="0";
            // GetValueFromDB receives the FatherKey column, a "0" argument, the open connection,
            // the quoted table, the OLAPKey column and a role filter. Single quotes in the role
            // are doubled because the role is spliced into that filter text. Its result becomes
            // @FatherID.
            FatherKey =mySatisfy.GetValueFromDB("FatherKey","0",MyConn2,DimTableName(SearchValue),"OLAPKey","RoleID='"+(RoleID ?? "").Replace("'", "''")+"' and ifleaf=0");
            mySatisfy.DisposeAll();
            cmd.Parameters.AddWithValue("@FatherID", FatherKey);
            cmd.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            reader2 = cmd.ExecuteReader();

            while (reader2.Read())
            {
                if (!reader2.IsDBNull(2))
                {
                    if (reader2.GetFloat(2).ToString() == "0")
                    {
                        classtype = "folder";
                    }
                    else
                    {
                        classtype = "file";
                    }
                }
                string tagvalue = "";
                if (!reader2.IsDBNull(3))
                {
                    tagvalue = reader2.GetString(3);
                }
                // count stays 0 for every row except key 3, so only that node can show the plan
                // badge.
                int count=0;
                // The key is compared as text, so only the row whose OLAPKey is exactly 3 triggers
                // the extra count query.
                if (reader2.GetInt64(0).ToString() == "3")
                {
                    string userType="";
                    // agenttype selects which user column of EquipmentMaintainFactBill is matched:
                    // "WIP" uses AgentKey and "WIPCheck" uses Chose3Key.
                    if(agenttype=="WIP"){
                      userType="AgentKey";
                    }
                    else if(agenttype=="WIPCheck"){
                    userType="Chose3Key";
                    }
                    // Convert.ToDateTime parses searchtime with the current culture and throws on
                    // text it cannot parse. startfrm is the first of January of that year, e.g. a
                    // date in May of year Y gives "Y-1-1".
                    DateTime dt=System.Convert.ToDateTime(searchtime);
                    string startfrm=dt.Year.ToString()+"-1-1";
                    string monttp=dt.Month.ToString();
                    string MC="";
                     // The month picks one of twelve flag columns in a repeating Count, Price,
                     // Amount cycle whose number rises every three months. For example, month 5 is
                     // position 2 of the second group, giving Price2, and month 12 gives Amount4.
                     if(monttp=="1"){
                     MC="Count1";
                     }
                     else if(monttp=="2"){
                     MC="Price1";
                     }
                     else if(monttp=="3"){
                     MC="Amount1";
                     }
                     else if(monttp=="4"){
                     MC="Count2";
                     }
                     else if(monttp=="5"){
                     MC="Price2";
                     }
                     else if(monttp=="6"){
                     MC="Amount2";
                     }
                     else if(monttp=="7"){
                     MC="Count3";
                     }
                     else if(monttp=="8"){
                     MC="Price3";
                     }
                     else if(monttp=="9"){
                     MC="Amount3";
                     }
                     else if(monttp=="10"){
                     MC="Count4";
                     }
                     else if(monttp=="11"){
                     MC="Price4";
                     }
                     else if(monttp=="12"){
                     MC="Amount4";
                     }
                // A second connection is used because reader2 still holds MyConn2 open, and a
                // SqlConnection without multiple active result sets allows only one open reader.
                SqlConnection MyConn3 = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
                MyConn3.Open();
                // The user column and month column are spliced in as identifiers chosen above, and
                // the start date as text; only the user id is a parameter. A row counts when its
                // chosen month column equals '1'.
                string F3Sql="select count(TableID) from EquipmentMaintainFactBill where StartTimeFrom='"+startfrm+"' and "+userType+"=@UserID and "+MC+"='1'";
                SqlCommand cmd3 = new SqlCommand(F3Sql, MyConn3);
                cmd3.Parameters.AddWithValue("@UserID", userid ?? "");
                // ExecuteScalar on COUNT always returns one number, so the parse yields 0 when
                // nothing matches.
                count=int.Parse(cmd3.ExecuteScalar().ToString());
                MyConn3.Close();
                MyConn3.Dispose();
                }
                    string MainDemoName="";
                    // With a positive count, the encoded name is followed by non-breaking spaces,
                    // an icon and the count inside a span titled 计划. Otherwise the name is shown
                    // alone.
                    if (count>0)
                    {
                    MainDemoName=HttpUtility.HtmlEncode(reader2.GetString(1).ToString())+"&nbsp&nbsp&nbsp&nbsp<img style='' alt='计划' title='计划' width='11' height='15'  src='/kpiicon/gnome-volume-control.png' style='position:relative;top:3px;'/><span title='计划'>&nbsp"+count.ToString()+"</span>";
                    }
                    else
                    {
                    MainDemoName=HttpUtility.HtmlEncode(reader2.GetString(1).ToString());
                    }
                if (getType == "Leaf")
                {
                    tree = tree + "<li>";
                    
                    if (classtype == "folder")
                    {
                    // The id is "OLAPKeyWIP" plus the key, and the sptitle attribute joins "WIP",
                    // getType, an empty field, the raw name and the count, e.g.
                    // "WIP:Leaf::Name:2". Folder spans also carry firstline='1'.
                    tree = tree + "<span style='cursor:pointer;'id ='OLAPKeyWIP" + reader2.GetInt64(0).ToString() + "' firstline='1' sptitle='"+HttpUtility.HtmlEncode("WIP:"+getType+":"+":"+reader2.GetString(1).ToString()+":"+count)+"' onclick='ClickshowNoleafbywip.apply(this)' class='" + classtype + "'>" + MainDemoName + "</span>";

                    
                    }
                    else
                    {
                    tree = tree + "<span style='cursor:pointer;' id ='OLAPKeyWIP" + reader2.GetInt64(0).ToString() + "' sptitle='"+HttpUtility.HtmlEncode("WIP:"+getType+":"+":"+reader2.GetString(1).ToString()+":"+count)+"' onclick='ClickshowDimbywip.apply(this)' class='" + classtype + "'>" + MainDemoName + "</span>";
                    }
                    tree = tree + "</li>";
                }
                else if (getType == "NoLeaf")
                {
                    if (classtype == "folder")
                    {
                        tree = tree + "<li>";
                        tree = tree + "<span style='cursor:pointer;' id ='OLAPKeyWIP" + reader2.GetInt64(0).ToString() + "' firstline='1' sptitle='"+HttpUtility.HtmlEncode("WIP:"+getType+":"+":"+reader2.GetString(1).ToString()+":"+count)+"' onclick='ClickshowNoleafbywip.apply(this)'  class='" + classtype + "'>" + MainDemoName + "</span>";
                        tree = tree + "</li>";
                    }
                }
            }
            reader2.Close();
            MyConn2.Close();
            MyConn2.Dispose();

            return tree;
   
        }
        /// <summary>
        /// Renders a subtree for each comma-separated agent key, with Pre copied into each span for
        /// the Templateshowuser handler. An empty key list returns an empty string.
        /// </summary>
        protected string GetUserByNodeStrString(string RoleID, string SearchValuestr,string Pre)//树
        {
        //数据内容
        string tree = "";
        SqlConnection MyConn2 = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
        MyConn2.Open();
        // sql1 fetches the node for one requested key, and sql2 is the child query handed to
        // writenode. The role is parameterised in sql1 but spliced into sql2 with quotes doubled,
        // because writenode receives sql2 only as text.
        string sql1 = "Select OLAPKey,MainDemoName from " + "OLAPAgentDim where OLAPKey=@OLAPKey and IfDel=0 and ifLeaf=0 and OLAPKey<>1 and RoleID=@RoleID order by showorder,MainDemoName";
        string sql2 = "Select OLAPKey,MainDemoName from " + "OLAPAgentDim where FatherKey=@FatherID and IfDel=0 and ifLeaf=0 and OLAPKey<>1 and RoleID='" + (RoleID ?? "").Replace("'", "''") + "' order by showorder,MainDemoName";
        SqlCommand cmd = new SqlCommand(sql1, MyConn2);
        SqlDataReader reader2 = null;
        string SearchValue=SearchValuestr;
        string[] SearchValues;
        // Split keeps empty entries, so "5,,7" sends an empty @OLAPKey for the middle item, and
        // that item matches no row.
        SearchValues =SearchValue.Split(char.Parse(","));
                if (SearchValuestr != "")
                {
                    for (int j = 0; j < SearchValues.Length; j++)
                    {
                        // The same command is reused for each key, so its parameters are cleared
                        // before being added again; otherwise the second pass would add @OLAPKey
                        // twice.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@OLAPKey",SearchValues[j]);
                        cmd.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                        reader2 = cmd.ExecuteReader();
                        while (reader2.Read())
                        {
                            tree = tree + "<li>";
                            tree = tree + "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + reader2.GetInt64(0).ToString() + "' onclick='Templateshowuser.apply(this)' class='folder'>" + HttpUtility.HtmlEncode(reader2.GetString(1).ToString()) + "</span>";
                            // tree is passed by reference so writenode appends the node's
                            // descendants after its span and before the closing li below, nesting
                            // them inside this item.
                            writenode(sql2, reader2.GetInt64(0).ToString(), ref tree, Pre);
                            tree = tree + "</li>";
                        }
                        // The reader is closed after each key because the command is executed
                        // again on the same connection for the next key.
                        reader2.Close();
                    }
                }
        
        // reader2 is still null when the list is empty, so the final Close is guarded. A reader
        // already closed in the loop is closed again here.
        if (reader2 != null)
        {
        reader2.Close();
        }
        MyConn2.Close();
        MyConn2.Dispose();//关闭数据库
        return tree;
        }

        /// <summary>
        /// Builds the dimension table name as "OLAP" + searchValue + "Dim" and returns it
        /// bracket-quoted, e.g. "Agent" gives [OLAPAgentDim]. QuoteIdentifier doubles any closing
        /// bracket in the name, so the value stays a single identifier when concatenated into SQL.
        /// </summary>
        private static string DimTableName(string searchValue)
        {
            using (SqlCommandBuilder builder = new SqlCommandBuilder())
            {
                return builder.QuoteIdentifier("OLAP" + searchValue + "Dim");
            }
        }

        
    }
}
