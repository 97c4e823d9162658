using System.Linq;
using System.Windows;
using WellevioServer;
using WindowsPhone;
using Xunit;

namespace Wellevio.Tests
{
    public class WriteMailTests
    {
        private static Phone NewMail(Phone phone)
        {
            phone.Bar("写邮件");
            phone.WaitFor("[/MailUI/NewWriteMail.xaml]");
            return phone;
        }

        [Fact]
        public void ASentMailReachesTheRecipientAndStaysInTheSentBox()
        {
            TestPhone.FreshServer();
            Phone phone = NewMail(TestPhone.LogIn());
            // The field mixes a named address and a bare bracketed one.
            phone.Type("edTo", "李四 <lisi@mail.example>,<wangwu@mail.example>");
            phone.Type("edSubject", "周五的会");
            phone.Type("edContent", "改到下午三点。");
            phone.Bar("发送");
            Assert.StartsWith("[/MailUI/MailMainUI.xaml]", phone.WaitFor("*** message: 发送成功"));
            phone.Pick("tMBoxPivot", "已发送");
            Assert.Contains("[0] 周五的会 zhangsan@mail.example", phone.WaitFor("已发送 (1)"));

            phone = TestPhone.LogIn("lisi@mail.example", "li123456");
            phone.WaitFor("周五的会");
            phone.Pick("tUnReadList", "周五的会");
            string screen = phone.WaitFor("改到下午三点。");
            Assert.Contains("发件人:zhangsan@mail.example", screen);
            // The recipient sees the display name for the first address and the plain address for
            // the second. The newline shows no third recipient follows.
            Assert.Contains("发送至:李四,wangwu@mail.example\n", screen);
        }

        [Fact]
        public void AForwardCarriesTheOriginalAttachmentsAndText()
        {
            Server server = TestPhone.FreshServer();
            lock (server.Model)
            {
                WellevioServer.Mail mail = server.Model.Mails.First(m => m.Subject == "会议纪要");
                Attachment notes = mail.Attachments.First(a => a.Name == "notes.txt");
                // A second attachment with the same name but a new Uri checks that the forward
                // keeps duplicates.
                mail.Attachments.Add(new Attachment { Uri = server.Model.NewId("u"), Name = notes.Name, Type = notes.Type, Charset = notes.Charset, Bytes = notes.Bytes });
            }
            Phone phone = TestPhone.LogIn();
            phone.WaitFor("会议纪要");
            phone.Pick("tUnReadList", "会议纪要");
            phone.WaitFor("纪要.txt");
            phone.Bar("转发");
            string screen = phone.WaitFor("[/MailUI/NewWriteMail.xaml?");
            Assert.Contains("edSubject: [转发:会议纪要]", screen);
            Assert.Contains("(纪要.txt)", screen);
            phone.Type("edTo", "lisi@mail.example");
            phone.Bar("发送");
            phone.WaitFor("*** message: 发送成功");

            phone = TestPhone.LogIn("lisi@mail.example", "li123456");
            phone.WaitFor("转发:会议纪要");
            phone.Pick("tUnReadList", "转发:会议纪要");
            screen = phone.WaitFor("纪要.txt");
            // The forward keeps every original attachment in order, including both notes.txt
            // copies.
            Assert.Contains("附件:纪要.txt,notes.txt,chart.png,report.html,notes.txt", screen);
            Assert.Contains("----- 原始邮件 -----", screen);
            Assert.Contains("会议纪要见附件。", screen);
        }

        [Fact]
        public void TheIdsOfMailsWrittenAtOnceDiffer()
        {
            // Back-to-back calls in one tight loop must still give 100 distinct ids.
            Assert.Equal(100, Enumerable.Range(0, 100).Select(i => Utility.GetRandomId(10)).Distinct().Count());
        }

