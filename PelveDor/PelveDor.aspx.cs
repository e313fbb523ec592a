/*
 * Routes each request to a protected string method of this page named by SearchInput. Parameters
 * are filled by name from the query string or form, and the returned string becomes the whole
 * response. FindHandler limits which methods are reachable, and Page_Load unwraps exceptions
 * thrown inside the handler.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PelveDor
{
    public partial class PelveDor : System.Web.UI.Page
    {
        #region 分发
        /// <summary>
        /// 请求 SearchInput=&lt;处理方法名&gt;：调用本类自己的同名 protected string 方法，
        /// 参数按名取请求中的同名字段（没有则 ""，short/Int16 参数转换），结果写回（同 CubeHelper）。
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string handler = Request.QueryString["SearchInput"] ?? Request.Form["SearchInput"];
            if (string.IsNullOrEmpty(handler)) return;
            MethodInfo method = FindHandler(handler);
            if (method == null)
            {
                Response.Clear();
                Response.StatusCode = 404;
                Response.Write("没有这个处理方法：" + handler);
                Response.End();
                return;
            }
            ParameterInfo[] ps = method.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                // Unvalidated reads skip ASP.NET request validation, so values carrying markup,
                // such as an HTML mail body, reach the handler. The query string wins over the
                // form.
                string value = Request.Unvalidated.QueryString[ps[i].Name] ?? Request.Unvalidated.Form[ps[i].Name] ?? "";
                // For a short parameter, "" becomes 0; non-numeric or out-of-range text throws
                // from short.Parse before the handler runs.
                args[i] = ps[i].ParameterType == typeof(short) ? (object)(value == "" ? (short)0 : short.Parse(value)) : value;
            }
            string result;
            try
            {
                result = (string)method.Invoke(this, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the handler's own exception with its original stack trace. The bare
                // throw never runs and only lets result count as assigned.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            Response.Clear();
            Response.Write(result);
            Response.End();
        }

        /// <summary>本类声明的 protected string 方法，参数只能是 string 或 short</summary>
        static MethodInfo FindHandler(string name)
        {
            // DeclaredOnly with Instance and NonPublic covers protected methods from every part of
            // this partial class. It leaves out inherited Page members and static ones such as
            // EscapeSqlLiteral.
            foreach (MethodInfo m in typeof(PelveDor).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name || !m.IsFamily || m.ReturnType != typeof(string)) continue;
                bool ok = true;
                foreach (ParameterInfo p in m.GetParameters())
                    if (p.ParameterType != typeof(string) && p.ParameterType != typeof(short)) ok = false;
                if (ok) return m;
            }
            return null;
        }
        #endregion
    }
}
