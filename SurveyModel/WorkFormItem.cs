/*
 * Plain data holder for one work form record: a numeric WorkFormID and a set of public string
 * fields with no behavior. Every string starts as "" and not null, so reading a field that was
 * never assigned gives an empty string. Flags such as ifshow, ifAdd and ifDel are kept as strings,
 * not booleans, and no values are checked here.
 */
using System;
using System.Data.SqlClient;
using DLLforSatisfyWeb;
namespace SurveyModel
{
    public class WorkFormItem
    {
        /// <summary>
        /// Only numeric field; it defaults to 0 until set.
        /// </summary>
        public System.Int64 WorkFormID;
        public System.String WFPID = "";
        public System.String WFID = "";
        public System.String SecondID="";
        public System.String NameKey = "";
        public System.String RealNameKey = "";
        public System.String WFPName = "";
        public System.String WorkFormName = "";
        public System.String WorkFormScipt = "";
        public System.String WorkFormFromWhere = "";
        public System.String WorkFormDimType = "";
        public System.String TargetPageID = "";


        public System.String ifshow = "";
        public System.String DimSolutionID = "";
        public System.String ShowOrder = "";
        public System.String Icon = "";
        public System.String ifAdd = "";
        public System.String ifAddMany = "";
        public System.String ifModify = "";
        public System.String ifDel = "";

        public System.String ifImport = "";
        public System.String ifExport = "";
        public System.String ifMainTable = "";
        public System.String TimeType = "";
        public System.String TimeColumn = "";
        public System.String SearchPara = "";

        public System.String Special = "";
        public System.String OASolutionKey = "";
        public System.String EditPropertyPara = "";
        public System.String AtachReport = "";
        public System.String AddManyRowCondition = "";
        public System.String StoreOutCaculKey = "";
        public System.String StoreInCaculKey = "";
        public System.String SMSKey = "";
        public System.String MobileSqlColumn = "";
        public System.String BackSqlColumn = "";

        public System.String ImportPara = "";
        public System.String DescColumn = "";
        public System.String SortOrder = "";
        public System.String ifSync = "";

        /// <summary>
        /// Starts empty; the saver classes in this namespace test a field with this name against
        /// "add", "edit" and "del" on their own item types.
        /// </summary>
        public System.String updateTag = "";
        public System.String returnkey = "";

    }
}
