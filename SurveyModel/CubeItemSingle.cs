/*
 * Plain data record for one cube entry, holding role, cube, user details, time type and targets,
 * solution keys and update settings in public fields, with no behavior of its own.
 */
using System.Collections;
using System.Collections.Generic;

namespace SurveyModel
{
    public class CubeItemSingle
    {
        #region 字段
        /// <summary>
        /// TableID starts at 1, not 0.
        /// </summary>
        private long _TableID = 1;
        public long TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }
        public string ConditionStr = "";
        public string RoleID = "";
        public string CubeID = "";
        public string Passed = "";


        public string OAOrderNum = "";
        public string Editor = "";
        public string OASolutionKey = "";
        /// <summary>
        /// New records start in "addnew" mode.
        /// </summary>
        public string FromType = "addnew";
        public string SpecialCube = "";

        public string leavesaveflag = "";
        public string ReIssueType = "";
        /// <summary>
        /// inputArray and TimeTarget are new empty lists for each instance, so items can be added
        /// to them right away.
        /// </summary>
        public  System.Collections.ArrayList inputArray = new System.Collections.ArrayList();
        public string TimeType = "";
        public ArrayList TimeTarget = new ArrayList();
        public string TimeTargetStr = "";
        public string UserID = "";
        public string UserName = "";
        public string PartName = "";
        public string PositionName = "";
        public string SourceKey = "";

        /// <summary>
        /// The four solution keys all default to "1".
        /// </summary>
        public string SalarySolutionKey = "1";
        public string SalarySolutionKeyValue = "";
        public string PSSolutionKey = "1";
        public string SalesSolutionKey = "1";
        public string SISolutionKey = "1";

        public string Script = "";
        public string ifExistNoUseAgent = "";
        public string RoleStr = "";
        public string updateResultKPI = "";
        public string updateFormula = "";
        /// <summary>
        /// updateValue starts as "none" rather than empty.
        /// </summary>
        public string updateValue = "none";
        public string CopyTime = "";
        /// <summary>
        /// Starts null, so it must be assigned before any lookup.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> fromDimPropertyValue = null;
        public string updateStr = "";
        public string updateStrValue = "";
        public string returnkey = "";
        public string updateTag = "";
        #endregion
        #region 构造函数
        public CubeItemSingle()
        {

        }
        #endregion

    }
}
