using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;

namespace SatisfyWeb.Tests
{
    /// <summary>Shared test helpers: the HROK connection of App.config and plain SqlCommands to seed rows.</summary>
    public static class Db
    {
        public static string ConnStr
        {
            get { return ConfigurationManager.ConnectionStrings["HROK"].ConnectionString; }
        }

        public static SqlConnection Open()
        {
            SqlConnection cn = new SqlConnection(ConnStr);
            cn.Open();
            return cn;
        }

        static SqlCommand Command(SqlConnection cn, string sql, object[] nameValues)
        {
            SqlCommand cmd = new SqlCommand(sql, cn);
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>Runs sql with parameters given as name, value, name, value …</summary>
        public static int Exec(string sql, params object[] nameValues)
        {
            using (SqlConnection cn = Open())
                return Command(cn, sql, nameValues).ExecuteNonQuery();
        }

        public static object Scalar(string sql, params object[] nameValues)
        {
            using (SqlConnection cn = Open())
            {
                object o = Command(cn, sql, nameValues).ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        /// <summary>The address of pathAndQuery on the started web program (SATISFYWEB_URL).</summary>
        public static string Url(string pathAndQuery)
        {
            return (Environment.GetEnvironmentVariable("SATISFYWEB_URL") ?? "http://127.0.0.1:8081").TrimEnd('/') + pathAndQuery;
        }

        /// <summary>GET of a page of the started web program, e.g. Page("/CubeHelper/CubeHelper.aspx?SearchInput=…"); the body as text.</summary>
        public static string Page(string pathAndQuery)
        {
            using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
                return http.GetStringAsync(Url(pathAndQuery)).Result;
        }

        /// <summary>PelveDor.aspx with SearchInput=handler and the request fields given as name, value, name, value …</summary>
        public static string PelveDor(string handler, params object[] nameValues)
        {
            string q = "/PelveDor/PelveDor.aspx?SearchInput=" + handler;
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                q += "&" + nameValues[i] + "=" + Uri.EscapeDataString(nameValues[i + 1].ToString());
            return Page(q);
        }

        /// <summary>A name no other test uses.</summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>A member of OLAP&lt;dim&gt;Dim (role 1) with further columns given as name, value, name, value …; returns its OLAPKey.
        /// The root 2 and the unspecified member 1, which every list leaves out, are made first, as in OLAPAgentDim.</summary>
        public static long AddDim(string dim, string name, long father, int leaf, params object[] columnValues)
        {
            string table = "OLAP" + dim + "Dim", columns = "", values = "";
            foreach (string root in new[] { "2,'1','全部',0", "1,'1','未指定',2" })
                Exec("insert into " + table + "(OLAPKey,RoleID,MainDemoName,FatherKey,ifLeaf,IfDel) select " + root + ",0,0 where not exists (select OLAPKey from " + table + " where OLAPKey=" + root.Split(',')[0] + ")");
            for (int i = 0; i + 1 < columnValues.Length; i += 2)
            {
                columns += "," + columnValues[i];
                values += ",@" + columnValues[i];
            }
            return Convert.ToInt64(Scalar("insert into " + table + "(RoleID,MainDemoName,FatherKey,ifLeaf" + columns + ") values ('1',@MainDemoName,@FatherKey,@ifLeaf" + values + ");select SCOPE_IDENTITY()",
                columnValues.Select((v, i) => i % 2 == 0 ? "@" + v : v).Concat(new object[] { "@MainDemoName", name, "@FatherKey", father, "@ifLeaf", leaf }).ToArray()));
        }

        /// <summary>Seeds a person (leaf of the agent tree under key 2) with its attribute row; returns its OLAPKey.</summary>
        public static long AddAgent(string name, string sourceKey, string passKey, string passMD5, string imsi, string forumname = null)
        {
            long key = Convert.ToInt64(Scalar("insert into OLAPAgentDim(RoleID,MainDemoName,FatherKey,FatherKeyValue,SourceKey,ifLeaf,Level,IfDel,PassKey,PassMD5,IMSI,forumname,RoleStr,RoleStrValue,Email)" +
                " values ('1',@n,2,'全部',@s,1,3,0,@p,@m,@i,@f,'1','管理员','x@y.com');select SCOPE_IDENTITY()",
                "@n", name, "@s", sourceKey, "@p", passKey, "@m", passMD5, "@i", imsi, "@f", forumname));
            Exec("insert into OLAPAgentAttriDim(OLAPKey,RoleID,IfDel,ifEnterKey,ifLeaveKey,PositionKey,PositionKeyValue) values (@k,'1',0,2,1,7,'经理')", "@k", key);
            return key;
        }

        /// <summary>Drops the agent cache so that the next login reads the seeded rows.</summary>
        public static void ReloadAgents()
        {
            new DLLforSatisfyWeb.DLLforSatisfyWeb().UpdateAgentUserCach(null, "OLAPKey", "clear");
        }

        /// <summary>Sets a SysPara value and drops the cached parameters so that they are read again.</summary>
        public static void SetSysPara(int id, string value)
        {
            Exec("update SysPara set ParaValue=@v where ParaID=@id", "@v", value, "@id", id);
            DLLforSatisfyWeb.DLLforSatisfyWeb.SysParaCach.Clear();
            DLLforSatisfyWeb.DLLforSatisfyWeb.SysParaTempCach.Clear();
        }
    }
}
