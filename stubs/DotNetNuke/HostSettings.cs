// Stand-in for DotNetNuke's host settings (DotNetNuke.Entities.Host.HostSettings), which the
// DotNetNuke CMS host keeps in its database. Only what SatisfyWeb calls: GetHostSetting. The
// settings are read from the appSettings of the web program's Web.config (SMTPServer, …).
using System.Configuration;

namespace DotNetNuke.Entities.Host
{
    public class HostSettings
    {
        /// <summary>主机设置 key 的值，没有则 ""</summary>
        public static string GetHostSetting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
