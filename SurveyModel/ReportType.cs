namespace SurveyModel
{
    /// <summary>
    /// 报表分类：ReportTypesList 的元素（本代码中没有成员被用到）
    /// </summary>
    public class ReportType
    {
    }
}
