/*
 * Serves this ASP.NET page as a small text endpoint. Page_Load reads SearchInput and SearchValue
 * from the request and, when both are non-empty, writes one of three payloads and ends the
 * response. "cubetree" yields HTML list items grouping cube items under cube types, and "cubekpis"
 * yields an array literal of one cube's KPIs. Any other SearchInput becomes a lookup on
 * CubeNameTrans whose rows are serialized as a JSON string array. Each helper opens its own
 * connection from the "HROK" connection string and assigns it to a fresh DLLforSatisfyWeb's
 * cnOKcon before querying.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DLLforSatisfyWeb;
using SurveyModel;
using System.Web.Script.Serialization;  

namespace CubeHelper
{
    public partial class CubeHelper : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string SearchInput = Request["SearchInput"];
            string SearchValue = Request["SearchValue"];
            // If either parameter is missing or empty, nothing is written here and the page
            // renders its normal markup.
            if (!string.IsNullOrEmpty(SearchInput) && !string.IsNullOrEmpty(SearchValue))
            {
                if (SearchInput == "cubetree")
                {
                    Response.Clear();
                    Response.Write(this.GetCubeString(SearchValue));
                    // Response.End stops page processing, so the page markup is not appended after
                    // the written payload.
                    Response.End();
                }
                else if (SearchInput == "cubekpis")
                {
                    Response.Clear();
                    Response.Write(this.GetkpisArray(SearchValue));
                    Response.End();
                }
                else
                {
                    // Any SearchInput other than the two keywords is passed unchanged to
                    // GetValuesFromDB as the lookup input.
                    Response.Clear();
                    Response.Write(this.GetCubeJson(SearchInput, SearchValue));
                    Response.End();
                }  
            }
        }
        protected string GetkpisArray(string cubeID)
        {
            string result = "[";
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection myCon_HROK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = myCon_HROK;
            DLLforSatisfyWeb.cnOKcon.Open();
            // The incoming ID has the form built in GetCubeString, "CubeItem{CubeID}-{RoleID}".
            // Removing the prefix leaves, for example, "12-3", which GetSubString then handles
            // with "-" and 1.
            cubeID = DLLforSatisfyWeb.GetSubString(cubeID.Replace("CubeItem", ""), "-", 1);
            DLLforSatisfyWeb.CubeItem thisCubeItem = DLLforSatisfyWeb.GetCubeItem(cubeID);
            for (int i = 0; i < thisCubeItem.KPIItems.Count; i++)
            {
                // The first entry gets no leading comma, so entries end up comma-separated, and an
                // empty KPI list yields "[]". Keys are unquoted and values single-quoted, so this
                // is a JavaScript object literal rather than strict JSON.
                if (i == 0)
                {
                    result += "{编号:'" + thisCubeItem.KPIItems[i].ID.ToString() + "',指标名称:'" + thisCubeItem.KPIItems[i].Name + "'}";
                }
                else
                {
                    result += ",{编号:'" + thisCubeItem.KPIItems[i].ID.ToString() + "',指标名称:'" + thisCubeItem.KPIItems[i].Name + "'}";
                }
            }
            result += "]";
            DLLforSatisfyWeb.cnOKcon.Close();
            DLLforSatisfyWeb.cnOKcon.Dispose();
            DLLforSatisfyWeb.DisposeAll();
            return result;
        }

        protected string GetCubeJson(string SearchInput, string SearchValue)
        {
            List<string> CubeJson = new List<string>();
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection myCon_HROK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = myCon_HROK;
            DLLforSatisfyWeb.cnOKcon.Open();
            ArrayList CubeRe = DLLforSatisfyWeb.GetValuesFromDB(SearchInput, SearchValue, DLLforSatisfyWeb.cnOKcon, "CubeNameTrans", "CubeID,ETLFactMGName", "");
            for (int i = 0; i < CubeRe.Count; i++)
            {
                CubeJson.Add(CubeRe[i].ToString());
            }
            DLLforSatisfyWeb.cnOKcon.Close();
            DLLforSatisfyWeb.DisposeAll();
     
            // Each row's ToString value becomes one element, so two rows give a JSON array such as
            // ["a","b"].
            return new JavaScriptSerializer().Serialize(CubeJson); 
        }
        protected string GetCubeString(string treeNum)
        {
            string result = "";
            DLLforSatisfyWeb.DLLforSatisfyWeb DLLforSatisfyWeb = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            System.Data.SqlClient.SqlConnection myCon_HROK = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString);
            DLLforSatisfyWeb.cnOKcon = myCon_HROK;
            DLLforSatisfyWeb.cnOKcon.Open();
            // The same "1" goes to the list constructor and to GetCubeTypes, which also receives
            // treeNum from the request.
            CubeTypesList thisCubeTypesList = new CubeTypesList("1");
            thisCubeTypesList.CubeTypes = DLLforSatisfyWeb.GetCubeTypes("1", treeNum);
            for (int i = 0; i < thisCubeTypesList.CubeTypes.Count; i++)
            {
                result += "<li>";
                result += "<span id ='CubeType" + thisCubeTypesList.CubeTypes[i].CubeID + "' class='folder'>" + thisCubeTypesList.CubeTypes[i].Name + "</span>";
                // A type with no items gets only its folder span and no nested ul.
                if (thisCubeTypesList.CubeTypes[i].CubeItems.Count > 0)
                {
                    result += "<ul>";
                    for (int j = 0; j < thisCubeTypesList.CubeTypes[i].CubeItems.Count; j++)
                    {
                        // The id joins CubeID and RoleID with "-", which is the format
                        // GetkpisArray strips and splits. Clicking the span calls TemplateShowCube
                        // with the span as this.
                        result += "<li><span style='cursor:pointer;'  id = 'CubeItem" + thisCubeTypesList.CubeTypes[i].CubeItems[j].CubeID + "-" + thisCubeTypesList.CubeTypes[i].CubeItems[j].RoleID + "' onclick='TemplateShowCube.apply(this)' class='file'>";
                        result += thisCubeTypesList.CubeTypes[i].CubeItems[j].Name;
                        result += "</span></li>";
                    }
                    result += "</ul>";
                }
                result += "</li>";
            }
            DLLforSatisfyWeb.cnOKcon.Close();
            DLLforSatisfyWeb.DisposeAll();
            
            
            return result;
        }
    }
}
