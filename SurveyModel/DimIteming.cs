/*
 * Writes one DimItem to SQL Server according to its updateTag: adding, editing, soft-deleting,
 * hard-deleting or restoring a row in OLAP<NameKey>Dim (plus OLAP<NameKey>AttriDim for Complex
 * dims), or in a Bill table named from the cube. SaveSingle picks the operation. Insert, Update,
 * Delete and RealDelete load the item's ETL task list once, keep it on the DimItem, and call an
 * external ETLData assembly for each task that matches their operation. Most paths then clear or
 * patch static caches on DLLforSatisfyWeb for the affected NameKey. Field values go in as numbered
 * parameters from AddFieldParameter, with column names bracketed by QuoteColumn. The caller
 * supplies an open SqlConnection, and nothing here opens or closes it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace SurveyModel
{
    /// <summary>
    /// Every save method works on the DimItem passed by ref and on the connection passed with it.
    /// Results go back to the caller through fields on that DimItem: OLAPKey, TableID, returnkey,
    /// updateTag and the cached ETL arrays. One instance can therefore serve any number of items in
    /// sequence.
    /// </summary>
    public class DimIteming
    {
        private DimItem _DimItem;

        public DimIteming()
        {
        }
        public void Load()
        {
            _DimItem = new DimItem();
        }
        /// <summary>
        /// Dispatches on fact.updateTag, compared case-sensitively. Any other value, including
        /// null, matches no branch and nothing happens. Each helper receives fact by ref and writes
        /// its results back onto it. Callers read returnkey afterwards to learn whether an insert
        /// or update was refused by a duplicate check.
        /// </summary>
        public void SaveSingle(SqlConnection cn, ref DimItem fact)
        {
            if (fact.updateTag == "add")
            {
                // After Insert the tag becomes "edit", so a second SaveSingle on the same item
                // updates the new row instead of inserting another one. The flip happens even when
                // Insert stopped early on a duplicate check or wrote nothing, because returnkey is
                // not consulted here.
                Insert(cn, ref fact);
                fact.updateTag = "edit";
            }
            else if (fact.updateTag == "edit")
            {

                Update(cn, ref fact);
            }
            else if (fact.updateTag == "del")
            {
                // Soft deletion is skipped for an Agent item whose OLAPKey text is 975 or 475. The
                // key is compared as a string after ToString, so the long value 975 matches "975".
                // No error or returnkey is set; the method simply returns.
                if ((fact.OLAPKey.ToString() == "975" || fact.OLAPKey.ToString() == "475") && fact.NameKey == "Agent")
                {
                    return;
                }
                Delete(cn, ref fact);
            }
            else if (fact.updateTag == "realdel")
            {
                // The same two Agent keys are protected from hard deletion exactly as from soft
                // deletion above. Other NameKeys with those keys are deleted normally.
                if ((fact.OLAPKey.ToString() == "975" || fact.OLAPKey.ToString() == "475") && fact.NameKey == "Agent")
                {
                    return;
                }
                RealDelete(cn, ref fact);
            }
            else if (fact.updateTag == "recoverdel")
            {
                // Restoring has no protected-key guard. RecoverDelete only acts on Dim items; a
                // Cube item passes through without any SQL.
                RecoverDelete(cn, ref fact);
            }
            else if (fact.updateTag == "cubeaddedit")
            {
                // "cubeaddedit" is an upsert keyed by RoleID and ifexistcheckStr. ifExist copies
                // the found TableID onto fact, and Update's Cube branch then uses that TableID in
                // its WHERE clause, so the lookup must run first.
                bool ifex = ifExist(cn, ref fact);
                if (ifex)
                {
                    Update(cn, ref fact);
                }
                else if (fact.onlyedit == "")
                {
                    Insert(cn, ref fact);
                    fact.updateTag = "edit";
                }
            }
        }
        private bool ifExist(SqlConnection cn, ref DimItem fact)
        {
            string tableIDStr = "";
            if (fact.ifexistcheckStr != "")
            {
                tableIDStr = "select tableid from " + fact.CubeID.Replace("Cube", "") + "Bill where RoleID=@RoleID and " + fact.ifexistcheckStr;
            }
            else
            {
                tableIDStr = "select tableid from " + fact.CubeID.Replace("Cube", "") + "Bill where RoleID=@RoleID";
            }
            SqlCommand cmdtable = new SqlCommand(tableIDStr, cn);
            // A null RoleID is bound as an empty string. AddWithValue with a null value would
            // leave @RoleID unsupplied, and the query would fail.
            cmdtable.Parameters.AddWithValue("@RoleID", fact.RoleID ?? "");
            try
            {
                object ds = cmdtable.ExecuteScalar();
                // ExecuteScalar gives null when no row matches. A row whose tableid is NULL
                // instead yields DBNull, whose text is empty, so long.Parse throws and the catch
                // below rethrows.
                if (ds == null)
                {
                    return false;
                }
                fact.TableID = long.Parse(ds.ToString());


                return true;
            }
            catch (Exception ex)
            {
                // The rethrown message carries the original exception text and the query after a
                // '|', so the failing SQL is visible in logs. The original exception survives only
                // as text, not as InnerException.
                throw new Exception(ex.ToString() + "|" + tableIDStr);
            }
        }
        /// <summary>
        /// Reverses a soft delete for Dim items. It clears ifDel and EndTime on the Dim row. For
        /// Complex dims it then revives only the newest deleted attribute row, meaning the highest
        /// OLAPAttriKey with ifDel=1, and sets its ifLeaveKey to '1'. Afterwards the per-NameKey
        /// leaf caches are emptied, and for Agent the agent cache is patched when ifeditCach is
        /// "1". Cube items skip every step and only reach DisposeAll.
        /// </summary>
        private void RecoverDelete(SqlConnection cn, ref DimItem fact)
        {
            // The helper is created before the FromWhere test, so it exists on every path and is
            // disposed at the end even when nothing was written.
            DLLforSatisfyWeb.DLLforSatisfyWeb dll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            string sql = "";
            if (fact.FromWhere == "Dim")
            {

                sql = "Update OLAP" + fact.NameKey + "Dim set ifDel=0,EndTime=@EndTime where OLAPKey=@OLAPKey and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                // EndTime is set to SQL NULL through DBNull.Value. Passing a plain null to
                // AddWithValue would leave the parameter unsupplied.
                cmd.Parameters.AddWithValue("@EndTime", DBNull.Value);
                cmd.ExecuteNonQuery();
                if (fact.DimType == "Complex")
                {
                    // Only the newest deleted attribute row is chosen: "top 1 ... ORDER BY
                    // OLAPAttriKey DESC" among rows with ifDel=1. Older deleted attribute rows for
                    // the same OLAPKey remain deleted.
                    sql = "select top 1 olapattrikey from OLAP" + fact.NameKey + "AttriDim where OLAPKey=@OLAPKey and ifDel= 1 and RoleID=@RoleID ORDER BY OLAPAttriKey DESC";
                    cmd.CommandText = sql;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                    cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                    string ifExist = "";
                    object ds = null;
                    ds = cmd.ExecuteScalar();
                    // The scalar result is turned into text so that "no row" (null) becomes "",
                    // and the restore below is skipped in that case.
                    if (ds != null)
                    {
                        ifExist = ds.ToString();
                    }
                    if (ifExist != "")
                    {
                        {
                            sql = "Update OLAP" + fact.NameKey + "AttriDim set ifDel=0,EndTime=@EndTime,ifLeaveKey='1' where OLAPAttriKey=@OLAPAttriKey and RoleID=@RoleID";
                            cmd.Parameters.Clear();
                        }
                        cmd.CommandText = sql;
                        // CommandTimeout 0 removes the command's time limit for this update and
                        // for any later reuse of the same command object.
                        cmd.CommandTimeout = 0;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                        cmd.Parameters.AddWithValue("@OLAPAttriKey", ifExist);
                        cmd.Parameters.AddWithValue("@EndTime", DBNull.Value);
                        cmd.ExecuteNonQuery();


                    }
                }
                // UserArrayLeafComplex and UserArrayLeaf are static dictionaries keyed by NameKey,
                // shared by every caller in the process. The inner dictionary for this NameKey is
                // emptied in place rather than removed, so any code holding the same reference
                // sees it empty too.
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex.ContainsKey(fact.NameKey))
                {
                    Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex[fact.NameKey];

                    KeyArray.Clear();
                }
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf.ContainsKey(fact.NameKey))
                {
                    Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf[fact.NameKey];

                    KeyArray.Clear();
                }
                // For Agent, the cache patch carries ifdel "0" and ifLeaveKey "1", matching the
                // values just written to the database. The patch is applied only when ifeditCach
                // is "1".
                if (fact.NameKey == "Agent")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                    dataInputChild.Add("ifdel", "0");
                    dataInputChild.Add("ifLeaveKey", "1");
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    if (fact.ifeditCach == "1")
                    {
                        dll.UpdateAgentUserCach(dataInput, "OLAPKey", "edit");
                    }
                }
            }


            dll.DisposeAll();
        }
        /// <summary>
        /// Permanently removes an item. First it runs every ETL task whose operation field is
        /// "del", swallowing their errors. Then it deletes the Dim row by OLAPKey, together with
        /// every attribute row of that OLAPKey for Complex dims, or the Bill row by TableID for
        /// Cube items. Neither delete here includes RoleID in its WHERE clause. For Cube items the
        /// table name comes from NameKey, not CubeID.
        /// </summary>
        private void RealDelete(SqlConnection cn, ref DimItem fact)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb dll = new DLLforSatisfyWeb.DLLforSatisfyWeb();

            // ETL metadata is loaded once per DimItem. After the first load ETLDatafilled becomes
            // "1", and later operations on the same item reuse ETLTaskArray and ETLDataArray.
            // Tasks come from ETLTaskFactBill for this NameKey, excluding ETLType 'synch', with
            // the columns TableID, ETLType, TargetType, TargetAction and SourceColumn in that
            // order.
            if (fact.ETLDatafilled == "")
            {
                fact.ETLTaskArray = dll.GetValuesFromDB("", "SourceSys", "KPI", cn, "ETLTaskFactBill", "TableID,ETLType,TargetType,TargetAction,SourceColumn", "NameKey='" + fact.NameKey + "' and ETLType<>'synch'");
                string strTaskID = "";
                // Builds the comma-separated list of task ids from field 1 of each task row. For
                // example, rows with ids 12 and 15 give "12,15", which feeds the IN clause of the
                // mapping query below.
                for (int i = 0; i < fact.ETLTaskArray.Count; i++)
                {
                    if (strTaskID == "")
                    {
                        strTaskID = dll.GetSubString(fact.ETLTaskArray[i].ToString(), "|", 1);
                    }
                    else
                    {
                        strTaskID += "," + dll.GetSubString(fact.ETLTaskArray[i].ToString(), "|", 1);
                    }
                }
                // With no tasks, the mapping query is skipped and ETLDataArray keeps whatever it
                // held before. No loop later reads it in that case, because the task loops do not
                // run.
                if (strTaskID != "")
                {
                    fact.ETLDataArray = dll.GetValuesFromDB("", "RoleID", "1", cn, "ETLMapingFactBill", "ETLTaskID,SourceColumn,TargetColumn", "ETLTaskID in (" + strTaskID + ")");

                }
                fact.ETLDatafilled = "1";
            }
            // Only tasks whose field 2 equals "del" run on this path. Fields 3, 4 and 5 of the
            // task row become tablename, dllfilename and targetcolumnname, which are passed to the
            // external call or used to read the item's code.
            for (int i = 0; i < fact.ETLTaskArray.Count; i++)
            {
                if (dll.GetSubString(fact.ETLTaskArray[i].ToString(), "|", 2) == "del")
                {
                    string etlid = dll.GetSubString(fact.ETLTaskArray[i].ToString(), "|", 1);
                    string opertype = dll.GetSubString(fact.ETLTaskArray[i].ToString(), "|", 2);
                    string tablename = dll.GetSubString(fact.ETLTaskArray[i].ToString(), "|", 3);
                    string dllfilename = dll.GetSubString(fact.ETLTaskArray[i].ToString(), "|", 4);
                    string targetcolumnname = dll.GetSubString(fact.ETLTaskArray[i].ToString(), "|", 5);
                    // Any failure while loading or calling the external assembly is swallowed
                    // here. The local delete below therefore runs even when the external side was
                    // not updated.
                    try
                    {
                        Assembly myDLL;
                        // Outside a web request HttpContext.Current is null, so the Bin folder is
                        // located from the AppDomain base directory. Inside a request it comes
                        // from the request's physical application path. Both forms assume the base
                        // path ends with a separator before "Bin\\".
                        if (System.Web.HttpContext.Current == null)
                        {
                            myDLL = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "Bin\\" + dllfilename);
                        }
                        else
                        {
                            myDLL = Assembly.LoadFrom(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "Bin\\" + dllfilename);
                        }

                        // The assembly must expose a type named exactly ETLData, with no
                        // namespace, and a parameterless constructor. If it does not, GetType
                        // returns null, CreateInstance throws, and the catch below absorbs the
                        // error.
                        Type myClassType = myDLL.GetType("ETLData");
                        object myClass = Activator.CreateInstance(myClassType);

                        // SaveDataExternal receives eight arguments in this order: operation,
                        // target table, NameKey, field dictionary, code, an empty string, the
                        // connection, and the OLAPKey as text. Slots 3, 4 and 7 are filled just
                        // before the call.
                        object[] args = { "del", tablename, fact.NameKey, null, "", "", cn, "" };
                        Dictionary<string, string> dataInput = new Dictionary<string, string>();
                        string fastCode = "";
                        if (fact.FromWhere == "Dim")
                        {
                            // For Dim items the code is read from the item's own Dim row. This
                            // must happen before that row is deleted below. Cube items pass an
                            // empty code on this path.
                            fastCode = dll.GetValueFromDB("RoleID", "1", cn, "OLAP" + fact.NameKey + "Dim", targetcolumnname, "OLAPKey='" + fact.OLAPKey.ToString() + "'");

                        }
                        args[3] = dataInput;
                        args[4] = fastCode;
                        args[7] = fact.OLAPKey.ToString();
                        // GetMethod by name alone throws AmbiguousMatchException if ETLData
                        // declares overloads of either method. That exception is also absorbed by
                        // the catch.
                        MethodInfo loadMethod = myClassType.GetMethod("SaveDataExternal");
                        MethodInfo DisposeAllMethod = myClassType.GetMethod("DisposeAll");
                        string aa = (string)loadMethod.Invoke(myClass, args);
                        DisposeAllMethod.Invoke(myClass, null);
                    }
                    catch (Exception)
                    {

                    }
                }
            }//调用至外部系统
            string sql = "";
            if (fact.FromWhere == "Dim")
            {
                // The Dim row is removed outright, unlike Delete, which only flags it with ifDel=1
                // and an EndTime.
                sql = "delete from OLAP" + fact.NameKey + "Dim where OLAPKey=@OLAPKey";

                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                cmd.ExecuteNonQuery();
                // For Complex dims every attribute row of the OLAPKey is removed, whatever its
                // ifDel state, so no attribute history remains.
                if (fact.DimType == "Complex")
                {
                    sql = "delete from OLAP" + fact.NameKey + "AttriDim where OLAPKey=@OLAPKey";
                    cmd.Parameters.Clear();
                    cmd.CommandText = sql;
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                    cmd.ExecuteNonQuery();
                }
                // The leaf caches for this NameKey are emptied as on every other Dim write path.
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex.ContainsKey(fact.NameKey))
                {
                    Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex[fact.NameKey];

                    KeyArray.Clear();
                }
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf.ContainsKey(fact.NameKey))
                {
                    Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf[fact.NameKey];

                    KeyArray.Clear();
                }
                if (fact.NameKey == "Agent")
                {
                    // For the "del" action only the outer key, the OLAPKey text, identifies the
                    // agent entry. The inner dictionary is left empty.
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    if (fact.ifeditCach == "1")
                    {
                        dll.UpdateAgentUserCach(dataInput, "OLAPKey", "del");
                    }
                }
            }
            else if (fact.FromWhere == "Cube")
            {
                // Cube rows are matched by TableID alone. The table name drops every "Cube" from
                // NameKey, so NameKey "CubeOrder" gives OrderBill.
                sql = "delete from " + fact.NameKey.Replace("Cube", "") + "Bill where TableID=@TableID";
                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);
                cmd.ExecuteNonQuery();
            }


            dll.DisposeAll();
        }
        /// <summary>
        /// Soft-deletes an item. After running "del" ETL tasks, a Dim row is flagged ifDel=1 with
        /// an EndTime, optionally setting other columns from fromDimPropertyValue in the same
        /// statement. Complex dims also close their live attribute rows. Cube items are
        /// hard-deleted from their Bill table, scoped by RoleID. Each NameKey that has its own
        /// cache then gets a "del" patch or a full "clear".
        /// </summary>
        private void Delete(SqlConnection cn, ref DimItem fact)
        {
            int i = 0;
            string sql = "";
            string sqlField = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb dll = new DLLforSatisfyWeb.DLLforSatisfyWeb();

            // Uses the same one-time ETL load as RealDelete, Insert and Update. Whichever of them
            // runs first on an item fills the arrays for the others.
            if (fact.ETLDatafilled == "")
            {
                fact.ETLTaskArray = dll.GetValuesFromDB("", "SourceSys", "KPI", cn, "ETLTaskFactBill", "TableID,ETLType,TargetType,TargetAction,SourceColumn", "NameKey='" + fact.NameKey + "' and ETLType<>'synch'");
                string strTaskID = "";
                for (int i1 = 0; i1 < fact.ETLTaskArray.Count; i1++)
                {
                    if (strTaskID == "")
                    {
                        strTaskID = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                    }
                    else
                    {
                        strTaskID += "," + dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                    }
                }
                if (strTaskID != "")
                {
                    fact.ETLDataArray = dll.GetValuesFromDB("", "RoleID", "1", cn, "ETLMapingFactBill", "ETLTaskID,SourceColumn,TargetColumn", "ETLTaskID in (" + strTaskID + ")");

                }
                fact.ETLDatafilled = "1";
            }
            // Runs "del" tasks as in RealDelete. The difference is that Cube items here pass their
            // TableID as the code. Errors are swallowed per task.
            for (int i1 = 0; i1 < fact.ETLTaskArray.Count; i1++)
            {
                if (dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 2) == "del")
                {
                    string etlid = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                    string opertype = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 2);
                    string tablename = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 3);
                    string dllfilename = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 4);
                    string targetcolumnname = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 5);
                    try
                    {
                        Assembly myDLL;
                        if (System.Web.HttpContext.Current == null)
                        {
                            myDLL = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "Bin\\" + dllfilename);
                        }
                        else
                        {
                            myDLL = Assembly.LoadFrom(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "Bin\\" + dllfilename);
                        }


                        Type myClassType = myDLL.GetType("ETLData");
                        object myClass = Activator.CreateInstance(myClassType);

                        object[] args = { "del", tablename, fact.NameKey, null, "", "", cn, "" };
                        Dictionary<string, string> dataInput = new Dictionary<string, string>();
                        string fastCode = "";
                        if (fact.FromWhere == "Dim")
                        {
                            fastCode = dll.GetValueFromDB("RoleID", "1", cn, "OLAP" + fact.NameKey + "Dim", targetcolumnname, "OLAPKey='" + fact.OLAPKey.ToString() + "'");

                        }
                        else if (fact.FromWhere == "Cube")
                        {
                            // Cube items have no Dim row to read a code from, so their TableID
                            // serves as the code sent to the external system.
                            fastCode = fact.TableID.ToString();
                        }
                        args[3] = dataInput;
                        args[4] = fastCode;
                        args[7] = fact.OLAPKey.ToString();
                        MethodInfo loadMethod = myClassType.GetMethod("SaveDataExternal");
                        MethodInfo DisposeAllMethod = myClassType.GetMethod("DisposeAll");
                        string aa = (string)loadMethod.Invoke(myClass, args);

                        DisposeAllMethod.Invoke(myClass, null);
                    }
                    catch (Exception)
                    {

                    }
                }
            }//调用至外部系统
            // EndTime defaults to the current time. It is overridden by an "EndTime" entry in
            // fromDimPropertyValue when that entry is non-blank and parses as a date; an
            // unparsable value keeps the current time. The EndTime key never becomes a SET column,
            // because the statement already assigns EndTime and SQL Server rejects the same column
            // twice in one SET list.
            DateTime EndTime = DateTime.Now;
            DateTime dn;
            List<SqlParameter> fieldParams = new List<SqlParameter>();
            if (fact.fromDimPropertyValue != null)
            {
                foreach (string key in fact.fromDimPropertyValue.Keys)
                {
                    if (key == "EndTime")
                    {
                        // Only the space character is removed for this blank test. A value made
                        // only of spaces counts as blank and leaves the default in place.
                        if (fact.fromDimPropertyValue[key].Replace(" ", "") != "")
                        {
                            if (DateTime.TryParse(fact.fromDimPropertyValue[key].ToString(), out dn))
                            {
                                EndTime = dn;
                            }
                        }
                        continue;
                    }
                    // i counts the columns already emitted, so only the first one lacks a leading
                    // comma. For example, keys Name and Code give "[Name]=@f0,[Code]=@f1", with
                    // the numbering taken from fieldParams.Count.
                    i++;
                    if (i == 1)
                    {
                        // On the delete path emptyAsNull is false, so a blank value is written as
                        // an empty string rather than NULL.
                        sqlField += QuoteColumn(key) + "=" + AddFieldParameter(fieldParams, "f", fact.fromDimPropertyValue[key], false);
                    }
                    else
                    {
                        sqlField += "," + QuoteColumn(key) + "=" + AddFieldParameter(fieldParams, "f", fact.fromDimPropertyValue[key], false);
                    }
                }
            }
            if (fact.FromWhere == "Dim")
            {
                if (sqlField == "")
                {
                    sql = "Update OLAP" + fact.NameKey + "Dim set ifDel=1,EndTime=@EndTime where OLAPKey=@OLAPKey and RoleID=@RoleID";
                }
                else
                {
                    sql = "Update OLAP" + fact.NameKey + "Dim set ifDel=1,EndTime=@EndTime," + sqlField + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                }
                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@EndTime", EndTime);
                // The numbered @f parameters are appended after the fixed ones. Their prefix and
                // number keep them from clashing with @OLAPKey, @RoleID or @EndTime.
                cmd.Parameters.AddRange(fieldParams.ToArray());
                cmd.ExecuteNonQuery();
                if (fact.DimType == "Complex")
                {

                    // The attribute columns get their own list with prefix "a". Because the
                    // command's parameters are cleared before reuse, numbering starts again at
                    // @a0.
                    sqlField = "";
                    i = 0;
                    List<SqlParameter> attriParams = new List<SqlParameter>();
                    if (fact.fromDimAttriPropertyValue != null)
                    {
                        foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                        {
                            i++;
                            if (i == 1)
                            {
                                sqlField += QuoteColumn(key) + "=" + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key], false);
                            }
                            else
                            {
                                sqlField += "," + QuoteColumn(key) + "=" + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key], false);
                            }
                        }
                    }
                    if (sqlField == "")
                    {
                        // Only attribute rows still live (ifDel=0) are closed, so earlier history
                        // rows keep their own EndTime. ifLeaveKey is set to '2', the same value
                        // Insert gives to attribute rows created already deleted.
                        sql = "Update OLAP" + fact.NameKey + "AttriDim set ifDel=1,EndTime=@EndTime,ifLeaveKey='2' where OLAPKey=@OLAPKey and ifDel= 0 and RoleID=@RoleID";
                    }
                    else
                    {
                        sql = "Update OLAP" + fact.NameKey + "AttriDim set ifDel=1,EndTime=@EndTime,ifLeaveKey='2'," + sqlField + " where OLAPKey=@OLAPKey and ifDel= 0 and RoleID=@RoleID";
                    }
                    cmd.Parameters.Clear();
                    cmd.CommandText = sql;
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                    cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                    cmd.Parameters.AddWithValue("@EndTime", EndTime);
                    cmd.Parameters.AddRange(attriParams.ToArray());
                    cmd.ExecuteNonQuery();
                }
                // The leaf caches for the NameKey are emptied after the Dim writes, whether or not
                // any attribute row changed.
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex.ContainsKey(fact.NameKey))
                {
                    Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex[fact.NameKey];

                    KeyArray.Clear();
                }
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf.ContainsKey(fact.NameKey))
                {
                    Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf[fact.NameKey];

                    KeyArray.Clear();
                }
                // Agent gets an "edit" patch carrying ifdel "1" and ifLeaveKey "2", mirroring the
                // flags just written. The other cached NameKeys below get a "del" action instead.
                // The Agent patch is gated by ifeditCach, while the others are applied
                // unconditionally.
                if (fact.NameKey == "Agent")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                    dataInputChild.Add("ifdel", "1");
                    dataInputChild.Add("ifLeaveKey", "2");
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    if (fact.ifeditCach == "1")
                    {
                        dll.UpdateAgentUserCach(dataInput, "OLAPKey", "edit");
                    }

                }
                else if (fact.NameKey == "OASolution")
                {
                    // Each of these branches sends only the OLAPKey, keyed by its own text, with
                    // the "del" action to the cache named after the NameKey.
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());

                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    dll.UpdateOATypeCach(dataInput, "OLAPKey", "del");

                }
                else if (fact.NameKey == "DimSolution")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());

                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    dll.UpdateDimSolutionCach(dataInput, "OLAPKey", "del");

                }
                else if (fact.NameKey == "OAStep")
                {
                    // OAStep and AssessStep do not patch a keyed entry. Their user caches are
                    // cleared wholesale with null input and the "clear" action.
                    dll.UpdateOAUserTrueFromCach(null, "TableID", "clear");
                }
                else if (fact.NameKey == "AssessSolution")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());

                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    dll.UpdateAssessTypeCach(dataInput, "OLAPKey", "del");

                }
                else if (fact.NameKey == "AssessStep")
                {
                    dll.UpdateAssessUserTrueFromCach(null, "TableID", "clear");
                }
                else if (fact.NameKey == "SaaSClient")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());

                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    dll.UpdateSaaSClientCach(dataInput, "OLAPKey", "del");

                }
                else if (fact.NameKey == "DashBoard")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());

                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    dll.UpdateDashBoardCach(dataInput, "OLAPKey", "del");

                }
            }
            else if (fact.FromWhere == "Cube")
            {
                // The Bill table name comes from NameKey here, while Insert and Update build it
                // from CubeID. For Cube items NameKey must therefore carry the cube name with its
                // "Cube" prefix, e.g. "CubeOrder" for OrderBill.
                sql = "delete from " + fact.NameKey.Replace("Cube", "") + "Bill where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);
                cmd.ExecuteNonQuery();
                // The KPI name translation cache is keyed by TableID, so the removal uses the
                // TableID text as both outer key and inner value.
                if (fact.CubeID == "CubeKPINameTrans")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("TableID", fact.TableID.ToString());

                    dataInput.Add(fact.TableID.ToString(), dataInputChild);
                    dll.UpdateKPINameTransCach(dataInput, "TableID", "del");

                }
            }


            // DisposeAll is reached only when no exception escaped. The per-task ETL errors above
            // are swallowed, so they do not stop it.
            dll.DisposeAll();
        }
        /// <summary>
        /// Creates a new record. Optional duplicate checks run first and can stop the insert with
        /// returnkey "-1:&lt;column&gt;:&lt;name&gt;". A Dim insert writes the main row, with an
        /// optional code generated by getNextRecorderNum, and reads back the new identity into
        /// OLAPKey. Complex dims then add a first attribute row. A Cube insert writes a Bill row
        /// and sets TableID. Caches are updated next, and last every "add" ETL task runs and may
        /// write its returned code back onto the Dim row.
        /// </summary>
        public void Insert(SqlConnection cn, ref DimItem fact)
        {
            int i = 0;
            string sql = "";
            string sqlField = "";
            string sqlValue = "";
            DateTime now = DateTime.Now;
            DLLforSatisfyWeb.DLLforSatisfyWeb dll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            // cnOKcon is set before ifCheckDimDunplicate is called, because that call receives no
            // connection argument of its own.
            dll.cnOKcon = cn;
            // CheckDunplicateStr is a comma-separated list of colon-separated rules. Each rule
            // needs at least five parts: column, table, check type, display name and sync table.
            // For example, "Code:T:x:Code name:S" checks the value of
            // fromDimPropertyValue["Code"]. A rule with fewer parts throws
            // IndexOutOfRangeException.
            if (fact.CheckDunplicateStr != "")
            {
                string[] checkArray = fact.CheckDunplicateStr.Split(',');
                string ifRunDuplicate = "0";
                for (int j = 0; j <= checkArray.Length - 1; j++)
                {
                    string check = checkArray[j];
                    string[] checkDetail = check.Split(':');
                    string fromcolumn = checkDetail[0];

                    string tablename = checkDetail[1];
                    string checktype = checkDetail[2];
                    // The check type handed to ifCheckDimDunplicate is the rule's column name.
                    checktype = fromcolumn;
                    string name = checkDetail[3];
                    string SynchTable = checkDetail[4];
                    string columnValue = "";
                    // A rule whose column is not among the item's values runs no check. On this
                    // path fromDimPropertyValue must be non-null whenever rules are given, because
                    // it is enumerated without a null test.
                    foreach (string key in fact.fromDimPropertyValue.Keys)
                    {
                        if (key == fromcolumn)
                        {
                            columnValue = fact.fromDimPropertyValue[key];
                            // Insert passes an empty code as the second argument, because no
                            // existing row is involved yet. Update passes the item's own OLAPKey
                            // or TableID in that position.
                            ifRunDuplicate = dll.ifCheckDimDunplicate(SynchTable, "", checktype, fact.RoleID, columnValue, tablename);
                            break;
                        }
                    }
                    if (ifRunDuplicate == "1")
                    {
                        // The return code names the failing column and its display name, e.g.
                        // "-1:Code:Code name". Nothing has been written yet at this point, and the
                        // ETL and cache steps are skipped as well.
                        fact.returnkey = "-1:" + fromcolumn + ":" + name;
                        return;
                    }
                }
            }
            // The column list and the parameter list are built together, so position n of sqlField
            // matches @fn in sqlValue. emptyAsNull is true, so blank values insert as NULL.
            // Example: {Name:"A", Memo:" "} gives "[Name],[Memo]" and "@f0,@f1", with @f1 bound to
            // DBNull.
            List<SqlParameter> fieldParams = new List<SqlParameter>();
            if (fact.fromDimPropertyValue != null)
            {
                foreach (string key in fact.fromDimPropertyValue.Keys)
                {
                    if (i == 0)
                    {
                        sqlField = QuoteColumn(key);
                        sqlValue = AddFieldParameter(fieldParams, "f", fact.fromDimPropertyValue[key], true);
                    }
                    else
                    {
                        sqlField += "," + QuoteColumn(key);
                        sqlValue += "," + AddFieldParameter(fieldParams, "f", fact.fromDimPropertyValue[key], true);
                    }
                    i++;
                }
            }
            SqlCommand cmd = new SqlCommand();
            if (fact.FromWhere == "Dim")
            {
                // The three DimType branches differ mainly in their fixed columns. Simple writes
                // RoleID, Ifdel and EditTime; Comon and Complex also set Level '-1' and Ifleaf
                // '1'. Any other DimType, null included, inserts nothing and leaves returnkey
                // untouched.
                if (fact.DimType == "Simple")
                {
                    bool bHasCode = false;
                    if (!bHasCode)
                    {
                        // With no fields to insert, no row is written and OLAPKey and returnkey
                        // keep their incoming values. The cache and ETL steps further down still
                        // run.
                        if (fact.fromDimPropertyValue != null && sqlField != "") //判断是否有要插入的字段
                        {
                            if (fact.ifDel.ToString() == "")
                            {
                                fact.ifDel = 0;
                            }
                            string FastCodeColumn = "";
                            string FastCodeObject = "";
                            string FastCodeColumnValue = "";
                            // Only the first entry of defaultValues is read. Its key becomes
                            // FastCodeColumnValue, the column that receives the generated code,
                            // and its value is split on '#' into FastCodeColumn and
                            // FastCodeObject. For example {"BillNo": "NoCol#Order"} yields
                            // "BillNo", "NoCol" and "Order". A value without '#' makes
                            // hashtable[1] throw.
                            if (fact.defaultValues != null)
                            {
                                foreach (string first in fact.defaultValues.Keys)
                                {
                                    string FastCodeArray = fact.defaultValues[first].ToString();
                                    string[] hashtable = FastCodeArray.Split('#');
                                    FastCodeColumn = hashtable[0];
                                    FastCodeObject = hashtable[1];
                                    FastCodeColumnValue = first;
                                    break;
                                }
                            }

                            // Without a generated code the row is inserted directly. EditTime is
                            // embedded as the text of now.ToString() in the current culture, and
                            // SCOPE_IDENTITY returns the new OLAPKey as the command's scalar
                            // result.
                            if (FastCodeColumnValue == "")
                            {
                                sql = "insert into  OLAP" + fact.NameKey + "Dim(RoleID,Ifdel,EditTime," + sqlField + ") values (@RoleID,'" +
                                      fact.ifDel.ToString() + "','" + now.ToString() + "'," + sqlValue + ");select SCOPE_IDENTITY()";

                            }
                            else
                            {

                                // With a generated code, getNextRecorderNum and the insert run
                                // inside one begin/commit batch. The procedure returns the code in
                                // @ReturnStr, which fills the FastCodeColumnValue column. This
                                // variant does not write EditTime.
                                sql = "begin tran; declare @ReturnStr Varchar(50)  set @ReturnStr= '' ";
                                sql = sql + "exec [getNextRecorderNum] '" + FastCodeColumn + "','OLAP" + fact.NameKey + "Dim','" + FastCodeColumnValue + "','" + FastCodeObject + "', @ReturnStr output;";
                                sql = sql + " insert into  OLAP" + fact.NameKey + "Dim(RoleID,Ifdel," + sqlField + "," + FastCodeColumnValue + ") values (@RoleID,'" +
                                  fact.ifDel.ToString() + "'," + sqlValue + ",@ReturnStr);select SCOPE_IDENTITY(); commit tran;";

                            }
                            cmd.Connection = cn;
                            cmd.CommandText = sql;
                            cmd.Parameters.Clear();
                            // Only this Simple branch maps a null RoleID to an empty string.
                            // Comon, Complex and Cube bind RoleID as it is.
                            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID ?? "");
                            cmd.Parameters.AddRange(fieldParams.ToArray());
                            string OLAPKey = "";
                            try
                            {
                                // SCOPE_IDENTITY comes back as a decimal, whose text parses into
                                // the long key; for example 1024 gives OLAPKey 1024. A failure is
                                // rethrown with the SQL appended after '|'.
                                OLAPKey = cmd.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(ex.ToString() + "|" + sql);
                            }
                            long key = long.Parse(OLAPKey);
                            fact.OLAPKey = key;

                            fact.returnkey = "1";
                        }
                    }
                    else
                    {
                        fact.returnkey = "0";
                    }
                }
                else if (fact.DimType == "Comon")
                {
                    bool bHasCode = false;
                    if (!bHasCode)
                    {
                        // Comon follows the Simple flow. The only difference is the extra Level
                        // '-1' and Ifleaf '1' columns in both SQL variants.
                        if (fact.fromDimPropertyValue != null && sqlField != "") //判断是否有要插入的字段
                        {
                            if (fact.ifDel.ToString() == "")
                            {
                                fact.ifDel = 0;
                            }
                            string FastCodeColumn = "";
                            string FastCodeObject = "";
                            string FastCodeColumnValue = "";
                            if (fact.defaultValues != null)
                            {
                                foreach (string first in fact.defaultValues.Keys)
                                {
                                    string FastCodeArray = fact.defaultValues[first].ToString();
                                    string[] hashtable = FastCodeArray.Split('#');
                                    FastCodeColumn = hashtable[0];
                                    FastCodeObject = hashtable[1];
                                    FastCodeColumnValue = first;
                                    break;
                                }
                            }
                            if (FastCodeColumnValue == "")
                            {
                                sql = "insert into  OLAP" + fact.NameKey + "Dim(RoleID,Level,Ifleaf,Ifdel,EditTime," + sqlField + ") values (@RoleID,'-1','1','" +
                                      fact.ifDel.ToString() + "','" + now.ToString() + "'," + sqlValue + ");select SCOPE_IDENTITY()";
                            }
                            else
                            {
                                sql = "begin tran; declare @ReturnStr Varchar(50)  set @ReturnStr= '' ";
                                sql = sql + "exec [getNextRecorderNum] '" + FastCodeColumn + "','OLAP" + fact.NameKey + "Dim','" + FastCodeColumnValue + "','" + FastCodeObject + "', @ReturnStr output;";
                                sql = sql + "insert into  OLAP" + fact.NameKey + "Dim(RoleID,Level,Ifleaf,Ifdel," + sqlField + "," + FastCodeColumnValue + ") values (@RoleID,'-1','1','" +
                                   fact.ifDel.ToString() + "'," + sqlValue + ",@ReturnStr);select SCOPE_IDENTITY(); commit tran;";
                            }
                            cmd.Connection = cn;
                            cmd.CommandText = sql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd.Parameters.AddRange(fieldParams.ToArray());
                            string OLAPKey = "";
                            try
                            {
                                // Here the key is parsed inside the try, so a parse failure is
                                // also rethrown with the SQL attached.
                                OLAPKey = cmd.ExecuteScalar().ToString();
                                long key1 = long.Parse(OLAPKey);
                                fact.OLAPKey = key1;
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(ex.ToString() + "|" + sql);
                            }
                            fact.OLAPKey = long.Parse(OLAPKey);
                            fact.returnkey = "1";
                        }
                    }
                    else
                    {
                        fact.returnkey = "0";
                    }
                }
                else if (fact.DimType == "Complex") //Complex
                {
                    bool bHasCode = false;
                    if (!bHasCode)
                    {
                        // Complex writes the main row exactly as Comon does, then a first
                        // attribute row for the new OLAPKey. The cache branches below apply to all
                        // three dim types.
                        if (fact.fromDimPropertyValue != null && sqlField != "") //判断是否有要插入的字段
                        {
                            if (fact.ifDel.ToString() == "")
                            {
                                fact.ifDel = 0;
                            }
                            string FastCodeColumn = "";
                            string FastCodeObject = "";
                            string FastCodeColumnValue = "";
                            if (fact.defaultValues != null)
                            {
                                foreach (string first in fact.defaultValues.Keys)
                                {
                                    string FastCodeArray = fact.defaultValues[first].ToString();
                                    string[] hashtable = FastCodeArray.Split('#');
                                    FastCodeColumn = hashtable[0];
                                    FastCodeObject = hashtable[1];
                                    FastCodeColumnValue = first;
                                    break;
                                }
                            }
                            if (FastCodeColumnValue == "")
                            {
                                sql = "insert into  OLAP" + fact.NameKey + "Dim(RoleID,Level,Ifleaf,Ifdel,EditTime," + sqlField + ") values (@RoleID,'-1','1','" +
                                      fact.ifDel.ToString() + "','" + now.ToString() + "'," + sqlValue + ");select SCOPE_IDENTITY()";
                            }
                            else
                            {
                                sql = "begin tran; declare @ReturnStr Varchar(50)  set @ReturnStr= '' ";
                                sql = sql + "exec [getNextRecorderNum] '" + FastCodeColumn + "','OLAP" + fact.NameKey + "Dim','" + FastCodeColumnValue + "','" + FastCodeObject + "', @ReturnStr output;";
                                sql += "insert into  OLAP" + fact.NameKey + "Dim(RoleID,Level,Ifleaf,Ifdel," + sqlField + "," + FastCodeColumnValue + ") values (@RoleID,'-1','1','" +
                                       fact.ifDel.ToString() + "'," + sqlValue + ",@ReturnStr);select SCOPE_IDENTITY(); commit tran;";
                            }
                            cmd.Connection = cn;
                            cmd.CommandText = sql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd.Parameters.AddRange(fieldParams.ToArray());
                            string OLAPKey = "";
                            try
                            {
                                OLAPKey = cmd.ExecuteScalar().ToString();
                                long key = long.Parse(OLAPKey);
                                fact.OLAPKey = key;
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(ex.ToString() + "|" + sql);
                            }

                            // The builders are reset for the attribute table. The attribute
                            // parameters use prefix "a" in a fresh list, so they start again at
                            // @a0.
                            sqlValue = "";
                            sqlField = "";
                            i = 0;
                            List<SqlParameter> attriParams = new List<SqlParameter>();
                            if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                            {
                                foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                                {
                                    if (i == 0)
                                    {
                                        sqlField = QuoteColumn(key);
                                        sqlValue = AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key], true);
                                    }
                                    else
                                    {
                                        sqlField += "," + QuoteColumn(key);
                                        sqlValue += "," + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key], true);
                                    }
                                    i++;
                                }
                            }
                            if (fact.ifDel.ToString() == "")
                            {
                                fact.ifDel = 0;
                            }
                            // An item inserted already deleted (ifDel 1) gets ifLeaveKey '2' on
                            // its attribute row, unless the caller already supplied an ifLeaveKey
                            // value. The Contains test looks at the bracketed column list built
                            // above.
                            if (fact.ifDel.ToString() == "1")
                            {
                                if (!sqlField.Contains("ifLeaveKey"))
                                {
                                    if (sqlField == "")
                                    {
                                        sqlField = "ifLeaveKey";
                                        sqlValue = "2";
                                    }
                                    else
                                    {
                                        sqlField += ",ifLeaveKey";
                                        sqlValue += ",'2'";
                                    }
                                }
                            }
                            // The attribute row is tied to the new OLAPKey, gets ifEnterKey '2',
                            // and uses the same timestamp for GenerateTime and StartTime. Its own
                            // identity only overwrites the local OLAPKey string; fact.OLAPKey
                            // keeps the main row's key.
                            if (sqlField == "")
                            {
                                sql="insert into  OLAP" + fact.NameKey + "AttriDim(RoleID,OLAPKey,ifDel,ifEnterKey,GenerateTime,StartTime) values (@RoleID,@OLAPKey,'" +
                                    fact.ifDel.ToString() + "','2',@GenerateTime,@StartTime);select SCOPE_IDENTITY()";
                            }
                            else
                            {
                                sql ="insert into  OLAP" + fact.NameKey + "AttriDim(RoleID,OLAPKey,ifDel,ifEnterKey,GenerateTime,StartTime," + sqlField + ") values (@RoleID,@OLAPKey,'" +
                                   fact.ifDel.ToString() + "','2',@GenerateTime,@StartTime," + sqlValue + ");select SCOPE_IDENTITY()";
                            }
                            cmd.CommandText = sql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd.Parameters.AddWithValue("@GenerateTime", now);
                            cmd.Parameters.AddWithValue("@StartTime", now);
                            cmd.Parameters.AddRange(attriParams.ToArray());
                            try
                            {
                                OLAPKey = cmd.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                // This wrapper puts the SQL text before the exception text, the
                                // reverse order of the other wrappers in this class.
                                throw new Exception(sql+"|"+ex.ToString());
                            }
                            // For Agent, the stored procedure SetFatherPath runs with the new
                            // OLAPKey embedded as a literal and no time limit. It runs after both
                            // rows exist.
                            if (fact.NameKey == "Agent")
                            {
                                sql = "exec [SetFatherPath] '" + fact.OLAPKey.ToString() + "'";
                                cmd.CommandText = sql;
                                cmd.Parameters.Clear();
                                cmd.CommandTimeout = 0;
                                cmd.ExecuteNonQuery();
                            }
                            fact.returnkey = "1";
                        }
                    }
                    else
                    {
                        fact.returnkey = "0";
                    }
                }
                // These cache steps run for every Dim insert, including when no row was written
                // because there were no fields or DimType matched no branch.
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex.ContainsKey(fact.NameKey))
                {
                    Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex[fact.NameKey];

                    KeyArray.Clear();
                }
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf.ContainsKey(fact.NameKey))
                {
                    Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf[fact.NameKey];

                    KeyArray.Clear();
                }
                // The Agent cache input holds OLAPKey, Ifdel, ifleaf "1", ifLeaveKey "2" for
                // deleted items, and every main and attribute value with doubled single quotes
                // collapsed to one. Dictionary.Add throws on a repeated key, so a field that
                // reuses one of these fixed names, or that appears in both property dictionaries,
                // fails the call.
                if (fact.NameKey == "Agent")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                    dataInputChild.Add("Ifdel", fact.ifDel.ToString());
                    if (fact.ifDel.ToString() == "1")
                    {
                        dataInputChild.Add("ifLeaveKey", "2");
                    }
                    dataInputChild.Add("ifleaf", "1");
                    if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    if (fact.ifeditCach == "1")
                    {
                        // The "add" patch is applied only when the static agent cache already has
                        // rows, so an empty cache stays empty. The six assess and OA user caches
                        // are cleared whenever ifeditCach is "1".
                        if (DLLforSatisfyWeb.DLLforSatisfyWeb.AgentUserCach.Rows.Count > 0)
                        {
                            dll.UpdateAgentUserCach(dataInput, "OLAPKey", "add");
                        }
                        dll.UpdateAssessUserToResultCach(null, "TableID", "clear");
                        dll.UpdateAssessUserTrueFromChildCach(null, "TableID", "clear");
                        dll.UpdateAssessUserTrueFromCach(null, "TableID", "clear");
                        dll.UpdateOAUserToResultCach(null, "TableID", "clear");
                        dll.UpdateOAUserTrueFromChildCach(null, "TableID", "clear");
                        dll.UpdateOAUserTrueFromCach(null, "TableID", "clear");
                    }
                }
                else if (fact.NameKey == "OASolution")
                {
                    // OASolution follows the same pattern. The OA type cache is patched only when
                    // it already has rows, and both cube definition caches are cleared every time.
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                    if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.oaTypeCach.Rows.Count > 0)
                    {
                        dll.UpdateOATypeCach(dataInput, "OLAPKey", "add");
                    }
                    dll.UpdateCubeDefinationCach(null, "TableID", "clear");
                    dll.UpdateOAMainCubeDefinationCach(null, "TableID", "clear");
                }
                else if (fact.NameKey == "OAStep")
                {
                    dll.UpdateOAUserTrueFromCach(null, "TableID", "clear");
                }
                else if (fact.NameKey == "AssessSolution")
                {
                    // For the assess type cache some field names are renamed. Chose2Key becomes
                    // TimeType, with 1→Y, 2→Q, 3→YM, 4→YMD and anything else Y.
                    // Chose4Key→MarkType, Count1..Count4→BadPoint, NormalPoint, GoodPoint,
                    // SupperPoint, Script10→DimPower, Script9→ViewData, Support1→TypeIdenty. Other
                    // keys pass through unchanged. Unlike the other branches, these main values
                    // keep their doubled quotes.
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                    if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimPropertyValue.Keys)
                        {
                            string realKey = key;
                            string realValue = fact.fromDimPropertyValue[key];
                            if (key == "Chose2Key")
                            {
                                realKey = "TimeType";
                                if (fact.fromDimPropertyValue[key] == "1")
                                {
                                    realValue = "Y";
                                }
                                else if (fact.fromDimPropertyValue[key] == "2")
                                {
                                    realValue = "Q";
                                }
                                else if (fact.fromDimPropertyValue[key] == "3")
                                {
                                    realValue = "YM";
                                }
                                else if (fact.fromDimPropertyValue[key] == "4")
                                {
                                    realValue = "YMD";
                                }
                                else
                                {
                                    realValue = "Y";
                                }
                            }
                            else if (key == "Chose4Key")
                            {
                                realKey = "MarkType";
                            }
                            else if (key == "Count1")
                            {
                                realKey = "BadPoint";
                            }
                            else if (key == "Count2")
                            {
                                realKey = "NormalPoint";
                            }
                            else if (key == "Count3")
                            {
                                realKey = "GoodPoint";
                            }
                            else if (key == "Count4")
                            {
                                realKey = "SupperPoint";
                            }
                            else if (key == "Script10")
                            {
                                realKey = "DimPower";
                            }
                            else if (key == "Script9")
                            {
                                realKey = "ViewData";
                            }
                            else if (key == "Script10")
                            {
                                realKey = "DimPower";
                            }
                            else if (key == "Support1")
                            {
                                realKey = "TypeIdenty";
                            }
                            else if (key == "Support1")
                            {
                                realKey = "TypeIdenty";
                            }
                            dataInputChild.Add(realKey, realValue);
                        }
                    }
                    if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    // As with the other keyed caches, an empty assess type cache is left empty
                    // instead of receiving a lone entry.
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.assessTypeCach.Rows.Count > 0)
                    {
                        dll.UpdateAssessTypeCach(dataInput, "OLAPKey", "add");
                    }
                }
                else if (fact.NameKey == "AssessStep")
                {

                    dll.UpdateAssessUserTrueFromCach(null, "TableID", "clear");
                }
                else if (fact.NameKey == "DimSolution")
                {
                    // DimSolution patches its cache only when it has rows, and always clears the
                    // dim definition cache.
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                    if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.DimSolutionCach.Rows.Count > 0)
                    {
                        dll.UpdateDimSolutionCach(dataInput, "OLAPKey", "add");
                    }
                    dll.UpdateDimDefinationCach(null, "TableID", "clear");
                }
                else if (fact.NameKey == "SaaSClient")
                {
                    // SaaSClient and DashBoard build the same OLAPKey-plus-values input and add it
                    // only to a non-empty cache.
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                    if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.SaaSClientCach.Rows.Count > 0)
                    {
                        dll.UpdateSaaSClientCach(dataInput, "OLAPKey", "add");
                    }
                }
                else if (fact.NameKey == "DashBoard")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                    if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                        {
                            dataInputChild.Add(key, fact.fromDimAttriPropertyValue[key].Replace("''", "'"));
                        }
                    }
                    dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.DashBoardCach.Rows.Count > 0)
                    {
                        dll.UpdateDashBoardCach(dataInput, "OLAPKey", "add");
                    }
                }
            }
            else if (fact.FromWhere == "Cube")
            {
                // Cube inserts always write a row, even with no field values. The fixed columns
                // record RoleID, time, CubeID, Passed, OASolutionKey, Editor and OAOrderNum. The
                // table is CubeID with every "Cube" removed plus "Bill", so CubeKPINameTrans gives
                // KPINameTransBill.
                if (sqlField != "")
                {
                    sql = "insert into  " + fact.CubeID.Replace("Cube", "") + "Bill(RoleID,GenerateTime,CubeID,Passed,OASolutionKey,Editor,OAOrderNum," + sqlField + ") values (@RoleID,@EditTime,@CubeID,@Passed,@OASolutionKey,@Editor,@OAOrderNum," + sqlValue + ");select SCOPE_IDENTITY()";

                }
                else
                {
                    sql = "insert into  " + fact.CubeID.Replace("Cube", "") + "Bill(RoleID,GenerateTime,CubeID,Passed,OASolutionKey,Editor,OAOrderNum) values (@RoleID,@EditTime,@CubeID,@Passed,@OASolutionKey,@Editor,@OAOrderNum);select SCOPE_IDENTITY()";


                }
                cmd.Connection = cn;
                cmd.CommandText = sql;
                cmd.Parameters.Clear();
                // These values are bound as they are, so each must be non-null. AddWithValue with
                // null leaves the parameter unsupplied and the insert fails.
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@EditTime", now);
                cmd.Parameters.AddWithValue("@CubeID", fact.CubeID);
                cmd.Parameters.AddWithValue("@Passed", fact.Passed);
                cmd.Parameters.AddWithValue("@OASolutionKey", fact.OASolutionKey);
                cmd.Parameters.AddWithValue("@Editor", fact.Editor);
                cmd.Parameters.AddWithValue("@OAOrderNum", fact.OAOrderNum);
                cmd.Parameters.AddRange(fieldParams.ToArray());
                string OLAPKey = "";
                try
                {
                    OLAPKey = cmd.ExecuteScalar().ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + "|" + sql);
                }
                // The new identity goes to TableID. OLAPKey is untouched for Cube items, yet it is
                // still passed to the ETL tasks below.
                long key = long.Parse(OLAPKey);
                fact.TableID = key;
                fact.returnkey = "1";
                // Only the KPI name translation cube has a cache. It receives TableID plus the
                // main values, and only when that cache already has rows.
                if (fact.CubeID == "CubeKPINameTrans")
                {
                    Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                    Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                    dataInputChild.Add("TableID", fact.TableID.ToString());

                    if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                    {
                        foreach (string key1 in fact.fromDimPropertyValue.Keys)
                        {
                            dataInputChild.Add(key1, fact.fromDimPropertyValue[key1].Replace("''", "'"));
                        }
                    }
                    dataInput.Add(fact.TableID.ToString(), dataInputChild);
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.KPINameTransCach.Rows.Count > 0)
                    {
                        dll.UpdateKPINameTransCach(dataInput, "TableID", "add");
                    }
                }
            }
            // Here the ETL step comes after the local write, so the external call and the
            // write-back below can use the new OLAPKey. Delete and RealDelete instead call out
            // before touching the row.
            if (fact.ETLDatafilled == "")
            {
                fact.ETLTaskArray = dll.GetValuesFromDB("", "SourceSys", "KPI", cn, "ETLTaskFactBill", "TableID,ETLType,TargetType,TargetAction,SourceColumn", "NameKey='" + fact.NameKey + "' and ETLType<>'synch'");
                string strTaskID = "";
                for (int i1 = 0; i1 < fact.ETLTaskArray.Count; i1++)
                {
                    if (strTaskID == "")
                    {
                        strTaskID = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                    }
                    else
                    {
                        strTaskID += "," + dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                    }
                }
                if (strTaskID != "")
                {
                    fact.ETLDataArray = dll.GetValuesFromDB("", "RoleID", "1", cn, "ETLMapingFactBill", "ETLTaskID,SourceColumn,TargetColumn", "ETLTaskID in (" + strTaskID + ")");

                }
                fact.ETLDatafilled = "1";
            }

            // fastCode is declared outside the task loop and reset nowhere. A code found for one
            // "add" task therefore carries into a later task whose target column is absent from
            // the values.
            string fastCode = "";
            for (int i1 = 0; i1 < fact.ETLTaskArray.Count; i1++)
            {
                if (dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 2) == "add")
                {
                    string etlid = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                    string opertype = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 2);
                    string tablename = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 3);
                    string dllfilename = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 4);
                    string targetcolumnname = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 5);
                    string ret = "";
                    try
                    {
                        Assembly myDLL;
                        if (System.Web.HttpContext.Current == null)
                        {
                            myDLL = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "Bin\\" + dllfilename);
                        }
                        else
                        {
                            myDLL = Assembly.LoadFrom(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "Bin\\" + dllfilename);
                        }
                        Type myClassType = myDLL.GetType("ETLData");
                        object myClass = Activator.CreateInstance(myClassType);

                        object[] args = { "add", tablename, fact.NameKey, null, "", "", cn, "" };
                        Dictionary<string, string> dataInput = new Dictionary<string, string>();
                        // dataInput maps each value to the target names in this task's mapping
                        // rows (task id, source column, target column). For example, a mapping row
                        // "12|Name|CustName" turns Name="A" into CustName="A". A later source key
                        // mapped to the same target overwrites the earlier one. Values are passed
                        // unaltered, doubled quotes included.
                        if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key in fact.fromDimPropertyValue.Keys)
                            {
                                // fastCode is the item's own incoming value for the task's target
                                // column. Update and Delete instead read it back from the
                                // database.
                                if (targetcolumnname == key)
                                {
                                    fastCode = fact.fromDimPropertyValue[key].ToString();

                                }
                                for (int i2 = 0; i2 < fact.ETLDataArray.Count; i2++)
                                {
                                    if (dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 1) == etlid)
                                    {
                                        string sourceColumn = dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 2);
                                        string targetColumn = dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 3);
                                        if (key == sourceColumn)
                                        {
                                            dataInput[targetColumn] = fact.fromDimPropertyValue[key];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Attribute values are mapped through the same task mapping rows as the
                        // main values. They can overwrite a main value that targets the same
                        // column.
                        if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                            {
                                for (int i2 = 0; i2 < fact.ETLDataArray.Count; i2++)
                                {
                                    if (dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 1) == etlid)
                                    {
                                        string sourceColumn = dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 2);
                                        string targetColumn = dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 3);
                                        if (key == sourceColumn)
                                        {
                                            dataInput[targetColumn] = fact.fromDimAttriPropertyValue[key];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        args[3] = dataInput;
                        args[4] = fastCode;
                        args[7] = fact.OLAPKey.ToString();
                        MethodInfo loadMethod = myClassType.GetMethod("SaveDataExternal");
                        MethodInfo DisposeAllMethod = myClassType.GetMethod("DisposeAll");
                        string aa = (string)loadMethod.Invoke(myClass, args);
                        DisposeAllMethod.Invoke(myClass, null);
                        // For Dim items with a target column, the string returned by
                        // SaveDataExternal is written back into that column of the new row, so the
                        // external side's code becomes the local value. Cube items get no
                        // write-back.
                        if (fact.FromWhere == "Dim")
                        {
                            if (targetcolumnname != "")
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set " + targetcolumnname + "=@FastCode where OLAPKey=@OLAPKey and RoleID=@RoleID";
                                cmd.CommandText = sql;
                                cmd.Connection = cn;
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                                cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                                cmd.Parameters.AddWithValue("@FastCode", aa);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike Delete, a failure here is rethrown with the prefix "abc:". An
                        // external error therefore aborts Insert after the local row has already
                        // been written.
                        throw new Exception("abc:"+ex.ToString());

                    }
                }
            }//调用至外部系统

            dll.DisposeAll();
        }
        /// <summary>
        /// Edits an existing record in three wrapped stages. Each stage rethrows errors with its
        /// own prefix: duplicate checks, then "edit" ETL tasks, then the local SQL together with
        /// the cache updates. For Complex dims the attribute table is either updated in place or,
        /// when ifTrace is "1", versioned: the newest attribute row is copied, the old one is
        /// closed, and the copy receives the new values.
        /// </summary>
        public void Update(SqlConnection cn, ref DimItem fact)
        {

            int i = 0;
            string sqlField = "";
            DateTime now = DateTime.Now;
            DLLforSatisfyWeb.DLLforSatisfyWeb dll = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            dll.cnOKcon = cn;
            try
            {
                // The rule format matches Insert. Here the code argument is the item's own OLAPKey
                // (Dim) or TableID (Cube). For any other FromWhere the code stays empty, and the
                // check type stays the rule's third part instead of the column name.
                if (fact.CheckDunplicateStr != "")
                {
                    string[] checkArray = fact.CheckDunplicateStr.Split(',');
                    string ifRunDuplicate = "0";
                    for (int j = 0; j <= checkArray.Length - 1; j++)
                    {
                        string check = checkArray[j];
                        string[] checkDetail = check.Split(':');
                        string fromcolumn = checkDetail[0];
                        string tablename = checkDetail[1];
                        string checktype = checkDetail[2];
                        string checkCode = "";
                        string SynchTable = checkDetail[4];
                        if (fact.FromWhere == "Dim")
                        {
                            checktype = fromcolumn;
                            checkCode = fact.OLAPKey.ToString();
                        }
                        else if (fact.FromWhere == "Cube")
                        {
                            checktype = fromcolumn;
                            checkCode = fact.TableID.ToString();
                        }
                        string name = checkDetail[3];
                        string columnValue = "";
                        // Unlike Insert, a null fromDimPropertyValue here just skips the check.
                        if (fact.fromDimPropertyValue != null)
                        {
                            foreach (string key in fact.fromDimPropertyValue.Keys)
                            {
                                if (key == fromcolumn)
                                {
                                    columnValue = fact.fromDimPropertyValue[key];
                                    ifRunDuplicate = dll.ifCheckDimDunplicate(SynchTable, checkCode, checktype, fact.RoleID, columnValue, tablename);
                                    break;
                                }
                            }
                        }
                        if (ifRunDuplicate == "1")
                        {
                            fact.returnkey = "-1:" + fromcolumn + ":" + name;
                            // Returning inside the try leaves Update before any ETL call or SQL
                            // write. fact.returnkey carries the failing column and display name.
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The prefix marks the message as a duplicate-handling error. The original
                // exception is kept only as text.
                throw new Exception("重复处理错误:" + ex.ToString());
            }
            try
            {
                if (fact.ETLDatafilled == "")
                {
                    fact.ETLTaskArray = dll.GetValuesFromDB("", "SourceSys", "KPI", cn, "ETLTaskFactBill", "TableID,ETLType,TargetType,TargetAction,SourceColumn", "NameKey='" + fact.NameKey + "' and ETLType<>'synch'");
                    string strTaskID = "";
                    for (int i1 = 0; i1 < fact.ETLTaskArray.Count; i1++)
                    {
                        if (strTaskID == "")
                        {
                            strTaskID = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                        }
                        else
                        {
                            strTaskID += "," + dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                        }
                    }
                    if (strTaskID != "")
                    {
                        fact.ETLDataArray = dll.GetValuesFromDB("", "RoleID", "1", cn, "ETLMapingFactBill", "ETLTaskID,SourceColumn,TargetColumn", "ETLTaskID in (" + strTaskID + ")");

                    }
                    fact.ETLDatafilled = "1";
                }
                // Unlike Delete, there is no per-task catch here. A missing assembly or ETLData
                // type aborts the whole Update through the outer catch before any local change is
                // made.
                for (int i1 = 0; i1 < fact.ETLTaskArray.Count; i1++)
                {
                    if (dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 2) == "edit")
                    {
                        string etlid = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 1);
                        string opertype = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 2);
                        string tablename = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 3);
                        string dllfilename = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 4);
                        string targetcolumnname = dll.GetSubString(fact.ETLTaskArray[i1].ToString(), "|", 5);

                        Assembly myDLL;
                        if (System.Web.HttpContext.Current == null)
                        {
                            myDLL = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "Bin\\" + dllfilename);
                        }
                        else
                        {
                            myDLL = Assembly.LoadFrom(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "Bin\\" + dllfilename);
                        }

                        Type myClassType = myDLL.GetType("ETLData");
                        object myClass = Activator.CreateInstance(myClassType);

                        object[] args = { "edit", tablename, fact.NameKey, null, "", "", cn, "" };
                        Dictionary<string, string> dataInput = new Dictionary<string, string>();

                        // Main and attribute values are mapped to target names through this task's
                        // mapping rows, exactly as on the insert path.
                        if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key in fact.fromDimPropertyValue.Keys)
                            {
                                for (int i2 = 0; i2 < fact.ETLDataArray.Count; i2++)
                                {
                                    if (dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 1) == etlid)
                                    {
                                        string sourceColumn = dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 2);
                                        string targetColumn = dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 3);
                                        if (key == sourceColumn)
                                        {
                                            dataInput[targetColumn] = fact.fromDimPropertyValue[key];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key in fact.fromDimAttriPropertyValue.Keys)
                            {
                                for (int i2 = 0; i2 < fact.ETLDataArray.Count; i2++)
                                {
                                    if (dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 1) == etlid)
                                    {
                                        string sourceColumn = dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 2);
                                        string targetColumn = dll.GetSubString(fact.ETLDataArray[i2].ToString(), "|", 3);
                                        if (key == sourceColumn)
                                        {
                                            dataInput[targetColumn] = fact.fromDimAttriPropertyValue[key];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // fastCode is read from the Dim row before the local update, so the
                        // external side receives the code as currently stored. Cube items have no
                        // code and, through the blank test below, skip the call entirely.
                        string fastCode = "";
                        if (fact.FromWhere == "Dim")
                        {
                            fastCode = dll.GetValueFromDB("RoleID", "1", cn, "OLAP" + fact.NameKey + "Dim", targetcolumnname, "OLAPKey='" + fact.OLAPKey.ToString() + "'");

                        }
                        // Only spaces are stripped for this test. A row whose code column is empty
                        // or only spaces is not sent to the external system.
                        if (fastCode.Replace(" ", "") != "")
                        {
                            args[3] = dataInput;
                            args[4] = fastCode;
                            args[7] = fact.OLAPKey.ToString();
                            MethodInfo loadMethod = myClassType.GetMethod("SaveDataExternal");
                            MethodInfo DisposeAllMethod = myClassType.GetMethod("DisposeAll");
                            string aa;
                            try
                            {
                                aa = (string)loadMethod.Invoke(myClass, args);
                                DisposeAllMethod.Invoke(myClass, null);
                            }
                            catch (Exception ex)
                            {
                                // Reflection wraps an exception thrown inside SaveDataExternal in
                                // a TargetInvocationException. The inner message is therefore the
                                // one reported, prefixed with "n:".
                                throw new Exception("n:" + ex.InnerException.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch adds a second prefix marking an error while exporting to the
                // external side. Its message includes any "n:" text from the inner catch.
                throw new Exception("导出至外部数据错误:"+ex.ToString());
            }//调用至外部系统
            // fieldKey is a breadcrumb for the final error message. It holds the last property
            // key, or on the Complex path the last attribute select statement.
            string fieldKey = "";
            string sql = "";
            try
            {
                // emptyAsNull is true here, so blank values clear the column to NULL. For example
                // {Name:"B", Memo:""} gives "[Name]=@f0,[Memo]=@f1" with @f1 NULL.
                List<SqlParameter> fieldParams = new List<SqlParameter>();
                if (fact.fromDimPropertyValue != null)
                {
                    foreach (string key1 in fact.fromDimPropertyValue.Keys)
                    {
                        fieldKey = key1;
                        if (i == 0)
                        {
                            sqlField += QuoteColumn(fieldKey) + "=" + AddFieldParameter(fieldParams, "f", fact.fromDimPropertyValue[fieldKey], true);
                        }
                        else
                        {
                            sqlField += "," + QuoteColumn(fieldKey) + "=" + AddFieldParameter(fieldParams, "f", fact.fromDimPropertyValue[fieldKey], true);
                        }
                        i++;
                    }
                }


                if (fact.FromWhere == "Dim")
                {
                    // Simple and Comon build the same statements. EditTime is updated, and ifdel
                    // is forced to '1' when fact.ifDel is 1 and to '0' otherwise, so any other
                    // ifDel value revives a deleted row.
                    if (fact.DimType == "Simple")
                    {
                        if (fact.ifDel.ToString() == "1")
                        {
                            if (sqlField == "")
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='1' where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }
                            else
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='1'," + sqlField + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }
                        }
                        else if (sqlField == "")
                        {
                            sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='0' where OLAPKey=@OLAPKey and RoleID=@RoleID";
                        }
                        else
                        {
                            sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='0'," + sqlField + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                        }

                        SqlCommand cmd = new SqlCommand(sql, cn);
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                        cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                        cmd.Parameters.AddWithValue("@EditTime", now);
                        cmd.Parameters.AddRange(fieldParams.ToArray());
                        cmd.ExecuteNonQuery();
                    }
                    else if (fact.DimType == "Comon") //Complex
                    {
                        if (fact.ifDel.ToString() == "1")
                        {
                            if (sqlField == "")
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='1' where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }
                            else
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='1'," + sqlField + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }
                        }
                        else if (sqlField == "")
                        {
                            sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='0' where OLAPKey=@OLAPKey and RoleID=@RoleID";
                        }
                        else
                        {
                            sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='0'," + sqlField + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                        }

                        SqlCommand cmd = new SqlCommand(sql, cn);
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                        cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                        cmd.Parameters.AddWithValue("@EditTime", now);
                        cmd.Parameters.AddRange(fieldParams.ToArray());
                        cmd.ExecuteNonQuery();
                    }
                    else if (fact.DimType == "Complex") //Complex
                    {
                        // Complex handles only ifDel 0 and 1. Any other value skips both the Dim
                        // and the attribute writes, though the Agent SetFatherPath call and the
                        // caches still run.
                        if (fact.ifDel.ToString() == "0")
                        {
                            if (sqlField == "")
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='0' where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }
                            else
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='0'," + sqlField + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }

                            SqlCommand cmd = new SqlCommand(sql, cn);
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                            cmd.Parameters.AddWithValue("@EditTime", now);
                            cmd.Parameters.AddRange(fieldParams.ToArray());
                            cmd.ExecuteNonQuery();
                            ////////////////////////属性字段处理
                            sql = "select top 1 olapattrikey from OLAP" + fact.NameKey + "AttriDim where OLAPKey=@OLAPKey and RoleID=@RoleID order by olapattrikey desc";
                            cmd.CommandText = sql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);

                            string ifExist = "";
                            object ds = cmd.ExecuteScalar();
                            fieldKey = sql;
                            if (ds != null)
                            {
                                ifExist = ds.ToString();
                            }
                            // When there is no attribute row at all, the attribute values are not
                            // written anywhere on this path.
                            if (ifExist != "")
                            {
                                // With ifTrace "1" attribute history is kept. The newest row is
                                // copied through the attriColumnstr column list, and the original
                                // is closed with ifDel 1 and EndTime now; Agent also clears its
                                // contract columns. The copy then gets the new values, fresh
                                // GenerateTime and StartTime, ifdel 0, ifLeaveKey 1 and ifEnterKey
                                // '1'. attriColumnstr must leave out the identity column, or the
                                // copy insert fails.
                                if (fact.ifTrace == "1")
                                {
                                    sql="insert into  OLAP" + fact.NameKey + "AttriDim(" + fact.attriColumnstr + ") select " + fact.attriColumnstr + " from OLAP" + fact.NameKey + "AttriDim where olapattrikey=" + ifExist + "; select SCOPE_IDENTITY()";
                                    cmd.CommandText = sql;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@olapattrikey", ifExist);
                                    // The copy's new key comes from SCOPE_IDENTITY and identifies
                                    // the row that receives the new values. The old key in ifExist
                                    // identifies the row that is closed.
                                    string olapattrikey = cmd.ExecuteScalar().ToString();
                                    if (fact.NameKey == "Agent")
                                    {
                                        sql = "Update OLAP" + fact.NameKey + "AttriDim set ifDel=1,EndTime=@EndTime,ContractTime=null,ContractEndTime=null,ContractName=null where olapattrikey=@olapattrikey";
                                    }
                                    else
                                    {
                                        sql = "Update OLAP" + fact.NameKey + "AttriDim set ifDel=1,EndTime=@EndTime where olapattrikey=@olapattrikey";
                                    }
                                    cmd.CommandText = sql;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@olapattrikey", ifExist);
                                    cmd.Parameters.AddWithValue("@EndTime", now);
                                    cmd.ExecuteNonQuery();
                                    sqlField = "";
                                    i = 0;
                                    List<SqlParameter> attriParams = new List<SqlParameter>();
                                    if (fact.fromDimAttriPropertyValue != null)
                                    {
                                        foreach (string key2 in fact.fromDimAttriPropertyValue.Keys)
                                        {
                                            // ContractName and ContractScript are never written on
                                            // this edit path; every other attribute key is.
                                            if (key2 == "ContractName")
                                            {
                                                continue;
                                            }
                                            if (key2 == "ContractScript")
                                            {
                                                continue;
                                            }
                                            if (i == 0)
                                            {
                                                sqlField += QuoteColumn(key2) + "=" + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key2], true);
                                            }
                                            else
                                            {
                                                sqlField += "," + QuoteColumn(key2) + "=" + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key2], true);
                                            }
                                            i++;
                                        }
                                    }
                                    if (sqlField == "")
                                    {
                                        sql = "update  OLAP" + fact.NameKey + "AttriDim set GenerateTime=@GenerateTime,StartTime=@StartTime,ifdel='0',ifLeaveKey=1,ifEnterKey='1' where olapattrikey='" +
                                               olapattrikey + "'";
                                    }
                                    else
                                    {
                                        sql = "update  OLAP" + fact.NameKey + "AttriDim set " + sqlField + ",GenerateTime=@GenerateTime,StartTime=@StartTime,ifdel='0',ifLeaveKey=1,ifEnterKey='1' where olapattrikey='" +
                                               olapattrikey + "'";
                                    }
                                    cmd.CommandText = sql;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@GenerateTime", now);
                                    cmd.Parameters.AddWithValue("@StartTime", now);
                                    cmd.Parameters.AddRange(attriParams.ToArray());
                                    cmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    // Without tracing, the newest attribute row is updated in
                                    // place and revived with ifdel 0 and ifLeaveKey 1. StartTime
                                    // and EndTime are left as they were.
                                    sqlField = "";
                                    i = 0;
                                    List<SqlParameter> attriParams = new List<SqlParameter>();
                                    if (fact.fromDimAttriPropertyValue != null)
                                    {
                                        foreach (string key2 in fact.fromDimAttriPropertyValue.Keys)
                                        {
                                            if (key2 == "ContractName")
                                            {
                                                continue;
                                            }
                                            if (key2 == "ContractScript")
                                            {
                                                continue;
                                            }
                                            if (i == 0)
                                            {
                                                sqlField += QuoteColumn(key2) + "=" + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key2], true);
                                            }
                                            else
                                            {
                                                sqlField += "," + QuoteColumn(key2) + "=" + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key2], true);
                                            }
                                            i++;
                                        }
                                    }
                                    string modifyparadata = "";
                                    if (sqlField == "")
                                    {
                                        modifyparadata = " set GenerateTime=@GenerateTime,ifdel='0',ifLeaveKey=1 ";
                                    }
                                    else
                                    {
                                        modifyparadata = " set " + sqlField + ",GenerateTime=@GenerateTime,ifdel='0',ifLeaveKey=1 ";
                                    }
                                    sql = "update  OLAP" + fact.NameKey + "AttriDim" + modifyparadata + " where olapattrikey=@olapattrikey";
                                    cmd.CommandText = sql;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@olapattrikey", ifExist);
                                    cmd.Parameters.AddWithValue("@GenerateTime", now);
                                    cmd.Parameters.AddRange(attriParams.ToArray());
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        else if (fact.ifDel.ToString() == "1")
                        {
                            // Deleting through Update flags the Dim row, then flags the newest
                            // attribute row ifdel 1 and ifLeaveKey 2 with the new attribute
                            // values. Unlike Delete, no EndTime is set here, and ContractName and
                            // ContractScript are included.
                            if (sqlField == "")
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='1' where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }
                            else
                            {
                                sql = "Update OLAP" + fact.NameKey + "Dim set EditTime=@EditTime,ifdel='1'," + sqlField + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
                            }

                            SqlCommand cmd = new SqlCommand(sql, cn);
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                            cmd.Parameters.AddWithValue("@EditTime", now);
                            cmd.Parameters.AddRange(fieldParams.ToArray());
                            cmd.ExecuteNonQuery();
                            ////////////////////////属性字段处理
                            sqlField = "";
                            i = 0;
                            List<SqlParameter> attriParams = new List<SqlParameter>();
                            if (fact.fromDimAttriPropertyValue != null)
                            {
                                foreach (string key1 in fact.fromDimAttriPropertyValue.Keys)
                                {
                                    if (i == 0)
                                    {
                                        sqlField += QuoteColumn(key1) + "=" + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key1], true);

                                    }
                                    else
                                    {
                                        sqlField += "," + QuoteColumn(key1) + "=" + AddFieldParameter(attriParams, "a", fact.fromDimAttriPropertyValue[key1], true);
                                    }
                                    i++;
                                }
                            }
                            sql = "select top 1 olapattrikey from OLAP" + fact.NameKey + "AttriDim where OLAPKey=@OLAPKey and RoleID=@RoleID order by olapattrikey desc";
                            cmd.CommandText = sql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                            cmd.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                            string ifExist = "";
                            object ds = cmd.ExecuteScalar();
                            fieldKey = sql;
                            if (ds != null)
                            {
                                ifExist = ds.ToString();
                            }
                            if (ifExist != "")
                            {
                                if (sqlField == "")
                                {
                                    sql = "Update OLAP" + fact.NameKey + "AttriDim set EditTime=@EditTime,ifdel=1,ifLeaveKey=2 where OLAPAttriKey='" + ifExist + "'";
                                }
                                else
                                {
                                    sql = "Update OLAP" + fact.NameKey + "AttriDim set EditTime=@EditTime,ifdel=1,ifLeaveKey=2 ," + sqlField + " where OLAPAttriKey='" + ifExist + "'";
                                }
                                cmd.CommandText = sql;
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@EditTime", now);
                                cmd.Parameters.AddRange(attriParams.ToArray());
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // SetFatherPath runs for every Complex Agent update, whatever ifDel is,
                        // after the attribute changes.
                        if (fact.NameKey == "Agent")
                        {
                            sql = "exec [SetFatherPath] '" + fact.OLAPKey.ToString() + "'";
                            SqlCommand cmd1 = new SqlCommand(sql, cn);
                            cmd1.Parameters.Clear();
                            cmd1.CommandTimeout = 0;
                            cmd1.ExecuteNonQuery();
                        }
                    }
                    // The leaf caches for the NameKey are emptied for every Dim update, whatever
                    // DimType is.
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex.ContainsKey(fact.NameKey))
                    {
                        Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex[fact.NameKey];

                        KeyArray.Clear();
                    }
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf.ContainsKey(fact.NameKey))
                    {
                        Dictionary<string, string> KeyArray = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf[fact.NameKey];

                        KeyArray.Clear();
                    }
                    if (fact.NameKey == "Agent")
                    {
                        Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                        Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                        dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                        if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimAttriPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimAttriPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                        // ifeditCach controls the agent entry patch, while the separate
                        // ifClearCach flag controls the six user caches. In Insert the single
                        // ifeditCach flag covers both.
                        if (fact.ifeditCach == "1")
                        {
                            dll.UpdateAgentUserCach(dataInput, "OLAPKey", "edit");
                        }
                        if (fact.ifClearCach == "1")
                        {
                            dll.UpdateAssessUserToResultCach(null, "TableID", "clear");
                            dll.UpdateAssessUserTrueFromChildCach(null, "TableID", "clear");
                            dll.UpdateAssessUserTrueFromCach(null, "TableID", "clear");
                            dll.UpdateOAUserToResultCach(null, "TableID", "clear");
                            dll.UpdateOAUserTrueFromChildCach(null, "TableID", "clear");
                            dll.UpdateOAUserTrueFromCach(null, "TableID", "clear");
                        }
                    }
                    else if (fact.NameKey == "OASolution")
                    {
                        Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                        Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                        dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                        if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimAttriPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimAttriPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                        // These caches are patched with "edit" unconditionally. Insert, by
                        // contrast, adds an entry only when the cache already has rows.
                        dll.UpdateOATypeCach(dataInput, "OLAPKey", "edit");
                    }
                    else if (fact.NameKey == "DimSolution")
                    {
                        Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                        Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                        dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                        if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimAttriPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimAttriPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                        dll.UpdateDimSolutionCach(dataInput, "OLAPKey", "edit");
                    }
                    else if (fact.NameKey == "OAStep")
                    {
                        dll.UpdateOAUserTrueFromCach(null, "TableID", "clear");
                    }
                    else if (fact.NameKey == "AssessSolution")
                    {
                        // AssessSolution applies the same renaming and TimeType codes as in Insert
                        // before the "edit" patch, again keeping doubled quotes in the main
                        // values.
                        Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                        Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                        dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                        if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimPropertyValue.Keys)
                            {
                                string realKey = key3;
                                string realValue = fact.fromDimPropertyValue[key3];
                                if (key3 == "Chose2Key")
                                {
                                    realKey = "TimeType";
                                    if (fact.fromDimPropertyValue[key3] == "1")
                                    {
                                        realValue = "Y";
                                    }
                                    else if (fact.fromDimPropertyValue[key3] == "2")
                                    {
                                        realValue = "Q";
                                    }
                                    else if (fact.fromDimPropertyValue[key3] == "3")
                                    {
                                        realValue = "YM";
                                    }
                                    else if (fact.fromDimPropertyValue[key3] == "4")
                                    {
                                        realValue = "YMD";
                                    }
                                    else
                                    {
                                        realValue = "Y";
                                    }

                                }
                                else if (key3 == "Chose4Key")
                                {
                                    realKey = "MarkType";
                                }
                                else if (key3 == "Count1")
                                {
                                    realKey = "BadPoint";
                                }
                                else if (key3 == "Count2")
                                {
                                    realKey = "NormalPoint";
                                }
                                else if (key3 == "Count3")
                                {
                                    realKey = "GoodPoint";
                                }
                                else if (key3 == "Count4")
                                {
                                    realKey = "SupperPoint";
                                }
                                else if (key3 == "Script10")
                                {
                                    realKey = "DimPower";
                                }
                                else if (key3 == "Script9")
                                {
                                    realKey = "ViewData";
                                }
                                else if (key3 == "Script10")
                                {
                                    realKey = "DimPower";
                                }
                                else if (key3 == "Support1")
                                {
                                    realKey = "TypeIdenty";
                                }
                                else if (key3 == "Support1")
                                {
                                    realKey = "TypeIdenty";
                                }
                                dataInputChild.Add(realKey, realValue);
                            }
                        }
                        if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimAttriPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimAttriPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                        dll.UpdateAssessTypeCach(dataInput, "OLAPKey", "edit");
                    }
                    else if (fact.NameKey == "AssessStep")
                    {
                        dll.UpdateAssessUserTrueFromCach(null, "TableID", "clear");
                    }
                    else if (fact.NameKey == "SaaSClient")
                    {
                        Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                        Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                        dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                        if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimAttriPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimAttriPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                        dll.UpdateSaaSClientCach(dataInput, "OLAPKey", "edit");
                    }
                    else if (fact.NameKey == "DashBoard")
                    {
                        Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                        Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                        dataInputChild.Add("OLAPKey", fact.OLAPKey.ToString());
                        if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        if (fact.fromDimAttriPropertyValue != null) //判断是否有要插入的字段
                        {
                            foreach (string key3 in fact.fromDimAttriPropertyValue.Keys)
                            {
                                dataInputChild.Add(key3, fact.fromDimAttriPropertyValue[key3].Replace("''", "'"));
                            }
                        }
                        dataInput.Add(fact.OLAPKey.ToString(), dataInputChild);
                        dll.UpdateDashBoardCach(dataInput, "OLAPKey", "edit");
                    }
                }
                else if (fact.FromWhere == "Cube")
                {
                    // A Cube update with no field values writes nothing and also skips the cache
                    // refresh. Otherwise GenerateTime is overwritten with the edit time, and the
                    // row is matched by TableID and RoleID.
                    if (sqlField != "")
                    {
                        sql = "Update " + fact.CubeID.Replace("Cube", "") + "Bill set GenerateTime=@EditTime, " + sqlField + " where TableID=@TableID and RoleID=@RoleID";

                        SqlCommand cmd = new SqlCommand(sql, cn);
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                        cmd.Parameters.AddWithValue("@TableID", fact.TableID);
                        cmd.Parameters.AddWithValue("@EditTime", now);
                        cmd.Parameters.AddRange(fieldParams.ToArray());
                        cmd.ExecuteNonQuery();
                        if (fact.CubeID == "CubeKPINameTrans")
                        {
                            Dictionary<string, Dictionary<string, string>> dataInput = new Dictionary<string, Dictionary<string, string>>();
                            Dictionary<string, string> dataInputChild = new Dictionary<string, string>();
                            dataInputChild.Add("TableID", fact.TableID.ToString());

                            if (fact.fromDimPropertyValue != null) //判断是否有要插入的字段
                            {
                                foreach (string key3 in fact.fromDimPropertyValue.Keys)
                                {
                                    dataInputChild.Add(key3, fact.fromDimPropertyValue[key3].Replace("''", "'"));
                                }
                            }
                            dataInput.Add(fact.TableID.ToString(), dataInputChild);
                            dll.UpdateKPINameTransCach(dataInput, "TableID", "edit");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The final wrapper joins FromWhere, DimType, the fieldKey breadcrumb, the
                // exception text, the last SQL and the last column list with '|' into one message.
                throw new Exception("保存数据错误:" + fact.FromWhere + "|" + fact.DimType + "|" + fieldKey + "|" + ex.ToString() + "|" + sql + "|" + sqlField);
            }
            // DisposeAll is reached only when no stage threw.
            dll.DisposeAll();
        }
        /// <summary>
        /// Wraps a column name in square brackets and doubles any ']' inside it, so the bracket
        /// stays part of the name. For example "a]b" becomes "[a]]b]".
        /// </summary>
        private static string QuoteColumn(string column)
        {
            return "[" + column.Replace("]", "]]") + "]";
        }
        private static string AddFieldParameter(List<SqlParameter> fieldParams, string prefix, string value, bool emptyAsNull)
        {
            if (value == null)
            {
                value = "";
            }
            string paramName = "@" + prefix + fieldParams.Count.ToString();
            object paramValue;
            // With emptyAsNull set, a value that is empty after removing spaces binds as DBNull,
            // so ("  ", true) binds NULL. Only the space character is stripped, so a tab-only
            // value is still kept as text.
            if (emptyAsNull && value.Replace(" ", "") == "")
            {
                paramValue = DBNull.Value;
            }
            else
            {
                // Without emptyAsNull, a blank or all-space value is stored as given after quote
                // collapsing.
                paramValue = value.Replace("''", "'");
            }
            fieldParams.Add(new SqlParameter(paramName, paramValue));
            return paramName;
        }

    }
}
