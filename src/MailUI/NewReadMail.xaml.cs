/*
 * Shows one stored mail in an embedded browser page and offers reply, reply-all, forward,
 * attachment preview or download, and a colour swap from the application bar. OnNavigatedTo
 * decodes the mail id and box from the query string, registers OnMailLoaded and asks the mail
 * access object for the mail. OnMailLoaded posts to the UI dispatcher, where RenderMail builds a
 * token map for attachments and FormatMail fills an HTML template and loads it into htmlRender.
 * When the page finishes loading, OnBrowserNavigated reveals the browser through a timer, and
 * values posted by the page's script arrive in OnScriptNotify. mMainMenuMode records which of two
 * application bars is installed, so ShowMainMenu and PopUpActionSelect rebuild the bar only when
 * it switches.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Wellevio.MailService;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using Microsoft.Phone.Shell;
using Wellevio.WellevioControl;

namespace Wellevio.MailUI
{
    public partial class NewReadMail : UIBasePage
    {
        /// <summary>
        /// Real attachment Uri picked on the page; set by OnScript_WatchAttachment and read by
        /// OnPreviewClick and OnDownClick to build the viewer query.
        /// </summary>
        string mCurrentAttachment = string.Empty;
        /// <summary>
        /// Mail id after SpecialBase64Decode of the MailId query value.
        /// </summary>
        string mMailID = string.Empty;

        /// <summary>
        /// True while the reply/forward bar is installed. It starts false so the first ShowMainMenu
        /// call builds the bar, and PopUpActionSelect clears it so the next ShowMainMenu rebuilds.
        /// </summary>
        bool mMainMenuMode;

        /// <summary>
        /// Loads and saves mail. Its read handle is set before GetMailByID and cleared on the back
        /// key.
        /// </summary>
        MailAccessInterfaceForRWMail mMailAccessInterfaceForRWMail;

        /// <summary>
        /// Set from the GetMailByID return in OnNavigatedTo and again by each successful
        /// RenderMail; reply, reply-all and forward return early while it is null.
        /// </summary>
        Mail mCurrentMail;

        /// <summary>
        /// Box the mail belongs to. Its name goes out on every navigation to the write and
        /// attachment pages, and SaveMail stores into it.
        /// </summary>
        MailBox mMailBox;

        //邮件内部附件索引， 为显示附件链接的，不能使用实际的url
        int mIDictIndex;

        //邮件内附件字典
        Dictionary<string, string> mDictAttachment = new Dictionary<string, string>();

        //0是黑底白字，1是白底黑字， 默认是0
        int mColorMode;

        //延迟显示定时器
        DispatcherTimer mTimerDelayBroswerShow = new DispatcherTimer();

        //延迟恢复定时器
        DispatcherTimer mTimerResumeMenu = new DispatcherTimer();

        //延迟定时器是否已经初始化
        bool mDelayInited;

        //恢复菜单延时器是否已经初始化
        bool mResumeMenuInited;

        /// <summary>
        /// Cleared when loading fails, just before going back.
        /// </summary>
        bool mNeedSave = true;

        public NewReadMail()
        {
            // Created before InitializeComponent so it exists before any page event can reach
            // OnNavigatedTo.
            mMailAccessInterfaceForRWMail = new MailAccessInterfaceForRWMail();

            InitializeComponent();
            // Script is enabled so the javascript links built by GetMulAddress and
            // GetMulAttachment can run and post values back. The browser stays hidden behind the
            // waiting box until a page has loaded, and its black background matches the default
            // colour mode 0.
            this.htmlRender.IsScriptEnabled = true;
            this.htmlRender.Navigated += OnBrowserNavigated;
            this.htmlRender.Visibility = Visibility.Collapsed;
            this.mWaitingBox.Visibility = Visibility.Visible;
            this.htmlRender.Background = new SolidColorBrush(Colors.Black);

            ShowMainMenu();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The browser becomes visible again only through OnBrowserDelayShow, after the next
            // page load completes.
            this.htmlRender.Visibility = Visibility.Collapsed;
            base.OnNavigatedFrom(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // When a mail is already held, as after coming back from another page, it is rendered
            // again with error code 0. This reloads the template and leads back through
            // OnBrowserNavigated to a visible browser.
            ShowMainMenu();

            if (mCurrentMail != null)
            {
                RenderMail(mCurrentMail, 0);
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            //从写邮件界面退回来就要显示主菜单
            ShowMainMenu();
            // Both MailId and Box must be present. Otherwise only an error is logged and nothing
            // is loaded.
            if (NavigationContext.QueryString.ContainsKey("MailId")
                && NavigationContext.QueryString.ContainsKey("Box"))
            {
                this.mMailID = NavigationContext.QueryString["MailId"];
                // The id arrives encoded and is decoded before the emptiness check and the lookup.
                this.mMailID = Utility.SpecialBase64Decode(this.mMailID);

                string box = NavigationContext.QueryString["Box"];

                if (mMailID != string.Empty && box != string.Empty)
                {
                    mMailBox = MailBoxConverter.ConvertNameToType(box);

                    //兼容  如果盒子类型错误则退回
                    if (mMailBox == MailBox.Unknown)
                    {
                        return;
                    }
                    // The handler is registered before the request so a result delivered through
                    // OnMailLoaded has a receiver. The value returned directly is kept as
                    // mCurrentMail.
                    mMailAccessInterfaceForRWMail.SetReadHandle(OnMailLoaded);
                    this.mCurrentMail = this.mMailAccessInterfaceForRWMail.GetMailByID(mMailID, mMailBox);
                }
            }
            else
            {
                NELog.LogMsg(LogLevel.ERROR,"mailID或box没正确赋值在QueryString内");
            }

            base.OnNavigatedTo(e);
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Drops the mail access callbacks so a load finishing after the user has left does not
            // reach this page.
            mMailAccessInterfaceForRWMail.ClearAllHandle();
        }

        //延迟让浏览器控件显示出来
        private void OnBrowserDelayShow(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once per Start.
            mTimerDelayBroswerShow.Stop();
            this.htmlRender.Visibility = Visibility.Visible;

            //有可能被set弹出的页面覆盖了
            ShowMainMenu();
        }

        //延迟恢复菜单项
        private void OnResumeMemuShow(object sender, EventArgs e)
        {
            // Tick of the three-second timer started by PopUpActionSelect; stopped here so it
            // fires once, then the reply bar comes back.
            mTimerResumeMenu.Stop();
            ShowMainMenu();
        }

        //浏览器html环境准备好后
        public void OnBrowserNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Runs after each NavigateToString load, including the re-renders from OnExchangeClick
            // and the Loaded event.
            this.mWaitingBox.Visibility = Visibility.Collapsed;
            ShowMainMenu(); //窗体切换的时候会显示applicationbar

            // The Tick handler is attached only once; attaching it on every load would run
            // OnBrowserDelayShow several times per tick. With a zero interval the browser is shown
            // on a later dispatcher pass rather than inside the Navigated handler.
            if (!mDelayInited)
            {
                mTimerDelayBroswerShow.Interval = TimeSpan.FromSeconds(0.0);
                mTimerDelayBroswerShow.Tick += OnBrowserDelayShow;
                mDelayInited = true;
            }

            //延迟显示
            mTimerDelayBroswerShow.Start();
        }

        private void OnScriptNotify(object sender, NotifyEventArgs e)
        {
            // For attachment links the value is a token such as "1@comnet" from mDictAttachment;
            // for address links it is the address text. Tokens are mapped back to the real
            // attachment Uri, and anything not found is treated as an address.
            String url = e.Value;

            //判断此url是否是当前邮件的附件
            bool isAttachment = false;
            // ContainsValue and the loop both scan the values linearly; the first key whose value
            // matches wins.
            if (mDictAttachment != null && mDictAttachment.ContainsValue(url))
            {
                foreach (KeyValuePair<string, string> pair in mDictAttachment)
                {
                    if (pair.Value == url)
                    {
                        url = pair.Key;
                        isAttachment = true;
                        break;
                    }
                }
            }

            if (isAttachment)
            {
                OnScript_WatchAttachment(url);
            }
            else
            {
                // The address path restores the reply bar first, because the attachment bar may
                // still be showing.
                ShowMainMenu();
                OnScript_WriteToContact(url);
            }
        }

        private void OnScript_WatchAttachment(String szUrl)
        {
            //不应该为null
            if (this.mCurrentMail == null)
            {
                return;
            }

            // Stored even when PopUpActionSelect leaves the bar unchanged, so the preview and
            // download buttons always act on the latest choice.
            this.mCurrentAttachment = szUrl;

            PopUpActionSelect(StringResourceManager.GetString(StringResourceID.SID_AttachmentOperator),
                StringResourceManager.GetString(StringResourceID.SID_AttachmentDownLoad),
                StringResourceManager.GetString(StringResourceID.SID_AttachmentPreview),
                StringResourceManager.GetString(StringResourceID.SID_AttachmentCancel));
        }

        void OnScript_WriteToContact(String szContact)
        {
            // The resource text is a format string whose {0} receives the address. Only Cancel
            // aborts; OK continues to the write page.
            string szNotice = StringResourceManager.GetString(StringResourceID.SID_MailToSomeBody);
            szNotice = string.Format(szNotice, szContact);
            if (MessageBox.Show(szNotice, StringResourceManager.GetString(StringResourceID.SID_Hint), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }

            NELog.LogMsg(LogLevel.INFO, string.Format("到写邮件界面去给特定联系人:{0}写邮件", szContact));

            // The address is encoded and sent as Contact with type=reply and no MailId, so the
            // write page gets no source mail.
            szContact = Utility.SpecialBase64Encode(szContact);

            string url = string.Format("/MailUI/NewWriteMail.xaml?Contact={0}&type=reply", szContact);

            base.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        private void OnReplyClick(Object sender, EventArgs e)
        {
            //不应该为null
            if (this.mCurrentMail == null)
            {
                return;
            }

            //如果收件人为空 则不能操作
            if (this.mCurrentMail.To == null)
            {
                return;
            }

            NELog.LogMsg(LogLevel.INFO, string.Format("回复邮件ID:{0};Box:{1}",this.mCurrentMail.UID,this.mMailBox));

            // The UID is encoded and the box is sent by name, the same pair OnNavigatedTo decodes
            // for this page.
            String szEncodedMailId = Utility.SpecialBase64Encode(this.mCurrentMail.UID);
            string szMailBox = MailBoxConverter.ConvertTypeToName(this.mMailBox);

            string url = string.Format("/MailUI/NewWriteMail.xaml?MailId={0}&Box={1}&type=reply",
                           szEncodedMailId, szMailBox);

            base.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        private void OnTransportClick(Object sender, EventArgs e)
        {
            //不应该为null
            if (this.mCurrentMail == null)
            {
                return;
            }

            NELog.LogMsg(LogLevel.INFO, string.Format("转发邮件ID:{0};Box:{1}", this.mCurrentMail.UID, this.mMailBox));

            String szEncodedMailId = Utility.SpecialBase64Encode(this.mCurrentMail.UID);
            string szMailBox = MailBoxConverter.ConvertTypeToName(this.mMailBox);

            // Same query as reply except type=transmit.
            string url = string.Format("/MailUI/NewWriteMail.xaml?MailId={0}&Box={1}&type=transmit",
                           szEncodedMailId, szMailBox);

            base.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        private void OnReplyAllClick(Object sender, EventArgs e)
        {
            //不应该为null
            if (this.mCurrentMail == null)
            {
                return;
            }

            NELog.LogMsg(LogLevel.INFO, string.Format("回复所有邮件ID:{0};Box:{1}", this.mCurrentMail.UID,this.mMailBox));

            String szEncodedMailId = Utility.SpecialBase64Encode(this.mCurrentMail.UID);
            string szMailBox = MailBoxConverter.ConvertTypeToName(this.mMailBox);

            // Same query as reply except type=replyAll.
            string url = string.Format("/MailUI/NewWriteMail.xaml?MailId={0}&Box={1}&type=replyAll",
                           szEncodedMailId, szMailBox);

            base.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }


        /// <summary>
        /// 预览附件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="iBtnID"></param>
        public void OnPreviewClick(Object sender, EventArgs iBtnID)
        {
            // mMainMenuMode is false while the attachment bar shows, so this rebuilds the reply
            // bar before leaving.
            ShowMainMenu();

            string szAttachmentUrl = this.mCurrentAttachment;

            NELog.LogMsg(LogLevel.INFO, string.Format("预览邮件ID:{0};Box:{1};URL:{2}", this.mCurrentMail.UID, this.mMailBox,szAttachmentUrl));

            String szEncodedMailId = Utility.SpecialBase64Encode(this.mCurrentMail.UID);
            string szMailBox = MailBoxConverter.ConvertTypeToName(this.mMailBox);

            szAttachmentUrl = Utility.SpecialBase64Encode(szAttachmentUrl);

            App tmpApp = Application.Current as App;
            // The mail object is handed over through the App instance as well as by id in the
            // query.
            tmpApp.mMailBetweenReadAndAttachmentPage = this.mCurrentMail;

            // Example result: "MailId=<encoded UID>&AttachmentUrl=<encoded Uri>&Box=<box
            // name>&Action=preview".
            string szQueryParam
                 = string.Format("MailId={0}&AttachmentUrl={1}&Box={2}&Action=preview",
             szEncodedMailId, szAttachmentUrl, szMailBox);

            string url = string.Format("/MailUI/MailAttachmenetViewer.xaml?" + szQueryParam);

            base.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }


        /// <summary>
        /// 下载附件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="iBtnID"></param>
        public void OnDownClick(Object sender, EventArgs iBtnID)
        {
            // Same steps as OnPreviewClick, differing only in Action=download.
            ShowMainMenu();

            string szAttachmentUrl = this.mCurrentAttachment;

            NELog.LogMsg(LogLevel.INFO, string.Format("下载邮件ID:{0};Box:{1};URL:{2}", this.mCurrentMail.UID,this.mMailBox,szAttachmentUrl));

            String szEncodedMailId = Utility.SpecialBase64Encode(this.mCurrentMail.UID);
            string szMailBox = MailBoxConverter.ConvertTypeToName(this.mMailBox);

            szAttachmentUrl = Utility.SpecialBase64Encode(szAttachmentUrl);

            App tmpApp = Application.Current as App;
            tmpApp.mMailBetweenReadAndAttachmentPage = this.mCurrentMail;

            string szQueryParam
                 = string.Format("MailId={0}&AttachmentUrl={1}&Box={2}&Action=download",
             szEncodedMailId, szAttachmentUrl, szMailBox);

            string url = string.Format("/MailUI/MailAttachmenetViewer.xaml?" + szQueryParam);

            base.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        private void OnExchangeClick(Object sender, EventArgs e)
        {
            // Swaps 0 and 1. Any other value is left as it is and renders as mode 1 colours.
            if (this.mColorMode == 0)
            {
                this.mColorMode = 1;
            }
            else if (this.mColorMode == 1)
            {
                this.mColorMode = 0;
            }

            // Rebuilds the whole page from the template with the new colours. Once it has been
            // filled, the attachment map is not rebuilt.
            RenderMail(this.mCurrentMail, 0);
        }

        private void OnMailLoaded(object send, EventHandlersArgs e)
        {
            //加载失败，直接退回
            if (e.States == Wellevio.States.Failed)
            {
                Deployment.Current.Dispatcher.BeginInvoke (
                    () =>
                    {

                        // A null mail with the error code sends RenderMail down its failure path,
                        // which shows the message and navigates back.
                        RenderMail(null, e.ErrCode);

                    }
                );
            }
            //加载成功就渲染并保存一下邮件
            else if (send != null && send is Mail)
            {
                Deployment.Current.Dispatcher.BeginInvoke (
                    () =>
                    {
                        Mail mail = send as Mail;

                        RenderMail(mail, 0);

                        //打开后也保存
                        SaveMail(mail);

                    }
                );
            }
        }

        string GetMulAddress(Mail aMail, bool cc)
        {
            string szOrietlNeed = aMail.To ?? string.Empty;
            if (cc)
            {
                szOrietlNeed = aMail.CC ?? string.Empty;
            }

            // Splits on a lone comma. Spaces around each address stay in its part.
            string[] addressList = szOrietlNeed.Split(new char[] { ',' });

            String szItem
                  = "<a class=\"WELLEVIO_ContactTextClass\" href=\"javascript:outNotification('{0}')\">{1}</a>";

            // The empty-string test is the one that matters, because splitting "" gives one empty
            // entry, not zero.
            if (addressList == null || addressList.Length == 0 || szOrietlNeed==string.Empty)
            {
                return string.Empty;
            }
            else
            {
                int iIndex = 0;
                if (addressList.Length >= 1)
                {
                    string szResult = "";

                    if (cc)
                    {
                        szResult = "<span class=\"WELLEVIO_CcPreTextClass\">";
                        szResult += StringResourceManager.GetString(StringResourceID.SID_CcTxt);
                    }
                    foreach (string szAddress in addressList)
                    {
                        if (iIndex > 0)
                        {
                            szResult = szResult + ",";
                        }

                       szResult =szResult + string.Format(szItem, TextCov.TranslateHTML(szAddress), TextCov.TranslateHTML(TextCov.GetAddressName(szAddress)));

                        ++iIndex;
                    }
                    if (cc)
                    {
                        szResult += "<br /></span>";
                    }

                    return szResult;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Links carry the attachment's token from mDictAttachment instead of its Uri, so
        /// OnScriptNotify receives the token. Only attachments already in the map are listed, so
        /// RenderMail must fill it first. Commas go only between listed entries. If the mail has
        /// attachments but none match the map, the div is still produced with just the prefix.
        /// </summary>
        string GetMulAttachment(Mail aMail)
        {
            if (!aMail.HasAttachment)
            {
                return string.Empty;
            }

            // {0} receives the attachment prefix text and {1} the comma-joined links.
            string szOuterFormat = "<div class=\"WELLEVIO_AttachmentClass\"><span class=\"WELLEVIO_AttachmentPreTextClass\">{0}</span>{1}</div>";

            List<Attatchment> atts = aMail.AttatchmentList;

            String szItem = "<a class=\"WELLEVIO_ContactTextClass\" href=\"javascript:outNotification('{0}')\">{1}</a>";

            if (atts == null || atts.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                int iIndex = 0;
                string sz = string.Empty;
                foreach (Attatchment att in atts)
                {
                    if (iIndex > 0)
                    {
                        sz = sz + ",";
                    }

                    //double hop mode
                    if (mDictAttachment.ContainsKey(att.Uri))
                    {
                        string szImagAttachmentLinkage = mDictAttachment[att.Uri];
                        sz = sz + string.Format(szItem, TextCov.TranslateHTML(szImagAttachmentLinkage), TextCov.TranslateHTML(TextCov.GetAddressName(att.Name)));
                        iIndex++;
                    }
                }
                string szAttachmetTxt = StringResourceManager.GetString(StringResourceID.SID_AttachmetTxt);
                sz = String.Format(szOuterFormat, szAttachmetTxt, sz);

                return sz;
            }
        }

        string GetBackColor()
        {
            // Mode 0 gives a black page background; every other mode gives white. GetFrontColor
            // returns the opposite.
            if (mColorMode == 0)
            {
                return "#000000";
            }
            else
            {
                return "#ffffff";
            }
        }

        string GetFrontColor()
        {
            if (mColorMode == 0)
            {
                return "#ffffff";
            }
            else
            {
                return "#000000";
            }
        }

        /// <summary>
        /// Each template token is replaced in place, and a token absent from the template simply
        /// has no effect. Single header values are escaped with TranslateHTML; the To, Cc and
        /// attachment blocks go in unescaped because they are already HTML built from escaped
        /// parts.
        /// </summary>
        void FormatMail(string szTemplate, Mail aMail)
        {
            string szMailTo = GetMulAddress(aMail, false);
            string szMailCc = GetMulAddress(aMail, true);

            string szAttachment = GetMulAttachment(aMail);

            szTemplate = szTemplate.Replace("<!--WELLEVIO_iLinkColor-->", "#3399cc");
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iLinkVisitedColor-->", "#3399cc");

            szTemplate = szTemplate.Replace("<!--WELLEVIO_iPageBackColor-->", GetBackColor());
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iPageTextColor-->", GetFrontColor());
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iSpliteLineColor-->", "#b8b8b8");

            szTemplate = szTemplate.Replace("<!--WELLEVIO_iContactTextColor-->", "#99cc99");

            szTemplate = szTemplate.Replace("<!--WELLEVIO_iFromPreTextColor-->", "#99ccff");
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iToPreTextColor-->", "#99ccff");
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iCcPreTextColor-->", "#99ccff");
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iTimePreTextColor-->", "#99ccff");
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iTimeTextColor-->", GetFrontColor());
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iAttachmentPreTextColor-->", "#99ccff");
            szTemplate = szTemplate.Replace("<!--WELLEVIO_iAttachmentTextColor-->", GetFrontColor());

            szTemplate = szTemplate.Replace("<!--MAIL_FROM_PRE-->", StringResourceManager.GetString(StringResourceID.SID_FromTxt));
            // The sender link token uses braces, unlike the others, so the template must contain
            // it in exactly that form.
            szTemplate = szTemplate.Replace("{!--MAIL_FROMLINK--}", TextCov.TranslateHTML(aMail.From));          
            szTemplate = szTemplate.Replace("<!--MAIL_FROM-->", TextCov.TranslateHTML(TextCov.GetAddressName(aMail.From)));
            szTemplate = szTemplate.Replace("<!--MAIL_TO_PRE-->", StringResourceManager.GetString(StringResourceID.SID_ToTxt));
            szTemplate = szTemplate.Replace("<!--MAIL_TO-->", szMailTo);
            szTemplate = szTemplate.Replace("<!--MAIL_CC-->", szMailCc);
            szTemplate = szTemplate.Replace("<!--WELLEVIO_MAIL_SUBJECT-->", TextCov.TranslateHTML(aMail.Subject));
            szTemplate = szTemplate.Replace("<!--WELLEVIO_MAIL_TIME_PRE-->",StringResourceManager.GetString(StringResourceID.SID_SendTime));
            szTemplate = szTemplate.Replace("<!--WELLEVIO_MAIL_TIME-->", TextCov.TranslateTime(aMail.Time));
            szTemplate = szTemplate.Replace("<!--MAIL_ATTACHMENT-->", szAttachment);

            string szMailContent = aMail.Body;
            // Plain bodies are converted for the browser; other non-null bodies are filtered
            // case-insensitively. The filter removes script blocks up to their closing tag or the
            // end of the text, on-event attributes inside a tag, and a javascript: or vbscript:
            // prefix at the start of an attribute value. For example, <a href="javascript:x()"
            // onclick='y()'> becomes <a href="x()">. A null non-plain body stays null, and Replace
            // with null removes the content token.
            if (aMail.BodyType == BodyType.Plain)
            {
                szMailContent = TextCov.FormatPlainTextSuitableForBroswer(aMail.Body);
            }
            else if (szMailContent != null)
            {
                //邮件正文中的脚本、事件属性和脚本链接不可执行
                szMailContent = System.Text.RegularExpressions.Regex.Replace(szMailContent, "<script[\\s\\S]*?(</script\\s*>|$)|(?<=<[^<>]*)[\\s/]on\\w+\\s*=\\s*(\"[^\"]*\"|'[^']*'|[^\\s>]*)|(?<=<[^<>]*=\\s*[\"']?\\s*)(java|vb)script:", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }

            // The body is substituted last, so placeholder-like text inside the mail is not
            // replaced by the calls above.
            szTemplate = szTemplate.Replace("<!--WELLEVIO_MAIL_CONTENT-->", szMailContent);

            // Loading the string raises Navigated, which leads to OnBrowserNavigated showing the
            // browser.
            this.htmlRender.NavigateToString(TextCov.ToAsicc(szTemplate));
        }

        void SaveMail(Mail mail)
        {
            // Nothing is saved when either the mail or the access object is null.
            if (this.mMailAccessInterfaceForRWMail != null && mail!=null)
            {
                this.mMailAccessInterfaceForRWMail.SaveMailContentToBox2(mail, this.mMailBox);
            }
        }

        void RenderMail(Mail mail, int iErrCode)
        {
            // A null mail means loading failed. The error is logged with the current UID, or 0
            // when none is held, then the SID_MailLoadFailed text followed by the
            // GetErrMsgFromCode2 message is shown, and the page goes back.
            this.mWaitingBox.Visibility = Visibility.Collapsed;

            if (mail == null)
            {

                //加载失败，退回
                if (mCurrentMail != null)
                {
                    NELog.LogMsg(LogLevel.ERROR, String.Format("邮件加载失败ID:{0};Box:{1};错误码:{2}",mCurrentMail.UID,mMailBox,iErrCode));
                }
                else
                {
                    NELog.LogMsg(LogLevel.ERROR, String.Format("邮件加载失败ID:{0};Box:{1};错误码:{2}", 0, mMailBox, iErrCode));
                }

                string szPreMsg = StringResourceManager.GetString(StringResourceID.SID_MailLoadFailed);

                szPreMsg += ErrCode.GetErrMsgFromCode2(iErrCode);

                MessageBox.Show(szPreMsg);

                mNeedSave = false;

                //退回
                this.NavigationService.GoBack();

                return;
            }

            // A successful render replaces the held mail, so later actions use the loaded object.
            mCurrentMail = mail;

            // The map is built only while mIDictIndex is 0, so later renders of the same mail do
            // not Add keys again; Dictionary.Add throws on an existing key. For the same reason,
            // attachment Uris must be distinct within a mail. A mail without attachments leaves
            // the counter at 0, so the loop runs on every render but adds nothing.
            if (mIDictIndex == 0)
            {
                if (this.mCurrentMail != null && this.mCurrentMail.AttatchmentList != null)
                {
                    foreach (Attatchment att in this.mCurrentMail.AttatchmentList)
                    {
                        // The counter advances twice per attachment, once here and once by the
                        // post-increment in the format call. Two attachments therefore get
                        // "1@comnet" and "3@comnet", and the counter ends at 4.
                        mIDictIndex++;

                        string szFormat = "{0}@comnet";

                        //双跳
                        string szImagAttachmentLinkage = string.Format(szFormat, mIDictIndex++);

                        mDictAttachment.Add(att.Uri, szImagAttachmentLinkage);
                    }
                }
            }

            // The template is read from the resource file on every render.
            string szTemplate = Utility.GetStringFromFile("/Res/MailTemplate.html");
            FormatMail(szTemplate, mail);
        }

        void PopUpActionSelect(string szMsg, string szBtn1, string szBtn2, string szBtn3)
        {
            // Acts only while the reply bar is installed. Another attachment pick during the popup
            // leaves the bar unchanged and only updates mCurrentAttachment.
            if (!mMainMenuMode)
            {
                return;
            }

            // Replaces the whole bar with preview and download buttons, whose texts come straight
            // from the resources.
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsVisible = true;

            ApplicationBarIconButton appBarButton4
                = new ApplicationBarIconButton(new Uri("Assets/appbar.feature.search.rest.png", UriKind.Relative));

            appBarButton4.Text = StringResourceManager.GetString(StringResourceID.SID_AttachmentPreview);
            appBarButton4.Click += OnPreviewClick;
            this.ApplicationBar.Buttons.Add(appBarButton4);

            ApplicationBarIconButton appBarButton5
                = new ApplicationBarIconButton(new Uri("Assets/appbar.download.rest.png", UriKind.Relative));
            appBarButton5.Text = StringResourceManager.GetString(StringResourceID.SID_AttachmentDownLoad);
            appBarButton5.Click += OnDownClick;

            this.ApplicationBar.Buttons.Add(appBarButton5);

            mMainMenuMode = false;

            // The Tick handler is attached once, on the first popup.
            if (mResumeMenuInited == false)
            {
                mTimerResumeMenu.Interval = TimeSpan.FromSeconds(3.0);
                mTimerResumeMenu.Tick += OnResumeMemuShow;
                mResumeMenuInited = true;
            }

            // If the reply bar returns sooner, the later tick finds mMainMenuMode true and does
            // nothing.
            mTimerResumeMenu.Start();
        }

        void ShowMainMenu()
        {
            // Called from many events; the guard avoids rebuilding the bar when it is already
            // installed.
            if (mMainMenuMode)
            {
                return;
            }

            // Builds reply, reply-all and forward buttons, plus a menu item that swaps the page
            // colours.
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsVisible = true;

            ApplicationBarIconButton appBarButton1
                = new ApplicationBarIconButton(new Uri("Assets/appbar.upload.rest.png", UriKind.Relative));

            appBarButton1.Text = StringResourceManager.GetString(StringResourceID.SID_Reply);
            appBarButton1.Click += OnReplyClick;
            this.ApplicationBar.Buttons.Add(appBarButton1);

            ApplicationBarIconButton appBarButton4
                = new ApplicationBarIconButton(new Uri("Assets/appbar.upload.rest2.png", UriKind.Relative));

            appBarButton4.Text = StringResourceManager.GetString(StringResourceID.SID_ReplyAll);
            appBarButton4.Click += OnReplyAllClick;
            this.ApplicationBar.Buttons.Add(appBarButton4);

            ApplicationBarIconButton appBarButton6
                = new ApplicationBarIconButton(new Uri("Assets/appbar.share.rest.png", UriKind.Relative));

            appBarButton6.Text = StringResourceManager.GetString(StringResourceID.SID_Transport);
            appBarButton6.Click += OnTransportClick;

            this.ApplicationBar.Buttons.Add(appBarButton6);

            ApplicationBarMenuItem appBarMenuItem1 = new ApplicationBarMenuItem();
            if (appBarMenuItem1 != null)
            {
                appBarMenuItem1.Text = StringResourceManager.GetString(StringResourceID.SID_Exchange);
                appBarMenuItem1.Click += OnExchangeClick;
                this.ApplicationBar.MenuItems.Add(appBarMenuItem1);
            }


            // Set last, so this call rebuilds once and later calls return early until
            // PopUpActionSelect clears the flag.
            mMainMenuMode = true;
        }
    }
}
