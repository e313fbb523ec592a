using System;
using System.Text;

namespace DLLforSatisfyWeb
{
    public partial class DLLforSatisfyWeb
    {
        #region 密码与授权
        /// <summary>
        /// 密码的存放形式（代理人 PassKey、SysPara 23 的 ETL 密码）：明文的 UTF-8 字节做 Base64。
        /// 可逆，GetPassword 还原；User 登录时再对它做 MD5 与 PassMD5 比较
        /// </summary>
        public string SetPassword(string password)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(password ?? ""));
        }

        /// <summary>还原 SetPassword 存放的密码；不是这种存放形式时返回 null（与任何输入的密码都不相等）</summary>
        public string GetPassword(string stored)
        {
            if (stored == null) return null;
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(stored));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// 版本 vnum 的授权检查（页面 GetCP）。本系统里没有任何授权许可，也不接受任何密钥：
        /// 始终返回 "0"（未授权）
        /// </summary>
        public string getcp(string vnum)
        {
            return "0";
        }
        #endregion
    }
}
