/*
 * Holds the connection and the KPI result tables of one instance, plus shared helpers. The string
 * helpers treat text as separator-delimited segments numbered from 1, and the database helpers are
 * thin ADO.NET readers and writers over SQL Server. Most database methods take a connection
 * argument; GetValueRunSQL, getNextRecorderNum and the cache loaders use cnOKcon instead. Table,
 * column and condition text is pasted into the SQL, while key and target values go through
 * parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace DLLforSatisfyWeb
{
    /// <summary>
    /// SatisfyWeb 的公共帮助类：连接、字符串、通用数据库读写、缓存、KPI 引擎（分在几个 partial 文件中）
    /// </summary>
    public partial class DLLforSatisfyWeb
    {
        /// <summary>调用方设置并打开的连接，本类中没有连接参数的方法都用它</summary>
        public SqlConnection cnOKcon;

        /// <summary>GetKPIValue / GetKPIGoal 的结果表（每个时间段一行，列 Value）</summary>
        public DataTable FactResultDt;
        public DataTable GoalResultDt;

        public DLLforSatisfyWeb()
        {
            EnsureResultTables();
        }

        #region 释放
        /// <summary>释放本对象自己的结果表，不碰连接</summary>
        public void DisposeAll()
        {
            DisposeAll("");
        }

        public void DisposeAll(string flag)
        {
            // Each table is disposed and set to null, so a second call does nothing, and code
            // reading FactResultDt or GoalResultDt afterwards gets null.
            if (FactResultDt != null) { FactResultDt.Dispose(); FactResultDt = null; }
            if (GoalResultDt != null) { GoalResultDt.Dispose(); GoalResultDt = null; }
        }
        #endregion

        #region 字符串
        /// <summary>取 source 按 separator 分开的第 position 段（从 1 开始），没有则返回 ""</summary>
        public string GetSubString(string source, string separator, int position)
        {
            // Empty segments count. ("a||c", "|", 2) gives "" and ("a|b|c", "|", 2) gives "b";
            // position 4 of "a|b|c" gives "".
            if (string.IsNullOrEmpty(source) || position < 1) return "";
            string[] parts = source.Split(new string[] { separator }, StringSplitOptions.None);
            return position <= parts.Length ? parts[position - 1] : "";
        }

        /// <summary>把 source 的第 position 段换成 newValue</summary>
        public string SetSubString(string source, string separator, int position, string newValue)
        {
            // A null source splits into one empty segment. A position out of range returns source
            // unchanged, null included. Example: ("a|b|c", "|", 2, "x") gives "a|x|c".
            string[] parts = (source ?? "").Split(new string[] { separator }, StringSplitOptions.None);
            if (position < 1 || position > parts.Length) return source;
            parts[position - 1] = newValue;
            return string.Join(separator, parts);
        }

        /// <summary>source 中 separator 出现的次数</summary>
        public int CountSubString(string source, string separator)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(separator)) return 0;
            // Counts non-overlapping matches from the length that Replace removes. "a||b|" with
            // "|" gives (5 − 2) / 1 = 3, and "aaa" with "aa" gives (3 − 1) / 2 = 1.
            return (source.Length - source.Replace(separator, "").Length) / separator.Length;
        }

        /// <summary>list 按 separator 分开后是否含有 item</summary>
        public bool splitContain(string list, string separator, string item)
        {
            // Whole segments are compared, case-sensitively. ("1,2,12", ",", "2") is true, but
            // ("12", ",", "1") is false. A null list splits into one empty segment, which matches
            // item "".
            return Array.IndexOf((list ?? "").Split(new string[] { separator }, StringSplitOptions.None), item) >= 0;
        }
        #endregion

        #region 通用数据库读写
        /// <summary>代理人 a 及其最新一条属性行 b</summary>
        const string LatestAttriJoin = "OLAPAgentDim a left join OLAPAgentAttriDim b on b.OLAPAttriKey=(select max(OLAPAttriKey) from OLAPAgentAttriDim where OLAPKey=a.OLAPKey)";

        static string WhereOf(string keyColumn, string extraWhere)
        {
            // Only the key value is a parameter. keyColumn and extraWhere go into the SQL as text,
            // and extraWhere is joined with and, so it must be a complete condition of its own.
            string where = " where " + keyColumn + "=@KeyValue";
            if (!string.IsNullOrEmpty(extraWhere))
                where += " and " + extraWhere;
            return where;
        }

        /// <summary>取 table 中 keyColumn=keyValue 的第一行的 valueColumn，没有则 ""</summary>
        public string GetValueFromDB(string keyColumn, string keyValue, SqlConnection cn, string table, string valueColumn, string extraWhere)
        {
            using (SqlCommand cmd = new SqlCommand("select " + valueColumn + " from " + table + WhereOf(keyColumn, extraWhere), cn))
            {
                cmd.Parameters.AddWithValue("@KeyValue", keyValue ?? "");
                // ExecuteScalar gives the first column of the first row. No row and NULL both come
                // back as "".
                object o = cmd.ExecuteScalar();
                return o == null || o == DBNull.Value ? "" : o.ToString();
            }
        }

        public void UpdateValueFromDB(string keyColumn, string keyValue, SqlConnection cn, string table, string targetColumn, string targetValue, string extraWhere)
        {
            using (SqlCommand cmd = new SqlCommand("update " + table + " set " + targetColumn + "=@TargetValue" + WhereOf(keyColumn, extraWhere), cn))
            {
                cmd.Parameters.AddWithValue("@KeyValue", keyValue ?? "");
                // A null targetValue writes NULL. Every row matching the key and extraWhere is
                // updated.
                cmd.Parameters.AddWithValue("@TargetValue", (object)targetValue ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        public ArrayList GetValuesFromDB(string keyColumn, string keyValue, SqlConnection cn, string table, string columns, string extraWhere)
        {
            return GetValuesFromDB("", keyColumn, keyValue, cn, table, columns, extraWhere, "|");
        }

        public ArrayList GetValuesFromDB(string prefix, string keyColumn, string keyValue, SqlConnection cn, string table, string columns, string extraWhere)
        {
            return GetValuesFromDB(prefix, keyColumn, keyValue, cn, table, columns, extraWhere, "|");
        }

        /// <summary>取 table 中 keyColumn=keyValue 的各行，每行的 columns 以 separator 连成一个字符串</summary>
        public ArrayList GetValuesFromDB(string prefix, string keyColumn, string keyValue, SqlConnection cn, string table, string columns, string extraWhere, string separator)
        {
            ArrayList rows = new ArrayList();
            using (SqlCommand cmd = new SqlCommand("select " + columns + " from " + table + WhereOf(keyColumn, extraWhere), cn))
            {
                cmd.Parameters.AddWithValue("@KeyValue", keyValue ?? "");
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Each row becomes prefix plus its fields joined by separator. Example:
                        // prefix "x" and row (5, "Tom", NULL) give "x5|Tom|".
                        StringBuilder row = new StringBuilder(prefix);
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            if (i > 0) row.Append(separator);
                            row.Append(FieldText(dr, i));
                        }
                        rows.Add(row.ToString());
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// 同 8 个参数的形式，再加界面的查询条件：searchConditionStr 经 getSearchConditionStr 变成条件，
        /// 与 keyColumn、extraWhere 一起作 where。表取别名 a，条件中的 a.列 指的就是它
        /// </summary>
        public ArrayList GetValuesFromDB(string prefix, string keyColumn, string keyValue, SqlConnection cn, string table, string columns, string extraWhere, string separator, string fromWhere, string dimType, string nameKey, string searchConditionStr, string specialCube)
        {
            string where = "", searchColumns = "", subWhere = "", contrastWhere = "";
            // No definitions are passed, so for a Complex dimType every unqualified column is
            // taken from a. contrastType is "", and only the main condition is used here.
            getSearchConditionStr(fromWhere, dimType, nameKey, null, null, searchConditionStr, specialCube, "", ref where, ref searchColumns, ref subWhere, ref contrastWhere);
            if (where != "")
                extraWhere = string.IsNullOrEmpty(extraWhere) ? where : where + " and " + extraWhere;
            // The alias a is added here, so a.-qualified search columns point at this table.
            return GetValuesFromDB(prefix, keyColumn, keyValue, cn, table + " a", columns, extraWhere, separator);
        }

        static string FieldText(SqlDataReader dr, int i)
        {
            if (dr.IsDBNull(i)) return "";
            object o = dr.GetValue(i);
            // NULL becomes "". Dates are written as yyyy-MM-dd HH:mm:ss with a 24-hour clock;
            // other values use ToString, which follows the current culture.
            return o is DateTime ? ((DateTime)o).ToString("yyyy-MM-dd HH:mm:ss") : o.ToString();
        }

        /// <summary>在 cnOKcon 上执行 SELECT，结果作为 DataTable 返回</summary>
        public DataTable GetValueRunSQL(string sql)
        {
            DataTable dt = new DataTable();
            // Fill opens cnOKcon itself when it is closed and closes it again afterwards; an open
            // connection is left open.
            using (SqlDataAdapter da = new SqlDataAdapter(sql, cnOKcon))
                da.Fill(dt);
            return dt;
        }

        /// <summary>
        /// 预警：取角色 roleID 下满足条件 sqlCondition 的员工（OLAPAgentDim a，最新属性行 b），
        /// 条件中可用 @StartTime、@EndTime 两个参数
        /// </summary>
        public DataTable GetValuefromSQL2(string roleID, string sqlCondition, SqlConnection cn, string startTime, string endTime)
        {
            string sql = "select a.OLAPKey,a.MainDemoName from " + LatestAttriJoin + " where a.RoleID=@RoleID and a.ifLeaf=1 and a.IfDel=0";
            // The caller's condition is wrapped in parentheses, so an or inside it stays within
            // the role, leaf and IfDel filters.
            if (!string.IsNullOrEmpty(sqlCondition) && sqlCondition.Trim() != "")
                sql += " and (" + sqlCondition + ")";
            DataTable dt = new DataTable();
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                cmd.Parameters.AddWithValue("@RoleID", roleID ?? "");
                // Both time parameters are always sent, whether or not sqlCondition uses them.
                // Null values are sent as "".
                cmd.Parameters.AddWithValue("@StartTime", startTime ?? "");
                cmd.Parameters.AddWithValue("@EndTime", endTime ?? "");
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    da.Fill(dt);
            }
            return dt;
        }

        /// <summary>订单表 OAOrderFactBill</summary>
        public DataTable LoadOrderBill(SqlConnection cn)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter da = new SqlDataAdapter("select * from OAOrderFactBill", cn))
                da.Fill(dt);
            return dt;
        }

        /// <summary>
        /// 下一个单据号：prefix + 流水号（补零到 numLength 位），流水号 = 表中同前缀、同长度的最大号 + 1
        /// </summary>
        public string getNextRecorderNum(string prefix, string tableName, string column, int numLength)
        {
            prefix = prefix ?? "";
            long max = 0;
            using (SqlCommand cmd = new SqlCommand("select " + column + " from " + tableName + " where " + column + " is not null", cnOKcon))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (dr.IsDBNull(0)) continue;
                        string num = dr.GetValue(0).ToString();
                        // Only values of exactly prefix + numLength characters that start with
                        // prefix (in any case) count. Example: prefix "PO", numLength 4 and values
                        // PO0007, PO0012, PO12, XX0099 give max 12 and the result "PO0013".
                        if (num.Length != prefix.Length + numLength || !num.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
                        long n;
                        if (long.TryParse(num.Substring(prefix.Length), out n) && n > max) max = n;
                    }
                }
            }
            // With no matching value, max stays 0 and the first number is 1, padded, such as
            // "PO0001".
            return prefix + (max + 1).ToString().PadLeft(numLength, '0');
        }
        #endregion
    }
}
