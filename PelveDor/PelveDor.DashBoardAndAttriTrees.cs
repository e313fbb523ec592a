/*
 * Builds the strings this page sends to the browser: a delimiter-packed KPI dashboard tree, a
 * pipe-joined person record, a JSON list of level-2 dimension members, HTML list items for
 * attribute and dimension trees, and single stored values. Each method creates its own
 * DLLforSatisfyWeb helper and gives it a new SQL connection from the HROK connection string. It
 * opens the connection, runs its lookups, then closes and disposes the connection and calls
 * DisposeAll on the helper. GetDashBoard walks the OLAPDashBoardDim hierarchy from level 2 through
 * level 3 to leaf items. It keeps only leaves whose role script reaches the given user, and for
 * each one counts orders or evaluates KPI scripts. Values placed into SQL text go through SqlText
 * for quoted literals, and through SqlName or CheckIdentifier for names.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Web.UI.HtmlControls;

namespace PelveDor
{
    public partial class  PelveDor : System.Web.UI.Page
    {
        /// <summary>
        /// Returns a string packed with five delimiter levels. Level-2 groups are joined by '#',
        /// each "id.name.children". Their level-3 children are joined by '^', each "id~name~items".
        /// Items are joined by '?', each with eight '|' fields. In the last field, KPI results are
        /// joined by '!', each "label:value:unit". For example, group 5 "Sales" with child 9
        /// "Orders" holding one type-1 item gives
        /// "5.Sales.9~Orders~1|key|name|sql|front|12|3|limit:40:unit".
        /// </summary>
        protected string GetDashBoard(string UserID, string FatherKey, string TimeStart, string TimeEnd)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            // The connection is assigned to the helper before opening, so the later calls that
            // pass cnOKcon or oa.cnOKcon both use this same open connection.
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();
            // Called once, after the connection is open and before any KPI lookup below.
            oa.GetKPIPrepare();
            ArrayList arrSQLList = new ArrayList();
            // Only a placeholder; each script cell overwrites it with DateTime.Now before building
            // the default date range.
            DateTime CurDate = new DateTime();
            DLLforSatisfyWeb.baseKPIClass baseKPI = new DLLforSatisfyWeb.baseKPIClass();
            // Passed by reference into every GetKPIValue call and cleared at the start of each
            // leaf item's script, so entries are shared across that item's cells but not across
            // items.
            Dictionary<string, string> dicwho = new Dictionary<string, string>();

            //判断用户角色
            DataTable UserTB = new DataTable();
            // Loaded once per call; the view is sorted by olapkey and handed to isAnce for every
            // ancestor check of the role scripts.
            UserTB = oa.LoadAgentUser(oa.cnOKcon);
            DataView UserTBView = new DataView(UserTB);
            UserTBView.Sort = "olapkey";

            //订单表
            DataTable DownFactTB = new DataTable();
            // All orders are loaded once, and each leaf's counts come from RowFilter changes on
            // this view rather than from new queries.
            DownFactTB = oa.LoadOrderBill(oa.cnOKcon);
            DataView DownFactTBView = new DataView(DownFactTB);
            DownFactTBView.Sort = "TableID";


            string resultstr = "";
            // The whole non-deleted dashboard tree is read in one query; the three views below
            // split that single table by level and leaf flag.
            string sqlcmd = "select OLAPKey,MainDemoName,ItemTypeKey,ItemOASolutionKey,ItemOASolutionKeyValue,KPIScript,KPIBad,KPIBadScript,KPIWell,KPIWellScript,KPIGood,KPIGoodScript,KPIExcellent,KPIExcellentScript,RoleScript,FatherKey,FatherKeyValue,ShowOrder,IfLeaf,Level from OLAPDashBoardDim where ifdel=0 order by ShowOrder,MainDemoName";
            DataTable temptb = oa.GetValueRunSQL(sqlcmd);
            DataView temptbview = new DataView(temptb);
            temptbview.Sort = "ShowOrder";
            // An empty FatherKey shows every level-2 group; otherwise only the group whose OLAPKey
            // equals FatherKey is kept.
            if (FatherKey == "")
            {
                temptbview.RowFilter = "IfLeaf='0' and Level='2'";
            }
            else
            {
                temptbview.RowFilter = "IfLeaf='0' and Level='2' and OLAPKey='" + FatherKey + "'";
            }

            // Level-3 nodes are scanned in full for each level-2 row and matched by FatherKey, so
            // their ShowOrder sort decides the order of children inside a group.
            DataView temptbview_3th = new DataView(temptb);
            temptbview_3th.Sort = "ShowOrder";
            temptbview_3th.RowFilter = "IfLeaf='0' and Level='3'";


            // Leaf rows of any level; a leaf only appears when its FatherKey matches a level-3
            // node that is itself under a shown level-2 group.
            DataView temptbview_4th = new DataView(temptb);
            temptbview_4th.Sort = "ShowOrder";
            temptbview_4th.RowFilter = "IfLeaf='1'";


            ArrayList IMDemoNameList = new ArrayList();
            // Rows from OAMainCubeDefination with DefaultSearch 1, each returned as a '|'-joined
            // string whose fields are read by position for type-1 items below.
            IMDemoNameList = oa.GetValuesFromDB("", "DefaultSearch", "1", oa.cnOKcon, "OAMainCubeDefination", "SQLColumnName,DimDemoName,OASolutionKey", "");
            ArrayList tempList = new ArrayList();

            for (int p = 0; p < temptbview.Count; p++)
            {
                
                string b2ID = temptbview[p]["OLAPKey"].ToString();
                string b2Name = temptbview[p]["MainDemoName"].ToString();

                string b3ID = "";
                string b3Name = "";
                string b3ValueRe = "";

                // Declared per level-2 group, so it collects the entries of all that group's
                // level-3 children and nothing from other groups.
                string b3ResultRe = "";
               

                //指标项
                for (int j = 0; j < temptbview_3th.Count; j++)
                {
                    if (b2ID == temptbview_3th[j]["FatherKey"].ToString())
                    {
                        b3ID = temptbview_3th[j]["OLAPKey"].ToString();
                        b3Name = temptbview_3th[j]["MainDemoName"].ToString();
                        // Reset for each level-3 node so the item entries of one sibling do not
                        // carry into the next.
                        b3ValueRe = "";

                        for (int k = 0; k < temptbview_4th.Count; k++)
                        {
                            if (temptbview_3th[j]["OLAPKey"].ToString() == temptbview_4th[k]["FatherKey"].ToString())
                            {
                                // Holds "1" when the leaf is visible to UserID and "0" otherwise;
                                // isAnce also returns its answer in this string form.
                                string ifHas = "0";//true if in this User or chlid
                                // RoleScript is a comma list of entries whose part before ':' is
                                // an id with "Agent" removed before comparing, e.g.
                                // "Agent12:x,Agent7:y" with UserID "7" matches the second entry
                                // directly.
                                string[] roleTemp = temptbview_4th[k]["RoleScript"].ToString().Split(',');
                                string parentID = "";
                                bool bout=false;
                                for (int r = 0; r < roleTemp.Length; r++)
                                {
                                    string[] templ = roleTemp[r].Split(':');
                                    if (templ[0].Replace("Agent", "") == UserID)
                                    {
                                        ifHas = "1";
                                        bout = true;
                                        break;
                                    }
                                }
                                // Without a direct match, each entry's id is checked with isAnce
                                // against UserID using the sorted user view. The first "1" stops
                                // the loop, and entries whose id is empty or "undefined" are
                                // skipped.
                                if (!bout)
                                {
                                    for (int r = 0; r < roleTemp.Length; r++)
                                    {
                                        string[] templ = roleTemp[r].Split(':');
                                        if (templ[0].Replace("Agent", "") == UserID)
                                        {
                                            ifHas = "1";
                                            break;
                                        }
                                        parentID = templ[0].Replace("Agent", "");
                                        if (parentID != "" && parentID != "undefined")
                                        {
                                            ifHas = oa.isAnce("Agent", oa.cnOKcon, parentID, UserID, UserTBView);
                                        }

                                        if (ifHas == "1")
                                        {
                                            break;
                                        }
                                    }
                                }
                                // An empty RoleScript always hides the leaf, even if the checks
                                // above matched an empty UserID against its single empty entry.
                                if (temptbview_4th[k]["RoleScript"].ToString() == "")
                                {
                                    ifHas = "0";
                                }







                                // Only visible leaves produce entries; ItemTypeKey "1" adds a
                                // counted entry, "2" a script-only entry, and any other value adds
                                // nothing.
                                if (ifHas == "1")
                                {
                                    string b4Type = temptbview_4th[k]["ItemTypeKey"].ToString();
                                    string b4Result = "";
                                    string b4UnResult = "";
                                    string b4Judge = "";
                                    string resultsqlstr = "";
                                    string b4Front = "";

                                    if (b4Type == "1")
                                    {
                                        string b4ID = temptbview_4th[k]["ItemOASolutionKey"].ToString();
                                        string b4Name = temptbview_4th[k]["MainDemoName"].ToString();

                                        // Refilled for each type-1 item with the IMDemoNameList
                                        // rows whose third '|' field equals the item's solution
                                        // key; only the first match supplies fields 1 and 2.
                                        tempList.Clear();

                                        for (int t = 0; t < IMDemoNameList.Count; t++)
                                        {
                                            if (oa.GetSubString(IMDemoNameList[t].ToString(), "|", 3) == b4ID)
                                            {
                                                tempList.Add(IMDemoNameList[t].ToString());
                                            }
                                        }

                                        // With no matching row, resultsqlstr and b4Front stay
                                        // empty and the entry carries empty fields at those
                                        // positions.
                                        if (tempList.Count > 0)
                                        {
                                            resultsqlstr = oa.GetSubString(tempList[0].ToString(), "|", 1);
                                            b4Front = oa.GetSubString(tempList[0].ToString(), "|", 2);
                                        }

                                        // Counts orders for this solution key with Passed '1'; the
                                        // date bounds apply only when both TimeStart and TimeEnd
                                        // are given.
                                        if (TimeStart == "" || TimeEnd == "")
                                        {
                                            DownFactTBView.RowFilter = "OASolutionKey='" + b4ID + "' and Passed='1'";
                                        }
                                        else
                                        {
                                            DownFactTBView.RowFilter = "OASolutionKey='" + b4ID + "' and Passed='1' and GenerateTime>='" + TimeStart + "' and GenerateTime<='" + TimeEnd + "'";
                                        }
                                        b4Result = DownFactTBView.Count.ToString();
                                        // Counts the rest of the orders: Passed '0' or null. For
                                        // example, 12 passed and 3 not passed gives fields "12"
                                        // and "3". Each count sets its own RowFilter, so the
                                        // filter left from an earlier item has no effect.
                                        if (TimeStart == "" || TimeEnd == "")
                                        {
                                            DownFactTBView.RowFilter = "OASolutionKey='" + b4ID + "' and (Passed='0'or Passed is null)"; 
                                        }
                                        else
                                        {
                                            DownFactTBView.RowFilter = "OASolutionKey='" + b4ID + "' and (Passed='0'or Passed is null) and GenerateTime>='" + TimeStart + "' and GenerateTime<='" + TimeEnd + "'";
                                        }
                                        b4UnResult = DownFactTBView.Count.ToString();

                                        // KPIScript holds cells split by '?'; each non-empty cell
                                        // is split by '~'. Field 0 is the SQL condition, 1 the
                                        // limit label, 3 the who id and 7 the date type. A cell
                                        // with fewer than eight fields throws, and the catch below
                                        // wraps the exception.
                                        string b4Script = temptbview_4th[k]["KPIScript"].ToString();
                                        if (b4Script != "")
                                        {
                                            string[] b4ScriptCell = b4Script.Split('?');
                                            arrSQLList.Clear();
                                            dicwho.Clear();
                                            string SQLCondition = "";
                                            string ValueLimit = "";
                                            string KPIWho = "";
                                            string ChooseDateType = "";

                                            for (int y = 0; y < b4ScriptCell.Length; y++)
                                            {
                                                if (b4ScriptCell[y] != "")
                                                {
                                                    try
                                                    {
                                                        string[] b4ScriptChild = b4ScriptCell[y].Split('~');

                                                        SQLCondition = b4ScriptChild[0];
                                                        ValueLimit = b4ScriptChild[1];
                                                        KPIWho = b4ScriptChild[3];
                                                        ChooseDateType = b4ScriptChild[7];  //选择时间的形式
                                                        CurDate = DateTime.Now;

                                                        // "-1" in a cell means the defaults: date type YMD,
                                                        // and the current UserID as the who id.
                                                        if (ChooseDateType == "-1")
                                                        {
                                                            ChooseDateType = "YMD";
                                                        }

                                                        if (KPIWho == "-1")
                                                        {
                                                            KPIWho = UserID;
                                                        }

                                                        // Everything a previous cell produced is cleared
                                                        // before this cell runs, so a cell whose baseKPI
                                                        // lookup fails cannot reuse an earlier value.
                                                        baseKPI = null;
                                                        arrSQLList.Clear();
                                                        oa.FactResultDt.Clear();
                                                        oa.GoalResultDt.Clear();
                                                        baseKPI = oa.GetbaselKPI(cnOKcon, SQLCondition);

                                                        // A single "start,end" range string is passed.
                                                        // Without both bounds it runs from 2000-1-1 to
                                                        // today, built from Year, Month and Day without zero
                                                        // padding (the 5th of March gives "-3-5").
                                                        if (TimeStart == "" || TimeEnd == "")
                                                        {
                                                            arrSQLList.Add("2000-1-1," + CurDate.Year.ToString() + "-" + CurDate.Month.ToString() + "-" + CurDate.Day.ToString());
                                                        }
                                                        else
                                                        {
                                                            arrSQLList.Add(TimeStart + "," + TimeEnd);
                                                        }

                                                        string KPIValueStr = "";
                                                        string Trendstr = "";

                                                        // When no baseKPI is found for the condition, the
                                                        // cell adds nothing to b4Judge.
                                                        if (baseKPI != null)
                                                        {
                                                            string chosenwho = "";
                                                            // Who id "2" is passed on unchanged; any other id is
                                                            // replaced by what GetChildsbyFatherID returns for
                                                            // the Agent dimension.
                                                            if (KPIWho != "2")
                                                            {
                                                                chosenwho = oa.GetChildsbyFatherID("Agent", KPIWho);
                                                            }
                                                            else
                                                            {
                                                                chosenwho = "2";
                                                            }

                                                            string DetailType = "";

                                                            // After the call, the value is read from the first
                                                            // row of FactResultDt; GoalResultDt is cleared
                                                            // beforehand but not read here.
                                                            oa.GetKPIValue(baseKPI, ChooseDateType, arrSQLList, UserID, DetailType, true, ref Trendstr, chosenwho, "Sum", dicwho);

                                                            KPIValueStr = "";

                                                            if (oa.FactResultDt.Rows.Count > 0)
                                                            {
                                                                KPIValueStr = oa.FactResultDt.Rows[0]["Value"].ToString();
                                                                // The error strings, an empty value and a missing
                                                                // row all become "NULL", so the client sees one
                                                                // marker for every failed value.
                                                                if (KPIValueStr == "ERROR" || KPIValueStr == "TimeOutBound" || KPIValueStr == "UserOutBound" || KPIValueStr == "")
                                                                {
                                                                    KPIValueStr = "NULL";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                KPIValueStr = "NULL";
                                                            }

                                                            // Cell results are joined by '!', e.g. two cells
                                                            // give "L1:40:unit!L2:NULL:unit", where the label is
                                                            // the cell's limit field.
                                                            if (b4Judge == "")
                                                            {
                                                                b4Judge = ValueLimit + ":" + KPIValueStr + ":" + baseKPI.OriginalKPIUnit;
                                                            }
                                                            else
                                                            {
                                                                b4Judge = b4Judge + "!" + ValueLimit + ":" + KPIValueStr + ":" + baseKPI.OriginalKPIUnit;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ee)
                                                    {
                                                        // The rethrown message starts with the whole script
                                                        // text and then the original exception's full text,
                                                        // so the failing item's script shows in the error.
                                                        throw new Exception(b4Script + "|" + ee.ToString());
                                                    }
                                                }
                                            }
                                        }

                                        // A type-1 entry has eight fields in order: type, solution
                                        // key, name, field 1 and field 2 of the matched cube row,
                                        // passed count, not-passed count, judge string.
                                        if (b3ValueRe == "")
                                        {
                                            b3ValueRe = b4Type + "|" + b4ID + "|" + b4Name + "|" + resultsqlstr + "|" + b4Front + "|" + b4Result + "|" + b4UnResult + "|" + b4Judge;
                                        }
                                        else
                                        {
                                            b3ValueRe = b3ValueRe + "?" + b4Type + "|" + b4ID + "|" + b4Name + "|" + resultsqlstr + "|" + b4Front + "|" + b4Result + "|" + b4UnResult + "|" + b4Judge;
                                        }
                                    }
                                    else if (b4Type == "2")
                                    {
                                        #region 2

                                        // Type-2 items run their scripts exactly like type-1 items
                                        // but have no order counts, and each cell's result is
                                        // labelled with the item name instead of the limit field.
                                        string b4Script = temptbview_4th[k]["KPIScript"].ToString();
                                        string b4Name = temptbview_4th[k]["MainDemoName"].ToString();

                                        if (b4Script != "")
                                        {
                                            string[] b4ScriptCell = b4Script.Split('?');
                                            arrSQLList.Clear();
                                            dicwho.Clear();
                                            string SQLCondition = "";
                                            string ValueLimit = "";
                                            string KPIWho = "";
                                            string ChooseDateType = "";

                                            for (int y = 0; y < b4ScriptCell.Length; y++)
                                            {
                                                if (b4ScriptCell[y] != "")
                                                {
                                                    try
                                                    {
                                                        string[] b4ScriptChild = b4ScriptCell[y].Split('~');

                                                        SQLCondition = b4ScriptChild[0];
                                                        ValueLimit = b4ScriptChild[1];
                                                        KPIWho = b4ScriptChild[3];
                                                        ChooseDateType = b4ScriptChild[7];  //选择时间的形式
                                                        CurDate = DateTime.Now;

                                                        if (ChooseDateType == "-1")
                                                        {
                                                            ChooseDateType = "YMD";
                                                        }

                                                        if (KPIWho == "-1")
                                                        {
                                                            KPIWho = UserID;
                                                        }

                                                        baseKPI = null;
                                                        arrSQLList.Clear();
                                                        oa.FactResultDt.Clear();
                                                        oa.GoalResultDt.Clear();
                                                        baseKPI = oa.GetbaselKPI(cnOKcon, SQLCondition);
                                                        // 1 baseKPI里面有指标名称、时间列和主维度列

                                                        if (TimeStart == "" || TimeEnd == "")
                                                        {
                                                            arrSQLList.Add("2000-1-1," + CurDate.Year.ToString() + "-" + CurDate.Month.ToString() + "-" + CurDate.Day.ToString());
                                                        }
                                                        else
                                                        {
                                                            arrSQLList.Add(TimeStart + "," + TimeEnd);
                                                        }




                                                        string KPIValueStr = "";
                                                        string Trendstr = "";


                                                        if (baseKPI != null)
                                                        {
                                                            string chosenwho = "";
                                                            if (KPIWho != "2")
                                                            {
                                                                chosenwho = oa.GetChildsbyFatherID("Agent", KPIWho);
                                                            }
                                                            else
                                                            {
                                                                chosenwho = "2";
                                                            }

                                                            string DetailType = "";

                                                            oa.GetKPIValue(baseKPI, ChooseDateType, arrSQLList, UserID, DetailType, true, ref Trendstr, chosenwho, "Sum", dicwho);


                                                            KPIValueStr = "";

                                                            if (oa.FactResultDt.Rows.Count > 0)
                                                            {
                                                                KPIValueStr = oa.FactResultDt.Rows[0]["Value"].ToString();
                                                                if (KPIValueStr == "ERROR" || KPIValueStr == "TimeOutBound" || KPIValueStr == "UserOutBound" || KPIValueStr == "")
                                                                {
                                                                    KPIValueStr = "NULL";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                KPIValueStr = "NULL";
                                                            }

                                                            if (b4Judge == "")
                                                            {
                                                                // Here the label is the item name, so every cell of
                                                                // one item carries the same label, e.g.
                                                                // "Name:40:unit!Name:12:unit".
                                                                b4Judge = b4Name + ":" + KPIValueStr + ":" + baseKPI.OriginalKPIUnit;
                                                            }
                                                            else
                                                            {
                                                                b4Judge = b4Judge + "!" + b4Name + ":" + KPIValueStr + ":" + baseKPI.OriginalKPIUnit;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ee)
                                                    {
                                                        throw new Exception(b4Script + "|" + ee.ToString());
                                                    }
                                                }
                                            }
                                        }





                                        // Seven pipes keep the eight-field layout of type-1
                                        // entries, with fields 2 to 7 empty, e.g.
                                        // "2|||||||Name:40:unit", so the client can split both
                                        // types the same way.
                                        if (b3ValueRe == "")
                                        {
                                            b3ValueRe = b4Type + "|||||||" + b4Judge;
                                        }
                                        else
                                        {
                                            b3ValueRe = b3ValueRe + "?" + b4Type + "|||||||" + b4Judge;
                                        }
                                        #endregion
                                    }
                                }












                            }


                        }

                        // A level-3 node is emitted even when none of its leaves are visible, as
                        // "id~name~" with an empty item list.
                        if (b3ResultRe == "")
                        {
                            b3ResultRe = b3ID + "~" + b3Name + "~" + b3ValueRe;
                        }
                        else
                        {
                            b3ResultRe = b3ResultRe + "^" + b3ID + "~" + b3Name + "~" + b3ValueRe;
                        }
                    }

                }

                // A level-2 group with no level-3 children still appears as "id.name." with an
                // empty last part.
                if (resultstr == "")
                {
                    resultstr = b2ID + "." + b2Name + "." + b3ResultRe;
                }
                else
                {
                    resultstr = resultstr + "#" + b2ID + "." + b2Name +"."+ b3ResultRe;
                }
                    
                    
            }

            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();

            return resultstr;
        }

        /// <summary>
        /// Returns seven '|'-joined fields of the leaf user whose OLAPKey equals userid: name, home
        /// phone, mobile, email, icon, the value of FatherKey and the value of PositionKey; an
        /// unknown id gives "".
        /// </summary>
        protected string GetPersonInfo(string userid)
        {
            string resultinfo = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();

            //判断用户角色
            DataTable UserTB = new DataTable();
            UserTB = oa.LoadAgentUser(oa.cnOKcon);
            DataView UserTBView = new DataView(UserTB);

            // FindRows searches on the view's sort key, so the Sort on OLAPKey is what makes
            // userid match that column; the filter limits the search to leaf rows.
            UserTBView.RowFilter = "ifLeaf=1";
            UserTBView.Sort = "OLAPKey";
            DataRowView[] Drv = null;
            Drv = UserTBView.FindRows(userid);
            if (Drv.Length > 0)
            {
                resultinfo = Drv[0]["MainDemoName"].ToString() + "|" + Drv[0]["HomeTel"].ToString() + "|" + Drv[0]["Mobile"].ToString() + "|" + Drv[0]["Email"].ToString() + "|" + Drv[0]["XMLIcon"].ToString() + "|" + Drv[0]["FatherKeyValue"].ToString() + "|" + Drv[0]["PositionKeyValue"].ToString();
            }

            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();

            return resultinfo;
        }


        /// <summary>
        /// Reads ParaValue from the SysPara row whose ParaID is 23 and hands it to GetPassword. An
        /// empty or missing value returns "" without calling GetPassword.
        /// </summary>
        protected string GetETLPassword()
        {

            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();
            string resultinfo = "";
            string id = "";
            id = oa.GetValueFromDB("ParaID", "23", oa.cnOKcon, "SysPara", "ParaValue", "");
            if (id == "")
            {
                resultinfo = "";
            }
            else
            {
                resultinfo = oa.GetPassword(id);
            }

            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();

            return resultinfo;
        }

        /// <summary>
        /// The table and column names pass through CheckIdentifier and Prefix is passed as given.
        /// numlengh must be an integer string, since int.Parse throws FormatException on anything
        /// else before a number is requested.
        /// </summary>
        protected string GetNextOrderNum(string Prefix, string TableName, string SelectColumn, string numlengh)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();

            string ordernum = "";

            ordernum = oa.getNextRecorderNum(Prefix, CheckIdentifier(TableName), CheckIdentifier(SelectColumn), int.Parse(numlengh));

            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();

            return ordernum;
        }

        /// <summary>
        /// Returns a JSON array of the row strings for level-2 members of the chosen dimension
        /// table, or "[]" when none match.
        /// </summary>
        protected string GetFatherLevelDimJson(string RoleID, string SearchValue)
        {
            List<string> rolelist = new List<string>();

            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();
            ArrayList strArrayList = new ArrayList();

            // The table name is "OLAP" + the name + "Dim" with every character outside A-Z, a-z,
            // 0-9 and _ removed, e.g. "Agent;x" gives "OLAPAgentxDim". The condition leaves out
            // OLAPKey 1 and deleted rows and matches RoleID as an escaped literal.
            strArrayList = oa.GetValuesFromDB("", "Level", "2", oa.cnOKcon, "OLAP" + SqlName(SearchValue) + "Dim", "OLAPKey,MainDemoName", "OLAPKey<>1 and ifDel=0 and RoleID='" + SqlText(RoleID) + "'");
            for (int i = 0; i < strArrayList.Count; i++)
            {
                rolelist.Add(strArrayList[i].ToString());
            }
            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();
            return new JavaScriptSerializer().Serialize(rolelist);
        }

        /// <summary>
        /// Finds the DimDefination rows with NameKey equal to fatherkey and SQLColumnName equal to
        /// SearchValue plus "Key", and turns the first row's XMLDataCondition list of "code-name"
        /// pairs separated by ';' into clickable &lt;li&gt; items.
        /// </summary>
        protected string GetAttriDimJsonTree(string RoleID, string SearchValue, string fatherkey, string sqlcolumnname)
        {
            string resultstr = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();
            ArrayList strArrayList = new ArrayList();
            strArrayList = oa.GetValuesFromDB("", "NameKey", fatherkey, oa.cnOKcon, "DimDefination", "XMLDataCondition", "SQLColumnName='" + SqlText(SearchValue) + "Key'");
            if (strArrayList.Count > 0)
            {
                string XMLDataCondition = strArrayList[0].ToString();
                string[] sectionselect = XMLDataCondition.Split(';');
                // Splitting an empty string still yields one empty section, so this check is what
                // makes an empty condition produce no items.
                if (XMLDataCondition != "")
                {
                    for (int i = 0; i < sectionselect.Length; i++)
                    {
                        // Every section must contain a '-', because part 1 is read; a name that
                        // contains '-' keeps only its text before that dash. For example,
                        // "1-Male;2-Female" with SearchValue "Sex" gives span ids OLAPKeySex1 and
                        // OLAPKeySex2 with texts Male and Female.
                        string[] codeName = sectionselect[i].Split('-');
                        resultstr += "<li>";
                        resultstr += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue + codeName[0]) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + "' onclick='ClickshowDimbychose.apply(this)' class='file'>" + HttpUtility.HtmlEncode(codeName[1]) + "</span>";
                        resultstr += "</li>";
                    }
                }
            }
            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();
            return resultstr;
        }

        /// <summary>
        /// Same markup and click handler as the DimDefination version, but the code-name list comes
        /// from the CubeDefination row with CubeID equal to fatherkey.
        /// </summary>
        protected string GetAttriCubeJsonTree(string RoleID, string SearchValue, string fatherkey, string sqlcolumnname)
        {
            string resultstr = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();
            ArrayList strArrayList = new ArrayList();
            strArrayList = oa.GetValuesFromDB("", "CubeID", fatherkey, oa.cnOKcon, "CubeDefination", "XMLDataCondition", "SQLColumnName='" + SqlText(SearchValue) + "Key'");
            if (strArrayList.Count > 0)
            {
                string XMLDataCondition = strArrayList[0].ToString();
                string[] sectionselect = XMLDataCondition.Split(';');
                if (XMLDataCondition != "")
                {
                    for (int i = 0; i < sectionselect.Length; i++)
                    {
                        string[] codeName = sectionselect[i].Split('-');
                        resultstr += "<li>";
                        resultstr += "<span style='cursor:pointer;' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue + codeName[0]) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + "' onclick='ClickshowDimbychose.apply(this)' class='file'>" + HttpUtility.HtmlEncode(codeName[1]) + "</span>";
                        resultstr += "</li>";
                    }
                }
            }
            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();
            return resultstr;
        }

        /// <summary>
        /// Returns the first matching CubeDefination row's XMLDataCondition unparsed, or "" when no
        /// row matches.
        /// </summary>
        protected string GetCubeStr2(string RoleID, string SearchValue, string fatherkey)
        {
            string resultstr = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();
            ArrayList strArrayList = new ArrayList();
            strArrayList = oa.GetValuesFromDB("", "CubeID", fatherkey, oa.cnOKcon, "CubeDefination", "XMLDataCondition", "SQLColumnName='" + SqlText(SearchValue) + "Key'");
            if (strArrayList.Count > 0)
            {
                resultstr = strArrayList[0].ToString();
            }
            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();
            return resultstr;
        }

        /// <summary>
        /// Lists members of the chosen dimension table as clickable &lt;li&gt; items. The list can
        /// be narrowed by FilterStr on FilterColumn and by the extra condition constr, and is
        /// ordered by showorder and then name.
        /// </summary>
        protected string GetSimpleDimJsonTree(string RoleID, string SearchValue, string sqlcolumnname, string constr, string FilterType, string FilterColumn, string fromAttri, string FilterStr, string DimType, string Pre)
        {
            string resultstr = "";

            string tempstr = "";
            string curconst = FilterStr;
            string left = "";
            string right = "";
            string innerstr = "";

            // FilterStr is rebuilt below as the quoted inclusion list; its original comma text is
            // kept in curconst only to test whether any filter was given.
            string[] filterValue = FilterStr.Split(',');
            FilterStr = "";
            if (curconst != "")
            {
                for (int j = 0; j < filterValue.Length; j++)
                {
                    // Entries containing '!' are exclusions with every '!' removed; all others are
                    // inclusions. Every value is quoted and its single quotes doubled, e.g.
                    // "3,!5,7" gives inclusions '3','7' and exclusions '5'.
                    if (filterValue[j].Contains("!"))
                    {
                        if (left == "")
                        {
                            left = "'" + SqlText(filterValue[j].Replace("!", "")) + "'";
                        }
                        else
                        {
                            left = left + ",'" + SqlText(filterValue[j].Replace("!", "")) + "'";
                        }
                    }
                    else
                    {
                        if (FilterStr == "")
                        {
                            FilterStr = "'" + SqlText(filterValue[j]) + "'";
                        }
                        else
                        {
                            FilterStr = FilterStr + ",'" + SqlText(filterValue[j]) + "'";
                        }
                    }



                } //为了构造 新的content 2012-06-04




            }

            DLLforSatisfyWeb.DLLforSatisfyWeb oa = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection cnOKcon = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            oa.cnOKcon = cnOKcon;
            oa.cnOKcon.Open();


            // Without a FilterColumn both lists are ignored and no filter condition is added.
            if (FilterColumn == "")
            {
                tempstr = "";
            }
            else
            {
                if (FilterStr != "")
                {
                    innerstr = " and " + CheckIdentifier(FilterColumn) + " in (" + FilterStr + ") ";
                } //子类维度


                if (left != "")
                {
                    right = " and " + CheckIdentifier(FilterColumn) + " not in (" + left + ")";
                }

                // For "3,!5,7" on column C this yields " and C in ('3','7')  and C not in ('5')";
                // either part is left out when its list is empty.
                tempstr = innerstr + right;
            }

            ArrayList strArrayList = new ArrayList();
            string addcon = "";
            // For the Agent dimension some deleted rows are also listed: those with LeaveResonKey
            // other than 61 and ifclosekey 1. Every other dimension lists only rows with IfDel 0.
            if (SearchValue == "Agent")
            {
                addcon = " (IfDel=0 or (IfDel=1 and LeaveResonKey<>61 and ifclosekey =1)) ";
            }
            else
            {
                addcon = " IfDel=0 ";
            }
            // constr is appended unchanged between the filters and the ORDER BY, so a non-empty
            // value has to begin with its own connector, such as " and ...".
            strArrayList = oa.GetValuesFromDB("", "RoleID", "1", oa.cnOKcon, "OLAP" + SqlName(SearchValue) + "Dim", "OLAPKey,MainDemoName", addcon + tempstr + constr + " order by showorder,MainDemoName");
            for (int i = 0; i < strArrayList.Count; i++)
            {
                resultstr += "<li>";
                // Field 1 of each row is the key and field 2 is the shown name. The span id is
                // "OLAPKey" + SearchValue + key, the title is "SearchValue:sqlcolumnname", and the
                // Pre attribute carries Pre for the ClickshowDim handler.
                resultstr += "<span style='cursor:pointer;' Pre='" + HttpUtility.HtmlEncode(Pre) + "' id ='OLAPKey" + HttpUtility.HtmlEncode(SearchValue) + (oa.GetSubString(strArrayList[i].ToString(), "|", 1)) + "' title='" + HttpUtility.HtmlEncode(SearchValue + ":" + sqlcolumnname) + "' onclick='ClickshowDim.apply(this)' class='file'>" + HttpUtility.HtmlEncode(oa.GetSubString(strArrayList[i].ToString(), "|", 2)) + "</span>";
                resultstr += "</li>";
            }
            oa.cnOKcon.Close();
            oa.cnOKcon.Dispose();
            oa.DisposeAll();
            return resultstr;
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, e.g. O'Neil becomes O''Neil;
        /// null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Removes every character other than ASCII letters, digits and underscore, e.g. "Agent
        /// Dim-2" becomes "AgentDim2"; null is returned as null.
        /// </summary>
        private static string SqlName(string value)
        {
            return value == null ? value : System.Text.RegularExpressions.Regex.Replace(value, "[^A-Za-z0-9_]", "");
        }
    }
}
