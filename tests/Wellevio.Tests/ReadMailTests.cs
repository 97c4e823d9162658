/*
 * Checks reading a mail: how it is shown through the template, that it is kept on the phone, how
 * plain and HTML bodies are rendered, what reply and reply-all fill in, and each way an attachment
 * is opened. OpenMail logs in, opens a mail from the unread list and waits for a piece of its
 * body, so each test starts on the reading page.
 */
using System.Linq;
using WellevioServer;
using WindowsPhone;
using Xunit;

namespace Wellevio.Tests
{
    public class ReadMailTests
    {
        private static Phone OpenMail(string subject, string shows)
        {
            Phone phone = TestPhone.LogIn();
            phone.WaitFor(subject);
            phone.Pick("tUnReadList", subject);
            phone.WaitFor(shows);
            return phone;
        }

        [Fact]
        public void AMailIsFetchedShownThroughTheTemplateAndKeptLocally()
        {
            Server server = TestPhone.FreshServer();
            Phone phone = OpenMail("周末聚餐", "周六晚上六点，老地方见。");
            string screen = phone.Screen();
            Assert.StartsWith("[/MailUI/NewReadMail.xaml?MailId=", screen);
            // The header lines come in this order: sender name, recipients, send time. The subject
            // and body follow.
            Assert.Contains("  发件人:李四\n  发送至:zhangsan@mail.example\n  发送时间:2026-12-01 09:30:00\n  周末聚餐\n  周六晚上六点，老地方见。", screen);
            Assert.Contains("{link 李四}", screen);
            Assert.Contains("--- app bar: (回复) (回复所有) (转发)", screen);

            phone.Back();
            // The mail is removed from the server after it has been read once. Opening it again
            // from the inbox must still show the body, so the second view comes from the phone's
            // own store.
            lock (server.Model) server.Model.Mails.RemoveAll(m => m.Subject == "周末聚餐");
            phone.Pick("tMBoxPivot", "收件箱");
            phone.Pick("tAllNumList", "周末聚餐");
            Assert.Contains("周六晚上六点，老地方见。", phone.WaitFor("老地方见"));
        }

        [Fact]
        public void APlainBodyKeepsItsLinesAndReplyQuotesTheSender()
        {
            Server server = TestPhone.FreshServer();
            lock (server.Model)
            {
                // Adds a second recipient and appends HTML to the body: a link whose onclick
                // notifies an address, a pre block, an ampersand and a script.
                WellevioServer.Mail mail = server.Model.Mails.First(m => m.Subject == "项目进度");
                mail.To += ",sunqi@pop.example";
                mail.Body += "<a href=\"#\" onclick=\"window.external.notify('lisi@mail.example')\">点这里</a><pre> 甲 乙</pre>R&D 组<script>var x = 1;</script>";
            }
            Phone phone = OpenMail("Hello from Alice", "Hi Zhang,");
            // A plain-text body keeps its line breaks as separate lines.
            Assert.Contains("  Hi Zhang,\n  See you soon.\n  Alice", phone.Screen());
            phone.Bar("回复");
            string screen = phone.WaitFor("[/MailUI/NewWriteMail.xaml?");
            Assert.Contains("type=reply", screen);
            Assert.Contains("edTo: [Alice Smith <alice@example.org>]", screen);
            Assert.Contains("edSubject: [Hello from Alice]", screen);
            Assert.Contains("以下是原邮件引文", screen);
            Assert.Contains("发件人:Alice Smith", screen);

            phone.Back();
            phone.Back();
            phone.Pick("tUnReadList", "项目进度");
            screen = phone.WaitFor("进度正常");
            Assert.Contains("  发送至:zhangsan@mail.example,sunqi@pop.example\n  抄送至:wangwu@mail.example\n", screen);
            Assert.Contains("点这里", screen);
            // The link text is shown, but not as a tappable link.
            Assert.DoesNotContain("{link 点这里}", screen);
            phone.Bar("回复所有");
            screen = phone.WaitFor("type=replyAll");
            // Reply-all puts the sender first, then the other recipients, without the logged-in
            // mailbox. The Cc field keeps the original Cc.
            Assert.Contains("edTo: [李四 <lisi@mail.example>,sunqi@pop.example]", screen);
            Assert.Contains("抄送:\nedCc: [wangwu@mail.example]", screen);
            // The quoted body flattens the HTML: the link text, the pre content and "R&D" run
            // together, and nothing of the script shows before the bracket that ends the field.
            Assert.Contains("  进度正常。\n  点这里甲 乙R&D 组]", screen);
        }

        [Fact]
        public void AttachmentsDownloadAsTextInTheirCharsetOrAsImagesAndPreviewAsTheServersHtml()
        {
            Server server = TestPhone.FreshServer();
            // Adds a mail whose only attachment has a generic binary type. It is opened at the end
            // of the test.
            lock (server.Model)
                server.Model.Deliver("zhangsan@mail.example", "lisi@mail.example", "zhangsan@mail.example", "", "奇怪的附件", "text/plain", "见附件",
                    new[] { new Attachment { Name = "data.bin", Type = "application/octet-stream", Bytes = new byte[] { 1, 2, 3 } } }).Date = new System.DateTime(2026, 12, 5);
            Phone phone = OpenMail("会议纪要", "纪要.txt");
            // Each row gives the attachment name, the app-bar button and the text the viewer must
            // show: two text files in different charsets, an image, an HTML file, and a text file
            // in preview mode.
            string[][] cases =
            {
                new[] { "纪要.txt", "查看原文", "第一项：预算通过。" },
                new[] { "notes.txt", "查看原文", "UTF-8 笔记：一切顺利。" },
                new[] { "chart.png", "查看原文", "[picture 4x3]" },
                new[] { "report.html", "查看原文", "季度报告\n  收入增长。" },
                new[] { "纪要.txt", "预览文件", "第二项：下周再议。" },
            };
            foreach (string[] c in cases)
            {
                phone.Link(c[0]);
                phone.Bar(c[1]);
                string screen = phone.WaitFor(c[2]);
                Assert.StartsWith("[/MailUI/MailAttachmenetViewer.xaml?", screen);
                // Preview and download use the same viewer page, told apart by the Action value in
                // the query. After each case the test goes back and waits for the mail's first
                // attachment link, so the next case starts from the mail page.
                Assert.Contains(c[1] == "预览文件" ? "Action=preview" : "Action=download", screen);
                phone.Back();
                phone.WaitFor("{link 纪要.txt}");
            }
            phone.Back();
            phone.Pick("tUnReadList", "项目进度");
            phone.WaitFor("旧文档.txt");
            phone.Link("旧文档.txt");
            phone.Bar("查看原文");
            // This attachment must come out as readable text, so its GBK charset has to be
            // honored.
            Assert.Contains("GBK 编码的旧文档。", phone.WaitFor("旧文档。"));
            phone.Back();
            phone.Back();
            phone.Pick("tUnReadList", "奇怪的附件");
            phone.WaitFor("data.bin");
            phone.Link("data.bin");
            phone.Bar("查看原文");
            // The binary attachment cannot be shown, and a message says so.
            Assert.Contains("*** message: 格式目前不支持预览", phone.WaitFor("*** message"));
        }
    }
}
