/*
 * Page for a custom input panel: text sent by userSIP1 or typed into textBox2 is inserted into
 * textBox1 at a remembered caret position, and button2_Click_1 goes back with the collected text.
 * mCurPos is taken from textBox1 when textBox2 gains focus and advanced after each insertion. On
 * leaving, the text is offered to the NewWriteMail page being returned to.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Wellevio.MailUI;

namespace Wellevio
{
    public partial class SipTest : PhoneApplicationPage
    {

        private string mInput = string.Empty;
        private int mCurPos = 0; //对应 text 1
        private int mCurPosCur = 0;
        public SipTest()
        {
            InitializeComponent();
            // Each text sent by the panel is inserted through SipKeyEventHandler.
            userSIP1.setHandle(new UserSIP.SipKeyEventHandler(this.SipKeyEventHandler));
        }

        public void SipKeyEventHandler(object sender, string sz)
        {
            this.textBox2.Text = sz;
            button1_Click_1(null, null);
            this.textBox2.Text = "";
            this.textBox2.Focus();
            // mCurPosCur is textBox2's caret as saved when it last lost focus.
            this.textBox2.SelectionStart = mCurPosCur + sz.Length;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            string szCur = textBox1.Text;
            int curLen = szCur.Length;
            int curPos = textBox1.SelectionStart;
            // Caret moves stay within 0 and the text length.
            if (curPos < curLen)
            {
                textBox1.SelectionStart += 1;
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            string szCur = textBox1.Text;
            int curLen = szCur.Length;
            int curPos = textBox1.SelectionStart;
            if (curPos > 0)
            {
                textBox1.SelectionStart -= 1;
            }
        }

        private void textBox2_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Mirrors the staging text into the panel.
            this.userSIP1.setText(this.textBox2.Text);

        }

        private void textBox1_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Splits textBox1 at mCurPos, clamped to its length, and puts textBox2's text in between.
        /// "abcd" with mCurPos 2 and "XY" gives "abXYcd", and mCurPos and the caret move to 4, just
        /// after the insertion.
        /// </summary>
        private void button1_Click_1(object sender, RoutedEventArgs e)
        {
            string str1 = this.textBox1.Text;
            string str2 = this.textBox2.Text;
            if (mCurPos > str1.Length)
                mCurPos = str1.Length;

            string s1 = str1.Substring(0, mCurPos);
            string s2 = str1.Substring(mCurPos, str1.Length - mCurPos);

            string str = (s1 + str2 + s2);

            this.textBox1.Text = str;

            mCurPos += str2.Length;
            textBox1.Select(mCurPos, 0);

        }

        private void ContentPanel_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                button1_Click_1(null, null);
                this.textBox2.Text = "";
            }            
        }

        bool mbGone = false;
        private void button2_Click_1(object sender, RoutedEventArgs e)
        {
            // Guard so repeated taps navigate back only once.
            if (mbGone)
                return;
            mbGone = true;
            mInput = textBox1.Text;
            NavigationService.GoBack();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Text is offered only when it is non-empty and the page navigated to is a
            // NewWriteMail.
            if (mInput != string.Empty &&
                (e.Content is NewWriteMail))
            {
                (e.Content as NewWriteMail).OnStringOffer(mInput);
            }

            base.OnNavigatedFrom(e);
        }

        private void textBox2_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marks where in textBox1 the next insertion goes.
            mCurPos = textBox1.SelectionStart;
        }

        private void userSIP1_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void textBox2_LostFocus(object sender, RoutedEventArgs e)
        {
            mCurPosCur = textBox2.SelectionStart;
        }
    }
}
