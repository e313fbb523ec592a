/*
 * Writes rows of the AssessTo table from an AssessToUser. The caller chooses the action by setting
 * the item's updateTag: "add" inserts a row, and "del" deletes one. Insert stores the new identity
 * in TableID, and Delete, UpdateRootCondition and UpdateRole later find the row by that TableID
 * together with RoleID. SaveSingle and the Update methods open and close their own "HROK"
 * connection, while SaveSingle2 and Delete2 run on a connection the caller passes in.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using DLLforSatisfyWeb;

namespace SurveyModel
{
    public class AssessToUsering
    {
        /// <summary>
        /// Load replaces this with a new instance; the other methods take the item as an argument
        /// instead.
        /// </summary>
        AssessToUser _AssessToUser;
        public AssessToUsering()
        {

        }
        public void Load()
        {
            _AssessToUser = new AssessToUser();
        }
        /// <summary>
        /// Only "add" and "del" run a statement; any other tag, including "edit", opens the
        /// connection and changes nothing. After an insert the tag becomes "edit", so saving the
        /// same item again does not insert a second row.
        /// </summary>
        public void SaveSingle(ref AssessToUser fact)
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
        /// TableID and RoleID must both match; if nothing matches, the call affects no row and
        /// raises no error.
        /// </summary>
        private void Delete(SqlConnection cn, ref AssessToUser fact)
        {

            string mysql = "";
            mysql = "delete  AssessTo where TableID=@TableID and RoleID=@RoleID";
            SqlCommand cm;
            cm = new SqlCommand(mysql, cn);
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cm.Parameters.AddWithValue("@TableID", fact.TableID);
            cm.ExecuteNonQuery();

        }
        /// <summary>
        /// Does the same as SaveSingle, but no Open call is made here, so the caller's connection
        /// must already be open and the caller must close it.
        /// </summary>
        public void SaveSingle2(SqlConnection cn, ref AssessToUser fact)
        {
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

        /// <summary>
        /// This delete matches on TypeID and AssessToID, not on TableID, so it needs no inserted
        /// key and removes every row that shares that pair.
        /// </summary>
        public void Delete2(SqlConnection cn, ref AssessToUser fact)
        {
            string mysql = "";
            mysql = "delete  AssessTo where TypeID=@TypeID and AssessToID=@AssessToID";
            SqlCommand cm;
            cm = new SqlCommand(mysql, cn);
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cm.Parameters.AddWithValue("@AssessToID", fact.AssessToID);
            cm.ExecuteNonQuery();
        }
        private void Insert(SqlConnection cn, ref AssessToUser fact)
        {


            // Chosen is always written as the literal '1', and the MainDemoName column receives
            // UserName. The trailing SELECT SCOPE_IDENTITY() returns the identity created by this
            // insert.
            string mysql = "insert into  AssessTo (RoleID,TypeID,AssessToID,Chosen,PartID,PartName,MainDemoName,PositionName,SourceKey,RoleStr,RoleStrValue,ToUserType) values (@RoleID,@TypeID,@AssessToID,'1',@PartID,@PartName,@UserName,@PositionName,@SourceKey,@RoleStr,@RoleStrValue,@ToUserType);select SCOPE_IDENTITY()";
            SqlCommand cm;
            cm = new SqlCommand(mysql, cn);
            cm.Parameters.Clear();
            cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cm.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cm.Parameters.AddWithValue("@AssessToID", fact.AssessToID);
            cm.Parameters.AddWithValue("@PartID", fact.PartID);
            cm.Parameters.AddWithValue("@PartName", fact.PartName);
            cm.Parameters.AddWithValue("@UserName", fact.UserName);
            cm.Parameters.AddWithValue("@PositionName", fact.PositionName);
            cm.Parameters.AddWithValue("@SourceKey", fact.SourceKey);
            cm.Parameters.AddWithValue("@ToUserType", fact.ToUserType);

            cm.Parameters.AddWithValue("@RoleStr", fact.RoleStr);
            cm.Parameters.AddWithValue("@RoleStrValue", fact.RoleStrValue);

            // SCOPE_IDENTITY comes back as a decimal, so it goes through text to reach Int64; an
            // identity of 57 gives "57" and then TableID 57.
            string outid = cm.ExecuteScalar().ToString();
            Int64 tablekey = Int64.Parse(outid);
            fact.TableID = tablekey;
        }
        /// <summary>
        /// Writes only RootCondition; if the TableID and RoleID pair matches no row, nothing
        /// changes.
        /// </summary>
        public void UpdateRootCondition(ref AssessToUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string mysql = "";
                mysql = "Update AssessTo set RootCondition=@RootCondition where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cm;
                cm = new SqlCommand(mysql, cn);
                cm.Parameters.Clear();
                cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cm.Parameters.AddWithValue("@RootCondition", fact.RootCondition);
                cm.Parameters.AddWithValue("@TableID", fact.TableID);
                cm.ExecuteNonQuery();
            }
        }
        
        public void UpdateRole(ref AssessToUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string mysql = "";
                mysql = "Update AssessTo set RoleStr=@RoleStr,RoleStrValue=@RoleStrValue where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cm;
                cm = new SqlCommand(mysql, cn);
                cm.Parameters.Clear();
                cm.Parameters.AddWithValue("@RoleID", fact.RoleID);
                // An empty RoleStr is stored as database NULL; RoleStrValue gets no such mapping
                // and is written as it is.
                if (fact.RoleStr == "")
                {
                    cm.Parameters.AddWithValue("@RoleStr", System.DBNull.Value);
                }
                else
                {
                    cm.Parameters.AddWithValue("@RoleStr", fact.RoleStr);
                }
                cm.Parameters.AddWithValue("@RoleStrValue", fact.RoleStrValue);
                cm.Parameters.AddWithValue("@TableID", fact.TableID);
                cm.ExecuteNonQuery();
            }
        }
    }
}
