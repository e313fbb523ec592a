/*
 * Serves the page's data calls for training-plan mail and for salary, dimension, cube and OA field
 * definitions; each protected method returns one string, which Page_Load writes out as the
 * response. Every protected method except GetAgentSearchTree opens its own connection from the
 * HROK connection string and hands it to a new DLLforSatisfyWeb instance through cnOKcon. On the
 * normal path it closes and disposes both before returning. Entries from GetValuesFromDB are
 * joined with "#" or serialized as JSON string arrays, and several methods rewrite '|'-addressed
 * positions of each entry through GetSubString and SetSubString before joining.
 * SendTrainingNeedMail sends mail and passes each outcome to UpdateValueFromDB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;


namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, and passes
        /// null through as null. Example: O'Brien becomes O''Brien.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one comma-separated entry per recipient, shaped name|address|outcome. Recipients
        /// come from the caller's emails as comma-separated TableID|name|address entries. When
        /// sendtype is "1", they come from the plan's database rows instead, and those rows replace
        /// whatever emails held. The same emailcc copy list goes on every message.
        /// </summary>
        protected string SendTrainingNeedMail(string sendtype, string emails, string emailcc, string backemail, string subject, string body, string planid,string FatherKey)
        {
            string result ="";
            // Mail settings are read from the DotNetNuke host settings on each call. SMTPEnableSSL
            // counts as on only when it is exactly "Y" (see the SendMail call below).
            string SMTPAuthentication = DotNetNuke.Entities.Host.HostSettings.GetHostSetting("SMTPAuthentication");
            string SMTPEnableSSL = DotNetNuke.Entities.Host.HostSettings.GetHostSetting("SMTPEnableSSL");
            string SMTPPassword = DotNetNuke.Entities.Host.HostSettings.GetHostSetting("SMTPPassword"); 
            string SMTPServer = DotNetNuke.Entities.Host.HostSettings.GetHostSetting("SMTPServer"); 
            string SMTPUsername = DotNetNuke.Entities.Host.HostSettings.GetHostSetting("SMTPUsername"); 

            // The helper receives this same connection object through cnOKcon. Its lookups and the
            // reader below therefore share one connection, which is why the reader is closed
            // before UpdateValueFromDB runs.
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();

            if (sendtype == "1")
            {
                string PackageKeyStr = "";
                // A non-empty FatherKey narrows recipients to the olapkey values returned by
                // GetChildsbyFatherID, with single quotes stripped so they enter the IN list as
                // bare values. An empty FatherKey leaves "2", the marker that drops the olapkey
                // filter from the statement.
                if ((FatherKey == "") == false)
                {
                    PackageKeyStr = DLLforSatisfyWeb.GetChildsbyFatherID("Agent", FatherKey, "").Replace("'", "");
                }
                else
                {
                    PackageKeyStr = "2";
                }
                // Only bill rows of the plan (support4 equal to planid) whose joined agent has
                // ifdel=0 and ifleaf=1 are read. Because those tests are on the left-joined table,
                // bill rows without a matching agent drop out as well. PackageKeyStr goes into the
                // text; planid goes as a parameter.
                string str_sql = "select b.tableID, a.maindemoname,a.email from trainingPlanFactBill b left join olapagentdim a on b.agentkey=a.olapkey where b.support4=@planid" 
                    + (PackageKeyStr == "2" ? "" : " and a.olapkey in (" + PackageKeyStr + ")") + " and a.ifdel=0 and a.ifleaf=1 ";
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                cmd.Connection = cnOK;
                cmd.CommandText = str_sql;
                // A null planid is sent as an empty string. AddWithValue with null leaves the
                // parameter without a value, and SQL Server then rejects the command for a missing
                // parameter.
                cmd.Parameters.AddWithValue("@planid", planid ?? "");
                System.Data.SqlClient.SqlDataReader sdr = cmd.ExecuteReader();
                // Clearing here makes the database the only recipient source when sendtype is "1",
                // whatever the caller passed.
                emails = "";

                while (sdr.Read())
                {
                    string TableID = "";
                    if (sdr.IsDBNull(0) == false) { TableID = sdr[0].ToString(); }

                    string maindemoname = "";
                    if (sdr.IsDBNull(1) == false) { maindemoname = sdr[1].ToString(); }

                    string EMAIL = "";
                    if (sdr.IsDBNull(2) == false) { EMAIL = sdr[2].ToString(); }

                    if (emails == "")
                    {
                        emails = TableID + "|" + maindemoname + "|" + EMAIL;
                    }
                    else
                    {
                        emails = emails + "," + TableID + "|" + maindemoname + "|" + EMAIL;
                    }
                }
                // The reader must be closed before UpdateValueFromDB uses the shared connection
                // below. A SqlConnection allows only one open reader at a time unless MARS is
                // enabled in the connection string.
                sdr.Close();
            }

            // An empty list leads to the single fixed message below and nothing is sent. The list
            // is empty when sendtype is not "1" and the caller sent none, or when the plan has no
            // matching rows.
            if (emails != "")
            {
                // Names and addresses must not contain ',' or '|', because both serve as
                // separators in this list.
                string[] emailList = emails.Split(char.Parse(","));
                string[] emailvalue;

                string TableID, maindemoname, email;
                string emailPattern = "^\\w+((-\\w+)|(\\.\\w+))*\\@[A-Za-z0-9]+((\\.|-)[A-Za-z0-9]+)*\\.[A-Za-z0-9]+$";
                Regex r = new Regex(emailPattern, RegexOptions.IgnoreCase);
                string sendResult;
                foreach (string eemail in emailList)
                {
                    // Each entry needs at least three '|' fields, because emailvalue[2] throws
                    // IndexOutOfRangeException on fewer. Fields after the third are ignored.
                    emailvalue = eemail.Split(char.Parse("|"));
                    TableID = emailvalue[0];
                    maindemoname = emailvalue[1];
                    email = emailvalue[2]; ;

                    if (r.Match(email).Success)
                    {
                        // Each valid address gets its own message from SMTPUsername, with high
                        // priority, HTML format and UTF-8 body encoding. Since emailcc is added to
                        // every message, each copy recipient receives one copy per valid address.
                        sendResult = DotNetNuke.Services.Mail.Mail.SendMail(SMTPUsername, email, emailcc, "", DotNetNuke.Services.Mail.MailPriority.High, subject, DotNetNuke.Services.Mail.MailFormat.Html,
                            System.Text.Encoding.UTF8, body, "", SMTPServer, SMTPAuthentication, SMTPUsername, SMTPPassword, SMTPEnableSSL == "Y");
                        if (result == "")
                        {
                            result = maindemoname + "|" + email + "|" + sendResult;
                        }
                        else
                        {
                            result = result + "," + maindemoname + "|" + email + "|" + sendResult;
                        }

                        // An empty SendMail result is taken as success. That fixed text, rather
                        // than an empty string, is what gets stored.
                        if (sendResult == "") { sendResult = "发送成功"; }
                        // The entry's first field is what identifies the row handed to
                        // UpdateValueFromDB. Caller-supplied lists must therefore carry a TableID
                        // there as well, not only database-built ones.
                        DLLforSatisfyWeb.UpdateValueFromDB("TableID", TableID, cnOK, "TrainingPlanFactBill", "Script5", sendResult, "");
                    }
                    else
                    {
                        // Addresses that fail the pattern, including empty ones, are reported but
                        // neither sent nor passed to UpdateValueFromDB.
                        if (result == "")
                        {
                            result = maindemoname + "|" + email + "|无效email地址";
                        }
                        else
                        {
                            result = result + "," + maindemoname + "|" + email + "|无效email地址";
                        }
                    }
                }
            }
            else
            {
                // The empty name and address fields keep the three-field name|address|outcome
                // shape of a normal result, so the reply splits the same way.
                result = "||当前没有选中任何email地址。";
            }

            // DisposeAll runs before the connection is closed. cnOK is the same object the helper
            // holds as cnOKcon.
            DLLforSatisfyWeb.DisposeAll();
            cnOK.Close(); cnOK.Dispose();            
            return result;
        }
        
        /// <summary>
        /// Builds its text from two SysPara Paravalue entries: the one for ParaID "45", then the
        /// one for "44", then a fixed suffix. Example: if 45 holds X and 44 holds Y, the result is
        /// "XY版 ".
        /// </summary>
        protected string GetLience(string vnum)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();
            string result = DLLforSatisfyWeb.GetValueFromDB("ParaID", "44", cnOK, "SysPara", "Paravalue", "")+"版 ";
            // Prepending rather than appending puts the "45" value first, even though it is read
            // second.
            result = DLLforSatisfyWeb.GetValueFromDB("ParaID", "45", cnOK, "SysPara", "Paravalue", "") + result;
            
            DLLforSatisfyWeb.cnOKcon.Close(); DLLforSatisfyWeb.cnOKcon.Dispose(); DLLforSatisfyWeb.DisposeAll();
            return result;
        }
        /// <summary>
        /// Wraps DLLforSatisfyWeb.getcp(vnum) in the same open, use, close and dispose connection
        /// sequence as the other methods, and returns its string unchanged.
        /// </summary>
        protected string GetCP(string vnum)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();
            string result = DLLforSatisfyWeb.getcp(vnum);
            DLLforSatisfyWeb.cnOKcon.Close(); DLLforSatisfyWeb.cnOKcon.Dispose(); DLLforSatisfyWeb.DisposeAll();
            return result;
        }

        /// <summary>
        /// Returns a JSON array of strings, one per entry that GetValuesFromDB gives for the
        /// solution's CubeSalarySolutionFact rows. Only rows with ifManageShow=1 are included,
        /// minus six fixed SQLColumnName values, with five columns requested per entry.
        /// </summary>
        protected string GetSalaryCaculTree(string Nomirole,string solutionid)
        {
            // solutionid is embedded between quotes in the filter text, so its quotes are doubled
            // first.
            solutionid = EscapeSqlLiteral(solutionid);
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();

            System.Collections.ArrayList myres = new System.Collections.ArrayList();
            myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", DLLforSatisfyWeb.cnOKcon, "SalarySolutionFactBill",
                "SalaryItemTypeFatherKey,SQLColumnName,DimDemoName,formula,ResultKPI", "SalarySolutionKey='" + solutionid + "' and ifManageShow=1 and (SQLColumnName<>'AgentKey' and SQLColumnName<>'PartName' and SQLColumnName<>'PositionName' and SQLColumnName<>'SourceKey' and SQLColumnName<>'Script' and SQLColumnName<>'SalaryReleaseKey')");

            List<string> myresList = new List<string>();
            for (int i = 0; i < myres.Count; i++)
            {
                // Only the exact forms <br> and <BR> are removed, with no space put in their
                // place; mixed case such as <Br> stays. Example: "a<br>b" becomes "ab".
                myresList.Add(myres[i].ToString().Replace("<br>","").Replace("<BR>",""));
            }
            DLLforSatisfyWeb.cnOKcon.Close();DLLforSatisfyWeb.cnOKcon.Dispose();DLLforSatisfyWeb.DisposeAll(); 
            // JavaScriptSerializer produces an array such as ["x","y"], or [] when nothing
            // matches.
            var jsonSerialiser = new System.Web.Script.Serialization.JavaScriptSerializer();
            return jsonSerialiser.Serialize(myresList);
        }
        /// <summary>
        /// Returns one role's field definitions for one display table as '#'-joined entries. Only
        /// entries whose position 2 is "1" are kept, and position 22 may be rewritten depending on
        /// jinduid and position 25. Both ids are quote-doubled because they sit inside quoted
        /// literals. An unrecognised ShowTable leaves myres empty, and the result is "".
        /// </summary>
        protected string GetCubeFactPayFactTree(string Nomirole, string solutionid, string ShowTable,string jinduid)
        {
            solutionid = EscapeSqlLiteral(solutionid);
            Nomirole = EscapeSqlLiteral(Nomirole);
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();
            string result = "";
            System.Collections.ArrayList myres = new System.Collections.ArrayList();

            // Each ShowTable value swaps in its own show flag, which appears twice in the column
            // list, and its own order column. All other columns stay in the same place, so the
            // positions checked below mean the same thing in all six branches.
            if (ShowTable == "SalaryMain")
            {
                myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", DLLforSatisfyWeb.cnOKcon, "SalarySolutionFactBill",
                    "SQLColumnName,ifManageShow,ControlNameStr,fromAttri,DimDemoName,Length,ifManageShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide,CaculTypeKey,SalaryItemTypeFatherKey,ifhidepaneShow,hidepaneShowOrder", "1=1 and  SalarySolutionKey='" + solutionid + "' and RoleID='" + Nomirole + "' order by showorder");
            }
            else if (ShowTable == "Performance")
            {
                myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", DLLforSatisfyWeb.cnOKcon, "SalarySolutionFactBill",
                    "SQLColumnName,ifRewordShow,ControlNameStr,fromAttri,DimDemoName,Length,ifRewordShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide,CaculTypeKey,SalaryItemTypeFatherKey,ifhidepaneShow,hidepaneShowOrder", "1=1 and  SalarySolutionKey='" + solutionid + "' and RoleID='" + Nomirole + "' order by RewordShowOrder");
            }
            else if (ShowTable == "Duty")
            {
                myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", DLLforSatisfyWeb.cnOKcon, "SalarySolutionFactBill",
                    "SQLColumnName,ifDutyShow,ControlNameStr,fromAttri,DimDemoName,Length,ifDutyShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide,CaculTypeKey,SalaryItemTypeFatherKey,ifhidepaneShow,hidepaneShowOrder", "1=1 and  SalarySolutionKey='" + solutionid + "' and RoleID='" + Nomirole + "' order by DutyShowOrder");
            }
            else if (ShowTable == "Insure")
            {
                myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", DLLforSatisfyWeb.cnOKcon, "SalarySolutionFactBill",
                    "SQLColumnName,ifInsureShow,ControlNameStr,fromAttri,DimDemoName,Length,ifInsureShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide,CaculTypeKey,SalaryItemTypeFatherKey,ifhidepaneShow,hidepaneShowOrder", "1=1 and  SalarySolutionKey='" + solutionid + "' and RoleID='" + Nomirole + "' order by InsureShowOrder");
            }
            else if (ShowTable == "Employee")
            {
                myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", DLLforSatisfyWeb.cnOKcon, "SalarySolutionFactBill",
                    "SQLColumnName,ifEmployeeShow,ControlNameStr,fromAttri,DimDemoName,Length,ifEmployeeShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide,CaculTypeKey,SalaryItemTypeFatherKey,ifhidepaneShow,hidepaneShowOrder", "1=1 and  SalarySolutionKey='" + solutionid + "' and RoleID='" + Nomirole + "' order by EmployeeShowOrder");
            }
            else if (ShowTable == "Bankreport")
            {
                myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", "CubeSalarySolutionFact", DLLforSatisfyWeb.cnOKcon, "SalarySolutionFactBill",
                    "SQLColumnName,ifBankreportShow,ControlNameStr,fromAttri,DimDemoName,Length,ifBankreportShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide,CaculTypeKey,SalaryItemTypeFatherKey,ifhidepaneShow,hidepaneShowOrder", "1=1 and  SalarySolutionKey='" + solutionid + "' and RoleID='" + Nomirole + "' order by BankreportShowOrder");
            }

            int i;
            for (i = 0; i < myres.Count; i++)
            {
                // Entries whose position-2 value, as read by GetSubString with the '|' separator,
                // is not exactly "1" are dropped.
                if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 2) == "1")
                {
                    // With no jinduid (empty or "0"), position 22 is set to "0" only on entries
                    // whose position 25 is "2" or "4". Any other jinduid, null included, sets
                    // position 22 to "0" on every kept entry. Example: with jinduid "7", an entry
                    // whose position 25 is "1" still has 22 rewritten.
                    if (jinduid == "" || jinduid == "0")
                    {
                        // The first kept entry starts the result and each later one is prefixed
                        // with '#', so the output never begins or ends with a separator.
                        if (result == "")
                        {
                            if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 25) == "2" || DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 25) == "4")
                            {
                                result = DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 22, "0");
                            }
                            else
                            {
                                result = myres[i].ToString();
                            }
                        }
                        else
                        {
                            if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 25) == "2" || DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 25) == "4")
                            {
                                result = result + "#" + DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 22, "0");
                            }
                            else {
                                result = result + "#" + myres[i].ToString();
                            }
                        }
                    }
                    else
                    {
                        if (result == "")
                        {
                            result = DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 22, "0");
                        }
                        else
                        {
                            result = result + "#" + DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 22, "0");
                        }
                    }
                }
            }

            // The cleanup runs only after the loop, so the helper and connection stay open while
            // GetSubString and SetSubString process the entries.
            DLLforSatisfyWeb.cnOKcon.Close();DLLforSatisfyWeb.cnOKcon.Dispose();DLLforSatisfyWeb.DisposeAll();
            return result;
        }

        /// <summary>
        /// Returns '#'-joined DimDefination entries for namekey, covering solution 0 plus the
        /// requested solutions. Only rows with ifshow=1 are included, ordered by solution id and
        /// then showorder.
        /// </summary>
        protected string GetDimSolutionTree(string Nomirole, string solutionid,string namekey,string usetype)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();
            string result = "";
            string showstr = "";
            // An empty usetype means "UseSearch", which adds the ifSearchCondition='1' filter. Any
            // other non-empty usetype returns all shown rows without it.
            if (usetype == "") { usetype = "UseSearch"; }
            if (usetype == "UseSearch") { showstr = " and ifSearchCondition='1' "; }
            

            System.Collections.ArrayList myres = new System.Collections.ArrayList();
            // A blank or spaces-only solutionid gives the list 0,1. Otherwise each comma-separated
            // id is quoted after its quotes are doubled, with 0 always first. Example: "3,5"
            // becomes 0,'3','5', and "3, 5" becomes 0,'3',' 5' because entries are not trimmed.
            if (solutionid.Replace(" ", "") == "")
            {
                solutionid = "0,1";
            }
            else {
                solutionid = "0,'" + EscapeSqlLiteral(solutionid).Replace(",", "','") + "'" ;
            }

            // namekey is passed as the value matched against NameKey, while the solution list and
            // showstr go into the literal filter text.
            myres = DLLforSatisfyWeb.GetValuesFromDB("", "NameKey", namekey, DLLforSatisfyWeb.cnOKcon, "DimDefination",
                "SQLColumnName,ifShow,ControlNameStr,FromAttri,DimDemoName,Length,ifShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide,SearchDim,SearchDim,SearchDim,SearchDim,SearchDim,ifCheckDunplicate,ETLTargetColumnName",
                "DimSolutionID in (" + solutionid + ") and ifshow=1 " + showstr + " order by DimsolutionID,showorder");
            int i;
            for (i = 0; i < myres.Count; i++)
            {
                if (result == "")
                {
                    result = myres[i].ToString();
                }
                else
                {
                    result = result + "#" + myres[i].ToString();
                }
            }
            DLLforSatisfyWeb.cnOKcon.Close();DLLforSatisfyWeb.cnOKcon.Dispose();DLLforSatisfyWeb.DisposeAll();
            return result;
            
        }

        /// <summary>
        /// Handles solution lists and usetype exactly like GetDimSolutionTree. It reads
        /// CubeDefination entries for CubeID with a shorter column list, limited to template rows.
        /// </summary>
        protected string GetCubeSolutionTree(string Nomirole, string solutionid, string CubeID, string usetype)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();
            string result = "";
            string showstr = "";
            if (usetype == "") { usetype = "UseSearch"; }
            if (usetype == "UseSearch") { showstr = " and ifSearchCondition='1' "; }


            System.Collections.ArrayList myres = new System.Collections.ArrayList();
            // As in GetDimSolutionTree, blank input falls back to solutions 0 and 1, and 0 is
            // always part of the list.
            if (solutionid.Replace(" ", "") == "")
            {
                solutionid = "0,1";
            }
            else
            {
                solutionid = "0,'" + EscapeSqlLiteral(solutionid).Replace(",", "','") + "'";
            }

            // Only template rows (isTemplate=1) are read here. GetCubeOAFactTree reads the same
            // table with isTemplate=0.
            myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", CubeID, DLLforSatisfyWeb.cnOKcon, "CubeDefination",
                "SQLColumnName,ifShow,ControlNameStr,FromAttri,DimDemoName,Length,ifShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide",
                "isTemplate=1 and DimSolutionID in (" + solutionid + ") and ifshow=1 " + showstr + " order by DimsolutionID,showorder");
            int i;
            for (i = 0; i < myres.Count; i++)
            {
                if (result == "")
                {
                    result = myres[i].ToString();
                }
                else
                {
                    result = result + "#" + myres[i].ToString();
                }
            }
            DLLforSatisfyWeb.cnOKcon.Close();DLLforSatisfyWeb.cnOKcon.Dispose();DLLforSatisfyWeb.DisposeAll();
            return result;

        }

        /// <summary>
        /// Returns the OLAPKey values of agents matching a caller-supplied SQL condition, joined
        /// with ';' in reader order. No matches give "".
        /// </summary>
        protected string GetAgentSearchTree(string Nomirole, string conditionstr)
        {
            
            // conditionstr is appended after the trailing "and ", so it must be a complete boolean
            // expression over aliases a and b. The ifLeaveKey=2 alternative lets a row through
            // even when b.ifdel is not 0.
            string headstr = "SELECT a.OLAPKey FROM OLAPagentDim as a inner join olapagentattridim as b on a.olapkey = b.olapkey WHERE "+
                "(b.ifdel=0 or ifLeaveKey=2) and ";
            string result = "";
            // This method uses a plain connection instead of the helper. The using block disposes
            // it even when the query throws, and calling Dispose again below is allowed.
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                conn.Open();
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(headstr + conditionstr, conn);
                System.Data.SqlClient.SqlDataReader sdr = cmd.ExecuteReader();

                while (sdr.Read())
                {
                    // NULL keys are skipped, and GetInt64 needs the column to be bigint because it
                    // does no conversion; other types throw InvalidCastException. Example: keys 5,
                    // NULL, 9 give "5;9".
                    if (sdr.IsDBNull(0) == false)
                        {
                            if (result == "")
                            {
                                result = sdr.GetInt64(0).ToString();
                            }
                            else
                            {
                                result = result + ";" + sdr.GetInt64(0).ToString();
                            }
                        
                        
                    }
                }
                sdr.Close();
                if (conn.State == System.Data.ConnectionState.Open) { conn.Close(); }
                conn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Returns a JSON string array of SQLColumnName values from CubeOASolutionFact for one OA
        /// solution and role, in showorder. Both ids are quote-doubled because they sit inside
        /// quoted literals.
        /// </summary>
        protected string GetCubeOAHead(string Nomirole, string solutionid)
        {
            solutionid = EscapeSqlLiteral(solutionid);
            Nomirole = EscapeSqlLiteral(Nomirole);
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();
            List<string> result = new List<string>();

            System.Collections.ArrayList myres = new System.Collections.ArrayList();
            myres = DLLforSatisfyWeb.GetValuesFromDB("", "CubeID", "CubeOASolutionFact", DLLforSatisfyWeb.cnOKcon, "OASolutionFactBill", "SQLColumnName",
                "1=1 and  OASolutionKey='" + solutionid + "' and RoleID='" + Nomirole + "' order by showorder");   
            int i;
            for (i = 0; i < myres.Count; i++)
            {
                result.Add(myres[i].ToString());
            }
            DLLforSatisfyWeb.cnOKcon.Close();DLLforSatisfyWeb.cnOKcon.Dispose();DLLforSatisfyWeb.DisposeAll();
            var jsonSerialiser = new System.Web.Script.Serialization.JavaScriptSerializer();
            return jsonSerialiser.Serialize(result);
        }
        /// <summary>
        /// Returns every shown non-template OAMainCubeDefination entry of the OA solution,
        /// '#'-joined in solution and showorder order. No entry is dropped, but some come back with
        /// position 21 set to "1" and position 22 set to "0". Which ones depends on FromTaskSub,
        /// status, CurrentOAWorkPosition, the entry's positions 21 and 28, and SolutionRoleKey.
        /// </summary>
        protected string GetCubeOAFactMainTree(string Nomirole, string solutionid, string status,string CurrentOAWorkPosition,
            string SolutionRoleKey,string FromTaskSub)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();
            string result = "";
            System.Collections.ArrayList myres = new System.Collections.ArrayList();
            // The column list comes from getDefinitionStr, so what positions 21, 22 and 28 hold
            // follows that list and not anything written in this file.
            myres = DLLforSatisfyWeb.GetValuesFromDB("", "OASolutionKey", solutionid, DLLforSatisfyWeb.cnOKcon, "OAMainCubeDefination",
                DLLforSatisfyWeb.getDefinitionStr(), "isTemplate=0 and ifShow=1 order by DimsolutionID,showorder");
            int i;
            for (i = 0; i < myres.Count; i++)
            {
                // FromTaskSub "1" takes precedence over status and work position, and rewrites
                // every entry.
                if (FromTaskSub == "1")
                {
                    if (result == "")
                    {
                        // SetSubString is nested: the inner call sets position 21 to "1" on the
                        // entry, and the outer call then sets position 22 to "0" on that result.
                        result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                    }
                    else
                    {
                        result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                    }
                }
                else if (status == "" || status == "0")
                {
                    // With status empty or "0", entries whose position 21 is not "0" always pass
                    // through unchanged. Only entries with position 21 equal to "0" are candidates
                    // for the rewrite.
                    if (CurrentOAWorkPosition == "self")
                    {
                        if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 21) == "0")
                        {
                            // In the "self" position, a candidate stays as stored only when
                            // splitContain accepts its position-28 value against SolutionRoleKey
                            // with the "?" separator. Otherwise it is rewritten.
                            if (DLLforSatisfyWeb.splitContain(SolutionRoleKey, "?", DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 28))) 
                            {
                                if (result == "")
                                {
                                    result = myres[i].ToString();
                                }
                                else
                                {
                                    result = result + "#" + myres[i].ToString();
                                }
                            }
                            else
                            {
                                if (result == "")
                                {
                                    result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                }
                                else
                                {
                                    result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                }
                            }
                        }
                        else
                        {
                            if (result == "")
                            {
                                result = myres[i].ToString();
                            }
                            else
                            {
                                result = result + "#" + myres[i].ToString();
                            }
                        }
                    }
                    else
                    {
                        if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 21) == "0")
                        {
                            // Outside "self", a position-28 value of exactly "1" forces the
                            // rewrite before SolutionRoleKey is consulted. Other values get the
                            // same splitContain test as in the "self" branch. Example: 21 = "0"
                            // and 28 = "1" is rewritten whatever SolutionRoleKey holds.
                            if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 28) == "1") 
                            {
                                if (result == "")
                                {
                                    result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                }
                                else
                                {
                                    result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                }
                            }
                            else
                            {
                                if (DLLforSatisfyWeb.splitContain(SolutionRoleKey, "?", DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 28)))
                                {
                                    if (result == "")
                                    {
                                        result = myres[i].ToString();
                                    }
                                    else
                                    {
                                        result = result + "#" + myres[i].ToString();
                                    }
                                }
                                else
                                {
                                    if (result == "")
                                    {
                                        result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                    }
                                    else
                                    {
                                        result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (result == "")
                            {
                                result = myres[i].ToString();
                            }
                            else
                            {
                                result = result + "#" + myres[i].ToString();
                            }
                        }
                    }
                }
                else
                {
                    // Any other status rewrites every entry whose position 21 is "0", regardless
                    // of role or work position, and leaves the rest as stored.
                    if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 21) == "0")
                    {
                        if (result == "")
                        {
                            result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                        }
                        else
                        {
                            result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                        }
                    }
                    else
                    {
                        if (result == "")
                        {
                            result = myres[i].ToString();
                        }
                        else
                        {
                            result = result + "#" + myres[i].ToString();
                        }
                    }
                }
            }
            DLLforSatisfyWeb.cnOKcon.Close();DLLforSatisfyWeb.cnOKcon.Dispose();DLLforSatisfyWeb.DisposeAll();
            return result;
        }
        /// <summary>
        /// Applies the same FromTaskSub, status, work-position and role rules as
        /// GetCubeOAFactMainTree, entry for entry. It reads CubeDefination entries matched by
        /// OASolutionKey instead, so a change to the rules needs to be made in both methods to keep
        /// their output in step.
        /// </summary>
        protected string GetCubeOAFactTree(string Nomirole, string solutionid, string status, string CurrentOAWorkPosition,
            string SolutionRoleKey, string FromTaskSub)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = cnOK;
            DLLforSatisfyWeb.cnOKcon.Open();
            string result = "";
            System.Collections.ArrayList myres = new System.Collections.ArrayList();
            // isTemplate=0 keeps these entries apart from the template rows that
            // GetCubeSolutionTree reads from the same table.
            myres = DLLforSatisfyWeb.GetValuesFromDB("", "OASolutionKey", solutionid, DLLforSatisfyWeb.cnOKcon, "CubeDefination",
                DLLforSatisfyWeb.getDefinitionStr(), "isTemplate=0 and ifShow=1 order by DimsolutionID,showorder");
            int i;
            for (i = 0; i < myres.Count; i++)
            {
                if (FromTaskSub == "1")
                {
                    if (result == "")
                    {
                        result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                    }
                    else
                    {
                        result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                    }
                }
                else if (status == "" || status == "0")
                {
                    if (CurrentOAWorkPosition == "self")
                    {
                        if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 21) == "0")
                        {
                            if (DLLforSatisfyWeb.splitContain(SolutionRoleKey, "?", DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 28)))
                            {
                                if (result == "")
                                {
                                    result = myres[i].ToString();
                                }
                                else
                                {
                                    result = result + "#" + myres[i].ToString();
                                }
                            }
                            else
                            {
                                if (result == "")
                                {
                                    result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                }
                                else
                                {
                                    result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                }
                            }
                        }
                        else
                        {
                            if (result == "")
                            {
                                result = myres[i].ToString();
                            }
                            else
                            {
                                result = result + "#" + myres[i].ToString();
                            }
                        }
                    }
                    else
                    {
                        if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 21) == "0")
                        {
                            if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 28) == "1")
                            {
                                if (result == "")
                                {
                                    result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                }
                                else
                                {
                                    result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                }
                            }
                            else
                            {
                                if (DLLforSatisfyWeb.splitContain(SolutionRoleKey, "?", DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 28)))
                                {
                                    if (result == "")
                                    {
                                        result = myres[i].ToString();
                                    }
                                    else
                                    {
                                        result = result + "#" + myres[i].ToString();
                                    }
                                }
                                else
                                {
                                    if (result == "")
                                    {
                                        result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                    }
                                    else
                                    {
                                        result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (result == "")
                            {
                                result = myres[i].ToString();
                            }
                            else
                            {
                                result = result + "#" + myres[i].ToString();
                            }
                        }
                    }
                }
                else
                {
                    // Example: with FromTaskSub "" and status "2", an entry with 21 = "0" comes
                    // back with 21 = "1" and 22 = "0", while one with 21 = "1" comes back as
                    // stored.
                    if (DLLforSatisfyWeb.GetSubString(myres[i].ToString(), "|", 21) == "0")
                    {
                        if (result == "")
                        {
                            result = DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                        }
                        else
                        {
                            result = result + "#" + DLLforSatisfyWeb.SetSubString(DLLforSatisfyWeb.SetSubString(myres[i].ToString(), "|", 21, "1"), "|", 22, "0");
                        }
                    }
                    else
                    {
                        if (result == "")
                        {
                            result = myres[i].ToString();
                        }
                        else
                        {
                            result = result + "#" + myres[i].ToString();
                        }
                    }
                }
            }
            DLLforSatisfyWeb.cnOKcon.Close(); DLLforSatisfyWeb.cnOKcon.Dispose(); DLLforSatisfyWeb.DisposeAll();
            return result;
        }
    }
}
