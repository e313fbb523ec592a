/*
 * Writes rows of the OATo table from an OAToUser, in the same way the AssessTo saver does, plus an
 * ActionStr column and setters for SelectConditionStr and SubFlow. With updateTag "add" SaveSingle
 * inserts a row and stores the new identity in TableID. With "del" it deletes the row keyed by
 * TableID and RoleID. The four Update methods each open their own "HROK" connection and change one
 * column, or the RoleStr pair, on the row matching that same TableID and RoleID.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using DLLforSatisfyWeb;
namespace SurveyModel
{
    public class OAToUsering
    {
        /// <summary>
        /// Load replaces this with a new instance; the save and update methods work on the item
        /// they are given.
        /// </summary>
        OAToUser _OAToUser;
        public OAToUsering()
        {

        }
        public void Load()
        {
            _OAToUser = new OAToUser();
        }
        /// <summary>
        /// "add" inserts the row and then sets the tag to "edit", so a repeated save does not add a
        /// duplicate; "del" deletes the row; any other tag runs no statement.
        /// </summary>
        public void SaveSingle(ref OAToUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                if (fact.updateTag == "add")
                {
                    Insert(cn, ref fact);
                    fact.updateTag = "edit";
                }
               
                else if (fact.updateTag == "del")
                {
                    Delete(cn, ref fact);
                }
            }

        }

        /// <summary>
        /// TableID and RoleID must both match, so a stale TableID or a changed RoleID deletes
        /// nothing, and no error is raised.
        /// </summary>
        private void Delete(SqlConnection cn, ref OAToUser fact)
        {

            string mysql = "";
            mysql = "delete  OATo where TableID=@TableID and RoleID=@RoleID";
            SqlCommand cm;
            cm = new SqlCommand(mysql, cn);
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cm.Parameters.AddWithValue("@TableID", fact.TableID);
            cm.ExecuteNonQuery();

        }
       
        private void Insert(SqlConnection cn, ref OAToUser fact)
        {


            // Chosen is fixed at '1' and MainDemoName takes UserName, as in the AssessTo insert;
            // ActionStr is the extra column, and SCOPE_IDENTITY returns this row's new key.
            string mysql = "insert into  OATo (RoleID,TypeID,OAToID,Chosen,PartID,PartName,MainDemoName,PositionName,SourceKey,RoleStr,RoleStrValue,ToUserType,ActionStr) values (@RoleID,@TypeID,@OAToID,'1',@PartID,@PartName,@UserName,@PositionName,@SourceKey,@RoleStr,@RoleStrValue,@ToUserType,@ActionStr);select SCOPE_IDENTITY()";
            SqlCommand cm;
            cm = new SqlCommand(mysql, cn);
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cm.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cm.Parameters.AddWithValue("@OAToID", fact.OAToID);
            cm.Parameters.AddWithValue("@PartID", fact.PartID);
            cm.Parameters.AddWithValue("@PartName", fact.PartName);
            cm.Parameters.AddWithValue("@UserName", fact.UserName);
            cm.Parameters.AddWithValue("@PositionName", fact.PositionName);
            cm.Parameters.AddWithValue("@SourceKey", fact.SourceKey);
            cm.Parameters.AddWithValue("@ToUserType", fact.ToUserType);

            cm.Parameters.AddWithValue("@RoleStr", fact.RoleStr);
            cm.Parameters.AddWithValue("@RoleStrValue", fact.RoleStrValue);
            cm.Parameters.AddWithValue("@ActionStr", fact.ActionStr);

            // The decimal identity is turned into text and then parsed, so a new key of 12 ends up
            // as TableID 12. Later updates and deletes depend on this value.
            string outid = cm.ExecuteScalar().ToString();
            Int64 tablekey = Int64.Parse(outid);
            fact.TableID = tablekey;
        }
        /// <summary>
        /// Sets only SelectConditionStr; if TableID and RoleID match no row, nothing changes.
        /// </summary>
        public void UpdateSelectConditionStr(ref OAToUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string mysql = "";
                mysql = "Update OATo set SelectConditionStr=@SelectConditionStr where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cm;
                cm = new SqlCommand(mysql, cn);
                cm.Parameters.Clear();
                cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cm.Parameters.AddWithValue("@SelectConditionStr", fact.SelectConditionStr);
                cm.Parameters.AddWithValue("@TableID", fact.TableID);
                cm.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Sets only RootCondition on the row keyed by TableID and RoleID, using a connection of
        /// its own.
        /// </summary>
        public void UpdateRootCondition(ref OAToUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string mysql = "";
                mysql = "Update OATo set RootCondition=@RootCondition where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cm;
                cm = new SqlCommand(mysql, cn);
                cm.Parameters.Clear();
                cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cm.Parameters.AddWithValue("@RootCondition", fact.RootCondition);
                cm.Parameters.AddWithValue("@TableID", fact.TableID);
                cm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Sets only SubFlow on the matching row; RoleID must match as well as TableID.
        /// </summary>
        public void UpdateSubFlow(ref OAToUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string mysql = "";
                mysql = "Update OATo set SubFlow=@SubFlow where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cm;
                cm = new SqlCommand(mysql, cn);
                cm.Parameters.Clear();
                cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cm.Parameters.AddWithValue("@SubFlow", fact.SubFlow);
                cm.Parameters.AddWithValue("@TableID", fact.TableID);
                cm.ExecuteNonQuery();
            }
        }
        public void UpdateRole(ref OAToUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string mysql = "";
                mysql = "Update OATo set RoleStr=@RoleStr,RoleStrValue=@RoleStrValue where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cm;
                cm = new SqlCommand(mysql, cn);
                cm.Parameters.Clear();
                cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
                // An empty RoleStr is written as database NULL; RoleStrValue is always written as
                // given, even when RoleStr is empty.
                if (fact.RoleStr == "")
                {
                    cm.Parameters.AddWithValue("@RoleStr", System.DBNull.Value);
                }
                else { 
                    cm.Parameters.AddWithValue("@RoleStr", fact.RoleStr);
                }
                cm.Parameters.AddWithValue("@RoleStrValue", fact.RoleStrValue);
                cm.Parameters.AddWithValue("@TableID", fact.TableID);
                cm.ExecuteNonQuery();
            }
        }
    }

}
