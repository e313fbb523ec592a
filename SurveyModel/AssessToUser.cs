/*
 * Plain data record linking a type and role to one target user, with department, position and
 * source key; numeric IDs default to 0 and text fields to empty strings.
 */
namespace SurveyModel
{
    public class AssessToUser
    {
        #region 字段
        public string RoleID = "";
        public long TypeID=0;
        public string SourceKey = "";
        public string PartName = "";
        public long PartID = 0;
        public string UserName = "";
        public string PositionName = "";

        public long AssessToID=0;
        public string SubFlow = "";
        public string RootCondition = "";
        public string RoleStr = "";
        public string RoleStrValue = "";
        public string ToUserType = "";
        public string updateTag = "";
        private long _TableID;
        /// <summary>
        /// A plain property over a private field, with a default of 0.
        /// </summary>
        public long TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }
        #endregion
        public AssessToUser()
        {
        }

      
    }
}
