/*
 * Builds, for one assessed user and one period, a per-item table of scores and KPI details from
 * the assessment database. The constructor stores its arguments, prepares the shared service, then
 * runs LoadFromAssessType and then LoadFormDB. LoadFromAssessType creates the Evaluatings buckets
 * for every item. Unless ifTypeChecked is "1", it also computes formula scores and saves check
 * records through AssessMarking; when it is "1" it reads marks already stored in
 * AssessSolutionMark instead. LoadFormDB fills the "atachkpi" bucket with KPI fact, goal and
 * status strings, and copies existing AssessMark rows into the "kpi", "assess…" and "check"
 * buckets. Both loaders read and clear the service's shared FactResultDt and GoalResultDt tables,
 * so the order of calls inside them matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DLLforSatisfyWeb;
using System.Text.RegularExpressions;

namespace SurveyModel
{
    public class AssessForMe
    {
        #region 字段
        /// <summary>
        /// Keyed first by item, then by bucket name: "atachkpi", "kpi", "kpisolutionmark", "check",
        /// and one "assess" plus step id for each step in UserFromstr. Each bucket maps a sub key
        /// to a score or to text. It is null until LoadFromAssessType runs, and that method
        /// rebuilds it from scratch.
        /// </summary>
        public Dictionary<AssessItem, Dictionary<string, Dictionary<string, string>>> Evaluatings = null;
        public string TimeOK;
        private string UserID;
         

        private string FromType = "";
        private string TypeID = "";
        /// <summary>
        /// The items to score. getAssessItem searches this list in order, so when two items share
        /// an ID the first one receives the database rows.
        /// </summary>
        public List<AssessItem> AssessItems = null;
        private DLLforSatisfyWeb.DLLforSatisfyWeb service = null;
        /// <summary>
        /// Passed unchanged to every GetKPIValue and GetKPIGoal call in LoadFormDB.
        /// </summary>
        private Dictionary<string, string> paras = new Dictionary<string, string>();
        private string NomiRole = "";
        /// <summary>
        /// Stays empty in this class and is passed as the level argument of the KPI calls in
        /// LoadFormDB.
        /// </summary>
        private string LevelStr = "";
        private string UserFromstr = "";
        /// <summary>
        /// Set to each KPI entry's user scope just before that entry's service calls.
        /// </summary>
        private string CurrentSQLStr = "";
        private string TimeType = "";
        private string SearchTime = "";
        /// <summary>
        /// Collects the step ids parsed from UserFromstr; they are added once per step for every
        /// item.
        /// </summary>
        ArrayList RealSteps = new ArrayList();
        private string ifTypeChecked = "";
        private string TypeIDStr = "";
        #endregion

        /// <summary>
        /// All loading happens inside the constructor, so the object is ready to read when it
        /// returns, and any database or parse failure surfaces as an exception from it. The
        /// service's cnOKcon connection is used directly in LoadFormDB. userID and typeid must
        /// parse as long when check records are saved.
        /// </summary>
        public AssessForMe(string nomirole, string userID, string userfromstr, string typeidstr, string typeid, string timetype, string searchtime, List<AssessItem> assessitems, string fromtype, DLLforSatisfyWeb.DLLforSatisfyWeb service, string iftypechecked, string noused, string noused1)
        {
            this.UserID = userID;
            this.FromType = fromtype;
            this.AssessItems = assessitems;
            this.NomiRole = nomirole;
            this.UserFromstr = userfromstr;
            this.service = service;
            this.TimeType = timetype;
            this.SearchTime = searchtime;
            this.TypeID = typeid;
            this.TypeIDStr = typeidstr;
            // An empty typeidstr falls back to the single typeid, so the SQL type filters use that
            // one ID when no list is given.
            if (this.TypeIDStr == "")
            {
                this.TypeIDStr = typeid;
            }
            this.ifTypeChecked = iftypechecked;

            service.GetKPIPrepare();
          
            this.Load();

        }
       
        
        #region 装载KPI数据
        /// <summary>
        /// LoadFromAssessType must run first because it creates the buckets that LoadFormDB writes
        /// into through Evaluatings[item][...]; without them those writes would throw
        /// KeyNotFoundException.
        /// </summary>
        private void Load()
        {
            this.LoadFromAssessType();
            this.LoadFormDB();
        }
        #endregion

        /// <summary>
        /// Builds the empty buckets for each item and fills "kpisolutionmark". In normal mode,
        /// items of type "2" that have a formula get the formula evaluated, rounded and saved as a
        /// check record; other items get a check record without a mark. In checked mode ("1") it
        /// computes nothing and reads stored marks from AssessSolutionMark instead.
        /// </summary>
        private void LoadFromAssessType()
        {
            this.Evaluatings = new Dictionary<AssessItem, Dictionary<string, Dictionary<string, string>>>();

            ArrayList cursql = new ArrayList();


            DLLforSatisfyWeb.baseKPIClass ownkpi = new DLLforSatisfyWeb.baseKPIClass();
            Dictionary<string, string> returnvalue = new Dictionary<string, string>();
            DataTable AssessUserToResultCach = null;
            string UsersName = "";
      
            try
            {
                // Returns "0" or "1" to pick which static user cache to read. The matching use
                // counter is decremented on both the failing and the normal exit at the end of the
                // method.
                UsersName = this.service.LoadAssessUserToResultCach("");
                if (UsersName == "0")
                {
                    AssessUserToResultCach = DLLforSatisfyWeb.DLLforSatisfyWeb.assessUserToResultCach;
                }
                else if (UsersName == "1")
                {
                    AssessUserToResultCach = DLLforSatisfyWeb.DLLforSatisfyWeb.assessUserToResultTempCach;
                }
                // Sorting on ToID lets FindRows(UserID) below look up the assessed user's name,
                // department and position.
                DataView dv = new DataView(AssessUserToResultCach);
                dv.Sort = "ToID";
               


                DataView assessmarkdv = null;

                // Loads marks stored earlier for this role, user, period type and period. Type IDs
                // come from GetTypeIDList as parsed numbers, and text values have single quotes
                // doubled. Braces in SearchTime are doubled so the string.Format below keeps them
                // as literals.
                if (this.ifTypeChecked == "1")
                {
                    //check
                    string typemarksql = "Select ItemID,ItemMark from AssessSolutionMark where TypeID in ("+ this.GetTypeIDList() +") and RoleID='" + this.NomiRole.Replace("'", "''") + "' and AssessUser='" + this.UserID.Replace("'", "''") + "' and TypeTimeType='" + this.TimeType.Replace("'", "''") + "' and datediff({0}, '" + this.SearchTime.Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + "',AssessTime){1}";
                    // {0} receives the DATEDIFF unit and {1} the comparison, so only rows in the
                    // same year, quarter, month or day as SearchTime match.
                    if (this.TimeType == "Y")
                    {
                        typemarksql = string.Format(typemarksql, "year", " =0");
                    }
                    if (this.TimeType == "Q")
                    {
                        typemarksql = string.Format(typemarksql, "quarter", " =0");
                    }
                    if (this.TimeType == "YM")
                    {
                        typemarksql = string.Format(typemarksql, "month", " =0");
                    }
                    if (this.TimeType == "YMD")
                    {
                        typemarksql = string.Format(typemarksql, "day", " =0");
                    }
                    DataTable typemarkresult = new DataTable();
                    typemarkresult = this.service.GetValueRunSQL(typemarksql);
                    assessmarkdv = new DataView(typemarkresult);
                    // Sorted on ItemID so the checked branch can find each item's row with
                    // FindRows.
                    assessmarkdv.Sort = "ItemID";
                }
                foreach (AssessItem assessitem in this.AssessItems)
                {
                    this.Evaluatings[assessitem] = new Dictionary<string, Dictionary<string, string>>();


                    this.Evaluatings[assessitem]["atachkpi"] = new Dictionary<string, string>();
                    this.Evaluatings[assessitem]["kpi"] = new Dictionary<string, string>();
                    this.Evaluatings[assessitem]["kpisolutionmark"] = new Dictionary<string, string>();
                    //步骤
                    string[] russuerstrs = UserFromstr.Split(char.Parse("~"));
                    // UserFromstr holds steps separated by "~", each starting with its step id
                    // before a ";". Example: "5;x~7;y~" makes the buckets "assess5" and "assess7",
                    // and the trailing empty part is skipped.
                    for (int i = 0; i < russuerstrs.Length; i++)
                    {
                        if (russuerstrs[i] != "")
                        {
                          
                            string[] assessstepinfoArry = russuerstrs[i].Split(char.Parse(";"));
                            string assessstepid = assessstepinfoArry[0];

                        
                            this.Evaluatings[assessitem]["assess" + assessstepid] = new Dictionary<string, string>();
                            this.RealSteps.Add(assessstepid);
                        }
                    }
                    this.Evaluatings[assessitem]["check"] = new Dictionary<string, string>();

                  
                    // Normal mode computes and saves marks; the checked branch further down only
                    // reads them.
                    if (this.ifTypeChecked != "1")
                    {
                        if (assessitem.ItemType == "2")
                        {
                            if (assessitem.ItemFun != "")
                            {

                                // ChoseTime fills cursql with the period conditions for TimeType
                                // and SearchTime; SearchTime must parse as a DateTime or this
                                // throws.
                                cursql.Clear();
                                this.service.ChoseTime(this.TimeType, DateTime.Parse(this.SearchTime), ref cursql);


                                string checkvalue = "";

                                returnvalue.Clear();
                                // FactResultDt is shared service state. Clearing it first means
                                // Rows[0] below holds this formula's result and not a leftover.
                                this.service.FactResultDt.Clear();

                                // Wraps the item formula as an ad hoc KPI so that GetKPIValue can
                                // evaluate it for this user with SUM.
                                DLLforSatisfyWeb.baseKPIClass ownentityKPIForCheck = new DLLforSatisfyWeb.baseKPIClass();
                                ownentityKPIForCheck.FromManual = "2";
                                ownentityKPIForCheck.SQLFomula = assessitem.ItemFun;
                                ownentityKPIForCheck.DataTypeKey = "1";
                                ownentityKPIForCheck.MainDemoName = assessitem.Name;

                                string returnresult = "";
                                string sqlstr = "";

                                float gdfloatvalue = 0;

                                sqlstr = this.UserID;
                                returnvalue.Clear();
                                try
                                {



                                    this.service.GetKPIValue(ownentityKPIForCheck, this.TimeType, cursql, this.UserID, "-1", true, ref returnresult, sqlstr, "SUM", returnvalue);
                                    // No result row gives "NULL", which then fails to parse and
                                    // becomes 0.
                                    if (this.service.FactResultDt.Rows.Count > 0)
                                    {
                                        checkvalue = this.service.FactResultDt.Rows[0]["Value"].ToString();


                                    }
                                    else
                                    {
                                        checkvalue = "NULL";
                                    }

                                    // Any non-numeric result leaves 0. The value is then rounded
                                    // to a whole number, e.g. 86.6 becomes 87. Math.Round rounds
                                    // midpoints to even by default, so 2.5 becomes 2.
                                    float.TryParse(checkvalue, out gdfloatvalue);
                                    gdfloatvalue = (float)Math.Round(gdfloatvalue, 0);
                                    // The record is tagged with role "1" and source "check".
                                    // TypeID and UserID must parse as long, or a FormatException
                                    // ends the load.
                                    AssessMark mknnn = new AssessMark();
                                    AssessMarking MK = new AssessMarking();
                                    mknnn.RoleID = "1";
                                    mknnn.FromType = "check";
                                    mknnn.TypeID = long.Parse(this.TypeID);
                                    mknnn.AssessUser = long.Parse(this.UserID);
                                    mknnn.TypeTimeType = this.TimeType;
                                    mknnn.AssessTime = this.SearchTime;
                                    // If the user is not in the cache, the name, department and
                                    // position fields keep their empty defaults, and PartID stays
                                    // 0.
                                    DataRowView[] mychoserow = dv.FindRows(this.UserID);
                                    if (mychoserow.Length > 0)
                                    {
                                        mknnn.UserName = mychoserow[0]["MainDemoName"].ToString();
                                        mknnn.SourceKey = mychoserow[0]["SourceKey"].ToString();
                                        mknnn.PartID = long.Parse(mychoserow[0]["FatherKey"].ToString());
                                        mknnn.PartName = mychoserow[0]["FatherKeyValue"].ToString();
                                        mknnn.PositionName = mychoserow[0]["PositionKeyValue"].ToString();
                                    }

                                    mknnn.ItemID = long.Parse(assessitem.ID.ToString());
                                    mknnn.ItemName = assessitem.Name;
                                    mknnn.ItemType = "2";
                                    mknnn.ItemScript = assessitem.Script;
                                    mknnn.ItemDataSourceName = assessitem.ItemDataSoureName;
                                    mknnn.ItemField = assessitem.ItemField;
                                    mknnn.ItemKPI = assessitem.ItemKPI;
                                    mknnn.ItemFun = assessitem.ItemFun;
                                    // Stored as the high limit, a colon, then the low limit, e.g.
                                    // "100:60".
                                    mknnn.ItemFunLimit = assessitem.ItemHighFunLimit + ":" + assessitem.ItemLowFunLimit;
                                    mknnn.ItemKill = assessitem.ItemKill;
                                    mknnn.AllKill = assessitem.AllKill;
                                    mknnn.ItemMark = gdfloatvalue;
                                    float xxpower=0;
                                    // A non-empty Power that fails to parse is saved as "0"; an
                                    // empty Power leaves ItemPower empty.
                                    float.TryParse(assessitem.Power, out xxpower);
                                    if (assessitem.Power != "")
                                    {
                                        mknnn.ItemPower = xxpower.ToString();
                                    }
                                    // The record is saved first as a solution mark. The same
                                    // object is then saved again as an assessment mark unless
                                    // ItemImportKey is "2".
                                    mknnn.MarkOrSolutionMark = "SolutionMark";
                                    MK.SaveSingle(ref mknnn, this.service.cnOKcon, "");

                                    if (assessitem.ItemImportKey != "2")
                                    {
                                        mknnn.MarkOrSolutionMark = "AssessMark";
                                        MK.SaveSingle(ref mknnn, this.service.cnOKcon, "");
                                    }

                                    // Keeps the rounded score for readers of Evaluatings, in the
                                    // same form the checked branch produces.
                                    this.Evaluatings[assessitem]["kpisolutionmark"]["kpisolutionmark"] = gdfloatvalue.ToString();
                                }
                                catch (Exception err)
                                {


                                    // Rethrows as a plain Exception whose message is the full text
                                    // of the original, stack trace included; the outer catch wraps
                                    // it once more.
                                    throw new Exception(err.ToString());
                                }
                            }
                            else
                            {
                                // A type "2" item without a formula has no computed score.
                                this.Evaluatings[assessitem]["kpisolutionmark"]["kpisolutionmark"] = null;
                            }
                        }
                        else
                        {

                            // Items not of type "2" get a solution-mark record that keeps their
                            // own ItemType and leaves ItemMark at its default of 0.
                            AssessMark mknnn = new AssessMark();
                            AssessMarking MK = new AssessMarking();
                            mknnn.RoleID = "1";
                            mknnn.FromType = "check";
                            mknnn.TypeID = long.Parse(this.TypeID);
                            mknnn.AssessUser = long.Parse(this.UserID);
                            mknnn.TypeTimeType = this.TimeType;
                            mknnn.AssessTime = this.SearchTime;
                            DataRowView[] mychoserow = dv.FindRows(this.UserID);
                            if (mychoserow.Length > 0)
                            {
                                mknnn.UserName = mychoserow[0]["MainDemoName"].ToString();
                                mknnn.SourceKey = mychoserow[0]["SourceKey"].ToString();
                                mknnn.PartID = long.Parse(mychoserow[0]["FatherKey"].ToString());
                                mknnn.PartName = mychoserow[0]["FatherKeyValue"].ToString();
                                mknnn.PositionName = mychoserow[0]["PositionKeyValue"].ToString();
                            }
                            mknnn.ItemID = long.Parse(assessitem.ID.ToString());
                            mknnn.ItemName = assessitem.Name;
                            mknnn.ItemType = assessitem.ItemType;
                            mknnn.ItemScript = assessitem.Script;
                            mknnn.ItemDataSourceName = assessitem.ItemDataSoureName;
                            mknnn.ItemField = assessitem.ItemField;
                            mknnn.ItemKPI = assessitem.ItemKPI;
                            mknnn.ItemFun = assessitem.ItemFun;
                            mknnn.ItemFunLimit = assessitem.ItemHighFunLimit + ":" + assessitem.ItemLowFunLimit;
                            mknnn.ItemKill = assessitem.ItemKill;
                            mknnn.AllKill = assessitem.AllKill;
                            float xxpower = 0;
                            float.TryParse(assessitem.Power, out xxpower);
                            if (assessitem.Power != "")
                            {
                                mknnn.ItemPower = xxpower.ToString();
                            }
                            mknnn.MarkOrSolutionMark = "SolutionMark";
                            MK.SaveSingle(ref mknnn, this.service.cnOKcon, "");



                        }
                    }
                    else
                    {
                        // Checked mode fills scores only for type "2" items; other items keep an
                        // empty "kpisolutionmark" bucket.
                        if (assessitem.ItemType == "2")
                        {
                            try
                            {
                                // Looks up the stored mark by item ID. A missing row, or any
                                // failure during the lookup, leaves the score null instead of
                                // stopping the load.
                                DataRowView[] myresultrow = assessmarkdv.FindRows(assessitem.ID.ToString());
                                float myfloatvalue = 0;
                                if (myresultrow.Length > 0)
                                {
                                    float.TryParse(myresultrow[0]["ItemMark"].ToString(),out myfloatvalue);
                                    
                                    myfloatvalue = (float)Math.Round(myfloatvalue, 0);
                                    this.Evaluatings[assessitem]["kpisolutionmark"]["kpisolutionmark"] = myfloatvalue.ToString();
                                }
                                else
                                {
                                    this.Evaluatings[assessitem]["kpisolutionmark"]["kpisolutionmark"] = null;
                                }
                            }
                            catch (Exception)
                            {

                                this.Evaluatings[assessitem]["kpisolutionmark"]["kpisolutionmark"] = null;
                            }
                        }
                        
                    }

                }

            }
            catch (Exception er)
            {
                // Releases the cache use taken by LoadAssessUserToResultCach before rethrowing the
                // error wrapped in a new Exception.
                if (UsersName == "0")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.assessusertoresultUsedInt--;
                }
                else if (UsersName == "1")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.assessusertoresultTempUsedInt--;
                }


                throw new Exception(er.ToString());
            }
            if (UsersName == "0")
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb.assessusertoresultUsedInt--;
            }
            else if (UsersName == "1")
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb.assessusertoresultTempUsedInt--;
            }


        }
        /// <summary>
        /// Fills "atachkpi" with one delimited string per KPI entry of each item. It then reads
        /// existing AssessMark rows for all items and routes each mark into a bucket chosen by the
        /// row's FromType and the item's type. It must run after LoadFromAssessType because it
        /// indexes the buckets created there.
        /// </summary>
        private void LoadFormDB()
        {

          
            // Only the type list and the item ID list ({2}) are inlined into the text. Role, user,
            // period type and SearchTime are passed as parameters. {0} and {1} set the DATEDIFF
            // unit and comparison, as in LoadFromAssessType.
            string assessmarksql = "Select ItemID,RealStepID,ItemMark,FromKey,FromType,MarkScript,PowerScript,ItemPower from AssessMark where TypeID in (" + this.GetTypeIDList() + ") and RoleID=@RoleID and ItemID in ({2}) and AssessUser=@AssessUser and TypeTimeType=@TypeTimeType and datediff({0}, @SearchTime,AssessTime){1}";

            string ids = "";
            string KPIStr = "";
            // Builds the comma list of item IDs while loading each item's KPI details; e.g. items
            // 3 and 8 give "3,8".
            foreach (AssessItem assessitem in this.AssessItems)
            {
                if (ids == "")
                {
                    ids = assessitem.ID.ToString();
                }
                else
                {
                    ids = ids + "," + assessitem.ID.ToString();
                }

                string assessitemtype = assessitem.ItemType;

                
                this.service.FactResultDt.Clear();
                DLLforSatisfyWeb.baseKPIClass ownentityKPI = null;


                if (assessitem.ItemKPI != "")
                {
                    // ItemKPI holds entries separated by "?", each with at least eight "~" fields.
                    // This code uses field 0 as the KPI key, field 3 as the user scope, field 6 as
                    // the period flag and field 7 as the time type. An entry with fewer fields
                    // throws IndexOutOfRangeException, which is rewrapped below.
                    string[] kpiitems = assessitem.ItemKPI.Split(char.Parse("?"));
                    ArrayList cursql = new ArrayList();
                    DateTime currenttime = new DateTime();
                    string item = "";
                    string sqlcollection = "";
                    string tertimetype = "";
                    string rulerWhere = "";
                    string timeStr = "";



                    for (int i = 0; i < kpiitems.Length; i++)
                    {
                        if (kpiitems[i] != "")
                        {
                            try
                            {
                                string[] targetInfo = kpiitems[i].Split(char.Parse("~"));
                                item = targetInfo[0];
                                string targetname = targetInfo[1];
                                string targetDemoName = targetInfo[2];
                                sqlcollection = targetInfo[3];
                                string tertarget = targetInfo[4];
                                string targetstatus = targetInfo[5];
                                rulerWhere = targetInfo[6];
                                tertimetype = targetInfo[7];

                                // The period comes from the item's own SearchTime, not from this
                                // object's SearchTime.
                                currenttime = DateTime.Parse(assessitem.SearchTime);
                                // "-1" in field 7 means the item's own time type, and "-1" in
                                // field 3 means the assessed user.
                                if (tertimetype == "-1")
                                {
                                    tertimetype = assessitem.TimeType;

                                }
                                if (sqlcollection == "-1")
                                {
                                    sqlcollection = this.UserID;
                                }
                                // "-2" shifts the period back by one. Example: 2024-03-15 with Q
                                // becomes 2023-12-15, labelled "2023年-4季". With YMD or any other
                                // type the date is left unchanged.
                                if (rulerWhere == "-2")
                                {
                                    if (tertimetype == "Y")
                                    {
                                        currenttime = currenttime.AddYears(-1);
                                    }
                                    else if (tertimetype == "Q")
                                    {
                                        currenttime = currenttime.AddMonths(-3);
                                    }
                                    else if (tertimetype == "YM")
                                    {
                                        currenttime = currenttime.AddMonths(-1);
                                    }
                                }
                                // Builds the period label shown with the KPI. Example: March 2024
                                // with Q gives "2024年-1季", and with YM gives "2024年-3月"; a day
                                // period has no label.
                                timeStr = "";
                                if (tertimetype == "Y")
                                {
                                    timeStr = currenttime.Year.ToString() + "年";
                                }
                                else if (tertimetype == "Q")
                                {
                                    string monstr=currenttime.Month.ToString();
                                    if (monstr == "1" || monstr == "2" || monstr == "3")
                                    {
                                        timeStr = currenttime.Year.ToString() + "年-1季";
                                    }
                                    else if (monstr == "4" || monstr == "5" || monstr == "6")
                                    {
                                        timeStr = currenttime.Year.ToString() + "年-2季";
                                    }
                                    else if (monstr == "7" || monstr == "8" || monstr == "9")
                                    {
                                        timeStr= currenttime.Year.ToString() + "年-3季";
                                    }
                                    else if (monstr == "10" || monstr == "11" || monstr == "12")
                                    {
                                        timeStr = currenttime.Year.ToString() + "年-4季";
                                    }
                                
                                }
                                else if (tertimetype == "YM")
                                {
                                    timeStr = currenttime.Year.ToString() + "年-" + currenttime.Month.ToString() + "月";
                                }

                               
                                
                                //时间粒度判断

                                baseKPIClass ownKPIEntity = null;
                                // Clears cursql and the shared result tables so values from the
                                // previous entry are not read. ChoseTime then fills cursql for
                                // this entry's period.
                                cursql.Clear();
                                this.service.FactResultDt.Clear();
                                this.service.GoalResultDt.Clear();
                                // A KPI key with no definition yields null; the entry is then
                                // skipped and gets no "atachkpi" value.
                                ownKPIEntity = this.service.GetbaselKPI(this.service.cnOKcon, item); ;
                                this.service.ChoseTime(tertimetype, currenttime, ref cursql);

                                string IndentitytLevel = "";
                                string factStr = "";
                                string goalStr = "";
                                string scriptStr = "";
                                string sqlstr = "";
                                string kpistatus = "";

                                if (ownKPIEntity != null)
                                {

                                        this.CurrentSQLStr = sqlcollection;
                                        // The fact is the Value in the first row of FactResultDt.
                                        // The markers "ERROR", "TimeOutBound", "UserOutBound" and
                                        // an empty value all become "NULL", as does having no row
                                        // at all.
                                        this.service.GetKPIValue(ownKPIEntity, tertimetype, cursql, this.UserID, this.LevelStr, true, ref sqlstr, this.CurrentSQLStr, "Sum", this.paras);


                                        factStr = "";
                                        if (this.service.FactResultDt.Rows.Count > 0)
                                        {
                                            factStr = this.service.FactResultDt.Rows[0]["Value"].ToString();
                                            if (factStr == "ERROR" || factStr == "TimeOutBound" || factStr == "UserOutBound" || factStr == "")
                                            {
                                                factStr = "NULL";
                                            }
                                        }
                                        else
                                        {
                                            factStr = "NULL";
                                        }

                                        // When HasTargetKey is "3" no goal query runs. Otherwise
                                        // the goal is read from GoalResultDt with the same "NULL"
                                        // rules as the fact.
                                        if (ownKPIEntity.HasTargetKey == "3")
                                        {
                                            goalStr = "NULL";
                                        }
                                        else
                                        {
                                            this.service.GetKPIGoal(ownKPIEntity, tertimetype, cursql, this.UserID, this.LevelStr, true, "0", this.CurrentSQLStr, "Sum", this.paras);


                                            goalStr = "";
                                            if (this.service.GoalResultDt.Rows.Count > 0)
                                            {
                                                goalStr = this.service.GoalResultDt.Rows[0]["Value"].ToString();
                                                if (goalStr == "ERROR" || goalStr == "TimeOutBound" || goalStr == "UserOutBound" || goalStr == "")
                                                {
                                                    goalStr = "NULL";
                                                }
                                            }
                                            else
                                            {
                                                goalStr = "NULL";
                                            }


                                        }
                                        // A script formula is evaluated by reusing the KPI entity:
                                        // FromManual becomes "1" and SQLFomula is replaced, so the
                                        // entity stays changed after this point. Error markers
                                        // give an empty script rather than "NULL".
                                        if (ownKPIEntity.ScriptSQLFomula == "")
                                        {
                                            scriptStr = "";
                                        }
                                        else
                                        {
                                            ownKPIEntity.FromManual = "1";
                                            ownKPIEntity.SQLFomula = ownKPIEntity.ScriptSQLFomula;
                                            this.service.GetKPIValue(ownKPIEntity, tertimetype, cursql, this.UserID, this.LevelStr, true, ref sqlstr, this.CurrentSQLStr, "Sum", this.paras);

                                            scriptStr = "";
                                            if (this.service.FactResultDt.Rows.Count > 0)
                                            {
                                                scriptStr = this.service.FactResultDt.Rows[0]["Value"].ToString();
                                                if (scriptStr == "ERROR" || scriptStr == "TimeOutBound" || scriptStr == "UserOutBound" || scriptStr == "")
                                                {
                                                    scriptStr = "";
                                                }
                                            }
                                            else
                                            {
                                                scriptStr = "";
                                            }
                                        }


                                        // The status comes from the service, based on the KPI's
                                        // DetailSum and the fact and goal strings.
                                        kpistatus = this.service.GetKPIStatus(ownKPIEntity.DetailSum, factStr, goalStr);
                                        // Collapses each run of the literal two characters
                                        // backslash and n into a single pair, then trims the
                                        // result.
                                        Regex r = new Regex("(?:\\\\n)+", RegexOptions.IgnoreCase);
                                        scriptStr = r.Replace(scriptStr, "\\n").Trim();

                                        // The key is the entry index i. The value is the original
                                        // entry followed by "~", then the unit, fact, goal, period
                                        // label, status and script. The script has "~" and "|"
                                        // removed and its square brackets and commas swapped for
                                        // full-width forms, so it cannot add delimiters to the
                                        // string.
                                        this.Evaluatings[assessitem]["atachkpi"][i.ToString()] = kpiitems[i] + '~' + ownKPIEntity.OriginalKPIUnit + "~" + factStr + "~" + goalStr + '~' + timeStr + "~" + kpistatus + "~" + scriptStr.Replace("~", "").Replace("|", "").Replace("[", "【").Replace("]", "】").Replace(",", "，");

                                }


                            }
                            catch (Exception errr)
                            {
                                // Puts the item's whole ItemKPI text before the error so the
                                // failing entry can be traced.
                                throw new Exception(assessitem.ItemKPI + "|" + errr.ToString());

                            }
                        }

                    }
                }



            }
            // With no items, the IN list still gets one value and stays valid SQL.
            if (ids == "")
            {
                ids = "0";
            }
            if (this.TimeType == "Y")
            {
                assessmarksql = string.Format(assessmarksql, "year", " =0", ids);
            }
            if (this.TimeType == "Q")
            {
             
                assessmarksql = string.Format(assessmarksql, "quarter", " =0", ids);
            }
            if (this.TimeType == "YM")
            {
              
                assessmarksql = string.Format(assessmarksql, "month", " =0", ids);
            }
            if (this.TimeType == "YMD")
            {
               
                assessmarksql = string.Format(assessmarksql, "day", " =0", ids);
            }

            // Runs on the service's shared connection, which must already be open.
            SqlCommand cmd = new SqlCommand(assessmarksql, this.service.cnOKcon);
            cmd.Parameters.AddWithValue("@RoleID", (object)this.NomiRole ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@AssessUser", (object)this.UserID ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@TypeTimeType", (object)this.TimeType ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SearchTime", (object)this.SearchTime ?? DBNull.Value);
            // Each row is one stored mark. Columns 2 (ItemMark) and 7 (ItemPower) are read with
            // GetFloat, so they must be SQL real columns, and column 0 must be bigint.
            SqlDataReader rd = cmd.ExecuteReader();
            int n = 0;
            while (rd.Read())
            {
                n++;
                // A null ItemID becomes -1, which matches only an item whose ID is "-1".
                long ItemIDF = -1;
                if (!rd.IsDBNull(0))
                {
                    ItemIDF = rd.GetInt64(0);
                }
                string realstepid = "";
               
                if (!rd.IsDBNull(1))
                {
                    realstepid = rd.GetString(1);
                }
                string fromkey = "";
                if (!rd.IsDBNull(3))
                {
                    fromkey = rd.GetString(3);
                }
                string fromtype = "";
                if (!rd.IsDBNull(4))
                {
                    fromtype = rd.GetString(4);
                }
                string markscript = "";
                if (!rd.IsDBNull(5))
                {
                    markscript = rd.GetString(5);
                }
                string powerscript = "";
                if (!rd.IsDBNull(6))
                {
                    powerscript = rd.GetString(6);
                }
                string itempowerinfo = "";
                if (!rd.IsDBNull(7))
                {
                    float itempower=rd.GetFloat(7);
                    itempowerinfo = itempower.ToString();
                }
                AssessItem assessItem = this.getAssessItem(ItemIDF);
                
                if (assessItem != null)
                {
                    // A "check" row for a type "2" item sets "kpi", with a null mark stored as
                    // "0". An "assess" row sets the mark under its FromKey in the step's bucket,
                    // but only if that step was listed in UserFromstr. A "check" row for a type
                    // "1" item sets "check", with a null mark stored as null. Any other row only
                    // updates the scripts.
                    if (fromtype == "check" && assessItem.ItemType=="2")
                    {
                        if (!rd.IsDBNull(2))
                        {
                            this.Evaluatings[assessItem]["kpi"]["kpi"] = rd.GetFloat(2).ToString();
                        }
                        else
                        {
                            this.Evaluatings[assessItem]["kpi"]["kpi"] = "0";
                        }
                    }
                    else if (fromtype == "assess")
                    {
                        if (!rd.IsDBNull(2))
                        {
                            if (this.Evaluatings[assessItem].ContainsKey("assess" + realstepid))
                            {
                                this.Evaluatings[assessItem]["assess" + realstepid][fromkey] = rd.GetFloat(2).ToString();
                            }
                        }
                    }
                    else if (fromtype == "check" && assessItem.ItemType=="1")
                    {
                        if (!rd.IsDBNull(2))
                        {
                            this.Evaluatings[assessItem]["check"]["check"] = rd.GetFloat(2).ToString();
                        }
                        else
                        {
                            this.Evaluatings[assessItem]["check"]["check"] = null;
                        }
                    }


                    // These are overwritten for each row of the item, so the last row read decides
                    // their values.
                    assessItem.MarkScript = markscript;
                    assessItem.PowerScript = powerscript;

                }
            }
            rd.Close();
        }


        /// <summary>
        /// Turns TypeIDStr into a comma list of numbers for SQL. Each part is trimmed of spaces and
        /// single quotes, then parsed as long; e.g. "'12', 15" gives "12,15". Empty parts are
        /// dropped, and a non-numeric part throws FormatException.
        /// </summary>
        private string GetTypeIDList()
        {
            List<string> typeids = new List<string>();
            foreach (string part in this.TypeIDStr.Split(','))
            {
                string id = part.Trim().Trim('\'').Trim();
                if (id != "")
                {
                    typeids.Add(long.Parse(id).ToString());
                }
            }
            return string.Join(",", typeids.ToArray());
        }

        /// <summary>
        /// Linear search for the first item whose ID string equals the decimal text of id; it
        /// returns null when none matches. An ID stored as "007" does not match 7.
        /// </summary>
        private AssessItem getAssessItem(long id)
        {
            AssessItem retui = null;
            foreach (AssessItem assessitem in this.AssessItems)
            {
                if (assessitem.ID == id.ToString())
                {
                    retui = assessitem;
                    break;
                }
            }

            return retui;
        }
      

    }

     

}
