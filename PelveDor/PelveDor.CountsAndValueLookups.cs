/*
 * Answers page requests by querying the database named by the HROK connection string and returning
 * plain strings: per-key row counts, grouped counts, pipe-joined records serialized as JSON
 * arrays, single-quoted object-literal text, comma-joined attribute values and a KPI value. Each
 * method opens its own SqlConnection, and most hand it to a new DLLforSatisfyWeb instance through
 * cnOKcon before calling its methods, such as GetChildsbyFatherID, GetValuesFromDB or GetKPIValue.
 * They then close the connection and call DisposeAll. Most table and column names pass through
 * CheckIdentifier before being concatenated into SQL, while lookup values go in as parameters.
 * Dimension tables follow the pattern OLAP{NameKey}Dim and OLAP{NameKey}AttriDim, and the queries
 * on them filter on ifdel=0.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Script.Serialization;

//维度值调取
namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        #region 按父节点找直接所有子节点
        //2014-07-15 继承LP-MIS接口
        //2014-07-17 关键看不在Olap里的，改新方法，自己写脚本处理。2014-07-24 批量服务端接口
        protected string CountCubebyFatherIDArray(string DimName, string CubeTable, string FatherKeyArray, string SelectColumn, string SelectValue)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb a = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            SqlCommand cmLP = new SqlCommand();
            cmLP.Connection = cnLP_MIS;
            // @SelectValue is added once, before the loop, and stays on the reused command for
            // every key's query; a null SelectValue becomes an empty string.
            cmLP.Parameters.AddWithValue("@SelectValue", SelectValue ?? "");
            cnLP_MIS.Open();

            string outstr = "";
            string jsonstr = "";
            // The DLLforSatisfyWeb instance is given the already opened connection before
            // GetChildsbyFatherID is called on it inside the loop.
            a.cnOKcon = cnLP_MIS;
            string FatherKey ="";

            // An empty FatherKeyArray skips the loop, so the method returns an empty string.
            if (FatherKeyArray != "")
            {
                string SQLCMD = "";
                foreach (string keyforusing in FatherKeyArray.Split(char.Parse(",")))
                {
                    FatherKey = keyforusing;
                    // Key "2" skips the child lookup, so its query gets no key filter and counts
                    // every row matching SelectValue in CubeTable.
                    if (FatherKey != "2")
                    {
                        // Single quotes are stripped from the returned child list, which is then
                        // used directly as the contents of an IN list on the {DimName}Key column.
                        jsonstr = a.GetChildsbyFatherID(DimName, FatherKey, "").Replace("'", "");
                    }
                    else
                    {
                        jsonstr = "";
                    }
                    string mainnum = "0";
                    string extrawhere = "";
                    // When no children come back the extra filter is dropped as well, so that
                    // key's count covers the whole table for SelectValue rather than zero rows.
                    if (jsonstr == "")
                    {
                        extrawhere = "";
                    }
                    else { extrawhere = "  and " + CheckIdentifier(DimName) + "Key in (" + jsonstr + ")"; }

                    SQLCMD = "SELECT count(TableID) FROM " + CheckIdentifier(CubeTable) + " where " + CheckIdentifier(SelectColumn) + "=@SelectValue and " + CheckIdentifier(SelectColumn) + "=@SelectValue " + extrawhere;
                    cmLP.CommandText = SQLCMD;
                    object outint = null;
                    // ExecuteScalar returns the first column of the first row; a null result falls
                    // back to "0".
                    outint = cmLP.ExecuteScalar();

                    if (outint == null)
                    { mainnum = "0"; }
                    else { mainnum = outint.ToString(); }

                    // Builds "key:count" pairs separated by commas in input order, e.g. keys "5,2"
                    // with counts 12 and 40 give "5:12,2:40"; a repeated key produces a repeated
                    // pair.
                    if (outstr == "")
                    {
                        outstr = FatherKey + ":" + mainnum;
                    }
                    else { outstr = outstr + "," + FatherKey + ":" + mainnum; }
                }
            }
            a.DisposeAll();

            cnLP_MIS.Close();
            cnLP_MIS.Dispose();
            return outstr;
        }
        #endregion



        #region 按父节点找直接所有子节点
        //2014-07-15 继承LP-MIS接口
        //2014-07-17 关键看不在Olap里的，改新方法，自己写脚本处理。
       protected string GetChildsbyFatherIDs(string DimName,string FatherKey)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb a = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            cnLP_MIS.Open();
            string jsonstr = "";
            a.cnOKcon = cnLP_MIS;
            // An empty FatherKey returns "2", the same value that GetCubebyDimPartCountJson turns
            // into a 1=1 condition; otherwise the child list is returned with single quotes
            // removed.
            if (FatherKey != "")
            {
                jsonstr = a.GetChildsbyFatherID(DimName, FatherKey,"").Replace("'","");
            }
            else
            {
                jsonstr = "2";
            }
            a.DisposeAll();
            cnLP_MIS.Close();
            cnLP_MIS.Dispose();
            return jsonstr;
        }
               #endregion
        #region 查询内容数量按照维度 根据父节点，加可选过滤条件来生成数量列表
        //2014-07-18 维度自己写脚本处理。
       protected string GetCubebyDimPartCountJson(string chosedimname,string DimName, string FatherKey, string TableName, string WhereCondition)
       {
           DLLforSatisfyWeb.DLLforSatisfyWeb a = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           cnLP_MIS.Open();
           string jsonstr = "";
           a.cnOKcon = cnLP_MIS;
           // As in GetChildsbyFatherIDs, an empty FatherKey yields "2", which below means no key
           // filter at all.
           if (FatherKey != "")
           {
               jsonstr = a.GetChildsbyFatherID(DimName, FatherKey, "").Replace("'", "");
           }
           else
           {
               jsonstr = "2";
           }
          
           SqlCommand cmLP = new SqlCommand();
           cmLP.Connection = cnLP_MIS;
           SqlDataReader drLP;
           // Without WhereCondition the query writes its own WHERE; with one, WhereCondition is
           // placed right after the table name and followed by " and ", so it must supply the
           // WHERE keyword itself.
           if (WhereCondition == "")
           {

               // Example: chosedimname Region, DimName Agent and children "3,4" give select
               // Region,count(*) ... where AgentKey in (3,4) group by Region, one row per distinct
               // Region.
               cmLP.CommandText = "select " + CheckIdentifier(chosedimname) + ",count(*) from  " + CheckIdentifier(TableName) + " where " + (jsonstr == "2" ? "1=1" : CheckIdentifier(DimName) + "Key in (" + jsonstr + ")")+" group by "+chosedimname;
           }
           else 
           {
               cmLP.CommandText = "select " + CheckIdentifier(chosedimname) + ",count(*) from  " + CheckIdentifier(TableName) + " "+WhereCondition+ " and " + (jsonstr == "2" ? "1=1" : CheckIdentifier(DimName) + "Key in (" + jsonstr + ")") + " group by " + chosedimname; 
           }
               // A CommandTimeout of 0 lets the grouped query run with no ADO.NET time limit.
               cmLP.CommandTimeout = 0;
           drLP = cmLP.ExecuteReader();
           string newkey = "";
           string newvalue = "";
           List<string> CountInCube = new List<string>();
           while (drLP.Read())
           {
               newkey = "";
               newvalue = "";
                // GetString requires the grouped column to be a character type; a NULL group value
                // becomes an empty key.
                if (!drLP.IsDBNull(0))
                    {
                        newkey = drLP.GetString(0);
                    }
                if (!drLP.IsDBNull(1))
                    {
                        newvalue = drLP.GetInt32(1).ToString();
                    }
               
               
               
               
               // Each entry is "value|count", e.g. "North|17", and the list is serialized as a
               // JSON array of these strings.
               CountInCube.Add(newkey+"|"+newvalue);
           }
            a.DisposeAll();
           drLP.Close();
           cnLP_MIS.Close();
           cnLP_MIS.Dispose();
          
           return new JavaScriptSerializer().Serialize(CountInCube);
       }


       /// <summary>
       /// Lists agents with no matching rows in TableName: the inner query left-joins olapagentdim
       /// to TableName on agentkey and counts matches per agent, and the outer query keeps agents
       /// with zero matches whose olapagentattridim row has ifdel=0. WhereCondition is inserted
       /// verbatim between the join and GROUP BY.
       /// </summary>
       protected string GetAgentNotinCubeJson(string TableName, string WhereCondition)
       {
           
           SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           cnLP_MIS.Open();
         
           SqlCommand cmLP = new SqlCommand();
           cmLP.Connection = cnLP_MIS;
           cmLP.CommandText = "select dev.olapkey,dev.maindemoname,dev.sourcekey,dev.fatherkeyvalue,c.positionkeyvalue,dev.email from (select a.olapkey,a.maindemoname,a.sourcekey,a.fatherkeyvalue,a.email,count(b.agentkey) as needmailnum from olapagentdim as a left join "+CheckIdentifier(TableName)+ " as b on a.olapkey=b.agentkey " + WhereCondition + " group by a.olapkey,a.maindemoname,a.sourcekey,a.fatherkeyvalue,a.email) as dev inner join olapagentattridim as c on dev.olapkey = c.olapkey where dev.needmailnum=0 and c.ifdel=0";
           cmLP.CommandTimeout = 0;
           SqlDataReader drLP= cmLP.ExecuteReader();
           string newkey = "";
           string newname = "";
           string newsourcekey = "";
           string newfatherkeyvalue = "";
           string newdirectpkeyvalue = "";
           string newemailvalue = "";

           List<string> AgentNotinCubeJson = new List<string>();
           // All six fields are reset for each row so a NULL column yields an empty field instead
           // of the previous row's value.
           while (drLP.Read())
           {
               newkey = "";
               newname = "";
               newsourcekey = "";
               newfatherkeyvalue = "";
               newdirectpkeyvalue = "";
               newemailvalue = "";
               if (!drLP.IsDBNull(0))
               {
                   // olapkey is read as a 64-bit integer; the other five columns must be character
                   // types for GetString.
                   newkey = drLP.GetInt64(0).ToString();
               }
               if (!drLP.IsDBNull(1))
               {
                   newname = drLP.GetString(1);
               }
               if (!drLP.IsDBNull(2))
               {
                   newsourcekey = drLP.GetString(2);
               }
               if (!drLP.IsDBNull(3))
               {
                   newfatherkeyvalue = drLP.GetString(3);
               }
               if (!drLP.IsDBNull(4))
               {
                   newdirectpkeyvalue = drLP.GetString(4);
               }
               if (!drLP.IsDBNull(5))
               {
                   newemailvalue = drLP.GetString(5);
               }

               // Fields are joined as
               // olapkey|maindemoname|sourcekey|fatherkeyvalue|positionkeyvalue|email, so callers
               // splitting on "|" rely on no field containing that character.
               AgentNotinCubeJson.Add(newkey + "|" + newname + "|" + newsourcekey + "|" + newfatherkeyvalue + "|" + newdirectpkeyvalue+"|"+newemailvalue);
           }
           drLP.Close();
           cnLP_MIS.Close();
           cnLP_MIS.Dispose();

           return new JavaScriptSerializer().Serialize(AgentNotinCubeJson);
       }

        #endregion

        
       #region 批量获取元素
       protected string GetManyValuesByItemSingleJson(string InputName, string InputValue, string TableName, string OutPutName, string WhereCondition, string Para)
       {
           // Each comma-separated output column is checked separately and rejoined, so KeyArray
           // below holds the checked names.
           InputName = CheckIdentifier(InputName); TableName = CheckIdentifier(TableName); OutPutName = string.Join(",", Array.ConvertAll(OutPutName.Split(','), CheckIdentifier));
           DLLforSatisfyWeb.DLLforSatisfyWeb a = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           a.cnOKcon = cnLP_MIS;


           SqlCommand cmLP = new SqlCommand();
           cmLP.Connection = cnLP_MIS;
           a.cnOKcon.Open();
           ArrayList TitleArray = new ArrayList();
           string seperate = "";
           // With an empty Para, GetValuesFromDB is called without a separator argument and
           // results are split on "|"; otherwise Para is passed along and used as the separator.
           if (Para == "")
           {
               TitleArray = a.GetValuesFromDB("", InputName, InputValue, cnLP_MIS, TableName, OutPutName, WhereCondition);
               seperate = "|";
           }
           else
           {
               TitleArray = a.GetValuesFromDB("", InputName, InputValue, cnLP_MIS, TableName, OutPutName, WhereCondition, Para);
               seperate = Para;
           }



           string[] KeyArray = OutPutName.Split(char.Parse(","));
           

           string jsonstr = "{";
           // Only the first entry of TitleArray is used; the i-th output column is paired with the
           // piece GetSubString returns for position i+1, so two columns read positions 1 and 2.
           if (TitleArray.Count > 0)
           {
               for (int i = 0; i < KeyArray.Length; i++)
                    {
                        if (jsonstr == "{")
                        {
                            // Output is a JavaScript object literal with unquoted keys and
                            // single-quoted values, e.g. {Name:'x',Email:'y'}, not strict JSON.
                            jsonstr = jsonstr + KeyArray[i].ToString() + ":'" + a.GetSubString(TitleArray[0].ToString(), seperate, i + 1) + "'";
                        }
                        else { jsonstr = jsonstr + "," + KeyArray[i].ToString() + ":'" + a.GetSubString(TitleArray[0].ToString(), seperate, i + 1) + "'"; }
                    }
           }
           a.cnOKcon.Close();
           a.cnOKcon.Dispose();
           a.DisposeAll();
           jsonstr = jsonstr + "}";
           // An empty TitleArray leaves just "{}", which is returned as an empty string.
           if (jsonstr == "{}") { jsonstr = ""; }
           return jsonstr;
       }
        
       #endregion
     

       #region 按维度编号取维度内容
       /// <summary>
       /// Reads one dimension row by OLAPKey and returns selected columns as a single-quoted object
       /// literal. TargetColumn is a comma list of "column:flag" entries; empty entries are dropped
       /// on split, so reader column i lines up with Titles[i].
       /// </summary>
       protected string GetManyValuesByDimSingleJson(string OLAPKey, string NameKey, string DimType, string TargetColumn)
       {
           string selectstr = "";
           string[] Titles = TargetColumn.Split(new char[] { char.Parse(",") }, StringSplitOptions.RemoveEmptyEntries);
           SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           SqlCommand cmLP = new SqlCommand();
           cmLP.Connection = cnLP_MIS;
           cnLP_MIS.Open();
           string SQLCMD = "";
           // Simple and Comon read only from OLAP{NameKey}Dim, and the flag part of each entry is
           // ignored.
           if (DimType == "Simple" || DimType == "Comon")
           {
               for (int i = 0; i < Titles.Length; i++)
               {
                   string[] itemArray = Titles[i].Split(char.Parse(":"));
                   if (Titles[i] != "")
                   {
                       if (selectstr == "")
                       {
                           selectstr = CheckIdentifier(itemArray[0]);
                       }
                       else { selectstr = selectstr + "," + CheckIdentifier(itemArray[0]); }
                   }
               }

               SQLCMD = "SELECT " + selectstr + " FROM OLAP" + CheckIdentifier(NameKey) + "Dim where OLAPKey=@OLAPKey";

           }


           // Complex joins the dimension table (a) with its attribute table (b); each entry needs
           // a flag after ":", and flag "1" takes the column from b while any other value takes it
           // from a, e.g. "Name:0,Position:1" selects a.Name,b.Position.
           if (DimType == "Complex")
           {
               for (int i = 0; i < Titles.Length; i++)
               {
                   string[] itemArray = Titles[i].Split(char.Parse(":"));
                   if (Titles[i] != "")
                   {
                       if (selectstr == "")
                       {
                           if (itemArray[1] == "1")
                           {
                               selectstr = "b." + CheckIdentifier(itemArray[0]);

                           }
                           else { selectstr = "a." + CheckIdentifier(itemArray[0]); }

                       }
                       else 
                       {
                           if (itemArray[1] == "1")
                           {
                               selectstr = selectstr + ",b." + CheckIdentifier(itemArray[0]);

                           }
                           else { selectstr =selectstr + ",a." + CheckIdentifier(itemArray[0]); }

                       }
                   }
               }

               // Keeps pairs where both rows are live, or where the dimension row is deleted but
               // the attribute row has ifLeaveKey=2.
               string WhereClause = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and b.ifLeaveKey=2)) ";
               SQLCMD = "SELECT " + selectstr + " FROM OLAP" + CheckIdentifier(NameKey) + "Dim as a inner join OLAP" + CheckIdentifier(NameKey) + "AttriDim as b on a.olapkey=b.olapkey where a.OLAPKey=@OLAPKey and " + WhereClause;

           }
           // If DimType matches neither branch, SQLCMD stays empty and executing it throws inside
           // the try below.
           cmLP.CommandTimeout = 0;
           string jsonstr = "{";
           string singlevalue = "";
           cmLP.CommandText = SQLCMD;
           // A null OLAPKey is sent as an empty string.
           cmLP.Parameters.AddWithValue("@OLAPKey", OLAPKey ?? "");

           try
           {
               using (SqlDataReader drLP = cmLP.ExecuteReader())
               {
                   while (drLP.Read())
                   {
                       // Values are converted with ToString and NULLs become empty strings; keys
                       // use the column names exactly as written in TargetColumn.
                       for (int i = 0; i < Titles.Length; i++)
                       {
                           singlevalue = "";
                           if (!drLP.IsDBNull(i))
                           {
                               singlevalue = drLP[i].ToString();
                           }

                           string[] itemArray = Titles[i].Split(char.Parse(":"));
                           if (jsonstr == "{")
                           {
                               jsonstr = jsonstr + itemArray[0] + ":'" + singlevalue + "'";
                           }
                           else
                           {
                               jsonstr = jsonstr + "," + itemArray[0] + ":'" + singlevalue + "'";
                           }
                       }
                       // The break stops after the first row, so if OLAPKey matches several rows
                       // only one is returned.
                       break;
                   }
               }
           }
           catch (Exception ex)
           {
               // On failure the connection is disposed and a new exception is thrown whose message
               // carries the original exception text, a "|" and the SQL text.
               cnLP_MIS.Dispose();
               throw new Exception(ex.ToString() + "|" + SQLCMD);
           }


           cnLP_MIS.Close();
           cnLP_MIS.Dispose();
           jsonstr = jsonstr + "}";
           // No row leaves "{}", which becomes an empty string.
           if (jsonstr == "{}") { jsonstr = ""; }
           return jsonstr;
       }
       #endregion


        #region  获取元素
       /// <summary>
       /// Fetches values through GetValuesFromDB and returns them as a JSON array of strings. Empty
       /// Para uses the seven-argument call, non-empty Para with empty FromWhere adds Para, and a
       /// non-empty FromWhere also passes DimType, NameKey, SearchConditionStr and SpecialCube.
       /// </summary>
       protected string GetManyValuesJson(string Prex, string InputName, string InputValue, string TableName, string OutPutName, string WhereCondition,string Para,string FromWhere,string DimType, string NameKey, string SearchConditionStr, string SpecialCube)
       {
           InputName = CheckIdentifier(InputName); TableName = CheckIdentifier(TableName); OutPutName = string.Join(",", Array.ConvertAll(OutPutName.Split(','), CheckIdentifier));
           DLLforSatisfyWeb.DLLforSatisfyWeb a = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           a.cnOKcon = cnLP_MIS;


           SqlCommand cmLP = new SqlCommand();
           cmLP.Connection = cnLP_MIS;
           a.cnOKcon.Open();
           List<string> TitleArray = new List<string>();
           System.Collections.ArrayList TitlesFromDB = new System.Collections.ArrayList();
           if (Para == "")
           {
               TitlesFromDB = a.GetValuesFromDB(Prex, InputName, InputValue, cnLP_MIS, TableName, OutPutName, WhereCondition);
           }
           else if (FromWhere == "")
           {
               TitlesFromDB = a.GetValuesFromDB(Prex, InputName, InputValue, cnLP_MIS, TableName, OutPutName, WhereCondition,Para);
           }
           else
           {
               TitlesFromDB = a.GetValuesFromDB(Prex, InputName, InputValue, cnLP_MIS, TableName, OutPutName, WhereCondition, Para, FromWhere, DimType, NameKey, SearchConditionStr, SpecialCube);
           }

           // Each ArrayList item is converted with ToString so the serializer emits strings
           // whatever the item types are.
           for (int i = 0; i < TitlesFromDB.Count; i++)
           {
                    
                    TitleArray.Add(TitlesFromDB[i].ToString());
           }
           a.cnOKcon.Close();
           a.cnOKcon.Dispose();
           a.DisposeAll();
           return new JavaScriptSerializer().Serialize(TitleArray);
       }

       protected string GetAttriValuesJson(string SearchValue, string NameKey)
       {
           DLLforSatisfyWeb.DLLforSatisfyWeb a = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           a.cnOKcon = cnLP_MIS;


           SqlCommand cmLP = new SqlCommand();
           cmLP.Connection = cnLP_MIS;
           a.cnOKcon.Open();
           string SearchContent = "";
           string jsonstr = "";
           string FatherKey = "";
           string MainDemoName = "";
           string AttriKey="1";
           string PositionKeyValue="";

           cmLP.Parameters.AddWithValue("@SearchValue", SearchValue ?? "");
           SearchContent = "SELECT FatherKey FROM OLAP" + CheckIdentifier(NameKey) + "Dim";
           SearchContent = SearchContent + " WHERE OLAPKey=@SearchValue and ifDel=0";
           cmLP.CommandText = SearchContent;
           object outeritem1 = null;
           //游标变量
           outeritem1 = cmLP.ExecuteScalar();
           // No live row for SearchValue leaves FatherKey as an empty string, which is still
           // passed as @FatherKey.
           if (outeritem1 == null)
           {
               FatherKey = "";
           }
           else
           {
               FatherKey = outeritem1.ToString();
           }

           cmLP.Parameters.AddWithValue("@FatherKey", FatherKey);
           // The father's name is taken only when the father row is live and has ifleaf=0.
           SearchContent = "SELECT MainDemoName FROM OLAP" + CheckIdentifier(NameKey) + "Dim";
           SearchContent = SearchContent + " WHERE OLAPKey=@FatherKey and ifDel=0 and ifleaf=0";
           cmLP.CommandText = SearchContent;
           object outeritem2 = null;
           //游标变量
           outeritem2 = cmLP.ExecuteScalar();
           if (outeritem2 == null)
           {
               MainDemoName = "";
           }
           else
           {
               MainDemoName = outeritem2.ToString();
           }
               

           SearchContent = "SELECT OLAPAttriKey,PositionKeyValue FROM OLAP" + CheckIdentifier(NameKey) + "AttriDim";
           SearchContent = SearchContent + " WHERE OLAPKey=@SearchValue and ifDel=0";
           cmLP.CommandText = SearchContent;

           // Every matching attribute row is read and each overwrites the previous one, so the
           // last row returned wins; with no rows AttriKey stays "1" and PositionKeyValue stays
           // empty.
           using (SqlDataReader drLP = cmLP.ExecuteReader())
           {
               while (drLP.Read())
               {
                  AttriKey = drLP.GetInt64(0).ToString();;
                  PositionKeyValue = drLP.GetString(1);
               }
               drLP.Close();
           }

           // Parts are joined with commas, so callers splitting on commas rely on the name and
           // position values containing none.
           jsonstr = AttriKey + "," + MainDemoName + "," + PositionKeyValue;
           a.cnOKcon.Close();
           a.cnOKcon.Dispose();
           a.DisposeAll();
           return jsonstr;
       }

        /// <summary>
        /// Returns "1" when another live row (OLAPKey other than ExcludeKey) in OLAP{NameKey}Dim
        /// has the same RoleID and the same SelectColumn value, otherwise "0"; e.g. a count of 3
        /// gives "1".
        /// </summary>
        protected string ifCheckDimDunplicate(string ExcludeKey, string SelectColumn, string RoleID, string SearchValue,string NameKey)
       {
           SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           SqlCommand cmLP = new SqlCommand();
           cmLP.Connection = cnLP_MIS;
           cnLP_MIS.Open();
           string SQLCMD = "";
           SQLCMD = "SELECT count(" + CheckIdentifier(SelectColumn) + ") FROM OLAP" + CheckIdentifier(NameKey) + "Dim where ifdel=0 and RoleID=@RoleID and " + CheckIdentifier(SelectColumn) + "=@SearchValue and OLAPKey<>@ExcludeKey";
           cmLP.CommandText = SQLCMD;
           cmLP.Parameters.AddWithValue("@RoleID", RoleID ?? "");
           cmLP.Parameters.AddWithValue("@SearchValue", SearchValue ?? "");
           cmLP.Parameters.AddWithValue("@ExcludeKey", ExcludeKey ?? "");
           object outeritem1 = null;
           string outnum = "0";
           //游标变量
           outeritem1 = cmLP.ExecuteScalar();
           if (outeritem1 == null)
           {
               outnum = "0";
           }
           else 
           {
               if (outeritem1.ToString() == "0")
               {
                   outnum = "0";
               }
               else
               {
                   outnum = "1";
               }
           }
           cnLP_MIS.Close();
           cnLP_MIS.Dispose();
           return outnum;
       }



       /// <summary>
       /// Returns the OLAPAttriKey of a live attribute row for SearchValue, or "1" when none
       /// exists; with several rows ExecuteScalar takes whichever comes back first.
       /// </summary>
       protected string GetAttriKeyJson(string SearchValue, string NameKey)
       {
           DLLforSatisfyWeb.DLLforSatisfyWeb a = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cnLP_MIS = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           a.cnOKcon = cnLP_MIS;


           SqlCommand cmLP = new SqlCommand();
           cmLP.Connection = cnLP_MIS;
           a.cnOKcon.Open();
           string SearchContent = "";
           string AttriKey = "";
           SearchContent = "SELECT OLAPAttriKey FROM OLAP" + CheckIdentifier(NameKey) + "AttriDim";
           SearchContent = SearchContent + " WHERE OLAPKey=@SearchValue and ifDel=0";
           cmLP.CommandText = SearchContent;
           cmLP.Parameters.AddWithValue("@SearchValue", SearchValue ?? "");

           object outeritem1 = null;
          
           //游标变量
           outeritem1 = cmLP.ExecuteScalar();
           if (outeritem1 == null)
           {
               AttriKey = "1";
           }
           else
           AttriKey = outeritem1.ToString();
           a.cnOKcon.Close();
           a.cnOKcon.Dispose();
           a.DisposeAll();
           return AttriKey;
       }







        /// <summary>
        /// Computes one KPI value for the KPI identified by SearchValue, using the options in
        /// GetKPIStr to choose the period, the agent scope, the level and extra named filters, and
        /// returns the first result row's Value as a string.
        /// </summary>
        protected string GetKPIJson(string SearchValue, string GetKPIStr)
        {

            DLLforSatisfyWeb.DLLforSatisfyWeb a = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cnOK = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            a.cnOKcon = cnOK;
            SqlCommand cmOK = new SqlCommand();
            cmOK.Connection = cnOK;

            a.cnOKcon.Open();
            string jsonstr;
            // GetKPIPrepare runs on the open connection before the KPI definition is loaded
            // through GetbaselKPI.
            a.GetKPIPrepare();
            bool ifOutterAgent=false;
            string DirectlyChildren = "";
            
            Dictionary<string, string> SpecialDict = new Dictionary<string, string>();
            DLLforSatisfyWeb.baseKPIClass myKPIInfo = new DLLforSatisfyWeb.baseKPIClass();
            myKPIInfo = a.GetbaselKPI(cnOK, SearchValue);
            string IFCompute = "";
            string RightValueInConfigStr = "";
            // When SQLFomula contains "~#", the text at position 2 from GetSubString, with CR and
            // LF removed, decides IFCompute: blank or "OK" in any case, spaces ignored, gives "",
            // anything else gives "1", which is later passed to GetChildsbyFatherID.
            if (myKPIInfo.SQLFomula.Contains("~#"))
            {
                RightValueInConfigStr = a.GetSubString(myKPIInfo.SQLFomula, "~#", 2).Replace("\r", "").Replace("\n", "");
                if (RightValueInConfigStr.Replace(" ", "").ToUpper() == "OK" || RightValueInConfigStr.Replace(" ", "") == "")
                {
                    IFCompute = "";
                }
                else
                {
                    IFCompute = "1";
                }

            }
            // GetKPIStr is a "~"-separated list of entries of the form name?x?value; only parts 0
            // and 2 are read, so each entry needs at least three parts, and names match
            // case-insensitively.
            string[] InputStrArray=GetKPIStr.Split(char.Parse("~"));
            string QuitType = "Y";
            string FatherKey = "2";
            string AimLevel = "1";
            string[] OneArray;
            ArrayList SearchFromTime = new ArrayList();
           for(int i=0;i<InputStrArray.Length;i++)
           {
               ifOutterAgent = false;
               OneArray=InputStrArray[i].Split(char.Parse("?"));
               // TIMETYPE only affects SEARCHTIME entries after it, because ChoseTime is called as
               // each SEARCHTIME is read; an unparsable date uses the current time.
               if (OneArray[0].ToUpper() == "TIMETYPE")
               {
                   QuitType = OneArray[2].ToUpper();
               }
               else if (OneArray[0].ToUpper() == "SEARCHTIME")
               {
                   DateTime tempndate;
                   if (DateTime.TryParse(OneArray[2], out tempndate))
                   {
                       a.ChoseTime(QuitType, tempndate, ref SearchFromTime);
                   }
                   else
                   {
                       a.ChoseTime(QuitType, DateTime.Now, ref SearchFromTime);
                   }
               }

               else if (OneArray[0].ToUpper() == "USER")
               {
                   // ifOutterAgent is reset at the start of every entry, so after the loop it is
                   // true only when USER is the last entry.
                   FatherKey = OneArray[2];
                   ifOutterAgent = true;
               }
               else if (OneArray[0].ToUpper() == "LEVEL")
               {
                   AimLevel = OneArray[2];
               }
               else 
               {
                   // Any other name becomes an entry in SpecialDict; a repeated name keeps its
                   // last value.
                   SpecialDict[OneArray[0]] = OneArray[2];
               }
           }


          
           string mainstr = "";
           // Scope for GetKPIValue: FatherKey "2" (the default when no USER entry is given) gives
           // "2"; LEVEL "-1" uses FatherKey alone; otherwise the Agent children returned by
           // GetChildsbyFatherID are used.
           if (FatherKey != "2")
           {
               if (AimLevel != "-1")
               {
                  
                  if (ifOutterAgent)
                  {
                      // DirectlyChildren is still empty here, so this branch stores the child list
                      // in it as well as in mainstr, and that value is handed to GetKPIValue by
                      // ref.
                      if (DirectlyChildren == "")
                      {
                          DirectlyChildren = a.GetChildsbyFatherID("Agent", FatherKey, IFCompute);
                          mainstr = DirectlyChildren;
                      }
                      else
                      { mainstr = DirectlyChildren; }
                  }
                  else
                  {
                      mainstr = a.GetChildsbyFatherID("Agent", FatherKey, IFCompute);
                  }
               }
               else
               {
                   mainstr = FatherKey;
               }
           }
           else
           {
               mainstr = "2";
           }
          
           
           // Without a SEARCHTIME entry the period is chosen from the current time using the final
           // QuitType.
           if (SearchFromTime.Count == 0)
           {
               a.ChoseTime(QuitType, DateTime.Now, ref SearchFromTime);
           }

           a.GetKPIValue(myKPIInfo, QuitType, SearchFromTime, FatherKey, AimLevel, true, ref DirectlyChildren, mainstr, "SUM", SpecialDict);

           string strValue = "";
           // Only the first result row is used; the status strings ERROR, TimeOutBound and
           // UserOutBound become an empty result.
           if (a.FactResultDt.Rows.Count > 0)
           {
               strValue = a.FactResultDt.Rows[0]["Value"].ToString();
               if (strValue == "ERROR" || strValue == "TimeOutBound" || strValue == "UserOutBound")
               {
                   strValue = "";
               }
               jsonstr = strValue;

           }
           else
           {
               jsonstr = "";
           }

           // Percent KPIs are scaled by 100 and rounded to two decimals, e.g. 0.1234 becomes
           // 12.34; a non-numeric or empty value is returned unchanged.
           if (myKPIInfo.OriginalKPIUnit == "%")
           {
               double originalValueDouble = 0;
               if (double.TryParse(jsonstr, out originalValueDouble))
               {
                   jsonstr = Math.Round(originalValueDouble * 100, 2).ToString();
               }
           }


           a.cnOKcon.Close();
           a.cnOKcon.Dispose();
           a.DisposeAll();
           return jsonstr;

       }
        #endregion    
    }
}
