/*
 * Lighter data holder for a dimension item cell, with no behaviour. It has the same key, parent,
 * level, role and property-value fields as DimItem, without the ETL lists and cache flags, and
 * adds SpecialCube.
 */
using System.Web; 
using System.Data.SqlClient;
using System.Collections.Generic;

namespace SurveyModel
{
    public class DimItemCell
    {
        public long FatherKey;
     
        public int Level = 0;
        public float ifLeaf=0;
        public int ifDel=0;

        public Dictionary<string, string> fromDimPropertyValue;
        public Dictionary<string, string> fromDimAttriPropertyValue;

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

        /// <summary>
        /// Unlike DimItem, OLAPKey here starts at 1 rather than -1, and both dictionaries stay null
        /// until assigned.
        /// </summary>
        private long _OLAPKey = 1;
        private long _TableID = 1;
        public string RoleID = "";
        public string DimType = "";
        public string NameKey = "";
        public string attriColumnstr = "";
        public string FromWhere = "";
        public string SpecialCube = "";
        public string CheckDunplicateStr = "";
        public string returnkey = "";
        public string updateTag = "";

        public DimItemCell()
        {
            
            
        }
    }

  
}
