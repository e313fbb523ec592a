/*
 * Holds the settings of one OA bill-to-user relation as public fields plus one property, TableID,
 * backed by a private field. No logic runs here: string fields start empty and numeric ones start
 * at zero until a caller fills them.
 */
using System.Data.SqlClient;
using DLLforSatisfyWeb;
namespace SurveyModel
{
    #region 用于描述OA单据到用户的关系配置类
    public class OAToUser
    {
        #region 数据初始化
        public string RoleID = "";
        private long _TableID;
        public long TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }
        public string PartName = "";//角色属性名称
        public string UserName = "";//用户 人员
        public string SourceKey = "";
        public string PositionName = "";//职务
        public string SubFlow = "";//子流程
        public string ActionStr = "";
        public string RootCondition = "";
        public string RoleStr = "";
        public string RoleStrValue = "";
        public string ToUserType = "";
        public string SelectConditionStr = "";
        public long TypeID;
        public long OAToID;
        public string updateTag = "";
        public long PartID;
        #endregion
    }
    #endregion
}
