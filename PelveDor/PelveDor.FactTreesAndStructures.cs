/*
 * Builds the strings this page sends back for cube definitions, dimension name mappings, alerts,
 * ancestor checks, free-text searches, person details and dimension trees. Each method opens its
 * own connection from the HROK connection string and closes it before returning. Some methods
 * attach that connection to a new DLLforSatisfyWeb helper, query through it, and then close the
 * connection, dispose it and call DisposeAll. The others run parameterized SqlCommand queries and
 * read the rows with a SqlDataReader. Results come back as helper rows joined by '#', as JSON
 * arrays serialized with JavaScriptSerializer, or as XML <rows> documents of <cell> elements.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using DLLforSatisfyWeb;
using System.Text;
using System.Web.Script.Serialization;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// 得到组织结构的json树
        /// </summary>
        protected string GetCubeOAFactPrintTree(string Nomirole, string solutionid, string status, string CurrentOAWorkPosition, string SolutionRoleKey, string ifUseOAMainTable)
        {
            // The helper only receives the connection through cnOKcon, so it must be assigned and
            // opened before GetValuesFromDB runs. Every exit path below has to end with the Close,
            // Dispose and DisposeAll sequence.
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLweb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLweb.cnOKcon = cn;
            DLLweb.cnOKcon.Open(); 

            string retrunstr = "";
            ArrayList valarray = new ArrayList();

            string TableUse = "";
            // Only the exact string "1" selects the OA main table. Any other value, including
            // empty or null, falls back to CubeDefination.
            if (ifUseOAMainTable == "1")
            {
                TableUse = "OAMainCubeDefination";
            }
            else
            {
                TableUse = "CubeDefination";
            }
            // Matches rows whose OASolutionKey equals solutionid and keeps only non-template rows
            // with ifShow=1. The extra condition also carries the ORDER BY clause, so the rows
            // arrive sorted by DimsolutionID and then showorder, and the joined result keeps that
            // order. The column list comes from getDefinitionStr.
            valarray = DLLweb.GetValuesFromDB("", "OASolutionKey", solutionid, DLLweb.cnOKcon, TableUse, DLLweb.getDefinitionStr(), "isTemplate=0 and ifShow=1 order by DimsolutionID,showorder");

            for (int i = 0; i < valarray.Count; i++)
            {
                // A row is kept only when GetSubString returns "1" for position 2 of its
                // '|'-separated text. Other rows are skipped entirely and add no separator.
                if (DLLweb.GetSubString(valarray[i].ToString(), "|", 2) == "1")
                {
                    // An empty accumulator marks the first kept row. Only later rows get the '#'
                    // prefix, so the result never starts or ends with '#'.
                    if (retrunstr == "")
                    {
                        // Position 9 (DimIcon) is rewritten as the opposite of position 33. If
                        // position 33 is "1", DimIcon becomes "0"; any other value, even empty,
                        // gives "1". Example: kept rows A with position 33 = "1" and C with
                        // position 33 = "0" produce A-with-DimIcon-0, then '#', then
                        // C-with-DimIcon-1.
                        if (DLLweb.GetSubString(valarray[i].ToString(), "|", 33) == "1")
                        {
                            retrunstr = DLLweb.SetSubString(valarray[i].ToString(), "|", 9, "0");    //DimIcon
                        }
                        else
                        {
                            retrunstr = DLLweb.SetSubString(valarray[i].ToString(), "|", 9, "1");    //DimIcon
                        }
                    }
                    else
                    {
                        if (DLLweb.GetSubString(valarray[i].ToString(), "|", 33) == "1")
                        {
                            retrunstr = retrunstr + "#" + DLLweb.SetSubString(valarray[i].ToString(), "|", 9, "0");    //DimIcon
                        }
                        else
                        {
                            retrunstr = retrunstr + "#" + DLLweb.SetSubString(valarray[i].ToString(), "|", 9, "1");    //DimIcon
                        }
                    }
                }
            }
            // Cleanup runs only on the normal path. An exception from the query leaves this
            // sequence unreached.
            DLLweb.cnOKcon.Close();
            DLLweb.cnOKcon.Dispose();
            DLLweb.DisposeAll();

            // Returns an empty string when no row passes the position-2 check. Otherwise it
            // returns the kept rows joined by '#'.
            return retrunstr;

        }


        /// <summary>
        /// 得到事实表对应的json树
        /// </summary>
        protected string GetCubeFactTree(string Nomirole, string cubeid, string dimsolutionid, string ifUseOAMainTable)
        {
            // Same helper and connection setup as the organization tree. The helper must hold the
            // opened connection before the query below.
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLweb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLweb.cnOKcon = cn;
            DLLweb.cnOKcon.Open();

            string retrunstr = "";
            ArrayList valarray = new ArrayList();
            // Turns the comma list into the body of an SQL IN list that always includes 0. An
            // empty value gives "0,1". After EscapeSqlLiteral, a value of 3,5 becomes 0,'3','5':
            // each comma becomes quote-comma-quote and the whole list is wrapped in quotes.
            if (dimsolutionid == "")
            {
                dimsolutionid = "0,1";
            }
            else
            {
                dimsolutionid = "0,'" + EscapeSqlLiteral(dimsolutionid).Replace(",", "','") + "'";
            }

            string TableUse = "";
            if (ifUseOAMainTable == "1")
            {
                TableUse = "OAMainCubeDefination";
            }
            else
            {
                TableUse = "CubeDefination";
            }
            // Unlike the organization tree, this query keeps template rows (isTemplate=1) and
            // filters on CubeID. The DimsolutionID IN list built above is spliced in, and the
            // ORDER BY inside the condition sorts the rows by DimsolutionID and then showorder.
            valarray = DLLweb.GetValuesFromDB("", "CubeID", cubeid, DLLweb.cnOKcon, TableUse, DLLweb.getDefinitionStr(), "isTemplate=1 and DimsolutionID in (" + dimsolutionid + ") and ifshow=1 order by DimsolutionID,showorder");
            
            for (int i = 0; i < valarray.Count; i++)
            {
                // Uses the same position-2 filter as the organization tree, but kept rows are
                // appended unchanged. No DimIcon rewriting happens here.
                if (DLLweb.GetSubString(valarray[i].ToString(), "|", 2) == "1")
                {
                    if (retrunstr == "")
                    {
                        retrunstr = valarray[i].ToString();
                    }
                    else
                    {
                        retrunstr = retrunstr + "#" + valarray[i].ToString();
                    }
                }
            }
            DLLweb.cnOKcon.Close();
            DLLweb.cnOKcon.Dispose();
            DLLweb.DisposeAll();

            return retrunstr;

        }

        /// <summary>
        /// 获得维度名称转换的json列表
        /// </summary>
        /// <returns></returns>
        protected string GetDimNameTransJsonTree()
        {
            // Loads the dimension name translation rows. The query takes no arguments: RoleID is
            // fixed at "1" and only rows with IfDimNodeDelta='True' are read.
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLweb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLweb.cnOKcon = cn;
            DLLweb.cnOKcon.Open();

            List<string> retrunarray = new List<string>();
            ArrayList valarray = new ArrayList();

            // Requests eight columns, in order: TableID, FatherKey, ifLeaf, NameKey, MainDemoName,
            // DimType, TrueName and FatherNameKey. Each helper row becomes one string in the list.
            valarray = DLLweb.GetValuesFromDB("", "RoleID", "1", DLLweb.cnOKcon, "DimNameTrans", "TableID,FatherKey,ifLeaf,NameKey,MainDemoName,DimType,TrueName,FatherNameKey", "IfDimNodeDelta='True'");
            for (int i = 0; i < valarray.Count; i++)
            {
                retrunarray.Add(valarray[i].ToString());
            }
            DLLweb.cnOKcon.Close();
            DLLweb.cnOKcon.Dispose();
            DLLweb.DisposeAll();
            
            // The JSON array holds one string per row, in helper order. No matching rows gives
            // "[]".
            return new JavaScriptSerializer().Serialize(retrunarray);
        }

        /// <summary>
        /// 预警
        /// </summary>
        protected string GetAlert(string RoleID,string StartTime,string EndTime,string SearchConditionStr)
        {

            // For each work model row, runs that model's query within the given time range. It
            // reports the models that return any rows, with their hit count and an OLAPKey filter
            // expression.
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLweb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLweb.cnOKcon = cn;
            DLLweb.cnOKcon.Open();

            List<string> retrunarray = new List<string>();

            string WhereParm = "";
            // Loads every WorkModel row whose PilotType is "1". Position 3 of each row,
            // WorkModelDLL, is used further down as the query text for that model.
            System.Collections.ArrayList valarray = DLLweb.GetValuesFromDB("", "PilotType", "1", DLLweb.cnOKcon, "WorkModel", "WorkModelID,WorkModelName,WorkModelDLL", "");
            // Removing all spaces means a blank or whitespace-only condition adds no extra filter.
            // A null SearchConditionStr throws NullReferenceException here.
            if (SearchConditionStr.Replace(" ", "") != "")
            {
                DataView dv = new DataView();
                string ConditionTable = "";
                string ConditionStr = "";
                string TableUnion = "";

                // Only WhereParm is used after this call; it is filled through ref.
                // ConditionTable, ConditionStr and TableUnion are filled too but then ignored.
                DLLweb.getSearchConditionStr("Cube", "", "", null, dv, SearchConditionStr, "", "", ref WhereParm, ref ConditionTable, ref ConditionStr, ref TableUnion);
            }
            for (int i = 0; i < valarray.Count; i++)
            {
                // Positions 1, 2 and 3 of the helper row hold the model id, display name and query
                // text, matching the select list order above.
                string workmodelid = DLLweb.GetSubString(valarray[i].ToString(), "|", 1);
                string workmodelname = DLLweb.GetSubString(valarray[i].ToString(), "|", 2);
                string workmodelfunc = DLLweb.GetSubString(valarray[i].ToString(), "|", 3);
                // When a search condition exists, it is ANDed onto the end of every model's query
                // text. The stored WorkModelDLL text must therefore be able to take a trailing "
                // and ..." clause.
                if (WhereParm != "")
                {
                    workmodelfunc = workmodelfunc + " and " + WhereParm;
                }
                // Runs on the same open connection as the helper. Every returned row must have an
                // OLAPKey column, because the loop below reads it by name.
                DataTable temptable = DLLweb.GetValuefromSQL2(RoleID, workmodelfunc, cn,StartTime,EndTime);
                // Models that return no rows are left out of the result completely.
                if (temptable.Rows.Count > 0)
                {
                    string tempolapkeys="";
                    // Joins the OLAPKey values with ';'. For example, rows with keys 7 and 9 give
                    // "7;9".
                    for (int j = 0; j < temptable.Rows.Count; j++)
                    {
                        if (tempolapkeys == "")
                        { tempolapkeys = temptable.Rows[j]["OLAPKey"].ToString(); }
                        else
                        { tempolapkeys = tempolapkeys + ";" + temptable.Rows[j]["OLAPKey"].ToString(); }
                    }
                    if (tempolapkeys != "")
                    {
                        // Wraps the keys into a filter expression, so "7;9" becomes
                        // "OLAPKey!(7;9)". The check skips wrapping only when the joined text is
                        // empty, which happens when a single row has an empty OLAPKey.
                        tempolapkeys = "OLAPKey!(" + tempolapkeys + ")";
                    }
                    // Each entry reads id|count个name|filter. Model 12 named "Late" with two hits
                    // gives "12|2个Late|OLAPKey!(7;9)".
                    retrunarray.Add(workmodelid + "|" + temptable.Rows.Count.ToString() + "个" + workmodelname + "|"+tempolapkeys);
                }
            }

            
            DLLweb.cnOKcon.Close();
            DLLweb.cnOKcon.Dispose();
            DLLweb.DisposeAll();

            // Serializes the list as a JSON array of those strings. If no model returns rows, the
            // result is "[]".
            return new JavaScriptSerializer().Serialize(retrunarray);
        }


        /// <summary>
        /// 判断当前人员是否是指定角色的祖先
        /// </summary>
        /// <param name="FatherKeystr">角色ID，可以为空或者不填，比如：2，4，5</param>
        /// <returns></returns>
        protected string GetIfAnce(string RoleID,string NameKey,string FatherKeystr,string childKey)
        {
            // Returns "1" when isAnce reports NameKey as an ancestor of childKey for any of the
            // comma-separated role ids. Otherwise it returns the result of the last check.
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLweb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLweb.cnOKcon = cn;
            DLLweb.cnOKcon.Open();

            DataTable dt = new DataTable();
            // Loads the agent user table once. The view sorted on olapkey is passed to every
            // isAnce call, so the sort is set up once rather than per role.
            dt = DLLweb.LoadAgentUser( DLLweb.cnOKcon);
            DataView aaview = new DataView(dt);
            aaview.Sort = "olapkey";

            // Keeps "0" only if no check runs, which the Split below never allows.
            string retrunstr = "0";

            // An empty FatherKeystr still splits into one empty element, so isAnce runs once with
            // an empty role id. A null FatherKeystr throws NullReferenceException. The loop stops
            // at the first "1", so later roles are not checked.
            foreach (string tempstr in FatherKeystr.Split(char.Parse(",")))
            {
                retrunstr = DLLweb.isAnce(NameKey, cn,tempstr,childKey,aaview);
                if (retrunstr == "1")
                {
                    break;
                }
            }


            DLLweb.cnOKcon.Close();
            DLLweb.cnOKcon.Dispose();
            DLLweb.DisposeAll();

            // Returns "1" on the first match. Otherwise it returns whatever the last isAnce call
            // returned.
            return retrunstr;

             
        }


        /// <summary>
        /// 获得相应的表里比如AgentDim符合自由搜索条件的的数据，以相应的json树返回
        /// </summary>
        /// <param name="RoleID">代理人角色</param>
        /// <param name="TargetTable">表名（不带角色名比如AgentDim）</param>
        /// <param name="TargetColumn">自由搜索的字段</param>
        /// <param name="SearchValue">自由搜索的值</param>
        /// <param name="CubeStr">需要查询的获取字段比如OLAPKey,MainDemoName</param>
        /// <param name="ContextFilterStr">输入搜索条件（左侧树）</param>
        /// <param name="FatherKeySelectStr">输入搜索条件（右侧树）</param>
        /// <returns></returns>
        protected string GetCubeContextFreeJson(string RoleID, string TargetTable, string TargetColumn, string SearchValue, string CubeStr,string ContextFilterStr,string FatherKeySelectStr)
        {
            // Searches one table, whose name is checked through CheckIdentifier, for SearchValue
            // in TargetColumn. It limits the search to the role, optionally to agents under a
            // chosen parent, and to an extra context filter. The rows come back as a JSON array of
            // strings.
            List<string> retrunarray = new List<string>();
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLweb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLweb.cnOKcon = cn;
            DLLweb.cnOKcon.Open();
            string OLAPKeys = "";
            string filterStr = "";
            // Empty or "2" leaves OLAPKeys empty, so no agent restriction applies. Any other value
            // is expanded into a child id list by GetChildsbyFatherID, and that list is used
            // inside an IN clause.
            if (FatherKeySelectStr != "")
            {
                if (FatherKeySelectStr == "2")
                {
                    OLAPKeys = "";
                }
                else
                {
                    OLAPKeys = DLLweb.GetChildsbyFatherID("Agent", FatherKeySelectStr, "");
                }

            }
            // Doubles single quotes so RoleID can sit inside a quoted SQL literal. For example,
            // a'b becomes a''b. A null RoleID becomes an empty literal.
            string safeRoleID = (RoleID ?? "").Replace("'", "''");
            // The AgentKey clause is added only when a child list was found. If the expansion
            // returns an empty string, the search covers all agents.
            string agentStr = OLAPKeys != "" ? "AgentKey in (" + OLAPKeys + ") and " : "";//右侧树没选或选全部时不限人员
            // Combines the filter parts. ContextFilterStr goes in verbatim as an SQL fragment.
            // With child list 3,4, role 5 and an empty context, the filter is AgentKey in (3,4)
            // and RoleID='5'.
            if (ContextFilterStr != "")
            {
                filterStr = agentStr + "RoleID='" + safeRoleID + "' and " + ContextFilterStr;
 
            }
            else
            {
                filterStr = agentStr + "RoleID='" + safeRoleID + "'";

            }
            // Splits CubeStr on commas, passes each column name through CheckIdentifier and joins
            // them again for the select list. TargetTable and TargetColumn go through
            // CheckIdentifier as well.
            ArrayList retrundata = DLLweb.GetValuesFromDB("", CheckIdentifier(TargetColumn), SearchValue, DLLweb.cnOKcon, CheckIdentifier(TargetTable), string.Join(",", Array.ConvertAll(CubeStr.Split(','), CheckIdentifier)), filterStr);
            for (int i = 0; i < retrundata.Count; i++)
            {
                retrunarray.Add(retrundata[i].ToString());
            }
            DLLweb.cnOKcon.Close();
            DLLweb.cnOKcon.Dispose();
            DLLweb.DisposeAll();

            // The JSON array holds one string per helper row. If nothing matches, it is "[]".
            return new JavaScriptSerializer().Serialize(retrunarray);
        }




        /// <summary>
        /// 获得人员的详细信息
        /// </summary>
        /// <param name="RoleID">代理人角色</param>
        /// <param name="OLAPKey">代理人</param>
        /// <returns></returns>
        protected string GetChildUserSingleDimJson(string RoleID, string OLAPKey)
        {
            // Admits a person in two cases. One is when both the person row and its attribute row
            // are not deleted. The other is when the person is deleted with a LeaveResonKey other
            // than 61, ifclosekey 1 and attribute ifLeaveKey 2.
            string PrivilegeStr = " ((a.ifdel=0 and b.ifdel=0) or (a.ifdel=1 and a.LeaveResonKey<>61 and a.ifclosekey =1 and b.ifLeaveKey=2)) ";

            string SQLStr = "SELECT a.OLAPKey,a.MainDemoName,a.SexKey,a.XMLIcon,a.Birthday,a.Race,a.EarlyStartTime,a.PartyMemberKey,a.IDCard,a.RegionKey,a.IDSecu,a.MarrageKey,b.EducationKey,a.Address,a.HomeTel,a.Email,a.Mobile,a.ContactPerson,a.ContactPersonTel,b.PositionKey,b.ifBackBoneKey,b.ExeLevelKey,b.ExployTypeKey,a.SourceKey,a.PassKey,a.script,a.Others1,a.LeaveResonKey FROM OLAPAgentDim AS a LEFT OUTER JOIN OLAPAgentAttriDim AS b ON a.OLAPKey = b.OLAPKey";
            // The key and role are bound as parameters. The attribute table is joined with LEFT
            // OUTER JOIN, but PrivilegeStr tests b columns, which are NULL when no attribute row
            // exists. Such people therefore fail both branches and are not returned. Only leaf
            // rows (IfLeaf = 1) are read.
            SQLStr = SQLStr + " WHERE (a.OLAPKey =@OLAPKey) AND " + PrivilegeStr + " AND (a.IfLeaf = 1) and a.RoleID=@RoleID";

            List<string> retunarray = new List<string>();
            // Taken once before reading, so every NULL date in this response gets this same
            // timestamp.
            DateTime NowTime = DateTime.Now;

            string OLAPKeyFormat;
            string MainDemoName;
            string SexKey;
            string XMLIcon;
            string BirthdayFormat;
            string Race;
            string EarlyStartDateTimeFormat;
            string PartyMemberKeyFormat;
            string IDCard;
            string RegionKeyFormat;
            string IDSecu;
            string MarrageKeyFormat;
            string EducationKeyFormat;
            string Address;
            string HomeTel;
            string Email;
            string Mobile;
            string ContactPerson;
            string ContactPersonTel;
            string PositionKeyFormat;
            string ifBackBoneKeyFormat;
            string ExeLevelKeyFormat;
            string ExployTypeKeyFormat;
            string SourceKeyFormat;
            string PassKeyFormat;
            string scriptFormat;
            string Others1Format;
            string LeaveResonKeyFormat;
            string ReturnDetailFormat = "";

            SqlConnection cn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            // The reader, command and connection live inside this try. The finally block disposes
            // the connection even when opening or reading throws.
            try
            {
                cn.Open();
                SqlCommand myCommand = new SqlCommand(SQLStr, cn);
                // Null arguments are bound as empty strings rather than DBNull, so a null key
                // simply matches nothing.
                myCommand.Parameters.AddWithValue("@OLAPKey", OLAPKey ?? "");
                myCommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                SqlDataReader dr = myCommand.ExecuteReader();
                // Each matching row becomes one string. The reset keeps one row's text from
                // leaking into the next.
                while (dr.Read())
                {
                    ReturnDetailFormat = "";
                    // The typed getters depend on the column types. GetInt64 needs bigint columns
                    // and GetString needs character columns, and a mismatch throws
                    // InvalidCastException. The column numbers follow the SELECT list order.
                    if (!dr.IsDBNull(0))
                    {
                        OLAPKeyFormat = dr.GetInt64(0).ToString();
                    }
                    else
                    {
                        // NULL numeric keys default to "1", while NULL text fields default to "".
                        // Callers therefore cannot tell a NULL key from a stored 1.
                        OLAPKeyFormat = "1";
                    }//OLAPKey  0
                    if (!dr.IsDBNull(1))
                    {
                        MainDemoName = dr.GetString(1).ToString();
                    }
                    else
                    {
                        MainDemoName = "";
                    }//MainDemoName  1
                    if (!dr.IsDBNull(2))
                    {
                        SexKey = dr.GetString(2).ToString();
                    }
                    else
                    {
                        SexKey = "1";
                    }//SexKey  2
                    if (!dr.IsDBNull(3))
                    {
                        XMLIcon = dr.GetString(3).ToString();
                    }
                    else
                    {
                        XMLIcon = "";
                    }//XMLIcon  3
                    if (!dr.IsDBNull(4))
                    {
                        // DateTime.ToString uses the current culture's format, so the birthday
                        // text depends on the server's culture settings.
                        DateTime temptime = dr.GetDateTime(4);
                        BirthdayFormat = temptime.ToString();
                    }
                    else
                    {
                        BirthdayFormat = NowTime.ToString();
                    }//BirthdayFormat  4
                    if (!dr.IsDBNull(5))
                    {
                        Race = dr.GetString(5).ToString();
                    }
                    else
                    {
                        Race = "";
                    }//Race  5
                    if (!dr.IsDBNull(6))
                    {
                        DateTime temptime = dr.GetDateTime(6);
                        EarlyStartDateTimeFormat = temptime.ToString();
                    }
                    else
                    {
                        EarlyStartDateTimeFormat = NowTime.ToString();
                    }//EarlyStartDateTimeFormat  6
                    if (!dr.IsDBNull(7))
                    {
                        PartyMemberKeyFormat = dr.GetString(7).ToString();
                    }
                    else
                    {
                        PartyMemberKeyFormat = "";
                    }//PartyMemberKeyFormat  7
                    if (!dr.IsDBNull(8))
                    {
                        IDCard = dr.GetString(8).ToString();
                    }
                    else
                    {
                        IDCard = "";
                    }//IDCard  8
                    if (!dr.IsDBNull(9))
                    {
                        RegionKeyFormat = dr.GetInt64(9).ToString();
                    }
                    else
                    {
                        RegionKeyFormat = "1";
                    }//RegionKeyFormat  9
                    if (!dr.IsDBNull(10))
                    {
                        IDSecu = dr.GetString(10).ToString();
                    }
                    else
                    {
                        IDSecu = "";
                    }//IDSecu  10
                    if (!dr.IsDBNull(11))
                    {
                        MarrageKeyFormat = dr.GetString(11).ToString();
                    }
                    else
                    {
                        MarrageKeyFormat = "1";
                    }//MarrageKeyFormat  11
                    if (!dr.IsDBNull(12))
                    {
                        EducationKeyFormat = dr.GetInt64(12).ToString();
                    }
                    else
                    {
                        EducationKeyFormat = "1";
                    }//EducationKeyFormat  12
                    if (!dr.IsDBNull(13))
                    {
                        Address = dr.GetString(13).ToString();
                    }
                    else
                    {
                        Address = "";
                    }//Address  13
                    if (!dr.IsDBNull(14))
                    {
                        HomeTel = dr.GetString(14).ToString();
                    }
                    else
                    {
                        HomeTel = "";
                    }//HomeTel  14
                    if (!dr.IsDBNull(15))
                    {
                        Email = dr.GetString(15).ToString();
                    }
                    else
                    {
                        Email = "";
                    }//Email  15
                    if (!dr.IsDBNull(16))
                    {
                        Mobile = dr.GetString(16).ToString();
                    }
                    else
                    {
                        Mobile = "";
                    }//Mobile  16
                    if (!dr.IsDBNull(17))
                    {
                        ContactPerson = dr.GetString(17).ToString();
                    }
                    else
                    {
                        ContactPerson = "";
                    }//ContactPerson  17
                    if (!dr.IsDBNull(18))
                    {
                        ContactPersonTel = dr.GetString(18).ToString();
                    }
                    else
                    {
                        ContactPersonTel = "";
                    }//ContactPersonTel  18
                    if (!dr.IsDBNull(19))
                    {
                        PositionKeyFormat = dr.GetInt64(19).ToString();
                    }
                    else
                    {
                        PositionKeyFormat = "1";
                    }//PositionKeyFormat  19
                    if (!dr.IsDBNull(20))
                    {
                        ifBackBoneKeyFormat = dr.GetString(20).ToString();
                    }
                    else
                    {
                        ifBackBoneKeyFormat = "1";
                    }//ifBackBoneKeyFormat  20
                    if (!dr.IsDBNull(21))
                    {
                        ExeLevelKeyFormat = dr.GetInt64(21).ToString();
                    }
                    else
                    {
                        ExeLevelKeyFormat = "1";
                    }//ExeLevelKeyFormat  21
                    if (!dr.IsDBNull(22))
                    {
                        ExployTypeKeyFormat = dr.GetInt64(22).ToString();
                    }
                    else
                    {
                        ExployTypeKeyFormat = "1";
                    }//ExployTypeKeyFormat  22
                    if (!dr.IsDBNull(23))
                    {
                        SourceKeyFormat = dr.GetString(23).ToString();
                    }
                    else
                    {
                        SourceKeyFormat = "";
                    }//SourceKeyFormat  23
                    if (!dr.IsDBNull(24))
                    {
                        PassKeyFormat = dr.GetString(24).ToString();
                    }
                    else
                    {
                        PassKeyFormat = "";
                    }//PassKeyFormat  24
                    if (!dr.IsDBNull(25))
                    {
                        scriptFormat = dr.GetString(25).ToString();
                    }
                    else
                    {
                        scriptFormat = "";
                    }//scriptFormat  25
                    if (!dr.IsDBNull(26))
                    {
                        Others1Format = dr.GetString(26).ToString();
                    }
                    else
                    {
                        Others1Format = "";
                    }//Others1Format 26
                    if (!dr.IsDBNull(27))
                    {
                        LeaveResonKeyFormat = dr.GetInt64(27).ToString();
                    }
                    else
                    {
                        LeaveResonKeyFormat = "1";
                    }//LeaveResonKeyFormat

                    // Builds 28 fields separated by '|', in the same order as the SELECT list.
                    // Consumers splitting on '|' rely on this order and count.
                    ReturnDetailFormat = OLAPKeyFormat + "|" + MainDemoName + "|" + SexKey + "|" + XMLIcon + "|" + BirthdayFormat + "|" + Race + "|" + EarlyStartDateTimeFormat + "|" + PartyMemberKeyFormat + "|" + IDCard + "|" + RegionKeyFormat + "|" + IDSecu + "|" + MarrageKeyFormat + "|" + EducationKeyFormat + "|" + Address + "|" + HomeTel + "|" + Email + "|" + Mobile + "|" + ContactPerson + "|" + ContactPersonTel + "|" + PositionKeyFormat + "|" + ifBackBoneKeyFormat + "|" + ExeLevelKeyFormat + "|" + ExployTypeKeyFormat + "|" + SourceKeyFormat + "|" + PassKeyFormat + "|" + scriptFormat + "|" + Others1Format + "|" + LeaveResonKeyFormat;
                    retunarray.Add(ReturnDetailFormat);
                }
                // Normal cleanup closes the reader and then the connection. The finally block
                // disposes the connection again, which SqlConnection accepts.
                dr.Close();
                if (cn.State == ConnectionState.Open)
                {
                    cn.Close();
                }
                cn.Dispose();
            }
            finally
            {
                if (cn != null)
                {
                    cn.Dispose();
                }
            }

            // Returns a JSON array of the detail strings. If the key, role or privilege filter
            // excludes the person, the result is "[]".
            return new JavaScriptSerializer().Serialize(retunarray);

        }

        /// <summary>
        /// Appends one XML &lt;row&gt; per child node to retrunstr, depth first. Each row is
        /// followed at once by that node's own subtree, one level deeper.
        /// </summary>
        private void Reverson(string RoleID, string DimName, long node, int n_lvl, ref string retrunstr)
        {
            string Parmstr = "";
            string selectstr = "";
            // A positive node loads its non-deleted, non-leaf children, excluding OLAPKey 1. A
            // node of 0 or less loads the top rows (FatherKey = 0) with no Ifdel or Ifleaf filter.
            if (node > 0)
            {
                Parmstr = "FatherKey=" + node.ToString() + " and OLAPKey<>1 and Ifleaf=0 and Ifdel=0";
            }
            else
            {
                Parmstr = " FatherKey = 0";
            }
            string fatherstr = "";
            string IfLeafString = "";

            // The table name is built as OLAP + checked DimName + Dim. For example, DimName Agent
            // reads OLAPAgentDim. RoleID is bound as a parameter.
            selectstr = "SELECT OLAPKey, MainDemoName,FatherKey,Script FROM OLAP" + CheckIdentifier(DimName) + "Dim WHERE RoleID=@RoleID and " + Parmstr;
            // Each recursion level opens its own connection while the parent's reader stays open.
            // A tree of depth d holds d connections at the same time.
            SqlConnection cn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            try
            {
                cn.Open();
                SqlCommand myCommand = new SqlCommand(selectstr, cn);
                myCommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                SqlDataReader dr = myCommand.ExecuteReader();
                while (dr.Read())
                {
                    // Each row has eight cells, in order: OLAPKey, MainDemoName, Script,
                    // FatherKey, level, parent, and two fixed false values. NULL columns become
                    // empty cells.
                    retrunstr = retrunstr + "<row>";
                    if (!dr.IsDBNull(0))
                    {
                        retrunstr = retrunstr + "<cell>" + dr.GetInt64(0).ToString() + "</cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell></cell>";
                    }
                    if (!dr.IsDBNull(1))
                    {
                        retrunstr = retrunstr + "<cell>" + dr.GetString(1).ToString() + "</cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell></cell>";
                    }
                    // Script (column 3) is written before FatherKey (column 2), so the cell order
                    // differs from the SELECT order.
                    if (!dr.IsDBNull(3))
                    {
                        retrunstr = retrunstr + "<cell>" + dr.GetString(3).ToString() + "</cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell></cell>";
                    }
                    if (!dr.IsDBNull(2))
                    {
                        retrunstr = retrunstr + "<cell>" + dr.GetInt64(2).ToString() + "</cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell></cell>";
                    }
                    // The level is the depth argument. Top rows get the caller's starting level
                    // and each deeper call adds one.
                    retrunstr = retrunstr + "<cell>" + n_lvl.ToString() + "</cell>";
                    // FatherKey 0 and NULL are both written as the text NULL, which marks a root
                    // in the parent cell.
                    if (!dr.IsDBNull(2))
                    {
                        fatherstr = dr.GetInt64(2).ToString();
                        if (dr.GetInt64(2).ToString() == "0")
                        {
                            fatherstr = "NULL";
                        }
                    }
                    else
                    {
                        fatherstr = "NULL";
                    }//0号结点问NULL
                    retrunstr = retrunstr + "<cell>" + fatherstr + "</cell>";
                    // Every row is marked not-leaf and not-expanded, whatever its real children.
                    IfLeafString = "false";
                    retrunstr = retrunstr + "<cell>" + IfLeafString + "</cell>";
                    retrunstr = retrunstr + "<cell>false</cell>";

                    retrunstr = retrunstr + "</row>";
                    // Recurses using this row's OLAPKey as the parent. OLAPKey must not be NULL
                    // here, because GetInt64 throws on NULL even though the first cell allows an
                    // empty value.
                    Reverson(RoleID, DimName, dr.GetInt64(0), n_lvl + 1, ref retrunstr);

                }
                dr.Close();
                if (cn.State == ConnectionState.Open)
                {
                    cn.Close();
                }
                cn.Dispose();
            }
            finally
            {
                if (cn != null)
                {
                    cn.Dispose();
                }
            }
        }


        /// <summary>
        /// 得到一个维度的完整树结构(单行)
        /// </summary>
        protected string GetdimStruc(string RoleID,string DimName)
        {
            // Returns one level of a dimension tree as an XML <rows> document. The parent node and
            // its level come from the request's nodeid and n_level values.
            long node = 0;
            int n_lvl = 0;

            // Missing values default to node 0 and level 0, which loads the roots. Non-numeric
            // values make long.Parse or int.Parse throw FormatException.
            if (Request["nodeid"] != null)
            {
                node = long.Parse(Request["nodeid"]);
            }
            if (Request["n_level"] != null)
            {
                n_lvl = int.Parse(Request["n_level"]);
            }

            string retrunstr = "";
            string Parmstr = "";
            // The page, total and records counts are always 1, no matter how many rows follow.
            retrunstr = "<?xml version='1.0' encoding='utf-8'?>\n";
            retrunstr = retrunstr + "<rows>";
            retrunstr = retrunstr + "<page>1</page>";
            retrunstr = retrunstr + "<total>1</total>";
            retrunstr = retrunstr + "<records>1</records>";

            // For a request with nodeid 12 and n_level 1, the children of 12 are loaded and
            // labelled level 2. Roots (FatherKey = 0, not deleted) keep level 0 or the given
            // n_level.
            if (node > 0)
            {
                Parmstr = "FatherKey=" + node.ToString() + " and OLAPKey<>1 and Ifleaf=0 and Ifdel=0";
                n_lvl = n_lvl + 1;
            }
            else
            {
                Parmstr = " FatherKey = 0 and Ifdel=0";
            }
            string fatherstr = "";
            string IfLeafString = "";
            string selectstr;
            // Reads eight columns ordered by showorder and then MaindemoName. Unlike Reverson,
            // this method does not recurse: a later request with nodeid set to a row's OLAPKey
            // fetches that row's children.
            selectstr = "SELECT OLAPKey,MainDemoName,FatherKey,Script,FastCode,ShowOrder,TagValue,Rate FROM OLAP" + CheckIdentifier(DimName) + "Dim WHERE RoleID=@RoleID and " + Parmstr + " order by showorder,MaindemoName";

            SqlConnection cn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            try
            {
                cn.Open();
                SqlCommand myCommand = new SqlCommand(selectstr, cn);
                myCommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                SqlDataReader dr = myCommand.ExecuteReader();
                // Each row becomes twelve cells: OLAPKey, MainDemoName, Script, FatherKey,
                // FastCode, ShowOrder, TagValue, Rate, level, parent, false, false.
                while (dr.Read())
                {
                    retrunstr = retrunstr + "<row>";
                    if (!dr.IsDBNull(0))
                    {
                        retrunstr = retrunstr + "<cell>" + dr.GetInt64(0).ToString() + "</cell>";
                    }
                    else
                    {
                        // A NULL column is written as a single space rather than an empty cell.
                        retrunstr = retrunstr + "<cell> </cell>";
                    }
                    if (!dr.IsDBNull(1))
                    {
                        // Text columns are wrapped in CDATA so characters such as < or & in names
                        // do not break the XML. Numeric columns are written bare.
                        retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(1).ToString() + "]]></cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell> </cell>";
                    }
                    if (!dr.IsDBNull(3))
                    {
                        retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(3).ToString() + "]]></cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell> </cell>";
                    }
                    if (!dr.IsDBNull(2))
                    {
                        retrunstr = retrunstr + "<cell>" + dr.GetInt64(2).ToString() + "</cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell> </cell>";
                    }
                    if (!dr.IsDBNull(4))
                    {
                        retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(4).ToString() + "]]></cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell> </cell>";
                    }
                    if (!dr.IsDBNull(5))
                    {
                        // ShowOrder is read as a 32-bit int, unlike the 64-bit keys. The column
                        // must be int, or GetInt32 throws.
                        retrunstr = retrunstr + "<cell>" + dr.GetInt32(5).ToString() + "</cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell> </cell>";
                    }
                    if (!dr.IsDBNull(6))
                    {
                        retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(6).ToString() + "]]></cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell> </cell>";
                    }
                    if (!dr.IsDBNull(7))
                    {
                        retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(7).ToString() + "]]></cell>";
                    }
                    else
                    {
                        retrunstr = retrunstr + "<cell> </cell>";
                    }
                    // The level cell is the same for every row in one response, because a single
                    // call only returns siblings.
                    retrunstr = retrunstr + "<cell>" + n_lvl.ToString() + "</cell>";
                    if (!dr.IsDBNull(2))
                    {
                        fatherstr = dr.GetInt64(2).ToString();
                        if (dr.GetInt64(2).ToString() == "0")
                        {
                            fatherstr = "NULL";
                        }
                    }
                    else
                    {
                        fatherstr = "NULL";
                    }//0号结点问NULL
                    // The parent is NULL for roots (FatherKey 0 or NULL). Otherwise it is the
                    // FatherKey number, wrapped in CDATA.
                    retrunstr = retrunstr + "<cell><![CDATA[" + fatherstr + "]]></cell>";
                    IfLeafString = "false";
                    retrunstr = retrunstr + "<cell>" + IfLeafString + "</cell>";
                    retrunstr = retrunstr + "<cell>false</cell>";

                    retrunstr = retrunstr + "</row>";

                }
                dr.Close();
                if (cn.State == ConnectionState.Open)
                {
                    cn.Close();
                }
                cn.Dispose();
            }
            finally
            {
                if (cn != null)
                {
                    cn.Dispose();
                }
            }
            // The closing tag is added after the connection cleanup. If reading throws, no partial
            // document is returned.
            retrunstr = retrunstr + "</rows>";
            return retrunstr;
        }

        /// <summary>
        /// 得到代理人的树结构(这个结构可以增删改，一次操作一次批量发短信或者发邮件)
        /// </summary>
        protected string GetagentStruc(string RoleID, string DimName)
        {
            // Returns one level of the agent dimension as XML <rows>, like GetdimStruc. Each row
            // also carries department level, leader and sync columns, plus a DepartLeader summary
            // built from leaf children.
            string returnstr = "";
            string strsql = "";
            // Everything, including the nodeid and n_level parsing, runs inside this try, so any
            // failure reaches the catch below.
            try
            {
                long node = 0;
                int n_lvl = 0;

                if (Request["nodeid"] != null)
                {
                    node = long.Parse(Request["nodeid"]);
                }
                if (Request["n_level"] != null)
                {
                    n_lvl = int.Parse(Request["n_level"]);
                }

                string retrunstr = "";
                string Parmstr = "";
                retrunstr = "<?xml version='1.0' encoding='utf-8'?>\n";
                retrunstr = retrunstr + "<rows>";
                retrunstr = retrunstr + "<page>1</page>";
                retrunstr = retrunstr + "<total>1</total>";
                retrunstr = retrunstr + "<records>1</records>";

                // Uses the same one-level paging as GetdimStruc. A positive nodeid loads its
                // children and adds one to the level; otherwise the roots are loaded.
                if (node > 0)
                {
                    Parmstr = "FatherKey=" + node.ToString() + " and OLAPKey<>1 and Ifleaf=0 and Ifdel=0";
                    n_lvl = n_lvl + 1;
                }
                else
                {
                    Parmstr = " FatherKey = 0 and Ifdel=0";
                }
                string fatherstr = "";
                string IfLeafString = "";

                strsql = "";
                // Selects fourteen columns. The leader names, DepartLeader and NOTSync come after
                // the dimension's own columns, at positions 12 and 13.
                strsql = "SELECT OLAPKey, MainDemoName,FatherKey,Script,FastCode,ShowOrder,DepartLevelKey,DepartLevelKeyValue,tagvalue,Rate,DirectLeaderKey,DirectLeaderKeyValue,";
                // DepartLeader joins, with commas, the names of one non-deleted leaf child with
                // LeaderKey 2, 3 and 4. A missing one gives an empty part, for example "X,,Z". TOP
                // 1 without ORDER BY leaves the choice among several matches to the database.
                strsql = strsql + "isnull((select top 1 b.maindemoname from olapagentdim as b where b.fatherkey=a.olapkey and b.ifleaf=1 and b.ifdel=0 and b.LeaderKey=2),'') + ','+";
                strsql = strsql + "isnull((select top 1 c.maindemoname from olapagentdim as c where c.fatherkey=a.olapkey and c.ifleaf=1 and c.ifdel=0 and c.LeaderKey=3),'') + ','+ ";
                strsql = strsql + "isnull((select top 1 d.maindemoname from olapagentdim as d where d.fatherkey=a.olapkey and d.ifleaf=1 and d.ifdel=0 and d.LeaderKey=4),'') as DepartLeader, NOTSync";
                // The outer table is built from the checked DimName, while the three subqueries
                // always read olapagentdim.
                strsql = strsql + " FROM OLAP" + CheckIdentifier(DimName) + "Dim  as a where RoleID=@RoleID and " + Parmstr + " order by showorder,MaindemoName";


                SqlConnection cn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
                try
                {
                    cn.Open();
                    SqlCommand myCommand = new SqlCommand(strsql, cn);
                    myCommand.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                    SqlDataReader dr = myCommand.ExecuteReader();
                    while (dr.Read())
                    {
                        retrunstr = retrunstr + "<row>";
                        if (!dr.IsDBNull(0))
                        {
                            retrunstr = retrunstr + "<cell>" + dr.GetInt64(0).ToString() + "</cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell> </cell>";
                        }
                        if (!dr.IsDBNull(1))
                        {
                            retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(1).ToString() + "]]></cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell> </cell>";
                        }
                        if (!dr.IsDBNull(3))
                        {
                            retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(3).ToString() + "]]></cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell> </cell>";
                        }
                        if (!dr.IsDBNull(2))
                        {
                            retrunstr = retrunstr + "<cell>" + dr.GetInt64(2).ToString() + "</cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell> </cell>";
                        }
                        if (!dr.IsDBNull(4))
                        {
                            retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(4).ToString() + "]]></cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(5))
                        {
                            retrunstr = retrunstr + "<cell>" + dr.GetInt32(5).ToString() + "</cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(6))
                        {
                            // DepartLevelKey and DirectLeaderKey (column 10) are read as 64-bit
                            // ints. Their "Value" companion columns are read as text.
                            retrunstr = retrunstr + "<cell>" + dr.GetInt64(6).ToString() + "</cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(7))
                        {
                            retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(7).ToString() + "]]></cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(8))
                        {
                            retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(8).ToString() + "]]></cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(9))
                        {
                            retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(9).ToString() + "]]></cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(10))
                        {
                            retrunstr = retrunstr + "<cell>" + dr.GetInt64(10).ToString() + "</cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(11))
                        {
                            retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(11).ToString() + "]]></cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(12))
                        {
                            retrunstr = retrunstr + "<cell><![CDATA[" + dr.GetString(12).ToString() + "]]></cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }
                        if (!dr.IsDBNull(13))
                        {
                            // NOTSync is read as a 32-bit int into the last data cell, before the
                            // level and parent cells.
                            retrunstr = retrunstr + "<cell>" + dr.GetInt32(13).ToString() + "</cell>";
                        }
                        else
                        {
                            retrunstr = retrunstr + "<cell></cell>";
                        }

                        // The level, parent and two false cells follow the fourteen data cells,
                        // giving eighteen cells per row.
                        retrunstr = retrunstr + "<cell>" + n_lvl.ToString() + "</cell>";
                        if (!dr.IsDBNull(2))
                        {
                            fatherstr = dr.GetInt64(2).ToString();
                            if (dr.GetInt64(2).ToString() == "0")
                            {
                                fatherstr = "NULL";
                            }
                        }
                        else
                        {
                            fatherstr = "NULL";
                        }//0号结点问NULL
                        retrunstr = retrunstr + "<cell><![CDATA[" + fatherstr + "]]></cell>";
                        IfLeafString = "false";
                        retrunstr = retrunstr + "<cell>" + IfLeafString + "</cell>";
                        retrunstr = retrunstr + "<cell>false</cell>";

                        retrunstr = retrunstr + "</row>";

                    }
                    dr.Close();
                    if (cn.State == ConnectionState.Open)
                    {
                        cn.Close();
                    }
                    cn.Dispose();
                }
                finally
                {
                    if (cn != null)
                    {
                        cn.Dispose();
                    }
                }
                retrunstr = retrunstr + "</rows>";
                returnstr = retrunstr;
            }
            catch (Exception ex)
            {
                // Rethrows with a message of the SQL text, a '|', and the full original exception
                // text. The original is not attached as InnerException. If parsing failed before
                // strsql was set, the SQL part is empty.
                throw new Exception(strsql +"|"+ex.ToString());
            }

            // Reached only on success, returning the complete XML document.
            return returnstr;
        }


    }

}
