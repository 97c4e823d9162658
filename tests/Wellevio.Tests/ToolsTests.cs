/*
 * Exercises the settings, mail cleanup, file browser and suspend/resume behaviour against the
 * server, reloaded with its sample data for each test. Most tests log in and then drive pages by
 * tapping, picking and waiting for screen text. AddMails puts extra mail in the inbox so that the
 * download and show counts matter. Where a test restarts with fresh set to false, it relies on the
 * store left by its own earlier steps, so those steps must stay in order.
 */
using System;
using WellevioServer;
using WindowsPhone;
using Xunit;

namespace Wellevio.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Delivers n plain-text mails to the default login account, one per day of a single month.
        /// It locks the model because the running server reads that same model. An n larger than
        /// the month's day count makes the DateTime constructor throw.
        /// </summary>
        private static void AddMails(Server server, int n)
        {
            lock (server.Model)
                for (int i = 1; i <= n; i++)
                    server.Model.Deliver("zhangsan@mail.example", "lisi@mail.example", "zhangsan@mail.example", "", "通知" + i, "text/plain", "", null).Date = new DateTime(2026, 11, i, 8, 0, 0);
        }

        [Fact]
        public void SettingsAreSavedAndTakeEffectWhereTheyAreRead()
        {
            Server server = TestPhone.FreshServer();
            AddMails(server, 8);
            Phone phone = TestPhone.LogIn();
            phone.Bar("设置");
            phone.WaitFor("[/ToolsUI/SettingPivot.xaml]");
            // On a fresh store, 25 is the selected download count.
            Assert.Contains("picker tRecvNumCombo: 10封 | [25封] | 50封 | 全部", phone.Screen());
            phone.Pick("tShowNumCombo", "20封");
            phone.Pick("tRecvNumCombo", "10封");
            phone.Pick("tSettingPivot", "帐户");
            // The tap turns remember-password off, and that is why the password box is empty after
            // the restart below.
            phone.Tap("记住密码");
            Assert.Contains("记住密码: Off", phone.Screen());
            phone.Back();
            phone.Pick("tMBoxPivot", "收件箱");
            // The inbox lists 13 mails, the 8 added plus the sample data's inbox mail, all within
            // the show count of 20.
            string screen = phone.WaitFor("收件箱 (13)");
            Assert.Contains("list tAllNumList: 13 item(s)", screen);

            // Starting again on the same store shows the saved account but no password.
            phone = TestPhone.Start(false);
            screen = phone.Screen();
            Assert.Contains("tboxUser: [zhangsan@mail.example]", screen);
            Assert.Contains("tboxPasswd: []", screen);

            phone = TestPhone.LogIn(fresh: false);
            phone.Bar("设置");
            screen = phone.WaitFor("[/ToolsUI/SettingPivot.xaml]");
            // Both picked counts survive a new start on the same store.
            Assert.Contains("picker tRecvNumCombo: [10封] | 25封 | 50封 | 全部", screen);
            Assert.Contains("picker tShowNumCombo: 10封 | [20封] | 50封", screen);
        }

        [Fact]
        public void TheDownloadCountOfTheSettingsLimitsTheNextFirstDownload()
        {
            Server server = TestPhone.FreshServer();
            AddMails(server, 8);
            Phone phone = TestPhone.LogIn("lisi@mail.example", "li123456");
            phone.Bar("设置");
            phone.WaitFor("[/ToolsUI/SettingPivot.xaml]");
            phone.Pick("tRecvNumCombo", "10封");
            phone.Back();
            // The second Back leaves the main page and quits the app, so the next LogIn with fresh
            // set to false is a new instance reading the saved count.
            phone.Back();
            Assert.Contains("(the app quit)", phone.Screen());
            // The default account has not downloaded on this store yet, so its first download is
            // the one the saved count of 10 limits.
            phone = TestPhone.LogIn(fresh: false);
            phone.Pick("tMBoxPivot", "收件箱");
            string screen = phone.WaitFor("收件箱 (11)");
            Assert.Contains("收件箱 (11)", phone.WaitStable());
            // The oldest added mail is left out. The space after the title, and the one appended
            // to the screen, match only a title that ends there, not one that merely begins the
            // same way.
            Assert.DoesNotContain("通知1 ", screen + " ");
        }

        [Fact]
        public void CleanUpRemovesTheMailsBeforeTheDateOnly()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            phone.Pick("tMBoxPivot", "收件箱");
            phone.WaitFor("会议纪要");
            // Deleting one mail first puts something in the deleted folder, which the cleanup must
            // empty as well.
            phone.Hold("tAllNumList", "会议纪要");
            phone.Tap("删除");
            phone.Bar("邮件清理");
            phone.WaitFor("[/ToolsUI/ClearupMails.xaml]");
            phone.Tap("删除此日期之前的邮件");
            // Only mail dated before the chosen date is removed, and the two inbox mails asserted
            // below are at or after it.
            phone.SetDate("tChooseDate", new DateTime(2026, 12, 3));
            phone.Bar("清理");
            string screen = phone.WaitFor("*** message: 提示: 清理邮件完成！");
            Assert.StartsWith("[/MailUI/MailMainUI.xaml]", screen);
            Assert.Contains("收件箱 (2)", screen);
            Assert.Contains("已删除 (0)", screen);
            Assert.Contains("项目进度", screen);
            Assert.Contains("Hello from Alice", screen);
        }

        [Fact]
        public void ASavedAttachmentOpensFromTheFileBrowser()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            phone.WaitFor("会议纪要");
            phone.Pick("tUnReadList", "会议纪要");
            phone.WaitFor("{link notes.txt}");
            phone.Link("notes.txt");
            phone.Bar("查看原文");
            phone.WaitFor("UTF-8 笔记");
            phone.Back();
            phone.Back();
            // The directory is made in the test process's isolated store, which the app's file
            // browser lists, so that browsing into a folder with nothing in it can be checked.
            using (System.IO.IsolatedStorage.IsolatedStorageFile store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication()) store.CreateDirectory("emptydir");
            phone.Bar("文件浏览");
            phone.WaitFor("[/FileBrowserPage.xaml]");
            // A saved attachment sits under a folder named by the account's Base64 form, then
            // under a numeric folder of ten or more digits, read off the screen here.
            phone.Tap(Utility.ConvertString2Base64("zhangsan@mail.example"));
            string folder = System.Text.RegularExpressions.Regex.Match(phone.Screen(), "\n(\\d{10,})\n").Groups[1].Value;
            phone.Tap(folder);
            phone.Tap("notes.txt");
            Assert.Contains("UTF-8 笔记：一切顺利。", phone.WaitFor("[/DocViewPage.xaml?fp="));

            phone.Back();
            // Two iwBack taps climb from the numeric folder to the top of the store, where
            // emptydir is listed.
            phone.Tap("iwBack");
            phone.Tap("iwBack");
            phone.Tap("emptydir");
            Assert.Contains("emptydir", phone.Screen());
            // Nothing has been visited after emptydir, so forward is disabled and the driver
            // throws on the tap.
            Assert.Contains("iwForward is disabled", Assert.ThrowsAny<Exception>(() => phone.Tap("iwForward")).Message);
        }

        [Fact]
        public void LeavingAndComingBackKeepsThePagesState()
        {
            Server server = TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            phone.Pick("tMBoxPivot", "已发送");
            phone.Bar("写邮件");
            phone.WaitFor("[/MailUI/NewWriteMail.xaml]");
            phone.Type("edTo", "lisi@mail.example");
            phone.Type("edContent", "写到一半");
            // Away and Return suspend and resume the app, and the typed fields must come back
            // unchanged.
            phone.Away();
            Assert.Contains("(the app is away)", phone.Screen());
            phone.Return();
            string screen = phone.Screen();
            Assert.Contains("edTo: [lisi@mail.example]", screen);
            Assert.Contains("edContent: [写到一半]", screen);
            phone.Bar("发送");
            phone.WaitFor("*** message: 发送成功");
            // The sent pivot, still selected, now counts the one mail just sent.
            Assert.Contains("[已发送 (1)]", phone.WaitFor("[/MailUI/MailMainUI.xaml]"));

            phone.Bar("邮件清理");
            phone.WaitFor("[/ToolsUI/ClearupMails.xaml]");
            phone.Tap("删除已发送邮件");
            phone.SetDate("tChooseDate", new DateTime(2026, 12, 1));
            // Resuming must also restore the cleanup page's toggle and chosen date, not only text
            // boxes.
            phone.Away();
            phone.Return();
            screen = phone.Screen();
            Assert.Contains("删除已发送邮件: On", screen);
            Assert.Contains("tChooseDate: 2026-12-01", screen);
        }
    }
}
