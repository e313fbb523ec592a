/*
 * Checks a login against cached agent rows and, when it passes, fills a User with that agent's
 * data. On the way it copies process-wide system parameters into static fields. Each constructor
 * asks the DLLforSatisfyWeb service which copy of the parameter table and of the agent table to
 * read. It then decrements the matching in-use counter, on the normal path and in the exception
 * path. The name or source-key constructor also rejects duplicate names and can create or update a
 * matching forum account through a DiscuzSession; the IMSI constructor binds a device identifier
 * on the first valid login, and the user-ID constructor only sets IsValid and Noexist.
 * insertforumname finds a free forum name by retrying with numeric suffixes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Web.Security;
using System.Xml;
using System.Web;
using System.Collections.Generic;
using DLLforSatisfyWeb;
using Discuz.TestConsole;
using DotNetNuke.Services.Log.EventLog;
namespace SurveyModel
{
    /// <summary>
    /// Instance fields describe one agent and are filled by the constructors. The static fields are
    /// shared by every User in the process and are copied from the system-parameter cache only
    /// while CompanyName is still empty.
    /// </summary>
    public class User
    {
        /// <summary>
        /// 公司名称
        /// </summary>
        public static string CompanyName = "";
        /// <summary>
        /// 系统的类型，有HR和BI两种
        /// </summary>
        public static string sysType = "";
        /// <summary>
        /// HR和BI系统的版本号
        /// </summary>
        public static string version = "";
        /// <summary>
        /// HR BI的版本号简写，只有数字
        /// </summary>
        public static string VersionShort = "";
        /// <summary>
        /// HR和BI系统是否连接到Discuz论坛的系统标志，1表示连接
        /// </summary>
        public static string Connecttodiscuz = "";
        /// <summary>
        /// 记录订阅信息到表Alert的此字段中，gettag为1、2或3表示的意思，详见具体报表ASPX中的心机
        /// </summary>
        public static string getstr = "";
        /// <summary>
        /// 记录订阅信息到表Alert的此字段中，puttag为1或2表示的意思，详见具体报表ASPX中的心机
        /// </summary>
        public static string putstr = "";
        /// <summary>
        /// 用在查询机中，表示是否在插值时从可以从视图中查询
        /// </summary>
        public static string goti = "";
        /// <summary>
        /// 用在查询机中，表示是否操作的视图
        /// </summary>
        public static string realgoti = "";
        /// <summary>
        /// 用在界面中，BI或HR标识
        /// </summary>
        public static string oatype = "";
        /// <summary>
        /// 用在登陆BI时，if md5判断是否使用加密后的用户的登录，与元数据中的维度成员登录密码属性的对应值有关系
        /// </summary>
        public static string usermd5 = "";
        /// <summary>
        /// 代理人主键
        /// </summary>
        public long ID = 0;
        /// <summary>
        /// 父级代理人主键
        /// </summary>
        public long FatherID = 0;
        /// <summary>
        /// 该代理人对应的岗位的主键
        /// </summary>
        public long PositionID = 0;
        /// <summary>
        /// 当前员工的入职日期
        /// </summary>
        public DateTime WorkStartTime;
        /// <summary>
        /// 当前员工任现职的日期（岗位开始时间）
        /// </summary>
        public DateTime PositionStartTime;
        /// <summary>
        /// 该代理人是否合法
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// 该代理人是否无效
        /// </summary>
        public bool Noexist;
        /// <summary>
        /// 该代理人是否与当前的imsi不对应，防止被复制到别处
        /// </summary>
        public bool Imsierror;
        /// <summary>
        /// 该代理人是否有重复
        /// </summary>
        public bool Dunplicated;
        /// <summary>
        /// 代理人的当前名称
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 该代理人的名称
        /// </summary>
        public string PartName = "";
        /// <summary>
        /// 该代理人的岗位名称
        /// </summary>
        public string PositionName = "";
        /// <summary>
        /// 员工ID[统一系统中用]
        /// </summary>
        public string SourceKey = "";
        /// <summary>
        /// Email
        /// </summary>
        public string Email = "";
        /// <summary>
        /// 手机
        /// </summary>
        public string Mobile = "";
        /// <summary>
        /// 头像
        /// </summary>
        public string photo = "";
        /// <summary>
        /// SaaS客户Key
        /// </summary>
        public string SaaSClientKey = "";
        /// <summary>
        /// SaaS客户名称
        /// </summary>
        public string SaaSClientKeyValue = "";
        /// <summary>
        /// 代理人对应的多角色的值
        /// </summary>
        public string RoleStr = "";
        /// <summary>
        /// 代理人对应的多角色的名称值
        /// </summary>
        public string RoleStrValue = "";
        /// <summary>
        /// 代理人对应的多角色值 + 岗位名称 + 代理人名称 + 代理人所在部门名称 + ID + sourcekey + 上级领导
        /// </summary>
        public string ManyValue = "";
        /// <summary>
        /// 代理人上级领导的员工ID
        /// </summary>
        public string LeaderKey = "";

        /// <summary>
        /// 存储离职员工的组织结构，用&分开的字符串，结果类似于 1000050001&1000050002&1000050003
        /// </summary>
        public string mainstr = "";
        /// <summary>
        /// 该代理人的角色id
        /// </summary>
        public string RoleID = "";
        /// <summary>
        /// 当有多个重名时用来存储的名称，结果类似于 张三#李四#刘二
        /// </summary>
        public string NomiName = "";
        /// <summary>
        /// 当id重复时用来存储多个检查到的重复的Sourcekey，结果类似于 U00000000001#U00000000002
        /// </summary>
        public string sourcekeystr = "";

        /// <summary>
        /// 代理属性Key
        /// </summary>
        private Int64 _agentAttriKey = 1;

        /// <summary>
        /// Forum account name. It is read from the agent row on a successful name or source-key
        /// login and, when still empty while forum sync is on, generated by insertforumname and
        /// written back to the agent table.
        /// </summary>
        public string forumname = "";

        /// <summary>
        /// Motto text taken from the agent row's Motto column on a successful name or source-key
        /// login; it is carried into ManyValue.
        /// </summary>
        public string motto = "";



        /// <summary>
        /// 不传IMSI检测重名情况
        /// </summary>
        public User(string RoleID,string username, string password, string sourcekey)
        {
            // Logs in by MainDemoName when sourcekey is empty, otherwise by SourceKey. IsValid,
            // Noexist and Dunplicated report the outcome, and the remaining fields are filled only
            // when IsValid ends true. verShort carries the short version number from the parameter
            // loop to the version prefix step at the end of the constructor.
            string verShort = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb service = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            // Counts matched rows in the duplicate branches; a value above 1 turns the login into
            // a duplicate after the cache counters are released.
            int num = 0;
            this.Name = username;
            this.IsValid = false;
            this.Dunplicated = false;
            // Starts as "" so that if LoadSysParaCach throws before returning, the catch block
            // matches neither "0" nor "1" and releases no counter for it; Cachingtag2 below
            // follows the same rule.
            string Cachingtag1 = "";

            DataTable dt = null;
            string Cachingtag2 = "";
            try
            {
                #region  读取系统参数表
                // The returned tag says which copy of the parameter table is in use: "0" selects
                // SysParaCach and "1" selects SysParaTempCach. The same tag later picks which
                // usage counter is decremented, so the selection and the release must stay paired.
                Cachingtag1 = service.LoadSysParaCach();
                DataTable SysParaTempCach = null;
                if (Cachingtag1 == "0")
                {
                    SysParaTempCach = DLLforSatisfyWeb.DLLforSatisfyWeb.SysParaCach;

                }
                else if (Cachingtag1 == "1")
                {
                    SysParaTempCach = DLLforSatisfyWeb.DLLforSatisfyWeb.SysParaTempCach;
                }

                // The loop only runs while CompanyName is empty. Once a row with ParaID 1 sets a
                // non-empty value, later logins skip the copy entirely. If no such row exists, or
                // its value is empty, the copy runs again on every login.
                if (User.CompanyName == "" && SysParaTempCach.Rows.Count != 0)
                {

                    string paraid = "";
                    string paravalue = "";
                    // Rows are matched on the text of ParaID; IDs other than the seven listed are
                    // ignored, and if an ID appears twice the later row's value wins.
                    for (int i = 0; i < SysParaTempCach.Rows.Count; i++)
                    {
                        paraid = SysParaTempCach.Rows[i]["ParaID"].ToString();
                        paravalue = SysParaTempCach.Rows[i]["ParaValue"].ToString();

                        if (paraid == "1")
                        {
                            User.CompanyName = paravalue;

                        }
                        else if (paraid == "21")
                        {
                            User.Connecttodiscuz = paravalue;
                        }
                        else if (paraid == "22")
                        {
                            User.usermd5 = paravalue;
                        }
                        else if (paraid == "40")
                        {
                            User.oatype = paravalue;
                        }
                        else if (paraid == "43")
                        {
                            User.sysType = paravalue;
                        }
                        else if (paraid == "44")
                        {
                            // Only the long suffix is stored here; the short number from ID 45 is
                            // prefixed at the end of the constructor. For example, a value "Pro"
                            // here and "5.2" for ID 45 end as version "5.2 Pro版 ".
                            User.version = paravalue + "版 ";
                        }
                        else if (paraid == "45")
                        {
                            verShort = paravalue;
                            User.VersionShort = verShort;
                        }
                    }

                }
                #endregion

                #region 比对登录账号和密码
                // Same tag scheme as for the parameter table: "0" selects AgentUserCach and "1"
                // selects AgentUserTempCach, and the tag decides which agent counter is released
                // later.
                Cachingtag2 = service.LoadAgentUserCach();
                if (Cachingtag2 == "0")
                {
                    dt = DLLforSatisfyWeb.DLLforSatisfyWeb.AgentUserCach;

                }
                else if (Cachingtag2 == "1")
                {
                    dt = DLLforSatisfyWeb.DLLforSatisfyWeb.AgentUserTempCach;
                }

                // Only leaf rows that are not marked deleted take part. FindRows searches on the
                // view's Sort column, so each branch sets Sort before calling it.
                DataView dv = new DataView(dt);
                dv.RowFilter = "ifLeaf=1 and ifdel=0";
                DataRowView[] drv = null;
                if (sourcekey == "")
                {
                    // Name login: sorting on MainDemoName lets FindRows return every active row
                    // with exactly this name, and the count of rows chooses between the duplicate,
                    // single-match and not-found branches.
                    dv.Sort = "MainDemoName";
                    if (Name != "")
                    {
                        drv = dv.FindRows(Name);
                        if (drv.Length > 1)
                        {
                            //当重名的人数大于1个时 则查找器sourceker
                            for (int i = 0; i <= drv.Length - 1; i++)
                            {
                                // Each same-named row raises num and adds its SourceKey to
                                // sourcekeystr, joined by commas. For example, rows with keys U1,
                                // U2 and an empty key give "U1,U2," and num 3, and the num > 1
                                // test later sets Dunplicated. SourceKey is left holding the last
                                // row's key.
                                num++;
                                if (drv[i]["SourceKey"].ToString() != "")
                                {
                                    SourceKey = drv[i]["SourceKey"].ToString();
                                }
                                else
                                {
                                    SourceKey = "";
                                }
                                if (sourcekeystr == "")
                                {
                                    sourcekeystr = SourceKey;
                                }
                                else
                                {
                                    sourcekeystr = sourcekeystr + "," + SourceKey;
                                }
                            }

                            this.IsValid = false;

                        }
                        else if (drv.Length == 1)
                        {
                            // Single match. With no stored passKey only an empty password passes,
                            // and any other password leaves IsValid false as set at the start.
                            object passKey = drv[0]["passKey"];
                            if (passKey == System.DBNull.Value)
                            {
                                if (password == "")
                                {
                                    this.IsValid = true;
                                }
                            }
                            else 
                            {
                                // With parameter 22 at "1", the typed password is first passed
                                // through service.SetPassword, then MD5-hashed by
                                // FormsAuthentication, and compared with PassMD5. A missing
                                // PassMD5 always fails. The helper yields upper-case hex and
                                // string equality is case-sensitive, so PassMD5 must be stored in
                                // upper case to match.
                                if (User.usermd5 == "1")
                                {
                                    //if-md5 如果使用md5加密的方式登录 则判断元数据中的值
                                    object PassMD5 = drv[0]["PassMD5"];
                                    if (PassMD5 == System.DBNull.Value)
                                    {
                                        //if  md5加密属性的值有空的情况
                                        this.IsValid = false;
                                    }
                                    else
                                    {
                                        //else-md5 打开的情况，判断为空或没有值时密码错误
                                        string v = service.SetPassword(password);
                                        string v5 =  FormsAuthentication.HashPasswordForStoringInConfigFile(v, "MD5"); //原密码加密后的值
                                        if (v5 == PassMD5.ToString()) //登录账户中加密后的值与元数据加密值对比
                                        {
                                            this.IsValid = true;
                                        }
                                        else
                                        {
                                            this.IsValid = false;
                                        }
                                    }
                                    //end-md5

                                }
                                else
                                {
                                    //else-md5 加密没开的情况
                                    this.IsValid = (service.GetPassword(passKey.ToString()) == password);
                                }
                            }

                        }
                        else
                        {
                            // No active row has this name. Noexist marks an unknown user, as
                            // distinct from a failed password check, which leaves Noexist false.
                            this.IsValid = false;
                            Noexist = true;
                        }
                    }
                    else
                    {
                        // An empty name with no source key is rejected without any lookup; Noexist
                        // stays false.
                        this.IsValid = false;
                    }
                }
                else
                {
                    //带sourcekey的登录方式
                    dv.Sort = "SourceKey";
                    // Source-key login. With several matching rows, num only rises to 1 here, so
                    // the final num > 1 test does not fire and Dunplicated stays false; IsValid is
                    // still false.
                    drv = dv.FindRows(sourcekey);
                    if (drv.Length > 1)
                    {
                        num++;
                        this.IsValid = false;
                    }
                    else if (drv.Length == 1)
                    {
                        // Same password rules as the name branch: no stored passKey requires an
                        // empty password, parameter 22 at "1" compares the MD5 text against
                        // PassMD5, and otherwise the GetPassword value is compared with the typed
                        // password.
                        object passKey = drv[0]["passKey"];
                        if (passKey == System.DBNull.Value)
                        {
                            if (password == "")
                            {
                                this.IsValid = true;
                            }
                        }
                        else
                        {
                            if (User.usermd5 == "1")
                            {
                                //if-md5 如果使用md5加密的方式登录 则判断元数据中的值
                                object PassMD5 = drv[0]["PassMD5"];
                                if (PassMD5 == System.DBNull.Value)
                                {
                                    //if  md5加密属性的值有空的情况
                                    this.IsValid = false;
                                }
                                else
                                {
                                    //else-md5 打开的情况，判断为空或没有值时密码错误
                                    string v = service.SetPassword(password);
                                    string v5 = FormsAuthentication.HashPasswordForStoringInConfigFile(v, "MD5"); //原密码加密后的值
                                    if (v5 == PassMD5.ToString()) //登录账户中加密后的值与元数据加密值对比
                                    {
                                        this.IsValid = true;
                                    }
                                    else
                                    {
                                        this.IsValid = false;
                                    }
                                }
                                //end-md5

                            }
                            else
                            {
                                //else-md5 加密没开的情况
                                this.IsValid = service.GetPassword(passKey.ToString()) == password;
                            }
                        }
                    }
                    else
                    {
                        // No active row carries this source key, so the login is marked as an
                        // unknown user.
                        this.IsValid = false;
                        Noexist = true;
                    }
                }

                // Data is copied only after a successful check, always from drv[0], which is the
                // single matched row in both branches. Empty cells leave a field's default, so
                // long.Parse and DateTime.Parse see only non-empty text. A non-numeric OLAPKey or
                // an unparsable StartTime still throws, and the catch below releases the counters
                // and rethrows.
                if (drv != null && IsValid == true)
                {
                    if (drv[0]["OLAPKey"].ToString() != "")
                    {
                        ID = long.Parse(drv[0]["OLAPKey"].ToString());
                    }
                    if (drv[0]["FatherKey"].ToString() != "")
                    {
                        FatherID = long.Parse(drv[0]["FatherKey"].ToString());
                    }
                    if (drv[0]["RoleStr"].ToString() != "")
                    {
                        RoleStr = drv[0]["RoleStr"].ToString();
                    }
                    if (drv[0]["RoleStrValue"].ToString() != "")
                    {
                        RoleStrValue = drv[0]["RoleStrValue"].ToString();
                    }
                    if (drv[0]["StartTime"].ToString() != "")
                    {
                        WorkStartTime = DateTime.Parse(drv[0]["StartTime"].ToString());
                    }
                    if (drv[0]["Email"].ToString() != "")
                    {
                        Email = drv[0]["Email"].ToString();
                    }
                    if (drv[0]["Mobile"].ToString() != "")
                    {
                        Mobile = drv[0]["Mobile"].ToString();
                    }
                    if (drv[0]["FatherKeyValue"].ToString() != "")
                    {
                        PartName = drv[0]["FatherKeyValue"].ToString();
                    }
                    // The attribute key is set back to 1 on every successful login, whatever the
                    // row holds.
                    _agentAttriKey = 1;
                    if (drv[0]["PositionKey"].ToString() != "")
                    {
                        PositionID = long.Parse(drv[0]["PositionKey"].ToString());
                    }
                    if (drv[0]["PositionKeyValue"].ToString() != "")
                    {
                        PositionName = drv[0]["PositionKeyValue"].ToString();
                    }


                    // SourceKey is taken from the row even in a name login, so a later session
                    // that passes it back can use the source-key branch.
                    if (drv[0]["SourceKey"].ToString() != "")
                    {
                        //防止二次登陆SourceKey丢失
                        SourceKey = drv[0]["SourceKey"].ToString();
                    }
                    else
                    {
                        SourceKey = "";
                    }
                    if (drv[0]["LeaderKey"].ToString() != "")
                    {
                        LeaderKey = drv[0]["LeaderKey"].ToString();
                    }
                    //登陆获得头像和座右铭
                    photo = drv[0]["XMLIcon"].ToString();
                    // photo and motto are copied even when empty, whereas forumname keeps its ""
                    // default unless the row has a value; an empty forumname triggers name
                    // generation in the forum sync below.
                    if (drv[0]["forumname"].ToString() != "")
                    {
                        forumname = drv[0]["forumname"].ToString();
                    }
                    motto = drv[0]["Motto"].ToString();

                    //获得SaaSClientKey
                    SaaSClientKey = drv[0]["SaaSClientKey"].ToString();
                    SaaSClientKeyValue = drv[0]["SaaSClientKeyValue"].ToString();
                    // An empty SaaSClientKey becomes "1". SaaSClientKeyValue keeps whatever the
                    // row had, possibly empty.
                    if (SaaSClientKey == "")
                    {
                        SaaSClientKey = "1";
                    }
                }
                #endregion
            }
            catch (System.Exception error)
            {
                // Releases whichever cache counters this call took, then rethrows. A tag still at
                // "" means its Load call never returned, so nothing is released for it. The new
                // exception carries the original's full text as its message, not as an
                // InnerException.
                if (Cachingtag1 == "0")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaUsedInt--;
                }
                else if (Cachingtag1 == "1")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaTempUsedInt--;
                }

                if (Cachingtag2 == "0")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserUsedInt--;
                }
                else if (Cachingtag2 == "1")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserTempUsedInt--;
                }
                // Rethrowing here skips the normal-path release below, so each counter is
                // decremented once on either path.
                throw new System.Exception(error.ToString());
            }

            // Normal-path release of the counters. It happens before the duplicate test and the
            // forum sync, and no cached row is read after this point.
            if (Cachingtag1 == "0")
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaUsedInt--;
            }
            else if (Cachingtag1 == "1")
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaTempUsedInt--;
            }

            if (Cachingtag2 == "0")
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserUsedInt--;
            }
            else if (Cachingtag2 == "1")
            {
                DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserTempUsedInt--;
            }

            // Only the name branch can push num past 1; for example, two active rows named alike
            // give num 2, which forces IsValid false and sets Dunplicated.
            if (num > 1)
            {
                this.IsValid = false;
                Dunplicated = true;

            }
            // The forum work below and the goti flag depend on a successful login. goti is static,
            // so setting it to "1" affects every later User in the process.
            if (IsValid)
            {
                //登录成功，设定全局变量goti
                goti = "1";
                #region 如果写入论坛的开关打开的话
                // Forum sync only runs when parameter 21 was "1". Its failures are written to the
                // event log and never change IsValid, so the login stands either way.
                if (Connecttodiscuz == "1")
                {
                    // A password shorter than six characters is not sent to the forum; a
                    // GENERAL_EXCEPTION entry with a DiscuzPassError property is logged instead.
                    if (password.Length < 6)
                    {
                        //不允许创建连接，写错误日志

                        EventLogController objEventLog = new EventLogController();
                        LogInfo objEventLogInfo = new LogInfo();
                        objEventLogInfo.AddProperty("DiscuzPassError", "Dicuz密码不得小于6位");
                        objEventLogInfo.LogTypeKey = "GENERAL_EXCEPTION";
                        objEventLog.AddLog(objEventLogInfo);
                    }
                    else
                    {
                        try
                        {
                            // The api_key, secret and url app settings are read on each call and
                            // are only used when no session object is stored under "DS".
                            string api_key = System.Configuration.ConfigurationManager.AppSettings["api_key"];
                            string secret = System.Configuration.ConfigurationManager.AppSettings["secret"];
                            string url = System.Configuration.ConfigurationManager.AppSettings["url"];

                            Discuz.TestConsole.DiscuzSession DS = null;
                            // A DiscuzSession stored in the web session under "DS" is reused;
                            // otherwise one is built for this call and is not stored back.
                            if (System.Web.HttpContext.Current.Session["DS"] != null)
                            {
                                DS = (Discuz.TestConsole.DiscuzSession)System.Web.HttpContext.Current.Session["DS"];
                            }
                            else
                            {
                                DS = new Discuz.TestConsole.DiscuzSession(api_key, secret, url);
                            }
                            #region 创建数据库连接
                            //如果当前forumname为空则插入forumname
                            if (forumname == "")
                            {
                                // A forum name is generated only when the agent row had none. The
                                // connection is opened and assigned to service.cnOKcon first
                                // because insertforumname does its lookup and update through
                                // service.cnOKcon; the using block disposes the connection
                                // afterwards.
                                using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
                                {
                                    service.cnOKcon = con;
                                    if (con.State != System.Data.ConnectionState.Open)
                                    {
                                        con.Open();
                                    }
                                    forumname = insertforumname(service, ID.ToString(), username, 0);
                                }

                            }

                            // getUserID returns XML text. The inner text of its second top-level
                            // node is parsed as the forum user ID, and a result of 0 leads to
                            // registering a new account. Non-numeric text or a missing node throws
                            // into the catch below and is only logged.
                            string id = DS.getUserID(forumname);
                            XmlDocument uid_xml = new XmlDocument();
                            uid_xml.LoadXml(id);

                            int uid = Convert.ToInt32(uid_xml.ChildNodes[1].InnerText);
                            if (uid == 0)
                            {
                                // Register uesr
                                string pattern = @"^\w+((-\w+)|(\.\w+))*\@[A-Za-z0-9]+((\.|-)[A-Za-z0-9]+)*\.[A-Za-z0-9]+$";
                                // An Email that does not match the pattern is replaced before
                                // registering. The current second followed by the current
                                // millisecond form the local part, so second 7 and millisecond 45
                                // give 745. The replacement is stored in this.Email, so ManyValue
                                // carries it too.
                                Regex myRagex1 = new Regex(pattern, RegexOptions.IgnoreCase);
                                if (!myRagex1.Match(this.Email).Success)
                                {
                                    this.Email = DateTime.Now.Second + DateTime.Now.Millisecond.ToString() + "@none.com";
                                }

                                // Registration uses the forum name and the typed password. The
                                // reply is only checked for the text "error_code", which is logged
                                // with the whole reply as DiscuzFail.
                                string returnStr = DS.Register(forumname, password, this.Email, true);
                                if (returnStr.Contains("error_code"))
                                {
                                    //不允许创建连接，写错误日志

                                    EventLogController objEventLog = new EventLogController();
                                    LogInfo objEventLogInfo = new LogInfo();
                                    objEventLogInfo.AddProperty("DiscuzFail", returnStr);
                                    objEventLogInfo.LogTypeKey = "GENERAL_EXCEPTION";
                                    objEventLog.AddLog(objEventLogInfo);

                                }

                            }
                            else
                            {
                                // 当discuz中含有该用户，则同步用户名和邮箱
                                string updateInfo = "{'nick_name':'" + username + "','email':'" + this.Email + "'}";
                                // An existing forum account gets its nickname set to the login
                                // name and its email set to the current Email. The update string
                                // is built by plain concatenation in single-quoted object form.
                                DS.SetUserInfo(uid, updateInfo);
                            }
                            #endregion

                        }
                        catch (Exception error)
                        {
                            //不允许创建连接，写错误日志
                            EventLogController objEventLog = new EventLogController();
                            // Any exception in the sync, including XML and parsing errors, is
                            // logged with its full text as DiscuzError and swallowed.
                            LogInfo objEventLogInfo = new LogInfo();
                            objEventLogInfo.AddProperty("DiscuzError", error.ToString());
                            objEventLogInfo.LogTypeKey = "GENERAL_EXCEPTION";
                            objEventLog.AddLog(objEventLogInfo);

                        }
                    }




                }
                #endregion

            }

            // Reached only when the lookup did not throw; on the exception path the constructor
            // leaves through the rethrow above without this call.
            service.DisposeAll("1");


            // The prefix is added only when this call ran the parameter loop and found ID 45.
            // ManyValue is then built with '#' between groups and '~' inside the person group. For
            // example, roles R, name N and position P start it as "R#N~P~", and oatype, motto and
            // the two SaaS values follow as further '#' groups.
            if (verShort != "")
            {
                User.version = verShort + " " + User.version;
            }

            //多角色以及合成的字符串
            ManyValue = RoleStrValue + "#" + Name + "~" + PositionName + "~" + PartName + "~" + FatherID + "~" + SourceKey + "~" + LeaderKey + "~" + Email + "~" + Mobile + "#" + User.oatype + "#" + motto + "#" + SaaSClientKey + "#" + SaaSClientKeyValue;

        }





      

        /// <summary>
        /// 用户自行修改密码时使用的登录方式
        /// </summary>
        public User(string username, string password,string imsi)
        {
            // Name login that binds a device IMSI. A row with no IMSI gets this one saved once its
            // password passes. A stored IMSI equal to this one goes straight to the password
            // check. A different one sets Imsierror and fails. On success only ID and Name are
            // filled.
            DLLforSatisfyWeb.DLLforSatisfyWeb service = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            // The connection is opened at the start and stays open for the whole constructor
            // because SaveSingle writes the IMSI through service.cnOKcon.
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                con.Open();
                service.cnOKcon = con;

                this.IsValid = false;
                string verShort = "";
                // Both tags start as "" so the catch block releases only the counters whose Load
                // call actually returned.
                string Cachingtag1 = "";
                string Cachingtag2 = "";
                DataTable dt = null;
                DataTable SysParaTempCach = null;
                try
                {
                    #region  读取系统参数表
                    Cachingtag1 = service.LoadSysParaCach();
                    if (Cachingtag1 == "0")
                    {
                        SysParaTempCach = DLLforSatisfyWeb.DLLforSatisfyWeb.SysParaCach;

                    }
                    else if (Cachingtag1 == "1")
                    {
                        SysParaTempCach = DLLforSatisfyWeb.DLLforSatisfyWeb.SysParaTempCach;
                    }
                    #endregion

                    #region 读取代理人表

                    Cachingtag2 = service.LoadAgentUserCach();
                    if (Cachingtag2 == "0")
                    {
                        dt = DLLforSatisfyWeb.DLLforSatisfyWeb.AgentUserCach;

                    }
                    else if (Cachingtag2 == "1")
                    {
                        dt = DLLforSatisfyWeb.DLLforSatisfyWeb.AgentUserTempCach;
                    }
                    #endregion
                }
                catch (System.Exception error)
                {

                    // Releases the counters taken so far and rethrows with the original
                    // exception's text as the message; the normal-path release below is then
                    // skipped.
                    if (Cachingtag1 == "0")
                    {
                        DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaUsedInt--;
                    }
                    else if (Cachingtag1 == "1")
                    {
                        DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaTempUsedInt--;
                    }

                    if (Cachingtag2 == "0")
                    {
                        DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserUsedInt--;
                    }
                    else if (Cachingtag2 == "1")
                    {
                        DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserTempUsedInt--;
                    }
                    throw new System.Exception(error.ToString());
                }

                // Normal-path release. The parameter copy and agent lookup below run on the tables
                // already selected above.
                if (Cachingtag1 == "0")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaUsedInt--;
                }
                else if (Cachingtag1 == "1")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaTempUsedInt--;
                }

                if (Cachingtag2 == "0")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserUsedInt--;
                }
                else if (Cachingtag2 == "1")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserTempUsedInt--;
                }

                // Same once-per-process copy of parameters into the static fields as in the other
                // constructors; it runs only while CompanyName is empty, and only the listed
                // ParaIDs are read.
                if (CompanyName == "" && SysParaTempCach.Rows.Count != 0)
                {

                    string paraid = "";
                    string paravalue = "";
                    for (int i = 0; i < SysParaTempCach.Rows.Count; i++)
                    {
                        paraid = SysParaTempCach.Rows[i]["ParaID"].ToString();
                        paravalue = SysParaTempCach.Rows[i]["ParaValue"].ToString();

                        if (paraid == "1")
                        {
                            CompanyName = paravalue;

                        }
                        else if (paraid == "21")
                        {
                            Connecttodiscuz = paravalue;
                        }
                        else if (paraid == "22")
                        {
                            usermd5 = paravalue;
                        }
                        else if (paraid == "40")
                        {
                            oatype = paravalue;
                        }
                        else if (paraid == "43")
                        {
                            sysType = paravalue;
                        }
                        else if (paraid == "44")
                        {
                            version = paravalue + "版 ";
                        }
                        else if (paraid == "45")
                        {
                            verShort = paravalue;
                            VersionShort = verShort;
                        }
                    }

                }
                #region 对代理人表进行操作
                DataView dv = new DataView(dt);
                // Only active leaf rows are searched, and Sort must be set to MainDemoName before
                // FindRows.
                dv.RowFilter = "ifLeaf=1 and ifdel=0";

                DataRowView[] drv = null;
                DimItem imsiItem = null;

                dv.Sort = "MainDemoName";

                // An empty username is rejected without a lookup. With several same-named rows,
                // only drv[0] is used; this constructor does not treat them as duplicates.
                if (username != "")
                {
                    drv = dv.FindRows(username);
                    if (drv.Length > 0)
                    {//判断该条数据的IMSI是否正确
                        // DBNull and empty text are handled the same way. An edit item is prepared
                        // that writes this IMSI into the IMSI property of the Agent row with this
                        // OLAPKey, and IsValid is set true so that the password check runs.
                        object ifimsiwei = drv[0]["IMSI"];
                        if (ifimsiwei == System.DBNull.Value)
                        {
                            //如果为空 则更新当前登录的imsi
                            DimItem item = new DimItem();

                            Dictionary<string, string> dic = new Dictionary<string, string>();
                            item.RoleID = "1";
                            item.ifDel = 0;
                            item.ifeditCach = "1";
                            item.DimType = "Complex";
                            item.ifTrace = "0";
                            item.FromWhere = "Dim";
                            dic["IMSI"] = imsi;
                            item.NameKey = "Agent";
                            // OLAPKey must be numeric text; long.Parse otherwise throws, and since
                            // this is outside the try block the exception reaches the caller
                            // unchanged.
                            item.OLAPKey = long.Parse(drv[0]["OLAPKey"].ToString());
                            item.fromDimPropertyValue = dic;
                            item.updateTag = "edit";

                            imsiItem = item; //密码正确后才绑定
                            IsValid = true;



                        }
                        else if (ifimsiwei.ToString() == "")
                        {
                            //如果为空 则更新当前登录的imsi
                            DimItem item = new DimItem();

                            Dictionary<string, string> dic = new Dictionary<string, string>();
                            item.RoleID = "1";
                            item.ifDel = 0;
                            item.ifeditCach = "1";
                            item.DimType = "Complex";
                            item.ifTrace = "0";
                            item.FromWhere = "Dim";
                            dic["IMSI"] = imsi;
                            item.NameKey = "Agent";
                            item.OLAPKey = long.Parse(drv[0]["OLAPKey"].ToString());
                            item.fromDimPropertyValue = dic;
                            item.updateTag = "edit";

                            imsiItem = item; //密码正确后才绑定
                            IsValid = true;

                        }
                        else if (ifimsiwei.ToString() == imsi)
                        {
                            //如果不为空，且等于本次登录的imsi 则不做处理
                            IsValid = true;

                        }
                        else
                        {
                            //如果不为空 且不等于本次登录的imsi 则设置改变量不为true,不登录并提示
                            IsValid = false;
                            // A stored IMSI that differs stops the login before the password is
                            // checked, so in this constructor Imsierror true always comes with
                            // IsValid false.
                            Imsierror = true;
                        }


                        #region 如果imsi验证正确，则比对密码
                        // The password is checked only after the IMSI step passed, using the same
                        // rules as the other constructors. These are: no stored passKey requires
                        // an empty password, parameter 22 at "1" compares the MD5 text with
                        // PassMD5, and otherwise the GetPassword value is compared with the typed
                        // password.
                        if (IsValid == true)
                        {

                            if (drv[0]["passKey"] == System.DBNull.Value)
                            {
                                if (password == "")
                                {
                                    this.IsValid = true;
                                }
                            }
                            else
                            {
                                if (User.usermd5 == "1")
                                {
                                    //if-md5 如果使用md5加密的方式登录 则判断元数据中的值
                                    object PassMD5 = drv[0]["PassMD5"];
                                    if (PassMD5 == System.DBNull.Value)
                                    {
                                        //if  md5加密属性的值有空的情况
                                        this.IsValid = false;
                                    }
                                    else
                                    {
                                        //else-md5 打开的情况，判断为空或没有值时密码错误
                                        string v = service.SetPassword(password);
                                        string v5 = FormsAuthentication.HashPasswordForStoringInConfigFile(v, "MD5"); //原密码加密后的值
                                        if (v5 == PassMD5.ToString()) //登录账户中加密后的值与元数据加密值对比
                                        {
                                            this.IsValid = true;
                                        }
                                        else
                                        {
                                            this.IsValid = false;
                                        }
                                    }
                                    //end-md5

                                }
                                else
                                {
                                    //else-md5 加密没开的情况
                                    this.IsValid = (service.GetPassword(drv[0]["passKey"].ToString()) == password);
                                }
                            }
                        }
                        #endregion
                        // The IMSI is written only when an item was prepared and the password
                        // passed, so a wrong password never binds a device. SaveSingle takes the
                        // item by ref and writes through the still-open connection.
                        if (IsValid == true && imsiItem != null)
                        {
                            new DimIteming().SaveSingle(service.cnOKcon, ref imsiItem);
                        }

                    }
                    else
                    {
                        this.IsValid = false;
                        Noexist = true;
                    }
                }
                else
                {
                    this.IsValid = false;
                }


                // A successful login fills ID from OLAPKey and replaces Name with the row's
                // MainDemoName; the other fields keep their defaults.
                if (drv != null && IsValid == true)
                {
                    if (drv[0]["OLAPKey"].ToString() != "")
                    {
                        ID = long.Parse(drv[0]["OLAPKey"].ToString());
                    }
                    if (drv[0]["MainDemoName"].ToString() != "")
                    {
                        Name = drv[0]["MainDemoName"].ToString();
                    }


                }
                #endregion




            }

            // Called after the using block, so the connection held in service.cnOKcon is already
            // disposed by then.
            service.DisposeAll("1");
        }

        /// <summary>
        /// 用户自行修改密码时使用的登录方式
        /// </summary>
        public User(string userid, string password)
        {
            // Checks a password for the agent whose OLAPKey is userid. It sets only IsValid and
            // Noexist and fills no other fields. The same counter pairing and once-per-process
            // parameter copy apply as in the other constructors.
            DLLforSatisfyWeb.DLLforSatisfyWeb service = new DLLforSatisfyWeb.DLLforSatisfyWeb();

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                con.Open();
                service.cnOKcon = con;

                this.IsValid = false;
                string verShort = "";
                string Cachingtag1 = "";
                string Cachingtag2 = "";
                DataTable dt = null;
                try
                {
                    #region  读取系统参数表
                    Cachingtag1 = service.LoadSysParaCach();
                    DataTable SysParaTempCach = null;
                    if (Cachingtag1 == "0")
                    {
                        SysParaTempCach = DLLforSatisfyWeb.DLLforSatisfyWeb.SysParaCach;

                    }
                    else if (Cachingtag1 == "1")
                    {
                        SysParaTempCach = DLLforSatisfyWeb.DLLforSatisfyWeb.SysParaTempCach;
                    }
                    #endregion

                    #region 系统参数表的OLAPKey处理
                    // Runs inside the try block here, so an exception while copying parameters is
                    // caught and the counters are released before rethrowing.
                    if (CompanyName == "" && SysParaTempCach.Rows.Count != 0)
                    {

                        string paraid = "";
                        string paravalue = "";
                        for (int i = 0; i < SysParaTempCach.Rows.Count; i++)
                        {
                            paraid = SysParaTempCach.Rows[i]["ParaID"].ToString();
                            paravalue = SysParaTempCach.Rows[i]["ParaValue"].ToString();

                            if (paraid == "1")
                            {
                                CompanyName = paravalue;

                            }
                            else if (paraid == "21")
                            {
                                Connecttodiscuz = paravalue;
                            }
                            else if (paraid == "22")
                            {
                                usermd5 = paravalue;
                            }
                            else if (paraid == "40")
                            {
                                oatype = paravalue;
                            }
                            else if (paraid == "43")
                            {
                                sysType = paravalue;
                            }
                            else if (paraid == "44")
                            {
                                version = paravalue + "版 ";
                            }
                            else if (paraid == "45")
                            {
                                verShort = paravalue;
                                VersionShort = verShort;
                            }
                        }

                    }
                    #endregion

                    #region 读取代理人表

                    Cachingtag2 = service.LoadAgentUserCach();
                    if (Cachingtag2 == "0")
                    {
                        dt = DLLforSatisfyWeb.DLLforSatisfyWeb.AgentUserCach;

                    }
                    else if (Cachingtag2 == "1")
                    {
                        dt = DLLforSatisfyWeb.DLLforSatisfyWeb.AgentUserTempCach;
                    }
                    #endregion

                    #region 对代理人表进行操作
                    DataView dv = new DataView(dt);
                    dv.RowFilter = "ifLeaf=1 and ifdel=0";

                    DataRowView[] drv = null;

                    // FindRows searches on the Sort column, so sorting on OLAPKey must come first.
                    // If more than one row matches, only drv[0] is checked.
                    dv.Sort = "OLAPKey";

                    if (userid != "")
                    {
                        drv = dv.FindRows(userid);
                        if (drv.Length > 0)
                        {
                            // Same password rules: no stored passKey requires an empty password,
                            // parameter 22 at "1" compares the MD5 text with PassMD5, and
                            // otherwise the GetPassword value must equal the typed password.
                            if (drv[0]["passKey"] == System.DBNull.Value)
                            {
                                if (password == "")
                                {
                                    this.IsValid = true;
                                }
                            }
                            else
                            {
                                if (User.usermd5 == "1")
                                {
                                    //if-md5 如果使用md5加密的方式登录 则判断元数据中的值
                                    object PassMD5 = drv[0]["PassMD5"];
                                    if (PassMD5 == System.DBNull.Value)
                                    {
                                        //if  md5加密属性的值有空的情况
                                        this.IsValid = false;
                                    }
                                    else
                                    {
                                        //else-md5 打开的情况，判断为空或没有值时密码错误
                                        string v = service.SetPassword(password);
                                        string v5 = FormsAuthentication.HashPasswordForStoringInConfigFile(v, "MD5"); //原密码加密后的值
                                        if (v5 == PassMD5.ToString()) //登录账户中加密后的值与元数据加密值对比
                                        {
                                            this.IsValid = true;
                                        }
                                        else
                                        {
                                            this.IsValid = false;
                                        }
                                    }
                                    //end-md5

                                }
                                else
                                {
                                    //else-md5 加密没开的情况
                                    this.IsValid = (service.GetPassword(drv[0]["passKey"].ToString()) == password);
                                }
                            }
                        }
                        else
                        {
                            // No active leaf row has this OLAPKey, so Noexist marks an unknown
                            // user; an empty userid is rejected below without setting Noexist.
                            this.IsValid = false;
                            Noexist = true;
                        }
                    }
                    else
                    {
                        this.IsValid = false;
                    }
                    #endregion


                }
                catch (System.Exception error)
                {

                    if (Cachingtag1 == "0")
                    {
                        DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaUsedInt--;
                    }
                    else if (Cachingtag1 == "1")
                    {
                        DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaTempUsedInt--;
                    }

                    if (Cachingtag2 == "0")
                    {
                        DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserUsedInt--;
                    }
                    else if (Cachingtag2 == "1")
                    {
                        DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserTempUsedInt--;
                    }
                    // Rethrows with the original exception's full text as the message after
                    // releasing whichever counters were taken.
                    throw new System.Exception(error.ToString());
                }

                // Normal-path release; each counter is decremented once, here or in the catch
                // block, never both.
                if (Cachingtag1 == "0")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaUsedInt--;
                }
                else if (Cachingtag1 == "1")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.sysparaTempUsedInt--;
                }

                if (Cachingtag2 == "0")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserUsedInt--;
                }
                else if (Cachingtag2 == "1")
                {
                    DLLforSatisfyWeb.DLLforSatisfyWeb.agentuserTempUsedInt--;
                }

            }

            service.DisposeAll("1");
        }
      

        /// <summary>
        /// 代理属性Key
        /// </summary>
        public Int64 AgentAttriKey
        {
            // Exposes _agentAttriKey, which starts at 1 and is set back to 1 by each successful
            // name or source-key login.
            get { return _agentAttriKey; }
            set { _agentAttriKey = value; }
        }


        /// <summary>
        /// Returns a forum name for the agent with OLAPKey userid. It tries the given name first,
        /// and if that is taken it recurses with a numeric suffix, writing the first free candidate
        /// into the agent's forumname column. Callers start with forumnamenum 0 and must have
        /// service.cnOKcon open.
        /// </summary>
        public string insertforumname(DLLforSatisfyWeb.DLLforSatisfyWeb service, string userid, string username, int forumnamenum)
        {
            string name = "";
            // An empty result from this lookup in OLAPAgentDim for the candidate name is taken to
            // mean the name is free; any other value means it is taken.
            string value = service.GetValueFromDB("forumname", username, service.cnOKcon, "OLAPAgentDim", "olapkey", "");
            if (value == "")
            {
                name = username;
                // The accepted name is written into the forumname column of the OLAPAgentDim row
                // whose OLAPKey equals userid.
                service.UpdateValueFromDB("OLAPKey", userid, service.cnOKcon, "OLAPAgentDim", "forumname", name, "");
            }
            else
            {
                // Suffixes accumulate on the candidate rather than replacing the last one. For
                // example, "zhang" taken leads to "zhang1"; if that is also taken, the counter
                // becomes 2 and the next try is "zhang12". Recursion ends only when a free
                // candidate is found.
                forumnamenum++;
                name = insertforumname(service, userid, username + forumnamenum.ToString(), forumnamenum);
            }
            return name;

        }
    }
}
