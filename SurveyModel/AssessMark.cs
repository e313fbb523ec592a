/*
 * Holds one assessment mark in public fields: the assessed user, the item, the period and the
 * score. AssessForMe fills one and passes it by reference to AssessMarking.SaveSingle, first with
 * MarkOrSolutionMark set to "SolutionMark" and then, for some items, again as "AssessMark".
 */
using System;

namespace SurveyModel
{
    public class AssessMark
    {
        #region 字段

      
        /// <summary>
        /// AssessForMe does not set this field, so on the objects it saves it stays at
        /// DateTime.MinValue.
        /// </summary>
        public System.DateTime GenerateTime;
        public string FromCell = "";
        public string RoleID = "";
        public long TypeID;
        public string NameKey = "";
        public string FromType = "";
        public string TypeTimeType = "";
        public long AssessUser;
        public string AssessTime = "";
        public string Root = "";
        public string FromKey = "";
        public string UserName = "";
        public string SourceKey = "";
        public long PartID;
        public string PartName = "";
        public string PositionName = "";
        public string MarkScript = "";
        public string PowerScript = "";
        public long AgentAttriKey;
        public long ItemID;
        public string ItemName = "";
        public string ItemScript = "";
        public string ItemDataSourceName = "";
        public string ItemPower = "";
        public string ItemType = "";
        public string ItemKPI = "";
        public string ItemKPIUser = "";
        public string ItemFun = "";
        /// <summary>
        /// AssessForMe writes it as the high limit, a colon, then the low limit.
        /// </summary>
        public string ItemFunLimit = "";
        public string ItemKill = "";
        public string AllKill = "";
        public string ItemEndTime = "";
        /// <summary>
        /// AssessForMe sets "SolutionMark" or "AssessMark" before each save and reuses the same
        /// object for both saves.
        /// </summary>
        public string MarkOrSolutionMark = "";
        public string ItemField = "";  
        public string ItemUnit = "";
        public string ItemDesignFromType = "";
        public string ItemFromManual = "";
        public string ItemFact = "";
        public string ItemGoal = "";
        /// <summary>
        /// The score. AssessForMe leaves it at 0 when it saves items that are not of type "2".
        /// </summary>
        public float ItemMark = 0;
        public string AssessMaker = "";
        public string AssessMakerPartName = "";
        public string AssessMakerPositionName = "";
        public string AssessMakerOrder = "";
        public long AssessMakerPartID=0;
        public long AssessMakerSolutionStepKey=0;
        public string AssessMakerSolutionStepKeyValue = "";  
        public long ItemUserID=0;
        public string ItemFromID = "";
        public string ItemFromName = "";
        public string RealStepID = "";
        public string ItemRoleKey = "";
        public string ItemImportKey = "";
        public string ItemBSCPower = "";
        public string Script = "";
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
        public AssessMark()
        {
        }
    }
}
