/*
 * Plain data record for one dimension node: its target table, name, parent key and name, level,
 * input settings, leaf flag and display order.
 */
using System.Data.SqlClient;


namespace SurveyModel
{
    public class DimStruc
    {
        #region 字段
        public string RoleID = "";

        /// <summary>
        /// A plain property over a field that starts at 1.
        /// </summary>
        private long _OLAPKey = 1;
        public long OLAPKey
        {
            get
            {
                return _OLAPKey;

            }
            set
            {
                _OLAPKey = value;
            }

        }
        public string TargetTable = "";
       
       
        public string MainDemoName = "";
        public string FatherKeyValue = "";
        public long FatherKey = 0;

        public string Script = "";
        public int Level = 0;
        public string InputType = "";
        public string InputValue = "";
        /// <summary>
        /// ifLeaf is a float that starts at 0; SaaSClientKey below defaults to "1".
        /// </summary>
        public float ifLeaf = 0;
        public string FastCode = "";
        public string DimType = "";
        public string AttriTable = "";
        public string ShowOrder = "";
        public string updateTag = "";
        public string SaaSClientKey = "1";
        #endregion

        #region 构造函数
        public DimStruc()
        {
        }
        #endregion

    }
}
