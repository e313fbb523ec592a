/*
 * Writes one DimStruc dimension row to the table named by its TargetTable, on a connection the
 * caller has already opened. It chooses an insert, an update or a soft delete from updateTag. For
 * "Complex" dimensions each step is mirrored in the table named by AttriTable, keyed by the same
 * OLAPKey. Afterwards the methods empty per-cube-type code caches held in static dictionaries on
 * DLLforSatisfyWeb, and for agents they also update that class's agent user cache. The cube type
 * is TargetTable with "OLAP" and "Dim" removed.
 */
using System;
using System.Data.SqlClient;
using DLLforSatisfyWeb;
using System.Collections.Generic;

namespace SurveyModel
{
    public class DimStrucing
    {
        private DimStruc _DimStruc;
        public DimStrucing()
        {

        }

        public void Load()
        {
            _DimStruc = new DimStruc();
        }

        /// <summary>
        /// Trims the name, wraps it in brackets for SQL Server and doubles any closing bracket so
        /// the name cannot end the quoting early; for example " my]col " becomes "[my]]col]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Trim().Replace("]", "]]") + "]";
        }


        /// <summary>
        /// The connection must already be open, since nothing here opens or closes it. Any
        /// updateTag other than "add", "edit" or "del" does nothing.
        /// </summary>
        public void SaveSingle( SqlConnection cn,ref DimStruc fact)
        {
                if (fact.updateTag == "add")
                {
                    Insert(cn, ref fact);
                    // Switching the tag means a second SaveSingle on the same object updates the
                    // row just inserted, using the OLAPKey that Insert wrote back, instead of
                    // inserting a duplicate.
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
        /// <summary>
        /// Soft delete: rows are flagged ifDel=1 with an EndTime rather than removed. The item
        /// itself is matched by OLAPKey and RoleID. Its descendants, as listed by the getChildren
        /// stored procedure, are then flagged the same way and the caches are emptied.
        /// </summary>
        private void Delete(SqlConnection cn, ref DimStruc fact)
        {
            string Script = "";

            DLLforSatisfyWeb.DLLforSatisfyWeb dll2 = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            // The agent table also gets fixed close and leave-reason columns set in the same
            // statement; other tables only get ifDel and EndTime.
            if (fact.TargetTable == "OLAPAgentDim" )
                Script = "Update " + QuoteName(fact.TargetTable) + " set ifDel=1,EndTime=@EndTime,IfCloseKey='2',IfCloseKeyValue='关闭',LeaveResonKey='61',LeaveResonKeyValue='删除' where OLAPKey=@OLAPKey and RoleID=@RoleID";
            else
                Script = "Update " + QuoteName(fact.TargetTable) + " set ifDel=1,EndTime=@EndTime where OLAPKey=@OLAPKey and RoleID=@RoleID";

                SqlCommand UpdateKori = new SqlCommand(Script, cn);

                // One timestamp is taken and reused, so the item, its attribute row and its
                // descendants all get the same EndTime.
                DateTime now = System.DateTime.Now;
                    UpdateKori.Parameters.Clear();
                UpdateKori.Parameters.AddWithValue("@RoleID", fact.RoleID);
                UpdateKori.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                UpdateKori.Parameters.AddWithValue("@EndTime", now);
                UpdateKori.ExecuteNonQuery();
         
                // Only attribute rows that are still live (ifDel=0) are closed, so an already
                // closed history row keeps its earlier EndTime; the closed rows get ifLeaveKey 2.
                if (fact.DimType == "Complex")
                {
                    Script = "Update " + QuoteName(fact.AttriTable) + " set ifDel=1,EndTime=@EndTime,ifLeaveKey=@ifLeaveKey where OLAPKey=@OLAPKey and ifDel=0  and RoleID=@RoleID";

                    UpdateKori.CommandText = Script;
                    UpdateKori.Parameters.Clear();
                    UpdateKori.Parameters.AddWithValue("@RoleID", fact.RoleID);
                    UpdateKori.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
                    UpdateKori.Parameters.AddWithValue("@ifLeaveKey", 2);
                    UpdateKori.Parameters.AddWithValue("@EndTime", now);
                    UpdateKori.ExecuteNonQuery();
                }
                string WorkIDstr2 = "";
                // Both substrings are removed wherever they occur: "OLAPAgentDim" gives "AgentDim"
                // and then "Agent", which is the key passed to getChildren and used for the cache
                // dictionaries.
                string cubertype = fact.TargetTable.Replace("OLAP", "").Replace("Dim", "");
                // The batch declares an output variable, lets getChildren fill it for this cube
                // type and key, and then selects it, so ExecuteScalar returns the descendant key
                // list as one string.
                WorkIDstr2 = "DECLARE @Result varchar(max) "; //建立变量
                WorkIDstr2 = WorkIDstr2 + " set @result = '' ";
                WorkIDstr2 = WorkIDstr2 + "exec [getChildren] @CubeType,@OLAPKeyStr,'',@Result output";

                WorkIDstr2 = WorkIDstr2 + " select @Result ";
                UpdateKori.Parameters.Clear();
                UpdateKori.Parameters.AddWithValue("@CubeType", cubertype);
                UpdateKori.Parameters.AddWithValue("@OLAPKeyStr", fact.OLAPKey.ToString());
                UpdateKori.CommandText = WorkIDstr2;
                // A CommandTimeout of 0 makes ADO.NET wait for the batch without a time limit, and
                // it stays 0 for the later commands run on this SqlCommand.
                UpdateKori.CommandTimeout = 0;
                string WorkIDstr = (string)UpdateKori.ExecuteScalar();

                // An empty result means there are no descendants, so the child updates and the
                // cache clearing below are skipped.
                if (WorkIDstr != "")
                {
                      // The getChildren text is placed verbatim inside IN (...), so it must be a
                      // comma-separated list of keys. These updates filter only by that list, not
                      // by RoleID, and the agent branch keeps two fixed keys out.
                      if (fact.TargetTable == "OLAPAgentDim")
                  Script = "Update " + QuoteName(fact.TargetTable) + " set ifDel=1,EndTime=@EndTime,IfCloseKey='2',IfCloseKeyValue='关闭',LeaveResonKey='61',LeaveResonKeyValue='删除' where OLAPKey in (" + WorkIDstr + ") and OLAPKey <> 975 and OLAPKey<>475";
                      else
                  Script = "Update " + QuoteName(fact.TargetTable) + " set ifDel=1,EndTime=@EndTime where OLAPKey in (" + WorkIDstr + ")";
                  
                    UpdateKori.CommandText = Script;


                    UpdateKori.Parameters.Clear();
                    UpdateKori.Parameters.AddWithValue("@EndTime", now);
                    UpdateKori.ExecuteNonQuery();


                    if (fact.DimType == "Complex")
                    {
            
                        Script = "Update " + QuoteName(fact.AttriTable) + " set ifDel=1,EndTime=@EndTime,ifLeaveKey=@ifLeaveKey where  OLAPKey in (" + WorkIDstr + ") and ifDel=0 and OLAPKey <> 975 and OLAPKey<>475";
                        UpdateKori.CommandText = Script;
                        UpdateKori.Parameters.Clear();
                        UpdateKori.Parameters.AddWithValue("@ifLeaveKey", 2);
                        UpdateKori.Parameters.AddWithValue("@EndTime", now);
                        UpdateKori.ExecuteNonQuery();
                    }


                    // The leaf/complex and non-leaf caches for this cube type are emptied in
                    // place; the dictionaries themselves stay registered under the cube type.
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex.ContainsKey(cubertype))
                    {
                        Dictionary<string, string> UserArrayLeafComplexRoleID =
                              DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayLeafComplex[cubertype];
 
                         UserArrayLeafComplexRoleID.Clear(); //清掉该代表节点的码缓存数组
                    }
                    if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayNoLeaf.ContainsKey(cubertype))
                    {
                            Dictionary<string, string> UserArrayNoLeafRoleID =
                            DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayNoLeaf[cubertype];
                                                
                            UserArrayNoLeafRoleID.Clear(); //清掉该代表节点的码缓存数组
                    }
                    // For the agent table the agent user cache gets the "clear" action with no row
                    // data, whereas Insert and Update pass the changed row.
                    if (fact.TargetTable == "OLAPAgentDim")
                    {
                        dll2.UpdateAgentUserCach(null, "OLAPKey", "clear");
                    }
                }
                dll2.DisposeAll();
        }

