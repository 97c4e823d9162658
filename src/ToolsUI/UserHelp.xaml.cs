/*
 * Shows built-in help in a web browser control. FormatHelpText assembles a fixed HTML page with a
 * table of contents and nine numbered sections. toAsicc rewrites every character above code 256 as
 * a numeric character reference, and the Loaded handler passes the result to NavigateToString. As
 * a result, the Chinese text reaches the control only as character references.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Wellevio;

namespace Wellevio.ToolsUI
{
    public partial class UserHelp : UIBasePage
    {


        #region[Method]
        /// <summary>
        /// Builds the page by concatenation. Every entry ends with a br tag so that it renders on
        /// its own line inside a single div. The markup has no encoding declaration, which is why
        /// the caller escapes non-ASCII characters afterwards.
        /// </summary>
        private string FormatHelpText()
        {
            string helpHtml = "<html>" + "<div>" + "目录" + "<br/>";
            helpHtml += "1　　关于云帆手机邮"+"<br/>";
            helpHtml += "2　　登录" + "<br/>";
            helpHtml += "3　　接入点选择" + "<br/>";
            helpHtml += "4　　网络流量" + "<br/>";
            helpHtml += "5　　多帐户管理" + "<br/>";
            helpHtml += "6　　发送邮件" + "<br/>";
            helpHtml += "7　　收取邮件" + "<br/>";
            helpHtml += "8　　联系人管理" + "<br/>";
            helpHtml += "9　　发送消息和短信" + "<br/>";
            helpHtml += "1.关于云帆手机邮" + "<br/>";
            helpHtml += "    手机邮，是云帆推出的免费手机通讯服务，提供网页端和手机客户端两种使用方式。手机邮网页端（mail.example）为用户免费提供手机邮在网页端的各项服务，包括激活手机号码邮箱、绑定任意邮箱帐号、同步手机电话本、管理联系人、简洁版绿色无广告收发邮件、发送2G超大附件等6大贴心功能。手机邮客户端，能帮助邮箱用户收发邮件更便捷，在线交流更顺畅。<br/>";
            helpHtml += "2.登录" + "<br/>";
            helpHtml += "　　如果您已在手机邮网页端开通手机邮服务，在“帐户”里直接输入手机号码，并输入帐户密码，即可登录收取邮件。如果您还未开通手机邮服务，在登录页面上执行“立即激活并绑定”，可以开通手机邮服务。<br/>";
            helpHtml += "3.接入点选择" + "<br/>";
            helpHtml += "    在登录界面可以选择接入点。现在手机邮客户端支持中国三大运营商的NET接入和WiFi接入。您还可以选择“离线登录”模式，在该模式下，您可以浏览已收取的讯息，不能进行在线操作，如收发邮件、同步通讯录等。" + "<br/>";
            helpHtml += "4.网络流量" + "<br/>";
            helpHtml += "　　如果您选择在线登录，手机邮客户端会使用很少的流量（大约9KB每天）来保持在线状态，用来保证邮件可以实时的推送到手机邮客户端。从已经测试的机型来看，使用客户端对手机的待机时间的长短基本不影响。" + "<br/>";
            helpHtml += "5.多帐户管理" + "<br/>";
            helpHtml += "　　如果您要处理非云帆邮箱的邮件，可以在“邮箱”→“帐户管理”中添加代收邮箱，也可以通过手机邮网页端（mail.example）添加代收邮箱。代收邮箱在服务器端验证通过后即可收发邮件。" + "<br/>";
            helpHtml += "6.发送邮件" + "<br/>";
            helpHtml += "　　进入“邮件”选择“写邮件”，收件人、主题和正文填写完毕，点击“发送”即可发送邮件。如需要在邮件中插入附件，只要在邮件编辑页面执行“添加附件”，即可从手机中选择添加各种附件。" + "<br/>";
            helpHtml += "7.收取邮件" + "<br/>";
            helpHtml += "　　当客户端在登录状态时，有新邮件到达，服务端会自动将其推送至手机；您也可以在邮件页面点击“菜单”→“收取新邮件”来主动收取。" + "<br/>";
            helpHtml += "8.联系人管理" + "<br/>";
            helpHtml += "　　手机邮客户端在第一次使用时，会将手机电话本的联系人导入客户端，您也可以在“联系人”→“电话联系人”→“导入/导出”→“从手机电话本复制”手动导入手机电话本联系人。您还可以通过“联系人”→“电话联系人”→“网络同步”，将手机邮客户端的联系人同步到网页端做备份，这样在手机邮网页端也可以看到您的联系人，并且可以进行邮件和消息的收发。" + "<br/>";
            helpHtml += "9.发送消息和短信" + "<br/>";
            helpHtml += "　　进入聊天界面可选择联系人发送消息，或者通过菜单新建消息。打开聊天窗口后，在底部文本框输入消息，即可发送。如果对方没有安装手机邮智能版或不在线，文本将以普通短信的形式发出，并在右上侧显示“短信”标志。" + "<br/>";
            helpHtml += "如需了解更多详情，请用电脑访问手机邮官方网站http://mail.example/m" + "<br/>";
            helpHtml += "</div>";
            helpHtml += "</html>";
            return helpHtml;
        }

        /// <summary>
        /// Walks the string one UTF-16 code unit at a time. A unit with a value above 256 is
        /// written as an ampersand, hash, its decimal value and a semicolon; everything else,
        /// including the value 256 itself and all markup characters, is copied unchanged. For
        /// example, 中 (20013) becomes &amp;#20013; while a less-than sign stays as it is, so the
        /// tags keep working as markup.
        /// </summary>
        private string toAsicc(string szHTML)
        {
            // Starts with room for 1024 characters; the builder grows as the escaped output gets
            // longer.
            System.Text.StringBuilder m_StringBuilder = new System.Text.StringBuilder(1024);
            char c;
            int j;

            string s = szHTML;

            for (int i = 0; i < s.Length; i++)
            {
                c = s[i];
                j = (int)c;

                if (j > 256)
                {
                    m_StringBuilder.Append("&#");
                    m_StringBuilder.Append(j.ToString());
                    m_StringBuilder.Append(";");
                }
                else
                {
                    m_StringBuilder.Append(c);
                }
            }
            return m_StringBuilder.ToString();
        }

        #endregion

        #region[Method:Handler]
        public UserHelp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the help text, escapes it and loads it into the browser each time the page
        /// loads.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            string helpHtml = toAsicc(FormatHelpText());
            tWebBrowser.NavigateToString(helpHtml);
        }
        #endregion
    }
}
