/*
 * Stores assessment marks and per-period workflow statuses in SQL Server tables through ADO.NET
 * commands. SaveSingle probes the AssessMark or AssessSolutionMark table with ifExist, then
 * inserts or updates one mark row depending on the answer. The Save…Status… methods do the same
 * check-then-write for AssessStatus, OAStatus and SalaryStatus rows, and two of them loop over
 * comma-separated ID lists. Many queries select one reporting period by formatting a datediff unit
 * (year, quarter, month or day) into the SQL from a TypeTimeType code. Public methods either open
 * their own connection from the HROK connection string or run on an open one the caller passes.
 * Further public methods add, rescript or delete the newest "action" rows in OAMark and
 * AssessMark, and SavePassSingleFromSalary sets the Passed flag on FactPayFactBill rows.
 */
using System;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Configuration;

namespace SurveyModel
{
    /// <summary>
    /// Methods that take a SqlConnection run on the caller's connection, which must already be open
    /// because they execute at once. The Save… methods without one open a connection, use it and
    /// dispose it within the call. No database handle is kept between calls.
    /// </summary>
    public class AssessMarking
    {
        private AssessMark _AssessMark;

        public AssessMarking()
        {
        }

        public void Load()
        {
            _AssessMark = new AssessMark();
        }


        public void SaveCheck(ref AssessMark fact, SqlConnection cn, string CheckID, string usreandlastLastID)
        {
        }



        /// <summary>
        /// Upserts one mark row described by fact. ifExist reports whether a matching row exists,
        /// the branches below turn that report into fact.updateTag, and the tag then decides
        /// between Insert, Update or no write. If checktype is neither empty nor "markscript", the
        /// tag is left as the caller set it, so the caller's own choice drives the write.
        /// </summary>
        public void SaveSingle(ref AssessMark fact, SqlConnection cn, string checktype)
        {
            // fact.RoleID is passed as the role for the probe, and Insert and Update also use
            // fact.RoleID, so the probe and the write look at the same role.
            string updateType = ifExist(fact.RoleID, cn, ref fact, checktype);
            // With an empty checktype the probe only asks whether a row exists: "1" means it
            // exists and is updated, "0" means it is missing and is inserted.
            if (checktype == "")
            {
                if (updateType == "1")
                {
                    fact.updateTag = "edit";
                }
                else if (updateType == "0")
                {
                    fact.updateTag = "add";
                }
            }
            else if (checktype == "markscript")
            {
                // With "markscript" the probe reads that column instead of tableid. An existing
                // row whose column has text ("1") gets an empty tag and is left unchanged. A row
                // whose column is empty or NULL ("2") is overwritten. A missing row ("0") is
                // inserted.
                if (updateType == "1")
                {
                    fact.updateTag = "";
                }
                else if (updateType == "0")
                {
                    fact.updateTag = "add";
                }
                else if (updateType == "2")
                {
                    fact.updateTag = "edit";
                }

            }
            // An empty tag matches neither branch, so nothing is written for the "markscript" case
            // where the script is already filled in.
            if (fact.updateTag == "add")
            {
                Insert(fact.RoleID, cn, ref fact);
                // fact is passed by ref, so the caller's copy now carries "edit" after the insert.
                fact.updateTag = "edit";
            }
            else if (fact.updateTag == "edit")
            {

                // Update matches on the same columns as the ifExist probe, so it rewrites the row
                // the probe found. It rewrites every row that matches in the period if more than
                // one does.
                Update(fact.RoleID, cn, ref fact);
            }
        }




        /// <summary>
        /// Sets CheckStatus on the role-wide summary rows of AssessStatus for one TypeID,
        /// TypeTimeType and period. Summary rows are those with no FromID and no UserID. It pairs
        /// with ifStatusCheckOutExist and InsertStatusCheckOut in SaveStatusCheckOut.
        /// </summary>
        private void UpdateStatusCheckOut(string NomiRole, SqlConnection cn, string Status, string TypeID, string TypeTimeType, string AssessTime)
        {
            string str = "";
            // {0} takes the datediff unit and {1} the comparison. "FromID is null and UserID is
            // null" keeps per-assessor and per-user rows out of the change.
            str = "Update AssessStatus set CheckStatus=@CheckStatus where TypeID=@TypeID and TypeTimeType=@TypeTimeType and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1} and FromID is null and UserID is null";

            // TypeTimeType picks the period unit: Y gives year, Q quarter, YM month and YMD day.
            // For example, with Q the filter becomes datediff(quarter, @AssessTime, AssessTime)=0.
            // A stored time in month 5 then matches a parameter in month 6 of the same year,
            // because both fall in the second quarter and no quarter boundary lies between them.
            if (TypeTimeType == "Y")
            {
                str = string.Format(str, "year", "=0");
            }
            if (TypeTimeType == "Q")
            {
                str = string.Format(str, "quarter", "=0");
            }
            if (TypeTimeType == "YM")
            {
                str = string.Format(str, "month", "=0");
            }
            if (TypeTimeType == "YMD")
            {
                str = string.Format(str, "day", "=0");
            }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@CheckStatus", Status);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            // A null role is replaced by an empty string, so the parameter always has a value, and
            // a null role matches rows whose RoleID is empty.
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            // DateTime.Parse throws FormatException on text it cannot read, before anything is
            // executed. The next line rebuilds the value as year-month-day text without zero
            // padding, so a time in month 3, day 7 becomes "…-3-7", and the time of day is
            // dropped.
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);

            cmd.ExecuteNonQuery();


        }


