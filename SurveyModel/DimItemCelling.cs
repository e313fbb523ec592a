/*
 * Applies an edited dimension or cube record, held in a DimItemCell, to SQL Server tables.
 * SaveSingle opens a connection from the HROK connection string and, for records tagged edit,
 * hands it to Update. Update first runs duplicate checks through DLLforSatisfyWeb; on a hit it
 * writes a "-1:..." code into returnkey and stops. Otherwise it builds a SET clause from the
 * submitted property values and updates a table chosen by FromWhere, DimType and SpecialCube.
 * Complex dimensions also keep attribute history by copying and closing rows in an attribute
 * table, and some cube edits refresh a cache afterwards. Table and column names go through
 * QuoteName, and values go through parameters added by AddValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Configuration;
using DLLforSatisfyWeb;
namespace SurveyModel
{
    /// <summary>
    /// 数据实例
    /// </summary>
    public class DimItemCelling
    {
        /// <summary>
        /// Set only by Load; the save path works on the DimItemCell passed to it, not on this
        /// field.
        /// </summary>
        private DimItemCell _DimItemCell;
        /// <summary>
        ///数据加载
        /// </summary>
        public void Load()
        {
            
            _DimItemCell = new DimItemCell();
        }
        /// <summary>
        /// 保存
        /// </summary>
        public void SaveSingle(ref DimItemCell fact)
        {
            // The connection string named HROK must exist in configuration; if it is missing,
            // reading ConnectionString from the null entry throws NullReferenceException before
            // anything opens. The using block closes the connection whichever branch Update takes,
            // including its early return on a duplicate.
            using (SqlConnection cn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                // Only the edit tag leads anywhere; any other updateTag value opens and closes the
                // connection without touching data. The comparison is case-sensitive, so Edit does
                // nothing.
                if (fact.updateTag == "edit")
                {
                    Update(cn, ref fact);
                }
            }
        }
        /// <summary>
        /// Needs an already open connection, and every command it creates runs on cn with no
        /// transaction, so a failure partway through a Complex save leaves the earlier statements
        /// applied. The only field of fact it writes is returnkey, and only on a duplicate hit.
        /// </summary>
        private void Update(SqlConnection cn, ref DimItemCell fact)
        {
            // cou numbers the parameters of the SET clause being built (@v0, @v1, ...); it is
            // reset to 0 before each later clause, so numbering restarts for each command.
            int cou = 0;
            string sql = "";
            string str = "";
            string str1 = "";
            // strParams pairs each @v placeholder in str with its value; str1Params does the same
            // for the @a placeholders in str1. Both are bound through AddValues.
            Dictionary<string, string> strParams = new Dictionary<string, string>();
            Dictionary<string, string> str1Params = new Dictionary<string, string>();
            // One timestamp is taken up front, so every EditTime, EndTime, GenerateTime and
            // StartTime written by this call carries the same value; a closed attribute row's
            // EndTime therefore equals the StartTime of its copy.
            DateTime timeDate = DateTime.Now;
            // The helper is given the open connection for the duplicate checks and is released by
            // DisposeAll at the end of the method.
            DLLforSatisfyWeb.DLLforSatisfyWeb dll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            dll.cnOKcon = cn;
            
                //重复记录检验
                #region  重复记录检验
                try
                {
                    // CheckDunplicateStr is a comma-separated list of colon-separated entries, and
                    // an empty string skips checking. A null value reaches Split and throws
                    // NullReferenceException, which the catch below rewraps.
                    if (fact.CheckDunplicateStr != "")
                    {
                        string[] CheckDunplicateStrArray = fact.CheckDunplicateStr.Split(',');
                        string GetDunplicate = "0";
                        for (int i = 0; i <= CheckDunplicateStrArray.Length - 1; i++)
                        {
                            // Each entry must split into at least five parts; with fewer, indexing
                            // part 4 throws IndexOutOfRangeException, which the catch wraps.
                            // Example: entry "Name:T:NK:abc:Text" gives PropertName Name and
                            // PropertType Text.
                            string[] ChildItemArray = CheckDunplicateStrArray[i].Split(':');
                            //需要处理的属性值
                            string PropertName = ChildItemArray[0];
                            //需要处理的纬度ID
                            string PropertTitle = ChildItemArray[1];
                            //需要处理的纬度Name
                            string PropertNameKey = ChildItemArray[2];
                            //需要处理纬度类型
                            string PropertType = ChildItemArray[4]; string PKID = "";
                            // For Dim and Cube records the entry's name key is replaced by the
                            // property name, and the record's own key (OLAPKey or TableID) becomes
                            // PKID; for any other FromWhere the entry's name key is kept and PKID
                            // stays empty.
                            if (fact.FromWhere == "Dim")
                            {
                                PropertNameKey = PropertName;
                                PKID = fact.OLAPKey.ToString();
                            }
                            else if (fact.FromWhere == "Cube")
                            {
                                PropertNameKey = PropertName;
                                PKID = fact.TableID.ToString();
                            }
                            //需要检测的信息
                            string PropertValue = ChildItemArray[3]; string CheckWhere = "";

                            // A property is checked only when the submitted values contain a key
                            // equal to PropertName, and the value tested is the submitted one, not
                            // part 3 of the entry. Entries whose property was not submitted leave
                            // GetDunplicate at 0 and pass.
                            if (fact.fromDimPropertyValue != null)
                            {
                                foreach (string key in fact.fromDimPropertyValue.Keys)
                                {
                                    if (key == PropertName)
                                    {
                                        CheckWhere = fact.fromDimPropertyValue[key];
                                        // The helper's result is compared with "1" below; any
                                        // other string counts as no duplicate.
                                        GetDunplicate = dll.ifCheckDimDunplicate(PropertType, PKID, PropertNameKey, fact.RoleID, CheckWhere, PropertTitle);
                                        break;
                                    }
                                }
                            }
                            // GetDunplicate is declared outside the loop, but it can hold 1 only
                            // right after being set, because a 1 returns at once.
                            if (GetDunplicate == "1")
                            {
                                // The first duplicate stops the save before any table is touched.
                                // returnkey gets -1, the property name and part 3 of the entry;
                                // with entry "Name:T:NK:abc:Text" it becomes "-1:Name:abc".
                                fact.returnkey = "-1:" + PropertName + ":" + ChildItemArray[3];
                                return;
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the check, whether a malformed entry or a helper error, is
                    // rethrown as a plain Exception whose message holds the prefix and the full
                    // original text; the original exception type survives only as text.
                    throw new Exception("重复处理错误:" + e.ToString());
                }
                #endregion
                // Builds the SET fragment shared by the Dim and Cube branches from
                // fromDimPropertyValue. Keys {Name: "A''s", Tel: "1"} give str
                // "[Name]=@v0,[Tel]=@v1" with @v0 = "A's" and @v1 = "1". Unlike the attribute
                // clauses below, blank values here are bound as they are and are not turned into
                // null.
                if (fact.fromDimPropertyValue != null)
                {
                    foreach (string key in fact.fromDimPropertyValue.Keys)
                    {
                        if (cou == 0)
                        {
                            str = QuoteName(key) + "=@v" + cou;
                        }
                        else
                        {
                            //寄存to
                            str = str + "," + QuoteName(key) + "=@v" + cou;
                        }
                        // Doubled single quotes in the submitted value are collapsed to one before
                        // binding, so "A''s" is stored as "A's".
                        strParams.Add("@v" + cou, fact.fromDimPropertyValue[key].Replace("''", "'"));
                        cou++;
                    }
                }
                #region XXXDim
                // The table name is built from NameKey, so NameKey Agent targets [OLAPAgentDim].
                // DimType picks the branch, and any DimType other than Simple, Comon or Complex
                // updates nothing.
                if (fact.FromWhere == "Dim")
                {
                    if (fact.DimType == "Simple")
                    {
                        // With no submitted properties str is empty and no statement runs;
                        // otherwise "set EditTime=@EditTime," would end in a dangling comma.
                        if (str != "")
                        {
                            sql = "Update " + QuoteName("OLAP" + fact.NameKey + "Dim") + " set EditTime=@EditTime," + str + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            SqlCommand cmd01 = new SqlCommand(sql, cn);
                            cmd01.Parameters.Clear();
                            cmd01.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd01.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                            cmd01.Parameters.AddWithValue("@EditTime", timeDate);
                            AddValues(cmd01, strParams);
                            cmd01.ExecuteNonQuery();
                        }
                    }
                    else if (fact.DimType == "Comon")
                    {
                        // Comon runs the same update as Simple.
                        if (str != "")
                        {
                            sql = "Update " + QuoteName("OLAP" + fact.NameKey + "Dim") + " set EditTime=@EditTime," + str + " where OLAPKey=@OLAPKey  and RoleID=@RoleID";
                            SqlCommand cmd02 = new SqlCommand(sql, cn);
                            cmd02.Parameters.Clear();
                            cmd02.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd02.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                            cmd02.Parameters.AddWithValue("@EditTime", timeDate);
                            AddValues(cmd02, strParams);
                            cmd02.ExecuteNonQuery();
                        }
                    }
                    else if (fact.DimType == "Complex")
                    {
                        //拷贝
                        SqlCommand cmd03 = new SqlCommand();
                        // One command object is reused for every statement of the Complex branch.
                        // Each step replaces CommandText and clears Parameters first, so no value
                        // from the previous statement is carried into the next.
                        cmd03.Connection = cn;
                        // ifDel is compared through ToString, so only values whose text is exactly
                        // 0 or 1 take a branch; anything else leaves the Complex record untouched.
                        if (fact.ifDel.ToString() == "0")
                        {
                            // The main row is updated only when properties were submitted; the
                            // attribute history step below runs either way.
                            if (str != "")
                            {
                                sql = "Update " + QuoteName("OLAP" + fact.NameKey + "Dim") + " set EditTime=@EditTime," + str + " where OLAPKey=@OLAPKey  and RoleID=@RoleID";
                                cmd03.CommandText = sql;
                                cmd03.Parameters.Clear();
                                cmd03.Parameters.AddWithValue("@RoleID", fact.RoleID);
                                cmd03.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                                cmd03.Parameters.AddWithValue("@EditTime", timeDate);
                                AddValues(cmd03, strParams);
                                cmd03.ExecuteNonQuery();
                            }
                            //拷贝
                            sql = "select top 1 olapattrikey from " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " where OLAPKey=@OLAPKey and RoleID=@RoleID order by olapattrikey desc";
                            // The current attribute row is the one with the highest olapattrikey
                            // for this OLAPKey and RoleID.
                            cmd03.CommandText = sql;
                            cmd03.Parameters.Clear();
                            cmd03.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd03.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);

                            string olappattrikey = "";
                            // ExecuteScalar returns null when no row matches, and a DBNull key
                            // turns into an empty string. In both cases olappattrikey stays empty
                            // and no history is written.
                            object obj = cmd03.ExecuteScalar();
                            if (obj != null)
                            {
                                olappattrikey = obj.ToString();
                            }
                            if (olappattrikey != "")
                            {
                                // Copies the current row into a new one using the columns listed
                                // in attriColumnstr, and SCOPE_IDENTITY in the same batch returns
                                // the key of the new row. Example: attriColumnstr "OLAPKey,
                                // RoleID, Level" is quoted to "[OLAPKey],[RoleID],[Level]".
                                sql = "insert into  " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + "(" + QuoteColumnList(fact.attriColumnstr) + ") select " + QuoteColumnList(fact.attriColumnstr) + " from " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " where olapattrikey=@olapattrikey; select SCOPE_IDENTITY()";
                                cmd03.CommandText = sql;
                                cmd03.Parameters.Clear();
                                cmd03.Parameters.AddWithValue("@olapattrikey", olappattrikey);
                                // The copy is made before the old row is closed, so the copied
                                // columns carry the old row's values, not the closing ones set
                                // next.
                                string CopyOLAPKey = cmd03.ExecuteScalar().ToString();

                                // For NameKey Agent the closed row also loses its contract fields,
                                // and the submitted ContractName and ContractScript are kept off
                                // the new row below as well.
                                if (fact.NameKey == "Agent")
                                {
                                    sql = "Update " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " set ifDel=1,EndTime=@EndTime,ContractTime=null,ContractEndTime=null,ContractName=null where olapattrikey=@olapattrikey";
                                }
                                else
                                {
                                    sql = "Update " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " set ifDel=1,EndTime=@EndTime where olapattrikey=@olapattrikey";
                                }
                                cmd03.CommandText = sql;
                                cmd03.Parameters.Clear();
                                cmd03.Parameters.AddWithValue("@olapattrikey", olappattrikey);
                                cmd03.Parameters.AddWithValue("@EndTime", timeDate);
                                cmd03.ExecuteNonQuery();

                                str1 = "";
                                str1Params.Clear();
                                // cou restarts so the attribute clause is numbered @a0, @a1, ...
                                // independently of the main clause.
                                cou = 0;
                                #region 循环Key
                                // Builds the SET fragment for the new attribute row. A value that
                                // is empty after removing spaces is written as a literal null with
                                // no parameter, but cou still advances, so placeholders can skip
                                // numbers: {Level: "2", Area: " ", Code: "7"} gives
                                // "[Level]=@a0,[Area]=null,[Code]=@a2". Only space characters are
                                // removed, so a tab-only value is still bound. ContractName and
                                // ContractScript are skipped and do not advance cou.
                                if (fact.fromDimAttriPropertyValue != null)
                                {
                                    foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                                    {
                                        if (key != "ContractName" && key != "ContractScript")
                                        {
                                            if (cou == 0)
                                            {
                                                if (fact.fromDimAttriPropertyValue[key].Replace(" ", "") == "")
                                                {
                                                    str1 = QuoteName(key) + "=null";
                                                }
                                                else
                                                {
                                                    str1 = QuoteName(key) + "=@a" + cou;
                                                    str1Params.Add("@a" + cou, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                                                }
                                            }
                                            else
                                            {
                                                //寄存to
                                                if (fact.fromDimAttriPropertyValue[key].Replace(" ", "") == "")
                                                {
                                                    str1 = str1 + "," + QuoteName(key) + "=null";
                                                }
                                                else
                                                {
                                                    str1 = str1 + "," + QuoteName(key) + "=@a" + cou;
                                                    str1Params.Add("@a" + cou, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                                                }
                                            }
                                            cou++;
                                        }
                                    }
                                }
                                #endregion
                                // With no usable attribute values, the copy still gets its new
                                // GenerateTime and StartTime and is reopened with ifdel 0,
                                // ifLeaveKey 1 and ifEnterKey 1.
                                if (str1 == "")
                                {
                                    sql = "update  " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " set GenerateTime=@GenerateTime,StartTime=@StartTime,ifdel='0',ifLeaveKey=1,ifEnterKey='1' where olapattrikey=@olapattrikey";
                                }
                                else
                                {
                                    sql = "update  " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " set " + str1 + ",GenerateTime=@GenerateTime,StartTime=@StartTime,ifdel='0',ifLeaveKey=1,ifEnterKey='1' where olapattrikey=@olapattrikey";
                                }
                                cmd03.CommandText = sql;
                                cmd03.Parameters.Clear();
                                cmd03.Parameters.AddWithValue("@GenerateTime", timeDate);
                                cmd03.Parameters.AddWithValue("@StartTime", timeDate);
                                // The WHERE targets the new copy by the key from SCOPE_IDENTITY,
                                // not the row just closed.
                                cmd03.Parameters.AddWithValue("@olapattrikey", CopyOLAPKey);
                                AddValues(cmd03, str1Params);
                                cmd03.ExecuteNonQuery();
                            }

                        }
                        //是否删除
                        else if (fact.ifDel.ToString() == "1")
                        {
                            // Deletion marks the main row ifdel 1 and adds any submitted
                            // properties to the same statement.
                            if (str == "")
                            {
                                sql = "Update " + QuoteName("OLAP" + fact.NameKey + "Dim") + " set EditTime=@EditTime,ifdel='1' where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }
                            else
                            {
                                sql = "Update " + QuoteName("OLAP" + fact.NameKey + "Dim") + " set EditTime=@EditTime,ifdel='1'," + str + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }
                            cmd03.CommandText = sql;
                            cmd03.Parameters.Clear();
                            cmd03.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd03.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                            cmd03.Parameters.AddWithValue("@EditTime", timeDate);
                            AddValues(cmd03, strParams);
                            cmd03.ExecuteNonQuery();

                            str1 = "";
                            // str and strParams are reused for the attribute clause only after the
                            // main update has run with them. Unlike the ifDel 0 path, ContractName
                            // and ContractScript are not excluded here, and the placeholders are
                            // named @v.
                            str = "";
                            strParams.Clear();
                            cou = 0;
                            if (fact.fromDimAttriPropertyValue != null)
                            {
                                foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                                {

                                    if (cou == 0)
                                    {
                                        if (fact.fromDimAttriPropertyValue[key].Replace(" ", "") == "")
                                        {
                                            str = QuoteName(key) + "=null";
                                        }
                                        else
                                        {
                                            str = QuoteName(key) + "=@v" + cou;
                                            strParams.Add("@v" + cou, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                                        }

                                    }
                                    else
                                    {
                                        //寄存to
                                        if (fact.fromDimAttriPropertyValue[key].Replace(" ", "") == "")
                                        {
                                            str = str + "," + QuoteName(key) + "=null";
                                        }
                                        else
                                        {
                                            str = str + "," + QuoteName(key) + "=@v" + cou;
                                            strParams.Add("@v" + cou, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                                        }
                                    }
                                    cou++;
                                }
                            }

                            // No copy is made on deletion; the current attribute row is found the
                            // same way as above and is closed in place.
                            sql = "select top 1 olapattrikey from " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " where OLAPKey=@OLAPKey and RoleID=@RoleID order by olapattrikey desc";
                            cmd03.CommandText = sql;
                            cmd03.Parameters.Clear();
                            cmd03.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd03.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                            string olappattrikey = "";
                            object obj = cmd03.ExecuteScalar();
                            if (obj != null)
                            {
                                olappattrikey = obj.ToString();
                            }
                            // The current attribute row is closed, with the submitted attribute
                            // values when there are any.
                            if (olappattrikey != "")
                            {
                                if (str == "")
                                {
                                    // ifLeaveKey is set to 2 here, while the ifDel 0 path sets 1
                                    // on its new row.
                                    sql = "Update " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " set EditTime=@EditTime,ifdel=1,ifLeaveKey=2 where OLAPAttriKey=@OLAPAttriKey";
                                }
                                else
                                {
                                    sql = "Update " + QuoteName("OLAP" + fact.NameKey + "AttriDim") + " set EditTime=@EditTime,ifdel=1,ifLeaveKey=2 ," + str + " where OLAPAttriKey=@OLAPAttriKey";
                                }
                                cmd03.CommandText = sql;
                                cmd03.Parameters.Clear();
                                cmd03.Parameters.AddWithValue("@EditTime", timeDate);
                                cmd03.Parameters.AddWithValue("@OLAPAttriKey", olappattrikey);
                                AddValues(cmd03, strParams);
                                cmd03.ExecuteNonQuery();
                            }
                        }
                    }
                }
                #endregion
                #region Cube
                else if (fact.FromWhere == "Cube")
                {
                    // Cube edits run only when properties were submitted; with an empty str
                    // neither the table nor any cache is touched.
                    if (str != "")
                    {
                        // SpecialCube picks a fixed definition table for OA, OAMain and Dim. For
                        // anything else the table is NameKey with every "Cube" removed plus Bill,
                        // so NameKey SaleCube targets [SaleBill]. The row's GenerateTime receives
                        // the shared timestamp through @EditTime.
                        if (fact.SpecialCube == "OA")
                        {
                            sql = "Update CubeDefination set GenerateTime=@EditTime," + str + " where TableID=@TableID and RoleID=@RoleID";
                        }
                        else if (fact.SpecialCube == "OAMain")
                        {
                            sql = "Update OAMainCubeDefination set GenerateTime=@EditTime," + str + " where TableID=@TableID and RoleID=@RoleID";
                        }
                        else if (fact.SpecialCube == "Dim")
                        {
                            sql = "Update DimDefination set GenerateTime=@EditTime," + str + " where TableID=@TableID and RoleID=@RoleID";
                        }
                        else
                        {
                            sql = "Update " + QuoteName(fact.NameKey.Replace("Cube", "") + "Bill") + " set GenerateTime=@EditTime," + str + " where TableID=@TableID and RoleID=@RoleID";
                        }
                        SqlCommand cmd04 = new SqlCommand(sql, cn);
                        cmd04.Parameters.Clear();
                        cmd04.Parameters.AddWithValue("@RoleID", fact.RoleID);
                        cmd04.Parameters.AddWithValue("@TableID", fact.TableID);
                        cmd04.Parameters.AddWithValue("@EditTime", timeDate);
                        AddValues(cmd04, strParams);
                        cmd04.ExecuteNonQuery();

                        //成功更新数据库后更新Cache
                        if (fact.SpecialCube == "OA")
                        {
                            // Builds one cache entry keyed by the TableID text, holding TableID
                            // plus every submitted value with doubled quotes collapsed, the same
                            // values written to the table. A submitted key named TableID would
                            // repeat the first entry and make Add throw ArgumentException after
                            // the table was already updated.
                            DLLforSatisfyWeb.DLLforSatisfyWeb L = new DLLforSatisfyWeb.DLLforSatisfyWeb();
                            Dictionary<string, Dictionary<string, string>> keys = new Dictionary<string, Dictionary<string, string>>();
                            Dictionary<string, string> subkeys = new Dictionary<string, string>();
                            subkeys.Add("TableID", fact.TableID.ToString());
                            if (fact.fromDimPropertyValue != null)
                            {
                                foreach (string key in fact.fromDimPropertyValue.Keys)
                                {
                                    subkeys.Add(key, fact.fromDimPropertyValue[key].Replace("''", "'"));
                                }
                            }
                            keys.Add(fact.TableID.ToString(), subkeys);

                            L.UpdateCubeDefinationCach(keys, "TableID", "edit");

                            // The helper created for the cache refresh is released here,
                            // separately from dll.
                            L.DisposeAll();
                        }
                        else if (fact.SpecialCube == "OAMain")
                        {
                            // Builds the same cache entry as the OA case and passes it to the
                            // OAMain refresh.
                            DLLforSatisfyWeb.DLLforSatisfyWeb L = new DLLforSatisfyWeb.DLLforSatisfyWeb();
                            Dictionary<string, Dictionary<string, string>> keys = new Dictionary<string, Dictionary<string, string>>();
                            Dictionary<string, string> subkeys = new Dictionary<string, string>();
                            subkeys.Add("TableID", fact.TableID.ToString());
                            if (fact.fromDimPropertyValue != null)
                            {
                                foreach (string key in fact.fromDimPropertyValue.Keys)
                                {
                                    subkeys.Add(key, fact.fromDimPropertyValue[key].Replace("''", "'"));
                                }
                            }
                            keys.Add(fact.TableID.ToString(), subkeys);

                            L.UpdateOAMainCubeDefinationCach(keys, "TableID", "edit");

                            L.DisposeAll();
                        }
                        else if (fact.SpecialCube == "Dim")
                        {
                            // Builds the same cache entry as the OA case and passes it to the Dim
                            // definition refresh.
                            DLLforSatisfyWeb.DLLforSatisfyWeb L = new DLLforSatisfyWeb.DLLforSatisfyWeb();
                            Dictionary<string, Dictionary<string, string>> keys = new Dictionary<string, Dictionary<string, string>>();
                            Dictionary<string, string> subkeys = new Dictionary<string, string>();
                            subkeys.Add("TableID", fact.TableID.ToString());
                            if (fact.fromDimPropertyValue != null)
                            {
                                foreach (string key in fact.fromDimPropertyValue.Keys)
                                {
                                    subkeys.Add(key, fact.fromDimPropertyValue[key].Replace("''", "'"));
                                }
                            }
                            keys.Add(fact.TableID.ToString(), subkeys);

                            L.UpdateDimDefinationCach(keys, "TableID", "edit");

                            L.DisposeAll();
                        }
                    }
                }
                #endregion

                // Reached on every path that did not return early on a duplicate; releases the
                // helper that was given the connection.
                dll.DisposeAll();
        }
        /// <summary>
        /// Wraps an identifier in square brackets and doubles any closing bracket inside it, so
        /// "a]b" becomes "[a]]b]" and stays one identifier. A null name throws
        /// NullReferenceException.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
        /// <summary>
        /// Quotes each comma-separated name after trimming spaces, so "Name, Tel" becomes
        /// "[Name],[Tel]". An empty input yields "[]", and a null input throws.
        /// </summary>
        private static string QuoteColumnList(string columns)
        {
            string[] names = columns.Split(',');
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = QuoteName(names[i].Trim());
            }
            return string.Join(",", names);
        }
        /// <summary>
        /// Adds every pair as a parameter through AddWithValue, using the key as its name. The keys
        /// must match placeholders already in CommandText and must not repeat names already added
        /// to the same command.
        /// </summary>
        private static void AddValues(SqlCommand cmd, Dictionary<string, string> values)
        {
            foreach (KeyValuePair<string, string> item in values)
            {
                cmd.Parameters.AddWithValue(item.Key, item.Value);
            }
        }
    }
}
