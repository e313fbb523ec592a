/*
 * Builds HTML fragments for the page's tree pickers. It reads child rows from OLAP dimension
 * tables in the HROK database and emits them as a `<ul>` of `<li>` items, each holding a clickable
 * `<span>`. Most one-level writers follow one path: pick a deletion filter, derive a table name
 * from SearchValue, query the children of FatherID for one RoleID, then wrap each row in a span
 * whose title carries colon-joined context for the page's script. The writers differ in the script
 * function wired to onclick and in the fields packed into the title, and the salary variant joins
 * agent attributes and salary assignments. writenode instead walks a whole subtree recursively
 * with caller-supplied SQL, appending to a string passed by ref. Each call opens and closes its
 * own connection, so no state is kept between calls.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Resources;
using System.Data.OleDb;
using System.Data;
using SurveyModel;
namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {

        /// <summary>
        /// Returns one level of children under FatherID as a `&lt;ul&gt;` fragment whose spans call
        /// the ClickshowNoleafbychose3 or ClickshowDimbychose3 script functions. num and
        /// sqlcolumnname are not used in the query; they only travel into each span's title so the
        /// click handler can read them back. The other numbered writenodeonelevel methods repeat
        /// this shape and differ in the handler names and the title fields.
        /// </summary>
        private String writenodeonelevel33(string RoleID,string num,String FatherID, string SearchValue, string getType, string sqlcolumnname)
        {
            string returnstr = "";

            // ConnectionStrings returns null for a missing "HROK" entry, so this line then throws
            // a NullReferenceException before any query runs.
            SqlConnection conn11share = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
                conn11share.Open();
                string ifdel = "";
                // For the Agent dimension, rows marked deleted are still listed when LeaveResonKey
                // is not 61 and ifclosekey is 1. Every other dimension shows only rows with
                // IfDel=0. The comparison is case-sensitive, so "agent" takes the IfDel=0 branch.
                if (SearchValue == "Agent")
                {
                    ifdel = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
                }
                else
                {
                    ifdel = " IfDel=0 ";
                }

                // Strips every character outside letters, digits and underscore so only a plain
                // identifier reaches the table name. For example, "Agent" becomes table
                // OLAPAgentDim, "Dept-1" becomes OLAPDept1Dim, and a null SearchValue becomes
                // OLAPDim.
                string dimName = Regex.Replace(SearchValue ?? "", "[^A-Za-z0-9_]", "");
                // The row with OLAPKey 1 is never listed. Siblings come back sorted by showorder
                // and then by name, and that order is the order of the emitted `<li>` items.
                // Column order matters below: 0 is the key (read as Int64), 1 is the name, 2 is
                // ifLeaf and 3 is SourceKey.
                String cmdtexttop = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + dimName + "Dim  where FatherKey=@FatherID and " + ifdel + " and OLAPKey<>1 and RoleID=@RoleID order by showorder,MainDemoName";
                SqlCommand objcmdshare = new SqlCommand(cmdtexttop, conn11share);
                objcmdshare.Parameters.AddWithValue("@FatherID", FatherID);
                // A null RoleID is sent as an empty string, so it matches only rows whose RoleID
                // equals '' after the server's conversion, not rows with a NULL RoleID.
                objcmdshare.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                SqlDataReader objdrshare = null;
                string strNodeType = "";
                objdrshare = objcmdshare.ExecuteReader();
                // The `<ul>` is written even when the reader returns no rows, so an empty level
                // yields "`<ul></ul>`" rather than an empty string.
                returnstr = returnstr + "<ul>";
                while (objdrshare.Read())
                {
                    // When ifLeaf is NULL, strNodeType is not reset, so the row inherits the
                    // previous row's type; on the first row it stays "". In that case the row is
                    // treated as neither folder nor file.
                    if (!objdrshare.IsDBNull(2))
                    {
                        // GetFloat requires ifLeaf to be a single-precision real in the result
                        // set. Only an exact zero prints as "0" and becomes a folder; 1 gives "1"
                        // and 0.5 gives "0.5", and both become files.
                        if (objdrshare.GetFloat(2).ToString() == "0")
                        {
                            strNodeType = "folder";
                        }
                        else
                        {
                            strNodeType = "file";
                        }
                    }
                    String SourceKey = "";
                    // A NULL SourceKey becomes an empty segment in the title, so the
                    // colon-separated field count stays the same.
                    if (!objdrshare.IsDBNull(3))
                    {
                        SourceKey = objdrshare.GetString(3);
                    }
                    // In Leaf mode every row is listed: folders get the Noleaf handler and files
                    // get the Dim handler. Any getType other than "Leaf" or "NoLeaf" lists nothing
                    // and returns just the empty `<ul></ul>`.
                    if (getType == "Leaf")
                    {
                        returnstr = returnstr + "<li>";
                        if (strNodeType == "folder")
                        {
                            // With SearchValue "Agent", key 42 and SourceKey "S1", the id is
                            // "OLAPKeyAgent42" and the title is "Agent:col:num:Leaf:S1". The five
                            // values are joined by ':' with no escaping, so a colon inside any of
                            // them adds an extra separator. HtmlEncode protects the single-quoted
                            // attributes and the visible name.
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowNoleafbychose3.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        }
                        else
                        {
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowDimbychose3.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        }
                        returnstr = returnstr + "</li>";
                    }
                    else if (getType == "NoLeaf")
                    {
                        // NoLeaf mode emits only folder rows; file rows are read and skipped, so
                        // the returned list may be shorter than the row count.
                        if (strNodeType == "folder")
                        {
                            returnstr = returnstr + "<li>";
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowNoleafbychose3.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                            returnstr = returnstr + "</li>";
                        }
                    }


                }


                returnstr = returnstr + "</ul>";
                // The reader is closed before its connection, then the connection is disposed.
                // Nothing here runs if an earlier line throws.
                objdrshare.Close();
                conn11share.Close();
                conn11share.Dispose();
                return returnstr;
        }

        /// <summary>
        /// Same query, filters and title layout as writenodeonelevel33. The spans call
        /// ClickshowNoleafbychose2 and ClickshowDimbychose2 instead, so the page's script must
        /// define those functions for clicks to work.
        /// </summary>
        private String writenodeonelevel22(string RoleID, string num, String FatherID, string SearchValue, string getType, string sqlcolumnname)
        {
            string returnstr = "";

            SqlConnection conn11share = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            conn11share.Open();
            string ifdel = "";
            if (SearchValue == "Agent")
            {
                ifdel = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else
            {
                ifdel = " IfDel=0 ";
            }

            // Builds the table name from SearchValue with non-identifier characters removed,
            // exactly as writenodeonelevel33 does.
            string dimName = Regex.Replace(SearchValue ?? "", "[^A-Za-z0-9_]", "");
            String cmdtexttop = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + dimName + "Dim  where FatherKey=@FatherID and " + ifdel + " and OLAPKey<>1 and RoleID=@RoleID order by showorder,MainDemoName";
            SqlCommand objcmdshare = new SqlCommand(cmdtexttop, conn11share);
            objcmdshare.Parameters.AddWithValue("@FatherID", FatherID);
            objcmdshare.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            SqlDataReader objdrshare = null;
            string strNodeType = "";
            objdrshare = objcmdshare.ExecuteReader();
            returnstr = returnstr + "<ul>";
            while (objdrshare.Read())
            {
                if (!objdrshare.IsDBNull(2))
                {
                    // Only an ifLeaf of exactly zero yields a folder; a NULL ifLeaf leaves the
                    // previous row's type in place.
                    if (objdrshare.GetFloat(2).ToString() == "0")
                    {
                        strNodeType = "folder";
                    }
                    else
                    {
                        strNodeType = "file";
                    }
                }
                String SourceKey = "";
                if (!objdrshare.IsDBNull(3))
                {
                    SourceKey = objdrshare.GetString(3);
                }
                if (getType == "Leaf")
                {
                    returnstr = returnstr + "<li>";
                    // In Leaf mode folders get the Noleaf handler and every other row gets the Dim
                    // handler, both with the "2" suffix.
                    if (strNodeType == "folder")
                    {
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowNoleafbychose2.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowDimbychose2.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                    }
                    returnstr = returnstr + "</li>";
                }
                else if (getType == "NoLeaf")
                {
                    // In NoLeaf mode only folders are written.
                    if (strNodeType == "folder")
                    {
                        returnstr = returnstr + "<li>";
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowNoleafbychose2.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        returnstr = returnstr + "</li>";
                    }
                }


            }


            returnstr = returnstr + "</ul>";
            objdrshare.Close();
            conn11share.Close();
            conn11share.Dispose();
            return returnstr;
        }

        /// <summary>
        /// Same query, filters and title layout as writenodeonelevel33, with onclick wired to
        /// ClickshowNoleafbychose5 and ClickshowDimbychose5.
        /// </summary>
        private String writenodeonelevel5(string RoleID, string num, String FatherID, string SearchValue, string getType, string sqlcolumnname)
        {
            string returnstr = "";

            SqlConnection conn11share = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            conn11share.Open();
            string ifdel = "";
            if (SearchValue == "Agent")
            {
                ifdel = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else
            {
                ifdel = " IfDel=0 ";
            }

            // As in the other writers, table OLAP{name}Dim is built from the sanitized
            // SearchValue; for example "Agent" becomes OLAPAgentDim.
            string dimName = Regex.Replace(SearchValue ?? "", "[^A-Za-z0-9_]", "");
            String cmdtexttop = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + dimName + "Dim  where FatherKey=@FatherID and " + ifdel + " and OLAPKey<>1 and RoleID=@RoleID order by showorder,MainDemoName";
            SqlCommand objcmdshare = new SqlCommand(cmdtexttop, conn11share);
            objcmdshare.Parameters.AddWithValue("@FatherID", FatherID);
            objcmdshare.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            SqlDataReader objdrshare = null;
            string strNodeType = "";
            objdrshare = objcmdshare.ExecuteReader();
            returnstr = returnstr + "<ul>";
            while (objdrshare.Read())
            {
                if (!objdrshare.IsDBNull(2))
                {
                    // GetFloat(2) must read a real column; an exact zero means folder and anything
                    // else means file.
                    if (objdrshare.GetFloat(2).ToString() == "0")
                    {
                        strNodeType = "folder";
                    }
                    else
                    {
                        strNodeType = "file";
                    }
                }
                String SourceKey = "";
                if (!objdrshare.IsDBNull(3))
                {
                    SourceKey = objdrshare.GetString(3);
                }
                if (getType == "Leaf")
                {
                    returnstr = returnstr + "<li>";
                    // In Leaf mode folders and files both appear, and the handler name decides
                    // which client-side action a click triggers.
                    if (strNodeType == "folder")
                    {
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowNoleafbychose5.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowDimbychose5.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                    }
                    returnstr = returnstr + "</li>";
                }
                else if (getType == "NoLeaf")
                {
                    // In NoLeaf mode only folder rows are emitted.
                    if (strNodeType == "folder")
                    {
                        returnstr = returnstr + "<li>";
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowNoleafbychose5.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        returnstr = returnstr + "</li>";
                    }
                }


            }


            returnstr = returnstr + "</ul>";
            objdrshare.Close();
            conn11share.Close();
            conn11share.Dispose();
            return returnstr;
        }

        /// <summary>
        /// Lists one level of the agent tree for a salary solution. Each span's title carries nine
        /// colon-joined fields: SearchValue, sqlcolumnname, num, getType, SourceKey,
        /// positionkeyvalue, personsisolutionkey, RoleStr and FatherKeyValue. The table is always
        /// OLAPAgentDim, whatever SearchValue says; SearchValue only feeds the id and title. The
        /// spans call ClickshowNoleafbychose and ClickshowDimbychose.
        /// </summary>
        private String writenodeonelevelForSalary(String RoleID,String num,String FatherID, string SearchValue, string getType, string sqlcolumnname,String salarysolutionid)
        {
            string returnstr = "";

            SqlConnection conn11share = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
                conn11share.Open();
                // A row passes when both the dimension row and its attribute row are active. It
                // also passes when the dimension row is deleted with LeaveResonKey not 61 and
                // ifclosekey 1, and the attribute row has ifLeaveKey 2.
                string ifdel = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
               

                // The inner join drops agents with no OLAPAgentAttriDim row. The left join keeps
                // agents with no salaryto row for this TypeID and gives them a NULL RoleStr. If
                // several salaryto rows match one agent, that agent appears once per match. There
                // is no ORDER BY, so sibling order is whatever the server returns.
                String cmdtexttop = "select a.olapkey, a.maindemoname,a.ifLeaf,a.SourceKey,b.personsisolutionkey,b.positionkeyvalue,c.RoleStr,a.FatherKeyValue,a.fatherpath,a.showorder from  OLAPAgentDim as a inner join OLAPAgentAttriDim as b on a.olapkey=b.olapkey left join salaryto as c on a.olapkey=c.SalaryToID and c.TypeID=@TypeID where a.FatherKey=@FatherID and " + ifdel + " and a.OLAPKey<>1 and a.RoleID=@RoleID";
                SqlCommand objcmdshare = new SqlCommand(cmdtexttop, conn11share);
                objcmdshare.Parameters.AddWithValue("@FatherID", FatherID);
                // salarysolutionid is compared with salaryto.TypeID inside the join condition, so
                // it narrows which salary rows attach but does not remove agents.
                objcmdshare.Parameters.AddWithValue("@TypeID", salarysolutionid ?? "");
                objcmdshare.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                SqlDataReader objdrshare = null;
                string strNodeType = "";
                objdrshare = objcmdshare.ExecuteReader();
                returnstr = returnstr + "<ul>";
                while (objdrshare.Read())
                {
                    if (!objdrshare.IsDBNull(2))
                    {
                        if (objdrshare.GetFloat(2).ToString() == "0")
                        {
                            strNodeType = "folder";
                        }
                        else
                        {
                            strNodeType = "file";
                        }
                    }
                    String SourceKey = "";
                    if (!objdrshare.IsDBNull(3))
                    {
                        SourceKey = objdrshare.GetString(3);
                    }
                    // personsisolutionkey defaults to "1" when the attribute row has no value.
                    // GetInt64 requires that column to be a bigint.
                    String personsisolutionkey = "1";
                    if (!objdrshare.IsDBNull(4))
                    {
                        Int64 perkey = objdrshare.GetInt64(4);
                        personsisolutionkey = perkey.ToString();
                    }
                    String positionkeyvalue = "";
                    if (!objdrshare.IsDBNull(5))
                    {
                        positionkeyvalue = objdrshare.GetString(5);
                    }
                    // RoleStr stays "" for agents without a matching salaryto row; that is how the
                    // title tells an unassigned agent apart.
                    String RoleStr = "";
                    if (!objdrshare.IsDBNull(6))
                    {
                        RoleStr = objdrshare.GetString(6);
                    }
                    String myFatherKeyValue = "";
                    if (!objdrshare.IsDBNull(7))
                    {
                        myFatherKeyValue = objdrshare.GetString(7);
                    }
                    // fatherpath is read when present, but its value is not kept or written
                    // anywhere.
                    if (!objdrshare.IsDBNull(8))
                    {
                        objdrshare.GetString(8);
                    }
                    if (getType == "Leaf")
                    {
                        returnstr = returnstr + "<li>";
                        if (strNodeType == "folder")
                        {
                            // With the defaults, an agent with no position, no solution key and no
                            // salary role gets a title ending "::1::" followed by its
                            // FatherKeyValue.
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey + ":" + positionkeyvalue + ":" + personsisolutionkey + ":" + RoleStr + ":" + myFatherKeyValue) + "'  onclick='ClickshowNoleafbychose.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        }
                        else
                        {
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey + ":" + positionkeyvalue + ":" + personsisolutionkey + ":" + RoleStr + ":" + myFatherKeyValue) + "'  onclick='ClickshowDimbychose.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        }
                        returnstr = returnstr + "</li>";
                    }
                    else if (getType == "NoLeaf")
                    {
                        // NoLeaf mode lists only folder rows, with the same nine-field title.
                        if (strNodeType == "folder")
                        {
                            returnstr = returnstr + "<li>";
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey + ":" + positionkeyvalue + ":" + personsisolutionkey + ":" + RoleStr + ":" + myFatherKeyValue) + "'  onclick='ClickshowNoleafbychose.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                            returnstr = returnstr + "</li>";
                        }
                    }


                }


                // The empty `<ul></ul>` is returned when no agent under FatherID passes the
                // filters.
                returnstr = returnstr + "</ul>";
                objdrshare.Close();
                conn11share.Close();
                conn11share.Dispose();
                return returnstr;
        }

        /// <summary>
        /// Same output shape as writenodeonelevel33, wired to ClickshowNoleafbychose and
        /// ClickshowDimbychose. For Agent, however, deleted rows are kept by end date rather than
        /// by ifclosekey.
        /// </summary>
        private String writenodeonelevel2(string RoleID, string num, String FatherID, string SearchValue, string getType, string sqlcolumnname)
        {
            string returnstr = "";

            SqlConnection conn11share = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            conn11share.Open();
            // Takes the date one month back; AddMonths rolls January back to December of the
            // previous year.
            DateTime dtbefor = DateTime.Now.AddMonths(-1);
            // Builds the first day of that month without zero padding. Run in March, it gives
            // "year-2-1"; run in January, it gives "previousyear-12-1".
            string lasttime = dtbefor.Year.ToString() + "-" + dtbefor.Month.ToString() + "-1";
            string ifdel = "";
            if (SearchValue == "Agent")
            {
                // Deleted agents stay visible when LeaveResonKey is not 61 and endtime falls on or
                // after the first day of last month. The date is put into the SQL as a quoted
                // literal, built only from numbers, and the server must convert it to compare with
                // endtime.
                ifdel = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and endtime >='" + lasttime + "')) ";
            }
            else
            {
                ifdel = " IfDel=0 ";
            }

            // Table name derivation matches the other writers: only letters, digits and underscore
            // are kept.
            string dimName = Regex.Replace(SearchValue ?? "", "[^A-Za-z0-9_]", "");
            String cmdtexttop = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + dimName + "Dim  where FatherKey=@FatherID and " + ifdel + " and OLAPKey<>1 and RoleID=@RoleID order by showorder,MainDemoName";
            SqlCommand objcmdshare = new SqlCommand(cmdtexttop, conn11share);
            objcmdshare.Parameters.AddWithValue("@FatherID", FatherID);
            objcmdshare.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            SqlDataReader objdrshare = null;
            string strNodeType = "";
            objdrshare = objcmdshare.ExecuteReader();
            returnstr = returnstr + "<ul>";
            while (objdrshare.Read())
            {
                if (!objdrshare.IsDBNull(2))
                {
                    // ifLeaf zero gives a folder and any other non-NULL value gives a file; a NULL
                    // keeps the previous row's type.
                    if (objdrshare.GetFloat(2).ToString() == "0")
                    {
                        strNodeType = "folder";
                    }
                    else
                    {
                        strNodeType = "file";
                    }
                }
                String SourceKey = "";
                if (!objdrshare.IsDBNull(3))
                {
                    SourceKey = objdrshare.GetString(3);
                }
                if (getType == "Leaf")
                {
                    returnstr = returnstr + "<li>";
                    // Leaf mode lists every row, with the handler chosen by node type.
                    if (strNodeType == "folder")
                    {
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowNoleafbychose.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowDimbychose.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                    }
                    returnstr = returnstr + "</li>";
                }
                else if (getType == "NoLeaf")
                {
                    // NoLeaf mode keeps only folder rows.
                    if (strNodeType == "folder")
                    {
                        returnstr = returnstr + "<li>";
                        returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'  onclick='ClickshowNoleafbychose.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        returnstr = returnstr + "</li>";
                    }
                }


            }


            returnstr = returnstr + "</ul>";
            objdrshare.Close();
            conn11share.Close();
            conn11share.Dispose();
            return returnstr;
        }

        /// <summary>
        /// A lighter variant with no num parameter and no SourceKey column: each title carries only
        /// SearchValue, sqlcolumnname and getType. The spans call ClickshowNoleaffortree and
        /// ClickshowDimfortree.
        /// </summary>
        private String writenodeonelevel3(string RoleID, String FatherID, string SearchValue, string getType, string sqlcolumnname)
        {
            string returnstr = "";

            SqlConnection conn11share = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
                conn11share.Open();
                string ifdel = "";
                if (SearchValue == "Agent")
                {
                    ifdel = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
                }
                else
                {
                    ifdel = " IfDel=0 ";
                }

                string dimName = Regex.Replace(SearchValue ?? "", "[^A-Za-z0-9_]", "");
                // Only three columns are selected here, so the reader has no index 3; SourceKey
                // cannot be read without widening this SELECT.
                String cmdtexttop = "Select OLAPKey,MainDemoName,ifLeaf from  OLAP"+dimName+"Dim  where FatherKey=@FatherID and " + ifdel + " and OLAPKey<>1 and RoleID=@RoleID order by showorder,MainDemoName";
                SqlCommand objcmdshare = new SqlCommand(cmdtexttop, conn11share);
                objcmdshare.Parameters.AddWithValue("@FatherID", FatherID);
                objcmdshare.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                SqlDataReader objdrshare = null;
                string strNodeType = "";
                objdrshare = objcmdshare.ExecuteReader();
                returnstr = returnstr + "<ul>";
                while (objdrshare.Read())
                {
                    if (!objdrshare.IsDBNull(2))
                    {
                        // Only an exact zero in ifLeaf marks a folder.
                        if (objdrshare.GetFloat(2).ToString() == "0")
                        {
                            strNodeType = "folder";
                        }
                        else
                        {
                            strNodeType = "file";
                        }
                    }

                    if (getType == "Leaf")
                    {
                        returnstr = returnstr + "<li>";
                        if (strNodeType == "folder")
                        {
                            // For SearchValue "Agent", column "col" and Leaf mode, the title is
                            // "Agent:col:Leaf". That is three fields, against five in the numbered
                            // writers.
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + getType) + "'  onclick='ClickshowNoleaffortree.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        }
                        else
                        {
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + getType) + "'  onclick='ClickshowDimfortree.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                        }
                        returnstr = returnstr + "</li>";
                    }
                    else if (getType == "NoLeaf")
                    {
                        // NoLeaf mode writes only folders, so file rows leave no trace in the
                        // output.
                        if (strNodeType == "folder")
                        {
                            returnstr = returnstr + "<li>";
                            returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + objdrshare.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + getType) + "'  onclick='ClickshowNoleaffortree.apply(this)' class='" + strNodeType + "'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                            returnstr = returnstr + "</li>";
                        }
                    }


                }


                // Closes the list and releases the reader and connection in that order before
                // returning.
                returnstr = returnstr + "</ul>";
                objdrshare.Close();
                conn11share.Close();
                conn11share.Dispose();
                return returnstr;
        }

        private void writenode(String sql, String FatherID, ref string returnstr, string Pre)
        {

            SqlConnection conn11share = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            conn11share.Open();
            SqlCommand objcmdshare = new SqlCommand(sql, conn11share);
            objcmdshare.Parameters.AddWithValue("@FatherID", FatherID);
            SqlDataReader objdrshare = null;
            // This reader stays open while the recursive calls below run, and each nested call
            // opens its own connection. A tree three levels deep therefore holds three connections
            // at once at its lowest point.
            objdrshare = objcmdshare.ExecuteReader();
            // A `<ul>` is written for every node, including leaves, so a node without children
            // ends with an empty "`<ul></ul>`" inside its `<li>`.
            returnstr = returnstr + "<ul>";
            while (objdrshare.Read())
            {
                returnstr = returnstr + "<li>";
                // Unlike the one-level writers, the id has no dimension prefix: key 42 gives
                // "OLAPKey42". Pre is HTML-encoded into a custom Pre attribute that is repeated
                // unchanged on every node.
                returnstr = returnstr + "<span style='cursor:pointer;'  id = 'OLAPKey" + objdrshare.GetInt64(0).ToString() + "' Pre='"+HttpUtility.HtmlEncode(Pre)+"' onclick='Templateshowuser.apply(this)' class='folder'>" + HttpUtility.HtmlEncode(objdrshare.GetString(1).ToString()) + "</span>";
                // Recurses with the current row's key as the new FatherID before closing this
                // `<li>`, so children nest inside their parent's item. The same Pre is passed down
                // to every descendant.
                writenode(sql, objdrshare.GetInt64(0).ToString(), ref returnstr,Pre);
                returnstr = returnstr + "</li>";
            }

            // The list closes only after all children and their subtrees are written, which keeps
            // the `<ul>` and `<li>` tags balanced at every depth.
            returnstr = returnstr + "</ul>";
            objdrshare.Close();
            conn11share.Close();
            conn11share.Dispose();
        }
    }

}
