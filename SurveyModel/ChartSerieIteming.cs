/*
 * Saves one chart series record to the ChartSeries table and then mirrors the change into a shared
 * chart cache. SaveSingle opens a connection from the "HROK" connection string and picks Insert,
 * Update or Delete from the record's updateTag. Each of those runs one parameterized SQL statement
 * and, when a row was written, builds a map from TableID text to column values. It passes that map
 * with the action name to the cache helper on the same open connection. Insert writes the new
 * identity back into the caller's record, which the ref parameters carry back out.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Configuration;

namespace SurveyModel
{
    public class ChartSerieIteming
    {
        /// <summary>
        /// Set only by Load; the save path works on the record passed in, not on this field.
        /// </summary>
        private ChartSerieItem _ChartSerieItem;

        public ChartSerieIteming()
        {
        }

        public void Load()
        {
            // Replaces any earlier instance with a fresh ChartSerieItem each time Load is called.
            _ChartSerieItem = new ChartSerieItem();
        }


        /// <summary>
        /// ref lets the caller see the new TableID and the tag change after an insert. A tag other
        /// than "add", "edit" or "del" opens and closes the connection and does nothing else, and
        /// the string comparisons are case-sensitive.
        /// </summary>
        public void SaveSingle(ref ChartSerieItem fact)
        {
            #region 保存环节

            // Used only for the DisposeAll("1") call after the connection block; if a save step
            // throws, that call is skipped.
            DLLforSatisfyWeb.DLLforSatisfyWeb AcHRok = new DLLforSatisfyWeb.DLLforSatisfyWeb();

            // ConnectionStrings returns null for a missing "HROK" entry, so reading
            // ConnectionString then throws before any SQL runs.
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                if (fact.updateTag == "add")
                {
                    Insert(cn, ref fact);
                    // Flipping the tag means saving the same object again updates the row just
                    // created instead of inserting a second one. If Insert throws, the tag stays
                    // "add".
                    fact.updateTag = "edit";
                }
                else if (fact.updateTag == "edit")
                {
                    Update(cn, ref fact);
                }
                else if (fact.updateTag == "del")
                {
                    Delete(cn, ref fact);
                }



            }

            AcHRok.DisposeAll("1");

            #endregion

        }

        //删除方法
        private void Delete(SqlConnection cn, ref ChartSerieItem fact)
        {
            string SqlStr = "";
            // Both TableID and RoleID must match, so a record whose RoleID differs from the stored
            // row deletes nothing, and its cache entry is then left as well.
            SqlStr = "delete  ChartSeries where TableID=@TableID and RoleID=@RoleID";
            // SqlClient binds parameters by name, so adding @RoleID before @TableID does not
            // matter.
            SqlCommand cmd = new SqlCommand(SqlStr, cn);
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            // Zero rows means nothing matched, and the method returns before touching the cache.
            if (cmd.ExecuteNonQuery() == 0) return;

            //////////更新缓存表
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb1 = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            // Hands the helper the connection that is still open inside SaveSingle's using block,
            // so this must run before that block ends.
            DLLforSatisfyWeb1.cnOKcon = cn;
            Dictionary<string, Dictionary<string, string>> Dict1 = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> Dict2 = new Dictionary<string, string>();
            // A delete sends only the key column. Unlike Insert and Update, it calls the cache
            // helper even when the shared cache table has no rows.
            Dict2.Add("TableID", fact.TableID.ToString());
            Dict1.Add(fact.TableID.ToString(), Dict2);
            DLLforSatisfyWeb1.UpdateChartCach(Dict1, "TableID", "del");
            DLLforSatisfyWeb1.DisposeAll();
        }

        //插入方法
        private void Insert(SqlConnection cn, ref ChartSerieItem fact)
        {
            // Two statements in one batch: the insert, then SCOPE_IDENTITY(), which returns the
            // identity created by this insert in this scope. ExecuteScalar reads that value.
            string SqlStr = "insert into  ChartSeries (RoleID,ReportID,ChartOrder,IfClose,ChartName,ChartScript,ChartTimeType,ChartSQL,ChartKPI,ChartShift,Chart3D,ChartSearchStr,ChartFieldStr,CategoryAxisStr,ValueAxisStr,ChartProStr,IfToolbar,ChartType,ChartRadioType,ChartTimeSchema) values (@RoleID,@ReportID,@ChartOrder,@IfClose,@ChartName,@ChartScript,@ChartTimeType,@ChartSQL,@ChartKPI,@ChartShift,@Chart3D,@ChartSearchStr,@ChartFieldStr,@ChartCategoryAxisStr,@ChartValueAxisStr,@ChartProStr,@IfToolbar,@ChartType,@ChartRadioType,@ChartTimeSchema);select SCOPE_IDENTITY()";
            SqlCommand cmd = new SqlCommand(SqlStr, cn);
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@ReportID", fact.ReportID);
            cmd.Parameters.AddWithValue("@ChartOrder", fact.Order);
            cmd.Parameters.AddWithValue("@IfClose", fact.ifclose);
            cmd.Parameters.AddWithValue("@ChartName", fact.ChartName);
            cmd.Parameters.AddWithValue("@ChartScript", fact.ChartScript);
            cmd.Parameters.AddWithValue("@ChartTimeType", fact.ChartTimeType);
            cmd.Parameters.AddWithValue("@ChartSQL", fact.ChartSQL);
            cmd.Parameters.AddWithValue("@ChartKPI", fact.ChartKPI);
            cmd.Parameters.AddWithValue("@ChartShift", fact.ChartShift);
            cmd.Parameters.AddWithValue("@Chart3D", fact.Chart3D);

            cmd.Parameters.AddWithValue("@ChartSearchStr", fact.ChartSearchStr);
            cmd.Parameters.AddWithValue("@ChartFieldStr", fact.ChartFieldStr);
            cmd.Parameters.AddWithValue("@ChartCategoryAxisStr", fact.ChartCategoryAxisStr);
            cmd.Parameters.AddWithValue("@ChartValueAxisStr", fact.ChartValueAxisStr);
            cmd.Parameters.AddWithValue("@ChartProStr", fact.ChartProStr);
            cmd.Parameters.AddWithValue("@IfToolbar", fact.IfToolbar);
            cmd.Parameters.AddWithValue("@ChartType", fact.ChartType);
            cmd.Parameters.AddWithValue("@ChartRadioType", fact.ChartRadioType);
            cmd.Parameters.AddWithValue("@ChartTimeSchema", fact.ChartTimeSchema);
            // SCOPE_IDENTITY() comes back as a whole numeric value, so its text has no decimal
            // point. For example, identity 42 gives "42", which parses to 42L for TableID.
            string outid = cmd.ExecuteScalar().ToString();
            long InsertedId = Int64.Parse(outid);
            fact.TableID = InsertedId;

            //////////更新缓存表
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb1 = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            DLLforSatisfyWeb1.cnOKcon = cn;
            Dictionary<string, Dictionary<string, string>> Dict1 = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> Dict2 = new Dictionary<string, string>();
            // The raw scalar text and fact.TableID.ToString() give the same string, so the inner
            // TableID value and the outer key agree.
            Dict2.Add("TableID", outid);
            // Each value goes in as it was stored, so the cache holds the same text as the table.
            // ToString() throws if a string field is null, and that happens after the database
            // row is already written.
            Dict2.Add("RoleID", fact.RoleID.ToString());
            Dict2.Add("ChartOrder", fact.Order.ToString());
            Dict2.Add("ReportID", fact.ReportID.ToString());
            Dict2.Add("IfClose", fact.ifclose.ToString());
            Dict2.Add("ChartName", fact.ChartName.ToString());
            Dict2.Add("ChartScript", fact.ChartScript.ToString());
            Dict2.Add("ChartTimeType", fact.ChartTimeType.ToString());
            Dict2.Add("ChartSQL", fact.ChartSQL.ToString());
            Dict2.Add("ChartKPI", fact.ChartKPI.ToString());
            Dict2.Add("ChartShift", fact.ChartShift.ToString());
            Dict2.Add("Chart3D", fact.Chart3D.ToString());
            Dict2.Add("ChartSearchStr", fact.ChartSearchStr.ToString());
            Dict2.Add("ChartFieldStr", fact.ChartFieldStr.ToString());
            // Cache keys follow the table's column names, CategoryAxisStr and ValueAxisStr, not
            // the parameter names.
            Dict2.Add("CategoryAxisStr", fact.ChartCategoryAxisStr.ToString());
            Dict2.Add("ValueAxisStr", fact.ChartValueAxisStr.ToString());
            Dict2.Add("ChartProStr", fact.ChartProStr.ToString());
            Dict2.Add("IfToolbar", fact.IfToolbar.ToString());
            // The outer dictionary holds one entry, keyed by the new TableID text, and "TableID"
            // below names the key column for the helper.
            Dict1.Add(fact.TableID.ToString(), Dict2);
            // ChartCach is static, read through the type, so this check sees the one table shared
            // by all instances. The database row is kept whether or not the cache is updated.
            if (DLLforSatisfyWeb.DLLforSatisfyWeb.ChartCach.Rows.Count > 0)//在没初始化之前，不用急着放
            {
                DLLforSatisfyWeb1.UpdateChartCach(Dict1, "TableID", "add");
            }
            DLLforSatisfyWeb1.DisposeAll();
        }

        //更新方法
        private void Update(SqlConnection cn, ref ChartSerieItem fact)
        {
            string SqlStr = "";
            // ReportID is not in the SET list, so an edit keeps the row's stored ReportID whatever
            // the record holds. The cache map below carries no ReportID either.
            SqlStr = "Update ChartSeries set ChartName=@ChartName,ChartOrder=@ChartOrder,IfClose=@IfClose,ChartScript=@ChartScript,ChartTimeType=@ChartTimeType,ChartSQL=@ChartSQL,ChartKPI=@ChartKPI,ChartShift=@ChartShift,Chart3D=@Chart3D,ChartSearchStr=@ChartSearchStr,ChartFieldStr=@ChartFieldStr,CategoryAxisStr=@ChartCategoryAxisStr,ValueAxisStr=@ChartValueAxisStr,ChartProStr=@ChartProStr,IfToolbar=@IfToolbar,ChartType=@ChartType,ChartRadioType=@ChartRadioType,ChartTimeSchema=@ChartTimeSchema where TableID=@TableID and RoleID=@RoleID";
            SqlCommand cmd = new SqlCommand(SqlStr, cn);
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@ChartOrder", fact.Order);
            cmd.Parameters.AddWithValue("@IfClose", fact.ifclose);
            cmd.Parameters.AddWithValue("@ChartName", fact.ChartName);
            cmd.Parameters.AddWithValue("@ChartScript", fact.ChartScript);
            cmd.Parameters.AddWithValue("@ChartTimeType", fact.ChartTimeType);
            cmd.Parameters.AddWithValue("@ChartSQL", fact.ChartSQL);
            cmd.Parameters.AddWithValue("@ChartKPI", fact.ChartKPI);
            cmd.Parameters.AddWithValue("@ChartShift", fact.ChartShift);
            cmd.Parameters.AddWithValue("@Chart3D", fact.Chart3D);

            cmd.Parameters.AddWithValue("@ChartSearchStr", fact.ChartSearchStr);
            cmd.Parameters.AddWithValue("@ChartFieldStr", fact.ChartFieldStr);
            cmd.Parameters.AddWithValue("@ChartCategoryAxisStr", fact.ChartCategoryAxisStr);
            cmd.Parameters.AddWithValue("@ChartValueAxisStr", fact.ChartValueAxisStr);
            cmd.Parameters.AddWithValue("@ChartProStr", fact.ChartProStr);
            cmd.Parameters.AddWithValue("@IfToolbar", fact.IfToolbar);
            cmd.Parameters.AddWithValue("@ChartType", fact.ChartType);
            cmd.Parameters.AddWithValue("@ChartRadioType", fact.ChartRadioType);
            cmd.Parameters.AddWithValue("@ChartTimeSchema", fact.ChartTimeSchema);
            // TableID must already hold the stored row's identity, for example the value Insert
            // wrote back, or the WHERE clause matches nothing.
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            // Another role's chart is not changed, and neither is its cache entry.
            if (cmd.ExecuteNonQuery() == 0) return;

            //////////更新缓存表
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb1 = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            DLLforSatisfyWeb1.cnOKcon = cn;
            Dictionary<string, Dictionary<string, string>> Dict1 = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> Dict2 = new Dictionary<string, string>();
            // The inner map mirrors the updated columns under their table names, so the helper can
            // replace the cached values for this TableID.
            Dict2.Add("TableID", fact.TableID.ToString());
            Dict2.Add("RoleID", fact.RoleID.ToString());
            Dict2.Add("ChartOrder", fact.Order.ToString());
            Dict2.Add("IfClose", fact.ifclose.ToString());
            Dict2.Add("ChartName", fact.ChartName.ToString());
            Dict2.Add("ChartScript", fact.ChartScript.ToString());
            Dict2.Add("ChartTimeType", fact.ChartTimeType.ToString());
            Dict2.Add("ChartSQL", fact.ChartSQL.ToString());
            Dict2.Add("ChartKPI", fact.ChartKPI.ToString());
            Dict2.Add("ChartShift", fact.ChartShift.ToString());
            Dict2.Add("Chart3D", fact.Chart3D.ToString());
            Dict2.Add("ChartSearchStr", fact.ChartSearchStr.ToString());
            Dict2.Add("ChartFieldStr", fact.ChartFieldStr.ToString());
            Dict2.Add("CategoryAxisStr", fact.ChartCategoryAxisStr.ToString());
            Dict2.Add("ValueAxisStr", fact.ChartValueAxisStr.ToString());
            Dict2.Add("ChartProStr", fact.ChartProStr.ToString());
            Dict2.Add("IfToolbar", fact.IfToolbar.ToString());
            Dict1.Add(fact.TableID.ToString(), Dict2);
            // Same guard as Insert: the cache is changed only after the shared table has been
            // filled.
            if (DLLforSatisfyWeb.DLLforSatisfyWeb.ChartCach.Rows.Count > 0)
            {
                DLLforSatisfyWeb1.UpdateChartCach(Dict1, "TableID", "edit");
            }
            // Runs only after a successful update; the early return above skips both the cache
            // call and this dispose.
            DLLforSatisfyWeb1.DisposeAll();
        }

    }

}
