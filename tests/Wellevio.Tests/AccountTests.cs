/*
 * Drives the phone app's account pages against a fresh test server, checking both the text the
 * phone renders and the server's own model. Each test gets a clean server from
 * TestPhone.FreshServer, logs in, and then moves between pages by app-bar labels, taps, long
 * presses and typed fields. Server-side effects are read back with Collects, which holds the
 * server.Model lock while it reads. The last test sets Utility.WellevioState directly and uses no
 * phone at all.
 */
using System.Linq;
using Wellevio.MailService;
using WellevioServer;
using WindowsPhone;
using Xunit;

namespace Wellevio.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Logs in and waits for the second account's address before pressing the app-bar button,
        /// so the main page has loaded; it then waits for the account-manager page path, so every
        /// caller starts on that page.
        /// </summary>
        private static Phone Accounts()
        {
            Phone phone = TestPhone.LogIn();
            phone.WaitFor("zhaoliu@pop.example");
            phone.Bar("帐户管理");
            phone.WaitFor("[/MultiAccount/AccountMgr.xaml]");
            return phone;
        }

        /// <summary>
        /// Holding the lock on server.Model keeps this read from overlapping the server's own
        /// changes to the model. The PopAccounts list belongs to the main mailbox, which the list
        /// below shows first.
        /// </summary>
        private static bool Collects(Server server, string address)
        {
            lock (server.Model) return server.Model.FindMailbox("zhangsan@mail.example").PopAccounts.Contains(address);
        }

        [Fact]
        public void TheListShowsTheAccountsAndAnAddedOneReachesTheMailFilter()
        {
            Server server = TestPhone.FreshServer();
            Phone phone = Accounts();
            string screen = phone.Screen();
            // The icon tells the accounts apart: the main one has the share icon, and an enabled
            // collected account has the person icon. The disable test later expects the cloud icon
            // once that account is turned off.
            Assert.Contains("[0] [image /Assets/appbar.share.rest.png] zhangsan@mail.example", screen);
            Assert.Contains("[1] [image /Assets/person.png] zhaoliu@pop.example", screen);
            phone.Bar("刷新同步");
            Assert.Contains("*** message: 提示: 操作成功", phone.WaitFor("*** message"));

            phone.Bar("新增帐户");
            phone.WaitFor("[/MultiAccount/AddAccount.xaml]");
            phone.Type("tUrsEdit", "sunqi@pop.example");
            phone.Type("tPasswdEdit", "wrong");
            phone.Type("tServerEdit", "pop.pop.example");
            phone.Type("tAliasEdit", "孙七");
            // The first save uses a wrong password and must give the error message without leaving
            // the page. Only the password is then retyped, so the other fields have to keep what
            // was typed earlier for the second save to succeed.
            phone.Bar("保存");
            Assert.Contains("代收邮箱用户名或密码填写有误", phone.WaitFor("*** message"));
            phone.Type("tPasswdEdit", "sun123");
            phone.Bar("保存");
            Assert.Contains("孙七", phone.WaitFor("[/MultiAccount/AccountMgr.xaml]"));
            // Checks the server as well as the screen: after saving, the new address must be in
            // the main mailbox's collected list.
            Assert.True(Collects(server, "sunqi@pop.example"));
            phone.Back();
            // The main page's account picker now lists the new alias after the two existing
            // accounts. Its fetched mail is then filtered by that alias, leaving exactly one inbox
            // mail.
            Assert.Contains("picker tSelectAccount: [所有邮件] | zhangsan@mail.example | zhaoliu@pop.example | 孙七", phone.WaitFor("[/MailUI/MailMainUI.xaml]"));
            phone.Bar("收新邮件");
            phone.WaitFor("孙七的旧邮件");
            phone.Pick("tSelectAccount", "孙七");
            Assert.Contains("孙七的旧邮件 孙七的同事 <colleague@pop.example>", phone.WaitFor("收件箱 (1)"));
        }

        [Fact]
        public void DisableEnableWithAskedPasswordAndDeleteChangeTheList()
        {
            Server server = TestPhone.FreshServer();
            Phone phone = Accounts();
            phone.Hold("tAccountList", "zhaoliu");
            // An enabled account's menu offers edit and disable only. Delete and enable appear
            // only after disabling, as the next menu check shows, so the test must disable before
            // it can delete.
            Assert.Contains("--- menu ---\n  编辑\n  停用\n", phone.Screen());
            phone.Tap("停用");
            Assert.Contains("[1] [image /Assets/cloud.png] zhaoliu@pop.example", phone.WaitFor("操作成功"));
            Assert.False(Collects(server, "zhaoliu@pop.example"));

            phone.Hold("tAccountList", "zhaoliu");
            Assert.Contains("--- menu ---\n  编辑\n  删除\n  启用\n", phone.Screen());
            // The first enable after a disable goes through the password page, with the account in
            // the query string, and the password must match the server's. The second enable,
            // further down, goes straight to the success message and never shows that page.
            phone.Tap("启用");
            phone.WaitFor("[/MultiAccount/CheckPassword.xaml?urs=zhaoliu@pop.example]");
            phone.Type("tPasswdEdit", "zhao123");
            phone.Bar("启用");
            Assert.Contains("[1] [image /Assets/person.png] zhaoliu@pop.example", phone.WaitFor("[/MultiAccount/AccountMgr.xaml]"));
            Assert.True(Collects(server, "zhaoliu@pop.example"));

            phone.Hold("tAccountList", "zhaoliu");
            phone.Tap("停用");
            phone.WaitFor("操作成功");
            phone.Hold("tAccountList", "zhaoliu");
            phone.Tap("启用");
            Assert.Contains("[1] [image /Assets/person.png] zhaoliu@pop.example", phone.WaitFor("操作成功"));
            phone.Hold("tAccountList", "zhaoliu");
            phone.Tap("停用");
            phone.WaitFor("操作成功");
            phone.Hold("tAccountList", "zhaoliu");
            phone.Tap("删除");
            // After the delete, only the main account is left in the list.
            Assert.Contains("list tAccountList: 1 item(s)", phone.Screen());
        }

        [Fact]
        public void AnAccountIsViewedThenEdited()
        {
            TestPhone.FreshServer();
            Phone phone = Accounts();
            phone.Pick("tAccountList", "zhangsan");
            string screen = phone.WaitFor("[/MultiAccount/EditAccount.xaml?urs=zhangsan@mail.example&mode=view]");
            // In view mode the alias field is shown disabled and the server field is not shown at
            // all. The edit button makes the fields editable, and the saved alias then replaces
            // the address in the list.
            Assert.Contains("tAliasEdit: [] (disabled)", screen);
            Assert.DoesNotContain("tServerEdit", screen);
            phone.Bar("编辑");
            phone.Type("tAliasEdit", "张三主帐户");
            phone.Type("tSignatureEdit", "张三敬上");
            phone.Tap("发信时附加签名");
            phone.Bar("保存");
            Assert.Contains("[0] [image /Assets/appbar.share.rest.png] 张三主帐户", phone.WaitFor("[/MultiAccount/AccountMgr.xaml]"));
        }

        [Fact]
        public void ThePasswordChangeNeedsTheOldPasswordAndTheNextLoginTheNewOne()
        {
            Server server = TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            phone.Bar("修改主账户密码");
            phone.WaitFor("[/ToolsUI/ChangePassword.xaml]");
            phone.Type("tOldPasswdEdit", "wrong");
            phone.Type("tNewPasswdEdit", "newzhang1");
            phone.Type("tConfirmEdit", "newzhang1");
            phone.Bar("确定");
            // A wrong old password is refused with a message and the page stays open, so only the
            // old password is retyped for the second try.
            Assert.Contains("*** message: 提示: 原密码错误", phone.WaitFor("*** message"));
            phone.Type("tOldPasswdEdit", "zhang123");
            phone.Bar("确定");
            Assert.Contains("密码修改成功", phone.WaitFor("*** message"));

            // Restarts the app on the login page. The old password must now fail and the new one
            // must succeed, which shows the change was stored on the server.
            phone = TestPhone.Start();
            phone.Type("tboxUser", "zhangsan@mail.example");
            phone.Type("tboxPasswd", "zhang123");
            phone.Tap("登录");
            Assert.Contains("登录失败", phone.WaitFor("*** message"));
            phone.Type("tboxPasswd", "newzhang1");
            phone.Tap("登录");
            phone.WaitFor("[/MailUI/MailMainUI.xaml]");
        }

        [Fact]
        public void TheAccountServiceIsOnlyKeptOnceTheSessionIsKnown()
        {
            Utility.WellevioState = new WellevioStates();
            // With a fresh, empty state no service is returned. Once the server address, session
            // id, id and bound mailbox are all set, a service comes back carrying that session id.
            Assert.Null(AccountMgrService.GetAccountMgrService());
            Utility.WellevioState.ServerIP = "127.0.0.1:8";
            Utility.WellevioState.JsessionId = "s1";
            Utility.WellevioState.Id = "i1";
            Utility.WellevioState.BindingMail = "zhangsan@mail.example";
            Assert.Equal("s1", AccountMgrService.GetAccountMgrService().JSessionId);
        }
    }
}