        /// <summary>
        /// Sets AssessStatus on every AssessStatus row of the role, TypeID and period, whatever its
        /// FromID or UserID. Only target statuses "0" and "2" are handled.
        /// </summary>
        private void UpdateStatusFromCheck(string NomiRole, SqlConnection cn, string Status, string TypeID, string TypeTimeType, string AssessTime)
        {
            string str = "";
            // Both handled targets touch only rows whose current status is '1' or '2'. A row at
            // '0' keeps that value here.
            if (Status == "0")
            {
                str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and TypeTimeType=@TypeTimeType and (assessstatus='1' or assessstatus='2') and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1}";
            }
            else if (Status == "2")
            {
                str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and TypeTimeType=@TypeTimeType and (assessstatus='1' or assessstatus='2') and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1}";
            }
            else
            {
                // Any other target status, "1" included, returns without contacting the database.
                return;
            }
            if (TypeTimeType == "Y")
            {
                str = string.Format(str, "year", "=0");
            }
            if (TypeTimeType == "Q")
            {
                str = string.Format(str, "quarter", "=0");
            }
            if (TypeTimeType == "YM")
            {
                str = string.Format(str, "month", "=0");
            }
            if (TypeTimeType == "YMD")
            {
                str = string.Format(str, "day", "=0");
            }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@AssessStatus", Status);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);

            cmd.ExecuteNonQuery();


        }


        /// <summary>
        /// Per-user variant of the status change: it narrows the AssessStatus update to one UserID,
        /// and to one FromID when FromID is non-empty. Unlike UpdateStatusFromCheck it also accepts
        /// target "1".
        /// </summary>
        private void UpdateStatusSingleFromCheck(string NomiRole, SqlConnection cn, string Status, string TypeID, string FromID, string UserID, string TypeTimeType, string AssessTime)
        {
            string str = "";
            // An empty FromID drops the FromID condition, so the change applies to the user's rows
            // from every FromID in the period.
            if (FromID == "")
            {
                if (Status == "0")
                {
                    str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and UserID=@UserID and TypeTimeType=@TypeTimeType and (assessstatus='1' or assessstatus='2') and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1}";
                }
                else if (Status == "2")
                {
                    str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and UserID=@UserID and TypeTimeType=@TypeTimeType and (assessstatus='1' or assessstatus='2') and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1}";
                }
                else if (Status == "1")
                {
                    // Target "1" matches rows currently at '0' or '2'. Targets "0" and "2" match
                    // rows at '1' or '2'. A row already at '1' is therefore not selected when
                    // moving to "1".
                    str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and UserID=@UserID and TypeTimeType=@TypeTimeType and (assessstatus='0' or assessstatus='2') and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1}";
                }
                else
                {
                    return;
                }

            }
            else
            {
                if (Status == "0")
                {
                    str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and FromID=@FromID and UserID=@UserID and TypeTimeType=@TypeTimeType and (assessstatus='1' or assessstatus='2') and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1}";
                }
                else if (Status == "2")
                {
                    str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and FromID=@FromID and UserID=@UserID and TypeTimeType=@TypeTimeType and (assessstatus='1' or assessstatus='2') and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1}";
                }
                else if (Status == "1")
                {
                    str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and FromID=@FromID and UserID=@UserID and TypeTimeType=@TypeTimeType and (assessstatus='0' or assessstatus='2') and RoleID=@RoleID and datediff({0}, @AssessTime,AssessTime){1}";
                }
                else
                {
                    return;
                }
            }
            if (TypeTimeType == "Y")
            {
                str = string.Format(str, "year", "=0");
            }
            if (TypeTimeType == "Q")
            {
                str = string.Format(str, "quarter", "=0");
            }
            if (TypeTimeType == "YM")
            {
                str = string.Format(str, "month", "=0");
            }
            if (TypeTimeType == "YMD")
            {
                str = string.Format(str, "day", "=0");
            }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@AssessStatus", Status);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);

            // @FromID is added only when the chosen statement references it, which is only when
            // FromID is non-empty.
            if (FromID != "")
            {
                cmd.Parameters.AddWithValue("@FromID", FromID);
            }
            cmd.Parameters.AddWithValue("@UserID", UserID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);

            cmd.ExecuteNonQuery();


        }

        /// <summary>
        /// Sets SalaryStatus for one payroll period, and also stores CheckID when one is given. An
        /// empty CheckID leaves the stored CheckID as it was. Rows are matched by TypeID,
        /// TypeTimeType, RoleID and period, and by FromID when one is given.
        /// </summary>
        private void UpdateStatusSingleFromSalary(string NomiRole, SqlConnection cn, string Status, string TypeID, string FromID, string CheckID, string TypeTimeType, string SalaryTime)
        {
            string str = "";
            if (FromID == "")
            {
                if (CheckID == "")
                {
                    str = "Update SalaryStatus set SalaryStatus=@SalaryStatus  where TypeID=@TypeID and TypeTimeType=@TypeTimeType  and RoleID=@RoleID  and datediff({0}, @SalaryTime,SalaryTime){1}";
                }
                else
                {
                    str = "Update SalaryStatus set SalaryStatus=@SalaryStatus, CheckID=@CheckID where TypeID=@TypeID and TypeTimeType=@TypeTimeType and RoleID=@RoleID  and datediff({0}, @SalaryTime,SalaryTime){1}";
                }
            }
            else
            {
                if (CheckID == "")
                {
                    str = "Update SalaryStatus set SalaryStatus=@SalaryStatus where TypeID=@TypeID and FromID=@FromID and TypeTimeType=@TypeTimeType   and RoleID=@RoleID  and datediff({0}, @SalaryTime,SalaryTime){1}";
                }
                else
                {
                    str = "Update SalaryStatus set SalaryStatus=@SalaryStatus,CheckID=@CheckID where TypeID=@TypeID and FromID=@FromID and TypeTimeType=@TypeTimeType  and RoleID=@RoleID  and datediff({0}, @SalaryTime,SalaryTime){1}";
                }
            }


            // The same TypeTimeType mapping as for AssessStatus selects the payroll period by
            // year, quarter, month or day.
            if (TypeTimeType == "Y")
            {
                str = string.Format(str, "year", "=0");
            }
            if (TypeTimeType == "Q")
            {
                str = string.Format(str, "quarter", "=0");
            }
            if (TypeTimeType == "YM")
            {
                str = string.Format(str, "month", "=0");
            }
            if (TypeTimeType == "YMD")
            {
                str = string.Format(str, "day", "=0");
            }
            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@SalaryStatus", Status);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            if (FromID != "")
            {
                cmd.Parameters.AddWithValue("@FromID", FromID);
            }
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            // SalaryTime is bound as the caller's text, not parsed and reformatted as the
            // AssessTime methods do, so SQL Server converts it as it stands.
            cmd.Parameters.AddWithValue("@SalaryTime", SalaryTime);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            // @CheckID is bound in every case, but only the two statements that set CheckID read
            // it.
            cmd.Parameters.AddWithValue("@CheckID", CheckID ?? "");


            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// Sets AssessStatus on one row identified by TypeID, FromID, UserID, RoleID, RealStepID,
        /// TypeTimeType and period. These are the same keys ifStatusExistSingleAssess tests, so
        /// SaveStatusSingleFromAssess updates the row that check found. StepID is not part of the
        /// match.
        /// </summary>
        private void UpdateStatusSingleFromAssess(string NomiRole, SqlConnection cn, string StatusCondition, string Status, string TypeID, string FromID, string UserID, string TypeTimeType, string AssessTime, string StepID, string RealStepID)
        {
            string str = "";
            // An empty StatusCondition writes unconditionally.
            if (StatusCondition == "")
            {
                str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and FromID=@FromID and UserID=@UserID and RoleID=@RoleID and RealStepID=@RealStepID and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1}";

            }
            else
            {

                // With a condition, the row changes only if its current AssessStatus equals it.
                // For example, condition "1" and Status "2" move a row from 1 to 2, but leave a
                // row already at 0 unchanged.
                str = "Update AssessStatus set AssessStatus=@AssessStatus where TypeID=@TypeID and AssessStatus=@StatusCondition and FromID=@FromID and UserID=@UserID and RoleID=@RoleID and RealStepID=@RealStepID and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1}";
            }

            if (TypeTimeType == "Y")
            {
                str = string.Format(str, "year", "=0");
            }
            if (TypeTimeType == "Q")
            {
                str = string.Format(str, "quarter", "=0");
            }
            if (TypeTimeType == "YM")
            {
                str = string.Format(str, "month", "=0");
            }
            if (TypeTimeType == "YMD")
            {
                str = string.Format(str, "day", "=0");
            }
            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@AssessStatus", Status);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromID", FromID);
            cmd.Parameters.AddWithValue("@UserID", UserID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID ?? "");
            cmd.Parameters.AddWithValue("@StatusCondition", StatusCondition ?? "");
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);

            cmd.ExecuteNonQuery();



        }



        /// <summary>
        /// Sets OAStatus on one row identified by TypeID, FromID, UserID, OrderNum, RoleID, StepID
        /// and RealStepID. No period filter is applied, which matches ifStatusExistSingleOA.
        /// </summary>
        private void UpdateStatusSingleFromOA(string NomiRole, SqlConnection cn, string StatusCondition, string Status, string TypeID, string FromID, string UserID, string OrderNum, string TypeTimeType, string OATime, string StepID, string RealStepID)
        {
            string str = "";
            if (StatusCondition == "")
            {
                // Only the "where" differs between the two statements: the second also requires
                // the current OAStatus to equal StatusCondition, so the write acts as a
                // compare-and-set.
                str = "Update OAStatus set OAStatus=@OAStatus where TypeID=@TypeID and FromID=@FromID and UserID=@UserID and OrderNum=@OrderNum and RoleID=@RoleID and StepID=@StepID and RealStepID=@RealStepID";
            }
            else
            {
                str = "Update OAStatus set OAStatus=@OAStatus where TypeID=@TypeID and OAStatus=@StatusCondition and FromID=@FromID and UserID=@UserID and OrderNum=@OrderNum and RoleID=@RoleID and StepID=@StepID and RealStepID=@RealStepID";
            }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@OAStatus", Status);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromID", FromID);
            cmd.Parameters.AddWithValue("@StepID", StepID);
            cmd.Parameters.AddWithValue("@UserID", UserID);
            cmd.Parameters.AddWithValue("@OrderNum", OrderNum ?? "");
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID ?? "");
            cmd.Parameters.AddWithValue("@StatusCondition", StatusCondition ?? "");

            cmd.ExecuteNonQuery();


        }


        /// <summary>
        /// Inserts a role-level AssessStatus row with no FromID or UserID columns given, so those
        /// columns take their defaults. The period is stored as the normalized year-month-day text.
        /// </summary>
        private void InsertStatus(string NomiRole, SqlConnection cn, string Status, string TypeID, string TypeTimeType, string AssessTime)
        {
            string str = "insert into  AssessStatus\r\n            (RoleID,TypeID,TypeTimeType,AssessStatus,AssessTime)\r\nvalues (@RoleID,@TypeID,@TypeTimeType,@AssessStatus,@AssessTime)";
            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);
            cmd.Parameters.AddWithValue("@AssessStatus", Status);
            cmd.ExecuteNonQuery();


        }

        /// <summary>
        /// Inserts a per-user AssessStatus row. The FromID column is omitted entirely when FromID
        /// is empty, so the row gets the column default rather than an empty string.
        /// </summary>
        private void InsertStatusSingle(string NomiRole, SqlConnection cn, string Status, string TypeID, string FromID, string UserID, string TypeTimeType, string AssessTime)
        {
            string str = "";
            if (FromID == "")
            {
                str = "insert into  AssessStatus\r\n            (RoleID,TypeID,UserID,TypeTimeType,AssessStatus,AssessTime)\r\nvalues (@RoleID,@TypeID,@UserID,@TypeTimeType,@AssessStatus,@AssessTime)";
            }
            else
            {
                str = "insert into  AssessStatus\r\n            (RoleID,TypeID,FromID,UserID,TypeTimeType,AssessStatus,AssessTime)\r\nvalues (@RoleID,@TypeID,@FromID,@UserID,@TypeTimeType,@AssessStatus,@AssessTime)";
            }
            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            if (FromID != "")
            {
                cmd.Parameters.AddWithValue("@FromID", FromID);
            }

            cmd.Parameters.AddWithValue("@UserID", UserID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);
            cmd.Parameters.AddWithValue("@AssessStatus", Status);
            cmd.ExecuteNonQuery();


        }


        /// <summary>
        /// Inserts the summary row that UpdateStatusCheckOut later changes. FromID and UserID are
        /// left out, and ifStatusCheckOutExist looks for them being null, so the upsert finds this
        /// row again only if those columns default to null. AssessStatus is also left to its
        /// default.
        /// </summary>
        private void InsertStatusCheckOut(string NomiRole, SqlConnection cn, string Status, string TypeID, string TypeTimeType, string AssessTime)
        {
            string str = "";

            str = "insert into  AssessStatus\r\n            (RoleID,TypeID,TypeTimeType,CheckStatus,AssessTime)\r\nvalues (@RoleID,@TypeID,@TypeTimeType,@CheckStatus,@AssessTime)";

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);
            cmd.Parameters.AddWithValue("@CheckStatus", Status);

            cmd.ExecuteNonQuery();


        }

        /// <summary>
        /// Inserts the per-user AssessStatus row that ifStatusExistSingleAssess and
        /// UpdateStatusSingleFromAssess look for. It stores both StepID and RealStepID, while those
        /// two methods match on RealStepID only.
        /// </summary>
        private void InsertStatusSingleFromAssess(string NomiRole, SqlConnection cn, string Status, string TypeID, string FromID, string UserID, string TypeTimeType, string AssessTime, string StepID, string RealStepID)
        {
            string str = "";

            str = "insert into  AssessStatus\r\n            (RoleID,TypeID,FromID,UserID,TypeTimeType,AssessStatus,AssessTime,StepID,RealStepID)\r\nvalues (@RoleID,@TypeID,@FromID,@UserID,@TypeTimeType,@AssessStatus,@AssessTime,@StepID,@RealStepID)";

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromID", FromID);

            cmd.Parameters.AddWithValue("@UserID", UserID);

            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);
            cmd.Parameters.AddWithValue("@AssessStatus", Status);
            cmd.Parameters.AddWithValue("@StepID", StepID);
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID);

            cmd.ExecuteNonQuery();


        }



        /// <summary>
        /// Appends one OAMark row recording an action by an assessor on a user in an OA step,
        /// stamped with the application's local DateTime.Now.
        /// </summary>
        public void InsertMarkSingleFromOA(string NomiRole, SqlConnection cn, string TypeID, string FromID, string FromName, string PositionName, string PartName, string UserID, string OANum, string RealStepID, string StepID, string StepName, string ActionID)
        {
            string str = "";

            str = "insert into  OAMark\r\n            (RoleID,GenerateTime,TypeID,OANum,FromID,OAMaker,OAMakerPartName,OAMakerPositionName,UserID,RealStepID,StepID,ActionID,StepName,FromType)\r\nvalues (@RoleID,@GenerateTime,@TypeID,@OANum,@FromID,@OAMaker,@OAMakerPartName,@OAMakerPositionName,@UserID,@RealStepID,@StepID,@ActionID,@StepName,@FromType)";

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.CommandText = str;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@GenerateTime", DateTime.Now);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@OANum", OANum);
            cmd.Parameters.AddWithValue("@FromID", FromID);
            cmd.Parameters.AddWithValue("@OAMaker", FromName);
            cmd.Parameters.AddWithValue("@OAMakerPartName", PartName);
            cmd.Parameters.AddWithValue("@OAMakerPositionName", PositionName);
            cmd.Parameters.AddWithValue("@UserID", UserID);
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID);
            cmd.Parameters.AddWithValue("@StepID", StepID);
            cmd.Parameters.AddWithValue("@StepName", StepName);
            cmd.Parameters.AddWithValue("@ActionID", ActionID);
            // FromType is fixed to "action". UpdateMarkSingleFromOA and DeleteMarkSingleFromOA
            // filter on the same value, so they only reach rows written here.
            cmd.Parameters.AddWithValue("@FromType", "action");

            cmd.ExecuteNonQuery();


        }


        /// <summary>
        /// Appends one AssessMark row for an action. The period is normalized the same way as the
        /// status methods, so the datediff filters in UpdateMarkSingleFromAssess and
        /// DeleteMarkSingleFromAssess can find it.
        /// </summary>
        public void InsertMarkSingleFromAssess(string NomiRole, SqlConnection cn, string TypeID, string FromID, string FromName, string PositionName, string PartName, string UserID, string RealStepID, string StepID, string StepName, string ActionID, string AssessTime, string TypeTimeType, string ActionStr)
        {
            string str = "";

            // Parameter names are mapped onto AssessMark columns: FromID goes to FromKey, UserID
            // to AssessUser, FromName to AssessMaker, StepID to AssessMakerSolutionStepKey and
            // StepName to AssessMakerSolutionStepKeyValue.
            str = "insert into  AssessMark\r\n            (RoleID,GenerateTime,TypeID,FromKey,AssessMaker,AssessMakerPartName,AssessMakerPositionName,AssessUser,RealStepID,AssessMakerSolutionStepKey,ActionID,AssessMakerSolutionStepKeyValue,FromType,TypeTimeType,AssessTime,ActionStr)\r\nvalues (@RoleID,@GenerateTime,@TypeID,@FromKey,@AssessMaker,@AssessMakerPartName,@AssessMakerPositionName,@AssessUser,@RealStepID,@AssessMakerSolutionStepKey,@ActionID,@AssessMakerSolutionStepKeyValue,@FromType,@TypeTimeType,@AssessTime,@ActionStr)";

            SqlCommand cmd = new SqlCommand(str, cn);
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.CommandText = str;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@GenerateTime", DateTime.Now);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromKey", FromID);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@AssessMaker", FromName);
            cmd.Parameters.AddWithValue("@AssessMakerPartName", PartName);
            cmd.Parameters.AddWithValue("@AssessMakerPositionName", PositionName);
            cmd.Parameters.AddWithValue("@AssessUser", UserID);
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID);
            cmd.Parameters.AddWithValue("@AssessMakerSolutionStepKey", StepID);
            cmd.Parameters.AddWithValue("@AssessMakerSolutionStepKeyValue", StepName);
            cmd.Parameters.AddWithValue("@ActionID", ActionID);
            cmd.Parameters.AddWithValue("@ActionStr", ActionStr);
            cmd.Parameters.AddWithValue("@FromType", "action");

            cmd.ExecuteNonQuery();


        }


        /// <summary>
        /// Replaces Script on the single newest matching OAMark action row. The subquery picks the
        /// highest TableID among the matches. With no match, the subquery yields NULL and no row is
        /// updated.
        /// </summary>
        public void UpdateMarkSingleFromOA(string NomiRole, SqlConnection cn, string TypeID, string FromID, string UserID, string OANum, string RealStepID, string StepID, string ActionID, string Script)
        {
            string str = "";

            // Example: if rows with TableID 10, 12 and 14 all match, only row 14 gets the new
            // Script. StepID is passed in but is not part of the match.
            str = "update OAMark set Script=@Script where TableID=(select top 1 TableID from OAMark where RoleID=@RoleID and TypeID=@TypeID and OANum=@OANum and FromID=@FromID and UserID=@UserID and RealStepID=@RealStepID and ActionID=@ActionID and FromType=@FromType order by TableID desc)";

            SqlCommand cmd = new SqlCommand(str, cn);

            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@OANum", OANum);
            cmd.Parameters.AddWithValue("@FromID", FromID);
            cmd.Parameters.AddWithValue("@UserID", UserID);

            cmd.Parameters.AddWithValue("@RealStepID", RealStepID);
            cmd.Parameters.AddWithValue("@ActionID", ActionID);
            cmd.Parameters.AddWithValue("@FromType", "action");
            cmd.Parameters.AddWithValue("@Script", Script);


            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// AssessMark counterpart of UpdateMarkSingleFromOA. It writes Script to the newest
        /// matching action row of the user, assessor, step and action within the period chosen by
        /// AssessTimeType.
        /// </summary>
        public void UpdateMarkSingleFromAssess(string NomiRole, SqlConnection cn, string TypeID, string FromID, string UserID, string RealStepID, string StepID, string ActionID, string Script, string AssessTime, string AssessTimeType)
        {
            string str = "";

            str = "update AssessMark set Script=@Script where TableID=(select top 1 TableID from AssessMark where RoleID=@RoleID and TypeID=@TypeID and FromKey=@FromKey and AssessUser=@AssessUser and RealStepID=@RealStepID and ActionID=@ActionID and FromType=@FromType and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} order by TableID desc)";
            // AssessTimeType plays the role TypeTimeType plays elsewhere: it selects the datediff
            // unit and is also bound as @TypeTimeType for the equality test.
            if (AssessTimeType == "Y")
            {
                str = string.Format(str, "year", "=0");
            }
            if (AssessTimeType == "Q")
            {
                str = string.Format(str, "quarter", "=0");
            }
            if (AssessTimeType == "YM")
            {
                str = string.Format(str, "month", "=0");
            }
            if (AssessTimeType == "YMD")
            {
                str = string.Format(str, "day", "=0");
            }

            SqlCommand cmd = new SqlCommand(str, cn);

            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromKey", FromID);

            cmd.Parameters.AddWithValue("@TypeTimeType", AssessTimeType);
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);

            cmd.Parameters.AddWithValue("@AssessUser", UserID);
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID);
            cmd.Parameters.AddWithValue("@ActionID", ActionID);
            cmd.Parameters.AddWithValue("@FromType", "action");
            cmd.Parameters.AddWithValue("@Script", Script);
            cmd.ExecuteNonQuery();

        }





        /// <summary>
        /// Deletes only the newest matching OAMark action row. Repeated calls with the same
        /// arguments remove the matches one at a time, from the highest TableID downwards.
        /// </summary>
        public void DeleteMarkSingleFromOA(string NomiRole, SqlConnection cn, string TypeID, string FromID, string UserID, string OANum, string RealStepID, string StepID, string ActionID)
        {
            string str = "";

            str = "delete from OAMark where TableID=(select top 1 TableID from OAMark where RoleID=@RoleID and TypeID=@TypeID and OANum=@OANum and FromID=@FromID and UserID=@UserID and RealStepID=@RealStepID and ActionID=@ActionID and FromType=@FromType order by TableID desc)";

            SqlCommand cmd = new SqlCommand(str, cn);

            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@OANum", OANum);
            cmd.Parameters.AddWithValue("@FromID", FromID);
            cmd.Parameters.AddWithValue("@UserID", UserID);

            cmd.Parameters.AddWithValue("@RealStepID", RealStepID);
            cmd.Parameters.AddWithValue("@ActionID", ActionID);
            cmd.Parameters.AddWithValue("@FromType", "action");


            cmd.ExecuteNonQuery();

        }


        /// <summary>
        /// Deletes only the newest matching AssessMark action row in the period. The row is picked
        /// by the same keys and period rule as UpdateMarkSingleFromAssess, so an update and a
        /// delete with the same arguments target the same row.
        /// </summary>
        public void DeleteMarkSingleFromAssess(string NomiRole, SqlConnection cn, string TypeID, string FromID, string UserID, string RealStepID, string ActionID, string AssessTime, string AssessTimeType)
        {
            string str = "";

            str = "delete from AssessMark where TableID=(select top 1 TableID from AssessMark where RoleID=@RoleID and TypeID=@TypeID and FromKey=@FromKey and AssessUser=@AssessUser and RealStepID=@RealStepID and ActionID=@ActionID and FromType=@FromType and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} order by TableID desc)";
            if (AssessTimeType == "Y")
            {
                str = string.Format(str, "year", "=0");
            }
            if (AssessTimeType == "Q")
            {
                str = string.Format(str, "quarter", "=0");
            }
            if (AssessTimeType == "YM")
            {
                str = string.Format(str, "month", "=0");
            }
            if (AssessTimeType == "YMD")
            {
                str = string.Format(str, "day", "=0");
            }
            SqlCommand cmd = new SqlCommand(str, cn);

            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromKey", FromID);

            cmd.Parameters.AddWithValue("@TypeTimeType", AssessTimeType);
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);

            cmd.Parameters.AddWithValue("@AssessUser", UserID);
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID);
            cmd.Parameters.AddWithValue("@ActionID", ActionID);
            cmd.Parameters.AddWithValue("@FromType", "action");

            cmd.ExecuteNonQuery();

        }


        /// <summary>
        /// Inserts the OAStatus row that ifStatusExistSingleOA and UpdateStatusSingleFromOA match
        /// by FromID, UserID, OrderNum, StepID and RealStepID. TypeTimeType and OATime are stored
        /// as given, and OATime is bound as raw text.
        /// </summary>
        private void InsertStatusSingleFromOA(string NomiRole, SqlConnection cn, string Status, string TypeID, string FromID, string UserID, string OrderNum, string TypeTimeType, string OATime, string StepID, string RealStepID)
        {
            string str = "";


            str = "insert into  OAStatus\r\n            (RoleID,TypeID,FromID,UserID,OrderNum,TypeTimeType,OAStatus,OATime,StepID,RealStepID)\r\nvalues (@RoleID,@TypeID,@FromID,@UserID,@OrderNum,@TypeTimeType,@OAStatus,@OATime,@StepID,@RealStepID)";


            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromID", FromID);

            cmd.Parameters.AddWithValue("@UserID", UserID);
            cmd.Parameters.AddWithValue("@OrderNum", OrderNum);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@OATime", OATime);
            cmd.Parameters.AddWithValue("@OAStatus", Status);
            cmd.Parameters.AddWithValue("@StepID", StepID);
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID);

            cmd.ExecuteNonQuery();


        }

        /// <summary>
        /// Inserts a SalaryStatus row for the period given by SalaryTime. The FromID column is
        /// omitted when FromID is empty. CheckID is not part of this insert.
        /// </summary>
        private void InsertStatusSingleFromSalary(string NomiRole, SqlConnection cn, string Status, string TypeID, string FromID, string TypeTimeType, string SalaryTime)
        {
            string str = "";
            if (FromID == "")
            {
                str = "insert into  SalaryStatus\r\n            (RoleID,TypeID,TypeTimeType,SalaryStatus,SalaryTime)\r\nvalues (@RoleID,@TypeID,@TypeTimeType,@SalaryStatus,@SalaryTime)";
            }
            else
            {
                str = "insert into  SalaryStatus\r\n            (RoleID,TypeID,FromID,TypeTimeType,SalaryStatus,SalaryTime)\r\nvalues (@RoleID,@TypeID,@FromID,@TypeTimeType,@SalaryStatus,@SalaryTime)";
            }
            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole);
            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            if (FromID != "")
            {
                cmd.Parameters.AddWithValue("@FromID", FromID);
            }

            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@SalaryTime", SalaryTime);
            cmd.Parameters.AddWithValue("@SalaryStatus", Status);
            cmd.ExecuteNonQuery();


        }

        /// <summary>
        /// Upsert of the role-wide check status for one period, on a connection it opens and
        /// disposes itself. The existence test and the update both use the same null FromID and
        /// UserID rule, so an inserted row is the one later updated.
        /// </summary>
        public void SaveStatusCheckOut(string NomiRole, string Status, string TypeID, string TypeTimeType, string AssessTime)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {

                cn.Open();
                if (ifStatusCheckOutExist(NomiRole, cn, TypeID, TypeTimeType, AssessTime) == true)
                {
                    UpdateStatusCheckOut(NomiRole, cn, Status, TypeID, TypeTimeType, AssessTime);       //update		
                }
                else { InsertStatusCheckOut(NomiRole, cn, Status, TypeID, TypeTimeType, AssessTime); }
                //insert
            }
        }

        /// <summary>
        /// Runs only the status change on its own connection. It never inserts, so a period with no
        /// AssessStatus rows stays empty, and targets other than "0" and "2" do nothing.
        /// </summary>
        public void SaveStatusFromCheck(string NomiRole, string Status, string TypeID, string TypeTimeType, string AssessTime)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {

                cn.Open();

                UpdateStatusFromCheck(NomiRole, cn, Status, TypeID, TypeTimeType, AssessTime);

            }
        }



        /// <summary>
        /// Runs the per-user status change on its own connection. Like SaveStatusFromCheck it only
        /// updates existing rows.
        /// </summary>
        public void SaveStatusSingleFromCheck(string NomiRole, string Status, string TypeID, string FromID, string UserID, string TypeTimeType, string AssessTime)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {

                cn.Open();

                UpdateStatusSingleFromCheck(NomiRole, cn, Status, TypeID, FromID, UserID, TypeTimeType, AssessTime);

            }
        }

        /// <summary>
        /// Writes the same status for every pairing of the comma-separated FromID and UserID lists,
        /// on the caller's open connection. For example, FromID "a,b" and UserID "u1,u2,u3" give
        /// six pairs, handled as a with u1, u2, u3 and then b with u1, u2, u3.
        /// </summary>
        public void SaveStatusSingleFromAssess(SqlConnection cn, string NomiRole, string statuscondition, string Status, string TypeID, string FromID, string UserID, string TypeTimeType, string AssessTime, string StepID, string RealStepID)
        {



            string[] FromIDArray; string[] UserIDArray;
            // Split keeps empty entries, so an empty list gives one empty ID, and "a," gives "a"
            // and "". Each entry is used as it stands, without trimming.
            FromIDArray = FromID.Split(char.Parse(","));
            UserIDArray = UserID.Split(char.Parse(","));

            for (int i = 0; i < FromIDArray.Length; i++)
            {
                FromID = FromIDArray[i];

                for (int j = 0; j <= UserIDArray.Length - 1; j++)
                {
                    string tempUser;//暂时记录目前正在进行操作的UserID


                    tempUser = UserIDArray[j];
                    // With no condition each pair is upserted: updated if
                    // ifStatusExistSingleAssess finds it, inserted otherwise.
                    if (statuscondition == "")
                    {
                        if (ifStatusExistSingleAssess(NomiRole, cn, TypeID, FromID, tempUser, TypeTimeType, AssessTime, StepID, RealStepID) == true)
                        {
                            UpdateStatusSingleFromAssess(NomiRole, cn, statuscondition, Status, TypeID, FromID, tempUser, TypeTimeType, AssessTime, StepID, RealStepID);       //update		
                        }
                        else { InsertStatusSingleFromAssess(NomiRole, cn, Status, TypeID, FromID, tempUser, TypeTimeType, AssessTime, StepID, RealStepID); }

                    }
                    else
                    {
                        // With a condition only the compare-and-set update runs, so pairs without
                        // a row stay without one.
                        UpdateStatusSingleFromAssess(NomiRole, cn, statuscondition, Status, TypeID, FromID, tempUser, TypeTimeType, AssessTime, StepID, RealStepID);
                    }
                }
            }
        }

        /// <summary>
        /// OA counterpart of SaveStatusSingleFromAssess. Each FromID is paired with each UserID,
        /// and the OrderNum list is read in step with the UserID list.
        /// </summary>
        public void SaveStatusSingleFromOA(SqlConnection cn, string NomiRole, string statuscondition, string Status, string TypeID, string FromID, string UserID, string OrderNum, string TypeTimeType, string OATime, string StepID, string RealStepID)
        {




            string[] FromIDArray; string[] UserIDArray; string[] OrderNumArray;
            FromIDArray = FromID.Split(char.Parse(","));
            UserIDArray = UserID.Split(char.Parse(","));

            OrderNumArray = OrderNum.Split(char.Parse(","));

            for (int i = 0; i < FromIDArray.Length; i++)
            {
                FromID = FromIDArray[i];


                for (int j = 0; j <= UserIDArray.Length - 1; j++)
                {
                    string tempUser, tempOrderNum;//暂时记录目前正在进行操作的UserID


                    tempUser = UserIDArray[j];
                    // OrderNum entries are taken by the same index as UserID. For example, UserID
                    // "u1,u2" with OrderNum "3,5" pairs u1 with 3 and u2 with 5 for every FromID.
                    // OrderNum must therefore have at least as many entries as UserID, or indexing
                    // throws IndexOutOfRangeException.
                    tempOrderNum = OrderNumArray[j];
                    if (statuscondition == "")
                    {
                        if (ifStatusExistSingleOA(NomiRole, cn, TypeID, FromID, tempUser, tempOrderNum, TypeTimeType, OATime, StepID, RealStepID) == true)
                        {
                            UpdateStatusSingleFromOA(NomiRole, cn, statuscondition, Status, TypeID, FromID, tempUser, tempOrderNum, TypeTimeType, OATime, StepID, RealStepID);       //update		
                        }
                        else { InsertStatusSingleFromOA(NomiRole, cn, Status, TypeID, FromID, tempUser, tempOrderNum, TypeTimeType, OATime, StepID, RealStepID); }
                    }
                    else
                    {
                        UpdateStatusSingleFromOA(NomiRole, cn, statuscondition, Status, TypeID, FromID, tempUser, tempOrderNum, TypeTimeType, OATime, StepID, RealStepID);
                    }
                }
            }
        }




        /// <summary>
        /// Returns true when a role-wide summary row (FromID and UserID null) exists for the
        /// TypeID, TypeTimeType and period. This is the test SaveStatusCheckOut uses to choose
        /// between update and insert.
        /// </summary>
        private bool ifStatusCheckOutExist(string NomiRole, SqlConnection cn, string TypeID, string TypeTimeType, string AssessTime)
        {
            string str = "select tableid from AssessStatus where TypeID=@TypeID \r\n            and RoleID =@RoleID and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} and FromID is null and UserID is null";
            if (TypeTimeType == "Y") { str = string.Format(str, "year", "=0"); }

            if (TypeTimeType == "Q") { str = string.Format(str, "quarter", "=0"); }

            if (TypeTimeType == "YM") { str = string.Format(str, "month", "=0"); }

            if (TypeTimeType == "YMD") { str = string.Format(str, "day", "=0"); }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);



            try
            {
                object obj;
                obj = cmd.ExecuteScalar();

                // ExecuteScalar returns null only when no row comes back. A matching row gives its
                // tableid, so any match counts as existing.
                if (obj == null) { return false; }
                else { return true; }


            }

            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception whose message holds the original's
                // full text, so callers catching SqlException will not see that type here.
                throw new Exception(e.ToString());
            }

        }


        /// <summary>
        /// Like ifStatusCheckOutExist but without the null FromID and UserID condition, so a
        /// per-user row in the period also makes it return true.
        /// </summary>
        private bool ifStatusExist(string NomiRole, SqlConnection cn, string TypeID, string TypeTimeType, string AssessTime)
        {
            string str = "select tableid from AssessStatus where TypeID=@TypeID \r\n            and RoleID =@RoleID and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1}";
            if (TypeTimeType == "Y") { str = string.Format(str, "year", "=0"); }

            if (TypeTimeType == "Q") { str = string.Format(str, "quarter", "=0"); }

            if (TypeTimeType == "YM") { str = string.Format(str, "month", "=0"); }

            if (TypeTimeType == "YMD") { str = string.Format(str, "day", "=0"); }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);



            try
            {
                object obj;
                obj = cmd.ExecuteScalar();

                if (obj == null) { return false; }
                else { return true; }


            }

            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

        }


        /// <summary>
        /// Existence test for SaveStatusSingleFromSalary. It uses the same FromID rule as
        /// UpdateStatusSingleFromSalary: an empty FromID ignores the column, otherwise FromID must
        /// match.
        /// </summary>
        private bool ifSalaryStatusExistSingle(string NomiRole, SqlConnection cn, string TypeID, string FromID, string TypeTimeType, string SalaryTime)
        {
            string str = "";
            if (FromID == "")
            {
                str = "select tableid from SalaryStatus where TypeID=@TypeID \r\n            and RoleID=@RoleID and TypeTimeType=@TypeTimeType and datediff({0}, @SalaryTime,SalaryTime){1}";
            }
            else
            {
                str = "select tableid from SalaryStatus where TypeID=@TypeID  and FromID=@FromID \r\n            and RoleID=@RoleID and TypeTimeType=@TypeTimeType and datediff({0}, @SalaryTime,SalaryTime){1}";
            }

            if (TypeTimeType == "Y") { str = string.Format(str, "year", "=0"); }

            if (TypeTimeType == "Q") { str = string.Format(str, "quarter", "=0"); }

            if (TypeTimeType == "YM") { str = string.Format(str, "month", "=0"); }

            if (TypeTimeType == "YMD") { str = string.Format(str, "day", "=0"); }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            if (FromID != "") { cmd.Parameters.AddWithValue("@FromID", FromID); }

            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            // SalaryTime is bound as raw text, as in the salary update and insert, so all three
            // compare the same value.
            cmd.Parameters.AddWithValue("@SalaryTime", SalaryTime);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");



            try
            {
                object obj;
                obj = cmd.ExecuteScalar();

                if (obj == null) { return false; }
                else { return true; }


            }

            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

        }



        /// <summary>
        /// Existence test behind the upsert in SaveStatusSingleFromAssess. It matches on TypeID,
        /// UserID, FromID, RoleID, TypeTimeType, period and RealStepID, the same keys
        /// UpdateStatusSingleFromAssess uses. StepID is accepted but not compared.
        /// </summary>
        private bool ifStatusExistSingleAssess(string NomiRole, SqlConnection cn, string TypeID, string FromID, string UserID, string TypeTimeType, string AssessTime, string StepID, string RealStepID)
        {
            string str = "";

            str = "select tableid from AssessStatus where TypeID=@TypeID and UserID=@UserID and FromID=@FromID \r\n            and RoleID=@RoleID and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} and RealStepID=@RealStepID";
     

            if (TypeTimeType == "Y") { str = string.Format(str, "year", "=0"); }

            if (TypeTimeType == "Q") { str = string.Format(str, "quarter", "=0"); }

            if (TypeTimeType == "YM") { str = string.Format(str, "month", "=0"); }

            if (TypeTimeType == "YMD") { str = string.Format(str, "day", "=0"); }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromID", FromID);

            cmd.Parameters.AddWithValue("@UserID", UserID);

            cmd.Parameters.AddWithValue("@TypeTimeType", TypeTimeType);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID ?? "");
            DateTime tempTime = DateTime.Parse(AssessTime);
            cmd.Parameters.AddWithValue("@AssessTime", tempTime.Year + "-" + tempTime.Month + "-" + tempTime.Day);


            // On failure the rethrown message carries the original error, the SQL text and the key
            // inputs, separated by "|", so a failed lookup can be traced to the exact arguments.
            try
            { object obj;
                obj = cmd.ExecuteScalar();

                if (obj == null) { return false; }
                else { return true; }
            }

            catch (Exception e)
            { throw new Exception(e.ToString() + "|" + str + "|" + AssessTime + "|" + TypeID + "|" + FromID + "|" + UserID + "|" + TypeTimeType); }


        }

        /// <summary>
        /// Existence test behind the upsert in SaveStatusSingleFromOA. It uses the OA keys with no
        /// period condition, so a row from any OATime with the same keys counts.
        /// </summary>
        private bool ifStatusExistSingleOA(string NomiRole, SqlConnection cn, string TypeID, string FromID, string UserID, string OrderNum, string TypeTimeType, string OATime, string StepID, string RealStepID)
        {
            string str = "";

            str = "select tableid from OAStatus where TypeID=@TypeID and UserID=@UserID and FromID=@FromID \r\n            and RoleID=@RoleID and OrderNum=@OrderNum and StepID=@StepID and RealStepID=@RealStepID";


            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@TypeID", TypeID);
            cmd.Parameters.AddWithValue("@FromID", FromID);

            cmd.Parameters.AddWithValue("@UserID", UserID);
            cmd.Parameters.AddWithValue("@StepID", StepID);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            cmd.Parameters.AddWithValue("@OrderNum", OrderNum ?? "");
            cmd.Parameters.AddWithValue("@RealStepID", RealStepID ?? "");


            try
            {
                object obj;
                obj = cmd.ExecuteScalar();

                if (obj == null) { return false; }
                else { return true; }


            }

            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

        }
        private bool ifcheckExist(string NomiRole, SqlConnection cn, ref AssessMark fact, string CheckID)
        {

            return false;
        }




        /// <summary>
        /// Probes the mark table for fact and returns a status code as text. The table is
        /// AssessSolutionMark when fact.MarkOrSolutionMark is "SolutionMark" and AssessMark
        /// otherwise, the same choice Insert and Update make. NomiRole supplies the RoleID filter,
        /// and SaveSingle passes fact.RoleID.
        /// </summary>
        public string ifExist(string NomiRole, SqlConnection cn, ref AssessMark fact, string checktype)
        {
            string str = "";
            string table = "";
            if (fact.MarkOrSolutionMark == "SolutionMark")
            {
                table = "AssessSolutionMark";
            }
            else { table = "AssessMark"; }

            // The column read back is the one named by checktype, placed directly into the SQL
            // text. An empty checktype reads tableid, which tests existence only.
            if (checktype == "")
            {
                checktype = "tableid";
            }

            //AssessMark表中加一个方案主键就是从关键事项处打分的，如果没有方案主键，就可能是按照考核日志本打分

            if (fact.ItemType == "2")
            {
                //是图
                //岗位又分单元岗位和汇总岗位，通用岗位里的单元岗还是需要使用方案主键
                str = "select " + checktype + " from " + table + " where ItemID=@ItemID and TypeID=@TypeID  and RoleID=@RoleID and FromKey=''  and AssessUser=@AssessUser and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} and FromType=@FromType";
            }
            else if (fact.ItemType == "1")//ItemType等于1表示考核项目，不等于1就是关键事项了
            {
                // This statement is the same as the one in the final else branch, so only ItemType
                // "2" is filtered differently, by FromKey=''.
                str = "select " + checktype + " from " + table + " where ItemID=@ItemID and TypeID=@TypeID  and RoleID=@RoleID and FromKey=@FromKey and AssessUser=@AssessUser and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} and FromType=@FromType";
                //是ItemType等于1表示考核项目
            }
            else
            {
                str = "select " + checktype + " from " + table + " where ItemID=@ItemID and TypeID=@TypeID  and RoleID=@RoleID and FromKey=@FromKey and AssessUser=@AssessUser and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} and FromType=@FromType";
                //不是图
            }
            if (fact.TypeTimeType == "Y")
            {
                // The appended text includes a leading space (" =0"), which SQL Server reads the
                // same as "=0".
                str = string.Format(str, "year", " =0");
            }

            if (fact.TypeTimeType == "Q")
            { str = string.Format(str, "quarter", " =0"); }

            if (fact.TypeTimeType == "YM")
            {
                str = string.Format(str, "month", " =0");
            }

            if (fact.TypeTimeType == "YMD") { str = string.Format(str, "day", " =0"); }

            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cmd.Parameters.AddWithValue("@ItemID", fact.ItemID);
            cmd.Parameters.AddWithValue("@FromType", fact.FromType);
            cmd.Parameters.AddWithValue("@AssessUser", fact.AssessUser);
            cmd.Parameters.AddWithValue("@TypeTimeType", fact.TypeTimeType);
            // AssessTime here is bound straight from fact without reformatting, and Insert stores
            // fact.AssessTime the same way, so the lookup compares like with like.
            cmd.Parameters.AddWithValue("@AssessTime", fact.AssessTime);
            cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
            // @FromKey is always bound, even for ItemType "2", whose statement uses the literal ''
            // instead.
            cmd.Parameters.AddWithValue("@FromKey", fact.FromKey ?? "");
            try
            {
                object obj;
                obj = cmd.ExecuteScalar();

                if (obj == null)
                {
                    return "0";//不存在记录
                }
                else
                {
                    // When the selected column is NULL, ExecuteScalar returns DBNull, whose
                    // ToString is empty. A NULL value therefore also yields "2", just like empty
                    // text.
                    if (obj.ToString() == "")
                    {
                        return "2";//存在记录但已经被清空
                    }

                    return "1";//存在记录
                }
            }

            catch (Exception e)
            {
                // The original exception's text, stack included, becomes the message of a new
                // plain Exception.
                throw new Exception(e.ToString());
            }
        }



        private void CheckInsert(string NomiRole, SqlConnection cn, ref AssessMark fact, string CheckID, double checkmark)
        {
        }



        private void CheckUpdate(string NomiRole, SqlConnection cn, ref AssessMark fact, string CheckID, double checkmark)
        {
        }

        public void CheckDel(string NomiRole, SqlConnection cn, ref AssessMark fact, string CheckID)
        {
        }



        /// <summary>
        /// Writes a new row for fact into AssessMark or AssessSolutionMark, chosen by
        /// MarkOrSolutionMark as in ifExist. GenerateTime is stamped with DateTime.Now. SaveSingle
        /// calls it only after ifExist reported no row.
        /// </summary>
        private void Insert(string NomiRole, SqlConnection cn, ref AssessMark fact)
        {
            string str = "";
            string table = "";
            if (fact.MarkOrSolutionMark == "SolutionMark")
            {
                table = "AssessSolutionMark";
            }
            else { table = "AssessMark"; }

            if (fact.ItemType == "2")
            {
                // For ItemType "2" the key is cleared on fact itself, which the caller sees
                // through ref. The row is then stored with FromKey '', the value ifExist and
                // Update filter on for that type.
                fact.FromKey = "";
                str = "insert into  " + table + " (RoleID,GenerateTime,NameKey,FromType,TypeID,TypeTimeType,AssessTime,FromKey,AssessUser,UserName,SourceKey,PartID,PartName,PositionName,ItemID,ItemName,ItemScript,ItemDataSourceName,ItemPower,ItemType,ItemKPI,ItemKPIUser,ItemFun,ItemFunLimit,ItemKill,AllKill,ItemField,ItemUnit,ItemDesignFromType,ItemFromManual,ItemFact,ItemGoal,ItemMark,AssessMaker,AssessMakerPartID,AssessMakerPartName,AssessMakerPositionName,AssessMakerOrder,AssessMakerSolutionStepKey,AssessMakerSolutionStepKeyValue,ItemFromID,ItemFromName,ItemUserID,RealStepID,ItemRoleKey,Script,ItemLiveType,ItemBSCPower,Root,ItemEndTime,MarkScript,PowerScript)  values (@RoleID,@GenerateTime,@NameKey,@FromType,@TypeID,@TypeTimeType,@AssessTime,@FromKey,@AssessUser,@UserName,@SourceKey,@PartID,@PartName,@PositionName,@ItemID,@ItemName,@ItemScript,@ItemDataSourceName,@ItemPower,@ItemType,@ItemKPI,@ItemKPIUser,@ItemFun,@ItemFunLimit,@ItemKill,@AllKill,@ItemField,@ItemUnit,@ItemDesignFromType,@ItemFromManual,@ItemFact,@ItemGoal,@ItemMark,@AssessMaker,@AssessMakerPartID,@AssessMakerPartName,@AssessMakerPositionName,@AssessMakerOrder,@AssessMakerSolutionStepKey,@AssessMakerSolutionStepKeyValue,@ItemFromID,@ItemFromName,@ItemUserID,@RealStepID,@ItemRoleKey,@Script,@ItemImportKey,@ItemBSCPower,@Root,@ItemEndTime,@MarkScript,@PowerScript)";
            }
            else if (fact.ItemType == "1")
            {
                // The statement is the same for ItemType "1" and for other types. Only the FromKey
                // reset in the ItemType "2" branch changes what gets stored.
                str = "insert into " + table + " (RoleID,GenerateTime,NameKey,FromType,TypeID,TypeTimeType,AssessTime,FromKey,AssessUser,UserName,SourceKey,PartID,PartName,PositionName,ItemID,ItemName,ItemScript,ItemDataSourceName,ItemPower,ItemType,ItemKPI,ItemKPIUser,ItemFun,ItemFunLimit,ItemKill,AllKill,ItemField,ItemUnit,ItemDesignFromType,ItemFromManual,ItemFact,ItemGoal,ItemMark,AssessMaker,AssessMakerPartID,AssessMakerPartName,AssessMakerPositionName,AssessMakerOrder,AssessMakerSolutionStepKey,AssessMakerSolutionStepKeyValue,ItemFromID,ItemFromName,ItemUserID,RealStepID,ItemRoleKey,Script,ItemLiveType,ItemBSCPower,Root,ItemEndTime,MarkScript,PowerScript) values (@RoleID,@GenerateTime,@NameKey,@FromType,@TypeID,@TypeTimeType,@AssessTime,@FromKey,@AssessUser,@UserName,@SourceKey,@PartID,@PartName,@PositionName,@ItemID,@ItemName,@ItemScript,@ItemDataSourceName,@ItemPower,@ItemType,@ItemKPI,@ItemKPIUser,@ItemFun,@ItemFunLimit,@ItemKill,@AllKill,@ItemField,@ItemUnit,@ItemDesignFromType,@ItemFromManual,@ItemFact,@ItemGoal,@ItemMark,@AssessMaker,@AssessMakerPartID,@AssessMakerPartName,@AssessMakerPositionName,@AssessMakerOrder,@AssessMakerSolutionStepKey,@AssessMakerSolutionStepKeyValue,@ItemFromID,@ItemFromName,@ItemUserID,@RealStepID,@ItemRoleKey,@Script,@ItemImportKey,@ItemBSCPower,@Root,@ItemEndTime,@MarkScript,@PowerScript)";
                //考核项目
            }
            else
            {
                str = "insert into  " + table + " (RoleID,GenerateTime,NameKey,FromType,TypeID,TypeTimeType,AssessTime,FromKey,AssessUser,UserName,SourceKey,PartID,PartName,PositionName,ItemID,ItemName,ItemScript,ItemDataSourceName,ItemPower,ItemType,ItemKPI,ItemKPIUser,ItemFun,ItemFunLimit,ItemKill,AllKill,ItemField,ItemUnit,ItemDesignFromType,ItemFromManual,ItemFact,ItemGoal,ItemMark,AssessMaker,AssessMakerPartID,AssessMakerPartName,AssessMakerPositionName,AssessMakerOrder,AssessMakerSolutionStepKey,AssessMakerSolutionStepKeyValue,ItemFromID,ItemFromName,ItemUserID,RealStepID,ItemRoleKey,Script,ItemLiveType,ItemBSCPower,Root,ItemEndTime,MarkScript,PowerScript) values (@RoleID,@GenerateTime,@NameKey,@FromType,@TypeID,@TypeTimeType,@AssessTime,@FromKey,@AssessUser,@UserName,@SourceKey,@PartID,@PartName,@PositionName,@ItemID,@ItemName,@ItemScript,@ItemDataSourceName,@ItemPower,@ItemType,@ItemKPI,@ItemKPIUser,@ItemFun,@ItemFunLimit,@ItemKill,@AllKill,@ItemField,@ItemUnit,@ItemDesignFromType,@ItemFromManual,@ItemFact,@ItemGoal,@ItemMark,@AssessMaker,@AssessMakerPartID,@AssessMakerPartName,@AssessMakerPositionName,@AssessMakerOrder,@AssessMakerSolutionStepKey,@AssessMakerSolutionStepKeyValue,@ItemFromID,@ItemFromName,@ItemUserID,@RealStepID,@ItemRoleKey,@Script,@ItemImportKey,@ItemBSCPower,@Root,@ItemEndTime,@MarkScript,@PowerScript)";
            }

            SqlCommand cmd = new SqlCommand(str, cn);

            DateTime tempTime = DateTime.Parse(fact.AssessTime);
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@GenerateTime", DateTime.Now);
            cmd.Parameters.AddWithValue("@NameKey", fact.NameKey); cmd.Parameters.AddWithValue("@FromType", fact.FromType); cmd.Parameters.AddWithValue("@TypeID", fact.TypeID); cmd.Parameters.AddWithValue("@TypeTimeType", fact.TypeTimeType);
            cmd.Parameters.AddWithValue("@AssessTime", fact.AssessTime);
            // A null FromKey is stored as an empty string, which keeps the later FromKey=@FromKey
            // comparisons able to match the row.
            cmd.Parameters.AddWithValue("@FromKey", fact.FromKey ?? "");

            cmd.Parameters.AddWithValue("@Root", fact.Root);

            cmd.Parameters.AddWithValue("@AssessUser", fact.AssessUser); cmd.Parameters.AddWithValue("@UserName", fact.UserName); cmd.Parameters.AddWithValue("@SourceKey", fact.SourceKey); cmd.Parameters.AddWithValue("@PartID", fact.PartID); cmd.Parameters.AddWithValue("@PartName", fact.PartName); cmd.Parameters.AddWithValue("@PositionName", fact.PositionName); cmd.Parameters.AddWithValue("@ItemID", fact.ItemID); cmd.Parameters.AddWithValue("@ItemName", fact.ItemName); cmd.Parameters.AddWithValue("@ItemScript", fact.ItemScript);
            cmd.Parameters.AddWithValue("@ItemDataSourceName", fact.ItemDataSourceName);
            cmd.Parameters.AddWithValue("@ItemType", fact.ItemType);
            cmd.Parameters.AddWithValue("@ItemKPI", fact.ItemKPI);
            cmd.Parameters.AddWithValue("@ItemKPIUser", fact.ItemKPIUser);
            cmd.Parameters.AddWithValue("@ItemFun", fact.ItemFun);
            cmd.Parameters.AddWithValue("@ItemFunLimit", fact.ItemFunLimit);
            cmd.Parameters.AddWithValue("@ItemKill", fact.ItemKill);
            cmd.Parameters.AddWithValue("@AllKill", fact.AllKill);
            cmd.Parameters.AddWithValue("@ItemField", fact.ItemField);
            cmd.Parameters.AddWithValue("@ItemUnit", fact.ItemUnit);
            cmd.Parameters.AddWithValue("@ItemDesignFromType", fact.ItemDesignFromType);
            cmd.Parameters.AddWithValue("@ItemFromManual", fact.ItemFromManual);
            cmd.Parameters.AddWithValue("@ItemFact", fact.ItemFact);
            cmd.Parameters.AddWithValue("@ItemGoal", fact.ItemGoal);
            cmd.Parameters.AddWithValue("@ItemMark", fact.ItemMark);
            cmd.Parameters.AddWithValue("@AssessMaker", fact.AssessMaker);
            cmd.Parameters.AddWithValue("@AssessMakerPartID", fact.AssessMakerPartID);
            cmd.Parameters.AddWithValue("@AssessMakerPartName", fact.AssessMakerPartName);
            cmd.Parameters.AddWithValue("@AssessMakerPositionName", fact.AssessMakerPositionName);
            cmd.Parameters.AddWithValue("@AssessMakerOrder", fact.AssessMakerOrder);
            cmd.Parameters.AddWithValue("@AssessMakerSolutionStepKey", fact.AssessMakerSolutionStepKey);
            cmd.Parameters.AddWithValue("@AssessMakerSolutionStepKeyValue", fact.AssessMakerSolutionStepKeyValue);
            cmd.Parameters.AddWithValue("@ItemFromID", fact.ItemFromID);
            cmd.Parameters.AddWithValue("@ItemFromName", fact.ItemFromName);
            cmd.Parameters.AddWithValue("@ItemUserID", fact.ItemUserID);
            cmd.Parameters.AddWithValue("@RealStepID", fact.RealStepID);
            cmd.Parameters.AddWithValue("@ItemRoleKey", fact.ItemRoleKey);
            // @ItemImportKey fills the ItemLiveType column, here and in Update, so that column
            // holds fact.ItemImportKey.
            cmd.Parameters.AddWithValue("@ItemImportKey", fact.ItemImportKey);
            cmd.Parameters.AddWithValue("@ItemBSCPower", fact.ItemBSCPower);
            cmd.Parameters.AddWithValue("@ItemEndTime", fact.ItemEndTime);
            // An empty ItemPower is stored as NULL, not as empty text.
            if (fact.ItemPower != "") { cmd.Parameters.AddWithValue("@ItemPower", fact.ItemPower); } else { cmd.Parameters.AddWithValue("@ItemPower", System.DBNull.Value); }
            cmd.Parameters.AddWithValue("@Script", fact.Script);
            cmd.Parameters.AddWithValue("@MarkScript", fact.MarkScript);
            cmd.Parameters.AddWithValue("@PowerScript", fact.PowerScript);

            cmd.ExecuteNonQuery();
        }




        /// <summary>
        /// Rewrites the descriptive, scoring and assessor columns of the existing mark row or rows
        /// for fact. Rows are located by RoleID, ItemID, TypeID, FromKey, AssessUser, TypeTimeType,
        /// period and FromType, the same identity ifExist probes. Identity columns and GenerateTime
        /// are not changed.
        /// </summary>
        private void Update(string NomiRole, SqlConnection cn, ref AssessMark fact)
        {
            string str = "";
            string table = "";

            if (fact.MarkOrSolutionMark == "SolutionMark")
            {
                table = "AssessSolutionMark";
            }
            else { table = "AssessMark"; }

            // ItemType "2" rows are located by FromKey '' to match how Insert stored them. The
            // other branches compare FromKey with fact.FromKey.
            if (fact.ItemType == "2")
            {
                str = "Update  " + table + " set  UserName=@UserName,SourceKey=@SourceKey,PartName=@PartName,PositionName=@PositionName,ItemName=@ItemName,ItemScript=@ItemScript,ItemDataSourceName=@ItemDataSourceName,ItemType=@ItemType,ItemKPI=@ItemKPI,ItemKPIUser=@ItemKPIUser,ItemFun=@ItemFun,ItemFunLimit=@ItemFunLimit,ItemKill=@ItemKill,AllKill=@AllKill,ItemField=@ItemField,ItemUnit=@ItemUnit,ItemDesignFromType=@ItemDesignFromType,ItemFromManual=@ItemFromManual,ItemFact=@ItemFact,ItemGoal=@ItemGoal,ItemMark=@ItemMark,AssessMaker=@AssessMaker,AssessMakerPartID=@AssessMakerPartID,AssessMakerPartName=@AssessMakerPartName,AssessMakerPositionName=@AssessMakerPositionName,AssessMakerOrder=@AssessMakerOrder,AssessMakerSolutionStepKey=@AssessMakerSolutionStepKey,AssessMakerSolutionStepKeyValue=@AssessMakerSolutionStepKeyValue,ItemFromID=@ItemFromID,ItemFromName=@ItemFromName,ItemUserID=@ItemUserID,RealStepID=@RealStepID,ItemRoleKey=@ItemRoleKey,ItemPower=@ItemPower,Script=@Script,ItemLiveType=@ItemImportKey,ItemBSCPower=@ItemBSCPower,Root=@Root,ItemEndTime=@ItemEndTime,MarkScript=@MarkScript,PowerScript=@PowerScript where RoleID=@RoleID and  ItemID=@ItemID and TypeID=@TypeID  and FromKey='' and AssessUser=@AssessUser and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} and FromType=@FromType";
            }
            else if (fact.ItemType == "1")//ItemType等于1表示考核项目，不等于1就是关键事项了
            {
                str = "Update  " + table + " set UserName=@UserName,SourceKey=@SourceKey,PartName=@PartName,PositionName=@PositionName,ItemName=@ItemName,ItemScript=@ItemScript,ItemDataSourceName=@ItemDataSourceName,ItemType=@ItemType,ItemKPI=@ItemKPI,ItemKPIUser=@ItemKPIUser,ItemFun=@ItemFun,ItemFunLimit=@ItemFunLimit,ItemKill=@ItemKill,AllKill=@AllKill,ItemField=@ItemField,ItemUnit=@ItemUnit,ItemDesignFromType=@ItemDesignFromType,ItemFromManual=@ItemFromManual,ItemFact=@ItemFact,ItemGoal=@ItemGoal,ItemMark=@ItemMark,AssessMaker=@AssessMaker,AssessMakerPartID=@AssessMakerPartID,AssessMakerPartName=@AssessMakerPartName,AssessMakerPositionName=@AssessMakerPositionName,AssessMakerOrder=@AssessMakerOrder,AssessMakerSolutionStepKey=@AssessMakerSolutionStepKey,AssessMakerSolutionStepKeyValue=@AssessMakerSolutionStepKeyValue,ItemFromID=@ItemFromID,ItemFromName=@ItemFromName,ItemUserID=@ItemUserID,RealStepID=@RealStepID,ItemRoleKey=@ItemRoleKey,ItemPower=@ItemPower,Script=@Script,ItemLiveType=@ItemImportKey,ItemBSCPower=@ItemBSCPower,Root=@Root,ItemEndTime=@ItemEndTime,MarkScript=@MarkScript,PowerScript=@PowerScript where RoleID=@RoleID and  ItemID=@ItemID and TypeID=@TypeID  and FromKey=@FromKey and AssessUser=@AssessUser and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} and FromType=@FromType";
            }
            else
            {
                //关键事项
                str = "Update  " + table + " set UserName=@UserName,SourceKey=@SourceKey,PartName=@PartName,PositionName=@PositionName,ItemName=@ItemName,ItemScript=@ItemScript,ItemDataSourceName=@ItemDataSourceName,ItemType=@ItemType,ItemKPI=@ItemKPI,ItemKPIUser=@ItemKPIUser,ItemFun=@ItemFun,ItemFunLimit=@ItemFunLimit,ItemKill=@ItemKill,AllKill=@AllKill,ItemField=@ItemField,ItemUnit=@ItemUnit,ItemDesignFromType=@ItemDesignFromType,ItemFromManual=@ItemFromManual,ItemFact=@ItemFact,ItemGoal=@ItemGoal,ItemMark=@ItemMark,AssessMaker=@AssessMaker,AssessMakerPartID=@AssessMakerPartID,AssessMakerPartName=@AssessMakerPartName,AssessMakerPositionName=@AssessMakerPositionName,AssessMakerOrder=@AssessMakerOrder,AssessMakerSolutionStepKey=@AssessMakerSolutionStepKey,AssessMakerSolutionStepKeyValue=@AssessMakerSolutionStepKeyValue,ItemFromID=@ItemFromID,ItemFromName=@ItemFromName,ItemUserID=@ItemUserID,RealStepID=@RealStepID,ItemRoleKey=@ItemRoleKey,ItemPower=@ItemPower,Script=@Script,ItemLiveType=@ItemImportKey,ItemBSCPower=@ItemBSCPower,Root=@Root,ItemEndTime=@ItemEndTime,MarkScript=@MarkScript,PowerScript=@PowerScript where RoleID=@RoleID and  ItemID=@ItemID and TypeID=@TypeID  and FromKey=@FromKey and AssessUser=@AssessUser and TypeTimeType=@TypeTimeType and datediff({0}, @AssessTime,AssessTime){1} and FromType=@FromType";
            }


            // The same period rule as ifExist is applied, so the update reaches exactly the rows
            // the probe counted.
            if (fact.TypeTimeType == "Y")
            {
                str = string.Format(str, "year", " =0");
            }

            if (fact.TypeTimeType == "Q")
            { str = string.Format(str, "quarter", " =0"); }

            if (fact.TypeTimeType == "YM")
            {
                str = string.Format(str, "month", " =0");
            }

            if (fact.TypeTimeType == "YMD") { str = string.Format(str, "day", " =0"); }




            SqlCommand cmd = new SqlCommand(str, cn);
            cmd.Parameters.Clear();
            // Several of these parameters, such as GenerateTime, NameKey and PartID, are bound
            // here as well, but the UPDATE statement does not refer to them.
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID); cmd.Parameters.AddWithValue("@GenerateTime", DateTime.Now); cmd.Parameters.AddWithValue("@NameKey", fact.NameKey); cmd.Parameters.AddWithValue("@FromType", fact.FromType); cmd.Parameters.AddWithValue("@TypeID", fact.TypeID); cmd.Parameters.AddWithValue("@TypeTimeType", fact.TypeTimeType); cmd.Parameters.AddWithValue("@AssessTime", fact.AssessTime); cmd.Parameters.AddWithValue("@ItemEndTime", fact.ItemEndTime); cmd.Parameters.AddWithValue("@AssessUser", fact.AssessUser); cmd.Parameters.AddWithValue("@UserName", fact.UserName); cmd.Parameters.AddWithValue("@SourceKey", fact.SourceKey); cmd.Parameters.AddWithValue("@PartID", fact.PartID); cmd.Parameters.AddWithValue("@PartName", fact.PartName); cmd.Parameters.AddWithValue("@PositionName", fact.PositionName); cmd.Parameters.AddWithValue("@Root", fact.Root); cmd.Parameters.AddWithValue("@ItemID", fact.ItemID); cmd.Parameters.AddWithValue("@ItemName", fact.ItemName); cmd.Parameters.AddWithValue("@ItemScript", fact.ItemScript);
            cmd.Parameters.AddWithValue("@FromKey", fact.FromKey ?? "");
            cmd.Parameters.AddWithValue("@ItemDataSourceName", fact.ItemDataSourceName);
            cmd.Parameters.AddWithValue("@ItemType", fact.ItemType);
            cmd.Parameters.AddWithValue("@ItemKPI", fact.ItemKPI);
            cmd.Parameters.AddWithValue("@ItemKPIUser", fact.ItemKPIUser);
            cmd.Parameters.AddWithValue("@ItemFun", fact.ItemFun);
            cmd.Parameters.AddWithValue("@ItemFunLimit", fact.ItemFunLimit);
            cmd.Parameters.AddWithValue("@ItemKill", fact.ItemKill);
            cmd.Parameters.AddWithValue("@AllKill", fact.AllKill);
            cmd.Parameters.AddWithValue("@ItemField", fact.ItemField);
            cmd.Parameters.AddWithValue("@ItemUnit", fact.ItemUnit);
            cmd.Parameters.AddWithValue("@ItemDesignFromType", fact.ItemDesignFromType);

            cmd.Parameters.AddWithValue("@ItemFromManual", fact.ItemFromManual);
            cmd.Parameters.AddWithValue("@ItemFact", fact.ItemFact);
            cmd.Parameters.AddWithValue("@ItemGoal", fact.ItemGoal);
            cmd.Parameters.AddWithValue("@ItemMark", fact.ItemMark);
            cmd.Parameters.AddWithValue("@AssessMaker", fact.AssessMaker);
            cmd.Parameters.AddWithValue("@AssessMakerPartID", fact.AssessMakerPartID);
            cmd.Parameters.AddWithValue("@AssessMakerPartName", fact.AssessMakerPartName);
            cmd.Parameters.AddWithValue("@AssessMakerPositionName", fact.AssessMakerPositionName);
            cmd.Parameters.AddWithValue("@AssessMakerOrder", fact.AssessMakerOrder);
            cmd.Parameters.AddWithValue("@AssessMakerSolutionStepKey", fact.AssessMakerSolutionStepKey);
            cmd.Parameters.AddWithValue("@AssessMakerSolutionStepKeyValue", fact.AssessMakerSolutionStepKeyValue);
            cmd.Parameters.AddWithValue("@ItemFromID", fact.ItemFromID);
            cmd.Parameters.AddWithValue("@ItemFromName", fact.ItemFromName);
            cmd.Parameters.AddWithValue("@ItemUserID", fact.ItemUserID);
            cmd.Parameters.AddWithValue("@RealStepID", fact.RealStepID);
            cmd.Parameters.AddWithValue("@ItemRoleKey", fact.ItemRoleKey);
            cmd.Parameters.AddWithValue("@ItemImportKey", fact.ItemImportKey);
            cmd.Parameters.AddWithValue("@ItemBSCPower", fact.ItemBSCPower);
            // As in Insert, an empty ItemPower becomes NULL in the row.
            if (fact.ItemPower != "") { cmd.Parameters.AddWithValue("@ItemPower", fact.ItemPower); } else { cmd.Parameters.AddWithValue("@ItemPower", System.DBNull.Value); }
            cmd.Parameters.AddWithValue("@Script", fact.Script);

            cmd.Parameters.AddWithValue("@MarkScript", fact.MarkScript);
            cmd.Parameters.AddWithValue("@PowerScript", fact.PowerScript);

            try
            {
                cmd.ExecuteNonQuery();
            }

            catch (Exception e)
            {
                // SQL errors reach the caller wrapped in a plain Exception carrying the original
                // text.
                throw new Exception(e.ToString());
            }

        }



        /// <summary>
        /// Upsert of a payroll-period status. The existence test and the update ignore FromID when
        /// it is empty.
        /// </summary>
        public void SaveStatusSingleFromSalary(string NomiRole, string Status, string TypeID, string FromID, string CheckID, string TypeTimeType, string SalaryTime)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {

                cn.Open();
                // Only the update path can store CheckID. When no row exists yet, the insert
                // writes the status without a CheckID.
                if (ifSalaryStatusExistSingle(NomiRole, cn, TypeID, FromID, TypeTimeType, SalaryTime) == true)
                {
                    UpdateStatusSingleFromSalary(NomiRole, cn, Status, TypeID, FromID, CheckID, TypeTimeType, SalaryTime);       //update		
                }
                else { InsertStatusSingleFromSalary(NomiRole, cn, Status, TypeID, FromID, TypeTimeType, SalaryTime); }

            }
        }
        /// <summary>
        /// Sets Passed on the FactPayFactBill rows of one role whose SalarySolutionKey equals
        /// TypeID and whose StartTimeFrom falls in the same calendar month as SalaryTime. It opens
        /// and disposes its own connection.
        /// </summary>
        public void SavePassSingleFromSalary(string NomiRole, string Status, string TypeID, string SalaryTime)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string str = "";
                SqlCommand cmd;
                str = "Update FactPayFactBill set Passed=@Passed where SalarySolutionKey=@SalarySolutionKey and RoleID=@RoleID and datediff({0}, @StartTimeFrom,StartTimeFrom){1} ";
                // The unit is always month here, with no TypeTimeType choice. For example, a
                // SalaryTime in month 4 selects every bill starting in month 4 of that year.
                str = string.Format(str, "month", "=0");
                cmd = new SqlCommand(str, cn);
                cmd.Parameters.AddWithValue("@SalarySolutionKey",TypeID);
                // SalaryTime is bound as the caller's text, and SQL Server converts it when
                // datediff compares it with StartTimeFrom.
                cmd.Parameters.AddWithValue("@StartTimeFrom", SalaryTime);
                cmd.Parameters.AddWithValue("@Passed", Status);
                cmd.Parameters.AddWithValue("@RoleID", NomiRole ?? "");
                cmd.ExecuteNonQuery();

            }
        }
    }






}
