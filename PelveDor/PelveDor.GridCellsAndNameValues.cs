/*
 * Turns single cells of a query result into display text, and gives the page lookup helpers that
 * return JSON arrays or plain strings. getpointstr sorts each column index into one of three
 * paths: a password path, a KPI path, or a raw-value path. The KPI path is driven by configuration
 * rows in kpidt and the computations of the shared DLLforSatisfyWeb helper. The raw-value path
 * applies percentage and date formatting. Each other method opens its own connection from the
 * "HROK" connection string and runs one query directly or through the helper. List results are
 * serialized with JavaScriptSerializer. SaveNameValuesJson also clears static helper caches chosen
 * by its UpdateCach argument.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using System.Web.Script.Serialization;

using DLLforSatisfyWeb;

namespace PelveDor
{

    public partial class PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// Returns the display text for column i of the reader's current row. needsumary and
        /// sqlcolumn are filled only when the KPI path finds a matching configuration row, and stay
        /// empty otherwise. paras is cleared and refilled as a side effect, so after the call the
        /// caller holds the parameters of the KPI just computed.
        /// </summary>
        protected string getpointstr(ArrayList passid, ArrayList kpiid, Dictionary<int, baseKPIClass> kpis, DataTable kpidt, ArrayList unitid, ArrayList timeid, DataTable timedt, Dictionary<string, string> paras, int i, SqlDataReader reader, DLLforSatisfyWeb.DLLforSatisfyWeb web, string CurrentUserStr, out string needsumary, out string sqlcolumn, string mainordernum, string ordernum, string SearchTimeType, string SearchTimeStart)
        {
            string resultValue = "";
            needsumary = "";
            sqlcolumn = "";
            bool nouser = false;
            string[] parastr = null;
            // passid is checked first and kpiid second, so an index listed in both is treated as a
            // password column and never computed as a KPI.
            if (passid.Contains(i))
            {
                if (!reader.IsDBNull(i))
                {
                    // A null cell and an empty cell both give the same fixed default string. Only
                    // a non-empty value is passed to web.GetPassword.
                    if (reader[i].ToString() != "")
                        resultValue = web.GetPassword(reader[i].ToString());
                    else resultValue = "12345678";
                }
                else resultValue = "12345678";
            }
            else if (kpiid.Contains(i))
            {
                sqlcolumn = "";
                needsumary = "";
                // Finds the first kpidt row whose positionid text equals the column index, for
                // example "3" for i = 3. The break after computing stops the scan, so later rows
                // with the same positionid are ignored. If no row matches, the result stays empty.
                for (int k = 0; k < kpidt.Rows.Count; k++)
                {
                    if (kpidt.Rows[k]["positionid"].ToString() == i.ToString())
                    {
                        baseKPIClass kpi = new baseKPIClass();
                        // The Dictionary indexer throws KeyNotFoundException when kpis has no
                        // entry for i, so every index in kpiid that has a kpidt row needs a
                        // matching kpis entry.
                        kpi = kpis[i];
                        parastr = null;
                        string kpiisleaf = "";
                        string kpirankkey = "";
                        if (kpi.SQLFomula.Contains("~#"))
                        {
                            // Takes the second "~#" segment of the formula and strips line breaks.
                            // If that segment, with spaces removed, is "OK" in any case or is
                            // empty, kpiisleaf stays empty. Any other text sets it to "1". A
                            // formula without "~#" also leaves it empty. The flag is passed on to
                            // GetChildsbyFatherID.
                            kpirankkey = web.GetSubString(kpi.SQLFomula, "~#", 2).Replace("\r", "").Replace("\n", "");
                            if (kpirankkey.Replace(" ", "").ToUpper() == "OK" || kpirankkey.Replace(" ", "") == "")
                            {
                                kpiisleaf = "";
                            }
                            else kpiisleaf = "1";
                        }
                        sqlcolumn = kpidt.Rows[k]["sqlcolumn"].ToString();
                        needsumary = kpidt.Rows[k]["needsumary"].ToString();
                        // kpipara holds "~"-separated entries of the form name?mode?value. Mode
                        // "0" takes value as a literal, mode "1" reads the reader column named by
                        // value, and mode "2" takes the page's search inputs. For example,
                        // "TIMETYPE?0?ym" sets paratime to "YM".
                        string[] kpipara = kpidt.Rows[k]["kpipara"].ToString().Split(char.Parse("~"));
                        // These are the defaults when no entry overrides them. paraUser "2" works
                        // as a sentinel later, meaning no user scoping, and it makes
                        // currentUserStr "2".
                        string paratime = "Y";
                        string paraUser = "2";
                        string paraLevel = "1";
                        ArrayList searchtime = new ArrayList();
                        // paras belongs to the caller and is shared across columns. Clearing it
                        // here keeps named parameters from an earlier KPI column out of this one.
                        paras.Clear();
                        for (int kk = 0; kk < kpipara.Length; kk++)
                        {
                            // nouser is reset on every pass. It therefore ends true only when the
                            // last entry in kpipara is a USER or CURRENTUSER entry in mode "0".
                            nouser = false;
                            // Entries that reach a parastr[1] or parastr[2] access need enough "?"
                            // parts, or indexing throws IndexOutOfRangeException. MAINORDERNUM and
                            // ORDERNUM entries only need a name.
                            parastr = kpipara[kk].Split(char.Parse("?"));
                            if (parastr[0].ToUpper() == "TIMETYPE")
                            {
                                if (parastr[1].ToUpper() == "0")
                                    paratime = parastr[2].ToUpper();
                                else if (parastr[1].ToUpper() == "1")
                                {
                                    // A SQL NULL comes back as DBNull.Value, whose ToString is
                                    // empty, so paratime becomes "". A column name not in the
                                    // result set makes the reader indexer throw.
                                    object name = reader[parastr[2]];
                                    if (name != null)
                                        paratime = name.ToString().ToUpper();
                                }
                                else if (parastr[1].ToUpper() == "2")
                                {

                                    paratime = SearchTimeType.ToUpper();
                                }
                            }
                            else if (parastr[0].ToUpper() == "SEARCHTIME")
                            {
                                // ChoseTime receives the paratime set so far. A TIMETYPE entry
                                // must therefore come before SEARCHTIME in kpipara to affect it;
                                // otherwise the default "Y" is used.
                                if (parastr[1].ToUpper() == "0")
                                {
                                    // An empty literal date is skipped, while a non-empty one must
                                    // parse or DateTime.Parse throws FormatException. Each
                                    // SEARCHTIME entry passes the same searchtime list to
                                    // ChoseTime by ref.
                                    if (parastr[2] != "")
                                        web.ChoseTime(paratime, DateTime.Parse(parastr[2]), ref searchtime);
                                }
                                else if (parastr[1].ToUpper() == "1")
                                {
                                    object name = reader[parastr[2]];
                                    if (name != null && name.ToString() != "")
                                        web.ChoseTime(paratime, DateTime.Parse(name.ToString()), ref searchtime);
                                }
                                else if (parastr[1].ToUpper() == "2")
                                {
                                    // SearchTimeStart must be parseable. An empty or malformed
                                    // value throws FormatException here.
                                    web.ChoseTime(paratime, DateTime.Parse(SearchTimeStart), ref searchtime);
                                }
                            }
                            else if (parastr[0].ToUpper() == "USER" || parastr[0].ToUpper() == "CURRENTUSER")
                            {
                                // USER and CURRENTUSER are handled the same way. Only mode "0"
                                // marks the user as fixed through nouser, which later allows reuse
                                // of CurrentUserStr.
                                if (parastr[1].ToUpper() == "0")
                                {
                                    paraUser = parastr[2];
                                    nouser = true;
                                }
                                else if (parastr[1].ToUpper() == "1")
                                {
                                    object name = reader[parastr[2]];
                                    if (name != null)
                                        paraUser = name.ToString();
                                }
                            }
                            else if (parastr[0].ToUpper() == "LEVEL")
                            {
                                if (parastr[1].ToUpper() == "0")
                                    paraLevel = parastr[2];
                                else if (parastr[1].ToUpper() == "1")
                                {
                                    object name = reader[parastr[2]];
                                    if (name != null)
                                        paraLevel = name.ToString();
                                }
                            }
                            else if (parastr[0].ToUpper() == "MAINORDERNUM")
                            {

                                // The key keeps the casing written in kpipara, even though the
                                // match is case-insensitive. The value always comes from the
                                // mainordernum argument, whatever mode the entry gives.
                                paras[parastr[0]] = mainordernum;
                            }
                            else if (parastr[0].ToUpper() == "ORDERNUM")
                            {
                                paras[parastr[0]] = ordernum;
                            }
                            else if (parastr[1].ToUpper() == "0")
                            {
                                paras[parastr[0]] = parastr[2];
                            }
                            else if (parastr[1].ToUpper() == "1")
                            {
                                object name = reader[parastr[2]];
                                if (name != null)
                                    paras[parastr[0]] = name.ToString();
                            }
                        }
                        string  sqlOut = "";
                        string currentUserStr = "";
                        // Resolves the user scope passed to GetKPIValue. paraUser "2" gives "2",
                        // and paraLevel "-1" gives paraUser itself. A fixed user reuses
                        // CurrentUserStr, computing it once if it is empty. Every other case
                        // queries GetChildsbyFatherID for the "Agent" children of paraUser.
                        if (paraUser != "2")
                        {
                            if (paraLevel != "-1")
                            {
                                if (nouser)
                                {
                                    if (CurrentUserStr == "")
                                    {
                                        // CurrentUserStr is a by-value parameter, so this cached
                                        // value lasts only for the rest of this call and does not
                                        // reach the caller.
                                        CurrentUserStr = web.GetChildsbyFatherID("Agent", paraUser, kpiisleaf);
                                        currentUserStr = CurrentUserStr;
                                    }
                                    else
                                    {
                                        currentUserStr = CurrentUserStr;
                                    }

                                }
                                else
                                {
                                    currentUserStr = web.GetChildsbyFatherID("Agent", paraUser, kpiisleaf);
                                }
                            }
                            else
                                currentUserStr = paraUser;
                        }
                        else
                            currentUserStr = "2";
                        //如果没有搜相关时间，就用当天时间
                        if (searchtime.Count == 0)
                            web.ChoseTime(paratime, DateTime.Now, ref searchtime);
                        // The computed value is read back from web.FactResultDt on the shared
                        // helper, so this call must fill that table before the next lines run.
                        web.GetKPIValue(kpi, paratime, searchtime, paraUser, paraLevel, true, ref sqlOut, currentUserStr, "SUM", paras);
                        string dimvalue = "";
                        if (web.FactResultDt.Rows.Count > 0)
                        {
                            dimvalue = web.FactResultDt.Rows[0]["Value"].ToString();
                            // These marker values from the helper are shown as an empty cell
                            // rather than as text.
                            if (dimvalue == "ERROR" || dimvalue == "TimeOutBound" || dimvalue == "UserOutBound"
                                || dimvalue == "YearOutBound")
                            {
                                dimvalue = "";
                            }
                            // Numeric KPIs (DataTypeKey "1") are rounded to two decimals. When
                            // OriginalKPIUnit is "%", the value is first scaled by 100, so 0.4567
                            // becomes "45.67". Text that does not parse as a double is left
                            // unchanged.
                            if (kpi.DataTypeKey == "1" && dimvalue != "")
                            {
                                double dimvaluedouble = 0;
                                if (double.TryParse(dimvalue, out dimvaluedouble))
                                {
                                    if (kpi.OriginalKPIUnit == "%")
                                    {
                                        dimvalue = Math.Round(dimvaluedouble * 100, 2).ToString();
                                    }
                                    else
                                    {
                                        dimvalue = Math.Round(dimvaluedouble, 2).ToString();
                                    }
                                }
                            }
                            resultValue = dimvalue;
                        }
                        else
                        {
                            resultValue = "";
                        }
                        // Stops at the first matching configuration row, so one column computes at
                        // most one KPI.
                        break;

                    }

                }
            }
            else
            {
                // On the raw path, a SQL NULL gives "" because DBNull.ToString is empty.
                resultValue = reader[i].ToString();
                // Columns in unitid are treated as fractions and shown as percentages rounded to
                // two decimals; for example "0.256" becomes "25.6". Values that do not parse as
                // float are kept as read.
                if (unitid.Contains(i))
                {
                    float fraction = 0;
                    if (float.TryParse(resultValue, out fraction))
                        resultValue = Math.Round(fraction * 100, 2).ToString();
                }

                if (timeid.Contains(i))
                {
                    // The comparison is on text produced by the current culture's date format.
                    // Only that exact rendering of the 1900-01-01 minimum gets the fixed
                    // placeholder text.
                    if (resultValue == "1/1/1900 12:00:00 AM")
                    {
                        resultValue = "待定";
                    }
                    else
                    {
                        DateTime minDate = DateTime.Parse("1900-1-1");
                        DateTime temp;
                        // Only values that parse as dates on or after 1900-01-01 are reformatted,
                        // using the first timedt row for this column whose timetype is recognised.
                        // Y keeps the year, and YM adds the month without zero padding, such as
                        // "-3" for March. YMD or a blank type gives the full date. With no match,
                        // the original text stays.
                        if (DateTime.TryParse(resultValue, out temp) && temp >= minDate)
                        {
                            for (int k = 0; k < timedt.Rows.Count; k++)
                            {
                                if (timedt.Rows[k]["timeid"].ToString() == i.ToString())
                                {
                                    if (timedt.Rows[k]["timetype"].ToString() == "Y")
                                    {
                                        resultValue = temp.Year.ToString();
                                        break;
                                    }
                                    else if (timedt.Rows[k]["timetype"].ToString() == "YM")
                                    {
                                        resultValue = temp.Year.ToString() + "-" + temp.Month.ToString();
                                        break;
                                    }
                                    else if (timedt.Rows[k]["timetype"].ToString() == "YMD" || timedt.Rows[k]["timetype"].ToString().Replace(" ", "") == "")
                                    {
                                        resultValue = temp.Year.ToString() + "-" + temp.Month.ToString() + "-" + temp.Day.ToString();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return resultValue;
        }

        //树 通用
        ///所有树状图读取所有的一群子节点
        ///FatherKey:父亲主键
       protected string GetChildUserDimJson(string RoleID,string FatherKey)
        {
            // Returns the leaf, non-deleted agents under FatherKey for RoleID, joined with their
            // attribute row. Because the WHERE clause tests b.IfDel = 0, agents with no attribute
            // row are dropped even though the join is LEFT OUTER.
            string sqlStr = @"SELECT a.OLAPKey,
                                     a.MainDemoName,
                                     a.SexKey,
                                     a.XMLIcon,
                                     a.Birthday,
                                     a.Race,
                                     a.EarlyStartTime,
                                     a.PartyMemberKey,
                                     a.IDCard,
                                     a.RegionKey,
                                     a.IDSecu,
                                     a.MarrageKey,
                                     b.EducationKey,
                                     a.Address,
                                     a.HomeTel,
                                     a.Email,
                                     a.Mobile,
                                     a.ContactPerson,
                                     a.ContactPersonTel,
                                     b.PositionKey,
                                     b.ifBackBoneKey,
                                     b.ExeLevelKey,
                                     b.ExployTypeKey,
                                     a.SourceKey,
                                     a.PassKey,
                                     a.script,
                                     a.Others1,
                                     a.LeaveResonKey
                              FROM OLAPAgentDim AS a LEFT OUTER JOIN OLAPAgentAttriDim AS b ON a.OLAPKey = b.OLAPKey";

            // FatherKey and RoleID are bound as parameters. A null argument is sent as an empty
            // string.
            sqlStr = sqlStr + " WHERE (a.FatherKey = @FatherKey)" + @" AND (b.IfDel = 0) 
                              AND (a.IfDel = 0) AND (a.IfLeaf = 1) and a.RoleID = @RoleID";
            List<string> agentArray = new List<string>();
            DateTime def1 = DateTime.Now;
            string valuestr = "";
            string olapkey = "";
            string Password = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb dnew = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                SqlCommand commd = new SqlCommand(sqlStr, cn);
                commd.Parameters.AddWithValue("@FatherKey", FatherKey ?? "");
                commd.Parameters.AddWithValue("@RoleID", RoleID ?? "");
                SqlDataReader reader1 = commd.ExecuteReader();
                while (reader1.Read())
                {

                    olapkey = "";
                    // Columns are read by position, so their order must match the SELECT list
                    // (indexes 0 to 27). Each typed getter, for example GetInt64 for bigint keys,
                    // throws InvalidCastException if the column's SQL type differs. Null keys
                    // default to "1", null text to "", and null dates to def1, the time captured
                    // once before the loop.
                    long agentkey; if (!reader1.IsDBNull(0)) { agentkey = reader1.GetInt64(0); olapkey = agentkey.ToString(); } else { olapkey = "1"; }
                    string maindemoname; if (!reader1.IsDBNull(1)) { maindemoname = reader1.GetString(1).ToString(); } else { maindemoname = ""; }
                    string sex; if (!reader1.IsDBNull(2)) { sex = reader1.GetString(2).ToString(); } else { sex = "1"; }
                    string xmldata; if (!reader1.IsDBNull(3)) { xmldata = reader1.GetString(3).ToString(); } else { xmldata = ""; }
                    string dbBD; if (!reader1.IsDBNull(4)) { DateTime bd = reader1.GetDateTime(4); dbBD = bd.ToString(); } else { dbBD = def1.ToString(); }
                    string nation; if (!reader1.IsDBNull(5)) { nation = reader1.GetString(5).ToString(); } else { nation = ""; }
                    string dbEarlyStartTime; if (!reader1.IsDBNull(6)) { DateTime est = reader1.GetDateTime(6); dbEarlyStartTime = est.ToString(); } else { dbEarlyStartTime = def1.ToString(); }
                    string partymember; if (!reader1.IsDBNull(7)) { partymember = reader1.GetString(7).ToString(); } else { partymember = ""; }
                    string idcard; if (!reader1.IsDBNull(8)) { idcard = reader1.GetString(8).ToString(); } else { idcard = ""; }
                    string region; if (!reader1.IsDBNull(9)) { region = reader1.GetInt64(9).ToString(); } else { region = "1"; }
                    string idecu; if (!reader1.IsDBNull(10)) { idecu = reader1.GetString(10).ToString(); } else { idecu = ""; }
                    string marry; if (!reader1.IsDBNull(11)) { marry = reader1.GetString(11).ToString(); } else { marry = "1"; }
                    string degree; if (!reader1.IsDBNull(12)) { degree = reader1.GetInt64(12).ToString(); } else { degree = "1"; }
                    string address; if (!reader1.IsDBNull(13)) { address = reader1.GetString(13).ToString(); } else { address = ""; }
                    string hometel; if (!reader1.IsDBNull(14)) { hometel = reader1.GetString(14).ToString(); } else { hometel = ""; }
                    string email; if (!reader1.IsDBNull(15)) { email = reader1.GetString(15).ToString(); } else { email = ""; }
                    string mobile; if (!reader1.IsDBNull(16)) { mobile = reader1.GetString(16).ToString(); } else { mobile = ""; }
                    string person; if (!reader1.IsDBNull(17)) { person = reader1.GetString(17).ToString(); } else { person = ""; }
                    string pertel; if (!reader1.IsDBNull(18)) { pertel = reader1.GetString(18).ToString(); } else { pertel = ""; }
                    string position; if (!reader1.IsDBNull(19)) { position = reader1.GetInt64(19).ToString(); } else { position = "1"; }
                    string backbone; if (!reader1.IsDBNull(20)) { backbone = reader1.GetString(20).ToString(); } else { backbone = "1"; }
                    string level; if (!reader1.IsDBNull(21)) { level = reader1.GetInt64(21).ToString(); } else { level = "1"; }
                    string type; if (!reader1.IsDBNull(22)) { type = reader1.GetInt64(22).ToString(); } else { type = "1"; }
                    string source; if (!reader1.IsDBNull(23)) { source = reader1.GetString(23).ToString(); } else { source = ""; }
                    // Password is declared outside the loop, but every branch reassigns it. Each
                    // row therefore carries only its own PassKey, or "".
                    if (!reader1.IsDBNull(24))
                    {
                        if (reader1.GetString(24).ToString() != "")
                        {
                            Password = reader1.GetString(24).ToString();
                        }
                        else
                        {
                            Password = "";
                        }
                    }
                    else
                    {
                        Password = "";
                    }
                    string script; if (!reader1.IsDBNull(25)) { script = reader1.GetString(25).ToString(); } else { script = ""; }
                    string others1; if (!reader1.IsDBNull(26)) { others1 = reader1.GetString(26).ToString(); } else { others1 = ""; }
                    string leave; if (!reader1.IsDBNull(27)) { leave = reader1.GetInt64(27).ToString(); } else { leave = "1"; }

                    // Builds 28 "|"-separated fields in SELECT order, which the consumer splits by
                    // position. A field value that itself contains "|" would shift every later
                    // position.
                    valuestr = olapkey + "|" + maindemoname + "|" + sex + "|" + xmldata + "|" + dbBD + "|" + nation + "|" + dbEarlyStartTime + "|" + partymember + "|" + idcard + "|"
                        + region + "|" + idecu + "|" + marry + "|" + degree + "|" + address + "|" + hometel + "|" + email + "|" + mobile + "|" + person + "|" + pertel + "|"
                        + position + "|" + backbone + "|" + level + "|" + type + "|" + source + "|" + Password + "|" + script + "|" + others1 + "|" + leave;
                    agentArray.Add(valuestr);
                }
                // The reader is closed before the connection. The using block disposes the
                // connection again on exit, including when an exception is thrown inside it.
                reader1.Close();
                if (cn.State == ConnectionState.Open)
                {
                    cn.Close();
                }//推荐释放
                cn.Dispose();//确保连接被关闭
            }

            dnew.DisposeAll();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // The result is a JSON array of the pipe-joined strings, one per agent, or "[]" when
            // none match.
            return serializer.Serialize(agentArray);
        }
       protected string GetCubeTreeJsonTree(string SearchValue,string OASolutionKey,string CubeStr,string LastIstemplate,string ifUseOAMainTable)
       {
           List<string> SearchArray = new List<string>();
           // The helper's cnOKcon is opened here before GetValuesFromDB receives it, and it is
           // closed and disposed after the lookup.
           DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           web.cnOKcon = cn;
           web.cnOKcon.Open();
           ArrayList al = new ArrayList();
           string SearchColumns = "";
           string[] strArr;
           // CubeStr is a comma-separated list of prefix:column pairs, and only the part after
           // each colon is kept. Each column is quoted with single quotes doubled, so "A:Name"
           // gives 'Name'. A pair without a colon makes strArr[1] throw IndexOutOfRangeException.
           if (web.CountSubString(CubeStr, ",") == 0)
           {
               strArr = CubeStr.Split(char.Parse(":"));
               SearchColumns = "'" + strArr[1].Replace("'", "''") + "'";
           }
           else
           {
               // Loops one time more than the comma count that CountSubString reports, taking the
               // (i+1)-th segment with GetSubString. The result is a comma-joined list of quoted
               // column names for the IN clause.
               for (int i = 0; i < web.CountSubString(CubeStr, ",") + 1; i++)
               {
                   if (i == 0)
                   {
                       strArr = web.GetSubString(CubeStr, ",", i + 1).Split(char.Parse(":"));
                       SearchColumns = "'" + strArr[1].Replace("'", "''") + "'";
                   }
                   else
                   {
                       strArr = web.GetSubString(CubeStr, ",", (i + 1)).Split(char.Parse(":"));
                       SearchColumns = SearchColumns + ",'" + strArr[1].Replace("'", "''") + "'";
                   }

               }  
               
           }
           string cubedefination = "";
           // Only the exact string "1" selects the OA main definition table. Any other value,
           // including null, uses the ordinary one.
           if (ifUseOAMainTable == "1")
           {
               cubedefination = "OAMainCubeDefination";
           }
           else
           {
               cubedefination = "CubeDefination";
           }

           // int.Parse throws FormatException if LastIstemplate is not numeric. Rows are
           // restricted to shown definitions of this template flag and solution whose column names
           // appear in the list, and they are ordered by DimsolutionID then showorder.
           al = web.GetValuesFromDB("", "CubeID", SearchValue, web.cnOKcon, cubedefination, "SQLColumnName,ifShow,ControlNameStr,fromAttri,DimDemoName,Length,ifShow,ifMust,ifHide,Position,XMLData,DimType,Special,Unit,Prefix,DefaultValue,XMLDataType,XMLDataCondition,ContextFilterStr,SubDim,ifReadOnly,ifCellEdit,PostFix,ifDialogHide,SearchDim,SearchDim,SearchDim,SolutionRoleKey,CubeID,ifCheckDunplicate,ETLTargetColumnName",
               "isTemplate=" + int.Parse(LastIstemplate) + " and ifShow=1 and OASolutionKey='" + (OASolutionKey ?? "").Replace("'", "''") + "' and SQLColumnName in (" + SearchColumns + ") order by DimsolutionID,showorder");
           // When LastIstemplate is "0", this fixed definition row goes first in the array, ahead
           // of the queried rows, in the same pipe layout.
           string tempstr = "FullOrderNum|1|1|0|单据号|2|1|0|0|0,0||||||||||||||0|||||||";
           if (LastIstemplate == "0") { SearchArray.Add(tempstr); }
           for (int i = 0; i < al.Count; i++)
               SearchArray.Add(al[i].ToString());
           web.cnOKcon.Close();
           web.cnOKcon.Dispose();
           web.DisposeAll();
           JavaScriptSerializer serializer = new JavaScriptSerializer();
           return serializer.Serialize(SearchArray);
       }

       protected string GetChild2LevelDimJson(string RoleID, string SearchValue, string FatherKey)
        {
            List<string> SearchArray = new List<string>();
            // Same connection pattern as the cube lookup: cnOKcon is opened, passed to
            // GetValuesFromDB, then closed and disposed.
            DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            web.cnOKcon = cn;
            web.cnOKcon.Open();
                ArrayList al = new ArrayList();
                // The dimension table name is built as "OLAP" + SearchValue + "Dim" after
                // CheckIdentifier. Rows are the leaf, non-deleted children of FatherKey for
                // RoleID, with RoleID's quotes doubled.
                al = web.GetValuesFromDB("", "FatherKey", FatherKey, web.cnOKcon, "OLAP" + CheckIdentifier(SearchValue) + "Dim", "OLAPKey,MainDemoName,SourceKey,TagValue", "ifLeaf=1 and ifDel=0 and RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");
                    for (int i = 0; i < al.Count; i++)
                        SearchArray.Add(al[i].ToString());
           web.cnOKcon.Close();
            web.cnOKcon.Dispose();
            web.DisposeAll();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(SearchArray);
        }



        //通过该年度的最大值+1
       protected string GetYearMaxValueJson(string FromWhere, string NameKey, string SelectColumn, string SearchValue, string Para, string ParaValue, string TargetColumn)
        {
            // Returns the highest TargetColumn value plus one among rows whose SelectColumn equals
            // SearchValue and whose Para date column falls in the same year as ParaValue.
            // DateTime.Parse throws FormatException if ParaValue is not a date.
            DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            web.cnOKcon = cn;
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = cn;
            web.cnOKcon.Open();
            string sqlstr = "";
            string sResult = "";
            DateTime myDate = DateTime.Parse(ParaValue);
            NameKey = CheckIdentifier(NameKey); SelectColumn = CheckIdentifier(SelectColumn); Para = CheckIdentifier(Para); TargetColumn = CheckIdentifier(TargetColumn);
            // For "Dim" the table is OLAP{NameKey}Dim. For "Cube" every "Cube" in NameKey is
            // removed and "Bill" is appended, so "SalesCube" reads SalesBill. Any other FromWhere
            // leaves the command text empty, and ExecuteScalar then throws
            // InvalidOperationException.
            if (FromWhere == "Dim")
            {
                sqlstr = "SELECT max(" + TargetColumn + ") + 1 FROM OLAP" + NameKey + "Dim";
                sqlstr = sqlstr + " WHERE " + SelectColumn + " = @SearchValue" + " and DATEPART(yy, " + 
                    Para + @") = '" + myDate.Year + @"'";
            }
            else if (FromWhere == "Cube")
            {
                sqlstr = "SELECT max(" + TargetColumn + ") + 1 FROM " +NameKey.Replace("Cube","") + "Bill";
                sqlstr = sqlstr + " WHERE " + SelectColumn + " = @SearchValue" + " and DATEPART(yy, " + 
                    Para + @") = '" + myDate.Year + @"'";
            }
            cmd.CommandText = sqlstr;
            // Only SearchValue is a bound parameter. A null value is sent as an empty string.
            cmd.Parameters.AddWithValue("@SearchValue", SearchValue ?? "");
            object temp = null;
            temp = cmd.ExecuteScalar();
            // MAX over no rows yields DBNull rather than null, so the check passes and sResult
            // becomes "". The query runs a second time to read the value.
            if (temp != null)
            {
                sResult = cmd.ExecuteScalar().ToString();
            }
            web.cnOKcon.Close();
            web.cnOKcon.Dispose();
            web.DisposeAll();
            return sResult;
        }
        //保存值
       protected string SaveNameValuesJson(string InputName, string InputValue,string TableName, string TargetName, string TargetValue, string WhereCondition,string UpdateCach)
       {
           // InputName, TableName and TargetName are passed through CheckIdentifier, while the
           // values and WhereCondition go to UpdateValueFromDB as given. The method always returns
           // an empty string.
           DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           web.cnOKcon = cn;
           SqlCommand cmd = new SqlCommand();
           cmd.Connection = cn;
           web.cnOKcon.Open();
           string outStr = "";
           web.UpdateValueFromDB(CheckIdentifier(InputName), InputValue, cn, CheckIdentifier(TableName), CheckIdentifier(TargetName), TargetValue, WhereCondition);
           web.cnOKcon.Close();
           web.cnOKcon.Dispose();
           web.DisposeAll();
           //更新小区层数组的缓存
           if (UpdateCach == "Agent")
           {
               // The caches are static on DLLforSatisfyWeb and shared by all requests. For
               // "Agent", the inner dictionaries under the "Agent" key are emptied in place, so
               // the keys stay. The general hierarchy cache is cleared only when it is non-null.
               if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex.ContainsKey("Agent"))
               {
                   Dictionary<string, string> UserArrayLeafCach = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex["Agent"];
                   UserArrayLeafCach.Clear();
               }
               if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf.ContainsKey("Agent"))
               {
                   Dictionary<string, string> UserArrayLeafCach = DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeaf["Agent"];
                   UserArrayLeafCach.Clear();
               }
               //更新一般性的层级缓存
               if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayAllCach!=null)
                DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayAllCach.Clear();
           }
           else if (UpdateCach == "AssessTo")
           {
               // "AssessTo" and "OATo" each empty three static caches without a null check. Any
               // other UpdateCach value leaves all caches untouched.
               DLLforSatisfyWeb.DLLforSatisfyWeb.dtassessUserToResultCach.Clear();
               DLLforSatisfyWeb.DLLforSatisfyWeb.dtassessStepArrayCach.Clear();
               DLLforSatisfyWeb.DLLforSatisfyWeb.dtassessUsertruefromchildCach.Clear();

           }
           else if (UpdateCach == "OATo")
           {
               DLLforSatisfyWeb.DLLforSatisfyWeb.dtoaUserToResultCach.Clear();
               DLLforSatisfyWeb.DLLforSatisfyWeb.dtoaStepArrayCach.Clear();
               DLLforSatisfyWeb.DLLforSatisfyWeb.dtoaUsertruefromchildCach.Clear();
           }
         return outStr;
       }
       //取下言值
       protected string GetNameValuesJson(string InputName, string InputValue, string TableName, string OutPutName, string WhereCondition)
       {
           // Reads a single OutPutName value from the row where InputName equals InputValue, with
           // WhereCondition added. The identifiers go through CheckIdentifier first. The string
           // from GetValueFromDB is returned unchanged.
           DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           web.cnOKcon = cn;
           SqlCommand cmd = new SqlCommand();
           cmd.Connection = cn;
           web.cnOKcon.Open();
           string outStr = "";
           outStr = web.GetValueFromDB(CheckIdentifier(InputName), InputValue, cn, CheckIdentifier(TableName), CheckIdentifier(OutPutName),
               WhereCondition);
           web.cnOKcon.Close();
           web.cnOKcon.Dispose();
           web.DisposeAll();
           return outStr;
       }

       //取得报表Str
       protected string GetSQLStr(string RoleID, string InputValue)
       {
           // Looks up the ReportSQLDB column of ReportSeries for TypeID equal to InputValue,
           // limited to RoleID with quotes doubled. A null RoleID is treated as an empty string.
           DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           web.cnOKcon = cn;
           SqlCommand cmd = new SqlCommand();
           cmd.Connection = cn;
           web.cnOKcon.Open();
           string outStr = "";
           outStr = web.GetValueFromDB("TypeID", InputValue, cn, "ReportSeries", "ReportSQLDB",
               "RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");
           web.cnOKcon.Close();
           web.cnOKcon.Dispose();
           web.DisposeAll();
           return outStr;
       }




       protected string GetLinkStr(string RoleID, string InputValue)
       {
           // Same lookup as GetSQLStr, but it returns the ReportLink column of the ReportSeries
           // row instead of ReportSQLDB.
           DLLforSatisfyWeb.DLLforSatisfyWeb web = new DLLforSatisfyWeb.DLLforSatisfyWeb();
           SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           web.cnOKcon = cn;
           SqlCommand cmd = new SqlCommand();
           cmd.Connection = cn;
           web.cnOKcon.Open();
           string outStr = "";
           outStr = web.GetValueFromDB("TypeID", InputValue, cn, "ReportSeries", "ReportLink", "RoleID='" + (RoleID ?? "").Replace("'", "''") + "'");
           web.cnOKcon.Close();
           web.cnOKcon.Dispose();
           web.DisposeAll();
           return outStr;
       }


       //按照配置的维度查询，某维度涉及有多少建模对象
       protected string GetCubebyDimCountJson(string DimName, string TableName, string WhereCondition)
       {
           // Counts rows per DimName value in TableName, with WhereCondition inserted verbatim
           // before GROUP BY, so it must be empty or begin with WHERE. CommandTimeout 0 removes
           // the time limit on this query.
           SqlConnection sqlCon = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
           sqlCon.Open();
           SqlCommand sqlCmd = new SqlCommand();
           sqlCmd.Connection = sqlCon;
           sqlCmd.CommandText = "select " + CheckIdentifier(DimName) + ",count(*) from  " + CheckIdentifier(TableName) + " " + WhereCondition + " group by " + DimName;
           sqlCmd.CommandTimeout = 0;
           SqlDataReader reader = sqlCmd.ExecuteReader();
           string DimValue = "";
           string DimCount = "";
           List<string> ValueStrs=new List<string>() ;
           while (reader.Read())
           {
               DimValue = "";
               DimCount = "";
               // GetString requires DimName to be a character column. count(*) comes back as int,
               // so GetInt32 matches it. A null group gives an empty value, for example "|5".
               if (!reader.IsDBNull(0))
               {
                   DimValue = reader.GetString(0);
               }
               if (!reader.IsDBNull(1))
               {
                   DimCount = reader.GetInt32(1).ToString();
               }
             
               // Each entry is "value|count", such as "North|12". The list is serialized as a JSON
               // array after the reader and connection are closed.
               ValueStrs.Add(DimValue + "|" + DimCount);
           }
           reader.Close();
           sqlCon.Close();
           sqlCon.Dispose();			       
           JavaScriptSerializer serializer = new JavaScriptSerializer();
           return serializer.Serialize(ValueStrs);
           
       }
    }
}
