/*
 * Checks registration and binding from the login page. Verify walks through the choice of method
 * and the SMS code step, reading the code the server issued from server.Model.Codes. LandsLoggedIn
 * checks that the flow ends on the main mail page bound to the expected mailbox. Each test starts
 * from a fresh server, and the last one checks the password-recovery and help pages.
 */
using System;
using System.Threading;
using WellevioServer;
using WindowsPhone;
using Xunit;

namespace Wellevio.Tests
{
    public class RegisterTests
    {
        /// <summary>From the login page: choose the way, verify the phone with the SMS code the server issued.</summary>
        private static Phone Verify(Server server, string way, string phone, string codeOverride = null)
        {
            Phone p = TestPhone.Start();
            p.Tap("注册");
            p.Tap(way);
            // The agreement checkbox is tapped only for the two ways that create a mailbox.
            // Binding an existing mailbox skips it.
            if (way != "绑定已有帐号") p.Tap("我已阅读并同意");
            p.Bar("下一步");
            p.WaitFor("[/RegBind/RegVerifyStep.xaml?mode=");
            p.Type("tPhoneEdit", phone);
            p.Tap("tGetCodeBtn");
            p.WaitFor("秒后可再次获得");
            string code = null;
            // Polls up to 100 times, 50 ms apart, which is about 5 seconds, for the code issued to
            // this number. The lock keeps the read away from the server's writes. codeOverride,
            // when given, is typed instead of the issued code.
            for (int i = 0; i < 100 && code == null; i++)
            {
                lock (server.Model) if (server.Model.Codes.ContainsKey(phone)) code = server.Model.Codes[phone].Code;
                Thread.Sleep(50);
            }
            p.Type("tCodeEdit", codeOverride ?? code);
            p.Bar("下一步");
            return p;
        }

        private static void LandsLoggedIn(Phone p, string mailbox)
        {
            string screen = p.WaitFor("[/MailUI/MailMainUI.xaml]");
            // The picker must list the bound mailbox straight after the all-mail entry, and the
            // app's session state must name the same mailbox.
            Assert.Contains("picker tSelectAccount: [所有邮件] | " + mailbox, p.WaitFor(mailbox));
            Assert.Equal(mailbox, p.AppStatic("Wellevio.Utility", "WellevioState").Member("BindingMail"));
        }

        [Fact]
        public void BindingAnExistingMailboxLogsInWithThePhone()
        {
            Server server = TestPhone.FreshServer();
            Phone p = Verify(server, "绑定已有帐号", "13600000001");
            p.WaitFor("[/RegBind/RegBindExistStep.xaml?phone=13600000001&code=");
            p.Type("tMailEdit", "wangwu@mail.example");
            p.Type("tPasswdEdit", "wang123");
            p.Bar("绑定");
            LandsLoggedIn(p, "wangwu@mail.example");
            // Binding also stores the phone number on the server's mailbox record.
            lock (server.Model) Assert.Equal("13600000001", server.Model.FindMailbox("wangwu@mail.example").Phone);
        }

        [Fact]
        public void RegisteringANewMailboxLogsInWithThePhone()
        {
            Server server = TestPhone.FreshServer();
            Phone p = Verify(server, "注册新帐号", "13600000002");
            p.WaitFor("[/RegBind/RegNewStep.xaml?phone=13600000002&code=");
            p.Type("tMailEdit", "newbie@mail.example");
            p.Type("tPasswdEdit", "newpass1");
            p.Type("tConfirmEdit", "newpass1");
            p.Bar("注册");
            LandsLoggedIn(p, "newbie@mail.example");
        }

        [Fact]
        public void AnAutomaticallyCreatedMailboxLogsInWithItsNewPasswordAndAgainAtTheNextStart()
        {
            Server server = TestPhone.FreshServer();
            Phone p = Verify(server, "自动创建帐号", "13600000003");
            // Automatic creation needs no further page: the code step itself lands on the main
            // page, with a mailbox named after the phone number. Start(false) restarts the app,
            // and it logs in to the same mailbox without typing anything.
            LandsLoggedIn(p, "13600000003@163.com");
            p = TestPhone.Start(false);
            LandsLoggedIn(p, "13600000003@163.com");
        }

        [Fact]
        public void AWrongCodeABoundPhoneAndAWrongMailboxPasswordEachTellTheirOwnMessage()
        {
            Server server = TestPhone.FreshServer();
            Phone p = Verify(server, "绑定已有帐号", "13600000004", "000000");
            p.Type("tMailEdit", "wangwu@mail.example");
            p.Type("tPasswdEdit", "wang123");
            p.Bar("绑定");
            // A wrong code is not refused at the code step. The error appears only when binding is
            // submitted.
            Assert.Contains("*** message: 提示: 验证码验证失败", p.WaitFor("*** message"));

            // This number is already bound to a mailbox in the seed data, so binding it again is
            // refused with its own message.
            p = Verify(server, "绑定已有帐号", "13800000001");
            p.Type("tMailEdit", "wangwu@mail.example");
            p.Type("tPasswdEdit", "wang123");
            p.Bar("绑定");
            Assert.Contains("*** message: 提示: 指定手机号码已经绑定URS账号，不能重复绑定", p.WaitFor("*** message"));

            p = Verify(server, "绑定已有帐号", "13600000005");
            p.Type("tMailEdit", "wangwu@mail.example");
            p.Type("tPasswdEdit", "wrong");
            p.Bar("绑定");
            Assert.Contains("*** message: 提示: 密码验证错误", p.WaitFor("*** message"));
            // A wrong mailbox password gives its own message and leaves the phone on the bind
            // page.
            Assert.StartsWith("[/RegBind/RegBindExistStep.xaml?", p.Screen());
        }

        [Fact]
        public void ThePasswordAndHelpLinksOpenTheirPages()
        {
            TestPhone.FreshServer();
            Phone p = TestPhone.Start();
            p.Tap("找回密码");
            // The password-recovery page opens a browser control at a fixed web address. The help
            // page shows its first heading.
            Assert.Contains("browser tWebBrowser: -> https://reg.163.com/RecoverPasswd1.shtml", p.WaitFor("[/ToolsUI/FindBackPasswd.xaml]"));
            p.Back();
            p.Tap("帮助");
            Assert.Contains("1.关于云帆手机邮", p.WaitFor("[/ToolsUI/UserHelp.xaml]"));
        }
    }
}