        /// <summary>
        /// Inserts the item with a new StartTime and reads the identity back into fact.OLAPKey. It
        /// then adds the matching attribute row for Complex dimensions, empties the non-leaf cache
        /// and, for agents, adds the row to the agent user cache.
        /// </summary>
        private void Insert(SqlConnection cn, ref DimStruc fact)
        {

            DLLforSatisfyWeb.DLLforSatisfyWeb dll2 = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            dll2.cnOKcon = cn;
            string Script = "";
            Script = "";
            string cubertype = fact.TargetTable.Replace("OLAP", "").Replace("Dim", "");
            // InputType and InputValue carry extra columns as parallel comma-separated lists; when
            // InputType is empty, only the fixed columns are written.
            if (fact.InputType != "")
            {
                Script = ("insert into  " + (QuoteName(fact.TargetTable) + "(RoleID,MainDemoName,Script,FatherKey,FatherKeyValue,ifLeaf,Level,StartTime") + ",FastCode,ShowOrder,SaaSClientKey");

                // Each name is bracket-quoted and appended after SaaSClientKey, so its position
                // matches the @InputValue placeholder with the same index.
                string[] cubetypelist = fact.InputType.Split(char.Parse(","));
                for (int i = 0; i < cubetypelist.Length; i++)
                {
                    Script = Script + "," + QuoteName(cubetypelist[i]);
                }
                Script = Script + ") values (@RoleID,@MainDemoName,@Script,@FatherKey,@FatherKeyValue,@ifLeaf,@Level,@StartTime,@FastCode,@ShowOrder,@SaaSClientKey";
                // Placeholders are counted from InputValue: "Area,Grade" with "North,3" gives
                // columns [Area],[Grade] and values @InputValue0,@InputValue1. If the lists differ
                // in length, the column and value counts differ and SQL Server rejects the insert.
                // A value that contains a comma splits into two.
                string[] cubetypeValuelist = fact.InputValue.Split(char.Parse(","));
                for (int j = 0; j < cubetypeValuelist.Length; j++)
                {
                    Script = Script + ",@InputValue" + j;
                }
                // SCOPE_IDENTITY returns the identity made by this insert in this scope, so
                // identities generated by triggers elsewhere do not change the key read back.
                Script = Script + ");select SCOPE_IDENTITY()";
            }
            else
            {
                Script = "insert into  " + QuoteName(fact.TargetTable) + "(RoleID,MainDemoName,Script,FatherKey,FatherKeyValue,ifLeaf,Level,StartTime,FastCode,ShowOrder,SaaSClientKey) values (@RoleID,@MainDemoName,@Script,@FatherKey,@FatherKeyValue,@ifLeaf,@Level,@StartTime,@FastCode,@ShowOrder,@SaaSClientKey);select SCOPE_IDENTITY()";
            }
            SqlCommand UpdateKori = new SqlCommand(Script, cn);
            DateTime now = System.DateTime.Now;
            UpdateKori.Parameters.Clear();
            UpdateKori.Parameters.AddWithValue("@RoleID", fact.RoleID);
            UpdateKori.Parameters.AddWithValue("@MainDemoName", fact.MainDemoName);
            UpdateKori.Parameters.AddWithValue("@Script", fact.Script);
            UpdateKori.Parameters.AddWithValue("@FatherKey", fact.FatherKey);
            UpdateKori.Parameters.AddWithValue("@FatherKeyValue", fact.FatherKeyValue);
            UpdateKori.Parameters.AddWithValue("@ifLeaf", fact.ifLeaf);
            UpdateKori.Parameters.AddWithValue("@Level", fact.Level);
            UpdateKori.Parameters.AddWithValue("@StartTime", now);
            UpdateKori.Parameters.AddWithValue("@FastCode", fact.FastCode);
            UpdateKori.Parameters.AddWithValue("@SaaSClientKey", fact.SaaSClientKey);
            // An empty ShowOrder is stored as NULL instead of an empty string.
            if (fact.ShowOrder == "")
                UpdateKori.Parameters.AddWithValue("@ShowOrder", System.DBNull.Value);
            else
                UpdateKori.Parameters.AddWithValue("@ShowOrder", fact.ShowOrder);
            if (fact.InputType != "")
            {
                string[] inputValues = fact.InputValue.Split(char.Parse(","));
                for (int j = 0; j < inputValues.Length; j++)
                {
                    UpdateKori.Parameters.AddWithValue("@InputValue" + j, inputValues[j]);
                }
            }
            // The identity comes back as a number, is turned into text and is parsed; for example,
            // 42 becomes the long 42, which the rest of this method uses as the item key.
            string result = UpdateKori.ExecuteScalar().ToString();

            long resultkey = long.Parse(result);
            fact.OLAPKey = resultkey;
            // Complex dimensions get a companion attribute row with the same OLAPKey, IfDel 0,
            // ifEnterKey 2, and the same timestamp as both StartTime and GenerateTime.
            if (fact.DimType == "Complex")
            {
                 Script = "insert into  " + QuoteName(fact.AttriTable) + "(RoleID,OLAPKey,IfDel,GenerateTime,StartTime,ifEnterKey) values (@RoleID,@OLAPKey,@IfDel,@GenerateTime,@StartTime,@ifEnterKey)";

                UpdateKori.CommandText = Script;
                UpdateKori.Parameters.Clear();
                UpdateKori.Parameters.AddWithValue("@RoleID", fact.RoleID);
                UpdateKori.Parameters.AddWithValue("@OLAPKey", resultkey);
                UpdateKori.Parameters.AddWithValue("@IfDel", 0);
                UpdateKori.Parameters.AddWithValue("@GenerateTime", now);
                UpdateKori.Parameters.AddWithValue("@StartTime", now);
                UpdateKori.Parameters.AddWithValue("@ifEnterKey", 2);

                UpdateKori.ExecuteNonQuery();

            }
        
            // Insert empties only the non-leaf cache for this cube type; the leaf/complex cache is
            // emptied only by Delete.
            if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayNoLeaf.ContainsKey(cubertype) )
            {
                    Dictionary<string, string> UserArrayNoLeafRoleID =
                        DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayNoLeaf[cubertype];

                    UserArrayNoLeafRoleID.Clear(); //清掉该代表节点的码缓存数组
            }

     
            // The comparison ignores case. The row is packed as a dictionary keyed by its OLAPKey
            // text for the agent user cache.
            if (cubertype.ToLower() == "agent")
            {
                Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>();
                Dictionary<string, string> dicvalue = new Dictionary<string, string>();
                dicvalue.Add("OLAPKey", fact.OLAPKey.ToString());
                dicvalue.Add("MainDemoName", fact.MainDemoName);
                dicvalue.Add("FatherKey", fact.FatherKey.ToString());
                dicvalue.Add("FatherKeyValue", fact.FatherKeyValue.ToString());
                dicvalue.Add("ifLeaf", fact.ifLeaf.ToString());
                dicvalue.Add("StartTime", now.ToString());
                dicvalue.Add("Ifdel", "0");
                // Extra columns are added under their own names, so they must not repeat each
                // other or the fixed keys above, or Dictionary.Add throws. InputValue also needs
                // at least as many entries as InputType.
                if (fact.InputType != "")
                {
                    string[] cubetypelist = fact.InputType.Split(char.Parse(","));
                    string[] cubetypeValuelist = fact.InputValue.Split(char.Parse(","));
                    for (int i = 0; i < cubetypelist.Length; i++)
                    {
                        dicvalue.Add(cubetypelist[i], cubetypeValuelist[i]);
                    }
                }
                dic.Add(fact.OLAPKey.ToString(), dicvalue);
                // The new row is pushed only when AgentUserCach already holds rows; when that
                // table is empty, nothing is added here.
                if (DLLforSatisfyWeb.DLLforSatisfyWeb.AgentUserCach.Rows.Count > 0)
                {
                    dll2.UpdateAgentUserCach(dic, "OLAPKey", "add");
                }
            }
           
