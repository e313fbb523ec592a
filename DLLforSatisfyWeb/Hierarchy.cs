/*
 * Answers questions about OLAP…Dim hierarchies, where each row points to its parent through
 * FatherKey: the descendants of a node, whether one node lies above another, and whether a node is
 * a leaf. On that basis it turns the UI search-condition string into SQL conditions and checks for
 * duplicate values before a save. It also expands assignment rows that name departments into rows
 * for leaf agents, and reads the cube folders and cubes of CubeNameTrans with their KPIs from
 * KPINameTransBill. Dimension names pass through HierTable, and search columns and operators pass
 * through regular expressions, before they go into SQL text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DLLforSatisfyWeb
{
    /// <summary>立方（CubeNameTrans 的一行）及其指标列表，供立方选择页（CubeHelper）使用</summary>
    public class CubeItem
    {
        /// <summary>
        /// GetCubeItem also turns CubeID into the fact-table name. KPIItems stays empty for cubes
        /// read by GetCubeTypes.
        /// </summary>
        public string CubeID = "";
        public string RoleID = "";
        public string Name = "";
        public List<KPIItem> KPIItems = new List<KPIItem>();
    }

    /// <summary>立方的一个指标（KPINameTransBill 的一行）</summary>
    public class KPIItem
    {
        public long ID;
        public string Name = "";
    }

    /// <summary>
    /// 维度层级（下级、上级）、查询条件、重复检验，以及立方树
    /// </summary>
    public partial class DLLforSatisfyWeb
    {
        #region 定义列
        /// <summary>
        /// CubeDefination / OAMainCubeDefination 的标准列（以 | 连成一行后按位置读）：
        /// 2 ifShow，9 ifHide（打印时改写），21 ifReadOnly，22 ifCellEdit，28 SolutionRoleKey，33 ifPrint
        /// </summary>
        public string getDefinitionStr()
        {
            // Names repeat (ifShow at 2 and 7, SearchDim at 25 to 27), so rows are read by
            // position, not by name. getSearchConditionStr takes fromAttri from position 4.
            return "SQLColumnName,ifShow,ControlNameStr,fromAttri,DimDemoName,Length,ifShow,ifMust,ifHide,Position," +
                   "XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim," +
                   "ifReadOnly,ifCellEdit,PostFix,ifDialogHide,SearchDim,SearchDim,SearchDim,SolutionRoleKey,CubeID,ifCheckDunplicate," +
                   "ETLTargetColumnName,showorder,ifPrint";
        }
        #endregion

        #region 查询条件
        /// <summary>
        /// 把界面的查询条件串变成 SQL 条件。条件串：各条以 ~ 分开，每条 "列?运算符?值"，
        /// 运算符 = &lt;&gt; &gt; &gt;= &lt; &lt;= like in（in 的值以 , 分开）。列名可带表别名（a.列）。
        /// 不带别名的列：复杂维度（dimType Complex）按定义的 fromAttri（第 4 段）加 a.（主表）或 b.（属性表）。
        /// 输出：whereCondition 主条件；searchCondition 用到的列（以 , 分开）；
        /// subCondition 子查询用的条件（复杂维度的别名换成 c./d.，其余同主条件）；
        /// fromWhereCondition 对比用条件：contrastType 为 "1"（同比）时日期值提前一年，其余同主条件。
        /// 值按 SQL 文本写进条件（单引号加倍），因为调用方把条件拼进自己的语句。
        /// </summary>
        public void getSearchConditionStr(string fromWhere, string dimType, string nameKey, ArrayList definitions, DataView definitionView, string searchConditionStr, string specialCube, string contrastType, ref string whereCondition, ref string searchCondition, ref string subCondition, ref string fromWhereCondition)
        {
            whereCondition = "";
            searchCondition = "";
            subCondition = "";
            fromWhereCondition = "";
            // Null or blank input leaves all four outputs empty.
            if (searchConditionStr == null || searchConditionStr.Trim() == "") return;

            // 定义中各列来自主表（0）还是属性表（1）
            Dictionary<string, string> fromAttri = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (definitions != null)
            {
                foreach (object row in definitions)
                    fromAttri[GetSubString(row.ToString(), "|", 1)] = GetSubString(row.ToString(), "|", 4);
            }
            // Rows of definitionView are applied after definitions, so for the same column (names
            // compared ignoring case) the view wins.
            if (definitionView != null && definitionView.Table != null
                && definitionView.Table.Columns.Contains("SQLColumnName") && definitionView.Table.Columns.Contains("fromAttri"))
            {
                foreach (DataRowView r in definitionView)
                    fromAttri[r["SQLColumnName"].ToString()] = r["fromAttri"].ToString();
            }
            bool complex = dimType == "Complex";

            List<string> main = new List<string>();
            List<string> sub = new List<string>();
            List<string> contrast = new List<string>();
            List<string> columns = new List<string>();
            foreach (string item in searchConditionStr.Split('~'))
            {
                if (item.Trim() == "") continue;
                string[] part = item.Split('?');
                if (part.Length < 3) throw new ArgumentException("查询条件格式不对：" + item);
                string column = part[0].Trim();
                string op = part[1].Trim().ToLower();
                // Everything after the second ? is the value, joined again with ?, so a value may
                // itself contain ?. The value is not trimmed. The operator is lowered, so LIKE is
                // accepted.
                string value = string.Join("?", part, 2, part.Length - 2);
                // Column names are limited to word characters with at most one alias. A failing
                // item throws ArgumentException, and the outputs stay at the "" they were given
                // above.
                if (!Regex.IsMatch(column, @"^(\w+\.)?\w+$")) throw new ArgumentException("查询列名不对：" + column);
                if (op != "=" && op != "<>" && op != ">" && op != ">=" && op != "<" && op != "<=" && op != "like" && op != "in")
                    throw new ArgumentException("查询运算符不对：" + op);

                string mainColumn = column, subColumn = column;
                // Example with dimType Complex and no definitions:
                // "MainDemoName?like?Li~b.PositionKey?in?3,4" gives where "a.MainDemoName like
                // '%Li%' and b.PositionKey in ('3','4')" and sub "c.MainDemoName like '%Li%' and
                // d.PositionKey in ('3','4')".
                if (complex && column.IndexOf('.') < 0)
                {
                    string attri;
                    bool isAttri = fromAttri.TryGetValue(column, out attri) && attri == "1";
                    mainColumn = (isAttri ? "b." : "a.") + column;
                    subColumn = (isAttri ? "d." : "c.") + column;
                }
                else if (complex)
                {
                    // Only a leading a. or b. is renamed; any other alias passes unchanged into
                    // the subquery condition.
                    subColumn = Regex.Replace(column, @"^a\.", "c.");
                    subColumn = Regex.Replace(subColumn, @"^b\.", "d.");
                }
                // The column is recorded as written, before any alias is added, so the example
                // above gives "MainDemoName,b.PositionKey".
                columns.Add(column);
                main.Add(HierCondition(mainColumn, op, value, false));
                sub.Add(HierCondition(subColumn, op, value, false));
                contrast.Add(HierCondition(mainColumn, op, value, contrastType == "1"));
            }
            whereCondition = string.Join(" and ", main.ToArray());
            searchCondition = string.Join(",", columns.ToArray());
            subCondition = string.Join(" and ", sub.ToArray());
            fromWhereCondition = string.Join(" and ", contrast.ToArray());
        }

        /// <summary>一条条件；lastYear 时能解析成日期的值提前一年</summary>
        static string HierCondition(string column, string op, string value, bool lastYear)
        {
            // Each in item is trimmed and quoted on its own, so "3, 4" gives ('3','4').
            if (op == "in")
            {
                List<string> items = new List<string>();
                foreach (string v in value.Split(','))
                    items.Add(HierLiteral(v.Trim(), lastYear));
                return column + " in (" + string.Join(",", items.ToArray()) + ")";
            }
            // like always looks for the value anywhere in the column and never shifts a date.
            // Other operators are written without spaces, for example a.Score>='60'.
            if (op == "like")
                return column + " like " + HierLiteral("%" + value + "%", false);
            return column + op + HierLiteral(value, lastYear);
        }

        static string HierLiteral(string value, bool lastYear)
        {
            DateTime d;
            // A value is shifted only if it starts with a four-digit year and a month and also
            // parses. It is moved back one year and written as yyyy-M-d, which drops any time
            // part; other values are kept as written.
            if (lastYear && Regex.IsMatch(value, @"^\d{4}-\d{1,2}(-\d{1,2})?") && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                value = d.AddYears(-1).ToString("yyyy-M-d");
            // Single quotes are doubled, so the value stays one string literal when the caller
            // pastes the condition into its statement.
            return "'" + value.Replace("'", "''") + "'";
        }
        #endregion

        #region 重复检验
        /// <summary>
        /// 保存前的重复检验：表 titleOrTable 中（维度表 OLAP…Dim 只看未删除的行）
        /// 角色 roleID 下除 excludeKey 外是否已有列 column 等于 value 的行，有则 "1"，否则 "0"。
        /// dimOrTable 为同步类型，检验时不用。
        /// </summary>
        public string ifCheckDimDunplicate(string dimOrTable, string excludeKey, string column, string roleID, string value, string titleOrTable)
        {
            string table = titleOrTable ?? "";
            // Table and column must be plain identifiers; anything else returns "0" without a
            // query.
            if (!Regex.IsMatch(table, @"^[A-Za-z_]\w*$") || !Regex.IsMatch(column ?? "", @"^[A-Za-z_]\w*$")) return "0";
            bool isDim = table.StartsWith("OLAP", StringComparison.OrdinalIgnoreCase) && table.EndsWith("Dim", StringComparison.OrdinalIgnoreCase);
            string keyColumn = isDim ? "OLAPKey" : "TableID";
            string sql = "select count(*) from " + table + " where " + column + "=@Value and RoleID=@RoleID";
            if (isDim) sql += " and IfDel=0";
            long exclude;
            // A non-numeric or empty excludeKey adds no exclusion, so every matching row counts.
            // Example: OLAPAgentDim, MainDemoName and excludeKey "15" give "select count(*) …
            // where MainDemoName=@Value and RoleID=@RoleID and IfDel=0 and OLAPKey<>@Exclude".
            bool hasExclude = long.TryParse((excludeKey ?? "").Trim(), out exclude);
            if (hasExclude) sql += " and " + keyColumn + "<>@Exclude";
            using (SqlCommand cmd = new SqlCommand(sql, cnOKcon))
            {
                cmd.Parameters.AddWithValue("@Value", value ?? "");
                cmd.Parameters.AddWithValue("@RoleID", roleID ?? "");
                if (hasExclude) cmd.Parameters.AddWithValue("@Exclude", exclude);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0 ? "1" : "0";
            }
        }
        #endregion

        #region 分配对象展开
        /// <summary>
        /// 把工资/考核的分配对象（toRows：TableID, ToID, tousertype, SearchConditionSQLStr…）展开成最终人员：
        /// 人员（叶子）原样保留；部门（非叶子，"2" 为全部）展开为其下所有在职人员，
        /// 该行的 SearchConditionSQLStr 和参数 searchConditionSQLStr（人员表 a、属性表 b 上的条件）限定范围。
        /// 同一人只出现一次；结果放进 result（列同 toRows）并返回。
        /// </summary>
        public DataTable setUserTo(string searchConditionValue, DataTable toRows, DataTable result, string searchConditionSQLStr)
        {
            // A result that already has columns keeps its rows. One with no columns is replaced by
            // an empty clone of toRows, so callers must use the returned table.
            if (result == null) result = new DataTable();
            if (toRows == null) return result;
            if (result.Columns.Count == 0) result = toRows.Clone();
            // seen is local to this call. Duplicates are removed across toRows, keeping the first
            // occurrence, but rows that result held before are not checked.
            Dictionary<string, bool> seen = new Dictionary<string, bool>();
            foreach (DataRow row in toRows.Rows)
            {
                string toID = row["ToID"].ToString();
                if (toID == "") continue;
                string rowCondition = toRows.Columns.Contains("SearchConditionSQLStr") ? row["SearchConditionSQLStr"].ToString() : "";
                // A row passes through as it is only when it names one leaf agent and neither
                // condition is set. A leaf with a condition runs the query below; its leaf-only
                // descendant list includes itself, so the condition decides whether it stays.
                if (toID != "2" && HierIsLeaf("Agent", toID) && rowCondition.Trim() == "" && (searchConditionSQLStr ?? "").Trim() == "")
                {
                    if (!seen.ContainsKey(toID)) { seen[toID] = true; result.ImportRow(row); }
                    continue;
                }
                string sql = "select a.OLAPKey as ToID,a.MainDemoName,a.FatherKeyValue,b.PositionKeyValue,a.SourceKey,a.FatherKey,a.XMLIcon,convert(varchar(50),b.PersonSiSolutionKey) as PersonSiSolutionKey" +
                             " from " + LatestAttriJoin + " where a.ifLeaf=1 and a.IfDel=0 and a.OLAPKey<>1";
                // ToID "2" means no key filter. Otherwise only leaf descendants are used, with
                // quotes stripped for the numeric in-list, and an empty list becomes in (-1).
                string keys = toID == "2" ? "2" : GetChildsbyFatherID("Agent", toID, "1");
                if (keys != "2") sql += " and a.OLAPKey in (" + (keys == "" ? "-1" : keys.Replace("'", "")) + ")";
                if (rowCondition.Trim() != "") sql += " and (" + rowCondition + ")";
                if ((searchConditionSQLStr ?? "").Trim() != "") sql += " and (" + searchConditionSQLStr + ")";
                using (SqlCommand cmd = new SqlCommand(sql, cnOKcon))
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (seen.ContainsKey(dr[0].ToString())) continue;
                        seen[dr[0].ToString()] = true;
                        DataRow n = result.NewRow();
                        // The new row starts with the source row's values. The query's columns
                        // then overwrite those with the same name through SetCell, which converts
                        // the text to the column type and skips columns that result lacks.
                        // tousertype is then forced to "1".
                        foreach (DataColumn c in toRows.Columns)
                            if (result.Columns.Contains(c.ColumnName)) n[c.ColumnName] = row[c];
                        for (int i = 0; i < dr.FieldCount; i++)
                            SetCell(n, dr.GetName(i), dr[i].ToString());
                        SetCell(n, "tousertype", "1");
                        result.Rows.Add(n);
                    }
                }
            }
            return result;
        }
        #endregion

        #region 下级
        /// <summary>
        /// fatherKey 及其全部下级在维度 nameKey（表 OLAP&lt;nameKey&gt;Dim，沿 FatherKey）中的键，
        /// 以 'k1','k2' 形式返回（调用方直接放进 in (…) 或去掉引号）。
        /// fatherKey 为空或 "2"（根）时返回 "2"，表示全部。ifCompute 为 "1" 时只要叶子（人员）。
        /// </summary>
        public string GetChildsbyFatherID(string nameKey, string fatherKey)
        {
            return GetChildsbyFatherID(nameKey, fatherKey, "");
        }

        public string GetChildsbyFatherID(string nameKey, string fatherKey, string ifCompute)
        {
            // Spaces and surrounding quotes are stripped, so "'12'" and "12" are the same key. The
            // "2" answer means all and is not a key list, so callers test for it.
            fatherKey = (fatherKey ?? "").Trim().Trim('\'');
            if (fatherKey == "" || fatherKey == "2") return "2";
            // The two-argument form passes "", which means every descendant, leaves and non-leaves
            // alike.
            return HierDescendants(nameKey, fatherKey, ifCompute == "1" ? "leaf" : "all");
        }

        /// <summary>同 GetChildsbyFatherID，只要非叶子（部门）；根 "2" 也列出全部部门</summary>
        public string GetChildsbyFatherIDNoLeaf(string nameKey, string fatherKey, string ifCompute)
        {
            fatherKey = (fatherKey ?? "").Trim().Trim('\'');
            // Unlike GetChildsbyFatherID, an empty key gives "" here, and "2" is searched like any
            // other node.
            if (fatherKey == "") return "";
            return HierDescendants(nameKey, fatherKey, "noleaf");
        }

        /// <summary>读维度的 OLAPKey / FatherKey / ifLeaf，从 fatherKey 往下走</summary>
        string HierDescendants(string nameKey, string fatherKey, string kind)
        {
            long root;
            if (!long.TryParse(fatherKey, out root)) return "";
            Dictionary<long, List<long>> children = new Dictionary<long, List<long>>();
            Dictionary<long, bool> leaf = new Dictionary<long, bool>();
            // The whole dimension table is read once and the tree is built in memory, so the walk
            // costs one query at any depth.
            using (SqlCommand cmd = new SqlCommand("select OLAPKey,FatherKey,ifLeaf from " + HierTable(nameKey), cnOKcon))
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    long key = Convert.ToInt64(dr.GetValue(0));
                    // A NULL FatherKey counts as parent 0. ifLeaf means leaf only when it equals
                    // 1, whatever its numeric or bit type.
                    long father = dr.IsDBNull(1) ? 0 : Convert.ToInt64(dr.GetValue(1));
                    leaf[key] = !dr.IsDBNull(2) && Convert.ToDouble(dr.GetValue(2)) == 1;
                    // A row that is its own parent is not linked as a child, so it cannot send the
                    // walk round on itself.
                    if (key == father) continue;
                    List<long> list;
                    if (!children.TryGetValue(father, out list)) children[father] = list = new List<long>();
                    list.Add(key);
                }
            }
            if (!leaf.ContainsKey(root)) return "'" + root + "'";   // 不存在的节点：只有它自己，查询得到空结果
            List<string> keys = new List<string>();
            Dictionary<long, bool> visited = new Dictionary<long, bool>();
            Queue<long> queue = new Queue<long>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                long k = queue.Dequeue();
                if (visited.ContainsKey(k)) continue;
                visited[k] = true;
                // The start node is included when it matches kind, and key 1 is never listed.
                // Example: 10 has children 11 (leaf) and 12, and 12 has leaf 13. all gives
                // '10','11','12','13' (breadth-first), leaf gives '11','13', and noleaf gives
                // '10','12'.
                if (k != 1 && (kind == "all" || (kind == "leaf") == leaf[k]))
                    keys.Add("'" + k.ToString() + "'");
                List<long> list;
                if (children.TryGetValue(k, out list))
                    foreach (long c in list) queue.Enqueue(c);
            }
            return string.Join(",", keys.ToArray());
        }

        bool HierIsLeaf(string nameKey, string key)
        {
            long k;
            // A non-numeric or unknown key counts as not a leaf.
            if (!long.TryParse(key, out k)) return false;
            using (SqlCommand cmd = new SqlCommand("select ifLeaf from " + HierTable(nameKey) + " where OLAPKey=@OLAPKey", cnOKcon))
            {
                cmd.Parameters.AddWithValue("@OLAPKey", k);
                object o = cmd.ExecuteScalar();
                return o != null && o != DBNull.Value && Convert.ToDouble(o) == 1;
            }
        }

        static string HierTable(string nameKey)
        {
            // The name becomes part of a table name, so only word characters are allowed; anything
            // else throws ArgumentException.
            if (!Regex.IsMatch(nameKey ?? "", @"^\w+$")) throw new ArgumentException("维度名不对：" + nameKey);
            return "OLAP" + nameKey + "Dim";
        }
        #endregion

        #region 上级
        /// <summary>
        /// ancestorKey 是否为 childKey 的上级（沿 FatherKey 往上，含本身），是则 "1"，否则 "0"。
        /// agentView 为按 olapkey 排序的维度表（有 FatherKey 列）时在其中查找，否则查库。
        /// </summary>
        public string isAnce(string nameKey, SqlConnection cn, string ancestorKey, string childKey, DataView agentView)
        {
            string target = (ancestorKey ?? "").Trim();
            string current = (childKey ?? "").Trim();
            if (target == "" || current == "") return "0";
            // FindRows searches by the view's sort key, so the view is used only when Sort is
            // exactly olapkey in any case. "OLAPKey ASC" or no sort falls back to the database.
            bool useView = agentView != null && agentView.Table != null && agentView.Table.Columns.Contains("FatherKey")
                && (agentView.Sort ?? "").Trim().ToLower() == "olapkey";
            Dictionary<string, bool> visited = new Dictionary<string, bool>();
            // The walk ends at an empty or "0" father, or at a key seen before, which also stops
            // cycles. Keys compare as text. Example: for the chain 13 to 12 to 10, ancestorKey
            // "10" and childKey "13" visit 13 and 12, then find 10 and return "1".
            while (current != "" && current != "0" && !visited.ContainsKey(current))
            {
                if (current == target) return "1";
                visited[current] = true;
                string father = null;
                if (useView)
                {
                    DataRowView[] rows = agentView.FindRows(HierKeyValue(agentView, current));
                    if (rows.Length > 0) father = rows[0]["FatherKey"].ToString();
                }
                // A key missing from the view is looked up in the database on cn, or on cnOKcon
                // when cn is null. A non-numeric key ends the walk with "0".
                if (father == null)
                {
                    long k;
                    if (!long.TryParse(current, out k)) break;
                    using (SqlCommand cmd = new SqlCommand("select FatherKey from " + HierTable(nameKey) + " where OLAPKey=@OLAPKey", cn ?? cnOKcon))
                    {
                        cmd.Parameters.AddWithValue("@OLAPKey", k);
                        object o = cmd.ExecuteScalar();
                        father = o == null || o == DBNull.Value ? "" : o.ToString();
                    }
                }
                current = father.Trim();
            }
            return "0";
        }

        static object HierKeyValue(DataView view, string key)
        {
            // The key is converted to the OLAPKey column type so that FindRows compares like with
            // like. A string that does not convert is passed as it is.
            Type t = view.Table.Columns.Contains("OLAPKey") ? view.Table.Columns["OLAPKey"].DataType : typeof(string);
            try { return Convert.ChangeType(key, t, CultureInfo.InvariantCulture); }
            catch (FormatException) { return key; }
        }
        #endregion

        #region 立方树
        /// <summary>
        /// 立方 cubeID（CubeNameTrans.CubeID）及其指标：事实表为 cubeID 去掉 "Cube" 加 "Bill" 的
        /// 基础指标（KPINameTransBill.FactTable）。没有该立方时返回只有 CubeID、指标为空的对象。
        /// </summary>
        public CubeItem GetCubeItem(string cubeID)
        {
            CubeItem item = new CubeItem();
            item.CubeID = cubeID ?? "";
            using (SqlCommand cmd = new SqlCommand("select top 1 RoleID,MainDemoName from CubeNameTrans where CubeID=@CubeID", cnOKcon))
            {
                cmd.Parameters.AddWithValue("@CubeID", item.CubeID);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        item.RoleID = Text(dr, 0);
                        item.Name = Text(dr, 1);
                    }
                }
            }
            // The first reader is closed by its using block before this command runs, because a
            // connection carries only one open reader at a time unless MARS is on.
            using (SqlCommand cmd = new SqlCommand("select TableID,MainDemoName from KPINameTransBill where FactTable=@FactTable order by TableID", cnOKcon))
            {
                // Every "Cube" is removed from the ID and "Bill" is appended, so "SalesCube" gives
                // "SalesBill". A cube missing from CubeNameTrans still gets its KPIs looked up
                // this way.
                cmd.Parameters.AddWithValue("@FactTable", item.CubeID.Replace("Cube", "") + "Bill");
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        KPIItem k = new KPIItem();
                        k.ID = Convert.ToInt64(dr.GetValue(0));
                        k.Name = Text(dr, 1);
                        item.KPIItems.Add(k);
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// 立方树 treeNum 中角色 userID 的文件夹（CubeNameTrans 中 ifLeaf=0 的行，按 ShowOrder），
        /// 每个文件夹带其下的立方（FatherKey = 文件夹 TableID 且 ifLeaf=1 的行）。
        /// 文件夹的 CubeID 为其 CubeID 列，空则用 TableID。
        /// </summary>
        public List<SurveyModel.CubeType> GetCubeTypes(string userID, string treeNum)
        {
            List<SurveyModel.CubeType> types = new List<SurveyModel.CubeType>();
            Dictionary<long, SurveyModel.CubeType> byKey = new Dictionary<long, SurveyModel.CubeType>();
            // Folders are limited to the tree. Cubes are read below for the role only and matched
            // to a folder by FatherKey, so cubes whose parent is not one of these folders are
            // skipped.
            using (SqlCommand cmd = new SqlCommand("select TableID,CubeID,MainDemoName from CubeNameTrans where RoleID=@RoleID and TreeNum=@TreeNum and ifLeaf=0 order by ShowOrder,TableID", cnOKcon))
            {
                cmd.Parameters.AddWithValue("@RoleID", userID ?? "");
                cmd.Parameters.AddWithValue("@TreeNum", treeNum ?? "");
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SurveyModel.CubeType t = new SurveyModel.CubeType();
                        long key = Convert.ToInt64(dr.GetValue(0));
                        // An empty CubeID column falls back to the folder's TableID.
                        t.CubeID = Text(dr, 1) == "" ? key.ToString() : Text(dr, 1);
                        t.Name = Text(dr, 2);
                        types.Add(t);
                        byKey[key] = t;
                    }
                }
            }
            // With no folders there is nothing to attach cubes to, so the second query is skipped.
            if (types.Count == 0) return types;
            using (SqlCommand cmd = new SqlCommand("select FatherKey,CubeID,RoleID,MainDemoName from CubeNameTrans where RoleID=@RoleID and ifLeaf=1 order by ShowOrder,TableID", cnOKcon))
            {
                cmd.Parameters.AddWithValue("@RoleID", userID ?? "");
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // A cube with no FatherKey belongs to no folder.
                        if (dr.IsDBNull(0)) continue;
                        SurveyModel.CubeType t;
                        if (!byKey.TryGetValue(Convert.ToInt64(dr.GetValue(0)), out t)) continue;
                        CubeItem c = new CubeItem();
                        c.CubeID = Text(dr, 1);
                        c.RoleID = Text(dr, 2);
                        c.Name = Text(dr, 3);
                        t.CubeItems.Add(c);
                    }
                }
            }
            return types;
        }
        #endregion
    }
}
