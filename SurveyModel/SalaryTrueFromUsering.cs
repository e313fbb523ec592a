/*
 * Saves one SalaryTrueFromUser record to the SalaryTrueFrom table, choosing an insert, an update
 * or a delete from its updateTag. SaveSingle opens its own connection from the "HROK" connection
 * string and disposes of it at the end, so callers pass only the record. The private methods share
 * that open connection.
 */
using System.Data.SqlClient;

namespace SurveyModel
{
    public class SalaryTrueFromUsering
    {
        private SalaryTrueFromUser _SalaryTrueFromUser;
        public SalaryTrueFromUsering()
        {

        }

        public void Load()
        {
            _SalaryTrueFromUser = new SalaryTrueFromUser();
        }
    
        /// <summary>
        /// Tags other than "add", "edit" and "del" leave the table untouched. After an insert the
        /// tag becomes "edit", so saving the same object again updates the new row instead of
        /// adding another.
        /// </summary>
        public void SaveSingle(ref SalaryTrueFromUser fact)
        {
         
          using ( SqlConnection cn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["HROK"].ConnectionString)){
          cn.Open() ;

                if (fact.updateTag == "add")
                {

                    Insert(cn, ref fact);
                    fact.updateTag = "edit";
                }
                else if (fact.updateTag == "edit")
                {
                    Update(cn, ref fact);

                }
                else if (fact.updateTag == "del")
                {
                    Delete(cn, ref fact);

                }
         }
        }
        /// <summary>
        /// Removes the row outright, matching on both TableID and RoleID; nothing happens if no row
        /// has that pair.
        /// </summary>
        private void Delete(SqlConnection cn, ref SalaryTrueFromUser fact)
        {
            string Script = "";
            Script = "delete  SalaryTrueFrom where TableID=@TableID and RoleID=@RoleID";

            SqlCommand UpdateKori = new SqlCommand(Script, cn);
            UpdateKori.Parameters.Clear();
            UpdateKori.Parameters.AddWithValue("@RoleID", fact.RoleID);
            UpdateKori.Parameters.AddWithValue("@TableID", fact.TableID);
            UpdateKori.ExecuteNonQuery();


        }

        private void Insert(SqlConnection cn, ref SalaryTrueFromUser fact)
        {
            string Script;

            // UserName is written to the MainDemoName column through the @UserName parameter. The
            // trailing SELECT returns the new identity, which is parsed and stored in TableID; for
            // example, "17" becomes 17.
            Script = "insert into  SalaryTrueFrom (RoleID,TypeID,SalaryFromID,PartName,MainDemoName,PositionName,ActionStr) values (@RoleID,@TypeID,@SalaryFromID,@PartName,@UserName,@PositionName,@ActionStr);select SCOPE_IDENTITY()";

            SqlCommand UpdateKori = new SqlCommand(Script, cn);


            UpdateKori.Parameters.Clear();

            UpdateKori.Parameters.AddWithValue("@RoleID", fact.RoleID);
            UpdateKori.Parameters.AddWithValue("@TypeID", fact.TypeID);
            UpdateKori.Parameters.AddWithValue("@SalaryFromID", fact.SalaryFromID);
            UpdateKori.Parameters.AddWithValue("@PartName", fact.PartName);
            UpdateKori.Parameters.AddWithValue("@UserName", fact.UserName);
            UpdateKori.Parameters.AddWithValue("@PositionName", fact.PositionName);
            UpdateKori.Parameters.AddWithValue("@ActionStr", fact.ActionStr);

         
            string result = UpdateKori.ExecuteScalar().ToString();

            long resultkey = long.Parse(result);
            fact.TableID = resultkey;
        }

        /// <summary>
        /// Only ActionStr is changed; the other columns keep their inserted values.
        /// </summary>
        private void Update(SqlConnection cn, ref SalaryTrueFromUser fact)
        {
            string Script = "";


            Script = "Update SalaryTrueFrom set ActionStr=@ActionStr where TableID=@TableID and RoleID=@RoleID";


            SqlCommand UpdateKori = new SqlCommand(Script, cn);
            UpdateKori.Parameters.Clear();
            UpdateKori.Parameters.AddWithValue("@RoleID", fact.RoleID);
            UpdateKori.Parameters.AddWithValue("@ActionStr", fact.ActionStr);
            UpdateKori.Parameters.AddWithValue("@TableID", fact.TableID);
            UpdateKori.ExecuteNonQuery();


        }
    }
}
