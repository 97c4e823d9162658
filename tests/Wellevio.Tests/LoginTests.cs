/*
 * Checks the login page: what a good login leaves in the app's static session state and in the
 * server's session table, a password full of markup characters, a wrong password, login by phone
 * number, and cancelling a slow login. Each test starts from a fresh server.
 */
using System.Windows;
using WindowsPhone;
using Xunit;

namespace Wellevio.Tests
{
    public class LoginTests
    {
        [Fact]
        public void AGoodLoginReachesTheMailPageWithTheSessionFilled()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn("zhangsan@mail.example", "zhang123");
            // AppStatic reads a static member of the running app, and Member reads a field of the
            // object it returns. The id must be ten digits or capital letters and the session id
            // 32 lowercase hex digits; the session id must also be a key in the server's session
            // table.
            object state = phone.AppStatic("Wellevio.Utility", "WellevioState");
            Assert.Equal("127.0.0.1:" + TestPhone.Server.Port, state.Member("ServerIP"));
            Assert.Equal("zhangsan@mail.example", state.Member("BindingMail"));
            Assert.Matches("^[0-9A-Z]{10}$", (string)state.Member("Id"));
            Assert.Matches("^[0-9a-f]{32}$", (string)state.Member("JsessionId"));
            lock (TestPhone.Server.Model) Assert.Contains((string)state.Member("JsessionId"), TestPhone.Server.Model.Sessions.Keys);
        }

        [Fact]
        public void APasswordWithMarkupCharactersLogsIn()
        {
            TestPhone.FreshServer();
            // The server's password is replaced before login, so these characters must reach the
            // server unchanged for the login to succeed.
            lock (TestPhone.Server.Model) TestPhone.Server.Model.FindMailbox("lisi@mail.example").Password = "li<&>'\"56";
            Phone phone = TestPhone.LogIn("lisi@mail.example", "li<&>'\"56");
            Assert.Equal("lisi@mail.example", phone.AppStatic("Wellevio.Utility", "WellevioState").Member("BindingMail"));
        }

        [Fact]
        public void AWrongPasswordIsToldOnTheLoginPage()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.Start();
            phone.Type("tboxUser", "zhangsan@mail.example");
            phone.Type("tboxPasswd", "wrong");
            phone.Tap("登录");
            string screen = phone.WaitFor("*** message: 提示: 登录失败");
            Assert.StartsWith("[/MainPage.xaml]", screen);
            Assert.Contains("(登录)", screen);
        }

        [Fact]
        public void APhoneLoginUsesTheMailboxBoundOnThisPhone()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.Start();
            phone.Type("tboxUser", "13800000001");
            phone.Type("tboxPasswd", "zhang123");
            phone.Tap("登录");
            // Logging in by phone number fails while no mailbox has logged in on this phone. After
            // one login with the mailbox address, the same phone number with false as the last
            // argument logs in and ends up bound to that mailbox.
            Assert.Contains("用户不存在，或未激活邮箱", phone.WaitFor("*** message"));

            phone.Type("tboxUser", "zhangsan@mail.example");
            phone.Tap("登录");
            phone.WaitFor("[/MailUI/MailMainUI.xaml]");
            phone = TestPhone.LogIn("13800000001", "zhang123", false);
            Assert.Equal("zhangsan@mail.example", phone.AppStatic("Wellevio.Utility", "WellevioState").Member("BindingMail"));
        }

        [Fact]
        public void CancellingWhileLoggingInIsTold()
        {
            // The server delay keeps the login pending long enough for the cancel button to be on
            // screen straight after the tap. Cancelling gives its message, stays on the login page
            // and brings the login button back.
            TestPhone.FreshServer().Delay = 700;
            Phone phone = TestPhone.Start();
            phone.Type("tboxUser", "zhangsan@mail.example");
            phone.Type("tboxPasswd", "zhang123");
            phone.Tap("登录");
            Assert.Contains("(取消)", phone.Screen());
            phone.Tap("取消");
            string screen = phone.WaitFor("*** message: 提示: 登陆已被取消！");
            Assert.StartsWith("[/MainPage.xaml]", screen);
            Assert.Contains("(登录)", phone.WaitFor("(登录)"));
        }
    }
}
