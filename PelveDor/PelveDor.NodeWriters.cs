/*
 * Builds HTML list fragments for a clickable tree from SQL rows. Each method runs the caller's
 * query with @FatherID bound and reads an id, a name and a numeric type column from each row. It
 * appends a <ul> of <span> items to the caller's ref string, so repeated calls keep adding to the
 * same markup. A type value of zero marks a folder and any other non-null value marks a file. The
 * three methods share the same loop and differ only in the extra attributes they write and the
 * client-side click handler each span names; each call opens and closes its own connection from
 * the "HROK" connection string.
 */
using System.Text;
using System.Web;

using System.Configuration;

using System.Data;
using System.Web.UI;
using System.Web.Script.Serialization;
using System.Security.Principal;




using System.Data.SqlClient;
using System.Security.Cryptography;
using Microsoft.Win32;
 
using System.Web.UI.WebControls;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// The query must return the id in column 0 (read with GetInt64), the name in column 1 (a
        /// string) and the type in column 2 (read with GetFloat). getType "Leaf" writes every row,
        /// "NoLeaf" writes only folders, and any other value still yields an empty
        /// &lt;ul&gt;&lt;/ul&gt;.
        /// </summary>
        private void writenode(string sql, string FatherID, string SearchValue, ref string returnstr, string getType, string sqlcolumnname, string Pre)
        {
            // Caller-supplied text is HTML-encoded before it is concatenated into attribute
            // values; row names are encoded separately as each span is written.
            Pre = HttpUtility.HtmlEncode(Pre);
            SearchValue = HttpUtility.HtmlEncode(SearchValue);
            sqlcolumnname = HttpUtility.HtmlEncode(sqlcolumnname);
            SqlConnection sqlConn;

            sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            sqlConn.Open();
            SqlCommand sqlComt = new SqlCommand(sql, sqlConn);
            // The supplied sql is expected to refer to @FatherID. This is the only parameter
            // bound, and it is passed as a string.
            sqlComt.Parameters.AddWithValue("@FatherID", FatherID);


            SqlDataReader thisReader = null;
            // Declared outside the loop, so a row whose column 2 is null takes the type of the
            // previous row, or stays empty on the first row. In Leaf mode an empty type falls to
            // the file-style span with an empty class.
            string thistype = "";

            thisReader = sqlComt.ExecuteReader();

            returnstr += "<ul>";
            while (thisReader.Read())
            {

                if (!thisReader.IsDBNull(2))
                {
                    // Compares the string form: a stored 0 gives "0" and marks a folder, while
                    // values such as 1 or 2.5 give other text and mark a file.
                    if (thisReader.GetFloat(2).ToString() == "0")
                    {
                        thistype = "folder";
                    }
                    else
                    {
                        thistype = "file";
                    }
                }
                if (getType == "Leaf")
                {
                    returnstr += "<li>";
                    // The id is OLAPKey followed by SearchValue and then the row id, so
                    // SearchValue "A" and id 17 give OLAPKeyA17. Folders call ClickshowNoleaf and
                    // get no title; files call ClickshowDim and carry SearchValue:sqlcolumnname as
                    // their title.
                    if (thistype == "folder")
                        returnstr += "<span style='cursor:pointer;' Pre='" + Pre + "' id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' onclick='ClickshowNoleaf.apply(this)' class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                    else
                        returnstr += "<span style='cursor:pointer;' Pre='" + Pre + "' id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' title='" + SearchValue + ":" + sqlcolumnname + "'  onclick='ClickshowDim.apply(this)' class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                    returnstr += "</li>";
                }
                else
                {
                    // NoLeaf skips files entirely, so a parent with only files yields an empty
                    // list.
                    if (getType == "NoLeaf" && thistype == "folder")
                    {
                        returnstr += "<li>";
                        returnstr += "<span style='cursor:pointer;' Pre='" + Pre + "' id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' title='" + SearchValue + ":" + sqlcolumnname + "'  onclick='ClickshowNoleaf.apply(this)'  class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                        returnstr += "</li>";
                    }
                }

            }
            // Always appended, even when the reader returned no rows, so the fragment stays a
            // complete element.
            returnstr += "</ul>";

            // The reader is closed before the connection is closed and disposed.
            thisReader.Close();
            sqlConn.Close();
            sqlConn.Dispose();
        }

        /// <summary>
        /// Runs the same loop as writenode but writes no Pre attribute. num is added as a third
        /// title field, so every span's title reads SearchValue:sqlcolumnname:num, for example
        /// A:Dept:3, and the spans use the bychose handlers.
        /// </summary>
        private void writenode2(string sql, string num, string FatherID, string SearchValue, ref string returnstr, string getType, string sqlcolumnname)
        {
            num = HttpUtility.HtmlEncode(num);
            SearchValue = HttpUtility.HtmlEncode(SearchValue);
            sqlcolumnname = HttpUtility.HtmlEncode(sqlcolumnname);
            SqlConnection sqlConn;

            sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            sqlConn.Open();
            SqlCommand sqlComt = new SqlCommand(sql, sqlConn);
            sqlComt.Parameters.AddWithValue("@FatherID", FatherID);


            SqlDataReader thisReader = null;
            string thistype = "";

            thisReader = sqlComt.ExecuteReader();

            returnstr += "<ul>";
            while (thisReader.Read())
            {

                if (!thisReader.IsDBNull(2))
                {
                    if (thisReader.GetFloat(2).ToString() == "0")
                    {
                        thistype = "folder";
                    }
                    else
                    {
                        thistype = "file";
                    }
                }
                if (getType == "Leaf")
                {
                    returnstr += "<li>";
                    // Unlike writenode, the folder span in Leaf mode also carries the title, so
                    // the handler can read num from either kind of node.
                    if (thistype == "folder")
                        returnstr += "<span style='cursor:pointer;'  id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' title='" + SearchValue + ":" + sqlcolumnname + ":" + num + "' onclick='ClickshowNoleafbychose.apply(this)'  class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                    else
                        returnstr += "<span style='cursor:pointer;'  id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' title='" + SearchValue + ":" + sqlcolumnname + ":" + num + "'  onclick='ClickshowDimbychose.apply(this)' class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                    returnstr += "</li>";
                }
                else
                {
                    if (getType == "NoLeaf" && thistype == "folder")
                    {
                        returnstr += "<li>";
                        returnstr += "<span style='cursor:pointer;'  id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' title='" + SearchValue + ":" + sqlcolumnname + ":" + num + "'  onclick='ClickshowNoleafbychose.apply(this)'  class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                        returnstr += "</li>";
                    }
                }

            }
            returnstr += "</ul>";

            thisReader.Close();
            sqlConn.Close();
            sqlConn.Dispose();
        }

        /// <summary>
        /// A variant with neither Pre nor num whose spans call the fortree handlers. As in
        /// writenode, Leaf-mode folder spans get no title while file spans do.
        /// </summary>
        private void writenode3(string sql, string FatherID, string SearchValue, ref string returnstr, string getType, string sqlcolumnname)
        {
            SearchValue = HttpUtility.HtmlEncode(SearchValue);
            sqlcolumnname = HttpUtility.HtmlEncode(sqlcolumnname);
            SqlConnection sqlConn;

            sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            sqlConn.Open();
            SqlCommand sqlComt = new SqlCommand(sql, sqlConn);
            sqlComt.Parameters.AddWithValue("@FatherID", FatherID);


            SqlDataReader thisReader = null;
            string thistype = "";

            thisReader = sqlComt.ExecuteReader();

            returnstr += "<ul>";
            while (thisReader.Read())
            {

                if (!thisReader.IsDBNull(2))
                {
                    if (thisReader.GetFloat(2).ToString() == "0")
                    {
                        thistype = "folder";
                    }
                    else
                    {
                        thistype = "file";
                    }
                }
                if (getType == "Leaf")
                {
                    returnstr += "<li>";
                    if (thistype == "folder")
                        returnstr += "<span style='cursor:pointer;'  id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' onclick='ClickshowNoleaffortree.apply(this)' class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                    else
                        returnstr += "<span style='cursor:pointer;'  id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' title='" + SearchValue + ":" + sqlcolumnname + "'  onclick='ClickshowDimfortree.apply(this)' class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                    returnstr += "</li>";
                }
                else
                {
                    // NoLeaf folder spans here carry the SearchValue:sqlcolumnname title, unlike
                    // folder spans written in Leaf mode.
                    if (getType == "NoLeaf" && thistype == "folder")
                    {
                        returnstr += "<li>";
                        returnstr += "<span style='cursor:pointer;'  id = 'OLAPKey" + SearchValue + "" + thisReader.GetInt64(0) + "' title='" + SearchValue + ":" + sqlcolumnname + "'  onclick='ClickshowNoleaffortree.apply(this)'  class='" + thistype + "'>" + HttpUtility.HtmlEncode(thisReader.GetString(1)) + "</span>";
                        returnstr += "</li>";
                    }
                }

            }
            returnstr += "</ul>";

            thisReader.Close();
            sqlConn.Close();
            sqlConn.Dispose();
        }
     
    }
}
