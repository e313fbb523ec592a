// Stand-in for the Discuz!NT forum client Discuz.TestConsole.DiscuzSession (the forum server can't
// be had here). Only what SatisfyWeb calls: the constructor, getUserID, Register, SetUserInfo.
// Answers are XML documents as the forum's REST API sends them. The users are kept in a small store
// of its own, App_Data/DiscuzUsers.txt under the web root (the application base directory outside
// a web host), one "uid<TAB>name<TAB>email<TAB>info" line per user, so a registered name has an id
// afterwards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Web.Hosting;

namespace Discuz.TestConsole
{
    public class DiscuzSession
    {
        static readonly object storeLock = new object();
        const string XmlHead = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        /// <summary>论坛地址和密钥：本地用户库用不到</summary>
        public DiscuzSession(string api_key, string secret, string url)
        {
        }

        /// <summary>用户库文件</summary>
        public static string StoreFile
        {
            get
            {
                string root = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/") : AppDomain.CurrentDomain.BaseDirectory;
                return Path.Combine(Path.Combine(root, "App_Data"), "DiscuzUsers.txt");
            }
        }

        static List<string[]> ReadUsers()
        {
            List<string[]> users = new List<string[]>();
            if (File.Exists(StoreFile))
                foreach (string line in File.ReadAllLines(StoreFile, Encoding.UTF8))
                    if (line != "") users.Add(line.Split('\t'));
            return users;
        }

        static void WriteUsers(List<string[]> users)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            List<string> lines = new List<string>();
            foreach (string[] u in users) lines.Add(string.Join("\t", u));
            File.WriteAllLines(StoreFile, lines.ToArray(), Encoding.UTF8);
        }

        static string Clean(string s)
        {
            return (s ?? "").Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
        }

        static string Error(int code, string msg)
        {
            return XmlHead + "<error_response><error_code>" + code + "</error_code><error_msg>" + SecurityElement.Escape(msg) + "</error_msg></error_response>";
        }

        /// <summary>按用户名取 uid，没有该用户时为 0</summary>
        public string getUserID(string user_name)
        {
            string uid = "0";
            lock (storeLock)
                foreach (string[] u in ReadUsers())
                    if (string.Equals(u[1], user_name, StringComparison.OrdinalIgnoreCase)) { uid = u[0]; break; }
            return XmlHead + "<users_getID_response>" + uid + "</users_getID_response>";
        }

        /// <summary>注册用户，返回新 uid；用户名已有或不合规时返回 error_code</summary>
        public string Register(string user_name, string password, string email, bool isMD5Passwd)
        {
            if (string.IsNullOrEmpty(user_name)) return Error(104, "user name is empty");
            if (string.IsNullOrEmpty(password)) return Error(105, "password is empty");
            lock (storeLock)
            {
                List<string[]> users = ReadUsers();
                int max = 0;
                foreach (string[] u in users)
                {
                    if (string.Equals(u[1], user_name, StringComparison.OrdinalIgnoreCase)) return Error(102, "user name exists");
                    max = Math.Max(max, int.Parse(u[0]));
                }
                users.Add(new string[] { (max + 1).ToString(), Clean(user_name), Clean(email), "" });
                WriteUsers(users);
                return XmlHead + "<users_register_response>" + (max + 1) + "</users_register_response>";
            }
        }

        /// <summary>更新用户资料（JSON 文本），uid 不存在时什么也不做</summary>
        public void SetUserInfo(int uid, string user_info)
        {
            lock (storeLock)
            {
                List<string[]> users = ReadUsers();
                foreach (string[] u in users)
                    if (u[0] == uid.ToString()) u[3] = Clean(user_info);
                WriteUsers(users);
            }
        }
    }
}