        [Fact]
        public void ADraftKeepsItsFieldsWhenContinued()
        {
            TestPhone.FreshServer();
            Phone phone = NewMail(TestPhone.LogIn());
            phone.Type("edTo", "wangwu@mail.example");
            phone.Type("edSubject", "未完成");
            phone.Type("edContent", "第一段");
            phone.Bar("存草稿");
            phone.WaitFor("*** message: 保存成功");
            phone.Pick("tMBoxPivot", "草稿箱");
            phone.Pick("tDraftList", "未完成");
            string screen = phone.WaitFor("type=goonWithDraft");
            Assert.Contains("edTo: [wangwu@mail.example]", screen);
            Assert.Contains("edSubject: [未完成]", screen);
            Assert.Contains("edContent: [第一段]", screen);
            phone.Bar("存草稿");
            // Saving a continued draft again replaces it: the box still holds one draft.
            Assert.Contains("草稿箱 (1)", phone.WaitFor("*** message: 保存成功"));
        }

        [Fact]
        public void ChineseInputTurnsPinyinIntoCharactersForTheMail()
        {
            TestPhone.FreshServer();
            Phone phone = NewMail(TestPhone.LogIn());
            phone.Type("edContent", "你好");
            phone.Bar("输入中文");
            phone.WaitFor("[/SipTest.xaml]");
            phone.Type("textBox2", "zhong");
            Assert.Contains("<中>", phone.Screen());
            phone.Tap("中");
            Assert.Contains("textBox1: [中]", phone.Screen());
            // Type replaces the field, so resetting it to 中 makes the next tap give exactly 中给.
            phone.Type("textBox1", "中abc");
            phone.Type("textBox2", "gei");
            // gei offers both the traditional and the simplified character.
            Assert.Contains("<給>", phone.Screen());
            Assert.Contains("<给>", phone.Screen());
            phone.Type("textBox1", "中");
            phone.Tap("给");
            Assert.Contains("textBox1: [中给]", phone.Screen());
            phone.Type("textBox1", "中");
            phone.Tap("完成");
            // 完成 appends the composed text to what the mail body already held.
            Assert.Contains("edContent: [你好中]", phone.WaitFor("[/MailUI/NewWriteMail.xaml]"));
        }

        [Fact]
        public void TheProblemReportIsAddressedAndCarriesTheDeviceLines()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            phone.Bar("问题反馈");
            string screen = phone.WaitFor("[/MailUI/NewWriteMail.xaml?type=wellevioBugReport]");
            Assert.Contains("edTo: [feedback@mailapp.example]", screen);
            Assert.Contains("edSubject: [问题反馈(wphone7)]", screen);
            Assert.Contains("DeviceName:PhoneHost", screen);
            Assert.Contains("Manufacturer:Wellevio", screen);
            Assert.Contains("FirmwareVersion:7.10.8107.79", screen);
        }

        [Fact]
        public void TheWritePageWarnsRefusesAndAsksBeforeLeaving()
        {
            Server server = TestPhone.FreshServer();
            Phone phone = NewMail(TestPhone.LogIn());
            phone.Type("edSubject", "没有收件人");
            phone.Bar("发送");
            // A missing recipient is refused before sending, and the page stays open.
            Assert.Contains("*** message: 请填写必要的收件人信息", phone.Screen());

            phone.Type("edTo", "nobody");
            phone.Bar("发送");
            string screen = phone.WaitFor("*** message: 发送失败!");
            // The server rejects the address, and the page keeps what was typed.
            Assert.Contains("非法参数", screen);
            Assert.StartsWith("[/MailUI/NewWriteMail.xaml]", screen);

            // With Cancel as the answer, the discard question keeps the page open. The second Back
            // then reaches the main page.
            phone.Answer(MessageBoxResult.Cancel);
            phone.Back();
            Assert.Contains("*** message: 提示: 放弃写邮件?", phone.Screen());
            Assert.StartsWith("[/MailUI/NewWriteMail.xaml]", phone.Screen());
            phone.Back();
            Assert.StartsWith("[/MailUI/MailMainUI.xaml]", phone.WaitFor("[/MailUI/MailMainUI.xaml]"));
        }
    }
}
