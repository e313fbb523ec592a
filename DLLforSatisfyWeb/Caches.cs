/*
 * Keeps process-wide static DataTable caches that every instance shares, loads them from SQL
 * Server, and patches them after saves instead of rereading the database. Three caches are
 * double-buffered. A reader calls a Load…Cach method, which under cachLock reads the database when
 * needed, counts the reader against the current slot and returns "0" or "1" to say which table to
 * read. Update…Cach methods patch these caches through PatchDouble, which copies any slot that has
 * readers. The single tables with an Update method are patched through PatchSingle under a lock on
 * the table itself. Every patch goes through PatchTable and SetCell, which turn string values into
 * the column types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace DLLforSatisfyWeb
{
    /// <summary>
    /// 进程内的静态缓存（所有请求共用）：系统参数、代理人、考核对象等双缓冲表，
    /// 以及各模型类保存后用 Update…Cach 打补丁的缓存表
    /// </summary>
    public partial class DLLforSatisfyWeb
    {
        #region 双缓冲缓存
        // 读者先调 Load…Cach()，得到 "0" 就读 XxxCach，"1" 就读 XxxTempCach，读完把对应计数器减一。
        // 有读者的那一份不在原处改：补丁打在副本上，副本放进另一份（或换掉引用），当前标记随之切换。
        // 当前那一份没有行（从没装过或被 Clear() 了）就重新读库。

        /// <summary>系统参数表 SysPara（ParaID, ParaValue）</summary>
        public static DataTable SysParaCach = new DataTable();
        /// <summary>
        /// Second slot of the system-parameter double buffer. The two counters count readers of
        /// each slot. sysparaCurrent is "0" or "1", or "" while nothing is loaded or after a clear;
        /// "" makes the next load read the database.
        /// </summary>
        public static DataTable SysParaTempCach = new DataTable();
        public static int sysparaUsedInt = 0;
        public static int sysparaTempUsedInt = 0;
        static string sysparaCurrent = "";

        /// <summary>代理人表 OLAPAgentDim 及其最新一条属性（OLAPAgentAttriDim）</summary>
        public static DataTable AgentUserCach = new DataTable();
        public static DataTable AgentUserTempCach = new DataTable();
        public static int agentuserUsedInt = 0;
        public static int agentuserTempUsedInt = 0;
        static string agentuserCurrent = "";

        /// <summary>考核对象（AssessTo）及其人员信息，列 ToID 为被考核人</summary>
        public static DataTable assessUserToResultCach = new DataTable();
        public static DataTable assessUserToResultTempCach = new DataTable();
        public static int assessusertoresultUsedInt = 0;
        public static int assessusertoresultTempUsedInt = 0;
        static string assessusertoresultCurrent = "";
        /// <summary>
        /// TypeID of the last base-table load. LoadAssessUserToResultCach rereads when a caller
        /// asks for a different TypeID, so the cache holds one TypeID's objects at a time, or all
        /// of them for "".
        /// </summary>
        static string assessusertoresultFilter = "";

        /// <summary>
        /// Static, so one lock covers every instance. All double-buffer loads and patches take it,
        /// and so does the patch of dtassessUserToResultCach.
        /// </summary>
        static readonly object cachLock = new object();
        #endregion

        #region 单份缓存
        /// <summary>
        /// Single-copy caches. Each one is patched in place by its Update…Cach method while the
        /// table itself is locked, so patches to different tables do not wait for each other.
        /// </summary>
        public static DataTable ChartCach = new DataTable();
        public static DataTable ReportCach = new DataTable();
        public static DataTable DashBoardCach = new DataTable();
        public static DataTable DimSolutionCach = new DataTable();
        public static DataTable KPINameTransCach = new DataTable();
        public static DataTable SaaSClientCach = new DataTable();
        public static DataTable assessTypeCach = new DataTable();
        public static DataTable oaTypeCach = new DataTable();

        /// <summary>考核/OA 流程的缓存：考核对象、步骤处理人、子处理人（AssessTo/OATo 改了就清空）</summary>
        public static DataTable dtassessUserToResultCach = new DataTable();
        /// <summary>
        /// dtassessStepArrayCach is patched by UpdateAssessUserTrueFromCach and dtoaStepArrayCach
        /// by UpdateOAUserTrueFromCach; the child tables are patched by the …ChildCach methods.
        /// </summary>
        public static DataTable dtassessStepArrayCach = new DataTable();
        public static DataTable dtassessUsertruefromchildCach = new DataTable();
        public static DataTable dtoaUserToResultCach = new DataTable();
        public static DataTable dtoaStepArrayCach = new DataTable();
        public static DataTable dtoaUsertruefromchildCach = new DataTable();

        /// <summary>按维度（NameKey 或立方类型）的成员代码缓存，清空内层字典即失效</summary>
        public static Dictionary<string, Dictionary<string, string>> UserArrayLeaf = new Dictionary<string, Dictionary<string, string>>();
        public static Dictionary<string, Dictionary<string, string>> UserArrayLeafComplex = new Dictionary<string, Dictionary<string, string>>();
        public static Dictionary<string, Dictionary<string, string>> UserArrayNoLeaf = new Dictionary<string, Dictionary<string, string>>();
        public static Hashtable UserArrayAllCach = new Hashtable();
        public static Dictionary<string, string> DemicArray = new Dictionary<string, string>();
        #endregion

        #region 装载
        /// <summary>本对象的连接；调用方没设 cnOKcon 时临时开一个 HROK 连接</summary>
        DataTable FillCach(string sql, Dictionary<string, object> paras)
        {
            // The connection is borrowed only when cnOKcon is set and open. Otherwise a new
            // connection is opened from the HROK connection string, and this call owns it.
            SqlConnection cn = cnOKcon;
            bool own = cn == null || cn.State != ConnectionState.Open;
            if (own)
            {
                cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
                cn.Open();
            }
            try
            {
                DataTable dt = new DataTable();
                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    if (paras != null)
                        foreach (KeyValuePair<string, object> p in paras)
                            cmd.Parameters.AddWithValue(p.Key, p.Value);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(dt);
                }
                return dt;
            }
            finally
            {
                // Only a connection opened here is disposed, even when the query throws. A
                // borrowed cnOKcon stays open for the caller.
                if (own) cn.Dispose();
            }
        }

        /// <summary>
        /// 双缓冲缓存的读者入口：reload 或当前份没有行时读库（fill），新表装进没人读的那一份并切换过去；
        /// 给当前份的计数器加一，返回它的标记
        /// </summary>
        static string LoadDouble(Func<DataTable> fill, bool reload, ref DataTable cach0, ref DataTable cach1, ref int used0, ref int used1, ref string current)
        {
            lock (cachLock)
            {
                // When current is "", the test stops before the slot check, so a first call always
                // fills.
                if (reload || current == "" || (current == "0" ? cach0 : cach1).Rows.Count == 0)
                {
                    // Slot 0 takes the new table whenever its counter is zero or less; otherwise
                    // slot 1 takes it. Example: used0 = 2, used1 = 0, reload gives cach1 = new
                    // table, current = "1", used1 = 1, and "1" is returned. The two readers of
                    // slot 0 keep their old table.
                    if (used0 <= 0) { cach0 = fill(); current = "0"; }
                    else { cach1 = fill(); current = "1"; }
                }
                // The count goes up on every call, also when nothing was loaded, so each call is
                // matched by one decrement from the reader.
                if (current == "0") used0++; else used1++;
                return current;
            }
        }

        public string LoadSysParaCach()
        {
            // With reload false, the parameters are read once and then kept until no slot is
            // current or the current slot has no rows.
            return LoadDouble(() => FillCach("select ParaID,ParaValue from SysPara", null), false, ref SysParaCach, ref SysParaTempCach, ref sysparaUsedInt, ref sysparaTempUsedInt, ref sysparaCurrent);
        }

        /// <summary>代理人的查询：OLAPAgentDim 全部列，加上最新属性行里主表没有的列</summary>
        string AgentUserSQL()
        {
            // where 1=0 returns no rows but the full column schema, which is all that is needed to
            // build the column list. Both schema reads run on every call.
            DataTable dim = FillCach("select * from OLAPAgentDim where 1=0", null);
            DataTable attri = FillCach("select * from OLAPAgentAttriDim where 1=0", null);
            string sql = "select a.*";
            // Attribute columns whose name also exists on OLAPAgentDim are left out, so the joined
            // result has no duplicate names. Example: dim (OLAPKey, MainDemoName) and attri
            // (OLAPAttriKey, OLAPKey, PositionKey) give "select
            // a.*,b.[OLAPAttriKey],b.[PositionKey] from …".
            foreach (DataColumn c in attri.Columns)
                if (!dim.Columns.Contains(c.ColumnName))
                    sql += ",b.[" + c.ColumnName + "]";
            return sql + " from " + LatestAttriJoin;
        }

        public string LoadAgentUserCach()
        {
            return LoadDouble(() => FillCach(AgentUserSQL(), null), false, ref AgentUserCach, ref AgentUserTempCach, ref agentuserUsedInt, ref agentuserTempUsedInt, ref agentuserCurrent);
        }

        /// <summary>代理人表（不经缓存），供页面按 olapkey 查找</summary>
        public DataTable LoadAgentUser(SqlConnection cn)
        {
            // FillCach reads cnOKcon, so the caller's connection is swapped in for this one query
            // and the old value is put back in finally, even on error. A null or closed cn makes
            // FillCach open its own HROK connection.
            SqlConnection old = cnOKcon;
            cnOKcon = cn;
            try { return FillCach(AgentUserSQL(), null); }
            finally { cnOKcon = old; }
        }

        /// <summary>
        /// 考核对象缓存：AssessTo 的每个对象（ToID）及其姓名、员工ID、部门、岗位。
        /// TypeID 不为空时只取该考核方案的对象。dtassessUserToResultCach 是装好的底表，被清空时重新读库。
        /// </summary>
        public string LoadAssessUserToResultCach(string TypeID)
        {
            // The fill refreshes the base table and returns a Copy for the buffer slot. The base
            // is therefore never the same object as either slot, and patching one never changes
            // the other.
            Func<DataTable> fill = () =>
            {
                string sql = "select t.AssessToID as ToID,t.TypeID,t.RoleID,u.MainDemoName,u.SourceKey,u.FatherKey,u.FatherKeyValue,u.PositionKey,u.PositionKeyValue from AssessTo t inner join (" +
                             AgentUserSQL() + ") u on u.OLAPKey=t.AssessToID";
                Dictionary<string, object> paras = null;
                // An empty TypeID loads every AssessTo row. Any other value goes in as the @TypeID
                // parameter.
                if (TypeID != "")
                {
                    sql += " where t.TypeID=@TypeID";
                    paras = new Dictionary<string, object>();
                    paras.Add("@TypeID", TypeID);
                }
                dtassessUserToResultCach = FillCach(sql, paras);
                assessusertoresultFilter = TypeID;
                return dtassessUserToResultCach.Copy();
            };
            // The reload test reads the filter and the base row count under cachLock, which
            // LoadDouble takes again (Monitor locks are reentrant). The fill and its queries also
            // run while the lock is held. Example: last filter "5", now "", forces a reload of all
            // objects. The same TypeID with a non-empty base forces none.
            lock (cachLock)
                return LoadDouble(fill, assessusertoresultFilter != TypeID || dtassessUserToResultCach.Rows.Count == 0, ref assessUserToResultCach, ref assessUserToResultTempCach,
                    ref assessusertoresultUsedInt, ref assessusertoresultTempUsedInt, ref assessusertoresultCurrent);
        }
        #endregion

        #region 打补丁
        /// <summary>
        /// 按 action 修改缓存表 dt：add 加行（同主键的旧行换掉），edit 改 keyColumn 对得上的行，del 删这些行，clear 清空。
        /// rows：主键值 -> (列名 -> 新值)；内层没有 keyColumn 时用外层的主键值。表里没有的列不管。
        /// 值转不成列的类型时整表清空，下次重新读库。
        /// </summary>
        static void PatchTable(DataTable dt, Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            // clear is handled before any check, so it empties even a table without the key
            // column, or when rows is null.
            if (action == "clear")
            {
                dt.Clear();
                return;
            }
            // A table with no columns has never been loaded, so there is nothing to patch.
            if (rows == null || dt.Columns.Count == 0 || !dt.Columns.Contains(keyColumn))
                return;
            try
            {
                foreach (KeyValuePair<string, Dictionary<string, string>> r in rows)
                {
                    // A key in the inner dictionary wins over the outer one. Keys are compared as
                    // text through ToString, so a row with Int64 key 7 matches "7" but not "07".
                    string key = r.Value != null && r.Value.ContainsKey(keyColumn) ? r.Value[keyColumn] : r.Key;
                    if (action == "add")
                    {
                        // 缓存装载时已读到这一行的，先去掉旧的
                        for (int i = dt.Rows.Count - 1; i >= 0; i--)
                            if (dt.Rows[i][keyColumn].ToString() == key) dt.Rows.RemoveAt(i);
                        // The key is set first and then all inner values, so new rows always carry
                        // the key. Columns not given keep their DefaultValue, which is DBNull
                        // unless the column sets one.
                        DataRow nr = dt.NewRow();
                        SetCell(nr, keyColumn, key);
                        SetCells(nr, r.Value);
                        dt.Rows.Add(nr);
                        continue;
                    }
                    // Rows.RemoveAt removes the row at once, so the loop runs backwards to keep
                    // the remaining indexes valid. Every matching row is edited or removed, not
                    // only the first.
                    for (int i = dt.Rows.Count - 1; i >= 0; i--)
                    {
                        DataRow row = dt.Rows[i];
                        if (row.RowState == DataRowState.Deleted || row[keyColumn].ToString() != key)
                            continue;
                        if (action == "edit")
                            SetCells(row, r.Value);
                        else if (action == "del")
                            dt.Rows.RemoveAt(i);
                    }
                }
                // AcceptChanges marks all rows Unchanged. An action other than add, edit, del or
                // clear changes no rows.
                dt.AcceptChanges();
            }
            catch (FormatException)
            {
                // A value that does not convert (a bad date, text in a number column, a number too
                // large) empties the whole table rather than leaving it half patched. For a
                // double-buffer slot or the assess base table, the zero row count makes the next
                // load reread the database.
                dt.Clear();
            }
            catch (InvalidCastException)
            {
                dt.Clear();
            }
            catch (OverflowException)
            {
                dt.Clear();
            }
        }

        static void SetCells(DataRow row, Dictionary<string, string> values)
        {
            if (values == null) return;
            foreach (KeyValuePair<string, string> v in values)
                SetCell(row, v.Key, v.Value);
        }

        /// <summary>
        /// DateTime values parse with the current culture. For bool, "1" or "true" in any case
        /// gives true and anything else false. Other types go through Convert.ChangeType with the
        /// invariant culture: "12" into an Int64 column gives 12, and "1.5" into Int32 throws
        /// FormatException.
        /// </summary>
        static void SetCell(DataRow row, string column, string value)
        {
            // Columns that the table does not have are skipped, so a values dictionary may carry
            // extra fields.
            DataColumn c = row.Table.Columns[column];
            if (c == null) return;
            // && binds tighter than ||. So null always becomes DBNull, while "" becomes DBNull
            // only in non-string columns and stays "" in string columns.
            if (value == null || value == "" && c.DataType != typeof(string))
                row[c] = DBNull.Value;
            else if (c.DataType == typeof(DateTime))
                row[c] = DateTime.Parse(value);
            else if (c.DataType == typeof(bool))
                row[c] = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            else
                row[c] = Convert.ChangeType(value, c.DataType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 双缓冲缓存打补丁：clear 让两份都失效（没人读的那份清空，有人读的换成空表）；
        /// 其余在当前份上改，当前份有读者时改副本，副本放进空闲的那一份并切换过去
        /// </summary>
        static void PatchDouble(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action,
            ref DataTable cach0, ref DataTable cach1, int used0, int used1, ref string current)
        {
            lock (cachLock)
            {
                // A clear leaves no slot current, so the next load rereads. A slot with readers is
                // replaced by a new empty table instead of being cleared in place, so those
                // readers keep the rows they are working through.
                if (action == "clear")
                {
                    current = "";
                    if (used0 <= 0) cach0.Clear(); else cach0 = new DataTable();
                    if (used1 <= 0) cach1.Clear(); else cach1 = new DataTable();
                    return;
                }
                // With no current slot nothing is loaded, so there is nothing to patch; the next
                // load reads fresh data anyway.
                if (current == "") return;
                DataTable cur = current == "0" ? cach0 : cach1;
                if ((current == "0" ? used0 : used1) <= 0)
                {
                    PatchTable(cur, rows, keyColumn, action);
                    return;
                }
                // Readers are on the current slot, so the patch goes to a copy. Example: current
                // "0", used0 = 1, used1 = 0 gives cach1 = patched copy and current = "1"; the
                // reader of slot 0 finishes on the unpatched table. If both slots have readers,
                // the copy replaces the current slot's reference, and old readers keep the table
                // they already hold.
                DataTable copy = cur.Copy();
                PatchTable(copy, rows, keyColumn, action);
                if (current == "0" && used1 <= 0) { cach1 = copy; current = "1"; }
                else if (current == "1" && used0 <= 0) { cach0 = copy; current = "0"; }
                else if (current == "0") cach0 = copy;
                else cach1 = copy;
            }
        }

        static void PatchSingle(DataTable dt, Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            // The table is its own lock object, so two patches of the same table run one after the
            // other.
            lock (dt)
                PatchTable(dt, rows, keyColumn, action);
        }

        public void UpdateAgentUserCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchDouble(rows, keyColumn, action, ref AgentUserCach, ref AgentUserTempCach, agentuserUsedInt, agentuserTempUsedInt, ref agentuserCurrent);
        }

        public void UpdateAssessUserToResultCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            // The base table is patched too, so it stays in step with the buffers. A clear empties
            // it, which makes the next LoadAssessUserToResultCach reread with its TypeID.
            lock (cachLock)
                PatchTable(dtassessUserToResultCach, rows, keyColumn, action);
            PatchDouble(rows, keyColumn, action, ref assessUserToResultCach, ref assessUserToResultTempCach, assessusertoresultUsedInt, assessusertoresultTempUsedInt, ref assessusertoresultCurrent);
        }

        public void UpdateAssessUserTrueFromCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(dtassessStepArrayCach, rows, keyColumn, action);
        }

        public void UpdateAssessUserTrueFromChildCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(dtassessUsertruefromchildCach, rows, keyColumn, action);
        }

        public void UpdateOAUserToResultCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(dtoaUserToResultCach, rows, keyColumn, action);
        }

        public void UpdateOAUserTrueFromCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(dtoaStepArrayCach, rows, keyColumn, action);
        }

        public void UpdateOAUserTrueFromChildCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(dtoaUsertruefromchildCach, rows, keyColumn, action);
        }

        public void UpdateAssessTypeCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(assessTypeCach, rows, keyColumn, action);
        }

        public void UpdateOATypeCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(oaTypeCach, rows, keyColumn, action);
        }

        public void UpdateDimSolutionCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(DimSolutionCach, rows, keyColumn, action);
        }

        public void UpdateSaaSClientCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(SaaSClientCach, rows, keyColumn, action);
        }

        public void UpdateDashBoardCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(DashBoardCach, rows, keyColumn, action);
        }

        public void UpdateKPINameTransCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(KPINameTransCach, rows, keyColumn, action);
        }

        public void UpdateChartCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(ChartCach, rows, keyColumn, action);
        }

        public void UpdateReportCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
            PatchSingle(ReportCach, rows, keyColumn, action);
        }

        // 表单、立方定义、OA 主立方定义、维度定义：本库不缓存这些表，保存后没有要改的
        public void UpdateWorkFormCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
        }

        public void UpdateCubeDefinationCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
        }

        public void UpdateOAMainCubeDefinationCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
        }

        public void UpdateDimDefinationCach(Dictionary<string, Dictionary<string, string>> rows, string keyColumn, string action)
        {
        }
        #endregion
    }
}
