/*
 * Holds one scoring item's settings as public string fields with no behaviour of its own. Every
 * field starts as "" rather than null. The codes these fields carry are interpreted by whatever
 * code reads them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SurveyModel
{
    /// <summary>
    /// 考核项目：AssessForMe 按它计算一个员工一个期间的得分
    /// </summary>
    public class AssessItem
    {
        #region 字段
        /// <summary>
        /// Because each field is initialised to "", an item whose fields are never set still
        /// compares and concatenates as empty text without null checks.
        /// </summary>
        public string ID = "";
        public string Name = "";
        /// <summary>"1" 打分项目，"2" 按 ItemFun 公式计算</summary>
        public string ItemType = "";
        public string Script = "";
        public string ItemDataSoureName = "";
        public string ItemField = "";
        /// <summary>附加指标："?" 分隔，每条 "~" 分隔：指标ID~名称~显示名~人员~目标~状态~规则~时间类型</summary>
        public string ItemKPI = "";
        /// <summary>计算项目的公式（[指标名] 写法）</summary>
        public string ItemFun = "";
        public string ItemHighFunLimit = "";
        public string ItemLowFunLimit = "";
        public string ItemKill = "";
        public string AllKill = "";
        /// <summary>权重</summary>
        public string Power = "";
        /// <summary>"2" 导入的项目（只存 SolutionMark）</summary>
        public string ItemImportKey = "";
        public string SearchTime = "";
        /// <summary>附加指标时间类型为 -1 时用的时间类型</summary>
        public string TimeType = "";
        public string MarkScript = "";
        public string PowerScript = "";
        #endregion

        /// <summary>
        /// Adds nothing to the field initialisers, so a new item has every field equal to "".
        /// </summary>
        public AssessItem()
        {
        }
    }
}
