/*
 * Holds one record as public fields: long IDs, plus text fields that start as empty strings and so
 * stay non-null until null is assigned.
 */
namespace SurveyModel
{
    public class SalaryToUser
    {
        public long TypeID;
        public long PartID;
        /// <summary>
        /// Only wraps _TableID, with no checks or side effects.
        /// </summary>
        public long TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }
        private long _TableID;
        public long SalaryToID;
        public string RoleID = "";
        public string PartName = "";
        public string UserName = "";
        public string ToUserType = "";
        public string SourceKey = "";
        public string PositionName = "";
        public string RoleStr = "";
        public string RoleStrValue = "";

        //增加记录标记位
        public string updateTag = "";

    }
}
