/*
 * Plain data holder for one dimension item, with no behaviour of its own. Public fields and two
 * properties carry its key, parent, level, role, cube and editing flags, plus property-value
 * dictionaries and lists of ETL task and data objects. OLAPKey starts at -1 and TableID at 1. The
 * string fields start empty except ifeditCach and ifTrace, which start as "1".
 */
using System.Web; 
using System.Data.SqlClient;
using System.Collections.Generic;

namespace SurveyModel
{
    public class DimItem
    {
        public long FatherKey;
        public int Level = 0;
        public float ifLeaf = 0;
        public int ifDel = 0;

        /// <summary>
        /// These three dictionaries are not created here, so they stay null until a caller assigns
        /// them.
        /// </summary>
        public Dictionary<string, string> fromDimPropertyValue;
        public Dictionary<string, string> fromDimAttriPropertyValue;
        public Dictionary<string, string> defaultValues;

        public long OLAPKey
        {
            get { return _OLAPKey; }
            set { _OLAPKey = value; }
        }
        public long TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }

        public System.Collections.ArrayList ETLTaskArray = new System.Collections.ArrayList();
        public System.Collections.ArrayList ETLDataArray = new System.Collections.ArrayList();
        public string ETLDatafilled = "";

        private long _OLAPKey = -1;
        private long _TableID = 1;
        public string RoleID = "";
        public string DimType = "";
        public string NameKey = "";
        public string CubeID = "";
        public string FromWhere = "";
        public string attriColumnstr = "";
        public string onlyedit = "";
        public string Passed = "";
        public string OASolutionKey = "";
        public string Editor = "";
        public string ifClearCach = "";
        public string ifeditCach = "1";
        public string OAOrderNum = "";
        public string CheckDunplicateStr = "";
        public string ifexistcheckStr = "";
        public string updateTag = "";
        public string returnkey = "";
        public string ifTrace = "1";
        public DimItem()
        {


        }
    }

  
}
