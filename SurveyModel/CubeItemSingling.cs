/*
 * Computes result values for one person, or for a list of people, and writes them as rows of a
 * bill table whose name is fact.CubeID with "Cube" removed and "Bill" appended. CaculTable works
 * out one result column at a time. It expands the column's formula into its original items,
 * evaluates each item through CaculKPI and sums the results over one or more department keys. It
 * stores "sqlcolumn|value" in hasdealed. UpdateSingle, Insert and InsertSalaryAll turn hasdealed
 * into SQL SET lists or column and value lists, and SaveSingle and SaveSalaryAll parse
 * fact.ConditionStr to decide how often Insert or InsertSalaryAll runs. The four public
 * dictionaries are caches shared by every call on one instance; only InsertSalaryAll clears three
 * of them, once per person.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using DLLforSatisfyWeb;

namespace SurveyModel
{
    /// <summary>
    /// 单个报表算数
    /// </summary>
    public class CubeItemSingling
    {
        private CubeItemSingle _CubeItemSingle;
        /// <summary>
        /// Cache from a formula string to the list of original items that
        /// web.GetOriginalKPIFromFomula extracted from it. CaculTable fills it, and no shown method
        /// clears it, so one expansion is reused for every person and every call on this instance.
        /// </summary>
        public Dictionary<string, ArrayList> orj = new Dictionary<string, ArrayList>();

        /// <summary>
        /// Keyed by result column name (part 3 of an inputArray entry); each value is
        /// "sqlcolumnname|value". A key being present means that column is already computed, so
        /// CaculTable returns the stored value instead of evaluating again. Because keys are kept
        /// sorted, the column list and the value list built from separate loops over it come out in
        /// the same order.
        /// </summary>
        public SortedDictionary<string, string> hasdealed = new SortedDictionary<string, string>();
        /// <summary>
        /// Cache of raw item values from CaculKPI, keyed by the bracketed item followed by the
        /// department key. For example, item Sales for department D1 is stored under "[Sales]D1",
        /// so the same item for another department is evaluated separately.
        /// </summary>
        public Dictionary<string, string> kpivalues = new Dictionary<string, string>();
        /// <summary>
        /// Cache from a user ID to the comma-separated department keys returned by
        /// web.GetSalesDepart. It is used only when a formula carries POINTDEPARTKEY of type 2, and
        /// it saves a lookup per formula for the same user.
        /// </summary>
        public Dictionary<string, string> cubedeparts = new Dictionary<string, string>();

        public CubeItemSingling()
        {
            
        }

        public void Load()
        {
            this._CubeItemSingle = new CubeItemSingle();            
        }

        /// <summary>
        /// AddWithValue infers the SQL type from the runtime type of the value. A null value is
        /// replaced by an empty string so that every named parameter is sent with a value.
        /// </summary>
        private static void AddParameter(SqlCommand cmd, string name, object value)
        {
            cmd.Parameters.AddWithValue(name, value ?? "");
        }

        /// <summary>
        /// Prepares text for embedding between single quotes in T-SQL by doubling each quote. For
        /// example, it's becomes it''s. Null yields an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps an identifier in square brackets and doubles any closing bracket inside it. For
        /// example, a]b becomes [a]]b], and null becomes [].
        /// </summary>
        private static string SqlName(string value)
        {
            return "[" + (value ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        ///     更新单条数据
        /// </summary>
        /// <param name="web">FUNCTION对象</param>
        /// <param name="cn">连接对象</param>
        /// <param name="fact">结果对象</param>
        /// <param name="excepcolumn">排除的sk相同的指标对应的字段</param>
        public void UpdateSingle(DLLforSatisfyWeb.DLLforSatisfyWeb web, SqlConnection cn, ref CubeItemSingle fact, string excepcolumn)
        {
            // Recomputes every input column except excepcolumn and rewrites them on the existing
            // bill row for this role, salary solution, month and agent. Values already in
            // hasdealed from earlier calls on this instance are reused and written again, because
            // this method does not clear the caches.
            string strsql = "";
            baseKPIClass basekpiL = new baseKPIClass();
            Dictionary<string, string> paras = new Dictionary<string, string>();

            // Only the combination of FromType "updatesingle" and SpecialCube "Salary" does any
            // work; any other combination returns without touching the database.
            if (fact.FromType.Equals("updatesingle") && fact.SpecialCube.Equals("Salary"))
            {                
                string sqlcolumnname = "";
                string tablecolumnname = "";
                string kpistr = "";
                string dimdemoname = "";
                // Each inputArray entry is a "|"-separated string read by web.GetSubString. Part 1
                // is the SQL column, part 2 the formula, part 3 the result column name used as the
                // hasdealed key, part 4 a display name and part 5 a mode flag.
                for (int i = 0; i < fact.inputArray.Count; i++)
                {
                    tablecolumnname = web.GetSubString(fact.inputArray[i].ToString(), "|", 3);
                    kpistr = web.GetSubString(fact.inputArray[i].ToString(), "|", 2);
                    sqlcolumnname = web.GetSubString(fact.inputArray[i].ToString(), "|", 1);
                    dimdemoname = web.GetSubString(fact.inputArray[i].ToString(), "|", 4);
                    // Mode "2" replaces the formula with a direct reference to the stored column
                    // only when leavesaveflag is "1"; mode "1" always does. For example, column
                    // Salary3 gives the formula "[Salary3]", which CaculTable treats as a single
                    // item.
                    if (web.GetSubString(fact.inputArray[i].ToString(), "|", 5) == "2")
                    {
                        if (fact.leavesaveflag == "1")
                        {
                            kpistr = "[" + tablecolumnname + "]";
                        }
                    }
                    else if (web.GetSubString(fact.inputArray[i].ToString(), "|", 5) == "1")
                    {
                        kpistr = "[" + tablecolumnname + "]";                        
                    }
                    // Skipping here only stops this loop from starting the column. CaculTable can
                    // still compute it when another formula's item refers to its result column.
                    if (!sqlcolumnname.Equals(excepcolumn))
                    {
                        CaculTable(dimdemoname, sqlcolumnname, kpistr, tablecolumnname, web, ref fact, ref this.hasdealed, ref this.kpivalues);
                    }
                }
                // Builds the SET list from every entry in hasdealed. A value of exactly "NULL" is
                // written bare so the column becomes SQL NULL, and any other value is quoted after
                // all its single quotes are stripped. For example, "Salary1|1200.5" gives
                // Salary1='1200.5' and "Fare2|NULL" gives Fare2=NULL.
                string strSetList = "";
                foreach (string str in this.hasdealed.Keys)
                {
                    if (web.GetSubString(this.hasdealed[str], "|", 2) == "NULL")
                    {
                        if (strSetList == "")
                        {
                            strSetList = web.GetSubString(this.hasdealed[str], "|", 1) + "=" + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'","");
                        }
                        else
                        {
                            strSetList = strSetList + "," + web.GetSubString(this.hasdealed[str], "|", 1) + "=" + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "");
                        }
                    }
                    else
                    {
                        if (strSetList == "")
                        {
                            strSetList = web.GetSubString(this.hasdealed[str], "|", 1) + "="+"'"+ web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "")+"'";
                        }
                        else
                        {
                            strSetList = strSetList + "," + web.GetSubString(this.hasdealed[str], "|", 1) + "='" + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "") + "'";
                        }
                    }
                }
                // Replace removes every occurrence of "Cube" in CubeID, so SalaryCube targets
                // SalaryBill. StartTimeFrom is the year-month text in TimeTargetStr with "-1"
                // appended, which selects day 1 of that month. The row to update is matched only
                // through parameters; the column names and values come from the SET list built
                // above.
                strsql = "update " + fact.CubeID.Replace("Cube", "") + "Bill set " + strSetList + " where RoleID=@RoleID and SalarySolutionKey=@SalarySolutionKey and StartTimeFrom=@StartTimeFrom and AgentKey=@AgentKey";
                SqlCommand cmd = new SqlCommand(strsql, cn);
                cmd.CommandText = strsql;
                AddParameter(cmd, "@RoleID", fact.RoleID);
                AddParameter(cmd, "@SalarySolutionKey", fact.SalarySolutionKey);
                AddParameter(cmd, "@StartTimeFrom", fact.TimeTargetStr + "-1");
                AddParameter(cmd, "@AgentKey", fact.UserID);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The original exception becomes text, so callers catch a plain Exception that
                    // carries the failing SQL after a "|" separator.
                    throw new Exception(ex.ToString()+"|"+strsql);
                }
            }
        }

        /// <summary>
        ///     保存单个人员明细
        /// </summary>
        /// <param name="web">FUNCTION对象</param>
        /// <param name="cn">DB连接对象</param>
        /// <param name="fact">汇总结果对象</param>
        public void SaveSingle(DLLforSatisfyWeb.DLLforSatisfyWeb web, SqlConnection cn, ref CubeItemSingle fact)
        {
            // ConditionStr is a comma-separated list of "column!(value;value)" parts, and each
            // value may be "key|extra". For example, "Dept!(A;B|x),Type!(1)" yields column1 Dept
            // with values A and B|x, and column2 Type with value 1. An empty string does nothing,
            // and a part without "!" throws when index 1 is read.
            if (!fact.ConditionStr.Equals(""))
            {
                string[] values1 = null;
                string[] values2 = null;
                string[] value1Parts = null;
                string[] value2Parts = null;
                string column1 = "";
                string column2 = "";
                string condition = "";
                string conditionBoth = "";
                // Splitting on commas happens before the value lists are read, so a value cannot
                // itself contain a comma.
                string[] conditions = fact.ConditionStr.Split(new char[] { char.Parse(",") });
                for (int j = 0; j < conditions.Length; j++)
                {
                    string[] conditionParts = conditions[j].Split(new char[] { char.Parse("!") });
                    if (j == 0)
                    {
                        column1 = conditionParts[0];
                        // Every parenthesis is removed wherever it appears, not only at the ends,
                        // and the remaining text is split on semicolons.
                        values1 = conditionParts[1].Replace("(", "").Replace(")", "").Split(new char[] { char.Parse(";") });
                    }
                    else
                    {
                        // Only the first two condition parts are used; the loop stops at the
                        // third.
                        if (j != 1)
                        {
                            break;
                        }
                        column2 = conditionParts[0];
                        values2 = conditionParts[1].Replace("(", "").Replace(")", "").Split(new char[] { char.Parse(";") });
                    }
                }
                if (values1 != null)
                {
                    for (int i = 0; i < values1.Length; i++)
                    {
                        string insertColumns;
                        // Only the key before "|" goes into the WHERE condition; the text after it
                        // is optional.
                        value1Parts = values1[i].Split(new char[] { char.Parse("|") });
                        // Both the column name and the key go through the quoting helpers. For
                        // example, Dept and A give [Dept]='A'.
                        condition = SqlName(column1) + "='" + SqlText(value1Parts[0]) + "'";
                        if (values2 != null)
                        {
                            for (int k = 0; k < values2.Length; k++)
                            {
                                value2Parts = values2[k].Split(new char[] { char.Parse("|") });
                                // Pairs every first-column key with every second-column key. For
                                // example, A and 1 give [Dept]='A' and [Type]='1', so two keys by
                                // three keys yields six checks.
                                conditionBoth = condition + " and " + SqlName(column2) + "='" + SqlText(value2Parts[0]) + "'";
                                // A row is inserted only when no bill row matches the pair. Insert
                                // builds the row from fact and this instance's dictionaries.
                                if (!ifExist(cn, ref fact, conditionBoth))
                                {
                                    insertColumns = "";
                                    string insertValues = "";
                                    insertColumns = column1 + "," + column2;
                                    insertValues = "'" + value1Parts[0] + "','" + value2Parts[0] + "'";
                                    if ((value1Parts.Length == 2) && !value1Parts[1].Equals(""))
                                    {
                                        insertColumns = insertColumns + "," + column1 + "Value";
                                        insertValues = insertValues + ",'" + value1Parts[1] + "'";
                                    }
                                    if ((value2Parts.Length == 2) && !value2Parts[1].Equals(""))
                                    {
                                        insertColumns = insertColumns + "," + column2 + "Value";
                                        insertValues = insertValues + ",'" + value2Parts[1] + "'";
                                    }
                                    Insert(web, cn, ref fact, condition);
                                }
                            }
                        }
                        else
                        {
                            // With a single condition column, each key is checked on its own and
                            // inserted when missing.
                            if (!ifExist(cn, ref fact, condition))
                            {
                                Insert(web, cn, ref fact, condition);
                            }
                        }
                    }
                }
            }
        }

        public void SaveSalaryAll(DLLforSatisfyWeb.DLLforSatisfyWeb web, SqlConnection cn, ref CubeItemSingle fact,DataTable salaryto)
        {
            // Parses ConditionStr exactly as SaveSingle does but performs no existence check. It
            // calls InsertSalaryAll once per key, or once per key pair, and each call inserts one
            // row for every person in its target list.
            if (!fact.ConditionStr.Equals(""))
            {
                string[] values1 = null;
                string[] values2 = null;
                string[] value1Parts = null;
                string[] value2Parts = null;
                string column1 = "";
                string column2 = "";
                string condition = "";
                string conditionBoth = "";
                string[] conditions = fact.ConditionStr.Split(new char[] { char.Parse(",") });
                for (int j = 0; j < conditions.Length; j++)
                {
                    string[] conditionParts = conditions[j].Split(new char[] { char.Parse("!") });
                    if (j == 0)
                    {
                        column1 = conditionParts[0];
                        values1 = conditionParts[1].Replace("(", "").Replace(")", "").Split(new char[] { char.Parse(";") });
                    }
                    else
                    {
                        if (j != 1)
                        {
                            break;
                        }
                        column2 = conditionParts[0];
                        values2 = conditionParts[1].Replace("(", "").Replace(")", "").Split(new char[] { char.Parse(";") });
                    }
                }
                if (values1 != null)
                {
                    for (int i = 0; i < values1.Length; i++)
                    {
                        string insertColumns;
                        value1Parts = values1[i].Split(new char[] { char.Parse("|") });
                        condition = SqlName(column1) + "='" + SqlText(value1Parts[0]) + "'";
                        if (values2 != null)
                        {
                            for (int k = 0; k < values2.Length; k++)
                            {
                                value2Parts = values2[k].Split(new char[] { char.Parse("|") });
                                conditionBoth = condition + " and " + SqlName(column2) + "='" + SqlText(value2Parts[0]) + "'";
                                {
                                    insertColumns = "";
                                    string insertValues = "";
                                    insertColumns = column1 + "," + column2;
                                    insertValues = "'" + value1Parts[0] + "','" + value2Parts[0] + "'";
                                    if ((value1Parts.Length == 2) && !value1Parts[1].Equals(""))
                                    {
                                        insertColumns = insertColumns + "," + column1 + "Value";
                                        insertValues = insertValues + ",'" + value1Parts[1] + "'";
                                    }
                                    if ((value2Parts.Length == 2) && !value2Parts[1].Equals(""))
                                    {
                                        insertColumns = insertColumns + "," + column2 + "Value";
                                        insertValues = insertValues + ",'" + value2Parts[1] + "'";
                                    }
                                    // Every pair triggers a full batch insert. For example, two
                                    // keys by two keys run the batch four times.
                                    InsertSalaryAll(web, cn, ref fact, condition,salaryto);
                                }
                            }
                        }
                        else
                        {
                            {
                                InsertSalaryAll(web, cn, ref fact, condition,salaryto);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     KPI计算
        /// </summary>
        /// <param name="web">资源对象</param>
        /// <param name="fact">入参、结果对象</param>
        /// <param name="kpistr">KPI公式</param>
        /// <returns>计算结果</returns>
        public string CaculKPI(string sqlcolumnname,int showi,int showp, baseKPIClass NewL, DLLforSatisfyWeb.DLLforSatisfyWeb web, ref CubeItemSingle fact,string kpistr, Dictionary<string, string> paras,string districacul)
        {
            // Evaluates one formula for the current user and returns its value as text. It
            // configures NewL, resets paras with the four solution keys and an agent scope taken
            // from the formula, and calls web.GetKPIValue. It then reads the first "Value" in
            // web.FactResultDt. Error markers or an empty result give "NULL", which becomes "0"
            // when NewL.DataTypeKey is "1".
            string kpiv = "";
            // Clearing first means that when the call below adds no rows, the no-rows branch
            // applies instead of reading a row left by an earlier evaluation.
            web.FactResultDt.Clear();
            NewL.FromManual = "2";
            NewL.SQLFomula = kpistr;
            string kpivalue = "";
            // CaculTable passes the same dictionary on every call, so clearing drops the previous
            // call's AgentFatherKey before new keys are set.
            paras.Clear();
            paras["PSSolutionKey"] = fact.PSSolutionKey;
            paras["SalesSolutionKey"] = fact.SalesSolutionKey;
            paras["SalarySolutionKey"] = fact.SalarySolutionKey;
            paras["SISolutionKey"] = fact.SISolutionKey;
            // Scans the "."-separated pieces of the formula for one whose name before ":" is
            // POINTDEPARTKEY, compared without case. Its value before ":" chooses the scope. Type
            // 1 is the user's FatherKey from OLAPAgentDim, type 2 the department key CaculTable
            // passed in, and type 3 fact.RoleStr. A later matching piece overrides an earlier one.
            string[] kpivStr = kpistr.Split(new char[] { char.Parse(".") });
            string strkpiItem="";
            string PointRoleKey = "";
            for (int i = 0; i < kpivStr.Length; i++)
            {
                strkpiItem = kpivStr[i];
                string[] itemarr = strkpiItem.Split(new char[] { char.Parse("=") });
                if (web.GetSubString(itemarr[0], ":", 1).ToUpper() == "POINTDEPARTKEY")
                {
                    string departtype = web.GetSubString(itemarr[1], ":", 1); //FatherKey
                    if(departtype=="1"){
                        // 员工自己的角色的部门主管

                        PointRoleKey = web.GetValueFromDB("OLAPKey", fact.UserID, web.cnOKcon, "OLAPAgentDim", "FatherKey", "");
                    }
                    if(departtype=="2"){
                        PointRoleKey = districacul;
                    }
                    if (departtype == "3")
                    {
                        PointRoleKey = fact.RoleStr;
                    }
                }
            }
            // With no scope the user's own ID is used. Otherwise each comma-separated key is
            // expanded into its child agents with single quotes removed, and the non-empty results
            // are joined with commas. For example, D1 giving u1,u2 and D2 giving nothing results
            // in "u1,u2"; if every key gives nothing, the user's ID is used.
            if(PointRoleKey==""){
                PointRoleKey = fact.UserID;
            }
            else
            {
                string[] pointroles = PointRoleKey.Split(new char[] { char.Parse(",") });
                string childrens = "";
                string childroles = "";
                for (int i = 0; i < pointroles.Length; i++)
                {
                    childrens = web.GetChildsbyFatherIDNoLeaf("Agent", pointroles[i], "1").Replace("'", "");
                    if (!childrens.Equals(""))
                    {
                        if (childroles == "")
                        {
                            childroles = childrens;
                        }
                        else {
                            childroles = childroles + "," + childrens;
                        }
                    }
                }
                if (childroles.Equals(""))
                {
                    PointRoleKey = fact.UserID;
                }
                else {
                    PointRoleKey = childroles;
                }
            }
            // The resolved scope is handed to web.GetKPIValue through paras, together with the
            // four solution keys set above.
            paras["AgentFatherKey"] = PointRoleKey;  
            try
            {
                web.GetKPIValue(NewL, fact.TimeType, fact.TimeTarget, fact.UserID, "-1", true, ref kpivalue, fact.UserID, "SUM", paras);
            }
            catch (Exception ex)
            {
                // The formula text is appended after "|", so a failure shows which formula was
                // being evaluated.
                throw new Exception(ex.ToString() + "|" + NewL.SQLFomula);
            }
            string kpirt = "";
            // Starts from "NULL", so a missing row or an error marker ends up as the same value.
            kpiv = "NULL";
            if (web.FactResultDt.Rows.Count > 0)
            {
                kpirt = web.FactResultDt.Rows[0]["Value"].ToString();
                // These three markers are turned into "NULL" so they are stored and written as SQL
                // NULL rather than as text.
                if (kpirt.Equals("ERROR") || kpirt.Equals("TimeOutBound") || kpirt.Equals("UserOutBound"))
                {
                    kpirt = "NULL";
                }
                kpiv = kpirt;
            }
            else
            {
                kpiv = "NULL";
            }
            // DataTypeKey is read after the call. When it is "1", an empty or NULL result becomes
            // "0", so CaculTable can sum it as a number. For example, a result of "ERROR" becomes
            // "NULL" and then "0".
            if (NewL.DataTypeKey.Equals("1"))
            {
                if (kpiv == "" || kpiv=="NULL")
                {
                    kpiv = "0";
                }
            }
            return kpiv;
        }

        /// <summary>
        ///     判断是否已经存在员工记录
        /// </summary>
        /// <param name="cn">连接对象</param>
        /// <param name="fact">结果对象</param>
        /// <param name="conditionstr">条件</param>
        /// <returns></returns>
        private bool ifExist(SqlConnection cn, ref CubeItemSingle fact, string conditionstr)
        {

            // Returns true when the bill table has a row for this role that matches conditionstr.
            // The agent filter is added unless ifExistNoUseAgent is "1", and
            // updateStr=@UpdateStrValue is added when updateStr is not empty. All three parameters
            // are always added, whether or not the text refers to them.
            string strsql = "";
            string checkstruptable = "";

            if (!fact.updateStr.Equals(""))
            {
                // updateStr is placed into the SQL text as a column name as given, and only its
                // value is sent as a parameter.
                checkstruptable = " and " + fact.updateStr + "=@UpdateStrValue";
            }
            string conditionagentkey = "";
            // A flag of "1" drops the agent filter, so a matching row belonging to any agent
            // counts as existing.
            if (fact.ifExistNoUseAgent == "1")
            {
                conditionagentkey = "";
            }
            else
            {
                conditionagentkey = " and AgentKey=@AgentKey";
            }
            if (!conditionstr.Equals(""))
            {
                strsql = "select tableid from " + fact.CubeID.Replace("Cube", "") + "Bill where RoleID=@RoleID and " + conditionstr + conditionagentkey + checkstruptable;
            }
            else
            {
                strsql = "select tableid from " + fact.CubeID.Replace("Cube", "") + "Bill where RoleID=@RoleID" + conditionagentkey + checkstruptable;
            }
            SqlCommand cmd = new SqlCommand(strsql, cn);
            AddParameter(cmd, "@RoleID", fact.RoleID);
            AddParameter(cmd, "@AgentKey", fact.UserID);
            AddParameter(cmd, "@UpdateStrValue", fact.updateStrValue);
            try
            {
                // ExecuteScalar returns null only when no row comes back. A row whose tableid is
                // NULL yields DBNull, which counts as existing.
                object result = cmd.ExecuteScalar();
                if (result == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return true;
        }

        public string CaculTable(string dimdemoname, string sqlcolumnname, string kpistr, string resultkpi, DLLforSatisfyWeb.DLLforSatisfyWeb web, ref CubeItemSingle fact, ref SortedDictionary<string, string> hasdealed, ref Dictionary<string, string> kpivalues)
        {
            // Computes result column resultkpi and returns its value text, recording it in
            // hasdealed. Formula items that name another input column are resolved by recursion
            // first. The remaining items are evaluated per department through CaculKPI, combined
            // by the formula, and numeric results are summed across departments. Any failure is
            // rethrown with the display name and user name in front.
            try
            {
                ArrayList arrv = new ArrayList();
                bool ifall = true;
                bool ifhaspara = false;
                string retstr = "";
                string kpiv = "";
                baseKPIClass baseL = new baseKPIClass();
                Dictionary<string, string> paras = new Dictionary<string, string>();
                // "---" marks that no empty or non-numeric result has been seen yet; only while it
                // remains is the department sum used as the final value.
                string deco = "---";
                // A column already in hasdealed is not recomputed; its stored value is returned by
                // the else branch below.
                if (!hasdealed.ContainsKey(resultkpi))
                {
                    if (!kpistr.Equals(""))
                    {
                        // The formula is expanded once per distinct formula string and cached in
                        // orj. The ifall output is not consulted.
                        if (orj.ContainsKey(kpistr))
                        {
                            arrv = orj[kpistr];
                        }
                        else
                        {
                            web.GetOriginalKPIFromFomula(kpistr, ref arrv, ref ifall);
                            orj[kpistr] = arrv;
                        }
                    }

                    string showDistric = "";
                    string[] kpivStr;
                    string strkpiItem;
                    // Runs at most once, and only when the formula has items. It looks for
                    // POINTDEPARTKEY of type 2 and, if found, loads the user's departments for the
                    // month in TimeTargetStr. The range runs from day 1 of that month to day 1 of
                    // the next, and AddMonths rolls December into January of the following year.
                    for (int distri = 0; distri < arrv.Count; distri++)
                    {
                        kpivStr = kpistr.Split(new char[] { char.Parse(".") });
                        strkpiItem="";
                        for (int i = 0; i < kpivStr.Length; i++)
                        {
                            strkpiItem = kpivStr[i];
                            string[] itemarr = strkpiItem.Split(new char[] { char.Parse("=") });
                            if (web.GetSubString(itemarr[0], ":", 1).ToUpper() == "POINTDEPARTKEY")
                            {
                                string departtype = web.GetSubString(itemarr[1], ":", 1); //FatherKey
                                if (departtype == "2")
                                {
                                    // Departments are cached per user, so every formula of the
                                    // same person reuses one lookup.
                                    if (cubedeparts.ContainsKey(fact.UserID))
                                    {
                                        showDistric = cubedeparts[fact.UserID];
                                    }
                                    else
                                    {
                                        DateTime st = DateTime.Parse(fact.TimeTargetStr + "-1");
                                        DateTime en = st.AddMonths(1);
                                        showDistric = web.GetSalesDepart(fact.UserID, st.Year.ToString() + "-" + st.Month.ToString() + "-1", en.Year.ToString() + "-" + en.Month.ToString() + "-1");
                                        cubedeparts[fact.UserID] = showDistric;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                        
                    }
                    // Without a department list the user's own ID acts as the single department
                    // key, and CaculKPI receives it as its department argument.
                    if (showDistric.Equals(""))
                    {
                        showDistric = fact.UserID;
                    }
                    // Each department is evaluated on its own. For example, "D1,D2" runs the item
                    // loop twice and adds both numeric results into hasv.
                    string[] showDistrics = showDistric.Split(new char[] { char.Parse(",") });
                    {
                        decimal hasv = 0;
                        for (int dist = 0; dist < showDistrics.Length; dist++)
                        {
                            string showDistricValue = showDistrics[dist];
                            ArrayList arrkv = new ArrayList();
                            // For each item, the first inputArray entry whose non-empty column
                            // name (part 3) occurs anywhere inside the item and is not this column
                            // itself is computed recursively. Its value is then used for the item.
                            // Order in inputArray decides which entry wins when several names
                            // occur in the item.
                            for (int i = 0; i < arrv.Count; i++)
                            {
                                ifhaspara = false;
                                for (int j = 0; j < fact.inputArray.Count; j++)
                                {
                                    if ((!web.GetSubString(fact.inputArray[j].ToString(), "|", 3).Equals(resultkpi)) && !web.GetSubString(fact.inputArray[j].ToString(), "|", 3).Equals("") && arrv[i].ToString().Contains(web.GetSubString(fact.inputArray[j].ToString(), "|", 3)))
                                    {
                                        ifhaspara = true;
                                        string tablecolumnname = web.GetSubString(fact.inputArray[j].ToString(), "|", 3);
                                        string kpistr2 = web.GetSubString(fact.inputArray[j].ToString(), "|", 2);
                                        string sqlcolumnname2 = web.GetSubString(fact.inputArray[j].ToString(), "|", 1);
                                        string dimdemoname2 = web.GetSubString(fact.inputArray[j].ToString(), "|", 4);

                                        if (web.GetSubString(fact.inputArray[j].ToString(), "|", 5) == "2")
                                        {
                                            if (fact.leavesaveflag == "1")
                                            {
                                                kpistr2 = "[" + tablecolumnname + "]";
                                            }
                                        }
                                        else if (web.GetSubString(fact.inputArray[j].ToString(), "|", 5) == "1")
                                        {
                                            kpistr2 = "[" + tablecolumnname + "]";
                                        }
                                        // The recursive call stores the dependency in hasdealed as
                                        // a total over its own departments. From the second
                                        // department on, the same stored value is returned.
                                        arrkv.Add(CaculTable(dimdemoname2, sqlcolumnname2, kpistr2, tablecolumnname, web, ref fact, ref hasdealed, ref kpivalues));
                                        break;
                                    }
                                }
                                // Items that name no input column are base values, taken from
                                // kpivalues when this item and department pair was already
                                // evaluated.
                                if (!ifhaspara)
                                {
                                    ifhaspara = false;
                                    if (kpivalues.ContainsKey("[" + arrv[i].ToString() + "]" + showDistricValue))
                                    {
                                        arrkv.Add(kpivalues["[" + arrv[i].ToString() + "]" + showDistricValue]);
                                    }
                                    else
                                    {
                                        // CaculKPI receives the item wrapped in brackets as its
                                        // formula and the current department key as the value for
                                        // POINTDEPARTKEY type 2.
                                        kpiv = CaculKPI(sqlcolumnname, dist, i, baseL, web, ref fact, "[" + arrv[i].ToString() + "]", paras, showDistricValue);
                                        arrkv.Add(kpiv);
                                        kpivalues["[" + arrv[i].ToString() + "]" + showDistricValue] = kpiv;
                                    }
                                }
                            }
                            string strsqlv = "";
                            // web.GetFactResultSQL builds the expression text from the formula,
                            // its items and the values collected for them in the same order.
                            strsqlv = web.GetFactResultSQL(kpistr, arrv, arrkv);
                            string textcheck = kpistr.Trim();
                            // A formula that is one bracketed item with at most one original item
                            // is used as built, without going through FomulaCaculate. For example,
                            // "[Salary3]" takes the value of that item directly.
                            if (textcheck.StartsWith("[") && textcheck.EndsWith("]") && arrv.Count <= 1)
                            {
                                retstr = strsqlv;
                            }
                            else
                            {
                                try
                                {
                                    retstr = web.FomulaCaculate(strsqlv, "1");
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(ex.ToString());
                                }
                            }
                            // An empty result or a non-numeric one such as "NULL" replaces the
                            // marker, and the last such result is what gets stored. For example,
                            // departments giving 100 and 50.5 store 150.5, but 100 and NULL store
                            // NULL.
                            if (retstr == "")
                            {
                                deco = "";
                            }
                            else
                            {
                                decimal kpivt = 0;
                                if (decimal.TryParse(retstr, out kpivt))
                                {
                                    hasv = hasv + kpivt;
                                }
                                else {
                                    deco = retstr;
                                }
                            }
                        }
                        // Only when every department gave a number does the sum become the value.
                        if (deco == "---")
                        {
                            deco = hasv.ToString();
                        }
                        // The SQL column travels with the value so that the Insert and Update
                        // builders can produce the column list from the same entry.
                        hasdealed[resultkpi] = sqlcolumnname + "|" + deco;
                    }
                }
                else
                {
                    // Part 2 of the stored "sqlcolumn|value" is the computed value.
                    deco = web.GetSubString(hasdealed[resultkpi], "|", 2);
                }
                return deco;
            }
            catch (Exception ex)
            {
                throw new Exception(dimdemoname + "|" + fact.UserName + "|" + ex.ToString());
            }
        }

        /// <summary>
        ///     插入一条员工记录
        /// </summary>
        /// <param name="web">FUNCTION对象</param>
        /// <param name="cn">连接对象</param>
        /// <param name="fact">结果对象</param>
        /// <param name="conditionstr">条件</param>
        private void Insert(DLLforSatisfyWeb.DLLforSatisfyWeb web, SqlConnection cn, ref CubeItemSingle fact, string conditionstr)
        {
            // Inserts one bill row and puts the new identity, from SCOPE_IDENTITY, into
            // fact.returnkey. Salary cubes either compute every input column ("addnew") or copy a
            // month's row ("addcopy"). Other cubes insert base fields plus any dimension property
            // values. A Salary cube with any other FromType inserts nothing and leaves returnkey
            // unchanged.
            string strsql = "";
            DateTime dt = DateTime.Now;
            string field = "";
            string col = "";
            string newkey = "";
            string dimdemoname = "";
            if (fact.SpecialCube.Equals("Salary"))
            {
                if (fact.FromType.Equals("addnew"))
                {
                    string sqlcolumnname = "";
                    string tablecolumnname = "";
                    string kpistr = "";
                    string colmns = "";
                    string dimdemonames ="";

                    // Prepares every input entry the same way UpdateSingle does, with no excluded
                    // column, and fills hasdealed through CaculTable.
                    for (int i = 0; i < fact.inputArray.Count; i++)
                    {
                        tablecolumnname = web.GetSubString(fact.inputArray[i].ToString(), "|", 3);
                        kpistr = web.GetSubString(fact.inputArray[i].ToString(), "|", 2);
                        sqlcolumnname = web.GetSubString(fact.inputArray[i].ToString(), "|", 1);
                        dimdemoname = web.GetSubString(fact.inputArray[i].ToString(), "|", 4);
                        if (web.GetSubString(fact.inputArray[i].ToString(), "|", 5) == "2")
                        {
                            if (fact.leavesaveflag == "1")
                            {
                                kpistr = "[" + tablecolumnname + "]";
                            }
                        }
                        else if (web.GetSubString(fact.inputArray[i].ToString(), "|", 5) == "1")
                        {
                            kpistr = "[" + tablecolumnname + "]";
                        }
                        CaculTable(dimdemoname, sqlcolumnname, kpistr, tablecolumnname, web, ref fact, ref this.hasdealed, ref this.kpivalues);
                    }
                    // The column list and value list each start with a comma because they follow
                    // Editor in the statement. Both come from the sorted hasdealed, so they stay
                    // aligned. A value of exactly NULL is written bare; others, including empty
                    // text, are quoted after single quotes are stripped.
                    foreach (string str in this.hasdealed.Keys)
                    {
                        if (field == "")
                        {
                            field = "," + web.GetSubString(this.hasdealed[str], "|", 1);
                        }
                        else
                        {
                            field = field + "," + web.GetSubString(this.hasdealed[str], "|", 1);
                        }
                        if (col == "")
                        {
                            if (web.GetSubString(this.hasdealed[str], "|", 2) == "NULL")
                            {
                                col = "," + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "");
                            }
                            else
                            {
                                col = ",'" + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "") + "'";
                            }
                        }
                        else
                        {
                            if (web.GetSubString(this.hasdealed[str], "|", 2) == "NULL")
                            {
                                col = col + "," + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "");
                            }
                            else
                            {
                                col = col + ",'" + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "") + "'";
                            }
                        }
                    }

                    // SalaryReleaseKey is fixed to '1' with its fixed label. The trailing select
                    // SCOPE_IDENTITY() returns the identity of the row inserted by this same
                    // batch, which ExecuteScalar reads.
                    strsql = "insert into " + fact.CubeID.Replace("Cube", "") + "Bill" + 
                        " (RoleID,GenerateTime,CubeID,StartTimeFrom,SalarySolutionKey,SalarySolutionKeyValue,AgentKey,AgentKeyValue,PartName,PositionName,SourceKey,SISolutionKey,RoleStr,SalaryReleaseKey,SalaryReleaseKeyValue,Passed,Editor " + field + ") values (@RoleID,@GenerateTime,@CubeID,@StartTimeFrom,@SalarySolutionKey,@SalarySolutionKeyValue,@AgentKey,@AgentKeyValue,@PartName,@PositionName,@SourceKey,@SISolutionKey,@RoleStr,'1','正常发放',@Passed,@Editor "+col+");select SCOPE_IDENTITY()";
                    SqlCommand cmd = new SqlCommand(strsql, cn);
                    AddParameter(cmd, "@RoleID", fact.RoleID);
                    // GenerateTime is the current local time turned into text using the current
                    // culture's format.
                    AddParameter(cmd, "@GenerateTime", dt.ToString());
                    AddParameter(cmd, "@CubeID", fact.CubeID);
                    AddParameter(cmd, "@StartTimeFrom", fact.TimeTargetStr + "-1");
                    AddParameter(cmd, "@SalarySolutionKey", fact.SalarySolutionKey);
                    AddParameter(cmd, "@SalarySolutionKeyValue", fact.SalarySolutionKeyValue);
                    AddParameter(cmd, "@AgentKey", fact.UserID);
                    AddParameter(cmd, "@AgentKeyValue", fact.UserName);
                    AddParameter(cmd, "@PartName", fact.PartName);
                    AddParameter(cmd, "@PositionName", fact.PositionName);
                    AddParameter(cmd, "@SourceKey", fact.SourceKey);
                    AddParameter(cmd, "@SISolutionKey", fact.SISolutionKey);
                    AddParameter(cmd, "@RoleStr", fact.RoleStr);
                    AddParameter(cmd, "@Passed", fact.Passed);
                    AddParameter(cmd, "@Editor", fact.Editor);
                    
                        try
                        {
                            newkey = cmd.ExecuteScalar().ToString();
                        }
                        catch (Exception ex)
                        {
                            // For each computed column, the first input entry with the same SQL
                            // column contributes its display name (part 4), so the error names the
                            // columns involved.
                            foreach (string key in this.hasdealed.Keys)
                            {
                            for (int j = 0; j < fact.inputArray.Count; j++)
                            {
                                if (web.GetSubString(this.hasdealed[key], "|", 1) ==
                                    web.GetSubString(fact.inputArray[j].ToString(), "|", 1))
                                {
                                    if (dimdemonames == "")
                                    {
                                        dimdemonames = "," + web.GetSubString(fact.inputArray[j].ToString(), "|", 4);
                                        break;
                                    }
                                    else
                                    {
                                        dimdemonames = dimdemonames + "," + web.GetSubString(fact.inputArray[j].ToString(), "|", 4);
                                        break;
                                    }
                                }
                            }
                            }
                            // The message is "#"-separated: exception text, column list, value
                            // list, display names and SQL. Callers can split it on "#".
                            throw new Exception("#" + ex.ToString() + "#" + field + "#" + col + "#" + dimdemonames+"#"+strsql);
                        }
                        fact.returnkey = newkey;
                }
                else if (fact.FromType.Equals("addcopy"))
                {
                    string reissuetypeint = "";
                    string reissuetype = "";
                    // ReIssueType "1" stores release key "3" with the re-issue label; any other
                    // value stores "1" with the normal label.
                    if (fact.ReIssueType == "1")
                    {
                        reissuetypeint = "3";
                        reissuetype = "正常发放(补发)";
                    }
                    else
                    {
                        reissuetypeint = "1";
                        reissuetype = "正常发放";
                    }
                    // Copies CubeID and the fixed Salary1–25, Fare1–15, SI1–40, PTax1–5 and
                    // Ref1–20 columns from the bill rows of this role, salary solution and agent
                    // at @CopyTime, while the header fields come from fact. With no source row
                    // nothing is inserted and SCOPE_IDENTITY is NULL. With several source rows all
                    // are copied.
                    strsql = "Insert into " + fact.CubeID.Replace("Cube", "") + "Bill" + 
                        "(RoleID,CubeID,GenerateTime,StartTimeFrom,SalarySolutionKey,SalarySolutionKeyValue,AgentKey,AgentKeyValue,SISolutionKey,RoleStr,PartName,PositionName,SourceKey,SalaryReleaseKey,SalaryReleaseKeyValue,"+
"Salary1 ,Salary2 ,Salary3 ,Salary4 ,Salary5 ,Salary6 ,Salary7 ,Salary8 ,Salary9 ,Salary10 ,Salary11 ,Salary12 ,Salary13 ,Salary14 ,Salary15 ,Salary16 ,Salary17 ,Salary18 ,Salary19 ,Salary20 ,Salary21 ,Salary22 ,Salary23 ,Salary24 ,Salary25 ,Fare1,Fare2,Fare3,Fare4,Fare5,Fare6,Fare7,"+
"Fare8,Fare9,Fare10,Fare11,Fare12,Fare13,Fare14,Fare15,SI1,SI2,SI3,SI4,SI5,SI6,SI7,SI8,SI9,SI10,SI11,SI12,SI13,SI14,SI15,SI16,SI17,SI18,SI19,SI20,SI21,SI22,SI23,SI24,SI25,SI26,SI27,SI28,SI29,SI30,SI31,SI32,SI33,SI34,SI35,SI36,SI37,SI38,SI39,SI40,PTax1,PTax2,PTax3,PTax4,PTax5,Ref1,Ref2,Ref3,Ref4,Ref5,Ref6,Ref7,Ref8,Ref9,Ref10,"+
"Ref11,Ref12,Ref13,Ref14,Ref15,Ref16,Ref17,Ref18,Ref19,Ref20,Passed,Editor)select @RoleID,CubeID,@GenerateTime,@StartTimeFrom,@SalarySolutionKey,@SalarySolutionKeyValue,@AgentKey,@AgentKeyValue,@SISolutionKey,@RoleStr,@PartName,@PositionName,@SourceKey,@SalaryReleaseKey,@SalaryReleaseKeyValue," +
"Salary1 ,Salary2 ,Salary3 ,Salary4 ,Salary5 ,Salary6 ,Salary7 ,Salary8 ,Salary9 ,Salary10 ,Salary11 ,Salary12 ,Salary13 ,Salary14 ,Salary15 ,Salary16 ,Salary17 ,Salary18 ,Salary19 ,Salary20 ,Salary21 ,Salary22 ,Salary23 ,Salary24 ,Salary25 ,Fare1,Fare2,Fare3,Fare4,Fare5,Fare6,Fare7,"+
"Fare8,Fare9,Fare10,Fare11,Fare12,Fare13,Fare14,Fare15,SI1,SI2,SI3,SI4,SI5,SI6,SI7,SI8,SI9,SI10,SI11,SI12,SI13,SI14,SI15,SI16,SI17,SI18,SI19,SI20,SI21,SI22,SI23,SI24,SI25,SI26,SI27,SI28,SI29,SI30,SI31,SI32,SI33,SI34,SI35,SI36,SI37,SI38,SI39,SI40,PTax1,PTax2,PTax3,PTax4,PTax5,Ref1,Ref2,Ref3,Ref4,Ref5,Ref6,Ref7,Ref8,Ref9,Ref10,"+
"Ref11,Ref12,Ref13,Ref14,Ref15,Ref16,Ref17,Ref18,Ref19,Ref20,@Passed,@Editor from " + fact.CubeID.Replace("Cube", "") + "Bill where RoleID=@RoleID and SalarySolutionKey=@SalarySolutionKey and AgentKey=@AgentKey and StartTimeFrom=@CopyTime;select SCOPE_IDENTITY()";
                    SqlCommand cmd = new SqlCommand(strsql, cn);
                    AddParameter(cmd, "@RoleID", fact.RoleID);
                    AddParameter(cmd, "@GenerateTime", dt.ToString());
                    AddParameter(cmd, "@StartTimeFrom", fact.TimeTargetStr + "-1");
                    AddParameter(cmd, "@SalarySolutionKey", fact.SalarySolutionKey);
                    AddParameter(cmd, "@SalarySolutionKeyValue", fact.SalarySolutionKeyValue);
                    AddParameter(cmd, "@AgentKey", fact.UserID);
                    AddParameter(cmd, "@AgentKeyValue", fact.UserName);
                    AddParameter(cmd, "@SISolutionKey", fact.SISolutionKey);
                    AddParameter(cmd, "@RoleStr", fact.RoleStr);
                    AddParameter(cmd, "@PartName", fact.PartName);
                    AddParameter(cmd, "@PositionName", fact.PositionName);
                    AddParameter(cmd, "@SourceKey", fact.SourceKey);
                    AddParameter(cmd, "@SalaryReleaseKey", reissuetypeint);
                    AddParameter(cmd, "@SalaryReleaseKeyValue", reissuetype);
                    AddParameter(cmd, "@Passed", fact.Passed);
                    AddParameter(cmd, "@Editor", fact.Editor);
                    AddParameter(cmd, "@CopyTime", fact.CopyTime);

                    // When nothing was inserted, the DBNull result turns into an empty returnkey.
                    // Errors are not caught here, so they reach the caller unchanged.
                    fact.returnkey = cmd.ExecuteScalar().ToString();
                }
            }
            else
            {
                // Each dimension property becomes an extra column, with the name bracket-quoted
                // and the value quoted with quotes doubled. For example, Level with A'1 gives
                // [Level] and 'A''1'. Both lists are built in one loop, so they stay aligned.
                string field1 = "";
                string col1 = "";
                if (fact.fromDimPropertyValue.Count != 0)
                {
                    foreach (string strColumnName in fact.fromDimPropertyValue.Keys)
                    {
                        if (field1 == "")
                        {
                            field1 = SqlName(strColumnName);
                        }
                        else
                        {
                            field1 = field1 + "," + SqlName(strColumnName);
                        }
                        if (col1 == "")
                        {
                            col1 = "'" + SqlText(fact.fromDimPropertyValue[strColumnName]) + "'";
                        }
                        else
                        {
                            col1 = col1 + ",'" + SqlText(fact.fromDimPropertyValue[strColumnName]) + "'";
                        }
                    }
                    strsql = "insert into " + fact.CubeID.Replace("Cube", "") + "Bill" + 
                        " (RoleID,GenerateTime,CubeID,StartTimeFrom,AgentKey,AgentKeyValue,PartName,PositionName,SourceKey,Passed,Editor,OASolutionKey,OAOrderNum," + field1 + ") values (@RoleID,@GenerateTime,@CubeID,@StartTimeFrom,@AgentKey,@AgentKeyValue,@PartName,@PositionName,@SourceKey,@Passed,@Editor,@OASolutionKey,@OAOrderNum," + col1 + ");select SCOPE_IDENTITY()";
                }
                else
                {
                    // With no dimension properties, only the base columns are inserted.
                    strsql = "insert into " + fact.CubeID.Replace("Cube", "") + "Bill" + 
                        " (RoleID,GenerateTime,CubeID,StartTimeFrom,AgentKey,AgentKeyValue,PartName,PositionName,SourceKey,Passed,Editor,OASolutionKey,OAOrderNum) values (@RoleID,@GenerateTime,@CubeID,@StartTimeFrom,@AgentKey,@AgentKeyValue,@PartName,@PositionName,@SourceKey,@Passed,@Editor,@OASolutionKey,@OAOrderNum);select SCOPE_IDENTITY()";
                }
                SqlCommand cmdins = new SqlCommand(strsql, cn);
                AddParameter(cmdins, "@RoleID", fact.RoleID);
                AddParameter(cmdins, "@GenerateTime", dt.ToString());
                AddParameter(cmdins, "@CubeID", fact.CubeID);
                AddParameter(cmdins, "@StartTimeFrom", fact.TimeTargetStr + "-1");
                AddParameter(cmdins, "@AgentKey", fact.UserID);
                AddParameter(cmdins, "@AgentKeyValue", fact.UserName);
                AddParameter(cmdins, "@PartName", fact.PartName);
                AddParameter(cmdins, "@PositionName", fact.PositionName);
                AddParameter(cmdins, "@SourceKey", fact.SourceKey);
                AddParameter(cmdins, "@Passed", fact.Passed);
                AddParameter(cmdins, "@Editor", fact.Editor);
                AddParameter(cmdins, "@OASolutionKey", fact.OASolutionKey);
                AddParameter(cmdins, "@OAOrderNum", fact.OAOrderNum);
                // The identity of the new row is handed back to the caller through fact.returnkey.
                fact.returnkey = cmdins.ExecuteScalar().ToString();
            }
        }

        /// <summary>
        ///     批量插入所有员工记录
        /// </summary>
        /// <param name="web">FUNCTION对象</param>
        /// <param name="cn">连接对象</param>
        /// <param name="fact">结果对象</param>
        /// <param name="conditionstr">条件</param>
        private void InsertSalaryAll(DLLforSatisfyWeb.DLLforSatisfyWeb web, SqlConnection cn, ref CubeItemSingle fact, string conditionstr,DataTable salaryto)
        {
            // Inserts one Salary bill row per person with a single INSERT followed by one SELECT
            // per person joined with UNION ALL. Each person's columns are computed through
            // CaculTable after the caches are cleared. Only SpecialCube "Salary" with FromType
            // "addnew" does any work. fact is overwritten person by person and keeps the last
            // person's values.
            string strsql = "";
            string strcmdText = "";
            DateTime dt = DateTime.Now;
            string col = "";
            string field = "";
            string col2 = "";
            Boolean use2 = false;
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = cn;
            string touserid = "";
            // DataTable.Select filters salaryto on its ToID column. If any row has ToID '2', that
            // row's TypeID is kept and the person list is loaded from the agent dimension instead
            // of using salaryto as it is.
            DataRow[] d1 = salaryto.Select("ToID='2'");
            if (d1.Length > 0)
            {
                touserid = d1[0]["TypeID"].ToString();
                use2 = true;
            }            
            if (fact.SpecialCube.Equals("Salary")&&fact.FromType.Equals("addnew"))
            {
                DataTable touser = new DataTable();
                if (!use2)
                {
                    touser = salaryto;
                }
                else
                {
                    // Keeps agents with no deletion flag, or with both deletion flags at 0, or
                    // departed agents that meet fixed leave and close conditions.
                    string wherestr = " ((a.ifdel is null) or ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)))";
                    // The query aliases columns to the names the person loop reads, and it limits
                    // the list to leaf agents that are not locked.
                    strsql = "select a.OLAPKey as TableID,a.OLAPKey as ToID,a.MainDemoName,a.FatherKeyValue,b.PositionKeyValue,a.SourceKey, '' as RoleStr,'1' as tousertype,convert(varchar(50),b.PersonSiSolutionKey) as PersonSiSolutionKey,'" + SqlText(touserid) + "' as TypeID,a.FatherKey,'' as SearchConditionSQLStr,'' as RootCondition,a.XMLIcon,'' as subflow,'' as ActionStr,a.EndTime,a.ifdel  from OLAPAgentDim as a left join OLAPAgentAttriDim as b on a.OLAPKey=b.olapkey where a.ifleaf=1 and (a.System<>'LOCK' or a.System is null) and " + wherestr;
                    touser = web.GetValueRunSQL(strsql);
                }
                for (int p = 0; p < touser.Rows.Count; p++)
                {
                    // Each person's values go into fact because CaculTable and CaculKPI read the
                    // user ID, role and SI solution from fact.
                    fact.UserID = touser.Rows[p]["ToID"].ToString();
                    fact.UserName = touser.Rows[p]["MainDemoName"].ToString();
                    fact.PartName = touser.Rows[p]["FatherKeyValue"].ToString();
                    fact.PositionName = touser.Rows[p]["PositionKeyValue"].ToString();
                    fact.SourceKey = touser.Rows[p]["SourceKey"].ToString();
                    fact.RoleStr = touser.Rows[p]["RoleStr"].ToString();
                    fact.SISolutionKey = touser.Rows[p]["PersonSiSolutionKey"].ToString();
                    // An empty SI solution key, including a database NULL read through ToString,
                    // is set to "1".
                    if(fact.SISolutionKey =="")
                        fact.SISolutionKey = "1";
                    string ifdel = touser.Rows[p]["ifdel"].ToString();
                    string endtime = touser.Rows[p]["EndTime"].ToString();
                    strsql = "";
                    field = "";
                    col = "";
                    col2 = "";
                    // hasdealed and kpivalues are keyed without the user, so they must be emptied
                    // per person, or the previous person's values would be reused. orj is kept
                    // because formula expansion does not depend on the person.
                    hasdealed.Clear();
                    kpivalues.Clear();
                    cubedeparts.Clear();
                    fact.leavesaveflag = "";
                    // A deleted person whose end month is earlier than the current month gets
                    // leavesaveflag "1", so mode "2" entries read their stored column directly. An
                    // end date in the current month does not set the flag. ifdel "1" requires
                    // EndTime to parse as a date.
                    if (ifdel == "1")
                    {
                        DateTime dtend = DateTime.Parse(endtime);
                        dtend = DateTime.Parse(dtend.Year.ToString() + "-" + dtend.Month.ToString() + "-1");
                        DateTime dtnow = dt;
                        dtnow = DateTime.Parse(dtnow.Year.ToString() + "-" + dtnow.Month.ToString() + "-1");
                        if (dtend < dtnow)
                        {
                            fact.leavesaveflag = "1";
                        }
                    }
                    string sqlcolumnname = "";
                    string tablecolumnname = "";
                    string kpistr = "";
                    for (int i = 0; i < fact.inputArray.Count; i++)
                    {
                        tablecolumnname = web.GetSubString(fact.inputArray[i].ToString(), "|", 3);
                        kpistr = web.GetSubString(fact.inputArray[i].ToString(), "|", 2);
                        sqlcolumnname = web.GetSubString(fact.inputArray[i].ToString(), "|", 1);
                        string dimdemoname1 = web.GetSubString(fact.inputArray[i].ToString(), "|", 4);
                        if (web.GetSubString(fact.inputArray[i].ToString(), "|", 5) == "2")
                        {
                            if (fact.leavesaveflag == "1")
                            {
                                kpistr = "[" + tablecolumnname + "]";
                            }
                        }
                        else if (web.GetSubString(fact.inputArray[i].ToString(), "|", 5) == "1")
                        {
                            kpistr = "[" + tablecolumnname + "]";
                        }
                        CaculTable(dimdemoname1, sqlcolumnname, kpistr, tablecolumnname, web, ref fact, ref this.hasdealed, ref this.kpivalues);
                    }
                    // Builds this person's value list. A value of exactly NULL is written bare, a
                    // value that is empty after single quotes are stripped also becomes NULL, and
                    // other values are quoted.
                    foreach (string str in this.hasdealed.Keys)
                    {
                        if (col2 == "")
                        {
                            if (web.GetSubString(this.hasdealed[str], "|", 2) == "NULL")
                            {
                                col2 = "," + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "");
                            }
                            else
                            {
                                if (web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "") == "")
                                {
                                    col2 = ",NULL";
                                }
                                else
                                {
                                    col2 = ",'" + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "") + "'";
                                }
                            }
                        }
                        else
                        {
                            if (web.GetSubString(this.hasdealed[str], "|", 2) == "NULL")
                            {
                                col2 = col2 + "," + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "");
                            }
                            else
                            {
                                if (web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "") == "")
                                {
                                    col2 += ",NULL";
                                }
                                else
                                {
                                    col2 = col2 + ",'" + web.GetSubString(this.hasdealed[str], "|", 2).Replace("'", "") + "'";
                                }                                
                            }
                        }
                    }
                    // Parameters carry the values shared by all persons, and each person's own
                    // values are inlined through SqlText. The SELECT column order must match the
                    // INSERT column list below, up to Editor, followed by the computed values.
                    if (strcmdText == "")
                    {
                        strcmdText = "select @RoleID,@GenerateTime,@CubeID,@StartTimeFrom,@SalarySolutionKey,@SalarySolutionKeyValue,'" + SqlText(fact.UserID) + "','" + SqlText(fact.UserName) + "','" + SqlText(fact.PartName) + "','" + SqlText(fact.PositionName) + "','" + SqlText(fact.SourceKey) + "','1','正常发放','" + SqlText(fact.SISolutionKey) + "','" + SqlText(fact.RoleStr) + "',@Passed,@Editor " + col2;
                    }
                    else
                    {
                        strcmdText = strcmdText + " union all select @RoleID,@GenerateTime,@CubeID,@StartTimeFrom,@SalarySolutionKey,@SalarySolutionKeyValue,'" + SqlText(fact.UserID) + "','" + SqlText(fact.UserName) + "','" + SqlText(fact.PartName) + "','" + SqlText(fact.PositionName) + "','" + SqlText(fact.SourceKey) + "','1','正常发放','" + SqlText(fact.SISolutionKey) + "','" + SqlText(fact.RoleStr) + "',@Passed,@Editor " + col2;
                    }
                }
                // The computed column list is taken from the last person's hasdealed. UNION ALL
                // requires every SELECT to have the same column count, so every person must end
                // with the same computed keys.
                foreach (string key in this.hasdealed.Keys)
                {
                    if (field == "")
                    {
                        field = "," + web.GetSubString(this.hasdealed[key], "|", 1);
                    }
                    else
                    {
                        field = field + "," + web.GetSubString(this.hasdealed[key], "|", 1);
                    }
                }
                // An empty column list means nothing is executed.
                if (!field.Equals(""))
                {
                    strsql = "insert into " + fact.CubeID.Replace("Cube", "") + "Bill" + 
                        " (RoleID,GenerateTime,CubeID,StartTimeFrom,SalarySolutionKey,SalarySolutionKeyValue,AgentKey,AgentKeyValue,PartName,PositionName,SourceKey,SalaryReleaseKey,SalaryReleaseKeyValue,SISolutionKey,RoleStr,Passed,Editor " + field + ") " + strcmdText;
                    // A single command carries the whole batch, so each shared parameter is added
                    // once and every SELECT in the union refers to it.
                    cmd.CommandText = strsql;                    
                    AddParameter(cmd, "@RoleID", fact.RoleID);
                    AddParameter(cmd, "@GenerateTime", dt.ToString());
                    AddParameter(cmd, "@CubeID", fact.CubeID);
                    AddParameter(cmd, "@StartTimeFrom", fact.TimeTargetStr + "-1");
                    AddParameter(cmd, "@SalarySolutionKey", fact.SalarySolutionKey);
                    AddParameter(cmd, "@SalarySolutionKeyValue", fact.SalarySolutionKeyValue);
                    AddParameter(cmd, "@Passed", fact.Passed);
                    AddParameter(cmd, "@Editor", fact.Editor);
                    string dimdemonames = "";
                    try
                    {
                        // The result of ExecuteScalar is not used; only a failure matters here.
                        cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        // For each computed column, the first input entry with the same SQL column
                        // contributes its display name to the error.
                        foreach (string key in this.hasdealed.Keys)
                        {
                            for (int i = 0; i < fact.inputArray.Count; i++)
                            {
                                if (web.GetSubString(this.hasdealed[key], "|", 1) == web.GetSubString(fact.inputArray[i].ToString(), "|", 1))
                                {
                                    if (dimdemonames == "")
                                    {
                                        dimdemonames = "," + web.GetSubString(fact.inputArray[i].ToString(), "|", 4);
                                        break;
                                    }
                                    else
                                    {
                                        dimdemonames = dimdemonames + "," + web.GetSubString(fact.inputArray[i].ToString(), "|", 4);
                                        break;
                                    }
                                }
                            }
                        }
                        // The "#"-separated message carries the exception, column list, the last
                        // person's value list, display names and SQL.
                        throw new Exception("#"+ ex.ToString() + "#" + field + "#" + col2 + "#" + dimdemonames+"#"+strsql);
                    }
                }
            }
        }
    }
}
