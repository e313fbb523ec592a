/*
 * Plain data record for one report node: its type ID, parent, name, query settings, time and KPI
 * options, tree level, leaf flag and row number.
 */
namespace SurveyModel
{
    public class ReportSerieItem
    {
        #region 字段
        /// <summary>
        /// TypeID is a plain property over a private field.
        /// </summary>
        private long _TypeID;
        public long TypeID
        {
            get { return _TypeID; }
            set { _TypeID = value; }
        }
        public string RoleID = "";
        public long FatherID;
        public string ReportName = "";
        public string ReportScript = "";
        public string ReportMDX = "";
        public string IfShowDashBoard = "";
        public string ReportType = "";
        public string IfToolbar = "";
        public int Order;
        public string ReportTimeSchema = "";
        public string ReportTimeType = "";
        public string ReportUser = "";
        public string ReportKPI = "";
        public string ReportShift = "";
        public string ReportRadioType = "";
        public string IfFreshColumn = "";
        public string ReportSearchStr = "";
        public string ReportSQL = "";
        public string ReportFieldStr = "";
        public string SubSearchStr = "";
        public string ReportLink = "";
        /// <summary>
        /// level, IfLeaf, Order, ifclose and RowNum all start at 0, while the text fields start
        /// empty.
        /// </summary>
        public int level;
        public float IfLeaf;
        public int ifclose=0;
        public string updateTag = "";
        public int RowNum=0;
        #endregion
        #region 构造函数
        public ReportSerieItem()
        {
        }
        #endregion

    }
}
