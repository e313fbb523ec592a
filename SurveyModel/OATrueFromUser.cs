/*
 * Carries one row of settings as public fields with no behaviour of its own. The Int64 fields
 * start at 0 and RoleID starts as null. stepPassCondition and stepPassConditionPower start as "0",
 * and every other string field starts as "". TableID is the only property, a plain get and set
 * over a private field.
 */
namespace SurveyModel
{
    public class OATrueFromUser
    {
        private System.Int64 _TableID;
        public System.Int64 TypeID;
        /// <summary>
        /// Unlike the other string fields, RoleID has no initializer, so it stays null until
        /// assigned, and code that compares or concatenates it must allow for null.
        /// </summary>
        public System.String RoleID;
        public System.Int64 OAFromID;
        public System.String DepartKey = "";
        public System.String PartName = "";
        public System.String UserName = "";
        public System.String PositionName = "";
        public System.String SubFlow = "";
        public System.String ActionStr = "";
        public System.String OAOrder = "";

        public System.String UserKeyStr = "";
        public System.String TemplateID = "";
        public System.String TemplateIDValue = "";
        public System.String RoleStr = "";
        public System.String RoleStrValue = "";
        public System.String Root = "";
        public System.String StopCondition = "";
        public System.String RootCondition = "";
        public System.String SolutionStepKey = "";
        public System.String SolutionStepKeyValue = "";
        public System.String TrueFromUserType = "";
        public System.Int64 OATrueFromID;
        public System.String SelectConditionStr = "";
        /// <summary>
        /// This field defaults to "0" rather than "", as stepPassConditionPower does, so an unset
        /// value reads as the digit zero.
        /// </summary>
        public System.String stepPassCondition = "0";

        public System.String stepPassConditionPower = "0";
        public System.String StepType = "";


        public System.String updateTag = "";
        /// <summary>
        /// The property adds no check or conversion, so any Int64 value, including 0 or a negative
        /// one, is stored and returned unchanged.
        /// </summary>
        public System.Int64 TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }
    }
}
