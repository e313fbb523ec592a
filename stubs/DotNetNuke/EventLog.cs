// Stand-in for DotNetNuke's event log (DotNetNuke.Services.Log.EventLog.EventLogController / LogInfo),
// which the DotNetNuke CMS host provides. Only what SatisfyWeb calls: LogInfo with LogTypeKey and
// AddProperty, EventLogController.AddLog. An entry goes to App_Data/EventLog.txt under the web root
// (the application base directory outside a web host) and to the trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web.Hosting;

namespace DotNetNuke.Services.Log.EventLog
{
    /// <summary>一条日志：类型和若干属性</summary>
    public class LogInfo
    {
        public string LogTypeKey = "";
        public DateTime LogCreateDate = DateTime.Now;
        public List<KeyValuePair<string, string>> LogProperties = new List<KeyValuePair<string, string>>();

        public void AddProperty(string PropertyName, string PropertyValue)
        {
            LogProperties.Add(new KeyValuePair<string, string>(PropertyName, PropertyValue));
        }
    }

    public class EventLogController
    {
        static readonly object fileLock = new object();

        /// <summary>日志文件：网站根目录下的 App_Data/EventLog.txt</summary>
        public static string LogFile
        {
            get
            {
                string root = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/") : AppDomain.CurrentDomain.BaseDirectory;
                return Path.Combine(Path.Combine(root, "App_Data"), "EventLog.txt");
            }
        }

        public void AddLog(LogInfo objLogInfo)
        {
            StringBuilder line = new StringBuilder();
            line.Append(objLogInfo.LogCreateDate.ToString("yyyy-MM-dd HH:mm:ss")).Append('\t').Append(objLogInfo.LogTypeKey);
            foreach (KeyValuePair<string, string> p in objLogInfo.LogProperties)
                line.Append('\t').Append(p.Key).Append('=').Append((p.Value ?? "").Replace("\r", " ").Replace("\n", " "));
            Trace.WriteLine(line.ToString(), "EventLog");
            lock (fileLock)
            {
                string file = LogFile;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, line.ToString() + Environment.NewLine, Encoding.UTF8);
            }
        }
    }
}
