/*
 * Writes a WorkFormItem to the WorkForm table over a SqlConnection supplied by the caller, then
 * mirrors the change into a cache through DLLforSatisfyWeb.UpdateWorkFormCach. SaveSingle chooses
 * the action from the item's updateTag: "add" inserts and switches the tag to "edit", "edit"
 * updates, and "del" deletes. Each write method creates its own DLLforSatisfyWeb helper and runs
 * the SQL first. It then passes the cache a dictionary keyed by the WorkFormID string, with "add",
 * "edit" or "del" as the action, and disposes the helper. The connection must already be open,
 * because none of these methods opens or closes it. Insert is the only method that reads a value
 * back, the generated key, which the later update and delete calls depend on.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DLLforSatisfyWeb;

namespace SurveyModel
{
    /// <summary>
    /// 工作项目维，实体信息类
    /// </summary>
    public class WorkFormIteming
    {


        private WorkFormItem _WorkFormItem;

        public WorkFormIteming()
        {
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public void Load()
        {
            // Replaces any earlier item with a new, empty WorkFormItem; nothing is read from the
            // database.
            _WorkFormItem = new WorkFormItem();

        }

        /// <summary>
        /// 保存数据到指定的数据库
        /// </summary>
        public void SaveSingle(SqlConnection cn, ref WorkFormItem fact)
        {
            //根据是否标记位判断是增加还是删除还是修改
            if (fact.updateTag == "add")
            {
                // Insert writes the row and sets fact.WorkFormID from the generated identity;
                // because fact is passed by ref, the new key and tag reach the caller's variable.
                Insert(cn,ref fact);
                // Switching to "edit" means a second SaveSingle on the same item updates the row
                // just inserted instead of adding another copy; if Insert throws, this line is
                // skipped and the tag stays "add", so a retry inserts again.
                fact.updateTag = "edit";
            }
            else if (fact.updateTag == "edit")
            {
                // Tags are compared exactly and case-sensitively: "Add", an empty tag or any other
                // value matches no branch, and nothing is written.
                Update(cn, ref fact);
            }
            else if (fact.updateTag == "del")
            {
                // The tag is left as "del", so saving the item again reruns the delete, which then
                // matches no row and still sends a cache removal.
                Delete(cn, ref fact);
            }

        }

        /// <summary>
        /// 删除单表当前记录信息
        /// </summary>
        private void Delete(SqlConnection cn,ref WorkFormItem fact)
        {
            // Cache helper made for this call and released by DisposeAll at the end of the method.
            DLLforSatisfyWeb.DLLforSatisfyWeb cls = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            #region 删表
            string sql = "";
            // Deletes by key alone; the affected-row count from ExecuteNonQuery is discarded, so a
            // key with no row raises no error.
            sql = "delete from WorkForm where WorkFormID=@WorkFormID";
            // Runs on the caller's connection as it is, which must be open before this point.
            SqlCommand cmd = new SqlCommand(sql, cn);
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@WorkFormID", fact.WorkFormID);
            cmd.ExecuteNonQuery();
            #endregion

            #region 删除缓存
            // A removal needs only the key: the outer dictionary maps the WorkFormID string, for
            // example "42" for key 42, to an empty set of fields.
            Dictionary<string, Dictionary<string, string>> factslist = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> fact2 = new Dictionary<string, string>();
            factslist.Add(fact.WorkFormID.ToString(), fact2);
            // Runs only after the SQL delete returned, so if the delete throws, the cache entry is
            // not touched; "WorkFormID" names the key field and "del" picks the action.
            cls.UpdateWorkFormCach(factslist, "WorkFormID", "del");
            #endregion

            //释放资源
            cls.DisposeAll();
        }

        /// <summary>
        /// 插入新表记录到单表中，并且返回主键
        /// </summary>
        public void Insert(SqlConnection cn, ref WorkFormItem fact)
        {
            // Declared before the try so that the catch can append the statement text to its
            // message.
            string sql = "";
            string ireturnValue = "";
            // WorkFormID is absent from the column list, so the database generates it, and
            // SCOPE_IDENTITY() in the same batch returns that value for this insert. Columns and
            // VALUES placeholders pair up by position, so a new column must go at the same place
            // in both lists.
            sql = "insert into  WorkForm (WFPID, WFID, SecondID,NameKey, RealNameKey, WFPName, WorkFormName, WorkFormScipt, WorkFormFromWhere, WorkFormDimType,TargetPageID, ifshow,DimSolutionID,ShowOrder,Icon,ifAdd,ifAddMany,ifModify,ifDel,ifImport,ifExport,ifMainTable,TimeType,TimeColumn,SearchPara,Special,OASolutionKey,EditPropertyPara,AtachReport,AddManyRowCondition,StoreOutCaculKey,StoreInCaculKey,SMSKey,MobileSqlColumn,BackSqlColumn,ImportPara,DescColumn,SortOrder,ifSync) values (@WFPID, @WFID,@SecondID, @NameKey, @RealNameKey, @WFPName, @WorkFormName, @WorkFormScipt, @WorkFormFromWhere, @WorkFormDimType,@TargetPageID, @ifshow,@DimSolutionID,@ShowOrder,@Icon,@ifAdd,@ifAddMany,@ifModify,@ifDel,@ifImport,@ifExport,@ifMainTable,@TimeType,@TimeColumn,@SearchPara,@Special,@OASolutionKey,@EditPropertyPara,@AtachReport,@AddManyRowCondition,@StoreOutCaculKey,@StoreInCaculKey,@SMSKey,@MobileSqlColumn,@BackSqlColumn,@ImportPara,@DescColumn,@SortOrder,@ifSync);select SCOPE_IDENTITY()";
            SqlCommand cmd = new SqlCommand(sql, cn);
            cmd.Parameters.Clear();
            // Parameters bind by name, so the order of these calls need not match the SQL.
            // AddWithValue infers each SQL type from the .NET type of the value, and a null value
            // leaves the parameter unsupplied, which fails when the command runs.
            cmd.Parameters.AddWithValue("@WFPID", fact.WFPID);
            cmd.Parameters.AddWithValue("@WFID", fact.WFID);
            cmd.Parameters.AddWithValue("@SecondID", fact.SecondID);
            cmd.Parameters.AddWithValue("@NameKey", fact.NameKey);
            cmd.Parameters.AddWithValue("@RealNameKey", fact.RealNameKey);
            cmd.Parameters.AddWithValue("@WFPName", fact.WFPName);
            cmd.Parameters.AddWithValue("@WorkFormName", fact.WorkFormName);
            cmd.Parameters.AddWithValue("@WorkFormScipt", fact.WorkFormScipt);
            cmd.Parameters.AddWithValue("@WorkFormFromWhere", fact.WorkFormFromWhere);
            cmd.Parameters.AddWithValue("@WorkFormDimType", fact.WorkFormDimType);
            cmd.Parameters.AddWithValue("@TargetPageID", fact.TargetPageID);
            cmd.Parameters.AddWithValue("@ifshow", fact.ifshow);
            cmd.Parameters.AddWithValue("@DimSolutionID", fact.DimSolutionID);
            cmd.Parameters.AddWithValue("@ShowOrder", fact.ShowOrder);
            cmd.Parameters.AddWithValue("@Icon", fact.Icon);
            cmd.Parameters.AddWithValue("@ifAdd", fact.ifAdd);
            cmd.Parameters.AddWithValue("@ifAddMany", fact.ifAddMany);
            cmd.Parameters.AddWithValue("@ifModify", fact.ifModify);
            cmd.Parameters.AddWithValue("@ifDel", fact.ifDel);
            cmd.Parameters.AddWithValue("@ifImport", fact.ifImport);
            cmd.Parameters.AddWithValue("@ifExport", fact.ifExport);
            cmd.Parameters.AddWithValue("@ifMainTable", fact.ifMainTable);
            cmd.Parameters.AddWithValue("@TimeType", fact.TimeType);
            cmd.Parameters.AddWithValue("@TimeColumn", fact.TimeColumn);
            cmd.Parameters.AddWithValue("@SearchPara", fact.SearchPara);
            cmd.Parameters.AddWithValue("@Special", fact.Special);
            cmd.Parameters.AddWithValue("@OASolutionKey", fact.OASolutionKey);
            cmd.Parameters.AddWithValue("@EditPropertyPara", fact.EditPropertyPara);
            cmd.Parameters.AddWithValue("@AtachReport", fact.AtachReport);
            cmd.Parameters.AddWithValue("@AddManyRowCondition", fact.AddManyRowCondition);
            cmd.Parameters.AddWithValue("@StoreOutCaculKey", fact.StoreOutCaculKey);
            cmd.Parameters.AddWithValue("@StoreInCaculKey", fact.StoreInCaculKey);
            cmd.Parameters.AddWithValue("@SMSKey", fact.SMSKey);
            cmd.Parameters.AddWithValue("@MobileSqlColumn", fact.MobileSqlColumn);
            cmd.Parameters.AddWithValue("@BackSqlColumn", fact.BackSqlColumn);
            cmd.Parameters.AddWithValue("@ImportPara", fact.ImportPara);
            cmd.Parameters.AddWithValue("@DescColumn", fact.DescColumn);
            cmd.Parameters.AddWithValue("@SortOrder", fact.SortOrder);
            cmd.Parameters.AddWithValue("@ifSync", fact.ifSync);
            // This helper is created before the try, and is released on both ways out of it.
            DLLforSatisfyWeb.DLLforSatisfyWeb cls = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            try
            {
                // ExecuteScalar returns the first column of the first row, here the identity as a
                // decimal. It goes through text into Int64: an identity of 42 becomes "42", then
                // 42. A DBNull result turns into an empty string, which Int64.Parse rejects with a
                // FormatException.
                ireturnValue = cmd.ExecuteScalar().ToString();
                Int64 ilKey = Int64.Parse(ireturnValue);
                fact.WorkFormID = ilKey;
                // Set only on this path, after the key has been parsed; a failure above leaves
                // returnkey as it was.
                fact.returnkey = "1";
                #region 修改缓存
                // The cache copy holds every column as text, including the new key, under the
                // key's string; Dictionary.Add throws on a repeated name, so each field may be
                // added only once.
                Dictionary<string, Dictionary<string, string>> factslist = new Dictionary<string, Dictionary<string, string>>();
                Dictionary<string, string> fact2 = new Dictionary<string, string>();
                // Each value is read with ToString, so a null member throws NullReferenceException
                // here, inside the try, and reaches the caller wrapped by the catch below.
                fact2.Add("WorkFormID", fact.WorkFormID.ToString());
                fact2.Add("WFPID", fact.WFPID.ToString());
                fact2.Add("WFID", fact.WFID.ToString());
                fact2.Add("SecondID", fact.SecondID.ToString());
                fact2.Add("NameKey", fact.NameKey.ToString());
                fact2.Add("RealNameKey", fact.RealNameKey.ToString());
                fact2.Add("WFPName", fact.WFPName.ToString());
                fact2.Add("WorkFormName", fact.WorkFormName.ToString());
                fact2.Add("WorkFormScipt", fact.WorkFormScipt.ToString());
                fact2.Add("WorkFormFromWhere", fact.WorkFormFromWhere.ToString());
                fact2.Add("WorkFormDimType", fact.WorkFormDimType.ToString());
                fact2.Add("TargetPageID", fact.TargetPageID.ToString());
                fact2.Add("ifshow", fact.ifshow.ToString());
                fact2.Add("DimSolutionID", fact.DimSolutionID.ToString());
                fact2.Add("ShowOrder", fact.ShowOrder.ToString());
                fact2.Add("Icon", fact.Icon.ToString());
                fact2.Add("ifAdd", fact.ifAdd.ToString());
                fact2.Add("ifAddMany", fact.ifAddMany.ToString());
                fact2.Add("ifModify", fact.ifModify.ToString());
                fact2.Add("ifDel", fact.ifDel.ToString());
                fact2.Add("ifImport", fact.ifImport.ToString());
                fact2.Add("ifExport", fact.ifExport.ToString());
                fact2.Add("ifMainTable", fact.ifMainTable.ToString());
                fact2.Add("TimeType", fact.TimeType.ToString());
                fact2.Add("TimeColumn", fact.TimeColumn.ToString());
                fact2.Add("SearchPara", fact.SearchPara.ToString());
                fact2.Add("Special", fact.Special.ToString());
                fact2.Add("OASolutionKey", fact.OASolutionKey.ToString());
                fact2.Add("EditPropertyPara", fact.EditPropertyPara.ToString());
                fact2.Add("AtachReport", fact.AtachReport.ToString());
                fact2.Add("AddManyRowCondition", fact.AddManyRowCondition.ToString());
                fact2.Add("StoreOutCaculKey", fact.StoreOutCaculKey.ToString());
                fact2.Add("StoreInCaculKey", fact.StoreInCaculKey.ToString());
                fact2.Add("SMSKey", fact.SMSKey.ToString());
                fact2.Add("MobileSqlColumn", fact.MobileSqlColumn.ToString());
                fact2.Add("BackSqlColumn", fact.BackSqlColumn.ToString());
                fact2.Add("ImportPara", fact.ImportPara.ToString());
                fact2.Add("DescColumn", fact.DescColumn.ToString());
                fact2.Add("SortOrder", fact.SortOrder.ToString());
                fact2.Add("ifSync", fact.ifSync.ToString());
                factslist.Add(fact.WorkFormID.ToString(), fact2);
                // This runs after the insert has already executed, so an exception in the cache
                // step still leaves the new row in the table while the caller receives an
                // exception.
                cls.UpdateWorkFormCach(factslist, "WorkFormID", "add");
                #endregion
            }
            catch (Exception ex)
            {
                // The helper is disposed before the throw leaves the method. The new exception's
                // text is the original's full ToString, then "|", then the SQL, and its type is
                // plain Exception whatever was thrown first.
                cls.DisposeAll();
                throw new Exception(ex.ToString() + "|" + sql);
            }

            //释放资源
            cls.DisposeAll();

        }
        
        /// <summary>
        /// 更新单表当前记录信息
        /// </summary>
        public void Update(SqlConnection cn, ref WorkFormItem fact)
        {
            DLLforSatisfyWeb.DLLforSatisfyWeb cls = new DLLforSatisfyWeb.DLLforSatisfyWeb();
            string sql = "";
            // Finds the row by WorkFormID and rewrites every other column; WorkFormID itself is
            // not changed, so fact must carry the key set by Insert or read from the table.
            sql = "update WorkForm set WFPID=@WFPID, WFID=@WFID,SecondID=@SecondID, NameKey=@NameKey, RealNameKey=@RealNameKey, WFPName=@WFPName, WorkFormName=@WorkFormName, WorkFormScipt=@WorkFormScipt, WorkFormFromWhere=@WorkFormFromWhere, WorkFormDimType=@WorkFormDimType,TargetPageID=@TargetPageID, ifshow=@ifshow,DimSolutionID=@DimSolutionID,ShowOrder=@ShowOrder,Icon=@Icon,ifAdd=@ifAdd,ifAddMany=@ifAddMany,ifModify=@ifModify,ifDel=@ifDel,ifImport=@ifImport,ifExport=@ifExport,ifMainTable=@ifMainTable,TimeType=@TimeType,TimeColumn=@TimeColumn,SearchPara=@SearchPara,Special=@Special,OASolutionKey=@OASolutionKey,EditPropertyPara=@EditPropertyPara,AtachReport=@AtachReport,AddManyRowCondition=@AddManyRowCondition,StoreOutCaculKey=@StoreOutCaculKey,StoreInCaculKey=@StoreInCaculKey,SMSKey=@SMSKey,MobileSqlColumn=@MobileSqlColumn,BackSqlColumn=@BackSqlColumn,ImportPara=@ImportPara,DescColumn=@DescColumn,SortOrder=@SortOrder,ifSync=@ifSync where WorkFormID=@WorkFormID";
            SqlCommand cmd = new SqlCommand(sql, cn);
            cmd.Parameters.Clear();
            // Bound first although it appears last in the SQL, which works because parameters
            // match by name.
            cmd.Parameters.AddWithValue("@WorkFormID", fact.WorkFormID);
            cmd.Parameters.AddWithValue("@WFPID", fact.WFPID);
            cmd.Parameters.AddWithValue("@WFID", fact.WFID);
            cmd.Parameters.AddWithValue("@SecondID", fact.SecondID);
            cmd.Parameters.AddWithValue("@NameKey", fact.NameKey);
            cmd.Parameters.AddWithValue("@RealNameKey", fact.RealNameKey);
            cmd.Parameters.AddWithValue("@WFPName", fact.WFPName);
            cmd.Parameters.AddWithValue("@WorkFormName", fact.WorkFormName);
            cmd.Parameters.AddWithValue("@WorkFormScipt", fact.WorkFormScipt);
            cmd.Parameters.AddWithValue("@WorkFormFromWhere", fact.WorkFormFromWhere);
            cmd.Parameters.AddWithValue("@WorkFormDimType", fact.WorkFormDimType);
            cmd.Parameters.AddWithValue("@TargetPageID", fact.TargetPageID);
            cmd.Parameters.AddWithValue("@ifshow", fact.ifshow);
            cmd.Parameters.AddWithValue("@DimSolutionID", fact.DimSolutionID);
            cmd.Parameters.AddWithValue("@ShowOrder", fact.ShowOrder);
            cmd.Parameters.AddWithValue("@Icon", fact.Icon);
            cmd.Parameters.AddWithValue("@ifAdd", fact.ifAdd);
            cmd.Parameters.AddWithValue("@ifAddMany", fact.ifAddMany);
            cmd.Parameters.AddWithValue("@ifModify", fact.ifModify);
            cmd.Parameters.AddWithValue("@ifDel", fact.ifDel);
            cmd.Parameters.AddWithValue("@ifImport", fact.ifImport);
            cmd.Parameters.AddWithValue("@ifExport", fact.ifExport);
            cmd.Parameters.AddWithValue("@ifMainTable", fact.ifMainTable);
            cmd.Parameters.AddWithValue("@TimeType", fact.TimeType);
            cmd.Parameters.AddWithValue("@TimeColumn", fact.TimeColumn);
            cmd.Parameters.AddWithValue("@SearchPara", fact.SearchPara);
            cmd.Parameters.AddWithValue("@Special", fact.Special);
            cmd.Parameters.AddWithValue("@OASolutionKey", fact.OASolutionKey);
            cmd.Parameters.AddWithValue("@EditPropertyPara", fact.EditPropertyPara);
            cmd.Parameters.AddWithValue("@AtachReport", fact.AtachReport);
            cmd.Parameters.AddWithValue("@AddManyRowCondition", fact.AddManyRowCondition);
            cmd.Parameters.AddWithValue("@StoreOutCaculKey", fact.StoreOutCaculKey);
            cmd.Parameters.AddWithValue("@StoreInCaculKey", fact.StoreInCaculKey);
            cmd.Parameters.AddWithValue("@SMSKey", fact.SMSKey);
            cmd.Parameters.AddWithValue("@MobileSqlColumn", fact.MobileSqlColumn);
            cmd.Parameters.AddWithValue("@BackSqlColumn", fact.BackSqlColumn);
            cmd.Parameters.AddWithValue("@ImportPara", fact.ImportPara);
            cmd.Parameters.AddWithValue("@DescColumn", fact.DescColumn);
            cmd.Parameters.AddWithValue("@SortOrder", fact.SortOrder);
            cmd.Parameters.AddWithValue("@ifSync", fact.ifSync);
            // There is no try here, unlike Insert: a database error reaches the caller as the
            // original exception, without the SQL appended. If no row has this key, zero rows
            // change and the cache still receives the entry below.
            cmd.ExecuteNonQuery();
            #region 修改缓存
            // Builds the same full text snapshot as Insert, under the same key string, and only
            // after the update ran without error; a null member throws NullReferenceException
            // here.
            Dictionary<string, Dictionary<string, string>> factslist = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> fact2 = new Dictionary<string, string>();
            fact2.Add("WorkFormID", fact.WorkFormID.ToString());
            fact2.Add("WFPID", fact.WFPID.ToString());
            fact2.Add("WFID", fact.WFID.ToString());
            fact2.Add("SecondID", fact.SecondID.ToString());
            fact2.Add("NameKey", fact.NameKey.ToString());
            fact2.Add("RealNameKey", fact.RealNameKey.ToString());
            fact2.Add("WFPName", fact.WFPName.ToString());
            fact2.Add("WorkFormName", fact.WorkFormName.ToString());
            fact2.Add("WorkFormScipt", fact.WorkFormScipt.ToString());
            fact2.Add("WorkFormFromWhere", fact.WorkFormFromWhere.ToString());
            fact2.Add("WorkFormDimType", fact.WorkFormDimType.ToString());
            fact2.Add("TargetPageID", fact.TargetPageID.ToString());
            fact2.Add("ifshow", fact.ifshow.ToString());
            fact2.Add("DimSolutionID", fact.DimSolutionID.ToString());
            fact2.Add("ShowOrder", fact.ShowOrder.ToString());
            fact2.Add("Icon", fact.Icon.ToString());
            fact2.Add("ifAdd", fact.ifAdd.ToString());
            fact2.Add("ifAddMany", fact.ifAddMany.ToString());
            fact2.Add("ifModify", fact.ifModify.ToString());
            fact2.Add("ifDel", fact.ifDel.ToString());
            fact2.Add("ifImport", fact.ifImport.ToString());
            fact2.Add("ifExport", fact.ifExport.ToString());
            fact2.Add("ifMainTable", fact.ifMainTable.ToString());
            fact2.Add("TimeType", fact.TimeType.ToString());
            fact2.Add("TimeColumn", fact.TimeColumn.ToString());
            fact2.Add("SearchPara", fact.SearchPara.ToString());
            fact2.Add("Special", fact.Special.ToString());
            fact2.Add("OASolutionKey", fact.OASolutionKey.ToString());
            fact2.Add("EditPropertyPara", fact.EditPropertyPara.ToString());
            fact2.Add("AtachReport", fact.AtachReport.ToString());
            fact2.Add("AddManyRowCondition", fact.AddManyRowCondition.ToString());
            fact2.Add("StoreOutCaculKey", fact.StoreOutCaculKey.ToString());
            fact2.Add("StoreInCaculKey", fact.StoreInCaculKey.ToString());
            fact2.Add("SMSKey", fact.SMSKey.ToString());
            fact2.Add("MobileSqlColumn", fact.MobileSqlColumn.ToString());
            fact2.Add("BackSqlColumn", fact.BackSqlColumn.ToString());
            fact2.Add("ImportPara", fact.ImportPara.ToString());
            fact2.Add("DescColumn", fact.DescColumn.ToString());
            fact2.Add("SortOrder", fact.SortOrder.ToString());
            fact2.Add("ifSync", fact.ifSync.ToString());
            factslist.Add(fact.WorkFormID.ToString(), fact2);
            // The "edit" action hands the whole snapshot to the cache for this key, after the
            // database row has been rewritten.
            cls.UpdateWorkFormCach(factslist, "WorkFormID", "edit");
            #endregion
            //释放资源
            cls.DisposeAll();
        }
   }
}
