/*
 * Calls the mail, login, client address, edition and licence handlers of the PelveDor page and
 * checks both their answers and their side effects. Sent mail is read back from the pickup folder
 * through MailTo, and the Script5 marks are read from the plan bills. The edition and ETL password
 * test changes SysPara 44, 45 and 23 and puts the saved values back in a finally block, so later
 * tests see the earlier settings even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Security;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>PelveDor.aspx over HTTP: J8 training-need mail, J9 login and client address, J10 edition text, licence answer, ETL password.</summary>
    public class PelveDorMailLoginTests
    {
        /// <summary>
        /// SetPassword on this instance gives the stored password form used both for agent rows and
        /// for SysPara 23.
        /// </summary>
        static readonly DLLforSatisfyWeb.DLLforSatisfyWeb dll = new DLLforSatisfyWeb.DLLforSatisfyWeb();

        /// <summary>The mail file in Web.config's pickup folder that is addressed to "to" (other runs share the folder).</summary>
        static string MailTo(string to)
        {
            // Single throws on zero or on several matches, so each recipient must be unique within
            // the folder. Wrapping the header in CRLF keeps a longer address that contains this
            // one from matching.
            return Directory.GetFiles("/tmp/satisfyweb-mail", "*.eml").Select(f => File.ReadAllText(f)).Single(m => m.Contains("\r\nTo: " + to + "\r\n"));
        }

        [Fact]
        public void J8TrainingNeedMailGoesToThePlansPeopleUnderTheDepartmentAndIsNotedInScript5()
        {
            string plan = Db.Unique("T"), good = Db.Unique("p") + "@example.com", subject = "培训通知" + Db.Unique("s");
            // A fresh department directly under key 2.
            long dept = Convert.ToInt64(Db.Scalar("insert into OLAPAgentDim(RoleID,MainDemoName,FatherKey,ifLeaf,Level,IfDel) values ('1',@n,2,0,2,0);select SCOPE_IDENTITY()", "@n", Db.Unique("部")));
            string n1 = Db.Unique("甲"), n2 = Db.Unique("乙");
            long a = Db.AddAgent(n1, "", null, null, null), b = Db.AddAgent(n2, "", null, null, null), outside = Db.AddAgent(Db.Unique("丙"), "", null, null, null);
            // a gets a valid address and b an invalid one; both move under dept, while outside
            // stays out of the department.
            Db.Exec("update OLAPAgentDim set FatherKey=@d, Email=@e where OLAPKey=@k", "@d", dept, "@e", good, "@k", a);
            Db.Exec("update OLAPAgentDim set FatherKey=@d, Email='not-an-address' where OLAPKey=@k", "@d", dept, "@k", b);
            Func<long, long> row = k => Convert.ToInt64(Db.Scalar("insert into TrainingPlanFactBill(RoleID,AgentKey,support4) values ('1',@k,@p);select SCOPE_IDENTITY()", "@k", k, "@p", plan));
            long ra = row(a), rb = row(b), ro = row(outside);

            string result = Db.PelveDor("SendTrainingNeedMail", "sendtype", "1", "emails", "", "emailcc", "", "backemail", "", "subject", subject, "body", "<b>请报名</b>", "planid", plan, "FatherKey", dept.ToString());
            // Each person gives "name|email|error", comma-joined; the error is empty for a valid
            // address. The order is not fixed, so n1's item is sorted first.
            Assert.Equal(new[] { n1 + "|" + good + "|", n2 + "|not-an-address|无效email地址" }, result.Split(',').OrderBy(s => s.StartsWith(n1) ? 0 : 1));
            Func<long, object> script5 = t => Db.Scalar("select Script5 from TrainingPlanFactBill where TableID=@t", "@t", t);
            // Script5 is set only on the bill whose mail went out; the failed one and the bill
            // outside the department stay null.
            Assert.Equal("发送成功", script5(ra));
            Assert.Null(script5(rb));
            Assert.Null(script5(ro));

            string mail = MailTo(good);
            Assert.Contains("\r\nFrom: hr@satisfyweb.local\r\n", mail);
            // The subject is UTF-8 in Q encoding; the regex takes the text between "=?utf-8?Q?"
            // and "?=".
            string encodedSubject = Regex.Match(mail, @"\r\nSubject: =\?utf-8\?Q\?(.*)\?=\r\n").Groups[1].Value;
            // Each "=XX" becomes the byte 0xXX and any other character becomes its own byte; the
            // bytes are then read as UTF-8.
            Assert.Equal(subject, Encoding.UTF8.GetString(Regex.Matches(encodedSubject, "=([0-9A-F]{2})|(.)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? Convert.ToByte(m.Groups[1].Value, 16) : (byte)m.Groups[2].Value[0]).ToArray()));
            Assert.Contains("Content-Type: text/html; charset=utf-8", mail);
            // The body follows the first blank line and is base64 of the UTF-8 HTML.
            Assert.Equal("<b>请报名</b>", Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\r\n\r\n") + 4).Trim())));

            // With sendtype 0 and no addresses the answer is two empty fields and a message, and
            // nothing is looked up by plan.
            Assert.Equal("||当前没有选中任何email地址。", Db.PelveDor("SendTrainingNeedMail", "sendtype", "0", "emails", "", "subject", subject, "planid", plan));
            // an empty FatherKey is the whole plan
            Assert.Equal(3, Db.PelveDor("SendTrainingNeedMail", "sendtype", "1", "emails", "", "emailcc", "", "backemail", "", "subject", subject, "body", "b", "planid", plan, "FatherKey", "").Split(',').Length);
        }

        [Fact]
        public void J9LoginAnswersTheUserStringOrErrorAndLocalAddrIsTheCaller()
        {
            // the web host loads its agent cache at its first login: every person is seeded before that
            string name = Db.Unique("登"), twin = Db.Unique("重"), sk = Db.Unique("S"), t1 = Db.Unique("S"), t2 = Db.Unique("S");
            // The agent row stores the SetPassword form and its MD5 hash from FormsAuthentication;
            // the login call itself passes the plain "pw1".
            string stored = dll.SetPassword("pw1"), md5 = FormsAuthentication.HashPasswordForStoringInConfigFile(stored, "MD5");
            long id = Db.AddAgent(name, sk, stored, md5, null);
            // Two agents share the name twin but have different source keys, to test duplicates.
            Db.AddAgent(twin, t1, stored, md5, null);
            Db.AddAgent(twin, t2, stored, md5, null);

            string[] user = Db.PelveDor("GetEnterSys", "username", name, "password", "pw1", "sourcekey", "").Split('^');
            // On success the answer has five '^' fields: name, "1", the user string, a fourth
            // field and the key.
            Assert.Equal(5, user.Length);
            Assert.Equal(new[] { name, "1", id.ToString() }, new[] { user[0], user[1], user[4] });
            Assert.StartsWith("管理员#" + name + "~经理~全部~2~" + sk + "~~x@y.com~#", user[2]);
            // A non-empty sourcekey finds the user whatever username is sent, but the password
            // must still match.
            Assert.Equal(id.ToString(), Db.PelveDor("GetEnterSys", "username", "whoever", "password", "pw1", "sourcekey", sk).Split('^')[4]);
            Assert.Equal("error", Db.PelveDor("GetEnterSys", "username", "whoever", "password", "pw2", "sourcekey", sk));
            Assert.Equal("error", Db.PelveDor("GetEnterSys", "username", name, "password", "pw2", "sourcekey", ""));
            Assert.Equal("error", Db.PelveDor("GetEnterSys", "username", Db.Unique("无"), "password", "pw1", "sourcekey", ""));
            // An ambiguous name gives "dunplicate:" and then the source keys of all matching
            // agents, comma-joined.
            Assert.Equal(new[] { t1, t2 }.OrderBy(k => k), Db.PelveDor("GetEnterSys", "username", twin, "password", "pw1", "sourcekey", "").Replace("dunplicate:", "").Split(',').OrderBy(k => k));

            // The request comes from the test host, so the caller's address is loopback.
            Assert.Equal("127.0.0.1", Db.PelveDor("GetLocalAddr"));
        }

        [Fact]
        public void J10EditionTextLicenceAnswerAndEtlPassword()
        {
            Func<int, string> para = id => (string)Db.Scalar("select ParaValue from SysPara where ParaID=@id", "@id", id);
            // The current values are saved before the try so the finally block can restore them.
            string v44 = para(44), v45 = para(45), v23 = para(23);
            try
            {
                Db.SetSysPara(44, "企业");
                Db.SetSysPara(45, "3.1");
                Db.SetSysPara(23, dll.SetPassword("etl#Pw1"));
                // The answer is vnum, then para 44, then "版 " with its trailing space.
                Assert.Equal("3.1企业版 ", Db.PelveDor("GetLience", "vnum", "3.1"));
                // SysPara 23 holds the SetPassword form; the handler answers the plain text, and
                // an empty value stays empty.
                Assert.Equal("etl#Pw1", Db.PelveDor("GetETLPassword"));
                Db.SetSysPara(23, "");
                Assert.Equal("", Db.PelveDor("GetETLPassword"));
            }
            finally
            {
                Db.SetSysPara(44, v44);
                Db.SetSysPara(45, v45);
                Db.SetSysPara(23, v23);
            }
            // no key exists: every edition is answered "not licensed"
            Assert.Equal("0", Db.PelveDor("GetCP", "vnum", "3.1"));
            // An empty vnum is also answered "0".
            Assert.Equal("0", Db.PelveDor("GetCP", "vnum", ""));
        }
    }
}
