/*
 * Checks the logins of SurveyModel.User against agents added with Db.AddAgent, whose password
 * fields hold values produced by the shared DLLforSatisfyWeb instance. Db.ReloadAgents runs after
 * agents change, so the following logins see the change. Tests that switch system parameters 22
 * and 21 set them back to 0 in finally blocks. The forum test also builds an HttpContext with a
 * session around the login and clears it afterwards.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using SurveyModel;
using Xunit;

namespace SatisfyWeb.Tests
{
    /// <summary>Issue 4, job 1: the logins of SurveyModel.User over the agent cache.</summary>
    public class UserTests
    {
        /// <summary>
        /// Gives the stored form of a password through SetPassword and lends its cnOKcon connection
        /// to insertforumname.
        /// </summary>
        static readonly DLLforSatisfyWeb.DLLforSatisfyWeb dll = new DLLforSatisfyWeb.DLLforSatisfyWeb();

        /// <summary>SysPara change that User picks up at its next login (it reads the parameters while CompanyName is "").</summary>
        static void SetSysPara(int id, string value)
        {
            Db.SetSysPara(id, value);
            User.CompanyName = "";
        }

        static string Md5(string stored)
        {
            // Hexadecimal MD5, as FormsAuthentication returns it, of a password that has already
            // been encoded; it fills the agent's second password value.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(stored, "MD5");
        }

        [Fact]
        public void LoginByNameChecksThePasswordTheWaySysPara22Selects()
        {
            string name = Db.Unique("张"), noMd5 = Db.Unique("李"), sk = Db.Unique("S");
            // One agent has both stored forms and the other lacks the MD5 one, so parameter 22
            // decides whether that missing value matters.
            Db.AddAgent(name, sk, dll.SetPassword("pw1"), Md5(dll.SetPassword("pw1")), null);
            Db.AddAgent(noMd5, Db.Unique("S"), dll.SetPassword("pw1"), null, null);
            Db.ReloadAgents();
            try
            {
                SetSysPara(22, "0");
                User u = new User("1", name, "pw1", "");   // its fields and a wrong password: J9 over GetEnterSys
                Assert.True(u.IsValid);
                Assert.Equal("管理员#" + name + "~经理~全部~2~" + sk + "~~x@y.com~#HR##1#", u.ManyValue);
                Assert.True(new User("1", noMd5, "pw1", "").IsValid);
                Assert.Equal("0.0 Dev版 ", User.version);   // the same at every later login

                // With 22 set to 1 the MD5 form is expected to be checked: the right password
                // passes, a wrong one fails, and the agent with no MD5 value is refused even with
                // the right password.
                SetSysPara(22, "1");
                Assert.True(new User("1", name, "pw1", "").IsValid);
                Assert.False(new User("1", name, "pw2", "").IsValid);
                Assert.False(new User("1", noMd5, "pw1", "").IsValid);
            }
            finally
            {
                SetSysPara(22, "0");
            }
        }

        [Fact]
        public void MobileLoginBindsTheFirstImsiAndRefusesAnotherDevice()
        {
            string name = Db.Unique("钱");
            long id = Db.AddAgent(name, Db.Unique("S"), dll.SetPassword("pw1"), null, null);
            Db.ReloadAgents();
            Assert.False(new User(name, "pw2", "IMSI-X").IsValid);   // a refused password binds no device
            User first = new User(name, "pw1", "IMSI-A");
            Assert.True(first.IsValid);
            Assert.Equal(id, first.ID);
            Assert.Equal("IMSI-A", Db.Scalar("select IMSI from OLAPAgentDim where OLAPKey=@k", "@k", id));
            // Reloading adds the bound IMSI to what the next logins are checked against.
            Db.ReloadAgents();
            Assert.True(new User(name, "pw1", "IMSI-A").IsValid);
            Assert.False(new User(name, "pw2", "IMSI-A").IsValid);
            User other = new User(name, "pw1", "IMSI-B");
            Assert.False(other.IsValid);
            // The right password from a second device is refused with Imsierror set, which tells
            // it apart from a wrong password.
            Assert.True(other.Imsierror);
        }

        [Fact]
        public void PasswordRecheckFindsThePersonByKey()
        {
            long id = Db.AddAgent(Db.Unique("孙"), Db.Unique("S"), dll.SetPassword("pw1"), null, null);
            Db.ReloadAgents();
            // The two-argument constructor takes the agent's key as a string instead of a name.
            Assert.True(new User(id.ToString(), "pw1").IsValid);
            Assert.False(new User(id.ToString(), "pw2").IsValid);
        }

        [Fact]
        public void InsertforumnameTakesTheFirstFreeName()
        {
            string name = Db.Unique("周");
            // Another agent already holds a forum name equal to this name, so the first free one
            // is the name with 1 appended.
            Db.AddAgent(Db.Unique("周"), Db.Unique("S"), null, null, null, name);
            long id = Db.AddAgent(name, Db.Unique("S"), null, null, null);
            using (var cn = Db.Open())
            {
                // insertforumname is expected to use this connection from the dll it is given.
                dll.cnOKcon = cn;
                Assert.Equal(name + "1", new User(id.ToString(), "").insertforumname(dll, id.ToString(), name, 0));
            }
            Assert.Equal(name + "1", Db.Scalar("select forumname from OLAPAgentDim where OLAPKey=@k", "@k", id));
        }

        [Fact]
        public void WithSysPara21OnTheLoginRegistersThePersonInTheForum()
        {
            string name = Db.Unique("吴");
            long id = Db.AddAgent(name, Db.Unique("S"), dll.SetPassword("secret1"), null, null);
            Db.ReloadAgents();
            // A request with a session (User reads Session["DS"]); Mono's System.Web then swaps in the web
            // configuration system, which finds nothing outside a web host, so the test's own is put back.
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object appConfig = configSystem.GetValue(null);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 10, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            configSystem.SetValue(null, appConfig);
            try
            {
                SetSysPara(21, "1");
                User u = new User("1", name, "secret1", "");
                Assert.True(u.IsValid);
                Assert.Equal(name, u.forumname);
                Assert.Equal(name, Db.Scalar("select forumname from OLAPAgentDim where OLAPKey=@k", "@k", id));
                // The forum's getUserID answer must not carry 0 as the ID, since the login is
                // expected to have registered the name.
                string uid = new Discuz.TestConsole.DiscuzSession("", "", "").getUserID(name);
                Assert.DoesNotContain("<users_getID_response>0<", uid);
            }
            finally
            {
                // Clearing the context keeps the fake request and session out of later tests.
                HttpContext.Current = null;
                SetSysPara(21, "0");
            }
        }
    }
}
