/*
 * Holds one set of values as public fields, with TableID as the only property, and has no logic of
 * its own. The long fields start at zero. Most string fields start as an empty string, but RoleID
 * has no initializer and starts as null. stepPassCondition and stepPassConditionPower start as
 * "0".
 */
using System.Data.SqlClient;

namespace SurveyModel
{
    public class AssessTrueFromUser
    {
        private long _TableID;
        /// <summary>
        /// TableID is backed by _TableID and neither accessor checks the value, so any long,
        /// including zero or a negative number, is stored as given.
        /// </summary>
        public long TableID
        {
            get
            {
                return _TableID;
            }
            set
            {
                _TableID = value;
            }
        }

        public long TypeID;
        public string RoleID;
        public long AssessFromID;
        public long AssessTrueFromID;
        public string AssessTo = "";
        public string DepartKey = "";


        public string PartName = "";
        public string UserName = "";
        public string PositionName = "";


        public string ItemIDStr = "";
        public string SubFlow = "";

        public string ActionStr = "";
        public string UserKeyStr = "";
        public string TemplateID = "";
        public string TemplateIDValue = "";

        public string RoleStr = "";
        public string RoleStrValue = "";
        public string Root = "";
        public string StopCondition = "";
        public string RootCondition = "";

        public string DataTo = "";
        public string DataItemIDStr = "";
        public string AssessOrder = "";

        public string SolutionStepKey = "";
        public string SolutionStepKeyValue = "";

        public string TrueFromUserType = "";

        public string stepPassCondition = "0";
        public string stepPassConditionPower = "0";
        public string StepType = "";

        


        public string updateTag = "";

    }

}
