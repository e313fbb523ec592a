/*
 * Builds nested HTML list fragments for a dimension tree, one level at a time, by querying the
 * OLAP<SearchValue>Dim table (and, in some modes, its AttriDim and a related dimension table) for
 * the children of a parent key under a role. Each method opens its own connection from the "HROK"
 * connection string, builds a SQL string from its arguments, binds only @FatherID and @RoleID as
 * parameters, then turns each row into an li/span whose onclick names a client handler that
 * expands or picks the node. writenodeonelevel and writenodeoneleveleditproperty share the same
 * parsing of a comma-separated filter list into keep and exclude lists; writenodeonelevelbymulti
 * takes no filter at all. The returned string is a complete <ul>...</ul> block, empty when no row
 * matches.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Text;
namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// Returns one tree level as a ul block. FilterStr is a comma list where entries marked
        /// with "!" are excluded and the others are kept. FilterType picks a filter on a column of
        /// the dimension itself (0) or on the sourcekey of a joined dimension (1). fromAttri picks
        /// whether that column is read from the main Dim table (0) or from the AttriDim table (1).
        /// getType "Leaf" writes every child, and "NoLeaf" writes only folders. ConstrLeaf is
        /// appended as raw SQL to the leaf-only part of the condition.
        /// </summary>
        private string writenodeonelevel(string RoleID, string FatherID, string SearchValue, string getType, string sqlcolumnname, string partname, string FilterType, string FilterColumn, string fromAttri, string FilterStr, string Pre, string ConstrLeaf)//写普通维度条件树结构
        {
            // Carries the value written into the fatherpath attribute of folder spans. It is set
            // per row but is never cleared between rows.
            string fatherpath = "";
            string treestr = "";
            string sourcekey = "";
            string notin = "";
            // Keeps the raw filter list, because FilterStr is overwritten with the quoted keep
            // list below and the raw form is still needed for treestr.
            string sqlconstraint = FilterStr;
            string[] filterstrarr;
            StringBuilder writehtml = new StringBuilder();

            char[] charSplitter = new char[] { char.Parse(",") };
            filterstrarr = sqlconstraint.Split(charSplitter);

            // From here on FilterStr holds only the quoted keep list. For example, "A,!B,C'D"
            // gives FilterStr = 'A','C''D' and sourcekey = 'B'.
            FilterStr = "";
            // This guard matters because "".Split still yields one empty element, which would
            // otherwise become ''. An inner empty entry, as in "A,,B", still adds '' to the list.
            if (sqlconstraint != "")
            {
                for (int i = 0; i < filterstrarr.Length; i++)
                {
                    // Replace("!", "") strips every "!" in the entry, not just a leading one.
                    // Single quotes are doubled, so each value stays inside its own SQL string
                    // literal.
                    if (filterstrarr[i].Contains("!"))
                    {
                        if (sourcekey == "")
                        {
                            sourcekey = "'" + filterstrarr[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            sourcekey += ",'" + filterstrarr[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr == "")
                        {
                            FilterStr = "'" + filterstrarr[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            FilterStr += ",'" + filterstrarr[i].Replace("'", "''") + "'";
                        }
                    }
                }
            }
            // Both values are later spliced into table and column names instead of being bound as
            // parameters, so they pass through CheckIdentifier first.
            SearchValue = CheckIdentifier(SearchValue); FilterColumn = CheckIdentifier(FilterColumn);
            //写节点//写一级节点
            SqlConnection myConnection22 = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            myConnection22.Open();
            string sql = "";//读取关键字
            string filter = "";
            // If FilterType or fromAttri is anything other than "0" or "1", sql stays empty, and
            // ExecuteReader fails on an empty command text.
            if (FilterType == "0")//并列维度过滤
            {
                if (fromAttri == "0")
                {
                    if (FilterColumn == "")
                    {
                        // With no filter column, only ConstrLeaf restricts leaves. Rows with
                        // ifleaf=0 always pass, so folders stay visible whatever the filter is.
                        filter = " and ((a.ifleaf=1 " + ConstrLeaf + ") or a.ifleaf=0)";
                    }
                    else
                    {
                        if (FilterStr != "")//保留列表
                        {
                            filter = " and " + FilterColumn + " in (" + FilterStr + ") ";
                        }
                        if (sourcekey != "")//去掉权限对应的节点
                        {
                            notin = " and " + FilterColumn + " not in (" + sourcekey + ")";
                        }
                        // Applies the keep and exclude lists and ConstrLeaf to leaf rows only,
                        // while folders pass unfiltered. For example, with FilterStr 'A' and
                        // sourcekey 'B', leaves must satisfy "col in ('A') and col not in ('B')".
                        filter = " and ((ifleaf=1 " + filter + notin + ConstrLeaf + ") or ifleaf=0)";
                    }
                    // This query uses no table aliases, so the "a." and "b." prefixes, including
                    // any inside ConstrLeaf, are stripped out of the filter.
                    filter=filter.Replace("a.", "").Replace("b.","");
                    string str="";
                    // Agent also lists rows with IfDel=1 when LeaveResonKey<>61 and ifclosekey=1.
                    // It selects FatherPath as a fourth column, which the row loop reads at index
                    // 3.
                    if (SearchValue == "Agent")
                    {
                        str = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
                        sql = "Select OLAPKey,MainDemoName,ifLeaf,FatherPath from  OLAP" + SearchValue + "Dim  where FatherKey=@FatherID and " + str + " and OLAPKey<>1 and RoleID=@RoleID " + filter + " order by showorder,MainDemoName";
                    }
                    else
                    {
                        str = " IfDel=0 ";
                        sql = "Select OLAPKey,MainDemoName,ifLeaf from  OLAP" + SearchValue + "Dim  where FatherKey=@FatherID and " + str + " and OLAPKey<>1 and RoleID=@RoleID " + filter + " order by showorder,MainDemoName";
                    }
                }
                else if (fromAttri == "1")
                {
                    if (FilterColumn == "")
                    {
                        filter = " and ((a.ifleaf=1 " + ConstrLeaf + ") or a.ifleaf=0)";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            // The filter column lives on the AttriDim table, which is joined as b
                            // on olapkey, so it gets the b. prefix.
                            filter = " and b." + FilterColumn + " in (" + FilterStr + ") ";

                        }
                        if (sourcekey != "")
                        {
                            notin = " and b." + FilterColumn + " not in (" + sourcekey + ")";
                        }
                        filter = " and ((ifleaf=1 " + filter + notin + ConstrLeaf + ") or ifleaf=0)";
                    }
                    string str = "";
                    if (SearchValue == "Agent")
                    {
                        str = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf,a.FatherPath from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey where " + str + " and a.FatherKey=@FatherID and a.olapkey<>1 and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        str = " a.IfDel=0 and b.ifdel=0 ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey where " + str + " and a.FatherKey=@FatherID and a.olapkey<>1 and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }

                }
            }
            else if (FilterType == "1")//内部父子关系维度过滤(如:需要获得维度横向相连的维度key,比如刑罚,那么就不能筛选出叶子节点)
            {
                // Here the filter targets the sourcekey of a second dimension, joined as c.
                // FilterColumn is not checked for emptiness in this branch.
                if (fromAttri == "0")
                {
                    if (FilterStr != "")
                    {
                        filter = " and c.sourcekey in (" + FilterStr + ") ";

                    }
                    if (sourcekey != "")
                    {
                        notin = " and c.sourcekey not in (" + sourcekey + ")";
                    }
                    filter = " and ((a.ifleaf=1 " + filter + notin + ConstrLeaf + ") or a.ifleaf=0)";
                    string str = "";
                    if (SearchValue == "Agent")
                    {
                        str = " (a.IfDel=0 or (a.IfDel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1)) ";
                        // The joined table name comes from the column name. FilterColumn "AreaKey"
                        // becomes "AREAKEY", then "AREA" after every "KEY" is removed, giving
                        // olapAREAdim joined on a.AreaKey=c.olapkey.
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf,a.FatherPath from OLAP" + SearchValue + "Dim as a left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on a." + FilterColumn + "=c.olapkey where " + str + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        str = " a.IfDel=0 ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on a." + FilterColumn + "=c.olapkey where " + str + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }

                }
                else if (fromAttri == "1")
                {
                    if (FilterStr != "")
                    {
                        filter = " and c.sourcekey in (" + FilterStr + ") ";

                    }
                    if (sourcekey != "")
                    {
                        notin = " and c.sourcekey not in (" + sourcekey + ")";
                    }
                    filter = " and ((a.ifleaf=1 " + filter + notin + ConstrLeaf + ") or a.ifleaf=0)";
                    string str = "";
                    if (SearchValue == "Agent")
                    {
                        str = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        // Chains both joins: b supplies the attribute column, and c is the
                        // dimension that column points to, filtered on c.sourcekey.
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf,a.FatherPath from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on b." + FilterColumn + "=c.olapkey where " + str + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        str = " a.IfDel=0 and b.ifdel=0 ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on b." + FilterColumn + "=c.olapkey where " + str + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                }
            }



            // Only the parent key and the role are bound as parameters. Everything else in the
            // statement has already been concatenated into sql.
            SqlCommand myCommand22 = new SqlCommand(sql, myConnection22);
            myCommand22.Parameters.AddWithValue("@FatherID", FatherID);
            myCommand22.Parameters.AddWithValue("@RoleID", RoleID);
            SqlDataReader myReader22 = null;
            string nodetype = "";
            myReader22 = myCommand22.ExecuteReader();
            writehtml.Append("<ul>");
            while (myReader22.Read())
            {
                // Column 2 is ifLeaf, read as a float. A value of 0 marks a folder and any other
                // value marks a file. When ifLeaf is null, nodetype keeps the value from the
                // previous row.
                if (!myReader22.IsDBNull(2))
                {
                    float isleaf = myReader22.GetFloat(2);
                    if (isleaf.ToString() == "0")
                    {
                        nodetype = "folder";
                    }
                    else
                    {
                        nodetype = "file";
                    }
                }
                // Packs seven colon-separated fields (dimension, column name, getType, FilterType,
                // FilterColumn, fromAttri, raw filter list) into the title attribute. They hold
                // the settings this level was queried with.
                treestr = SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + FilterType + ":" + FilterColumn + ":" + fromAttri + ":" + sqlconstraint;
                // Only the Agent queries select FatherPath, at index 3. Other dimensions put the
                // node name from column 1 into fatherpath.
                if (SearchValue == "Agent")//业系下递归节点需要
                {
                    if (!myReader22.IsDBNull(3))
                    {
                        fatherpath = myReader22.GetString(3).ToString();
                    }
                }
                else if (!myReader22.IsDBNull(1))
                {
                    fatherpath = myReader22.GetString(1).ToString();
                }

                // In Leaf mode every row is written. Folders get ClickshowNoleaf and carry
                // fatherpath, while files get ClickshowDim and have no fatherpath attribute.
                if (getType == "Leaf")//获得叶子节点
                {
                    //写节点
                    writehtml.Append("<li>");
                    if (nodetype == "folder")
                    {
                        // The element id is "OLAPKey" + dimension + key. For example, dimension
                        // Agent with key 42 gives OLAPKeyAgent42. Column 0 must be a bigint for
                        // GetInt64 to succeed.
                        writehtml.Append("<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader22.GetInt64(0).ToString() + "' fatherpath='" + HttpUtility.HtmlEncode(fatherpath) + "' title='" + HttpUtility.HtmlEncode(treestr) + "'  ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowNoleaf.apply(this)' class='" + nodetype + "'>" + HttpUtility.HtmlEncode(myReader22.GetString(1).ToString()) + "</span>");
                    }
                    else
                    {
                        writehtml.Append("<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader22.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(treestr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowDim.apply(this)' class='" + nodetype + "'>" + HttpUtility.HtmlEncode(myReader22.GetString(1).ToString()) + "</span>");
                    }
                    writehtml.Append("</li>");
                }
                else if (getType == "NoLeaf")
                {
                    // NoLeaf mode skips file rows entirely, so a parent whose children are all
                    // leaves produces an empty ul.
                    if (nodetype == "folder")
                    {
                        writehtml.Append("<li>");
                        writehtml.Append("<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader22.GetInt64(0).ToString() + "' fatherpath='" + HttpUtility.HtmlEncode(fatherpath) + "' title='" + HttpUtility.HtmlEncode(treestr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowNoleaf.apply(this)' class='" + nodetype + "'>" + HttpUtility.HtmlEncode(myReader22.GetString(1).ToString()) + "</span>");
                        writehtml.Append("</li>");
                    }
                }
            }
            writehtml.Append("</ul>");
            // The reader is closed before the connection. Both are closed only on this path, after
            // the loop finishes.
            myReader22.Close();
            myConnection22.Close();
            myConnection22.Dispose();
            return writehtml.ToString();
        }
        /// <summary>
        /// Same level builder as writenodeonelevel, but for the property-editing screen. It takes
        /// no Pre or ConstrLeaf, writes no fatherpath attribute, and routes clicks to the
        /// "byeditproperty" handlers. When FilterColumn is empty under FilterType 0, no filter is
        /// added at all, so every leaf is listed.
        /// </summary>
        private string writenodeoneleveleditproperty(string RoleID, string FatherID, string SearchValue, string getType, string sqlcolumnname, string FilterType, string FilterColumn, string fromAttri, string FilterStr)//写属性库维度条件树结构(主要用于编辑属性界面,因为属性库里面会有些属性不存在于事实里,不能全部筛选)
        {
            string treestr = "";
            string sourcekey = "";
            string notin = "";
            string CustomerTree = "";
            // Same parsing as in writenodeonelevel: "!" entries go to sourcekey as the exclude
            // list, and the other entries go to FilterStr as the keep list.
            string sqlconstraint = FilterStr;
            string[] filterstrarr;
            char[] charSplitter = new char[] { char.Parse(",") };
            filterstrarr = sqlconstraint.Split(charSplitter);
            FilterStr = "";
            if (sqlconstraint != "")
            {
                for (int i = 0; i < filterstrarr.Length; i++)
                {
                    if (filterstrarr[i].Contains("!"))
                    {
                        if (sourcekey == "")
                        {
                            sourcekey = "'" + filterstrarr[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                        else
                        {
                            sourcekey += ",'" + filterstrarr[i].Replace("!", "").Replace("'", "''") + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr == "")
                        {
                            FilterStr = "'" + filterstrarr[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            FilterStr += ",'" + filterstrarr[i].Replace("'", "''") + "'";
                        }
                    }
                }
            }
            SearchValue = CheckIdentifier(SearchValue); FilterColumn = CheckIdentifier(FilterColumn);
            //写节点//写一级节点
            SqlConnection myConnection22 = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            myConnection22.Open();
            string sql = "";//读取关键字
            string filter = "";
            if (FilterType == "0")//并列维度过滤
            {
                if (fromAttri == "0")//从非属性库中读取
                {
                    if (FilterColumn == "")
                    {
                        // With no column there is no leaf restriction at all here, unlike the
                        // ConstrLeaf-only filter in writenodeonelevel.
                        filter = "";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            filter = " and " + FilterColumn + " in (" + FilterStr + ") ";
                        }
                        if (sourcekey != "")
                        {
                            notin = " and " + FilterColumn + " not in (" + sourcekey + ")";
                        }
                        // Builds the same leaf-only condition as before, without ConstrLeaf. The
                        // alias stripping on the next line runs only in this branch, because the
                        // alias-free query is used when fromAttri is "0".
                        filter = " and ((ifleaf=1 " + filter + notin + ") or ifleaf=0)";
                        filter = filter.Replace("a.", "").Replace("b.", "");
                    }
                    string str = "";
                    if (SearchValue == "Agent")
                    {
                        str = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
                        // Unlike writenodeonelevel, the Agent query here does not select
                        // FatherPath, so rows always have exactly three columns.
                        sql = "Select OLAPKey,MainDemoName,ifLeaf from  OLAP" + SearchValue + "Dim  where FatherKey=@FatherID and " + str + " and OLAPKey<>1 and RoleID=@RoleID " + filter + " order by showorder,MainDemoName";
                    }
                    else//维度客户
                    {
                        str = " IfDel=0 ";
                        sql = "Select OLAPKey,MainDemoName,ifLeaf from  OLAP" + SearchValue + "Dim  where FatherKey=@FatherID and " + str + " and OLAPKey<>1 and RoleID=@RoleID " + filter + " order by showorder,MainDemoName";
                    }
                }
                else if (fromAttri == "1")//读取属性库
                {
                    if (FilterColumn == "")
                    {
                        filter = "";
                    }
                    else
                    {
                        if (FilterStr != "")
                        {
                            filter = " and b." + FilterColumn + " in (" + FilterStr + ") ";

                        }
                        if (sourcekey != "")
                        {
                            notin = " and b." + FilterColumn + " not in (" + sourcekey + ")";
                        }
                        // The b. prefix stays, because this query aliases the AttriDim table as b.
                        filter = " and ((a.ifleaf=1 " + filter + notin + ") or a.ifleaf=0)";
                    }
                    string str = "";
                    if (SearchValue == "Agent")
                    {
                        str = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey where " + str + " and a.FatherKey=@FatherID and a.olapkey<>1  and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        str = " a.IfDel=0 and b.ifdel=0 ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey where " + str + " and a.FatherKey=@FatherID and a.olapkey<>1  and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                }
            }
            else if (FilterType == "1")//内部父子关系维度过滤(如:地址经济区)
            {
                if (fromAttri == "0")
                {
                    if (FilterStr != "")
                    {
                        filter = " and c.sourcekey in (" + FilterStr + ") ";

                    }
                    if (sourcekey != "")
                    {
                        notin = " and c.sourcekey not in (" + sourcekey + ")";
                    }
                    // Even under FilterType 1, folder rows pass unfiltered and only leaves must
                    // match c.sourcekey.
                    filter = " and ((a.ifleaf=1 " + filter + notin + ") or a.ifleaf=0)";

                    string str = "";
                    if (SearchValue == "Agent")
                    {
                        str = " (a.IfDel=0 or (a.IfDel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1)) ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on a." + FilterColumn + "=c.olapkey where " + str + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        str = " a.IfDel=0 ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on a." + FilterColumn + "=c.olapkey where " + str + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }

                }
                else if (fromAttri == "1")
                {
                    if (FilterStr != "")
                    {
                        filter = " and c.sourcekey in (" + FilterStr + ") ";

                    }
                    if (sourcekey != "")
                    {
                        notin = " and c.sourcekey not in (" + sourcekey + ")";
                    }
                    filter = " and ((a.ifleaf=1 " + filter + notin + ") or a.ifleaf=0)";
                    string str = "";
                    if (SearchValue == "Agent")
                    {
                        str = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";
                        // The two joins work as in writenodeonelevel: b supplies FilterColumn, and
                        // c is the dimension it refers to.
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on b." + FilterColumn + "=c.olapkey where " + str + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                    else
                    {
                        str = " a.IfDel=0 and b.ifdel=0 ";
                        sql = "select a.olapkey,a.maindemoname,a.ifLeaf from OLAP" + SearchValue + "Dim as a left outer join OLAP" + SearchValue + "AttriDim as b on a.olapkey=b.olapkey left outer join olap" + FilterColumn.ToUpper().Replace("KEY", "") + "dim as c on b." + FilterColumn + "=c.olapkey where " + str + " and a.FatherKey=@FatherID and a.RoleID=@RoleID " + filter + " order by a.showorder,a.MainDemoName";
                    }
                }
            }
            SqlCommand myCommand22 = new SqlCommand(sql, myConnection22);
            myCommand22.Parameters.AddWithValue("@FatherID", FatherID);
            myCommand22.Parameters.AddWithValue("@RoleID", RoleID);
            SqlDataReader myReader22 = null;
            string nodetype = "";
            myReader22 = myCommand22.ExecuteReader();
            // The HTML is built by repeated string concatenation, and the result has the same
            // ul/li/span shape as writenodeonelevel.
            CustomerTree += "<ul>";
            while (myReader22.Read())
            {
                if (!myReader22.IsDBNull(2))
                {
                    float isleaf = myReader22.GetFloat(2);
                    if (isleaf.ToString() == "0")
                    {
                        nodetype = "folder";
                    }
                    else
                    {
                        nodetype = "file";
                    }
                }
                treestr = SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + FilterType + ":" + FilterColumn + ":" + fromAttri + ":" + sqlconstraint;
                // Leaf mode lists folders and files alike. The two differ only in which click
                // handler they get.
                if (getType == "Leaf")
                {
                    //写节点
                    CustomerTree += "<li>";
                    if (nodetype == "folder")
                    {
                        CustomerTree += "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader22.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(treestr) + "'  onclick='ClickshowNoleafbyeditproperty.apply(this)' class='" + nodetype + "'>" + HttpUtility.HtmlEncode(myReader22.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        CustomerTree += "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader22.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(treestr) + "'  onclick='ClickshowDimbyeditproperty.apply(this)' class='" + nodetype + "'>" + HttpUtility.HtmlEncode(myReader22.GetString(1).ToString()) + "</span>";
                    }
                    CustomerTree += "</li>";
                }
                else if (getType == "NoLeaf")
                {

                    // NoLeaf mode writes only folder rows, so leaf children produce nothing.
                    if (nodetype == "folder")
                    {
                        CustomerTree += "<li>";
                        CustomerTree += "<span style='cursor:pointer;'  id = 'OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + myReader22.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(treestr) + "'  onclick='ClickshowNoleafbyeditproperty.apply(this)' class='" + nodetype + "'>" + HttpUtility.HtmlEncode(myReader22.GetString(1).ToString()) + "</span>";
                        CustomerTree += "</li>";
                    }
                }
            }
            CustomerTree += "</ul>";
            myReader22.Close();
            myConnection22.Close();
            myConnection22.Dispose();
            return CustomerTree;
        }
        /// <summary>
        /// Lists the folder children of FatherID in a dimension for the multi-selection tree. No
        /// filter list is applied. Only Agent gets the extended IfDel rule, and every other
        /// dimension needs IfDel=0.
        /// </summary>
        private string writenodeonelevelbymulti(string RoleID, string FatherID, string SearchValue, string getType, string sqlcolumnname)//写分析放入的条件树
        {
            string CustomerTree = "";
            //写节点//写一级节点
            SqlConnection myConnection22 = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            myConnection22.Open();
            string str = "";
            if (SearchValue == "Agent")
            {
                str = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else//维度客户
            {
                str = " IfDel=0 ";
            }
            // ifLeaf='0' limits the rows to folders in SQL, so every row that comes back should
            // render as a folder.
            string sql = "Select OLAPKey,MainDemoName,ifLeaf from  OLAP" + CheckIdentifier(SearchValue) + "Dim  where FatherKey=@FatherID and " + str + " and OLAPKey<>1 and RoleID=@RoleID and ifLeaf='0' order by showorder,MainDemoName";
            SqlCommand myCommand22 = new SqlCommand(sql, myConnection22);
            myCommand22.Parameters.AddWithValue("@FatherID", FatherID);
            myCommand22.Parameters.AddWithValue("@RoleID", RoleID);
            SqlDataReader myReader22 = null;
            string nodetype = "";
            myReader22 = myCommand22.ExecuteReader();
            CustomerTree += "<ul>";
            while (myReader22.Read())
            {
                if (!myReader22.IsDBNull(2))
                {
                    float isleaf = myReader22.GetFloat(2);
                    if (isleaf.ToString() == "0")
                    {
                        nodetype = "folder";
                    }
                    else
                    {
                        nodetype = "file";
                    }
                }
                // Only getType "NoLeaf" writes rows. Any other value returns an empty "<ul></ul>".
                if (getType == "NoLeaf")
                {
                    // The li is written for every row, but a span only for folder rows, so a row
                    // read as a file leaves an empty li.
                    CustomerTree += "<li>";
                    if (nodetype == "folder")
                    {
                        // The "OLAPKeybymulti" id prefix and the three-field title (dimension,
                        // column name, getType) keep these nodes apart from the ids written by the
                        // other two builders.
                        CustomerTree += "<span style='cursor:pointer;'  id = 'OLAPKeybymulti" + HttpUtility.HtmlEncode(SearchValue) + myReader22.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + getType) + "'  onclick='ClickshowNoleafbymulti.apply(this)' class='" + nodetype + "'>" + HttpUtility.HtmlEncode(myReader22.GetString(1).ToString()) + "</span>";
                    }
                    CustomerTree += "</li>";
                }
            }
            CustomerTree += "</ul>";
            myReader22.Close();
            myConnection22.Close();
            myConnection22.Dispose();
            return CustomerTree;
        }
    }
}
