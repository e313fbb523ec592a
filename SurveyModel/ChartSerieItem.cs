/*
 * Plain data record describing one chart of a report: its report ID, order, time type, chart type,
 * KPI, SQL, and its axis and field settings held as strings.
 */
namespace SurveyModel
{
    public class ChartSerieItem
    {
        #region 字段
        private long _TableID;
        public long TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }
        public long ReportID;
        public int Order;
        /// <summary>
        /// RoleID starts as null, unlike the other text fields, which start empty; the numeric
        /// fields start at 0.
        /// </summary>
        public string RoleID;
        public int ifclose;
        public string ChartTimeType = "";
        public string IfToolbar = "";
        public string ChartName = "";
        public string ChartScript = "";
        public string ChartType = "";
        public string Chart3D = "";
        public string ChartKPI = "";
        public string ChartTimeSchema = "";
        public string ChartSQL = "";
        public string ChartShift = "";
        public string ChartRadioType = "";
        public string ChartSearchStr = "";
        public string ChartFieldStr = "";
        public string ChartCategoryAxisStr = "";
        public string ChartValueAxisStr = "";
        public string ChartProStr = "";
        public string updateTag = "";
        #endregion
        #region 构造函数
        public ChartSerieItem()
        {
        }
        #endregion

    }
}
