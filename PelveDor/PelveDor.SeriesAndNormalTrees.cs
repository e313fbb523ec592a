/*
 * Builds HTML list-item fragments for a page's dimension pickers, each item a clickable span whose
 * id, title and onclick carry what was picked. Five methods read entries from a per-subject
 * "Series" table through the DLLforSatisfyWeb helper and put a fixed 未指定 entry first. Those five
 * differ only in the handler named, the columns requested and how many colon-separated fields go
 * into the title. The two GetNormalDim methods query an OLAP…Dim table directly with SqlCommand
 * for the children of one parent key, turning a comma list with ! marks into IN and NOT IN filters
 * on leaf rows. Table and column names pass through QuoteIdentifier, and each method opens its own
 * connection and closes it before returning.
 */
using DLLforSatisfyWeb;
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.Security;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using System.Collections;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// Returns one "&lt;li&gt;" per Series entry of the subject, after the fixed 未指定 entry, all
        /// wired to ClickshowDim. Every title has three colon-separated fields: SearchValue,
        /// sqlcolumnname, and either "none" for the fixed entry or the entry's third piece.
        /// Example: SearchValue "X", column "c" and an entry whose third piece is "M" give title
        /// "X:c:M", and the id is "OLAPKeyX" followed by the entry's first piece.
        /// </summary>
        protected string GetAssessDimJsonTree(string RoleID, string SearchValue, string sqlcolumnname,string Pre)
        {
            string result = "";

            // The helper is handed the new connection, and it is opened before GetValuesFromDB,
            // which also receives that same connection as an argument.
            DLLforSatisfyWeb.DLLforSatisfyWeb searchhelper = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection Con = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            searchhelper.cnOKcon = Con;
            searchhelper.cnOKcon.Open();
            ArrayList tempcolumnnamesarray = new ArrayList();
            // The table name is CheckIdentifier's result with every "Solution" removed and
            // "Series" appended, so a returned "ABCSolution" reads from "ABCSeries". Only IfLeaf=0
            // rows of the role are asked for. A null RoleID becomes empty and each single quote is
            // doubled, so a'b is sent as 'a''b'. The three requested columns line up with the
            // indexes 1, 2 and 3 later passed to GetSubString.
            tempcolumnnamesarray = searchhelper.GetValuesFromDB("", "ifClose", "0", searchhelper.cnOKcon, CheckIdentifier(SearchValue).Replace("Solution", "") + "Series", "TypeID,TypeName,TypeTimeType", "IfLeaf=0 and RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");

            result += "<li>";
            // The fixed entry uses id suffix "1" and appends ":none" after the encoded part, so
            // its title has the same three fields as the rows below.
            result += "<span style='cursor:pointer;' Pre='"+HttpUtility.HtmlEncode(Pre)+"' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "1' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + ":none' onclick='ClickshowDim.apply(this)' class='file'>未指定</span>";  //显示维度
            result += "</li>";

            // An empty result from the table still yields the fixed entry on its own.
            for (int i = 0; i < tempcolumnnamesarray.Count; i++)
            {
                result += "<li>";
                // Piece 1 goes into the id unencoded, piece 2 is HTML-encoded as the visible text,
                // and piece 3 becomes the last title field.
                result += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "" + searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 1) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 3)) + "' onclick='ClickshowDim.apply(this)' class='file'>" + HttpUtility.HtmlEncode(searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 2)) + "</span>";  //显示维度
                result += "</li>";
            }
            // The connection is closed and disposed before DisposeAll is called on the helper.
            searchhelper.cnOKcon.Close();
            searchhelper.cnOKcon.Dispose();
            searchhelper.DisposeAll();
            return result;
        }

        /// <summary>
        /// Same query and layout as GetAssessDimJsonTree but wired to ClickshowDimbychose, with two
        /// "none" fields inserted so every title has five fields: SearchValue, sqlcolumnname, none,
        /// none, then "none" or the entry's third piece.
        /// </summary>
        protected string GetAssessDimJsonTree2(string RoleID, string SearchValue, string sqlcolumnname,string Pre)
        {
            string result = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb searchhelper = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection Con = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            searchhelper.cnOKcon = Con;
            searchhelper.cnOKcon.Open();
            ArrayList tempcolumnnamesarray = new ArrayList();
            // Same table name rule and IfLeaf=0 role filter as GetAssessDimJsonTree; a change to
            // one query is not picked up by the other.
            tempcolumnnamesarray = searchhelper.GetValuesFromDB("", "ifClose", "0", searchhelper.cnOKcon, CheckIdentifier(SearchValue).Replace("Solution", "") + "Series", "TypeID,TypeName,TypeTimeType", "IfLeaf=0 and RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");

            result += "<li>";
            // The fixed entry's title ends in ":none:none:none", keeping the five-field layout of
            // the rows.
            result += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "1' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + ":none:none:none' onclick='ClickshowDimbychose.apply(this)' class='file'>未指定</span>";  //显示维度
            result += "</li>";

            for (int i = 0; i < tempcolumnnamesarray.Count; i++)
            {
                result += "<li>";
                // Example: SearchValue "X", column "c" and third piece "M" give title
                // "X:c:none:none:M".
                result += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "" + searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 1) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":none:none:" + searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 3)) + "' onclick='ClickshowDimbychose.apply(this)' class='file'>" + HttpUtility.HtmlEncode(searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 2)) + "</span>";  //显示维度
                result += "</li>";
            }
            searchhelper.cnOKcon.Close();
            searchhelper.cnOKcon.Dispose();
            searchhelper.DisposeAll();
            return result;
        }

        /// <summary>
        /// Variant that puts num and rowid in the third and fourth title fields and is wired to
        /// ClickshowDimbychose2; both go in unchanged before the whole title is HTML-encoded.
        /// </summary>
        protected string GetAssessDimJsonTree3(string RoleID, string SearchValue, string sqlcolumnname,string num,string rowid, string Pre)
        {
            string result = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb searchhelper = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection Con = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            searchhelper.cnOKcon = Con;
            searchhelper.cnOKcon.Open();
            ArrayList tempcolumnnamesarray = new ArrayList();
            // Same table name rule and IfLeaf=0 role filter as the other Assess variants.
            tempcolumnnamesarray = searchhelper.GetValuesFromDB("", "ifClose", "0", searchhelper.cnOKcon, CheckIdentifier(SearchValue).Replace("Solution", "") + "Series", "TypeID,TypeName,TypeTimeType", "IfLeaf=0 and RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");

            result += "<li>";
            // Example: SearchValue "X", column "c", num "3" and rowid "7" give the fixed entry the
            // title "X:c:3:7:none".
            result += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "1' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + rowid) + ":none' onclick='ClickshowDimbychose2.apply(this)' class='file'>未指定</span>";  //显示维度
            result += "</li>";

            for (int i = 0; i < tempcolumnnamesarray.Count; i++)
            {
                result += "<li>";
                // A row whose third piece is "M" gets "X:c:3:7:M" for the same arguments.
                result += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "" + searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 1) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + rowid + ":" + searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 3)) + "' onclick='ClickshowDimbychose2.apply(this)' class='file'>" + HttpUtility.HtmlEncode(searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 2)) + "</span>";  //显示维度
                result += "</li>";
            }
            searchhelper.cnOKcon.Close();
            searchhelper.cnOKcon.Dispose();
            searchhelper.DisposeAll();
            return result;
        }

        /// <summary>
        /// Unlike the Assess variants, the table name keeps any "Solution" text, rows are not
        /// limited to IfLeaf=0, only TypeID and TypeName are requested, and every title is just
        /// SearchValue:sqlcolumnname.
        /// </summary>
        protected string GetSatisfyDimJsonTree(string RoleID, string SearchValue,string sqlcolumnname,string Pre)
        {
            string result = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb searchhelper = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection Con = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            searchhelper.cnOKcon = Con;
            searchhelper.cnOKcon.Open();
            ArrayList tempcolumnnamesarray = new ArrayList();
            // Only the role limits the rows; RoleID is quoted the same way as in the Assess
            // variants.
            tempcolumnnamesarray = searchhelper.GetValuesFromDB("", "ifClose", "0", searchhelper.cnOKcon, CheckIdentifier(SearchValue) + "Series", "TypeID,TypeName", "RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");

            result += "<li>";
            result += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "1' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + "' onclick='ClickshowDim.apply(this)' class='file'>未指定</span>";  //显示维度
            result += "</li>";

            for (int i = 0; i < tempcolumnnamesarray.Count; i++)
            {
                result += "<li>";
                // The title is identical for every row, so entries differ only in id and visible
                // text.
                result += "<span style='cursor:pointer;' Pre='"+HttpUtility.HtmlEncode(Pre)+"' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "" + searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 1) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + "' onclick='ClickshowDim.apply(this)' class='file'>" + HttpUtility.HtmlEncode(searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 2)) + "</span>";  //显示维度
                result += "</li>";
            }
            searchhelper.cnOKcon.Close();
            searchhelper.cnOKcon.Dispose();
            searchhelper.DisposeAll();
            return result;
        }

        /// <summary>
        /// Same query and layout as GetSatisfyDimJsonTree but wired to ClickshowDimbychose and with
        /// no Pre attribute on any span.
        /// </summary>
        protected string GetSatisfyDimJsonTree2(string RoleID, string SearchValue, string sqlcolumnname)
        {
            string result = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb searchhelper = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection Con = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            searchhelper.cnOKcon = Con;
            searchhelper.cnOKcon.Open();
            ArrayList tempcolumnnamesarray = new ArrayList();
            tempcolumnnamesarray = searchhelper.GetValuesFromDB("", "ifClose", "0", searchhelper.cnOKcon, CheckIdentifier(SearchValue) + "Series", "TypeID,TypeName", "RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");

            result += "<li>";
            // The fixed entry's title has just the two fields, the same as every row below.
            result += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "1' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + "' onclick='ClickshowDimbychose.apply(this)' class='file'>未指定</span>";  //显示维度

            result += "</li>";

            for (int i = 0; i < tempcolumnnamesarray.Count; i++)
            {
                result += "<li>";
                // Piece 1 completes the id and piece 2 is the visible text.
                result += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + "" + searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 1) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + "' onclick='ClickshowDimbychose.apply(this)' class='file'>" + HttpUtility.HtmlEncode(searchhelper.GetSubString(tempcolumnnamesarray[i].ToString(), "|", 2)) + "</span>";  //显示维度
                result += "</li>";
            }
            searchhelper.cnOKcon.Close();
            searchhelper.cnOKcon.Dispose();
            searchhelper.DisposeAll();
            return result;
        }

        /// <summary>
        /// Lists the children of one parent in table OLAP{SearchValue}Dim for the role, excluding
        /// rows with IfDel other than 0 and key 1, ordered by showorder then MainDemoName. getType
        /// "Leaf" emits every returned row, folders wired to ClickshowNoleaf and files to
        /// ClickshowDim; "NoLeaf" emits folders only; any other value returns an empty string.
        /// FilterStr must not be null, because it is split before any check.
        /// </summary>
        protected string GetNormalDimJsonTree(string RoleID, string SearchValue, string getType, string FatherKey, string sqlcolumnname, string FilterType, string FilterColumn, string fromAttri, string FilterStr,string Pre,string ConstrLeaf)
        {
            string result = "";
            string tempfilterstr = "";
            string notin = "";
            string filterin = "";
            string noin = "";

            // forfilterstr keeps the caller's raw text for the title, while FilterStr is reused to
            // hold the quoted include list.
            string forfilterstr = FilterStr;
            string[] temfilterstrarr = forfilterstr.Split(char.Parse(","));
            FilterStr = "";
            // Splits on commas: items containing "!" go, with every "!" removed, to the exclude
            // list, the rest to the include list, each single-quoted with inner quotes doubled.
            // Example "A,!B,C" gives include 'A','C' and exclude 'B'. An empty input leaves both
            // lists empty; "A,,B" adds an empty item ''.
            if (!forfilterstr.Equals(""))
            {
                for (int s = 0; s < temfilterstrarr.Length; s++)
                {
                    if (temfilterstrarr[s].Contains("!"))
                    {
                        if (tempfilterstr.Equals(""))
                        {
                            tempfilterstr = "'" + temfilterstrarr[s].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            tempfilterstr = tempfilterstr + ",'" + temfilterstrarr[s].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr.Equals(""))
                        {
                            FilterStr = "'" + temfilterstrarr[s].Replace("'", "''") + "'";
                        }
                        else
                        {
                            FilterStr = FilterStr + ",'" + temfilterstrarr[s].Replace("'", "''") + "'";
                        }
                    }
                }
            }

           

            DLLforSatisfyWeb.DLLforSatisfyWeb searchhelper = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection Con = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);

           Con.Open();

           // With a filter column, the clause limits only leaf rows while folders always pass.
           // Example: include 'A' and exclude 'B' on column col give " and ((ifleaf=1  and [col]
           // in ('A')  and [col] not in ('B')) or ifleaf=0)". A filter column with both lists
           // empty gives " and ((ifleaf=1 ) or ifleaf=0)", which keeps rows whose ifleaf is 0 or
           // 1.
           if (FilterColumn.Equals(""))
           {
               noin = "";
           }
           else
           {
               if (!FilterStr.Equals(""))
               {
                   filterin = " and " + QuoteIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
               }
               if (!tempfilterstr.Equals(""))
               {
                   notin = " and " + QuoteIdentifier(FilterColumn) + " not in (" + tempfilterstr + ")";
               }
               noin = " and ((ifleaf=1 " + filterin + notin + ") or ifleaf=0)";
           }

           string dosearchstr = "";
           // Only Region lists leaves as well; for any other SearchValue the added "ifleaf=0"
           // returns folders only, so the leaf filter has nothing to act on there.
           if (SearchValue == "Region")
           {
               dosearchstr = "Select OLAPKey,MainDemoName,ifLeaf from  " + QuoteIdentifier("OLAP" + SearchValue + "Dim") + "  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID "
                                    + noin + " order by showorder,MainDemoName";
           }
           else
           {
               dosearchstr = "Select OLAPKey,MainDemoName,ifLeaf from  " + QuoteIdentifier("OLAP" + SearchValue + "Dim") + "  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID "
                   + noin + " and ifleaf=0 order by showorder,MainDemoName";
           }

            SqlCommand thecommand = new SqlCommand(dosearchstr, Con);
            SqlDataReader tempreader = null;
            string image = "";

            // An empty FatherKey falls back to 2, so a first call lists the children of key 2.
            if (FatherKey == "")
            {
                FatherKey = "2";
            }
            
            // The helper holds no connection in this method; it is released before the query,
            // which runs straight through Con.
            searchhelper.DisposeAll();
            thecommand.Parameters.AddWithValue("@FatherID", FatherKey);
            thecommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            tempreader = thecommand.ExecuteReader();
            while (tempreader.Read())
            {
                // GetFloat needs column 2 to be a SQL real; 0 gives "folder" and any other value
                // "file". A NULL there leaves image at the previous row's value, or empty on the
                // first row.
                if (!tempreader.IsDBNull(2))
                {
                    float isleaf = tempreader.GetFloat(2);
                    if (isleaf.ToString() == "0")
                    {
                        image = "folder";
                    }
                    else
                    {
                        image = "file";
                    }
                }


                // Seven colon-separated fields; the last is the unsplit filter text with its !
                // marks, so a filter containing ":" adds more fields.
                string title = SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + FilterType + ":" + FilterColumn + ":" + fromAttri + ":" + forfilterstr;

                if (getType == "Leaf")
                {
                    result += "<li>";

                    if (image == "folder")
                    {
                        // GetInt64 needs OLAPKey to be bigint; the key is appended after "OLAPKey"
                        // and the encoded SearchValue to form the id.
                        result += "<span style='cursor:pointer;' Pre='"+HttpUtility.HtmlEncode(Pre)+"' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + Convert.ToInt64(tempreader.GetInt64(0))
                             +  "' title='" + HttpUtility.HtmlEncode(title) + "' ConstrLeaf='"+HttpUtility.HtmlEncode(ConstrLeaf)+"' onclick='ClickshowNoleaf.apply(this)' class='" + image + "'>" + HttpUtility.HtmlEncode(tempreader.GetString(1).ToString()) + "</span>";  //显示维度
                    }
                    else
                    {
                        result += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + Convert.ToInt64(tempreader.GetInt64(0))
                            +  "' title='" + HttpUtility.HtmlEncode(title) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowDim.apply(this)' class='" + image + "'>" + HttpUtility.HtmlEncode(tempreader.GetString(1).ToString()) + "</span>";  //显示维度
                    }
                    result += "</li>";
                }

                else if (getType == "NoLeaf")
                {

                    // In NoLeaf mode a file row produces no output at all, not even an empty
                    // "<li>".
                    if (image == "folder")
                    {
                        result += "<li>";
                        result += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + Convert.ToInt64(tempreader.GetInt64(0))
                         + "' title='" + HttpUtility.HtmlEncode(title) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowNoleaf.apply(this)'  class='" + image + "'>" + HttpUtility.HtmlEncode(tempreader.GetString(1).ToString()) + "</span>";
                        result += "</li>";
                    }

                }
            }
            // The reader is closed before the connection it reads from.
            tempreader.Close();
            Con.Close();
            Con.Dispose();
            return result;
        }

        /// <summary>
        /// Like GetNormalDimJsonTree, but picks one of four query shapes by FilterType and
        /// fromAttri, returns leaves for every SearchValue, keeps some deleted Agent rows, and
        /// writes spans without Pre or ConstrLeaf wired to the byeditproperty handlers. A
        /// FilterType or fromAttri other than "0" or "1" leaves the command text empty, and
        /// ExecuteReader then throws.
        /// </summary>
        protected string GetNormalDimJsonTreeeditproperty(string RoleID, string SearchValue, string getType, string FatherKey, string sqlcolumnname, string FilterType, string FilterColumn, string fromAttri, string FilterStr)
        {
            string result = "";
            string tempfilterstr = "";
            string notin = "";
            string filterin = "";
            string noin = "";


            //限制字符转数组
            string forfilterstr = FilterStr;
            string[] temfilterstrarr = forfilterstr.Split(char.Parse(","));
            FilterStr = "";
            // Same split as in GetNormalDimJsonTree: "A,!B,C" gives include 'A','C' and exclude
            // 'B', with single quotes doubled.
            if (!forfilterstr.Equals(""))
            {
                for (int s = 0; s < temfilterstrarr.Length; s++)
                {
                    if (temfilterstrarr[s].Contains("!"))
                    {
                        if (tempfilterstr.Equals(""))
                        {
                            tempfilterstr = "'" + temfilterstrarr[s].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            tempfilterstr = tempfilterstr + ",'" + temfilterstrarr[s].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr.Equals(""))
                        {
                            FilterStr = "'" + temfilterstrarr[s].Replace("'", "''") + "'";
                        }
                        else
                        {
                            FilterStr = FilterStr + ",'" + temfilterstrarr[s].Replace("'", "''") + "'";
                        }
                    }
                }
            }


            DLLforSatisfyWeb.DLLforSatisfyWeb searchhelper = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection Con = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);

            Con.Open();

            string tempselect = "";
            string tempjoin = "";

            // FilterType "0" tests the filter column on the subject's own tables: fromAttri "0" on
            // the Dim table itself, fromAttri "1" on the joined AttriDim table b.
            if (FilterType.Equals("0"))
            {
                if (fromAttri.Equals("0"))
                {
                    // The clause built here uses no table prefixes, so the following Replace
                    // leaves its structure unchanged.
                    if (FilterColumn.Equals(""))
                    {
                        tempjoin = "";
                    }
                    else
                    {
                        if (!FilterStr.Equals(""))
                        {
                            filterin = " and " + QuoteIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                        }
                        if (!tempfilterstr.Equals(""))
                        {
                            notin = " and " + QuoteIdentifier(FilterColumn) + " not in (" + tempfilterstr + ")";
                        }
                        tempjoin = " and ((ifleaf=1 " + filterin + notin + ") or ifleaf=0)";
                    }

                    tempjoin = tempjoin.Replace("a.", "").Replace("b.", "");
                    string iflose = "";
                    // For Agent, a row with IfDel=1 still appears when LeaveResonKey is not 61 and
                    // ifclosekey is 1; other subjects show IfDel=0 rows only.
                    if (SearchValue == "Agent")
                    {
                        iflose = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";  //离职员工也能查看，代理商方向不太好判断
                    }
                    else
                    {
                        iflose = " IfDel=0 ";
                    }
                    // Same shape as the query in GetNormalDimJsonTree, without its "ifleaf=0"
                    // limit, so leaves are returned for any subject.
                    tempselect = "Select OLAPKey,MainDemoName,ifLeaf from  " + QuoteIdentifier("OLAP" + SearchValue + "Dim") + "  where FatherKey=@FatherID and " + iflose
                                          + " and OLAPKey<>1 and RoleID=@RoleID " + tempjoin + " order by showorder,MainDemoName";
                }
                else if (fromAttri.Equals("1"))
                {
                    // Here the filter column is read from the AttriDim row b, while the leaf test
                    // stays on the Dim row a.
                    if (FilterColumn.Equals(""))
                    {
                        tempjoin = "";
                    }
                    else
                    {
                        if (!FilterStr.Equals(""))
                        {
                            filterin = " and b." + QuoteIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                        }
                        if (!tempfilterstr.Equals(""))
                        {
                            notin = " and b." + QuoteIdentifier(FilterColumn) + " not in (" + tempfilterstr + ")";
                        }
                        tempjoin = " and ((a.ifleaf=1 " + filterin + notin + ") or a.ifleaf=0)";
                    }




                    string iflose = "";
                    // Because b.ifdel is tested in WHERE, a Dim row with no AttriDim row has NULL
                    // there and is left out despite the outer join.
                    if (SearchValue == "Agent")
                    {
                        iflose = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    }
                    else
                    {
                        iflose = " a.IfDel=0 and b.ifdel=0 ";
                    }

                    tempselect = "select a.olapkey,a.maindemoname,a.ifLeaf from " + QuoteIdentifier("OLAP" + SearchValue + "Dim") + " as a left outer join " + QuoteIdentifier("OLAP" + SearchValue +
                                            "AttriDim") + " as b on a.olapkey=b.olapkey where " + iflose +
                                            " and a.FatherKey=@FatherID and a.olapkey<>1 and a.RoleID=@RoleID " + tempjoin + " order by a.showorder,a.MainDemoName";

                }
            }
            else if (FilterType.Equals("1"))
            {
                // FilterType "1" joins a lookup table named from FilterColumn: upper-cased, every
                // "KEY" removed, wrapped as olap…dim, so "cityKey" gives [olapCITYdim], joined on
                // a.[cityKey]=c.olapkey; the include and exclude lists then test c.sourcekey. The
                // leaf clause is always added, even with both lists empty, and key 1 is not
                // excluded in this branch.
                if (fromAttri.Equals("0"))
                {
                    if (!FilterStr.Equals(""))
                    {
                        filterin = " and c.sourcekey in (" + FilterStr + ") ";
                    }
                    if (!tempfilterstr.Equals(""))
                    {
                        notin = " and c.sourcekey not in (" + tempfilterstr + ")";
                    }
                    tempjoin = " and ((a.ifleaf=1 " + filterin + notin + ") or a.ifleaf=0)";

                    string iflose = "";
                    if (SearchValue == "Agent")
                    {
                        // Same Agent rule as the FilterType "0" branch, with the columns prefixed
                        // by the Dim alias a.
                        iflose = " (a.IfDel=0 or (a.IfDel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1)) ";  //离职员工也能查看，代理商方向不太好判断
                    }
                    else
                    {
                        iflose = " a.IfDel=0 ";
                    }

                    tempselect = "select a.olapkey,a.maindemoname,a.ifLeaf from " + QuoteIdentifier("OLAP" + SearchValue + "Dim") + " as a left outer join " +
                        QuoteIdentifier("olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim") + " as c on a." + QuoteIdentifier(FilterColumn) + "=c.olapkey where " + iflose +
                        " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + tempjoin + " order by a.showorder,a.MainDemoName";
                }
                else if (fromAttri.Equals("1"))
                {
                    // Same lookup join as the branch above, but reached through the AttriDim row
                    // b, so the filter column is read from b.
                    if (!FilterStr.Equals(""))
                    {
                        filterin = " and c.sourcekey in (" + FilterStr + ") ";
                    }
                    if (!tempfilterstr.Equals(""))
                    {
                        notin = " and c.sourcekey not in (" + tempfilterstr + ")";
                    }
                    tempjoin = " and ((a.ifleaf=1 " + filterin + notin + ") or a.ifleaf=0)";


                    string iflose = "";
                    if (SearchValue == "Agent")
                    {
                        // As in the other AttriDim query, rows without a matching b row fail the
                        // b.ifdel test and are dropped.
                        iflose = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                    }
                    else
                    {
                        iflose = " a.IfDel=0 and b.ifdel=0 ";
                    }

                    tempselect = "select a.olapkey,a.maindemoname,a.ifLeaf from " + QuoteIdentifier("OLAP" + SearchValue + "Dim") + " as a left outer join " +
                        QuoteIdentifier("OLAP" + SearchValue + "AttriDim") + " as b on a.olapkey=b.olapkey left outer join " +
                        QuoteIdentifier("olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim") + " as c on b." + QuoteIdentifier(FilterColumn) + "=c.olapkey where " +
                        iflose + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + tempjoin + " order by a.showorder,a.MainDemoName";
                }
            }

            // tempselect is empty here when FilterType or fromAttri matched no branch.
            SqlCommand thecommand = new SqlCommand(tempselect, Con);
            SqlDataReader tempreader = null;
            string image = "";

            if (FatherKey == "")
            {
                FatherKey = "2"; //根节点
            }

            // As in GetNormalDimJsonTree, the helper is released before the query and Con carries
            // the command.
            searchhelper.DisposeAll();
            thecommand.Parameters.AddWithValue("@FatherID", FatherKey);
            thecommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            tempreader = thecommand.ExecuteReader();
            while (tempreader.Read())
            {
                // Same leaf test as GetNormalDimJsonTree: a SQL real 0 gives "folder", any other
                // value "file", and NULL keeps the previous row's image.
                if (!tempreader.IsDBNull(2))
                {
                    float isleaf = tempreader.GetFloat(2);
                    if (isleaf.ToString() == "0")
                    {
                        image = "folder";
                    }
                    else
                    {
                        image = "file";
                    }
                }


                // Same seven-field title as GetNormalDimJsonTree, so both methods pass the
                // caller's arguments back in the same order.
                string title = SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + FilterType + ":" + FilterColumn + ":" + fromAttri + ":" + forfilterstr;

                if (getType == "Leaf")
                {
                    result += "<li>";

                    // In Leaf mode folders go to ClickshowNoleafbyeditproperty and files to
                    // ClickshowDimbyeditproperty.
                    if (image == "folder")
                    {
                        result += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + Convert.ToInt64(tempreader.GetInt64(0))
                        + "' title='" + HttpUtility.HtmlEncode(title) + "' onclick='ClickshowNoleafbyeditproperty.apply(this)' class='" + image + "'>" + HttpUtility.HtmlEncode(tempreader.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        result += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + Convert.ToInt64(tempreader.GetInt64(0))
                        + "' title='" + HttpUtility.HtmlEncode(title) + "' onclick='ClickshowDimbyeditproperty.apply(this)' class='" + image + "'>" + HttpUtility.HtmlEncode(tempreader.GetString(1).ToString()) + "</span>";
                    }
                    result += "</li>";

                }

                else if (getType == "NoLeaf")
                {

                    // NoLeaf mode emits folder rows only; any getType other than Leaf or NoLeaf
                    // yields an empty string.
                    if (image == "folder")
                    {
                        result += "<li>";
                        result += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + Convert.ToInt64(tempreader.GetInt64(0))
                        + "' title='" + HttpUtility.HtmlEncode(title) + "' onclick='ClickshowNoleafbyeditproperty.apply(this)'  class='" + image + "'>" + HttpUtility.HtmlEncode(tempreader.GetString(1).ToString()) + "</span>";
                        result += "</li>";
                    }

                }
            }
            // The reader is closed before the connection, then the connection is disposed.
            tempreader.Close();
            Con.Close();
            Con.Dispose();
            return result;
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles each "]", so "a]b" becomes "[a]]b]" and null
        /// becomes "[]". The result is a single identifier, so a dotted name such as s.t is read as
        /// one name, not schema and table.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }
    }
}
