/*
 * Checks the main mail page: the first download and later fetches of new mail, filtering by
 * account, marks, deleting and recovering, paging, and the exit question. Mail is added by calling
 * server.Model.Deliver under the model lock. The counts in the pivot headers, such as the unread
 * count and the inbox count, are what most assertions wait on.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using WellevioServer;
using WindowsPhone;
using Xunit;

namespace Wellevio.Tests
{
    public class MailMainTests
    {
        /// <summary>
        /// Counts non-overlapping literal matches. Escape keeps any characters in the text from
        /// being read as regex syntax.
        /// </summary>
        private static int Count(string screen, string text) { return Regex.Matches(screen, Regex.Escape(text)).Count; }

        [Fact]
        public void TheFirstLoginDownloadsTheMailsAndRefreshFetchesOnlyNewOnes()
        {
            Server server = TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            string screen = phone.WaitFor("未读 (5)");
            Assert.Contains("周末聚餐 李四 <lisi@mail.example>", screen);
            Assert.Contains("代收的邮件 赵六的朋友 <friend@pop.example>", screen);
            phone.Pick("tMBoxPivot", "收件箱");
            Assert.Contains("会议纪要 王五 <wangwu@mail.example>", phone.WaitFor("收件箱 (5)"));

            // Delivers one new mail to the main mailbox and one to the collected account. After
            // the first fetch the inbox grows from 5 to 7, and each subject appears exactly once.
            // A second fetch, waited out with WaitStable, must still leave one copy, so a fetch
            // does not add mail that is already stored.
            lock (server.Model)
            {
                server.Model.Deliver("zhangsan@mail.example", "lisi@mail.example", "zhangsan@mail.example", "", "新的一封", "text/plain", "新邮件", null);
                server.Model.Deliver("zhaoliu@pop.example", "friend@pop.example", "zhaoliu@pop.example", "", "代收的新邮件", "text/plain", "新邮件", null);
            }
            phone.Bar("收新邮件");
            screen = phone.WaitFor("收件箱 (7)");
            Assert.Equal(1, Count(screen, "新的一封"));
            phone.Bar("收新邮件");
            screen = phone.WaitStable();
            Assert.Equal(1, Count(screen, "代收的新邮件"));

            // Filtering by the collected account shows its two mails and leaves out the main
            // mailbox's new one. Switching back to all accounts restores the count of 7.
            phone.Pick("tSelectAccount", "zhaoliu@pop.example");
            screen = phone.WaitFor("收件箱 (2)");
            Assert.Contains("代收的新邮件", screen);
            Assert.DoesNotContain("新的一封", screen);
            phone.Pick("tSelectAccount", "所有邮件");
            Assert.Contains("picker tSelectAccount: [所有邮件] | zhangsan@mail.example | zhaoliu@pop.example", phone.WaitFor("收件箱 (7)"));

            phone.Pick("tSelectAccount", "zhaoliu@pop.example");
            phone.Hold("tAllNumList", "代收的新邮件");
            phone.Tap("删除");
            phone.Pick("tSelectAccount", "所有邮件");
            // A mail deleted while the list is filtered leaves the combined inbox, so 7 becomes 6.
            Assert.DoesNotContain("代收的新邮件", phone.WaitFor("收件箱 (6)"));
        }

        [Fact]
        public void MarksDeleteAndRecoverStayInTheLocalStore()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            phone.WaitFor("未读 (5)");
            phone.Hold("tUnReadList", "周末聚餐");
            phone.Tap("标记为已读");
            // Marking a mail read removes it from the unread list, so each mark lowers the unread
            // count by one: 5, then 4, then 3.
            Assert.DoesNotContain("周末聚餐", phone.WaitFor("未读 (4)"));
            phone.Hold("tUnReadList", "代收的邮件");
            phone.Tap("标记为已读");
            phone.WaitFor("未读 (3)");

            phone.Pick("tMBoxPivot", "收件箱");
            phone.Hold("tAllNumList", "周末聚餐");
            Assert.Contains("--- menu ---\n  删除\n  标记为未读", phone.Screen());
            // The delete menu on a read mail offers mark as unread, and the deleted mail moves to
            // the deleted list.
            phone.Tap("删除");
            phone.Pick("tMBoxPivot", "已删除");
            Assert.Contains("[0] 周末聚餐", phone.WaitFor("已删除 (1)"));

            // Logs in again with fresh set to false. The counts of 4 in the inbox and 1 deleted
            // survive the restart, so marks and deletions are kept on the phone. Recovering brings
            // the inbox back to 5 while the unread count stays at 3, because the recovered mail
            // keeps its read mark.
            phone = TestPhone.LogIn(fresh: false);
            phone.Pick("tMBoxPivot", "已删除");
            Assert.Contains("收件箱 (4)", phone.WaitFor("已删除 (1)"));
            phone.Hold("tDeletedList", "周末聚餐");
            phone.Tap("恢复");
            phone.Pick("tMBoxPivot", "收件箱");
            string screen = phone.WaitFor("收件箱 (5)");
            Assert.Contains("未读 (3)", screen);
            Assert.Contains("周末聚餐", screen);
        }

        [Fact]
        public void TheMailListPagesAtThePageSizeOfTheSettings()
        {
            Server server = TestPhone.FreshServer();
            // Adds 8 mails with dates older than the seeded ones, giving 5 + 8 = 13 in the inbox.
            // With a page size of 10 there are two pages, holding 10 and then 3 mails. The list
            // runs newest first, so the oldest added mail is the last item, at index 2, on page 2.
            lock (server.Model)
                for (int i = 1; i <= 8; i++)
                    server.Model.Deliver("zhangsan@mail.example", "lisi@mail.example", "zhangsan@mail.example", "", "通知" + i, "text/plain", "", null).Date = new DateTime(2026, 11, i, 8, 0, 0);
            Phone phone = TestPhone.LogIn();
            phone.Pick("tMBoxPivot", "收件箱");
            string screen = phone.WaitFor("收件箱 (13)");
            Assert.Contains("list tAllNumList: 10 item(s)", screen);
            Assert.Contains("(1/2)", screen);
            phone.Tap("下一页");
            screen = phone.Screen();
            Assert.Contains("list tAllNumList: 3 item(s)", screen);
            Assert.Contains("(2/2)", screen);
            Assert.Contains("[2] 通知1", screen);
            phone.Tap("上一页");
            Assert.Contains("(1/2)", phone.Screen());
        }

        [Fact]
        public void ExitAsksAndQuits()
        {
            Server server = TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            // The message box answer is set before either Back press. The first Back stays on the
            // main page. The second Back ends the app, and the screen still shows the exit
            // question.
            phone.Answer(System.Windows.MessageBoxResult.Cancel);
            phone.Back();
            Assert.StartsWith("[/MailUI/MailMainUI.xaml]", phone.Screen());
            phone.Back();
            Assert.Contains("(the app quit)", phone.Screen());
            Assert.Contains("确定退出掌上邮箱？", phone.Screen());
        }
    }
}
