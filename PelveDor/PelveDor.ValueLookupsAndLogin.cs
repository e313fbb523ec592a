/*
 * These page methods serve value lookups against the database named by the HROK connection string,
 * mostly through the DLLforSatisfyWeb helper. GetValueJson reads column definitions for the
 * requested fields from a definition table, expands them into a SELECT list, and runs it with
 * SearchValue and ifDel as parameters. It returns the first row as a JSON array of "Column~value"
 * strings. The other methods return dimension rows as JSON arrays, descendant key strings, a login
 * result string or the client address, or clear one entry of the helper's static cache. Each
 * database method opens its own connection and closes it before returning, and CheckIdentifier
 * checks names spliced into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using DLLforSatisfyWeb;
using System.Configuration;
using SurveyModel;

namespace PelveDor
{
    public partial class PelveDor : Page
    {
        /// <summary>
        /// Builds and runs one lookup query, then returns the first row as "Column~value" strings.
        /// GetValueStr is a comma-separated list of "x:Column" pairs, and only the part after each
        /// colon is used. FromWhere "Dim" reads dimension tables, using DimType Simple, Comon or
        /// Complex, while "Cube" reads a bill table joined to OAOrderFactBill. filstr is a
        /// comma-separated list of "key:x" pairs, and only the part before each colon is used.
        /// Column prefixes a. and b. are stripped in the output.
        /// </summary>
        protected string GetValueJson(string SearchValue, string FromWhere, string GetValueStr, string NameKey, string DimType, string SelectColumn, string fatherstatus,string ifDel,string DimsolutionID,string OASolutionKey,string filstr,string ifUseOAMainTable)
        {
            //Responce.write进来的是查找键，而返回这个查找键这一行对应的其他应该返回的字段的值；
            List<string> List = new List<string>();
            // The helper and cmHR share one connection, cnHR. It must be open before
            // GetValuesFromDB is called below.
            DLLforSatisfyWeb.DLLforSatisfyWeb MyDllForWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cnHR = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            MyDllForWeb.cnOKcon = cnHR;
            SqlCommand cmHR = new SqlCommand();
            cmHR.Connection = cnHR;
            MyDllForWeb.cnOKcon.Open();
            ArrayList values = new ArrayList();
            string valueStr="";string[] valueArr;
            string KeyStr = "";
            string cmStr = "";string cmStr2 = "";
            int vInt=1;
            string fitelKeyStr = "";
            // An empty FromWhere forces the complex Agent dimension and overrides whatever DimType
            // and NameKey were passed.
            if (FromWhere == "")
            {
                FromWhere = "Dim";
                DimType = "Complex";
                NameKey = "Agent";
            }
            // Both names are spliced into table and column names in the SQL text, so anything
            // outside CheckIdentifier's character set throws ArgumentException here. A null name
            // is passed through unchanged.
            NameKey = CheckIdentifier(NameKey);
            SelectColumn = CheckIdentifier(SelectColumn);
            //构建查找字段字符串；
            if (MyDllForWeb.CountSubString(GetValueStr, ",") == 0)
            {
                // With no comma there is a single "x:Column" pair. A piece without a colon makes
                // valueArr[1] throw IndexOutOfRangeException.
                valueArr = GetValueStr.Split(char.Parse(":"));
                fitelKeyStr = "'" + CheckIdentifier(valueArr[1]) + "'";
            }
            else
            {
                // The loop runs once per comma-separated piece and passes i + 1 to GetSubString.
                // For example, "a:Name,b:Code" becomes fitelKeyStr "'Name','Code'", which the
                // definition queries use as an IN list.
                for (int i = 0; i < MyDllForWeb.CountSubString(GetValueStr, ",") + 1; i++)
                {
                    if (i == 0)
                    {
                        valueArr = MyDllForWeb.GetSubString(GetValueStr, ",", i + 1).Split(char.Parse(":"));
                        fitelKeyStr = "'" + CheckIdentifier(valueArr[1]) + "'";
                    }
                    else
                    {
                        valueArr = MyDllForWeb.GetSubString(GetValueStr, ",", i + 1).Split(char.Parse(":"));
                        fitelKeyStr = fitelKeyStr + ",'" + CheckIdentifier(valueArr[1]) + "'";
                    }
                }
            }
            // Solution 0 is always included. An empty value becomes "0,1".
            if (DimsolutionID == "")
            {
                DimsolutionID = "0,1";
            }
            else
            {
                // Each piece goes through long.Parse, so a non-numeric piece throws
                // FormatException before any SQL is built. For example, "5,007" becomes "0,5,7".
                DimsolutionID = "0," + string.Join(",", DimsolutionID.Split(',').Select(s => long.Parse(s).ToString()).ToArray());
            }
            if (FromWhere == "Dim")
            {
                //取值必须得到该列的数据类型，和几何类型status,DataType;wo
                values = MyDllForWeb.GetValuesFromDB("", "NameKey", NameKey, MyDllForWeb.cnOKcon, "DimDefination", "SQLColumnName,ControlNameStr,fromAttri", "DimsolutionID in (" + DimsolutionID + ") and SQLColumnName in(" + fitelKeyStr + ")");
                // Only rows with fromAttri 0 are used. Control codes 6, 66, 2 and 12 add the
                // column plus column+"Value". Code 7 adds the column twice. Codes 8, 9, 13 and 14
                // add the column plus a literal 1. Any other code adds the column alone. For
                // example, Name with code 6 and Code with code 1 give "Name,NameValue,Code".
                if (DimType == "Simple")
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (MyDllForWeb.GetSubString(values[i].ToString(), "|", 3 ) == "0")
                        {
                            KeyStr = MyDllForWeb.GetSubString(values[i].ToString(), "|", 2);
                            valueStr = MyDllForWeb.GetSubString(values[i].ToString(), "|", 1);
                            if (KeyStr == "6" || KeyStr == "66" || KeyStr == "2" || KeyStr == "12" )
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + "," + valueStr + "Value";
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + "," + valueStr + "Value";
                                }
                                vInt = vInt + 2;
                            }
                            else if (KeyStr == "7")
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + "," + valueStr;
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + "," + valueStr;
                                }
                                vInt = vInt + 2;
                            }
                            else if (KeyStr == "8" || KeyStr == "9" || KeyStr == "13" || KeyStr == "14")
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + ",1";
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + ",1";
                                }
                                vInt = vInt + 1;
                            }
                            else
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr;
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr;
                                }
                                vInt = vInt + 1;
                            }
                        }
                    }
                    // Requested columns that have no definition row are still selected, appended
                    // after the defined ones. For example, cmStr "Name,NameValue" with request
                    // "'OLAPKey','Name'" becomes "Name,NameValue,OLAPKey,MainDemoName", because
                    // OLAPKey also brings MainDemoName.
                    string HideKeyStr = fitelKeyStr.Replace("'", "");
                    char[] char1 = { char.Parse(",") };
                    valueArr = HideKeyStr.Split(char1);
                    for (int i = 0; i < valueArr.Length; i++)
                    {
                        // Whole names are compared, so a requested column whose name is only part
                        // of one already selected (Name inside MainDemoName) is still added.
                        if (("," + cmStr + ",").Contains("," + valueArr[i] + ",") == false)
                        {
                            //如果控制字符串中没有当前的字段，则增加；
                            if (cmStr == "")
                            {
                                cmStr = valueArr[i];
                            }
                            else
                            {
                                cmStr = cmStr + "," + valueArr[i];
                            }
                            if (valueArr[i] == "OLAPKey")
                            {
                                cmStr = cmStr + ",MainDemoName";
                            }
                        }
                    }
                    // Splitting an empty filstr still gives one empty element, so the filstr != ""
                    // test is what keeps an empty "OLAPKey in (" out of the query.
                    string extstr = filstr;
                    char[] char2 = { char.Parse(",") };
                    string[] extArr = extstr.Split(char2);
                    string extfitstr = "";
                    if (filstr != "")
                    {
                        for (int i = 0; i < extArr.Length; i++)
                        {
                            string[] extKA = extArr[i].Split(char.Parse(":"));
                            extKA[0] = CheckIdentifier(extKA[0]);
                            if (extfitstr == "")
                            {
                                extfitstr = "OLAPKey in (" + extKA[0];
                            }
                            else
                            {
                                extfitstr = extfitstr + "," + extKA[0];
                            }
                        }
                    }
                    if (extfitstr != "")
                    {
                        extfitstr = " and " + extfitstr + ")";
                    }
                    // The table name is built as OLAP + NameKey + Dim, so NameKey "Agent" reads
                    // OLAPAgentDim. Only SearchValue and ifDel are bound as parameters.
                    cmStr2 = "SELECT " + cmStr + " FROM OLAP" + NameKey + "Dim";
                    cmStr2 = cmStr2 + " WHERE " + SelectColumn + " =@SearchValue and ifDel=@ifDel " + extfitstr;
                }
                else if (DimType == "Comon")
                {
                    // Columns and output are built exactly as in the Simple branch. Only the extra
                    // filter differs: each filstr key is expanded through GetChildsbyFatherID
                    // instead of being used as is.
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (MyDllForWeb.GetSubString(values[i].ToString(), "|", 3) == "0")
                        {
                            KeyStr = MyDllForWeb.GetSubString(values[i].ToString(), "|", 2);
                            valueStr = MyDllForWeb.GetSubString(values[i].ToString(), "|", 1);
                            if (KeyStr == "6" || KeyStr == "66" || KeyStr == "2" || KeyStr == "12" )
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + "," + valueStr + "Value";
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + "," + valueStr + "Value";
                                }
                                vInt = vInt + 2;
                            }
                            else if (KeyStr == "7")
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + "," + valueStr;
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + "," + valueStr;
                                }
                                vInt = vInt + 2;
                            }
                            else if (KeyStr == "8" || KeyStr == "9" || KeyStr == "13" || KeyStr == "14")
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + ",1";
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + ",1";
                                }
                                vInt = vInt + 1;
                            }
                            else
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr;
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr;
                                }
                                vInt = vInt + 1;
                            }
                        }
                    }
                    string HideKeyStr = fitelKeyStr.Replace("'", "");
                    char[] char1 = { char.Parse(",") };
                    valueArr = HideKeyStr.Split(char1);
                    for (int i = 0; i < valueArr.Length; i++)
                    {
                        if (("," + cmStr + ",").Contains("," + valueArr[i] + ",") == false)
                        {
                            //如果控制字符串中没有当前的字段，则增加；
                            if (cmStr == "")
                            {
                                cmStr = valueArr[i];
                            }
                            else
                            {
                                cmStr = cmStr + "," + valueArr[i];
                            }
                            if (valueArr[i] == "OLAPKey")
                            {
                                cmStr = cmStr + ",MainDemoName";
                            }
                        }
                    }
                    string extstr = filstr;
                    char[] char2 = { char.Parse(",") };
                    string[] extArr = extstr.Split(char2);
                    string extfitstr = "";string extitemstr = "";
                    if (filstr != "")
                    {
                        for (int i = 0; i < extArr.Length; i++)
                        {
                            string[] extKA = extArr[i].Split(char.Parse(":"));
                            extKA[0] = CheckIdentifier(extKA[0]);
                            // The helper's result goes straight into the IN list. A result of "2"
                            // is left out, and if every result is "2" no filter is added at all.
                            extitemstr = MyDllForWeb.GetChildsbyFatherID(NameKey, extKA[0], "");
                            if (extitemstr != "2")
                            {
                                if (extfitstr == "")
                                {
                                    extfitstr = "OLAPKey in (" + extitemstr;
                                }
                                else
                                {
                                    extfitstr = extfitstr + "," + extitemstr;
                                }
                            }
                        }
                    }
                    if (extfitstr != "")
                    {
                        extfitstr = " and " + extfitstr + ")";
                    }
                    // An empty fatherstatus runs the built column list. "father" replaces it with
                    // a fixed query returning OLAPKey and FatherPath under the name MainDemoName,
                    // excluding key 1 and limited to RoleID '1'. Any other value leaves cmStr2
                    // empty, and the command then fails at ExecuteReader and surfaces through the
                    // catch below.
                    if (fatherstatus == "")
                    {
                        cmStr2 = "SELECT " + cmStr + " FROM OLAP" + NameKey + "Dim";
                        cmStr2 = cmStr2 + " WHERE " + SelectColumn + " =@SearchValue and ifDel=@ifDel " + extfitstr;
                    }
                    else if (fatherstatus == "father")
                    {
                        //如果是按照父子关系查询，说明只在最末一级Key上做，所以有下面语句；
                        cmStr2 = "SELECT OLAPKey,MainDemoName=FatherPath FROM OLAP" + NameKey + "Dim as a where a.olapkey=@SearchValue and a.ifdel=@ifDel and a.OLAPKey<>1 and a.RoleID='1'";
                    }
                }
                else if (DimType == "Complex")
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        // In the complex case, fromAttri 0 columns come from the main table a and
                        // 1 from the attribute table b; both are added to cmStr with their prefix.
                        if (MyDllForWeb.GetSubString(values[i].ToString(), "|", 3) == "0")
                        {
                            KeyStr = MyDllForWeb.GetSubString(values[i].ToString(), "|", 2);
                            valueStr = "a." + MyDllForWeb.GetSubString(values[i].ToString(), "|", 1);
                        }
                        else if (MyDllForWeb.GetSubString(values[i].ToString(), "|", 3) == "1")
                        {
                            KeyStr = MyDllForWeb.GetSubString(values[i].ToString(), "|", 2);
                            valueStr = "b." + MyDllForWeb.GetSubString(values[i].ToString(), "|", 1);
                        }
                        // KeyStr and valueStr are only refreshed for fromAttri 0 or 1. This guard
                        // keeps rows with any other fromAttri from adding the previous row's
                        // column again.
                        if (MyDllForWeb.GetSubString(values[i].ToString(), "|", 3) == "0" || MyDllForWeb.GetSubString(values[i].ToString(), "|", 3) == "1")
                        {
                            if (KeyStr == "6" || KeyStr == "66" || KeyStr == "2" || KeyStr == "12" )
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + "," + valueStr + "Value";
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + "," + valueStr + "Value";
                                }
                                vInt = vInt + 2;
                            }
                            else if (KeyStr == "7")
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + "," + valueStr;
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + "," + valueStr;
                                }
                                vInt = vInt + 2;
                            }
                            else if (KeyStr == "8" || KeyStr == "9" || KeyStr == "13" || KeyStr=="14")
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr + ",1";
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr + ",1";
                                }
                                vInt = vInt + 1;
                            }
                            else
                            {
                                if (cmStr == "")
                                {
                                    cmStr = valueStr;
                                }
                                else
                                {
                                    cmStr = cmStr + "," + valueStr;
                                }
                                vInt = vInt + 1;
                            }
                        }
                    }
                    // Every entry in cmStr carries an a. or b. prefix here, so searching for "." +
                    // name + "," matches whole column names. A requested column found under
                    // neither prefix is added from the main table a.
                    string HideKeyStr = fitelKeyStr.Replace("'", "");
                    char[] char1 = { char.Parse(",") };
                    valueArr = HideKeyStr.Split(char1);
                    for (int i = 0; i < valueArr.Length; i++)
                    {
                        if ((cmStr + ",").Contains("." + valueArr[i] + ",") == false)
                        {
                            //如果控制字符串中没有当前的字段，则增加；
                            valueArr[i] = "a." + valueArr[i]; //没有定义行的字段从主表取
                            if (cmStr == "")
                            {
                                cmStr = valueArr[i];
                            }
                            else
                            {
                                cmStr = cmStr + "," + valueArr[i];
                            }
                            if (valueArr[i] == "a.OLAPKey")
                            {
                                cmStr = cmStr + ",a.MainDemoName";
                            }
                            else if (valueArr[i] == "b.OLAPKey")
                            {
                                cmStr = cmStr + ",b.MainDemoName";
                            }
                        }
                    }
                    string extstr = filstr;
                    char[] char2 = { char.Parse(",") };
                    string[] extArr = extstr.Split(char2);
                    string extfitstr = ""; string extitemstr = "";
                    if (filstr != "")
                    {
                        for (int i = 0; i < extArr.Length; i++)
                        {
                            string[] extKA = extArr[i].Split(char.Parse(":"));
                            extKA[0] = CheckIdentifier(extKA[0]);
                            extitemstr = MyDllForWeb.GetChildsbyFatherID(NameKey, extKA[0], "");
                            if (extitemstr != "2")
                            {
                                if (extfitstr == "")
                                {
                                    // The filter is qualified with a. because both joined tables
                                    // have an OLAPKey column.
                                    extfitstr = "a.OLAPKey in (" + extitemstr;
                                }
                                else
                                {
                                    extfitstr = extfitstr + "," + extitemstr;
                                }
                            }
                        }
                    }
                    if (extfitstr != "")
                    {
                        extfitstr = " and " + extfitstr + ")";
                    }
                    if (fatherstatus == "")
                    {
                        // Each main row in OLAP{NameKey}Dim is left-joined to its attribute row in
                        // OLAP{NameKey}AttriDim on OLAPKey. Both tables' IfDel must equal the same
                        // @ifDel value.
                        cmStr2 = "SELECT " + cmStr + " FROM OLAP" + NameKey + "Dim AS a LEFT OUTER JOIN OLAP"+NameKey+"AttriDim AS b ON a.OLAPKey = b.OLAPKey";
                        cmStr2 = cmStr2 + " WHERE a." + SelectColumn + " =@SearchValue AND (b.IfDel = @ifDel) " + "AND (a.IfDel = @ifDel) " + extfitstr;
                    }
                    else if (fatherstatus == "father")
                    {
                        cmStr2 = "select OLAPKey,MainDemoName=fatherpath from OLAP" + NameKey + "Dim as a where a.olapkey=@SearchValue and a.ifdel=@ifDel and a.OLAPKey<>1 and a.RoleID='1'";
                    }
                }
            }
            else if (FromWhere == "Cube")
            {
                // The definition table is chosen by ifUseOAMainTable: only the string "1" selects
                // OAMainCubeDefination.
                string TableDefStr = "";
                //是否是OA主表；
                if (ifUseOAMainTable == "1")
                {
                    TableDefStr = "OAMainCubeDefination";
                }
                else
                { 
                    TableDefStr = "CubeDefination";
                }
                // Definitions are looked up by CubeID equal to NameKey. OASolutionKey is quoted
                // with single quotes doubled, and a null becomes an empty string. Template rows
                // (istemplate other than 0) are not read.
                values = MyDllForWeb.GetValuesFromDB("", "CubeID", NameKey, MyDllForWeb.cnOKcon, TableDefStr, "SQLColumnName,ControlNameStr", "DimsolutionID in (" + DimsolutionID + ") and OASolutionKey='" + (OASolutionKey ?? "").Replace("'", "''") + "' and istemplate=0 and SQLColumnName in(" + fitelKeyStr + ")");
                // Every cube column comes from bill table a, and each one gets the same
                // control-code expansion as the dimension branches.
                for (int i = 0; i < values.Count; i++)
                {
                    //对于CubeDefination表，不用进行区分是英尺属性还是维度属性；都在一个表里
                    KeyStr = MyDllForWeb.GetSubString(values[i].ToString(), "|", 2);
                    valueStr = MyDllForWeb.GetSubString(values[i].ToString(), "|", 1);
                    if (KeyStr == "6" || KeyStr == "66" || KeyStr == "2" || KeyStr == "12" )
                    {
                        if (cmStr == "")
                        {
                            cmStr = "a." + valueStr + ",a." + valueStr + "Value";
                        }
                        else
                        {
                            cmStr = cmStr + ",a." + valueStr + ",a." + valueStr + "Value";
                        }
                        vInt = vInt + 2;
                    }
                    else if (KeyStr == "7")
                    {
                        if (cmStr == "")
                        {
                            cmStr = "a." + valueStr + ",a." + valueStr;
                        }
                        else
                        {
                            cmStr = cmStr + ",a." + valueStr + ",a." + valueStr;
                        }
                        vInt = vInt + 2;
                    }
                    else if (KeyStr == "8" || KeyStr == "9" || KeyStr == "13" || KeyStr == "14")
                    {
                        if (cmStr == "")
                        {
                            cmStr = "a." + valueStr + ",1";
                        }
                        else
                        {
                            cmStr = cmStr + ",a." + valueStr + ",1";
                        }
                        vInt = vInt + 1;
                    }
                    else
                    {
                        if (cmStr == "")
                        {
                            cmStr = "a." + valueStr;
                        }
                        else
                        {
                            cmStr = cmStr + ",a." + valueStr;
                        }
                        vInt = vInt + 1;
                    }
                }
                string HideKeyStr = fitelKeyStr.Replace("'", "");
                char[] char1 = { char.Parse(",") };
                valueArr = HideKeyStr.Split(char1);
                for (int i = 0; i < valueArr.Length; i++)
                {
                    // Requested columns without a definition are added from a, except SelectColumn
                    // itself, which is only used in the WHERE clause.
                    if ((cmStr + ",").Contains("." + valueArr[i] + ",") == false && valueArr[i]!=SelectColumn)
                    {
                        //如果控制字符串中没有当前的字段，则增加；
                        if (cmStr == "")
                        {
                            cmStr = "a." + valueArr[i];
                        }
                        else
                        {
                            cmStr = cmStr + ",a." + valueArr[i];
                        }
                    }
                }
                // b.TableID is always selected last, so the output always ends with a TableID
                // entry when a row is found.
                if (cmStr == "")
                {
                    cmStr = "b.TableID";
                }
                else
                {
                    cmStr = cmStr+",b.TableID";
                }
                // Every "Cube" in NameKey is removed before "Bill" is appended. For example,
                // "OrderCube" reads OrderBill joined to OAOrderFactBill where OAOrderNum equals
                // tableid.
                cmStr2 = "SELECT " + cmStr + " FROM " + NameKey.Replace("Cube", "") + "Bill as a inner join OAOrderFactBill as b on a.OAOrderNum=b.tableid";
                // "frommain" matches SearchValue against the bill table a. Any other fatherstatus
                // matches it against OAOrderFactBill b.
                if (fatherstatus == "frommain")//从cube的主表获取
                {
                    cmStr2 = cmStr2 + " WHERE a." + SelectColumn + " =@SearchValue";
                }
                else
                {
                    cmStr2 = cmStr2 + " WHERE b." + SelectColumn + " =@SearchValue";
                }
            }
            // cmStr2 is still empty if FromWhere, DimType or fatherstatus matched no branch, and
            // execution then throws. A null SearchValue or ifDel is sent as an empty string.
            cmHR.CommandText = cmStr2;
            cmHR.Parameters.AddWithValue("@SearchValue", SearchValue ?? "");
            cmHR.Parameters.AddWithValue("@ifDel", ifDel ?? "");
            try
            {
                // Only the first row is read: both branches below break after it. No rows gives an
                // empty list, and the method returns "[]".
                SqlDataReader reader = cmHR.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        //当前的数量只有一个，则返回简单的键值结构；
                        if (MyDllForWeb.CountSubString(cmStr, ",") == 0)
                        {
                            // With a single selected column, the row gives at most one entry.
                            // DBNull reads as an empty string, and an empty value is dropped
                            // unless the column name ends in "Key" and is not "SourceKey", in
                            // which case "~1" is emitted.
                            valueStr = "";
                            if (reader[0].ToString() != "")
                            {
                                valueStr = reader[0].ToString();
                            }
                            if (valueStr != "")
                            {
                                List.Add(cmStr.Replace("a.", "").Replace("b.", "") + "~" + valueStr);
                            }
                            else
                            {
                                if (cmStr.EndsWith("Key") && cmStr != "SourceKey")
                                {
                                    List.Add(cmStr.Replace("a.", "").Replace("b.", "") + "~" + "1");
                                }
                            }
                            break;//意味着只读取第一行；
                        }
                        else
                        {
                            // Reader column i is named by piece i + 1 of cmStr, so the order of
                            // cmStr must match the SELECT list. For example,
                            // "a.Name,a.NameValue,b.TableID" with row ("Li","3","88") gives
                            // "Name~Li", "NameValue~3" and "TableID~88". A literal 1 column gives
                            // "1~1".
                            for (int i = 0; i < MyDllForWeb.CountSubString(cmStr, ",") + 1; i++)
                            {
                                valueStr = "";
                                if (reader[i].ToString() != "")
                                {
                                    valueStr = reader[i].ToString();
                                    List.Add(MyDllForWeb.GetSubString(cmStr, ",", i + 1).Replace("a.", "").Replace("b.", "") + "~" + valueStr);
                                   
                                }
                                else
                                {
                                    // An empty value is omitted, except for columns ending in
                                    // "Key" other than SourceKey, which get the value 1.
                                    if (MyDllForWeb.GetSubString(cmStr, ",", i + 1).EndsWith("Key"))
                                    {
                                        if (MyDllForWeb.GetSubString(cmStr, ",", i + 1) != "SourceKey")
                                        {
                                            List.Add(MyDllForWeb.GetSubString(cmStr, ",", i + 1).Replace("a.", "").Replace("b.", "") + "~" + "1");
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
                // Closing happens only on the success path. The catch below handles cleanup after
                // a failure.
                reader.Close();
                cnHR.Close();
                cnHR.Dispose();
                MyDllForWeb.DisposeAll();
            }
            catch (Exception ex)
            {
                // The generated SQL is prepended to the message so the failing statement can be
                // seen. Closing the connection also closes an open reader.
                cnHR.Dispose();
                // Whatever the original exception type, it is rethrown as a plain Exception whose
                // message holds the SQL text followed by ex.ToString().
                throw new Exception(cmStr2 + "|" + ex.ToString());
            }
            //返回JSON
            System.Web.Script.Serialization.JavaScriptSerializer js1 = new System.Web.Script.Serialization.JavaScriptSerializer();
            // JavaScriptSerializer turns the list into a JSON array of strings.
            return js1.Serialize(List);
        }
        /// <summary>
        /// 获得维度的JSON
        /// </summary>
        /// <param name="RoleID"></param>
        /// <param name="SearchValue"></param>
        /// <param name="OLAPKey"></param>
        /// <returns></returns>

        protected string GetChildSingleDimJson(string RoleID, string SearchValue, string OLAPKey)
        {
            // Returns the rows of dimension SearchValue's table whose OLAPKey matches, each as the
            // helper's row string in a JSON array.
            List<string> List = new List<string>();
            DLLforSatisfyWeb.DLLforSatisfyWeb MyDllForWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cnHR = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            MyDllForWeb.cnOKcon = cnHR;
            MyDllForWeb.cnOKcon.Open();
            ArrayList values = new ArrayList();
            // SearchValue must pass CheckIdentifier because it forms the table name
            // OLAP{SearchValue}Dim. RoleID is quoted with single quotes doubled, and only rows
            // with ifDel=0 are read.
            values=MyDllForWeb.GetValuesFromDB("", "OLAPKey", OLAPKey, MyDllForWeb.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName,SourceKey,Script,FastCode,TagValue", "ifDel=0 and RoleID='"+(RoleID ?? "").Replace("'", "''")+"'");
            for (int i = 0; i < values.Count;i++ )
            {
                List.Add(values[i].ToString());
            }
            MyDllForWeb.cnOKcon.Close();
            MyDllForWeb.cnOKcon.Dispose();
            MyDllForWeb.DisposeAll();
            //返回JSON
            System.Web.Script.Serialization.JavaScriptSerializer js1 = new System.Web.Script.Serialization.JavaScriptSerializer();
            return js1.Serialize(List);
        }
        /// <summary>
        /// Returns the descendant key string from GetChildsbyFatherID with all single quotes
        /// removed. An empty FatherKey returns "" without querying, but the connection is still
        /// opened and closed.
        /// </summary>
        protected string GetDimStr(string Namekey,string FatherKey)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb MyDllForWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cnHR = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            cnHR.Open();
            string resultStr = "";
            MyDllForWeb.cnOKcon = cnHR;
            if (FatherKey != "")
            {
                //取得子孙关键码
                resultStr = MyDllForWeb.GetChildsbyFatherID(Namekey, FatherKey, "").Replace("'", "");
            }
            MyDllForWeb.DisposeAll();
            cnHR.Close();
            cnHR.Dispose();
            return resultStr;
        }
        /// <summary>
        /// Same steps as GetDimStr, except that it calls GetChildsbyFatherIDNoLeaf, so the two
        /// methods differ only in which helper they call.
        /// </summary>
        protected string GetStrucStr(string Namekey, string FatherKey)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb MyDllForWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cnHR = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            cnHR.Open();
            string resultStr = "";
            MyDllForWeb.cnOKcon = cnHR;
            if (FatherKey != "")
            {
                //取得子孙关键码
                resultStr = MyDllForWeb.GetChildsbyFatherIDNoLeaf(Namekey, FatherKey, "").Replace("'", "");
            }
            MyDllForWeb.DisposeAll();
            cnHR.Close();
            cnHR.Dispose();
            return resultStr;
        }
        /// <summary>
        /// 获取简单维度的JSON;
        /// </summary>
        /// <param name="RoleID"></param>
        /// <param name="SearchValue"></param>
        /// <returns></returns>
        protected string GetSimpleDimJson(string RoleID,string SearchValue)
        {
            // Returns OLAPKey and MainDemoName for every row of OLAP{SearchValue}Dim passed to the
            // helper with ifDel "0" and the given RoleID, leaving out key 1.
            List<string> List = new List<string>();
            DLLforSatisfyWeb.DLLforSatisfyWeb MyDllForWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cnHR = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            MyDllForWeb.cnOKcon = cnHR;
            MyDllForWeb.cnOKcon.Open();
            ArrayList values = new ArrayList();
             // SearchValue is checked by CheckIdentifier because it forms the table name. RoleID
             // is quoted with single quotes doubled, and a null becomes an empty string.
             values = MyDllForWeb.GetValuesFromDB("", "ifDel", "0", MyDllForWeb.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName", "OLAPKey<>1 and RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");
             for (int i = 0; i < values.Count; i++)
            {
                List.Add(values[i].ToString());
            }
            MyDllForWeb.cnOKcon.Close();
            MyDllForWeb.cnOKcon.Dispose();
            MyDllForWeb.DisposeAll();
            //返回JSON
            System.Web.Script.Serialization.JavaScriptSerializer js1 = new System.Web.Script.Serialization.JavaScriptSerializer();
            return js1.Serialize(List);
        }
        /// <summary>
        /// 获取登录系统
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="sourcekey"></param>
        /// <returns></returns>
        protected string GetEnterSys(string username,string password,string sourcekey)
        {
            // Returns "dunplicate:" plus the source key string, a "^"-joined user record, or
            // "error".
            string resultStr = "";
            // The User constructor is given "1" as its first argument, and the results are read
            // from the flags and fields it sets.
            User curUser = new User("1", username, password,sourcekey);
            // The duplicate check comes first, so a duplicated login returns its source keys even
            // when IsValid is also set.
            if (curUser.Dunplicated == true)
            {
                return "dunplicate:"+curUser.sourcekeystr;
            }
            if (curUser.IsValid == true)
            {
                // The order is Name^RoleStr^ManyValue^photo^ID. A caller splitting on "^" depends
                // on this order and on no field containing "^".
                resultStr = curUser.Name + "^" + curUser.RoleStr+ "^"+curUser.ManyValue +"^"+curUser.photo+"^"+curUser.ID.ToString();
            }
            else
            {
                return "error";
            }
            return resultStr;
        }
        protected string GetLocalAddr()
        {
            string ipAddress = "";
            // Reads the REMOTE_ADDR server variable, the address of the requesting client as seen
            // by the server.
            ipAddress = this.Request.ServerVariables.Get("Remote_Addr").ToString();
            return ipAddress;
        }
        protected string ClearDemicCach(string key)
        {
            // DemicArray is a static member, so removing a key clears it for every request in the
            // application. A missing key is ignored, and the method always returns "".
            if (DLLforSatisfyWeb.DLLforSatisfyWeb.DemicArray.ContainsKey(key))
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb.DemicArray.Remove(key);
            }
            return "";
        }
        /// <summary>
        /// Accepts letters and digits (Unicode included) plus _ . @ $ #, and returns the name
        /// unchanged. For example, "OLAPKey" passes while "Name;x" throws ArgumentException. An
        /// empty string passes, and so does null.
        /// </summary>
        private static string CheckIdentifier(string name)
        {
            if (name != null && !name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '@' || c == '$' || c == '#'))
            {
                throw new ArgumentException("Invalid name: " + name);
            }
            return name;
        }
    }
}
