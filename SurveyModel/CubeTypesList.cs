/*
 * Keeps the user id given to the constructor in a private field; the CubeType list is null until
 * something assigns it through the property.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using DLLforSatisfyWeb;
namespace SurveyModel
{
    public class CubeTypesList
    {
        private string userid;

        public List<CubeType> CubeTypes
        {
            get { return _CubeTypes; }
            set { _CubeTypes = value; }
        }
        private List<CubeType> _CubeTypes;

        public CubeTypesList(string UserID)
        {
            userid = UserID;

        }
       
    }

   

   
}
