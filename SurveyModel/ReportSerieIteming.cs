/*
 * Saves ReportSerieItem records to the ReportSeries table and keeps the in-memory report and chart
 * caches in step. SaveSingle opens a "HROK" connection and picks Insert, Update or Delete from
 * updateTag. After each database write, the method builds a nested dictionary, outer key the
 * TypeID text and inner keys the column names. It passes this to a DLLforSatisfyWeb instance that
 * shares the same connection, then disposes that instance. Insert and Update touch the report
 * cache only when it already holds rows, while Delete always clears the matching report and chart
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using DLLforSatisfyWeb;
using System.Configuration;
namespace SurveyModel
{
    public class ReportSerieIteming
    {
        /// <summary>
        /// Load replaces this with a new instance; every save path uses the item passed by
        /// reference instead.
        /// </summary>
        ReportSerieItem _ReportSerieItem;
        public ReportSerieIteming()
        {

        }
        public void Load()
        {
            _ReportSerieItem = new ReportSerieItem();
        }
        /// <summary>
        /// Unlike the AssessTo and OATo savers, "edit" runs an Update here; "add" inserts and then
        /// sets the tag to "edit", so the next save of the same item becomes an update.
        /// </summary>
        public void SaveSingle(ref ReportSerieItem fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                if (fact.updateTag == "add")
                {
                    Insert(cn, ref fact);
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

        }

        /// <summary>
        /// Removes the report row and its chart rows for the same RoleID, then drops both from the
        /// caches; when no report row matched, nothing is removed.
        /// </summary>
        private void Delete(SqlConnection cn, ref ReportSerieItem fact)
        {

            string mysql = "";
            // The report row is keyed by TypeID and RoleID; a zero count on this delete ends the
            // method before any chart row or cache entry is removed.
            mysql = "delete from ReportSeries where TypeID=@TypeID and RoleID=@RoleID";
            SqlCommand cm;
            cm = new SqlCommand(mysql, cn);
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cm.Parameters.AddWithValue("@TypeID", fact.TypeID);
            if (cm.ExecuteNonQuery() == 0) return;

            // Chart rows point to their report through ReportID, so the report's TypeID is bound
            // as @ReportID below.
            mysql = "delete from ChartSeries where ReportID=@ReportID  and RoleID=@RoleID";
            cm.CommandText = mysql;
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cm.Parameters.AddWithValue("@ReportID", fact.TypeID);
            cm.ExecuteNonQuery();
            // The cache helper is given the open connection from this method, and DisposeAll is
            // called once both cache calls are done.
            DLLforSatisfyWeb.DLLforSatisfyWeb MyHRWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            MyHRWeb.cnOKcon = cn;
            Dictionary<string, Dictionary<string, string>> Con = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> ConFil = new Dictionary<string, string>();
            // Under "TypeID" as the match column, only the TypeID field is needed to drop the
            // report entry; for example, TypeID 42 gives Con {"42": {"TypeID": "42"}}.
            ConFil.Add("TypeID", fact.TypeID.ToString());
            Con.Add(fact.TypeID.ToString(), ConFil);
            MyHRWeb.UpdateReportCach(Con, "TypeID", "del");
            // Both dictionaries are emptied so they can be reused for the chart call; the same key
            // "42" can be added again because Con is now empty.
            Con.Clear();
            ConFil.Clear();

            // Chart cache entries are found through ReportID, so the same TypeID value is stored
            // under ReportID this time.
            ConFil.Add("ReportID", fact.TypeID.ToString());
            Con.Add(fact.TypeID.ToString(), ConFil);
            MyHRWeb.UpdateChartCach(Con, "ReportID", "del");

            MyHRWeb.DisposeAll();
        }
        /// <summary>
        /// Inserts the report as a new node and sets TypeID to the generated key, then adds an
        /// entry to the report cache with the same field values.
        /// </summary>
        private void Insert(SqlConnection cn, ref ReportSerieItem fact)
        {
            // Level is always -1 and IfLeaf always 1 for a new row. ReportSQL goes into the
            // ReportSQLDB column. ReportMDX, IfShowDashBoard and IfFreshColumn are not set here;
            // only Update writes them.
            string mysql = "insert into  ReportSeries (RoleID,ReportOrder,FatherID,Level,IfLeaf,IfClose,ReportName,ReportScript,ReportType,ReportTimeSchema,ReportTimeType,ReportUser,ReportKPI,ReportShift,ReportRadioType,ReportSQLDB,ReportLink,ReportSearchStr,ReportFieldStr,SubSearchStr,ReportRowNum,IfToolbar) values (@RoleID,@ReportOrder,@FatherID,-1,1,@IfClose,@ReportName,@ReportScript,@ReportType,@ReportTimeSchema,@ReportTimeType,@ReportUser,@ReportKPI,@ReportShift,@ReportRadioType,@ReportSQL,@ReportLink,@ReportSearchStr,@ReportFieldStr,@SubSearchStr,@ReportRowNum,@IfToolbar);select SCOPE_IDENTITY()";
            SqlCommand cm;
            cm = new SqlCommand(mysql, cn);
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cm.Parameters.AddWithValue("@FatherID", fact.FatherID);
            cm.Parameters.AddWithValue("@ReportOrder", fact.Order);
            cm.Parameters.AddWithValue("@ReportRowNum", fact.RowNum);
            cm.Parameters.AddWithValue("@IfClose", fact.ifclose);
            cm.Parameters.AddWithValue("@ReportName", fact.ReportName);
            cm.Parameters.AddWithValue("@ReportScript", fact.ReportScript);
            cm.Parameters.AddWithValue("@ReportType", fact.ReportType);
            cm.Parameters.AddWithValue("@ReportSQL", fact.ReportSQL);
            cm.Parameters.AddWithValue("@ReportLink", fact.ReportLink);
            cm.Parameters.AddWithValue("@ReportTimeSchema", fact.ReportTimeSchema);
            cm.Parameters.AddWithValue("@ReportTimeType", fact.ReportTimeType);
            cm.Parameters.AddWithValue("@ReportUser", fact.ReportUser);
            cm.Parameters.AddWithValue("@ReportKPI", fact.ReportKPI);
            cm.Parameters.AddWithValue("@ReportShift", fact.ReportShift);
            cm.Parameters.AddWithValue("@ReportRadioType", fact.ReportRadioType);
            cm.Parameters.AddWithValue("@ReportSearchStr", fact.ReportSearchStr);
            cm.Parameters.AddWithValue("@ReportFieldStr", fact.ReportFieldStr);
            cm.Parameters.AddWithValue("@SubSearchStr", fact.SubSearchStr);
            cm.Parameters.AddWithValue("@IfToolbar", fact.IfToolbar);
            // SCOPE_IDENTITY returns the new key as a decimal; its text, for example "57", is kept
            // in outid and also parsed into TypeID.
            string outid = cm.ExecuteScalar().ToString();
            Int64 tablekey = Int64.Parse(outid);
            fact.TypeID = tablekey;

            DLLforSatisfyWeb.DLLforSatisfyWeb MyHRWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            MyHRWeb.cnOKcon = cn;
            Dictionary<string, Dictionary<string, string>> Con = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> ConFil = new Dictionary<string, string>();
            // The cache entry uses the exact identity text as both its TypeID value and its outer
            // key, so it matches the key that later Update and Delete calls build from TypeID.
            ConFil.Add("TypeID", outid);
            ConFil.Add("RoleID", fact.RoleID.ToString());
            ConFil.Add("FatherID", fact.FatherID.ToString());
            ConFil.Add("ReportOrder", fact.Order.ToString());
            ConFil.Add("ReportRowNum", fact.RowNum.ToString());
            ConFil.Add("IfClose", fact.ifclose.ToString());

            // These literals repeat the fixed values written by the INSERT, so the cached row
            // agrees with the stored one.
            ConFil.Add("Level", "-1");
            ConFil.Add("IfLeaf", "1");
            ConFil.Add("ReportName", fact.ReportName.ToString());
            ConFil.Add("ReportScript", fact.ReportScript.ToString());
            ConFil.Add("ReportType", fact.ReportType.ToString());
            // The cache uses the column name ReportSQLDB, not the property name ReportSQL, in line
            // with the INSERT column list.
            ConFil.Add("ReportSQLDB", fact.ReportSQL.ToString());
            ConFil.Add("ReportLink", fact.ReportLink.ToString());
            ConFil.Add("ReportTimeSchema", fact.ReportTimeSchema.ToString());
            ConFil.Add("ReportTimeType", fact.ReportTimeType.ToString());
            ConFil.Add("ReportUser", fact.ReportUser.ToString());
            ConFil.Add("ReportKPI", fact.ReportKPI.ToString());
            ConFil.Add("ReportShift", fact.ReportShift.ToString());
            ConFil.Add("ReportRadioType", fact.ReportRadioType.ToString());
            ConFil.Add("ReportSearchStr", fact.ReportSearchStr.ToString());
            ConFil.Add("ReportFieldStr", fact.ReportFieldStr.ToString());
            ConFil.Add("SubSearchStr", fact.SubSearchStr.ToString());
            ConFil.Add("IfToolbar", fact.IfToolbar.ToString());


            Con.Add(outid, ConFil);
            // If the report cache is empty, no entry is added; the database row exists even though
            // the cache has no entry for it.
            if (DLLforSatisfyWeb.DLLforSatisfyWeb.ReportCach.Rows.Count > 0)
            {
                MyHRWeb.UpdateReportCach(Con, "TypeID", "add");
            }
            // Called whether or not the cache was updated, so the helper created above is always
            // disposed.
            MyHRWeb.DisposeAll();
        }
        /// <summary>
        /// Updates the row matched by both TypeID and RoleID; if RoleID differs from the stored
        /// one, neither the row nor the cache changes.
        /// </summary>
        private void Update(SqlConnection cn, ref ReportSerieItem fact)
        {
            string mysql = "";
            // Unlike Insert, this also writes ReportMDX, IfShowDashBoard and IfFreshColumn. Level
            // and IfLeaf are left unchanged.
            mysql = "Update ReportSeries set FatherID=@FatherID,ReportName=@ReportName,ReportOrder=@ReportOrder,IfClose=@IfClose,ReportScript=@ReportScript,ReportType=@ReportType,ReportTimeSchema=@ReportTimeSchema,ReportTimeType=@ReportTimeType,ReportUser=@ReportUser,ReportKPI=@ReportKPI,ReportShift=@ReportShift,ReportRadioType=@ReportRadioType,ReportSQLDB=@ReportSQL,ReportLink=@ReportLink,ReportMDX=@ReportMDX,IfShowDashBoard=@IfShowDashBoard,IfFreshColumn=@IfFreshColumn,ReportSearchStr=@ReportSearchStr,ReportFieldStr=@ReportFieldStr,SubSearchStr=@SubSearchStr,ReportRowNum=@ReportRowNum,IfToolbar=@IfToolbar where TypeID=@TypeID and RoleID=@RoleID";
            SqlCommand cm;
            cm = new SqlCommand(mysql, cn);
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cm.Parameters.AddWithValue("@FatherID", fact.FatherID);
            cm.Parameters.AddWithValue("@ReportOrder", fact.Order);
            cm.Parameters.AddWithValue("@ReportRowNum", fact.RowNum);
            cm.Parameters.AddWithValue("@IfClose", fact.ifclose);
            cm.Parameters.AddWithValue("@ReportName", fact.ReportName);
            cm.Parameters.AddWithValue("@ReportScript", fact.ReportScript);
            cm.Parameters.AddWithValue("@ReportType", fact.ReportType);
            cm.Parameters.AddWithValue("@ReportSQL", fact.ReportSQL);
            cm.Parameters.AddWithValue("@ReportLink", fact.ReportLink);
            cm.Parameters.AddWithValue("@ReportTimeSchema", fact.ReportTimeSchema);
            cm.Parameters.AddWithValue("@ReportTimeType", fact.ReportTimeType);
            cm.Parameters.AddWithValue("@ReportUser", fact.ReportUser);
            cm.Parameters.AddWithValue("@ReportKPI", fact.ReportKPI);
            cm.Parameters.AddWithValue("@ReportShift", fact.ReportShift);
            cm.Parameters.AddWithValue("@ReportRadioType", fact.ReportRadioType);
            cm.Parameters.AddWithValue("@ReportMDX", fact.ReportMDX);
            cm.Parameters.AddWithValue("@IfShowDashBoard", fact.IfShowDashBoard);
            cm.Parameters.AddWithValue("@IfFreshColumn", fact.IfFreshColumn);
            cm.Parameters.AddWithValue("@ReportSearchStr", fact.ReportSearchStr);
            cm.Parameters.AddWithValue("@ReportFieldStr", fact.ReportFieldStr);
            cm.Parameters.AddWithValue("@SubSearchStr", fact.SubSearchStr);
            cm.Parameters.AddWithValue("@IfToolbar", fact.IfToolbar);
            cm.Parameters.AddWithValue("@TypeID", fact.TypeID);
            // Also returns when TypeID matches no row, so the cache is only changed after a real
            // database update.
            if (cm.ExecuteNonQuery() == 0) return;
            DLLforSatisfyWeb.DLLforSatisfyWeb MyHRWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            MyHRWeb.cnOKcon = cn;
            Dictionary<string, Dictionary<string, string>> Con = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> ConFil = new Dictionary<string, string>();
            // The entry holds every written column except Level and IfLeaf, which this UPDATE
            // leaves alone, and it is keyed by the TypeID text.
            ConFil.Add("TypeID", fact.TypeID.ToString());
            ConFil.Add("RoleID", fact.RoleID.ToString());
            ConFil.Add("FatherID", fact.FatherID.ToString());
            ConFil.Add("ReportOrder", fact.Order.ToString());
            ConFil.Add("ReportRowNum", fact.RowNum.ToString());
            ConFil.Add("IfClose", fact.ifclose.ToString());
            ConFil.Add("ReportName", fact.ReportName.ToString());
            ConFil.Add("ReportScript", fact.ReportScript.ToString());
            ConFil.Add("ReportType", fact.ReportType.ToString());
            ConFil.Add("ReportSQLDB", fact.ReportSQL.ToString());
            ConFil.Add("ReportLink", fact.ReportLink.ToString());
            ConFil.Add("ReportTimeSchema", fact.ReportTimeSchema.ToString());
            ConFil.Add("ReportTimeType", fact.ReportTimeType.ToString());
            ConFil.Add("ReportUser", fact.ReportUser.ToString());
            ConFil.Add("ReportKPI", fact.ReportKPI.ToString());
            ConFil.Add("ReportShift", fact.ReportShift.ToString());
            ConFil.Add("ReportRadioType", fact.ReportRadioType.ToString());


            ConFil.Add("ReportMDX", fact.ReportMDX.ToString());
            ConFil.Add("IfShowDashBoard", fact.IfShowDashBoard.ToString());
            ConFil.Add("IfFreshColumn", fact.IfFreshColumn.ToString());
            ConFil.Add("ReportSearchStr", fact.ReportSearchStr.ToString());
            ConFil.Add("ReportFieldStr", fact.ReportFieldStr.ToString());
            ConFil.Add("SubSearchStr", fact.SubSearchStr.ToString());
            ConFil.Add("IfToolbar", fact.IfToolbar.ToString());


            // The outer key is the TypeID text and "TypeID" is given as the match column, so the
            // "edit" replaces the cached report with the same key.
            Con.Add(fact.TypeID.ToString(), ConFil);
            // As in Insert, the cache is left untouched while it has no rows.
            if (DLLforSatisfyWeb.DLLforSatisfyWeb.ReportCach.Rows.Count > 0)
            {
                MyHRWeb.UpdateReportCach(Con, "TypeID", "edit");
            }
            MyHRWeb.DisposeAll();
        }
        
    }
}
