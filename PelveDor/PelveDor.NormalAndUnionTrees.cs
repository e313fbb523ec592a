/*
 * Turns rows of a role's OLAP…Dim table into HTML list markup. Each method opens its own SQL
 * Server connection from the HROK connection string and runs a parameterized query filtered by
 * IfDel=0 and RoleID, ordered by showorder then MainDemoName. It then appends one <li><span> per
 * emitted row, whose onclick calls a client-side function. The table name is built from
 * SearchValue through CheckIdentifier, so SearchValue also decides which table is read. The
 * methods differ in how rows are chosen (by their own keys, by a parent key, or by a context
 * filter with include and exclude keys) and in how the span carries its context (a colon-joined
 * title or named attributes). No state is shared between the methods; each returns its markup as a
 * string and closes its connection on the normal path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DLLforSatisfyWeb;
using System.Data.SqlClient;
using System.Configuration;
using System.Data; 


namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        // 在调研中使用绑定智库lable 声明商品分析维度树开始 
        protected string GetNormalDimJsonTree4(string RoleID, string num,string SearchValue, string getType,string AgentKeystr,string sqlcolumnname)
        {
            // Produces markup for each key listed in AgentKeystr, looking every key up by its own
            // OLAPKey rather than by parent, and concatenates the results of all lookups; an empty
            // AgentKeystr or no matching rows gives an empty string.
            string mystr = "";
            SqlConnection mycn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            mycn.Open();

            // Only the table name is spliced into the text, while the key and role are bound as
            // parameters; the ifleaf=0 condition limits the result to rows whose ifLeaf is 0.
            string cmdText1 = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + CheckIdentifier(SearchValue) + "Dim  where OLAPKey=@OLAPKey and IfDel=0 and RoleID=@RoleID and ifleaf=0 order by showorder,MainDemoName";
            SqlCommand myCommand1 = new SqlCommand(cmdText1, mycn);
            SqlDataReader myReader = null;
            string filetype = "";

            // AgentKeystr is a comma list whose items use the text before the first colon as the
            // key, e.g. "15:a,22:b" looks up 15 and then 22; an item without a colon is used
            // whole.
            string[] MainDemoNameArrytmp=AgentKeystr.Split(',');
            string[] MainDemoNameArryLeaf;

            // Needed because splitting an empty string still yields one empty item, which would
            // otherwise run a lookup with an empty key.
            if (AgentKeystr != "")
            {
                for (int i=0;i< MainDemoNameArrytmp.Length;i++)
                {
                    MainDemoNameArryLeaf=MainDemoNameArrytmp[i].Split(':');

                    // The command is reused for every key, so its parameters are cleared first;
                    // adding @OLAPKey and @RoleID again without clearing would give duplicate
                    // parameter names.
                    myCommand1.Parameters.Clear();
                    myCommand1.Parameters.AddWithValue("@OLAPKey", MainDemoNameArryLeaf[0].ToString());
                    // A null RoleID is sent as an empty string, because a parameter whose value is
                    // null counts as not supplied and the query would fail.
                    myCommand1.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                    myReader = myCommand1.ExecuteReader();

                    while (myReader.Read())
                    {
                        // ifLeaf 0 marks a folder and any other value a file. When ifLeaf is null,
                        // filetype keeps the previous row's value, or stays empty on the first
                        // row; an empty value takes the file branch under Leaf and is dropped
                        // under NoLeaf.
                        if (!myReader.IsDBNull(2))
                        {
                            if (myReader.GetFloat(2).ToString() == "0")
                            {
                                filetype = "folder";
                            }
                            else
                            {
                                filetype = "file";
                            }
                        }
                        string SourceKey="";
                            if (!myReader.IsDBNull(3))
                            {
                                SourceKey = myReader.GetString(3);
                            }
                             // Leaf mode emits every row, folders bound to ClickshowNoleafbychose
                             // and other rows to ClickshowDimbychose. NoLeaf mode emits folders
                             // only. Any other getType adds nothing for the row.
                             if (getType == "Leaf")
                                 {
                                     mystr = mystr + "<li>";
                                     if (filetype == "folder")
                                     {
                                         // The id joins OLAPKey, SearchValue and the row key with
                                         // no separator, e.g. OLAPKeyGoods15. The title joins
                                         // SearchValue, sqlcolumnname, num, getType and SourceKey
                                         // with colons, e.g. Goods:col:3:Leaf: when SourceKey is
                                         // null.
                                         mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowNoleafbychose.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                                     }
                                     else
                                     {
                                         mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowDimbychose.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                                     }
                                     mystr = mystr + "</li>";
                             }
                             else if ((getType == "NoLeaf") && (filetype == "folder"))
                             {
                                 mystr = mystr + "<li>";

                                 mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowNoleafbychose.apply(this)'  class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";

                                 mystr = mystr + "</li>";
                             }
                     }
                    // Closing the reader inside the loop frees the connection for the next key's
                    // ExecuteReader on the same command.
                    myReader.Close();
                }

            }

            mycn.Close();
            mycn.Dispose();
            return mystr;
        }

        protected string GetNormalDimJsonTree3(string RoleID,string SearchValue, string getType, string FatherKey, string sqlcolumnname)
        {
            // Lists the children of one parent key, excluding OLAPKey 1, as <li> markup. Its title
            // leaves out num, so it has four colon parts instead of five, and clicks go to the
            // handlers ending in fortree.
            string mystr = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb mydll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection mycn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            mycn.Open();

            string cmdText1 = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + CheckIdentifier(SearchValue) + "Dim  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID  and ifleaf=0 order by showorder,MainDemoName";
            SqlCommand myCommand1 = new SqlCommand(cmdText1, mycn);
            SqlDataReader myReader = null;
            string filetype = ""; 

            // An empty FatherKey starts from parent 2 here and in GetNormalDimJsonTree5, whereas
            // GetNormalDimJsonTree22 starts from 0, so the variants show different first levels
            // for empty input.
            if (FatherKey == "")
            {
                FatherKey = "2";
            }

            mydll.DisposeAll();
            myCommand1.Parameters.AddWithValue("@FatherID", FatherKey);
            myCommand1.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            myReader = myCommand1.ExecuteReader();

            // Rows arrive in query order, so siblings appear by showorder and then by
            // MainDemoName.
            while (myReader.Read())
            {
                // Same folder rule as GetNormalDimJsonTree4: ifLeaf 0 gives folder, other values
                // file, and a null leaves the previous row's value in place.
                if (!myReader.IsDBNull(2))
                {
                    if (myReader.GetFloat(2).ToString() == "0")
                    {
                        filetype = "folder";
                    }
                    else
                    {
                        filetype = "file";
                    }
                }
                string SourceKey = "";
                if (!myReader.IsDBNull(3))
                {
                    SourceKey = myReader.GetString(3);
                }

                if (getType == "Leaf")
                {
                    mystr = mystr + "<li>";
                    if (filetype == "folder")
                    {
                        // Title example: SearchValue Goods, sqlcolumnname col, getType Leaf and
                        // SourceKey 9 give Goods:col:Leaf:9, with no num part between column and
                        // type.
                        mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowNoleaffortree.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowDimfortree.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    }
                    mystr = mystr + "</li>";
                }
                else if ((getType == "NoLeaf") && (filetype == "folder"))
                {
                    mystr = mystr + "<li>";
                    mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowNoleaffortree.apply(this)'  class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    mystr = mystr + "</li>";
                }
            }

            // One query is run per call, so a single reader close is enough before the connection
            // is released.
            myReader.Close();
            mycn.Close();
            mycn.Dispose();
            return mystr;
        }

        protected string GetNormalDimUnionJsonTree(string RoleID, string SearchValue, string getType,string DataType,string CurrentOrFatherKey, string ColumnName, string sendID, string sendPara,string encodedContextFilterStr,string Constr,string ConstrLeaf)//商品分析专用
        {
            // Builds markup for one or more keys in CurrentOrFatherKey, treated as parents or as
            // the rows themselves depending on DataType. All context for the click handler goes
            // into named span attributes rather than a colon-joined title.
            string mystr = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb mydll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection mycn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            mycn.Open();
            string cmdText1 = "";
            SqlCommand myCommand1 = new SqlCommand();
            myCommand1.Connection = mycn;
            // DataType chooses the lookup. FatherKey lists children, excluding OLAPKey 1;
            // CurrentKey fetches rows by their own key; any other value leaves the command text
            // empty. Constr is inserted verbatim as SQL after the fixed conditions, so it must be
            // empty or begin with a connective such as and.
            if (DataType == "FatherKey")
            {
                // In FatherKey mode an empty key list becomes 0, so the root level is listed. In
                // CurrentKey mode an empty list skips the loop and the method returns an empty
                // string.
                if (CurrentOrFatherKey == "")
                {
                    CurrentOrFatherKey ="0";
                }
                cmdText1 = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + CheckIdentifier(SearchValue) + "Dim  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID  and ifleaf=0 " + Constr + " order by showorder,MainDemoName";
                 myCommand1.CommandText = cmdText1;
            }
            else if (DataType == "CurrentKey")
            {
                 cmdText1 = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + CheckIdentifier(SearchValue) + "Dim  where OLAPKey=@OLAPKey and IfDel=0 and RoleID=@RoleID  and ifleaf=0 " + Constr + " order by showorder,MainDemoName";
                 myCommand1.CommandText = cmdText1;
            }
            SqlDataReader myReader = null;
            string filetype = "";

            mydll.DisposeAll();
            // As in GetNormalDimJsonTree4, each comma item contributes only its text before the
            // first colon, e.g. "0:x,7" queries 0 and then 7.
            string[] CurrentOrFatherKeyArrtmp = CurrentOrFatherKey.Split(',');
            string[] CurrentOrFatherKeyArr;

            if (CurrentOrFatherKey != "")
            {
                for (int i = 0; i < CurrentOrFatherKeyArrtmp.Length; i++)
                {
                    // Clearing on every pass leaves the reused command with exactly one key
                    // parameter, matching the current mode, plus @RoleID.
                    myCommand1.Parameters.Clear();
                    CurrentOrFatherKeyArr = CurrentOrFatherKeyArrtmp[i].Split(':');
                    if (DataType == "FatherKey")
                    {
                        myCommand1.Parameters.AddWithValue("@FatherID", CurrentOrFatherKeyArr[0]);
                    }
                    else if (DataType == "CurrentKey")
                    {
                        myCommand1.Parameters.AddWithValue("@OLAPKey", CurrentOrFatherKeyArr[0]);
                    }
                    myCommand1.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                   
                    myReader = myCommand1.ExecuteReader();

                    while (myReader.Read())
                    {
                        // ifLeaf 0 marks a folder and other values a file; a null ifLeaf keeps the
                        // previous row's filetype.
                        if (!myReader.IsDBNull(2))
                        {
                            if (myReader.GetFloat(2).ToString() == "0")
                            {
                                filetype = "folder";
                            }
                            else
                            {
                                filetype = "file";
                            }
                        }
                        // Each column falls back to an empty string when null; a null key gives an
                        // id ending in an underscore and an empty OLAPKey attribute.
                        string OLAPKey = "";
                        if (!myReader.IsDBNull(0))
                        {
                            OLAPKey = myReader.GetInt64(0).ToString();
                        }
                        string MainDemoName = "";
                        if (!myReader.IsDBNull(1))
                        {
                            MainDemoName = myReader.GetString(1);
                        }
                        string SourceKey = "";
                        if (!myReader.IsDBNull(3))
                        {
                            SourceKey = myReader.GetString(3);
                        }

                        if (getType == "Leaf")
                        {
                            mystr = mystr + "<li>";
                            if (filetype == "folder")
                            {
                                // The id is OLAPKey, SearchValue, an underscore, sendID, an
                                // underscore and the row key, e.g. OLAPKeyGoods_s1_15, which keeps
                                // ids distinct when rows are rendered for different sendID values.
                                // ConstrLeaf is not used in the query here and is only passed on
                                // in its attribute.
                                mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + "_" + HttpUtility.HtmlEncode(sendID) + "_" + OLAPKey + "' SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + getType + "' SourceKey='" + HttpUtility.HtmlEncode(SourceKey) + "' OLAPKey='" + OLAPKey + "' NameKey='" + SearchValue + "' ColumnName='" + HttpUtility.HtmlEncode(ColumnName) + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' ContextFilterStr='" + HttpUtility.HtmlEncode(encodedContextFilterStr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "' onclick='ClickshowNoleafbychoseUnion.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(MainDemoName) + "</span>";
                            }
                            else
                            {
                                // Non-folder rows in Leaf mode call ClickshowDimfbychoseUnion,
                                // while folder rows in either mode call
                                // ClickshowNoleafbychoseUnion.
                                mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + "_" + HttpUtility.HtmlEncode(sendID) + "_" + OLAPKey + "' SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + getType + "' SourceKey='" + HttpUtility.HtmlEncode(SourceKey) + "' OLAPKey='" + OLAPKey + "' NameKey='" + SearchValue + "' ColumnName='" + HttpUtility.HtmlEncode(ColumnName) + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' ContextFilterStr='" + HttpUtility.HtmlEncode(encodedContextFilterStr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "'  onclick='ClickshowDimfbychoseUnion.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(MainDemoName) + "</span>";
                            }
                            mystr = mystr + "</li>";
                        }
                        else if ((getType == "NoLeaf") && (filetype == "folder"))
                        {
                            mystr = mystr + "<li>";

                            mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + "_" + HttpUtility.HtmlEncode(sendID) + "_" + OLAPKey + "' SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='" + getType + "' SourceKey='" + HttpUtility.HtmlEncode(SourceKey) + "' OLAPKey='" + OLAPKey + "' NameKey='" + SearchValue + "' ColumnName='" + HttpUtility.HtmlEncode(ColumnName) + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "'  ContextFilterStr='" + HttpUtility.HtmlEncode(encodedContextFilterStr) + "' ConstrLeaf='" + HttpUtility.HtmlEncode(ConstrLeaf) + "'  onclick='ClickshowNoleafbychoseUnion.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(MainDemoName) + "</span>";

                            mystr = mystr + "</li>";
                        }
                    }
                    // The reader is closed per key so the same command can run again for the next
                    // key on this connection.
                    myReader.Close();
                }
            }

            mycn.Close();
            mycn.Dispose();
            return mystr;
        }

        protected string GetSimpleDimUnionJsonTree(string RoleID, string SearchValue, string ColumnName, string sendID, string sendPara, string encodedContextFilterStr, string Constr)//商品分析专用
        {
            // Renders a flat list of every non-deleted row for the role, optionally narrowed by
            // include and exclude key lists taken from the context filter. No parent key or ifLeaf
            // column is involved.
            string mystr = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb mydll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection mycn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            mycn.Open();
            string fullcolumnname = ""; string keyStr = "";
            // The context filter arrives URL-encoded and is split on colons after decoding. Part 1
            // names the column to filter on and part 3 holds the key list, so a non-empty value
            // needs at least four parts, e.g. a:Col:b:5,!7,9.
            string fullfullcolumnname = Server.UrlDecode(encodedContextFilterStr);
            string[] ContextFilterStrArry = fullfullcolumnname.Split(Convert.ToChar(":"));
            if (fullfullcolumnname != "")
            {
                fullcolumnname = CheckIdentifier(ContextFilterStrArry[1].ToString()); keyStr = ContextFilterStrArry[3].ToString();
            }
            string notagentkeyx = "";
            string agentkeyy = "";
            string notagentkeyy = "";
            // keyStrtmp first holds the raw key list for splitting, then is reset and reused to
            // collect the names of the include parameters.
            string keyStrtmp = keyStr;
            List<SqlParameter> keyParams = new List<SqlParameter>();

            string[] keyStrtmp1 = keyStrtmp.Split(Convert.ToChar(","));
            keyStrtmp = "";

            if (keyStr != "")
            {
                // Each item becomes a parameter named by its position, so include and exclude
                // names never collide. For 5,!7,9 this gives @Key0=5, @NotKey1=7 and @Key2=9.
                // Every ! in an item is removed from its value, and an empty item still becomes a
                // parameter with an empty value.
                for (int i = 0; i < keyStrtmp1.Length; i++)
                {
                    if (keyStrtmp1[i].Contains("!"))
                    {
                        string paramName = "@NotKey" + i;
                        keyParams.Add(new SqlParameter(paramName, keyStrtmp1[i].Replace("!", "")));
                        if (notagentkeyx == "")
                        {
                            notagentkeyx = paramName;
                        }
                        else
                        {
                            notagentkeyx = notagentkeyx + "," + paramName;
                        }

                    }
                    else
                    {
                        string paramName = "@Key" + i;
                        keyParams.Add(new SqlParameter(paramName, keyStrtmp1[i]));
                        if (keyStrtmp == "")
                        {
                            keyStrtmp = paramName;
                        }
                        else
                        {
                            keyStrtmp = keyStrtmp + "," + paramName;
                        }
                    }
                }

            }
            // Only parameter names enter the SQL text; the example yields and Col in (@Key0,@Key2)
            // and and Col not in (@NotKey1). A list of only excluded keys gives no in clause, and
            // an empty list gives neither clause.
            if (keyStrtmp != "")
            {
                agentkeyy = " and " + fullcolumnname + " in (" + keyStrtmp + ") ";
            }

            if (notagentkeyx != "")
            {
                notagentkeyy = " and " + fullcolumnname + " not in (" + notagentkeyx + ")";
            }

            string cmdText1 = "";
            // Unlike the tree queries there is no FatherKey or ifleaf condition, and Constr is
            // appended verbatim after the key filters.
            cmdText1 = "Select OLAPKey,MainDemoName,SourceKey from  OLAP" + CheckIdentifier(SearchValue) + "Dim  where IfDel=0 and RoleID=@RoleID " + agentkeyy + notagentkeyy + Constr + " order by showorder,MainDemoName";
            SqlCommand myCommand1 = new SqlCommand() ;
            myCommand1.CommandText = cmdText1;
            myCommand1.Connection = mycn;
            myCommand1.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            // These parameters must match the placeholders built into agentkeyy and notagentkeyy,
            // so the two loops' naming has to stay in step.
            myCommand1.Parameters.AddRange(keyParams.ToArray());
            SqlDataReader myReader = null;
            string filetype = "";

            mydll.DisposeAll();

            myReader = myCommand1.ExecuteReader();
            while (myReader.Read())
            {
                // Every row is rendered as a file with getType fixed to Leaf and clicks routed to
                // ClickshowSimplebychoseUnion; unlike GetNormalDimUnionJsonTree, no ConstrLeaf
                // attribute is written.
                filetype = "file";
                string OLAPKey = "";
                if (!myReader.IsDBNull(0))
                {
                    OLAPKey = myReader.GetInt64(0).ToString();
                }
                string MainDemoName = "";
                if (!myReader.IsDBNull(1))
                {
                    MainDemoName = myReader.GetString(1);
                }
                string SourceKey = "";
                if (!myReader.IsDBNull(2))
                {
                    SourceKey = myReader.GetString(2);
                }
                
                    mystr = mystr + "<li>";
                    mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + "_" + HttpUtility.HtmlEncode(sendID) + "_" + OLAPKey + "' SendID='" + HttpUtility.HtmlEncode(sendID) + "' getType='Leaf' SourceKey='" + HttpUtility.HtmlEncode(SourceKey) + "' OLAPKey='" + OLAPKey + "' NameKey='" + SearchValue + "' ColumnName='" + HttpUtility.HtmlEncode(ColumnName) + "' SendPara='" + HttpUtility.HtmlEncode(sendPara) + "' ContextFilterStr='" + HttpUtility.HtmlEncode(encodedContextFilterStr) + "' onclick='ClickshowSimplebychoseUnion.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(MainDemoName) + "</span>";
                    mystr = mystr + "</li>";
            }
            myReader.Close();
           
            mycn.Close();
            mycn.Dispose();
            return mystr;
        }

        // 在调研中使用绑定智库lable 声明商品分析维度树结束 

        // 在调研中定制维度树测试开始 
        protected string GetNormalDimJsonTree22(string RoleID, string num, string SearchValue, string getType, string FatherKey, string sqlcolumnname)
        {
            // Same child listing as GetNormalDimJsonTree3, but an empty FatherKey starts from
            // parent 0, the title keeps num as a five-part value, and clicks go to the handlers
            // ending in 2.
            string mystr = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb mydll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection mycn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            mycn.Open();

            string cmdText1 = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + CheckIdentifier(SearchValue) + "Dim  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID  and ifleaf=0 order by showorder,MainDemoName";
            SqlCommand myCommand1 = new SqlCommand(cmdText1, mycn);
            SqlDataReader myReader = null;
            string filetype = "";

            // Parent 0 is the same root default that GetNormalDimUnionJsonTree uses in FatherKey
            // mode.
            if (FatherKey == "")
            {
                FatherKey = "0";
            }

            mydll.DisposeAll();
            myCommand1.Parameters.AddWithValue("@FatherID", FatherKey);
            myCommand1.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            myReader = myCommand1.ExecuteReader();

            while (myReader.Read())
            {
                // ifLeaf 0 gives folder and any other value file; a null ifLeaf leaves the
                // previous row's filetype unchanged.
                if (!myReader.IsDBNull(2))
                {
                    if (myReader.GetFloat(2).ToString() == "0")
                    {
                        filetype = "folder";
                    }
                    else
                    {
                        filetype = "file";
                    }
                }
                string SourceKey = "";
                if (!myReader.IsDBNull(3))
                {
                    SourceKey = myReader.GetString(3);
                }

                if (getType == "Leaf")
                {
                    mystr = mystr + "<li>";
                    if (filetype == "folder")
                    {
                        // Title example: Goods, col, 3, Leaf and SourceKey 9 give
                        // Goods:col:3:Leaf:9, the same five-part layout as GetNormalDimJsonTree4.
                        mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowNoleafbychose2.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowDimbychose2.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    }
                    mystr = mystr + "</li>";
                }
                else if ((getType == "NoLeaf") && (filetype == "folder"))
                {
                    mystr = mystr + "<li>";
                    mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowNoleafbychose2.apply(this)'  class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    mystr = mystr + "</li>";
                }
            }

            // The single reader is closed before the connection so the connection is released with
            // no open result set.
            myReader.Close();
            mycn.Close();
            mycn.Dispose();
            return mystr;
        }
        // 在调研中定制维度树结束
        // 在调研中定制维度树测试开始 
        protected string GetNormalDimJsonTree5(string RoleID, string num, string SearchValue, string getType, string FatherKey, string sqlcolumnname)
        {
            // Matches GetNormalDimJsonTree22 in query and title layout, except that an empty
            // FatherKey starts from 2 and clicks go to the handlers ending in 5.
            string mystr = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb mydll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection mycn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            mycn.Open();

            string cmdText1 = "Select OLAPKey,MainDemoName,ifLeaf,SourceKey from  OLAP" + CheckIdentifier(SearchValue) + "Dim  where FatherKey=@FatherID and IfDel=0 and OLAPKey<>1 and RoleID=@RoleID  and ifleaf=0 order by showorder,MainDemoName";
            SqlCommand myCommand1 = new SqlCommand(cmdText1, mycn);
            SqlDataReader myReader = null;
            string filetype = "";

            // Parent 2 is the same default as in GetNormalDimJsonTree3, so these two start from
            // the same level for empty input.
            if (FatherKey == "")
            {
                FatherKey = "2";
            }

            mydll.DisposeAll();
            myCommand1.Parameters.AddWithValue("@FatherID", FatherKey);
            myCommand1.Parameters.AddWithValue("@RoleID", RoleID ?? "");
            myReader = myCommand1.ExecuteReader();

            while (myReader.Read())
            {
                if (!myReader.IsDBNull(2))
                {
                    if (myReader.GetFloat(2).ToString() == "0")
                    {
                        filetype = "folder";
                    }
                    else
                    {
                        filetype = "file";
                    }
                }
                string SourceKey = "";
                if (!myReader.IsDBNull(3))
                {
                    SourceKey = myReader.GetString(3);
                }

                // Leaf mode emits every row, folders to ClickshowNoleafbychose5 and others to
                // ClickshowDimbychose5; NoLeaf emits folders only; other getType values emit
                // nothing.
                if (getType == "Leaf")
                {
                    mystr = mystr + "<li>";
                    if (filetype == "folder")
                    {
                        mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowNoleafbychose5.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    }
                    else
                    {
                        mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowDimbychose5.apply(this)' class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    }
                    mystr = mystr + "</li>";
                }
                else if ((getType == "NoLeaf") && (filetype == "folder"))
                {
                    mystr = mystr + "<li>";
                    mystr = mystr + "<span style='cursor:pointer;' id ='OLAPKey" + SearchValue + myReader.GetInt64(0).ToString() + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname + ":" + num + ":" + getType + ":" + SourceKey) + "'" + " onclick='ClickshowNoleafbychose5.apply(this)'  class='" + filetype + "'>" + HttpUtility.HtmlEncode(myReader.GetString(1).ToString()) + "</span>";
                    mystr = mystr + "</li>";
                }
            }

            // One query per call, so this close and the connection close end the method's database
            // work.
            myReader.Close();
            mycn.Close();
            mycn.Dispose();
            return mystr;
        }
        // 在调研中定制维度树结束
    }

}
