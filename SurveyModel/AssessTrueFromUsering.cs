/*
 * Writes assessment routing records to a SQL Server database, as parent rows in AssessTrueFrom and
 * child rows in AssessTrueFromChild, both keyed by TableID and RoleID. SaveSingle and
 * SaveSingleChild read the object's updateTag and send it to a private insert, update or delete on
 * the matching table. The public Update methods each rewrite a fixed set of parent columns. Every
 * public method opens its own connection from the "HROK" connection string and closes it on
 * leaving, so calls share no database state. The object passed by ref is the only state carried
 * between calls, and each insert writes the new identity back into its TableID.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Configuration;
using System.Web.Security;
using System.Web;

namespace SurveyModel
{
    /// <summary>
    /// Keeps no connection between calls, so its public methods can run in any order. The update
    /// methods still need the passed object to hold the TableID and RoleID of an existing parent
    /// row.
    /// </summary>
    public class AssessTrueFromUsering
    {
        private AssessTrueFromUser _AssessTrueFromUser = null;

        public AssessTrueFromUsering()
        {
        }

        /// <summary>
        /// Replaces the held instance with a new empty one. The save and update methods work on the
        /// object passed to them, not on this field.
        /// </summary>
        public void Load()
        {
            _AssessTrueFromUser = new AssessTrueFromUser();
            
        }
        /// <summary>
        /// Chooses the action from fact.updateTag: "add" inserts, "edit" updates and "del" deletes.
        /// Any other value, including null or a different casing such as "Add", opens and closes a
        /// connection and writes nothing.
        /// </summary>
        public void SaveSingle(ref AssessTrueFromUser fact)
        {
            // The connection string is read from the "HROK" configuration entry. If that entry is
            // missing, the indexer returns null and reading ConnectionString throws before
            // anything is written.
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                if (fact.updateTag == "add")
                {
                    Insert(cn, ref fact);
                    // Switching the tag after the insert makes a second SaveSingle call on the
                    // same object update the new row instead of inserting a duplicate. If Insert
                    // throws, the tag stays "add".
                    fact.updateTag = "edit";
                }
                else
                    if (fact.updateTag == "edit")
                    {
                        Update(cn, ref fact);
                    }
                    else
                        if (fact.updateTag == "del")
                        {
                            Delete(cn, ref fact);
                        }
            }
        }
        /// <summary>
        /// Works like SaveSingle but against AssessTrueFromChild. Before an "add",
        /// fact.AssessTrueFromID should hold the parent's TableID so that the parent's Delete later
        /// finds and removes this child.
        /// </summary>
        public void SaveSingleChild(ref AssessTrueFromUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                if (fact.updateTag == "add")
                {
                    InsertChild(cn, ref fact);
                    fact.updateTag = "edit";
                }
                else
                    if (fact.updateTag == "edit")
                    {
                        UpdateChild(cn, ref fact);
                    }
                    else
                        if (fact.updateTag == "del")
                        {
                            DeleteChild(cn, ref fact);
                        }
            }
        }


        /// <summary>
        /// Removes the parent row matching both TableID and RoleID and, when it was removed, every
        /// child row that points at that TableID.
        /// </summary>
        private void Delete(SqlConnection cn, ref AssessTrueFromUser fact)
        {
            string strSQL = "";
            strSQL = "delete  AssessTrueFrom where TableID=@TableID and RoleID=@RoleID";
            SqlCommand cmd = new SqlCommand(strSQL, cn);
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            // The child rows go only when the parent row of this RoleID was deleted.
            if (cmd.ExecuteNonQuery() == 0) return;
            // Children are matched on their AssessTrueFromID column, which InsertChild fills from
            // fact.AssessTrueFromID, not on their own TableID.
            strSQL = "delete  AssessTrueFromChild where AssessTrueFromID=@TableID";
            cmd.CommandText = strSQL;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Removes one child row by its own TableID and RoleID and leaves the parent row alone. The
        /// affected row count is ignored, so a row that does not exist raises no error.
        /// </summary>
        private void DeleteChild(SqlConnection cn, ref AssessTrueFromUser fact)
        {
            string strSQL = "";
            strSQL = "delete  AssessTrueFromChild where TableID=@TableID and RoleID=@RoleID";
            SqlCommand cmd = new SqlCommand(strSQL, cn);
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Inserts a parent row and reads back, in the same batch, the identity the database
        /// assigned, storing it in fact.TableID. Columns missing from the list, such as AssessTo,
        /// DataTo, RootCondition and StopCondition, get whatever the table supplies and are set
        /// later by Update or the other update methods.
        /// </summary>
        private void Insert(SqlConnection cn, ref AssessTrueFromUser fact)
        {
            string strSQL = "";

            strSQL = "insert into  AssessTrueFrom (RoleID,TypeID,TemplateID,TemplateIDValue,AssessFromID,PartName,MainDemoName,PositionName,TrueFromUserType,RoleStr,RoleStrValue,SolutionStepKey,SolutionStepKeyValue,UserKeyStr,StepType,stepPassCondition,stepPassConditionPower,AssessOrder,ActionStr,Root) values (@RoleID,@TypeID,@TemplateID,@TemplateIDValue,@AssessFromID,@PartName,@MainDemoName,@PositionName,@TrueFromUserType,@RoleStr,@RoleStrValue,@SolutionStepKey,@SolutionStepKeyValue,@UserKeyStr,@StepType,@stepPassCondition,@stepPassConditionPower,@AssessOrder,@ActionStr,@Root);select SCOPE_IDENTITY()";
              
            SqlCommand cmd = new SqlCommand(strSQL, cn);

            cmd.Parameters.Clear();
            // SqlClient binds parameters by name, so the order they are added in need not match
            // the column list in the statement.
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            
            cmd.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cmd.Parameters.AddWithValue("@TemplateID", fact.TemplateID);
            cmd.Parameters.AddWithValue("@TemplateIDValue", fact.TemplateIDValue);
            cmd.Parameters.AddWithValue("@AssessFromID", fact.AssessFromID);
            
            cmd.Parameters.AddWithValue("@PartName", fact.PartName);
            // The MainDemoName column is filled from fact.UserName. UpdateUserFix uses the same
            // pairing, so both write paths agree.
            cmd.Parameters.AddWithValue("@MainDemoName", fact.UserName);
           
            cmd.Parameters.AddWithValue("@TrueFromUserType", fact.TrueFromUserType);
            cmd.Parameters.AddWithValue("@PositionName", fact.PositionName);
            cmd.Parameters.AddWithValue("@Root", fact.Root);
            cmd.Parameters.AddWithValue("@ActionStr", fact.ActionStr);
            cmd.Parameters.AddWithValue("@RoleStr", fact.RoleStr);
            cmd.Parameters.AddWithValue("@RoleStrValue", fact.RoleStrValue);
            cmd.Parameters.AddWithValue("@SolutionStepKey", fact.SolutionStepKey);
            cmd.Parameters.AddWithValue("@SolutionStepKeyValue", fact.SolutionStepKeyValue);
            cmd.Parameters.AddWithValue("@UserKeyStr", fact.UserKeyStr);
            cmd.Parameters.AddWithValue("@StepType", fact.StepType);
            cmd.Parameters.AddWithValue("@stepPassCondition", fact.stepPassCondition);
            cmd.Parameters.AddWithValue("@stepPassConditionPower", fact.stepPassConditionPower);
            
            // An empty AssessOrder is stored as NULL, not as an empty string. Update follows the
            // same rule, but UpdateChild does not.
            if (fact.AssessOrder != "")
            {
                cmd.Parameters.AddWithValue("@AssessOrder", fact.AssessOrder);
            }
            else
            {
                cmd.Parameters.AddWithValue("@AssessOrder", DBNull.Value);
            }

            // SCOPE_IDENTITY returns the identity created in this scope as a numeric value. For
            // example, a decimal 42 becomes the string "42" and then the long 42 stored in
            // TableID.
            string s = cmd.ExecuteScalar().ToString();
            long valueReturned = System.Convert.ToInt64(s);
            fact.TableID = valueReturned;
        }
        /// <summary>
        /// Inserts a child row linked to its parent through fact.AssessTrueFromID and overwrites
        /// fact.TableID with the child's own new identity. After this call the object identifies
        /// the child row, and later edit or delete calls go to the child table.
        /// </summary>
        private void InsertChild(SqlConnection cn, ref AssessTrueFromUser fact)
        {
            string strSQL = "";

            strSQL = "insert into  AssessTrueFromChild (RoleID,AssessTrueFromID,TypeID,TemplateID,TemplateIDValue,AssessFromID,PartName,MainDemoName,PositionName,TrueFromUserType,UserKeyStr) values (@RoleID,@AssessTrueFromID,@TypeID,@TemplateID,@TemplateIDValue,@AssessFromID,@PartName,@MainDemoName,@PositionName,@TrueFromUserType,@UserKeyStr);select SCOPE_IDENTITY()";

            SqlCommand cmd = new SqlCommand(strSQL, cn);

            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);


            cmd.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cmd.Parameters.AddWithValue("@AssessTrueFromID", fact.AssessTrueFromID);
            cmd.Parameters.AddWithValue("@TemplateID", fact.TemplateID);
            cmd.Parameters.AddWithValue("@TemplateIDValue", fact.TemplateIDValue);
            cmd.Parameters.AddWithValue("@AssessFromID", fact.AssessFromID);

            cmd.Parameters.AddWithValue("@PartName", fact.PartName);
            cmd.Parameters.AddWithValue("@MainDemoName", fact.UserName);

            cmd.Parameters.AddWithValue("@PositionName", fact.PositionName);
            cmd.Parameters.AddWithValue("@TrueFromUserType", fact.TrueFromUserType);
            cmd.Parameters.AddWithValue("@UserKeyStr", fact.UserKeyStr);

            string s = cmd.ExecuteScalar().ToString();
            long valueReturned = System.Convert.ToInt64(s);
            fact.TableID = valueReturned;
        }
        /// <summary>
        /// Rewrites only the six listed columns of the parent row matching both TableID and RoleID,
        /// leaving columns such as PartName and RoleStr as they were. When RoleID does not match,
        /// no row changes and no error is raised.
        /// </summary>
        private void Update(SqlConnection cn, ref AssessTrueFromUser fact)
        {
            string strSQL = "";

              strSQL = "Update AssessTrueFrom set AssessTo=@AssessTo,ItemIDStr=@ItemIDStr,ActionStr=@ActionStr,DataTo=@DataTo,DataItemIDStr=@DataItemIDStr,AssessOrder=@AssessOrder where TableID=@TableID and RoleID=@RoleID";
            SqlCommand cmd = new SqlCommand(strSQL, cn);

            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);

            cmd.Parameters.AddWithValue("@AssessTo", fact.AssessTo);
            cmd.Parameters.AddWithValue("@ItemIDStr", fact.ItemIDStr);
            cmd.Parameters.AddWithValue("@ActionStr", fact.ActionStr);
            if (fact.AssessOrder != "")
            {
                cmd.Parameters.AddWithValue("@AssessOrder", fact.AssessOrder);
            }
            else
            {
                cmd.Parameters.AddWithValue("@AssessOrder", DBNull.Value);
            }
            cmd.Parameters.AddWithValue("@DataTo", fact.DataTo);
            cmd.Parameters.AddWithValue("@DataItemIDStr", fact.DataItemIDStr);

            cmd.Parameters.AddWithValue("@TableID", fact.TableID);

            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Changes only AssessOrder on the child row. Unlike Update, an empty AssessOrder is sent
        /// as an empty string rather than NULL.
        /// </summary>
        private void UpdateChild(SqlConnection cn, ref AssessTrueFromUser fact)
        {
            string strSQL = "";

            strSQL = "Update AssessTrueFromChild set AssessOrder=@AssessOrder where TableID=@TableID and RoleID=@RoleID";
            SqlCommand cmd = new SqlCommand(strSQL, cn);

            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@AssessOrder", fact.AssessOrder);

            cmd.Parameters.AddWithValue("@TableID", fact.TableID);

            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Sets the two role columns of one parent row. An empty RoleStr becomes NULL, while
        /// RoleStrValue is written exactly as given, even when empty.
        /// </summary>
        public void UpdateRole(ref AssessTrueFromUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();

                string strSQL = "";

                strSQL = "Update AssessTrueFrom set RoleStr=@RoleStr,RoleStrValue=@RoleStrValue where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cmd = new SqlCommand(strSQL, cn);

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                if (fact.RoleStr == "")
                {
                    cmd.Parameters.AddWithValue("@RoleStr", DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@RoleStr", fact.RoleStr);
                }
                cmd.Parameters.AddWithValue("@RoleStrValue", fact.RoleStrValue);

                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Follows the same pattern as UpdateRole for the solution step pair. An empty
        /// SolutionStepKey is stored as NULL and SolutionStepKeyValue is written as given.
        /// </summary>
        public void UpdateStep(ref AssessTrueFromUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();

                string strSQL = "";

             strSQL = "Update AssessTrueFrom set SolutionStepKey=@SolutionStepKey,SolutionStepKeyValue=@SolutionStepKeyValue where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cmd = new SqlCommand(strSQL, cn);

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                if (fact.SolutionStepKey == "")
                {
                    cmd.Parameters.AddWithValue("@SolutionStepKey", DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@SolutionStepKey", fact.SolutionStepKey);
                }
                cmd.Parameters.AddWithValue("@SolutionStepKeyValue", fact.SolutionStepKeyValue);

                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Rewrites the role pair together with UserKeyStr and PartName in one statement, so the
        /// four columns change together or not at all. RoleStr follows the same empty-to-NULL rule
        /// as in UpdateRole, and the other three are written as given.
        /// </summary>
        public void UpdateUserKeyStr(ref AssessTrueFromUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();

                string strSQL = "";

               strSQL = "Update AssessTrueFrom set RoleStr=@RoleStr,RoleStrValue=@RoleStrValue,UserKeyStr=@UserKeyStr,PartName=@PartName where TableID=@TableID and RoleID=@RoleID";


                SqlCommand cmd = new SqlCommand(strSQL, cn);

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                if (fact.RoleStr == "")
                {
                    cmd.Parameters.AddWithValue("@RoleStr", DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@RoleStr", fact.RoleStr);
                }
                cmd.Parameters.AddWithValue("@RoleStrValue", fact.RoleStrValue);
                cmd.Parameters.AddWithValue("@UserKeyStr", fact.UserKeyStr);
                cmd.Parameters.AddWithValue("@PartName", fact.PartName);

                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Rewrites five columns that Insert also fills from the same fields, letting a caller
        /// change them once the row exists. As in Insert, MainDemoName takes fact.UserName.
        /// </summary>
        public void UpdateUserFix(ref AssessTrueFromUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();

                string strSQL = "";

                strSQL = "Update AssessTrueFrom set AssessFromID=@AssessFromID,MainDemoName=@MainDemoName,PartName=@PartName,StepType=@StepType,TrueFromUserType=@TrueFromUserType  where TableID=@TableID and RoleID=@RoleID";


                SqlCommand cmd = new SqlCommand(strSQL, cn);

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@AssessFromID", fact.AssessFromID);
                cmd.Parameters.AddWithValue("@MainDemoName", fact.UserName);
                cmd.Parameters.AddWithValue("@PartName", fact.PartName);
                cmd.Parameters.AddWithValue("@StepType", fact.StepType);
                cmd.Parameters.AddWithValue("@TrueFromUserType", fact.TrueFromUserType);
 
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets only RootCondition, a column Insert never writes, on the parent row matching
        /// TableID and RoleID. The value is passed as given, with no empty-to-NULL step.
        /// </summary>
        public void UpdateRootCondition(ref AssessTrueFromUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();

                string strSQL = "";

                strSQL = "Update AssessTrueFrom set RootCondition=@RootCondition where TableID=@TableID and RoleID=@RoleID";


                SqlCommand cmd = new SqlCommand(strSQL, cn);

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@RootCondition", fact.RootCondition);
                
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets only StopCondition, which Insert also never writes, using the same TableID and
        /// RoleID match and no empty-to-NULL step.
        /// </summary>
        public void UpdateStopCondition(ref AssessTrueFromUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();

                string strSQL = "";

                strSQL = "Update AssessTrueFrom set StopCondition=@StopCondition where TableID=@TableID and RoleID=@RoleID";


                SqlCommand cmd = new SqlCommand(strSQL, cn);

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@StopCondition", fact.StopCondition);

                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();
            }
        }

        public void UpdateDepart(ref AssessTrueFromUser fact)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();

                string strSQL = "";

                strSQL = "Update AssessTrueFrom set DepartKey=@DepartKey,PartName=@DepartName where TableID=@TableID and RoleID=@RoleID";
                SqlCommand cmd = new SqlCommand(strSQL, cn);

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                if (fact.DepartKey == "")
                {
                    cmd.Parameters.AddWithValue("@DepartKey", DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@DepartKey", fact.DepartKey);
                }
                cmd.Parameters.AddWithValue("@DepartName", fact.PartName);

                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();
            }
        }
    }
   
}
