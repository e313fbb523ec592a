/*
 * Holds one folder's ID and name with the cubes listed under it; the cube list starts empty, never
 * null.
 */
using System.Collections.Generic;
namespace SurveyModel
{
    /// <summary>
    /// 立方树的一个文件夹（CubeNameTrans 中 ifLeaf=0 的行）及其下的立方
    /// </summary>
    public class CubeType
    {
        public string CubeID = "";
        public string Name = "";
        public List<DLLforSatisfyWeb.CubeItem> CubeItems = new List<DLLforSatisfyWeb.CubeItem>();
    }
}