            dll2.DisposeAll();
        }

        /// <summary>
        /// Updates the row matched by OLAPKey and RoleID with a new EditTime, optionally moving it
        /// under a new parent. It then empties the non-leaf cache and, for agents, sends the edited
        /// fields to the agent user cache.
        /// </summary>
        private void Update(SqlConnection cn, ref DimStruc fact)
        {
            string Script = "";
          
            DLLforSatisfyWeb.DLLforSatisfyWeb dll2 = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            dll2.cnOKcon = cn;

            string cubertype = fact.TargetTable.Replace("OLAP", "").Replace("Dim", "");

            if (fact.InputType != "" )
            {
                // A FatherKey of -1 leaves the parent columns out of the SET list, so the row
                // keeps its current parent.
                if (fact.FatherKey != -1)
                    Script = ("Update  " + QuoteName(fact.TargetTable) + " set MainDemoName=@MainDemoName,Script=@Script,EditTime=@EditTime,FatherKey=@FatherKey,FatherKeyValue=@FatherKeyValue,FastCode=@FastCode,ShowOrder=@ShowOrder");
                else
                    Script = ("Update  " + QuoteName(fact.TargetTable) + " set MainDemoName=@MainDemoName,Script=@Script,EditTime=@EditTime,FastCode=@FastCode,ShowOrder=@ShowOrder");

                string[] cubetypelist = fact.InputType.Split(char.Parse(","));
                string[] cubetypeValuelist = fact.InputValue.Split(char.Parse(","));
                // Each extra column is paired with the @InputValue of the same index; for example,
                // "Area,Grade" gives ,[Area]=@InputValue0,[Grade]=@InputValue1 before the WHERE
                // clause.
                for (int i = 0; i < cubetypelist.Length; i++)
                {
                    Script = Script + "," + QuoteName(cubetypelist[i]) + "=@InputValue" + i;
                }
                Script = Script + " where OLAPKey=@OLAPKey and RoleID=@RoleID";
            }
            else
            {
                if (fact.FatherKey != -1)
                    Script = "Update " + QuoteName(fact.TargetTable) + " set MainDemoName=@MainDemoName,Script=@Script,EditTime=@EditTime,FatherKey=@FatherKey,FatherKeyValue=@FatherKeyValue,FastCode=@FastCode,ShowOrder=@ShowOrder where OLAPKey=@OLAPKey and RoleID=@RoleID";
                else
                   Script = "Update " + QuoteName(fact.TargetTable) + " set MainDemoName=@MainDemoName,Script=@Script,EditTime=@EditTime,FastCode=@FastCode,ShowOrder=@ShowOrder where OLAPKey=@OLAPKey and RoleID=@RoleID"; 
            }

            SqlCommand UpdateKori = new SqlCommand(Script, cn);
           

            UpdateKori.Parameters.Clear();
            UpdateKori.Parameters.AddWithValue("@RoleID", fact.RoleID);
            UpdateKori.Parameters.AddWithValue("@MainDemoName", fact.MainDemoName);
            UpdateKori.Parameters.AddWithValue("@Script", fact.Script);
            UpdateKori.Parameters.AddWithValue("@OLAPKey", fact.OLAPKey);
            // The parent parameters are added only when the chosen statement names them.
            if (fact.FatherKey != -1)
            {
                UpdateKori.Parameters.AddWithValue("@FatherKey", fact.FatherKey);
                UpdateKori.Parameters.AddWithValue("@FatherKeyValue", fact.FatherKeyValue);
            }
            UpdateKori.Parameters.AddWithValue("@EditTime", System.DateTime.Now);
            UpdateKori.Parameters.AddWithValue("@FastCode", fact.FastCode);
            if (fact.ShowOrder == "" )
                UpdateKori.Parameters.AddWithValue("@ShowOrder", System.DBNull.Value);
            else
                UpdateKori.Parameters.AddWithValue("@ShowOrder", fact.ShowOrder);
            // This loop follows the length of InputType, so InputValue needs at least that many
            // entries or indexing it throws.
            if (fact.InputType != "")
            {
                string[] inputTypes = fact.InputType.Split(char.Parse(","));
                string[] inputValues = fact.InputValue.Split(char.Parse(","));
                for (int i = 0; i < inputTypes.Length; i++)
                {
                    UpdateKori.Parameters.AddWithValue("@InputValue" + i, inputValues[i]);
                }
            }
            UpdateKori.ExecuteNonQuery();
            if (DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayNoLeaf.ContainsKey(cubertype))
            {
                    Dictionary<string, string> UserArrayNoLeafRoleID =
                        DLLforSatisfyWeb.DLLforSatisfyWeb.UserArrayNoLeaf[cubertype];

                    UserArrayNoLeafRoleID.Clear(); //清掉该代表节点的码缓存数组
            }


            // The entry holds only the edited fields: the parent pair appears only when FatherKey
            // is not -1, and StartTime, ifLeaf and Ifdel are not sent.
            if (cubertype.ToLower() == "agent")
            {
                Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>();
                Dictionary<string, string> dicvalue = new Dictionary<string, string>();
                dicvalue.Add("OLAPKey", fact.OLAPKey.ToString());
                dicvalue.Add("MainDemoName", fact.MainDemoName);
                if (fact.FatherKey != -1)
                {
                    dicvalue.Add("FatherKey", fact.FatherKey.ToString());
                    dicvalue.Add("FatherKeyValue", fact.FatherKeyValue.ToString());
}
                if (fact.InputType != "")
                {
                    string[] cubetypelist = fact.InputType.Split(char.Parse(","));
                    string[] cubetypeValuelist = fact.InputValue.Split(char.Parse(","));
                    for (int i = 0; i < cubetypelist.Length; i++)
                    {
                        dicvalue.Add(cubetypelist[i], cubetypeValuelist[i]);
                    }
                }
                dic.Add(fact.OLAPKey.ToString(), dicvalue);
                
                    // Unlike Insert, the edit is sent whether or not AgentUserCach holds rows.
                    dll2.UpdateAgentUserCach(dic, "OLAPKey", "edit");
                
            }
            dll2.DisposeAll();
        }
    }

  
        
    
}
