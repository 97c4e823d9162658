/*
 * Checks the contact pages: the address book shown on the first opening, grouped by initial, the
 * search page, the detail page with its photo, and picking an address back into the write-mail
 * page. Contacts gives each test a fresh server and a logged-in phone that is already showing the
 * contact list.
 */
using WindowsPhone;
using Xunit;

namespace Wellevio.Tests
{
    public class ContactTests
    {
        private static Phone Contacts()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            phone.Bar("联系人");
            phone.WaitFor("张三");
            return phone;
        }

        [Fact]
        public void TheFirstOpeningDownloadsTheAddressBookGroupedByInitial()
        {
            string screen = Contacts().Screen();
            // There are four groups, each holding one contact, ordered a, l, w, z. The Chinese
            // names are filed under the initial of their pinyin, so they sort in with the Latin
            // name.
            Assert.Contains("list tGroupList: 4 item(s)\n" +
                            "  [0] a list tContactList: 1 item(s) [0] Alice Smith\n" +
                            "  [1] l list tContactList: 1 item(s) [0] 李四\n" +
                            "  [2] w list tContactList: 1 item(s) [0] 王五\n" +
                            "  [3] z list tContactList: 1 item(s) [0] 张三", screen);
        }

        [Fact]
        public void SearchFindsByPinyinAndByName()
        {
            Phone phone = Contacts();
            phone.Bar("搜索");
            phone.WaitFor("[/ContactUI/SearchContact.xaml]");
            // The screen is read straight after typing, with no wait, so the list must already be
            // filtered when Type returns. Typing again replaces the key: a pinyin key and then a
            // character key each find one contact.
            phone.Type("tKeyEdit", "zhang");
            string screen = phone.Screen();
            Assert.Contains("list tContactList: 1 item(s)\n  [0] 张三", screen);
            phone.Type("tKeyEdit", "王");
            Assert.Contains("list tContactList: 1 item(s)\n  [0] 王五", phone.Screen());
            phone.Pick("tContactList", "王五");
            Assert.Contains("王五", phone.WaitFor("[/ContactUI/ContactDetail.xaml?ID="));
        }

        [Fact]
        public void TheDetailShowsAddressesPhonesAndThePhotoTakenForIt()
        {
            Phone phone = Contacts();
            phone.Pick("tContactList", "王五");
            string screen = phone.WaitFor("[/ContactUI/ContactDetail.xaml?ID=");
            // The contact starts with no image. Tapping the select-image button puts a picture
            // there, and after going back and reopening the contact the picture is still shown, so
            // it was stored with the contact.
            Assert.Contains("([no image])", screen);
            Assert.Contains("list tMailList: 1 item(s)\n  [0] wangwu@mail.example", screen);
            Assert.Contains("list tPhoneList: 2 item(s)\n  [0] 13700000003\n  [1] 01088886666", screen);
            phone.Tap("tSelectImageBtn");
            Assert.Contains("([picture", phone.Screen());
            phone.Back();
            phone.Pick("tContactList", "王五");
            Assert.Contains("([picture", phone.WaitFor("[/ContactUI/ContactDetail.xaml?ID="));
        }

        [Fact]
        public void AnAddressPickedForTheWritePageComesBackIntoItsField()
        {
            TestPhone.FreshServer();
            Phone phone = TestPhone.LogIn();
            phone.Bar("写邮件");
            phone.WaitFor("[/MailUI/NewWriteMail.xaml]");
            phone.Type("edTo", "wangwu@mail.example");
            // The To field already holds one address when the contact picker opens from it.
            phone.Tap("btnTo");
            phone.WaitFor("李四");
            phone.Pick("tContactList", "李四");
            string screen = phone.WaitFor("[/ContactUI/ChooseItem.xaml?ID=");
            // A contact with two addresses opens a chooser page. The chosen address is appended to
            // the existing To text after a comma, with no space.
            Assert.Contains("list tItemList: 2 item(s)\n  [0] lisi@mail.example\n  [1] lisi@pop.example", screen);
            phone.Pick("tItemList", "lisi@pop.example");
            Assert.Contains("edTo: [wangwu@mail.example,lisi@pop.example]", phone.WaitFor("[/MailUI/NewWriteMail.xaml]"));

            phone.Bar("插入抄送");
            // The Cc button is tapped only after the app-bar item that adds a Cc field. The
            // contact picked here has a single address, so it goes straight back into the Cc field
            // without opening the chooser.
            phone.Tap("btnCc");
            phone.WaitFor("张三");
            phone.Pick("tContactList", "张三");
            Assert.Contains("edCc: [zhangsan@mail.example]", phone.WaitFor("[/MailUI/NewWriteMail.xaml]"));
        }
    }
}
