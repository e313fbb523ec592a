/*
 * Saves work forms, reports and charts through their Iteming classes, then checks both the
 * database tables and the static DataTable caches Dll.ReportCach and Dll.ChartCach. Each item's
 * updateTag picks the operation: add, edit or del. The second test loads the caches from the
 * tables partway through. Later saves are then expected to patch those cached rows in place, and
 * deleting a report must remove its charts from both the table and the cache.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SurveyModel;
using Xunit;
using Dll = DLLforSatisfyWeb.DLLforSatisfyWeb;

namespace SatisfyWeb.Tests
{
    /// <summary>Issue 4, job 5: work forms, charts and reports saved with their caches patched.</summary>
    public class SeriesTests
    {
        /// <summary>
        /// Reads a whole query into a DataTable; the adapter opens and closes its own connection
        /// from Db.ConnStr.
        /// </summary>
        static DataTable Load(string sql)
        {
            DataTable dt = new DataTable();
            using (var da = new SqlDataAdapter(sql, Db.ConnStr))
                da.Fill(dt);
            return dt;
        }

        [Fact]
        public void WorkFormIsAddedEditedAndDeleted()
        {
            using (var cn = Db.Open())
            {
                WorkFormItem wf = new WorkFormItem { WorkFormName = Db.Unique("表单"), NameKey = "Agent", updateTag = "add" };
                new WorkFormIteming().SaveSingle(cn, ref wf);
                // An add is expected to switch updateTag to edit, so the next SaveSingle on the
                // same item updates the row instead of inserting another.
                Assert.Equal("edit", wf.updateTag);
                Assert.Equal(wf.WorkFormName, Db.Scalar("select WorkFormName from WorkForm where WorkFormID=@k", "@k", wf.WorkFormID));
                wf.WorkFormName += "2";
                new WorkFormIteming().SaveSingle(cn, ref wf);
                Assert.Equal(wf.WorkFormName, Db.Scalar("select WorkFormName from WorkForm where WorkFormID=@k", "@k", wf.WorkFormID));
                wf.updateTag = "del";
                new WorkFormIteming().SaveSingle(cn, ref wf);
                Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from WorkForm where WorkFormID=@k", "@k", wf.WorkFormID)));
            }
        }

        [Fact]
        public void ChartsAndReportsAreSavedAndDeletingAReportDeletesItsCharts()
        {
            ReportSerieItem report = new ReportSerieItem { RoleID = "1", FatherID = 2, ReportName = Db.Unique("报表"), ReportSQL = "select 1", updateTag = "add" };
            new ReportSerieIteming().SaveSingle(ref report);
            // The report's ReportSQL is stored in the ReportSQLDB column.
            Assert.Equal("select 1", Db.Scalar("select ReportSQLDB from ReportSeries where TypeID=@k", "@k", report.TypeID));
            ChartSerieItem first = new ChartSerieItem { RoleID = "1", ReportID = report.TypeID, ChartName = Db.Unique("图"), updateTag = "add" };
            new ChartSerieIteming().SaveSingle(ref first);

            // The first chart was saved before these loads, so it reaches the cache only through
            // this read; the second chart has to enter the cache through its own save.
            Dll.ReportCach = Load("select * from ReportSeries");
            Dll.ChartCach = Load("select * from ChartSeries");
            // The question mark in ChartKPI and the doubled quote in ChartSQL check that the
            // cached row keeps both strings exactly as given.
            ChartSerieItem second = new ChartSerieItem { RoleID = "1", ReportID = report.TypeID, ChartName = Db.Unique("图"), ChartKPI = "1-1-1-1-1-line?", ChartSQL = "select Amount from T where Name='O''Neil'", updateTag = "add" };
            new ChartSerieIteming().SaveSingle(ref second);
            Assert.Single(Dll.ChartCach.Select("TableID=" + second.TableID + " and ChartKPI='1-1-1-1-1-line?'"));
            Assert.Equal(second.ChartSQL, Dll.ChartCach.Select("TableID=" + second.TableID)[0]["ChartSQL"]);

            second.ChartName += "2";
            new ChartSerieIteming().SaveSingle(ref second);
            Assert.Equal(second.ChartName, Db.Scalar("select ChartName from ChartSeries where TableID=@k", "@k", second.TableID));
            Assert.Equal(second.ChartName, Dll.ChartCach.Select("TableID=" + second.TableID)[0]["ChartName"]);
            Assert.Equal(Db.Scalar("select ChartSQL from ChartSeries where TableID=@k", "@k", second.TableID), Dll.ChartCach.Select("TableID=" + second.TableID)[0]["ChartSQL"]);

            report.ReportName += "2"; report.FatherID = 3;   // renamed and moved under another parent
            new ReportSerieIteming().SaveSingle(ref report);
            Assert.Equal(3L, Convert.ToInt64(Db.Scalar("select FatherID from ReportSeries where TypeID=@k", "@k", report.TypeID)));
            Assert.Equal(report.ReportName, Dll.ReportCach.Select("TypeID=" + report.TypeID)[0]["ReportName"]);

            report.updateTag = "del";
            new ReportSerieIteming().SaveSingle(ref report);
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from ChartSeries where ReportID=@k", "@k", report.TypeID)));
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from ReportSeries where TypeID=@k", "@k", report.TypeID)));
            // No cached chart may still carry this report's TypeID as ReportID, and that includes
            // the first chart, which arrived by the reload.
            Assert.Empty(Dll.ChartCach.Select("ReportID=" + report.TypeID));
            Assert.Empty(Dll.ReportCach.Select("TypeID=" + report.TypeID));
        }
    }
}
