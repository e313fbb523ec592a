/*
 * Builds chart data for an Open Flash Chart client from KPI figures and writes it straight into
 * the HTTP response in place of the page. On first load, Page_Load reads SearchType from the query
 * string. "KPI" charts one logical KPI named in the URL, with its goal if requested. "Chart" loads
 * a stored chart definition and charts either several KPIs for one user or one KPI for several
 * users. Both paths ask the DLLforSatisfyWeb helper for time buckets, then for fact and goal
 * values, which it leaves in its FactResultDt and GoalResultDt tables, so each table is read
 * before the next call refills it. The series, labels, chart types and goal flags go to
 * CreateNormalChart as parallel, index-aligned collections; it builds the chart, serialises it and
 * ends the response.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using OpenFlashChart;
namespace ChartHelper
{
/// <summary>
/// When CreateNormalChart is reached, the chart text replaces the page's own output. With an
/// unknown SearchType, or when the KPI path finds no logical KPI, nothing is written and the page's
/// normal markup is returned.
/// </summary>
public class ChartHelper : System.Web.UI.Page
{
    /// <summary>
    /// Form control declared for the page; none of the methods here read or change it.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    /// <summary>
    /// Does nothing on postback. The branch is chosen by an exact, case-sensitive match on
    /// SearchType; a missing or other value skips both branches.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            String SearchType = Request.QueryString["SearchType"];
            if (SearchType == "KPI")
            {
                #region 显示KPI趋势图---调用GetTimeTargetN

                String LogicalKPIID = "";
                String TimeType = "";
                String KPIUser = "";
                // Default of five time buckets, also used when SearchN is present but not an
                // integer.
                int SearchN = 5;
                Boolean ifGoal = false;

                if (Request.QueryString["LogicalKPIID"] != null)
                { LogicalKPIID = Request.QueryString["LogicalKPIID"]; }
                if (Request.QueryString["TimeType"] != null)
                { TimeType = Request.QueryString["TimeType"]; }
                if (Request.QueryString["KPIUser"] != null)
                { KPIUser = Request.QueryString["KPIUser"]; }
                if (Request.QueryString["SearchN"] != null)
                {
                    // A parse failure such as SearchN=abc is swallowed and falls back to 5; zero
                    // or negative numbers pass through unchanged to GetOldTimeTargetN.
                    try { SearchN = int.Parse(Request.QueryString["SearchN"]); }
                    catch { SearchN = 5; }
                }
                // Boolean.Parse accepts only "true" or "false" (any case, surrounding whitespace
                // allowed); other text throws FormatException, since there is no fallback like the
                // one for SearchN.
                if (Request.QueryString["ifGoal"] != null)
                { ifGoal = Boolean.Parse(Request.QueryString["ifGoal"]); }


                // KPINameN and KPIUnit come from the logical KPI and feed the legend and tooltips;
                // ProCurrentChart becomes the chart title.
                String KPINameN = "", KPIUnit = "", ProCurrentChart = "";
                ArrayList RN_First = new ArrayList();
                ArrayList DtButtomYTimeArray = new ArrayList();
                String OutString = "";

                // The time window is anchored on the server's current local time.
                DateTime CurrentTime = DateTime.Now;

                DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
                web.GetKPIPrepare();

                // Connection string named HROK from configuration; it is handed to the helper and
                // opened just before the KPI lookup.
                SqlConnection Johncn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);

                // ChoseTime fills RN_First from the time type and the current time; only its first
                // entry is used, as the anchor for the bucket list. If RN_First is empty,
                // RN_First[0] throws ArgumentOutOfRangeException.
                web.ChoseTime(TimeType, CurrentTime, ref RN_First);
                // DtButtomYTimeArray receives the buckets built from SearchN, the time type and
                // that anchor; they are both the x-axis labels and the periods later queried for
                // values.
                web.GetOldTimeTargetN(SearchN, TimeType, RN_First[0].ToString(), ref DtButtomYTimeArray);

                web.cnOKcon = Johncn;
                List<string> DtButtomY = new List<string>();
                // Copied into a List<string> because the x-axis labels are set from a string list
                // in CreateNormalChart.
                for (int i = 0; i < DtButtomYTimeArray.Count; i++)
                {
                    DtButtomY.Add(DtButtomYTimeArray[i].ToString());
                }

                // UserName and UserLevel are the fields at positions 2 and 3 of the ';'-separated
                // KPIUser.
                String UserName = web.GetSubString(KPIUser, ";", 2);
                String UserLevel = web.GetSubString(KPIUser, ";", 3);

                // Opened before the lookups that receive it. It is closed either just before the
                // chart is written or, when no KPI is found, after the branch below.
                web.cnOKcon.Open();
                // The first four '-'-separated fields of LogicalKPIID are passed as the key; a
                // null result means no chart is produced in this path.
                DLLforSatisfyWeb.LogicalKPIClass LKPIClass = web.GetLogicalKPI(web.cnOKcon, web.GetSubString(LogicalKPIID, "-", 1), web.GetSubString(LogicalKPIID, "-", 2), web.GetSubString(LogicalKPIID, "-", 3), web.GetSubString(LogicalKPIID, "-", 4));
                if (LKPIClass != null)
                {
                    KPINameN = LKPIClass.KPIName;
                    KPIUnit = LKPIClass.KPIUnit;

                    // Childs, looked up from UserName under "Agent", is passed with "Sum" to
                    // GetKPIValue, which leaves its result in web.FactResultDt instead of
                    // returning it.
                    String Childs = web.GetChildsbyFatherID("Agent", UserName);
                    web.GetKPIValue(LKPIClass, TimeType, DtButtomYTimeArray, UserName, UserLevel, true, ref OutString, Childs, "Sum");

                    ArrayList arrKPIFactArray = new ArrayList();
                    List<double> iHKPIFactArray = new List<double>();
                    // One value per FactResultDt row, in row order, which the chart pairs with the
                    // x-axis buckets by position.
                    if (web.FactResultDt.Rows.Count>0)
                    {
                        for (int i = 0; i < web.FactResultDt.Rows.Count; i++)
                        {
                            double tKPIFactArray = 0;
                            // The status strings ERROR, TimeOutBound and UserOutBound, and the
                            // empty string, become 0; any other non-numeric text makes
                            // Double.Parse throw. Unlike the Chart path, percentages are not
                            // scaled by 100 and values are not rounded.
                            if (!(web.FactResultDt.Rows[i]["Value"].ToString() == "ERROR" || web.FactResultDt.Rows[i]["Value"].ToString() == "TimeOutBound" || web.FactResultDt.Rows[i]["Value"].ToString() == "UserOutBound" || web.FactResultDt.Rows[i]["Value"].ToString() == "")) { tKPIFactArray = Double.Parse(web.FactResultDt.Rows[i]["Value"].ToString()); }
                            iHKPIFactArray.Add(tKPIFactArray);
                        }
                    }

                    // The single fact series is wrapped in an outer list because CreateNormalChart
                    // takes one List<double> per series.
                    arrKPIFactArray.Add(iHKPIFactArray);

                    ArrayList arrKPIGoal = new ArrayList();
                    List<double> iHKPIGoal = new List<double>();
                    // When ifGoal is false, arrKPIGoal stays empty, so the goal loop in
                    // CreateNormalChart never runs and the "0" in MifGoalArray is never read.
                    if (ifGoal)
                    {
                        web.GetKPIGoal(LKPIClass, TimeType, DtButtomYTimeArray, UserName, UserLevel, true, ref OutString);
                        if (web.GoalResultDt.Rows.Count>0)
                        {
                            for (int i = 0; i < web.GoalResultDt.Rows.Count; i++)
                            {
                                double tKPIGoal = 0;
                                if (!(web.GoalResultDt.Rows[i]["Value"].ToString() == "ERROR" || web.GoalResultDt.Rows[i]["Value"].ToString() == "TimeOutBound" || web.GoalResultDt.Rows[i]["Value"].ToString() == "UserOutBound" || web.GoalResultDt.Rows[i]["Value"].ToString() == "")) { tKPIGoal = Double.Parse(web.GoalResultDt.Rows[i]["Value"].ToString()); }
                                iHKPIGoal.Add(tKPIGoal);
                            }
                        }
                        
                        // Added even when GoalResultDt had no rows, so index 0 stays aligned with
                        // the fact series and MifGoalArray.
                        arrKPIGoal.Add(iHKPIGoal);
                    }

                    // One label row per series: CreateNormalChart reads Rows[i] for series i, so
                    // row order must match arrKPIFactArray.
                    DataTable dtKPINameUnit = new DataTable();
                    dtKPINameUnit.Columns.Add("FactName");
                    dtKPINameUnit.Columns.Add("GoalName");
                    dtKPINameUnit.Columns.Add("Unit");

                    DataRow dr = dtKPINameUnit.NewRow();
                    dr["FactName"] = KPINameN;
                    dr["GoalName"] = KPINameN + " 目标";
                    dr["Unit"] = KPIUnit;
                    dtKPINameUnit.Rows.Add(dr);

                    ArrayList MbarArray = new ArrayList();
                    // In this path the single fact series is always drawn as bars.
                    MbarArray.Add("bar");

                    ArrayList MifGoalArray = new ArrayList();
                    MifGoalArray.Add(ifGoal ? "1" : "0");

                    // The title is the KPI name, the bucket count and a time-unit trend suffix;
                    // for example TimeType "YM" with SearchN 6 gives the name followed by "6月趋势图".
                    // Any other TimeType leaves the title empty.
                    if (TimeType == "Y")
                    {
                        ProCurrentChart = KPINameN + SearchN + "年趋势图";
                    }
                    else if (TimeType == "Q")
                    {
                        ProCurrentChart = KPINameN + SearchN + "季趋势图";
                    }
                    else if (TimeType == "YM")
                    {
                        ProCurrentChart = KPINameN + SearchN + "月趋势图";
                    }
                    else if (TimeType == "YMD")
                    {
                        ProCurrentChart = KPINameN + SearchN + "天趋势图";
                    }

                    web.cnOKcon.Close();//CreateNormalChart 以 Response.End 结束，之后的代码不再执行
                    web.DisposeAll();
                    // Chart3D "1" makes the bars and the x-axis 3D; the empty ChartType selects
                    // the non-pie drawing.
                    CreateNormalChart(ProCurrentChart, "", "", DtButtomY, arrKPIFactArray, MifGoalArray, arrKPIGoal, dtKPINameUnit, "", MbarArray, "1", "");
                }

                // Reached only when the logical KPI was not found, because otherwise
                // CreateNormalChart has already ended the request; nothing is written then.
                web.cnOKcon.Close();

                web.DisposeAll();


                #endregion
            }

            else if (SearchType == "Chart")
            {
                String ChartID = "";//图表id
                String KPIString = "";//用于分解高级图表包含的KPI
                DataTable dtKPINameUnit = new DataTable();//图表的相关信息
                String TempKPIGoal = "";//图表的目标名称和目标单位

                dtKPINameUnit.Columns.Add("KPI");
                dtKPINameUnit.Columns.Add("ShowGoal");
                dtKPINameUnit.Columns.Add("ChartType");

                ArrayList TempLKPIArray = new ArrayList();
                ArrayList RN_First = new ArrayList();
                ArrayList DtButtomYTimeArray = new ArrayList();
                String OutString = "";

                // Replaced by the stored chart's ChartShift when that parses as an integer.
                int SearchN = 5;

                DateTime CurrentTime = DateTime.Now;

                // A missing ChartID stays empty and is passed as is to GetChartItem.
                if (Request.QueryString["ChartID"] != null)
                {
                    ChartID = Request.QueryString["ChartID"];
                }

                DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();

                SqlConnection Johncn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);

                web.cnOKcon = Johncn;
                // In this path the connection is opened before GetKPIPrepare and GetChartItem, and
                // stays open until just before the chart is written.
                web.cnOKcon.Open();

                web.GetKPIPrepare();

                //得到图表信息
                DLLforSatisfyWeb.ChartItem ChartB = web.GetChartItem(ChartID);

                //TimeType给进了图表的TimeType，SearchN也给进了图表的TimeType，CurrentTime设置为当前时间，然后调用Chose，返回出RN_First
                //调用Chose,然后调用GetOldTimeTarget，用ChartB的TimeType和图表里截的几个月作为参数，返回出DtButtomYTimeArray
                web.ChoseTime(ChartB.ChartTimeType, CurrentTime, ref RN_First);

                try
                {
                    // ChartShift holds the bucket count; text that does not parse falls back to 5.
                    SearchN = int.Parse(ChartB.ChartShift);
                }
                catch
                {
                    SearchN = 5;
                }

                web.GetOldTimeTargetN(SearchN, ChartB.ChartTimeType, RN_First[0].ToString(), ref DtButtomYTimeArray);
                List<String> DtButtomY = new List<String>();
                for (int k = 0; k < DtButtomYTimeArray.Count; k++)
                {
                    DtButtomY.Add(DtButtomYTimeArray[k].ToString());
                }

                // Each outer list holds one List<double> per series. arrKPIGoal is filled only by
                // the low-level branch.
                ArrayList arrKPIFactArray = new ArrayList();
                ArrayList arrKPIGoal = new ArrayList();

                // Label table for CreateNormalChart: one row per fact series, in the same order as
                // arrKPIFactArray.
                DataTable dtGraphLabel = new DataTable();
                dtGraphLabel.Columns.Add("FactName");
                dtGraphLabel.Columns.Add("GoalName");
                dtGraphLabel.Columns.Add("Unit");

                //开始一条一条去除
                ArrayList TempIFGoal = new ArrayList();
                // TempIFGoal and TempChartType are appended in series order, and CreateNormalChart
                // reads them at the same index as the series.
                ArrayList TempChartType = new ArrayList();
                ArrayList Usern = new ArrayList();
                String UserName, UserLevel, UserDisplay, Childs;
                UserName = ""; UserLevel = ""; UserDisplay = ""; Childs = "";


                // Several KPIs for the single user stored in the chart definition.
                if (ChartB.ChartRadioType == "0") //低级图表
                {
                    //管得到KPI的ID
                    if (web.CountSubString(ChartB.ChartKPI, "?") > 0)
                    {
                        // CountSubString is re-evaluated on each pass. Each '?'-separated item is
                        // a '-'-separated record: fields 1 to 4 identify the KPI, field 5 is the
                        // show-goal flag and field 6 the chart type.
                        for (int j = 0; j < web.CountSubString(ChartB.ChartKPI, "?"); j++)
                        {
                            KPIString = web.GetSubString(ChartB.ChartKPI, "?", j + 1);
                            DLLforSatisfyWeb.LogicalKPIClass TempKPIClass1 = web.GetLogicalKPI(Johncn, web.GetSubString(KPIString, "-", 1), web.GetSubString(KPIString, "-", 2), web.GetSubString(KPIString, "-", 3), web.GetSubString(KPIString, "-", 4));
                            // A row goes into dtKPINameUnit only when the KPI is found, at the
                            // same time it is added to TempLKPIArray; the loop below depends on
                            // this to read Rows[k] for TempLKPIArray[k].
                            if (TempKPIClass1 != null)
                            {
                                TempLKPIArray.Add(TempKPIClass1);
                                TempKPIGoal = TempKPIClass1.KPIName + "-目标值 " + TempKPIClass1.KPIUnit;

                                DataRow dr = dtKPINameUnit.NewRow();//图表相关信息
                                dr["KPI"] = TempKPIClass1.KPIName;
                                dr["ShowGoal"] = web.GetSubString(KPIString, "-", 5);
                                dr["ChartType"] = web.GetSubString(KPIString, "-", 6);
                                dtKPINameUnit.Rows.Add(dr);
                            }
                        }
                    }
                    else
                    {
                        // With no '?' present, the whole ChartKPI is read as one record in the
                        // same six-field format.
                        KPIString = ChartB.ChartKPI;
                        DLLforSatisfyWeb.LogicalKPIClass TempKPIClass1 = web.GetLogicalKPI(Johncn, web.GetSubString(KPIString, "-", 1), web.GetSubString(KPIString, "-", 2), web.GetSubString(KPIString, "-", 3), web.GetSubString(KPIString, "-", 4));
                        if (TempKPIClass1 != null)
                        {
                            TempLKPIArray.Add(TempKPIClass1);
                            TempKPIGoal = TempKPIClass1.KPIName + "-目标值 " + TempKPIClass1.KPIUnit;

                            DataRow dr = dtKPINameUnit.NewRow();//图表相关信息
                            dr["KPI"] = TempKPIClass1.KPIName;
                            dr["ShowGoal"] = web.GetSubString(KPIString, "-", 5);
                            dr["ChartType"] = web.GetSubString(KPIString, "-", 6);
                            dtKPINameUnit.Rows.Add(dr);
                        }
                    }

                    // Childs is computed once, from field 2 of ChartUser, and shared by every KPI
                    // of the chart.
                    Childs = web.GetChildsbyFatherID("Agent", web.GetSubString(ChartB.ChartUser, ";", 2));

                    for (int k = 0; k < TempLKPIArray.Count; k++)//实绩
                    {
                        DLLforSatisfyWeb.LogicalKPIClass TempKPIClass = (DLLforSatisfyWeb.LogicalKPIClass)TempLKPIArray[k];
                        List<double> iHKPIFactArray = new List<double>();
                        // Each call overwrites web.FactResultDt, so its rows are read right below,
                        // before the goal call replaces GoalResultDt.
                        web.GetKPIValue(TempKPIClass, ChartB.ChartTimeType, DtButtomYTimeArray, web.GetSubString(ChartB.ChartUser, ";", 2), ChartB.ChartUserLevel, true, ref OutString, Childs, "Sum");

                        for (int i = 0; i < web.FactResultDt.Rows.Count; i++)
                        {
                            Double tKPIFactArray = 0;
                            if (!(web.FactResultDt.Rows[i]["Value"].ToString() == "ERROR" || web.FactResultDt.Rows[i]["Value"].ToString() == "TimeOutBound" || web.FactResultDt.Rows[i]["Value"].ToString() == "UserOutBound" || web.FactResultDt.Rows[i]["Value"].ToString() == "")) { tKPIFactArray = Double.Parse(web.FactResultDt.Rows[i]["Value"].ToString()); }
                            if (TempKPIClass.KPIUnit == "%") { tKPIFactArray = tKPIFactArray * 100; }//如果单位是%，那么这里需要乘上100.不然的画，就会是0.99999999999(100%)
                            // Keeps the two-decimal value only when it is not whole. For example,
                            // 98.765 rounds to 98.77, which differs from 98, so 98.77 is kept.
                            // 3.0000001 rounds to 3.00, which equals 3, so the unrounded value is
                            // kept.
                            if (Math.Round(tKPIFactArray, 2) != (int)Math.Round(tKPIFactArray, 2)) { tKPIFactArray = Math.Round(tKPIFactArray, 2); }
                            iHKPIFactArray.Add(tKPIFactArray);
                        }

                        arrKPIFactArray.Add(iHKPIFactArray);

                        List<double> iHKPIGoal = new List<double>();
                        // Goals are fetched for every KPI whatever its ShowGoal flag; the flag is
                        // checked only when drawing.
                        web.GetKPIGoal(TempKPIClass, ChartB.ChartTimeType, DtButtomYTimeArray, web.GetSubString(ChartB.ChartUser, ";", 2), ChartB.ChartUserLevel, true, ref OutString);

                        if (web.GoalResultDt.Rows.Count > 0)
                        {
                            for (int i = 0; i < web.GoalResultDt.Rows.Count; i++)
                            {
                                double tKPIGoal = 0;
                                if (!(web.GoalResultDt.Rows[i]["Value"].ToString() == "ERROR" || web.GoalResultDt.Rows[i]["Value"].ToString() == "TimeOutBound" || web.GoalResultDt.Rows[i]["Value"].ToString() == "UserOutBound" || web.GoalResultDt.Rows[i]["Value"].ToString() == "")) { tKPIGoal = Double.Parse(web.GoalResultDt.Rows[i]["Value"].ToString()); }
                                if (TempKPIClass.KPIUnit == "%") { tKPIGoal = tKPIGoal * 100; }//如果单位是%，那么这里需要乘上100.不然的画，就会是0.99999999999(100%)
                                // Same rounding rule as for the fact values above.
                                if (Math.Round(tKPIGoal, 2) != (int)Math.Round(tKPIGoal, 2)) { tKPIGoal = Math.Round(tKPIGoal, 2); }
                                iHKPIGoal.Add(tKPIGoal);
                            }
                        }
                        // Added even when empty, keeping arrKPIGoal aligned with TempIFGoal and
                        // dtGraphLabel by index.
                        arrKPIGoal.Add(iHKPIGoal);

                        DataRow drGraphLabel = dtGraphLabel.NewRow();
                        drGraphLabel["FactName"] = TempKPIClass.KPIName;
                        drGraphLabel["GoalName"] = TempKPIClass.KPIName + " 目标";
                        drGraphLabel["Unit"] = TempKPIClass.KPIUnit;
                        dtGraphLabel.Rows.Add(drGraphLabel);

                        // Reads the k-th parsed record; this is valid because rows and
                        // TempLKPIArray entries are added together.
                        TempChartType.Add(dtKPINameUnit.Rows[k]["ChartType"].ToString());
                        TempIFGoal.Add(dtKPINameUnit.Rows[k]["ShowGoal"].ToString());
                    }
                }
                else if (ChartB.ChartRadioType == "1") //高级图表
                {
                    // Only the first '?'-separated record is used, because the loop breaks after
                    // its first pass; this branch charts one KPI for several users.
                    if (web.CountSubString(ChartB.ChartKPI, "?") > 0)
                    {
                        for (int i = 0; i < web.CountSubString(ChartB.ChartKPI, "?"); i++)
                        {
                            KPIString = web.GetSubString(ChartB.ChartKPI, "?", i + 1);
                            break;
                        }
                    }
                    else
                    {
                        KPIString = ChartB.ChartKPI;
                    }

                    // If the KPI is not found, TempLKPIArray stays empty and the chart is written
                    // with axes but no series.
                    DLLforSatisfyWeb.LogicalKPIClass TempKPIClass = web.GetLogicalKPI(Johncn, web.GetSubString(KPIString, "-", 1), web.GetSubString(KPIString, "-", 2), web.GetSubString(KPIString, "-", 3), web.GetSubString(KPIString, "-", 4));
                    if (TempKPIClass != null)
                    {
                        TempLKPIArray.Add(TempKPIClass);
                    }

                    //管得到User的L可设置多条
                    ChoseUser(web, ChartB.ID.ToString(), ref Usern);

                    for (int k = 0; k < TempLKPIArray.Count; k++)//实绩
                    {
                        TempKPIClass = (DLLforSatisfyWeb.LogicalKPIClass)TempLKPIArray[k];
                        // One fact series per user entry. Each entry is '|'-separated, with user
                        // name, level, display name and chart type at positions 2 to 5.
                        for (int i = 0; i < Usern.Count; i++)
                        {
                            List<double> iHKPIFactArray = new List<double>();

                            UserName = web.GetSubString(Usern[i].ToString(), "|", 2);
                            UserLevel = web.GetSubString(Usern[i].ToString(), "|", 3);
                            UserDisplay = web.GetSubString(Usern[i].ToString(), "|", 4);
                            String ChartType = web.GetSubString(Usern[i].ToString(), "|", 5);

                            // Childs is recomputed for each user here, unlike in the low-level
                            // branch.
                            Childs = web.GetChildsbyFatherID("Agent", UserName);
                            web.GetKPIValue(TempKPIClass, ChartB.ChartTimeType, DtButtomYTimeArray, UserName, UserLevel, true, ref OutString, Childs, "Sum");

                            for (int j = 0; j < web.FactResultDt.Rows.Count; j++)
                            {
                                Double tKPIFactArray = 0;
                                if (!(web.FactResultDt.Rows[j]["Value"].ToString() == "ERROR" || web.FactResultDt.Rows[j]["Value"].ToString() == "TimeOutBound" || web.FactResultDt.Rows[j]["Value"].ToString() == "UserOutBound" || web.FactResultDt.Rows[j]["Value"].ToString() == "")) { tKPIFactArray = Double.Parse(web.FactResultDt.Rows[j]["Value"].ToString()); }
                                if (TempKPIClass.KPIUnit == "%") { tKPIFactArray = tKPIFactArray * 100; }//如果单位是%，那么这里需要乘上100.不然的画，就会是0.99999999999(100%)
                                if (Math.Round(tKPIFactArray, 2) != (int)Math.Round(tKPIFactArray, 2)) { tKPIFactArray = Math.Round(tKPIFactArray, 2); }
                                iHKPIFactArray.Add(tKPIFactArray);
                            }

                            arrKPIFactArray.Add(iHKPIFactArray);

                            DataRow drGraphLabel = dtGraphLabel.NewRow();
                            // The legend shows the user's display name. GoalName stays empty
                            // because this branch fetches no goals, so TempIFGoal and arrKPIGoal
                            // remain empty.
                            drGraphLabel["FactName"] = UserDisplay;
                            drGraphLabel["GoalName"] = "";
                            drGraphLabel["Unit"] = TempKPIClass.KPIUnit;
                            dtGraphLabel.Rows.Add(drGraphLabel);

                            TempChartType.Add(ChartType);
                        }
                    }
                }

                // Any other ChartRadioType skips both branches and yields a chart with no series.
                web.cnOKcon.Close();
                web.DisposeAll();
                // Stored charts get an empty title, and ChartB.ChartType chooses between the pie
                // and the series chart.
                CreateNormalChart("", "", "", DtButtomY, arrKPIFactArray, TempIFGoal, arrKPIGoal, dtGraphLabel, "", TempChartType, ChartB.Chart3D, ChartB.ChartType);
            }
        }
    }

    /// <summary>
    /// 得到图表的用户
    /// </summary>
    private void ChoseUser(DLLforSatisfyWeb.DLLforSatisfyWeb web, String ChartID, ref ArrayList Usern)
    {
        // Clear empties the caller's original list before the parameter is rebound, so the caller
        // then sees the returned list through ref.
        Usern.Clear();

        // GetValuesFromDB receives TypeID with the chart ID, the table name ChartTo and its column
        // list, over the still-open cnOKcon; the caller splits each returned entry on '|'.
        Usern = web.GetValuesFromDB("TypeID", ChartID, web.cnOKcon, "ChartTo", "TableID,ChartToID,UserLevel,UserName,ChartType", "");
    }


    /// <summary>
    /// 生成图表数据输出
    /// </summary>
    private void CreateNormalChart(string ChartName, String ChartScript, String TimeType, List<string> DtXLabel, ArrayList KPIFactArray, ArrayList ifGoalArray, ArrayList KPIGoalArray, DataTable KPINameUnitArray, string Direction, ArrayList ChartTypeArray, String Chart3D, String ChartType)
    {
        //水平、垂直，单位是%，提示栏中要显示
        OpenFlashChart.OpenFlashChart emptychart = new OpenFlashChart.OpenFlashChart();

        // t1 holds the fact series currently being read and t2 the goal series.
        List<double> t1;
        List<double> t2;
        // Counts the elements added so far across fact series and goal lines. Its value 1 to 7
        // picks the colour, so goal lines continue the palette after the facts, and no branch
        // assigns a colour from the eighth element on.
        int ExistsType = 0;

        // Number of decimals shown: 0 unless a rule below raises it to 2.
        int NumType = 0;
        // Both bounds start at 0, so the y-range always includes zero, even when every value is
        // positive or every value is negative.
        double Ymax = 0;
        double Ymin = 0;

        NumType = 0;//小数点的类型，显示两位

        double tempSum = 0;

        #region 饼状图
        // Exact, case-sensitive match; any other ChartType draws the line, area and bar series.
        if (ChartType == "pie")
        {
            if (DtXLabel.Count > 0)
            {
                // Only the last x index is charted: the loop starts at DtXLabel.Count-1 and breaks
                // after one pass. Every non-null series must hold at least DtXLabel.Count values,
                // or t1[t] throws.
                for (int t = DtXLabel.Count - 1; t >= 0; t--)
                {
                    OpenFlashChart.Pie pie = new OpenFlashChart.Pie();
                    string dwString = "";
                    double tempSum1 = 0;
                    double tempPercent = 0;
                    List<OpenFlashChart.PieValue> vNValues = new List<OpenFlashChart.PieValue>();
                    for (int i = 0; i < KPIFactArray.Count; i++)
                    {
                        if (KPIFactArray[i] != null)
                        {
                            // dwString ends as the unit of the last non-null series and is used in
                            // the shared tooltip.
                            dwString = KPINameUnitArray.Rows[i]["Unit"].ToString();
                            t1 = (List<double>)KPIFactArray[i];
                            if (t1 != null)
                            {
                                tempSum1 += t1[t];
                            }
                        }
                    }

                    // Example: two series with 30 and 10 in that bucket total 40, giving slices
                    // labelled 75.00% and 25.00%, since {0:N} gives two decimals with culture
                    // grouping. When the total is 0, every slice shows 0.00%.
                    for (int i = 0; i < KPIFactArray.Count; i++)
                    {
                        if (KPIFactArray[i] != null)
                        {
                            t1 = (List<double>)KPIFactArray[i];
                            if (t1 != null)
                            {
                                tempSum = t1[t];
                                if (tempSum1 != 0)
                                {
                                    tempPercent = tempSum * 100 / tempSum1;
                                }
                                OpenFlashChart.PieValue vNValue = new OpenFlashChart.PieValue(t1[t], KPINameUnitArray.Rows[i]["FactName"].ToString() + ", " + string.Format("{0:N}", tempPercent) + "%");
                                vNValues.Add(vNValue);
                            }
                        }
                    }
                    pie.Values = vNValues;
                    pie.FontSize = 12;
                    // #label# and #val# are Open Flash Chart tooltip placeholders, filled per
                    // slice by the client.
                    pie.Tooltip = "#label#<br>#val#" + dwString;
                    // Seven colours, in the same order as the palette used for lines, areas, bars
                    // and goal lines below.
                    pie.Colours = new string[] { "#424581", "#C31812", "#C79810", "#1C9E05", "#FF5973", "#6c6c6c", "#272727" };
                    pie.Alpha = 0.6;
                    OpenFlashChart.PieAnimationSeries paSeries = new OpenFlashChart.PieAnimationSeries();
                    paSeries.Add(new OpenFlashChart.PieAnimation("fade", 5));
                    paSeries.Add(new OpenFlashChart.PieAnimation("bounce", 5));
                    pie.Animate = paSeries;

                    emptychart.AddElement(pie);
                    break;
                }
            }
        }
        #endregion

        #region zheline曲线图
        else
        {
            #region 数据信息
            // Each non-null series is scanned for scale and decimals, then drawn according to
            // ChartTypeArray[i]. A type other than line, area or bar still widens the axis range
            // but draws nothing.
            for (int i = 0; i < KPIFactArray.Count; i++)
            {
                if (KPIFactArray[i] != null)
                {
                    if (KPINameUnitArray.Rows[i]["Unit"].ToString() == "%")
                    {
                        NumType = 2;
                    }

                    t1 = (List<double>)KPIFactArray[i];
                    if (t1 != null)
                    {
                        for (int k = 0; k < t1.Count; k++)
                        {
                            // Strictly between -1 and 1 includes 0, so a single zero, such as one
                            // produced from a status string, switches the whole chart to two
                            // decimals.
                            if (t1[k] < 1 && t1[k] > -1)
                            {
                                NumType = 2;
                            }

                            // The extremes collect over all series, facts and goals alike, and set
                            // the shared y-axis.
                            if (t1[k] > Ymax)
                            {
                                Ymax = t1[k];
                            }

                            if (t1[k] < Ymin)
                            {
                                Ymin = t1[k];
                            }
                        }
                        if (ChartTypeArray[i].ToString() == "line")
                        {
                            ExistsType++;
                            OpenFlashChart.Line line = new OpenFlashChart.Line();

                            line.Values = t1;
                            line.Set_Key(KPINameUnitArray.Rows[i]["FactName"].ToString(), 12);
                            line.HaloSize = 0;
                            line.Width = 2;
                            line.DotStyleType.IsHollow = true;
                            line.DotStyleType.Width = 2;
                            line.DotStyleType.DotSize = 4;
                            line.FontSize = 12;
                            // #x_label# and #val# are replaced by the client with the bucket label
                            // and the point value.
                            line.DotStyleType.Tip = "#x_label#<br>" + KPINameUnitArray.Rows[i]["FactName"].ToString() + "<br>#val# " + KPINameUnitArray.Rows[i]["Unit"].ToString();
                            line.DotStyleType.Type = "hollow-dot";
                            line.Tooltip = "提示：#val#";
                            if (ExistsType == 1)
                            {
                                line.Colour = "#424581";
                                line.DotStyleType.Colour = line.Colour;
                            }
                            else if (ExistsType == 2)
                            {
                                line.Colour = "#C31812";
                                line.DotStyleType.Colour = line.Colour;
                            }
                            else if (ExistsType == 3)
                            {
                                line.Colour = "#C79810";
                                line.DotStyleType.Colour = line.Colour;
                            }
                            else if (ExistsType == 4)
                            {
                                line.Colour = "#1C9E05";
                                line.DotStyleType.Colour = line.Colour;
                            }
                            else if (ExistsType == 5)
                            {
                                line.Colour = "#FF5973";
                                line.DotStyleType.Colour = line.Colour;
                            }
                            else if (ExistsType == 6)
                            {
                                line.Colour = "#6c6c6c";
                                line.DotStyleType.Colour = line.Colour;
                            }
                            else if (ExistsType == 7)
                            {
                                line.Colour = "#272727";
                                line.DotStyleType.Colour = line.Colour;
                            }

                            line.FillAlpha = 5;
                            //动画样式设置
                            line.OnShowAnimation.Type = "pop-up";
                            // Cascade and Delay stagger the pop-up animation of the points once
                            // the chart is shown.
                            line.OnShowAnimation.Cascade = 2;
                            line.OnShowAnimation.Delay = 0.5;
                            emptychart.AddElement(line);
                        }

                        if (ChartTypeArray[i].ToString() == "area")
                        {
                            ExistsType++;
                            OpenFlashChart.Area area = new OpenFlashChart.Area();

                            area.Values = t1;
                            area.Set_Key(KPINameUnitArray.Rows[i]["FactName"].ToString(), 12);
                            area.DotStyleType.Type = "hollow-dot";
                            area.HaloSize = 0;
                            area.Width = 2;
                            area.DotStyleType.DotSize = 4;
                            area.FontSize = 12;
                            area.DotStyleType.Tip = "#x_label#<br>" + KPINameUnitArray.Rows[i]["FactName"].ToString() + "<br>#val#" + KPINameUnitArray.Rows[i]["Unit"].ToString();
                            area.Tooltip = "提示：#val#";
                            if (ExistsType == 1)
                            {
                                area.Colour = "#424581";
                                area.DotStyleType.Colour = area.Colour;
                                area.FillColor = area.Colour;
                            }
                            else if (ExistsType == 2)
                            {
                                area.Colour = "#C31812";
                                area.DotStyleType.Colour = area.Colour;
                                area.FillColor = area.Colour;
                            }
                            else if (ExistsType == 3)
                            {
                                area.Colour = "#C79810";
                                area.DotStyleType.Colour = area.Colour;
                                area.FillColor = area.Colour;
                            }
                            else if (ExistsType == 4)
                            {
                                area.Colour = "#1C9E05";
                                area.DotStyleType.Colour = area.Colour;
                                area.FillColor = area.Colour;
                            }
                            else if (ExistsType == 5)
                            {
                                area.Colour = "#FF5973";
                                area.DotStyleType.Colour = area.Colour;
                                area.FillColor = area.Colour;
                            }
                            else if (ExistsType == 6)
                            {
                                area.Colour = "#6c6c6c";
                                area.DotStyleType.Colour = area.Colour;
                                area.FillColor = area.Colour;
                            }
                            else if (ExistsType == 7)
                            {
                                area.Colour = "#272727";
                                area.DotStyleType.Colour = area.Colour;
                                area.FillColor = area.Colour;
                            }

                            area.FillAlpha = 0.6;
                            //动画样式设置
                            area.OnShowAnimation.Type = "pop-up";
                            area.OnShowAnimation.Cascade = 2;
                            area.OnShowAnimation.Delay = 0.5;
                            emptychart.AddElement(area);
                        }

                        if (ChartTypeArray[i].ToString() == "bar")
                        {
                            ExistsType++;
                            OpenFlashChart.Bar bar = new OpenFlashChart.Bar();

                            bar.Values = t1;
                            bar.Set_Key(KPINameUnitArray.Rows[i]["FactName"].ToString(), 12);
                            bar.FontSize = 12;
                            bar.Tooltip = "#x_label#<br>" + KPINameUnitArray.Rows[i]["FactName"].ToString() + "<br>#val#" + KPINameUnitArray.Rows[i]["Unit"].ToString();
                            // Only the exact string "1" gives 3D bars; the same flag sets the 3D
                            // x-axis further down.
                            if (Chart3D == "1")
                            {
                                bar.BarType = "bar_3d";
                            }
                            else
                            {
                                bar.BarType = "bar";
                            }
                            if (ExistsType == 1)
                            {
                                bar.Colour = "#424581";
                            }
                            else if (ExistsType == 2)
                            {
                                bar.Colour = "#C31812";
                            }
                            else if (ExistsType == 3)
                            {
                                bar.Colour = "#C79810";
                            }
                            else if (ExistsType == 4)
                            {
                                bar.Colour = "#1C9E05";
                            }
                            else if (ExistsType == 5)
                            {
                                bar.Colour = "#FF5973";
                            }
                            else if (ExistsType == 6)
                            {
                                bar.Colour = "#6c6c6c";
                            }
                            else if (ExistsType == 7)
                            {
                                bar.Colour = "#272727";
                            }

                            bar.FillAlpha = 0.5;
                            //动画样式设置
                            bar.OnShowAnimation.Type = "pop-up";
                            bar.OnShowAnimation.Cascade = 2;
                            bar.OnShowAnimation.Delay = 0.5;
                            emptychart.AddElement(bar);
                        }
                    }
                }
            }
            #endregion

            #region 见底线也就是目标值绘制

            // Iterates over KPIGoalArray and reads ifGoalArray and KPINameUnitArray at the same k,
            // so both need at least as many entries. Only the flag "1" draws a goal line, and a
            // goal series uses the same label row as its fact series.
            for (int k = 0; k < KPIGoalArray.Count; k++)
            {
                if (ifGoalArray[k].ToString() == "1")
                {
                    if (KPIGoalArray[k] != null)
                    {
                        if (KPINameUnitArray.Rows[k]["Unit"].ToString() == "%")
                        {
                            NumType = 2;
                        }

                        t2 = (List<double>)KPIGoalArray[k];

                        if (t2 != null)
                        {
                            for (int h = 0; h < t2.Count; h++)
                            {
                                if (t2[h] < 1 && t2[h] > -1)
                                {
                                    NumType = 2;
                                }

                                if (t2[h] > Ymax)
                                {
                                    Ymax = t2[h];
                                }

                                if (t2[h] < Ymin)
                                {
                                    Ymin = t2[h];
                                }
                            }

                            // Goal lines take the next colour after the fact series already drawn.
                            ExistsType++;
                            OpenFlashChart.Line line2 = new OpenFlashChart.Line();
                            line2.Values = t2;

                            line2.Set_Key(KPINameUnitArray.Rows[k]["GoalName"].ToString(), 12);
                            line2.HaloSize = 0;
                            line2.Width = 2;
                            line2.DotSize = 2;
                            line2.DotStyleType.DotSize = 4;
                            line2.FontSize = 12;
                            line2.DotStyleType.Tip = "#x_label#<br>" + KPINameUnitArray.Rows[k]["GoalName"].ToString() + "<br>#val# " + KPINameUnitArray.Rows[k]["Unit"].ToString();
                            line2.DotStyleType.Type = "hollow-dot";
                            line2.Tooltip = "提示：#val#";
                            if (ExistsType == 1)
                            {
                                line2.Colour = "#424581";
                                line2.DotStyleType.Colour = line2.Colour;
                            }
                            else if (ExistsType == 2)
                            {
                                line2.Colour = "#C31812";
                                line2.DotStyleType.Colour = line2.Colour;
                            }
                            else if (ExistsType == 3)
                            {
                                line2.Colour = "#C79810";
                                line2.DotStyleType.Colour = line2.Colour;
                            }
                            else if (ExistsType == 4)
                            {
                                line2.Colour = "#1C9E05";
                                line2.DotStyleType.Colour = line2.Colour;
                            }
                            else if (ExistsType == 5)
                            {
                                line2.Colour = "#FF5973";
                                line2.DotStyleType.Colour = line2.Colour;
                            }
                            else if (ExistsType == 6)
                            {
                                line2.Colour = "#6c6c6c";
                                line2.DotStyleType.Colour = line2.Colour;
                            }
                            else if (ExistsType == 7)
                            {
                                line2.Colour = "#272727";
                                line2.DotStyleType.Colour = line2.Colour;
                            }

                            line2.FillAlpha = 5;

                            //动画样式设置
                            line2.OnShowAnimation.Type = "pop-up";
                            line2.OnShowAnimation.Cascade = 1;
                            line2.OnShowAnimation.Delay = 0.5;

                            emptychart.AddElement(line2);
                        }
                    }
                }
            }
            #endregion
        }
        #endregion

        emptychart.Title = new OpenFlashChart.Title(ChartName);
        emptychart.Title.Style = "{font-size: 14px; font-family: Arial; font-weight: bold; color: #6c6c6c; text-align: left;}";
        // Applies to every value the chart displays, pie included.
        emptychart.NumDecimals = NumType;
        // Leaves 60% headroom above the highest value, so 50 becomes 80; Ymin gets none. When
        // every value is 0 or negative, Ymax is still 0 and becomes 5.
        Ymax = Ymax * 1.6;

        if (Ymax == 0)
        {
            Ymax = 5;
        }

        if (Chart3D == "1")
        {
            // Gives the x-axis a 3D depth of 5 so it matches the 3D bars.
            emptychart.X_Axis.Set3D(5);
        }

        // The cast applies to the range before the integer division by 5. A range of 80 gives a
        // step of 16; a range of 3.2 gives 3/5 = 0, which is raised to the minimum of 1.
        int Ystep = Math.Max(1, (int)(Ymax - Ymin) / 5);

        emptychart.Y_Axis.SetRange(Ymin, Ymax, Ystep);
        emptychart.X_Axis.Labels.Color = "#6c6c6c";//横坐标文字颜色 
        emptychart.X_Axis.GridColour = "#e0e0e0";//横坐标线条颜色
        emptychart.X_Axis.Colour = "#6c6c6c";//横坐标颜色
        emptychart.Y_Axis.Colour = "#6c6c6c";//纵坐标颜色
        emptychart.Y_Axis.GridColour = "#e0e0e0";//纵坐标线条颜色
        emptychart.Y_Axis.Labels.Color = "#6c6c6c";//纵坐标文字颜色 

        // One label per bucket; the series values are matched to these labels by position.
        emptychart.X_Axis.SetLabels(DtXLabel);//横坐标数据
        emptychart.Bgcolor = "#ffffff";//bg color would be the color like "#00ff00", green

        emptychart.Tooltip = new ToolTip("全局提示：#val#");
        emptychart.Tooltip.Shadow = true;
        emptychart.Tooltip.Colour = "#e43456";
        // CLOSEST shows the tooltip of the point nearest the mouse.
        emptychart.Tooltip.MouseStyle = OpenFlashChart.ToolTipStyle.CLOSEST;
        //ajax需要添加下面代码
        Response.Clear();
        // Clear drops anything already buffered for the page, and no-cache stops the browser from
        // reusing an earlier chart.
        Response.CacheControl = "no-cache";
        // The serialised chart is the entire response body. End then stops the request, so no code
        // after a call to this method runs.
        Response.Write(emptychart.ToPrettyString());
        Response.End();
    }
}
}
