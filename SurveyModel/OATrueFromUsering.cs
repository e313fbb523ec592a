/*
 * Persists OATrueFromUser objects as rows of the OATrueFrom table and of its child table
 * OATrueFromChild, using the "HROK" connection string from configuration. SaveSingle and
 * SaveSingleChild handle add, edit and delete: they read updateTag and call the matching private
 * method on one shared connection. After an insert they store the new identity in TableID. The
 * remaining public Update methods each rewrite a small group of OATrueFrom columns. Each public
 * call opens and disposes its own connection, and no call uses a transaction.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;


namespace SurveyModel
{
    public class OATrueFromUsering
    {
        /// <summary>
        /// Load overwrites this field with a new object on each call.
        /// </summary>
        private OATrueFromUser _OATrueFromUser;
        public OATrueFromUsering()
        {
        }
        public void Load()
        {
            _OATrueFromUser = new OATrueFromUser();
        }

        /// <summary>
        /// A tag other than "add", "edit" or "del", including an empty one, still opens a
        /// connection but writes nothing. The comparison is case-sensitive, so "Add" also falls
        /// through.
        /// </summary>
        public  void SaveSingle(ref OATrueFromUser fact)
        {

            // The using block disposes the connection even when a statement throws, so a failed
            // insert leaves no connection open.
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                if (fact.updateTag == "add")
                {

                    Insert(cn, ref fact);
                    // Switching the tag to "edit" makes a repeated SaveSingle on the same object
                    // update the row whose identity Insert just stored, instead of inserting a
                    // duplicate.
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
         /// Uses the same dispatch as SaveSingle, but against OATrueFromChild. After an add,
         /// TableID holds the child row's identity, not the parent's.
         /// </summary>
         public  void SaveSingleChild(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                if (fact.updateTag == "add")
                {

                    InsertChild(cn, ref fact);
                    fact.updateTag = "edit";
                }
                else if (fact.updateTag == "edit")
                {
                    UpdateChild(cn, ref fact);
                }
                else if (fact.updateTag == "del")
                {
                    DeleteChild(cn, ref fact);
                }
            }
        }





        /// <summary>
        /// Removes the step and, when it was removed, every child row of that step. The two deletes are not atomic,
        /// so a failure after the first one leaves orphaned child rows.
        /// </summary>
        private void Delete(SqlConnection cn, ref OATrueFromUser fact)
        {


            string strcmd = "";

            strcmd = "delete  OATrueFrom "
                    + " where TableID=@TableID and RoleID=@RoleID";

            SqlCommand cmd = new SqlCommand(strcmd, cn);

            cmd.Parameters.Clear();


            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            // The child rows go only when the parent row of this RoleID was deleted.
            if (cmd.ExecuteNonQuery() == 0) return;


            // Child rows are matched only by their OATrueFromID link, so every child of this
            // parent is removed whatever its RoleID.
            strcmd = "delete  OATrueFromChild "
                    + " where OATrueFromID=@TableID";

            cmd.CommandText = strcmd;
            // The command object is reused, so its parameters are cleared first; this way @TableID
            // is not added a second time next to the first one.
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            cmd.ExecuteNonQuery();


        }

        /// <summary>
        /// Removes one child row by its own TableID and RoleID. The parent row and sibling child
        /// rows stay, and a match of zero rows raises no error.
        /// </summary>
        private void DeleteChild(SqlConnection cn, ref OATrueFromUser fact)
        {


            string strcmd = "";

            strcmd = "delete  OATrueFromChild "
                    + " where TableID=@TableID and RoleID=@RoleID";

            SqlCommand cmd = new SqlCommand(strcmd, cn);

            cmd.Parameters.Clear();


            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);
            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// ExecuteScalar runs both statements of the batch. The insert yields no result set, so the
        /// first value returned is the one from the SCOPE_IDENTITY select.
        /// </summary>
        private void Insert(SqlConnection cn, ref OATrueFromUser fact)
        {


            string strcmd = "insert into "
                + " OATrueFrom (RoleID,TypeID,TemplateID,TemplateIDValue,OAFromID,PartName,MainDemoName"
                + ",PositionName,TrueFromUserType,RoleStr,RoleStrValue"
                + ",SolutionStepKey,SolutionStepKeyValue,UserKeyStr"
                + ",StepType,stepPassCondition,stepPassConditionPower,OAOrder,ActionStr,Root"
                + ") values ("
                + "@RoleID,@TypeID,@TemplateID,@TemplateIDValue,@OAFromID,@PartName,@UserName,@PositionName"
                + ",@TrueFromUserType,@RoleStr,@RoleStrValue "
                + ",@SolutionStepKey,@SolutionStepKeyValue,@UserKeyStr"
                + ",@StepType,@stepPassCondition,@stepPassConditionPower,@OAOrder,@ActionStr,@Root"
                        + ");select SCOPE_IDENTITY()";
            SqlCommand cmd = new SqlCommand(strcmd, cn);

            cmd.Parameters.Clear();
            // SqlClient binds parameters by name, so the order of these calls does not have to
            // follow the column list.
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cmd.Parameters.AddWithValue("@TemplateID", fact.TemplateID);
            cmd.Parameters.AddWithValue("@TemplateIDValue", fact.TemplateIDValue);
            cmd.Parameters.AddWithValue("@OAFromID", fact.OAFromID);
            cmd.Parameters.AddWithValue("@PartName", fact.PartName);
            // The UserName field is stored in the MainDemoName column. The parameter is named
            // @UserName because that is the placeholder in the VALUES list.
            cmd.Parameters.AddWithValue("@UserName", fact.UserName);
            cmd.Parameters.AddWithValue("@PositionName", fact.PositionName);
            cmd.Parameters.AddWithValue("@TrueFromUserType", fact.TrueFromUserType);
            cmd.Parameters.AddWithValue("@RoleStr", fact.RoleStr);
            cmd.Parameters.AddWithValue("@RoleStrValue", fact.RoleStrValue);
            cmd.Parameters.AddWithValue("@SolutionStepKey", fact.SolutionStepKey);
            cmd.Parameters.AddWithValue("@SolutionStepKeyValue", fact.SolutionStepKeyValue);
            cmd.Parameters.AddWithValue("@UserKeyStr", fact.UserKeyStr);
            cmd.Parameters.AddWithValue("@ActionStr", fact.ActionStr);
            cmd.Parameters.AddWithValue("@StepType", fact.StepType);
            cmd.Parameters.AddWithValue("@stepPassCondition", fact.stepPassCondition);
            cmd.Parameters.AddWithValue("@stepPassConditionPower", fact.stepPassConditionPower);
            cmd.Parameters.AddWithValue("@Root", fact.Root);
            // An empty OAOrder is stored as NULL rather than as an empty string. Any other value
            // is passed as its string text.
            if (fact.OAOrder != "")
            {
                cmd.Parameters.AddWithValue("@OAOrder", fact.OAOrder);
            }
            else
            {
                cmd.Parameters.AddWithValue("@OAOrder", DBNull.Value);
            }

            // SCOPE_IDENTITY returns a decimal, which goes through ToString and then long.Parse:
            // an identity of 42 becomes "42" and then 42. If no identity was produced, the scalar
            // is DBNull, whose text is empty, and long.Parse throws.
            string strIdentity = cmd.ExecuteScalar().ToString();
            long newIdentity = long.Parse(strIdentity);
            // TableID is written only after the insert has succeeded. From then on the caller's
            // object addresses the new row for later updates and deletes.
            fact.TableID = newIdentity;



            
          

        }

        /// <summary>
        /// Links the child to its parent through fact.OATrueFromID, which must hold the parent's
        /// TableID because Delete removes children by that value. OAOrder is not part of this
        /// insert and is written only by UpdateChild.
        /// </summary>
        private void InsertChild(SqlConnection cn, ref OATrueFromUser fact)
        {


            string strcmd = "insert into "
                + " OATrueFromChild (RoleID,OATrueFromID,TypeID,TemplateID,TemplateIDValue,OAFromID,PartName,MainDemoName"
                + ",PositionName,TrueFromUserType,UserKeyStr"
                + ") values ("
                + "@RoleID,@OATrueFromID,@TypeID,@TemplateID,@TemplateIDValue,@OAFromID,@PartName,@MainDemoName,@PositionName"
                + ",@TrueFromUserType,@UserKeyStr"
                        + ");select SCOPE_IDENTITY()";
            SqlCommand cmd = new SqlCommand(strcmd, cn);

            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@TypeID", fact.TypeID);
            cmd.Parameters.AddWithValue("@OATrueFromID", fact.OATrueFromID);
            cmd.Parameters.AddWithValue("@TemplateID", fact.TemplateID);
            cmd.Parameters.AddWithValue("@TemplateIDValue", fact.TemplateIDValue);
            cmd.Parameters.AddWithValue("@OAFromID", fact.OAFromID);
            cmd.Parameters.AddWithValue("@PartName", fact.PartName);
            // As in Insert, the UserName field fills the MainDemoName column.
            cmd.Parameters.AddWithValue("@MainDemoName", fact.UserName);
            cmd.Parameters.AddWithValue("@PositionName", fact.PositionName);
            cmd.Parameters.AddWithValue("@TrueFromUserType", fact.TrueFromUserType);
            cmd.Parameters.AddWithValue("@UserKeyStr", fact.UserKeyStr);

            string strIdentity = cmd.ExecuteScalar().ToString();
            long newIdentity = long.Parse(strIdentity);
            // fact.TableID now holds the child's identity and overwrites its earlier value, so
            // UpdateChild and DeleteChild on this object target the child row.
            fact.TableID = newIdentity;







        }


        /// <summary>
        /// An edit through SaveSingle changes only ActionStr and OAOrder; other columns change only
        /// through the public Update methods below. Unlike Insert, this method sends an empty
        /// OAOrder as an empty string, not as NULL.
        /// </summary>
        private void Update(SqlConnection cn, ref OATrueFromUser fact)
        {


            string strcmd = "";

            strcmd = "Update OATrueFrom set ActionStr=@ActionStr, OAOrder=@OAOrder "
                    + " where TableID=@TableID and RoleID=@RoleID";

            SqlCommand cmd = new SqlCommand(strcmd, cn);

            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@ActionStr", fact.ActionStr);
            cmd.Parameters.AddWithValue("@OAOrder", fact.OAOrder);
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);



            // If no row matches the TableID and RoleID pair, the statement affects nothing and
            // raises no exception. The same holds for every update here.
            cmd.ExecuteNonQuery();





        }

        /// <summary>
        /// Rewrites only OAOrder of one child row, matched by the child's own TableID and RoleID.
        /// An empty OAOrder is written as an empty string.
        /// </summary>
        private void UpdateChild(SqlConnection cn, ref OATrueFromUser fact)
        {


            string strcmd = "";

            strcmd = "Update OATrueFromChild set OAOrder=@OAOrder "
                    + " where TableID=@TableID and RoleID=@RoleID";

            SqlCommand cmd = new SqlCommand(strcmd, cn);

            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
            cmd.Parameters.AddWithValue("@OAOrder", fact.OAOrder);
            cmd.Parameters.AddWithValue("@TableID", fact.TableID);



            cmd.ExecuteNonQuery();





        }

        /// <summary>
        /// An empty RoleStr is written as NULL, while RoleStrValue is written exactly as given.
        /// Clearing the role therefore leaves NULL in one column and an empty string in the other.
        /// </summary>
        public  void UpdateRole(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set RoleStr=@RoleStr,RoleStrValue=@RoleStrValue "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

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
        /// Follows the same pattern as UpdateRole: an empty SolutionStepKey becomes NULL, and
        /// SolutionStepKeyValue is written unchanged.
        /// </summary>
        public void UpdateStep(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set SolutionStepKey=@SolutionStepKey,SolutionStepKeyValue=@SolutionStepKeyValue "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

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
        /// Writes UserKeyStr and PartName in one statement. UpdateUserFix and UpdateDepart also
        /// write PartName, so whichever of the three runs last decides the stored value.
        /// </summary>
        public void UpdateUserKeyStr(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set UserKeyStr=@UserKeyStr,PartName=@PartName "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@UserKeyStr", fact.UserKeyStr);
                cmd.Parameters.AddWithValue("@PartName", fact.PartName);
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();

            }

        }

        /// <summary>
        /// Again stores the UserName field in MainDemoName. None of the five values is mapped to
        /// NULL when it is empty.
        /// </summary>
        public void UpdateUserFix(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set OAFromID=@OAFromID,MainDemoName=@MainDemoName,PartName=@PartName,StepType=@StepType,TrueFromUserType=@TrueFromUserType "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
               
                cmd.Parameters.AddWithValue("@OAFromID", fact.OAFromID);
                cmd.Parameters.AddWithValue("@MainDemoName", fact.UserName);
                cmd.Parameters.AddWithValue("@PartName", fact.PartName);
              cmd.Parameters.AddWithValue("@StepType", fact.StepType);
                cmd.Parameters.AddWithValue("@TrueFromUserType", fact.TrueFromUserType);
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();

            }

        }

        /// <summary>
        /// Insert does not set SelectConditionStr, so a new row gets this column only through this
        /// call.
        /// </summary>
        public void UpdateSelectConditionStr(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set SelectConditionStr=@SelectConditionStr "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@SelectConditionStr", fact.SelectConditionStr);
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();

            }

        }
        /// <summary>
        /// RootCondition, like SubFlow, StopCondition and DepartKey, is absent from Insert, so each
        /// of these values reaches the row only through its own method.
        /// </summary>
        public void UpdateRootCondition(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set RootCondition=@RootCondition "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@RootCondition", fact.RootCondition);
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();

            }

        }

        /// <summary>
        /// SubFlow is written as given, and an empty value is stored as an empty string.
        /// </summary>
        public void UpdateSubFlow(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set SubFlow=@SubFlow "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@SubFlow", fact.SubFlow);
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();

            }

        }

        /// <summary>
        /// StopCondition is written as given, and an empty value is stored as an empty string, not
        /// NULL.
        /// </summary>
        public void UpdateStopCondition(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set StopCondition=@StopCondition "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

                cmd.Parameters.Clear();

                cmd.Parameters.AddWithValue("@RoleID", fact.RoleID);
                cmd.Parameters.AddWithValue("@StopCondition", fact.StopCondition);
                cmd.Parameters.AddWithValue("@TableID", fact.TableID);

                cmd.ExecuteNonQuery();

            }

        }

        public void UpdateDepart(ref OATrueFromUser fact)
        {

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HROK"].ConnectionString))
            {
                cn.Open();
                string strcmd = "";

                strcmd = "Update OATrueFrom set DepartKey=@DepartKey,PartName=@DepartName "
                        + " where TableID=@TableID and RoleID=@RoleID";

                SqlCommand cmd = new SqlCommand(strcmd, cn);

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
