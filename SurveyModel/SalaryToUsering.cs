/*
 * Saves one SalaryToUser record to the SalaryTo table, using a connection built from the "HROK"
 * connection string. SaveSingle opens a new connection for each call and picks the action from
 * updateTag. "add" inserts the record and then marks it "edit", "del" deletes it, and any other
 * tag does nothing.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;

namespace SurveyModel
{
    public class SalaryToUsering
    {
        SalaryToUser _SalaryToUser;       
     
        public SalaryToUsering()
        {
            
        }
        /// <summary>
        /// Only creates an empty SalaryToUser in the private field; SaveSingle does not use it.
        /// </summary>
        public void Load()
        {
            _SalaryToUser = new SalaryToUser();
        }

        #region 保存
        public void SaveSingle(ref SalaryToUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                // Switching to "edit" after the insert keeps a second SaveSingle on the same
                // object from inserting another row.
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
        
        private void Delete(SqlConnection cn, ref SalaryToUser fact)
        {
            string sql = "";
            // Deletes only the row that matches both TableID and RoleID. When no row matches,
            // nothing is removed and no error is raised.
            sql = "delete  SalaryTo where TableID=@TableID and RoleID=@RoleID";
            SqlCommand cmd = new SqlCommand(sql, cn);

            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            cmd.ExecuteNonQuery();

        }

        private void Insert(SqlConnection cn, ref SalaryToUser fact)
        {
            string sql = "";

            // Chosen is always written as '1', and UserName goes into the MainDemoName column. The
            // trailing SELECT SCOPE_IDENTITY() returns the identity of the new row.
            sql = "insert into  SalaryTo (RoleID,TypeID,SalaryToID,Chosen,PartName,MainDemoName,PositionName,SourceKey,ToUserType) values (@RoleID,@TypeID,@SalaryToID,'1',@PartName,@UserName,@PositionName,@SourceKey,@ToUserType);select SCOPE_IDENTITY()";
            SqlCommand cmd = new SqlCommand(sql, cn);

            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cmd.Parameters.AddWithValue("@SalaryToID", fact.SalaryToID);
           
            cmd.Parameters.AddWithValue("@PartName", fact.PartName);
            cmd.Parameters.AddWithValue("@UserName", fact.UserName);
            cmd.Parameters.AddWithValue("@PositionName", fact.PositionName);
            cmd.Parameters.AddWithValue("@SourceKey", fact.SourceKey);
            cmd.Parameters.AddWithValue("@ToUserType", fact.ToUserType);

            // The identity comes back as a numeric value. Its text is parsed to long and stored in
            // TableID, so the caller's object, passed by ref, receives the new key.
            String returnstr = cmd.ExecuteScalar().ToString();
            long returnkeyv = long.Parse(returnstr);
            fact.TableID = returnkeyv;



        }
        #endregion
    }
}
