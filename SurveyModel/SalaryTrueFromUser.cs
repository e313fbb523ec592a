/*
 * Plain data record linking a type and role to a salary source user, with department, name,
 * position, an action string, a TableID key and an update tag.
 */
namespace SurveyModel
{
    public class SalaryTrueFromUser
    {
        #region 字段

        public long TypeID;
        public string RoleID;
        public long SalaryFromID;
        public string PartName = "";
        public string UserName = "";
        public string PositionName = "";

        public string ActionStr = "";
        private long _TableID;
        public long TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }
        public string updateTag = "";
        #endregion
        public SalaryTrueFromUser()
        {
        }
        
    }
}
