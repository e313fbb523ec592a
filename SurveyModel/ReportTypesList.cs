/*
 * Holds the user ID given to the constructor and a list of ReportType objects, which stays null
 * until ReportTypes is set.
 */
using System.Collections.Generic;
using DLLforSatisfyWeb;
namespace SurveyModel
{
    public class ReportTypesList
    {
        string userid;
     
        private List<ReportType> _ReportTypes;
     
        public List<ReportType> ReportTypes
        {
            get { return _ReportTypes; }
            set { _ReportTypes = value; }
        }
        public ReportTypesList(string UserID)
        {
            userid = UserID;
        }

    }
}
