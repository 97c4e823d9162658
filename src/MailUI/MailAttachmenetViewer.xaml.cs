/*
 * Shows one attachment of a mail on a page, as image, plain text or HTML. OnNavigatedTo reads the
 * box and the encoded mail id and attachment URL from the query string, finds the attachment in
 * the mail handed over through App or loaded by id, and asks MailAccessInterfaceForRWMail to
 * download or preview it. The result comes back through the callbacks registered in the
 * constructor, is queued onto the UI thread, and is rendered: downloads by the attachment's file
 * extension, previews as HTML. Each renderer makes one of the three panels visible and hides the
 * other two, and only a successful render hides the waiting box.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using Wellevio.MailService;
using System.Windows.Threading;
using System.Windows.Navigation;

namespace Wellevio.MailUI
{
    public partial class MailAttachmenetViewer : UIBasePage
    {
        /// <summary>
        /// 邮件附件查看 
        /// 传入参数 box MailId AttachmentUrl 都可以
        /// </summary>
        private string mAttachmentName = string.Empty;
        /// <summary>
        /// Decoded from the query string; the attachment is looked up by an exact Uri match against
        /// it.
        /// </summary>
        private string mAttachmentUrl = string.Empty;
        private string mMailID = string.Empty;
        /// <summary>
        /// Chooses the HTML page colours: 0 gives a black background with white text, any other
        /// value the reverse.
        /// </summary>
        private int mColorMode = 0; //0white 1black
        /// <summary>
        /// Zero-interval timer that reveals the browser after it has navigated; mDelayInited
        /// ensures its Tick handler is attached once.
        /// </summary>
        private DispatcherTimer mTimerDelayBroswerShow = new DispatcherTimer();
        private bool mDelayInited = false;

        /// <summary>
        /// 0 downloads and renders by extension, 1 requests a preview; set from the Action query
        /// value.
        /// </summary>
        private int mAction = 0;
        
        #region //access 侧
        MailBox mMailBox;
        private MailAccessInterfaceForRWMail mMailAccessInterfaceForRWMail;
        #endregion
        // Constructor
        public MailAttachmenetViewer()
        {
            InitializeComponent();
            // All three panels start collapsed; each renderer turns exactly one of them on.
            ImagePanel.Visibility = System.Windows.Visibility.Collapsed;
            TextPanel.Visibility = System.Windows.Visibility.Collapsed;
            HtmlPanel.Visibility = System.Windows.Visibility.Collapsed;

            mMailAccessInterfaceForRWMail = new MailAccessInterfaceForRWMail();
            // Both callbacks are stored before any request, since the access interface refuses to
            // download or preview without them.
            mMailAccessInterfaceForRWMail.SetDownHandle(new System.Threading.SendOrPostCallback(OnAttachmentLoaded));
            mMailAccessInterfaceForRWMail.SetPreviewHandle(new System.Threading.SendOrPostCallback(OnAttachmentPreviewed));

            htmlViewer.Navigated += new EventHandler<NavigationEventArgs>(OnBrowserNavigated);
            // The browser stays hidden until the timer started in OnBrowserNavigated fires.
            htmlViewer.Visibility = System.Windows.Visibility.Collapsed;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // All three keys are required; if any is missing nothing is requested and the page
            // stays empty.
            if (NavigationContext.QueryString.ContainsKey("MailId") &&
                NavigationContext.QueryString.ContainsKey("AttachmentUrl") &&
                NavigationContext.QueryString.ContainsKey("Box"))
            {
                string szMailBox = NavigationContext.QueryString["Box"];
                mMailBox = MailBoxConverter.ConvertNameToType(szMailBox);

                mMailID = NavigationContext.QueryString["MailId"];
                // Mail id and URL arrive encoded and are decoded with Utility.SpecialBase64Decode
                // before use.
                mMailID = Utility.SpecialBase64Decode(mMailID);
                mAttachmentUrl = NavigationContext.QueryString["AttachmentUrl"];
                mAttachmentUrl = Utility.SpecialBase64Decode(mAttachmentUrl);

                if (NavigationContext.QueryString.ContainsKey("Action"))
                {
                    string szAct = NavigationContext.QueryString["Action"];
                    // Only the exact value "preview" selects the preview path; any other or
                    // missing Action downloads.
                    if (szAct == "preview")
                    {
                        mAction = 1;
                    }
                }                

                if (mAction == 0 )
                {
                    if (!DownAttachment(mMailID, mAttachmentUrl, mMailBox))
                    {
                        NELog.LogMsg(LogLevel.ERROR, string.Format(
                            "附件 邮件下载失败ID={0} url={1} box={2}",
                            mMailID, mAttachmentUrl, mMailBox));
                        MessageBox.Show(Wellevio.StringResourceManager.GetString(
                            Wellevio.StringResourceID.SID_AttachmentLoadFailed));
                        NavigationService.GoBack();
                    }    

                    //显示mWaitingBox
                    mWaitingBox.Visibility = System.Windows.Visibility.Visible;
                }
                else if (mAction == 1 )
                {
                    if (!PreviewAttachment(mMailID, mAttachmentUrl, mMailBox))
                    {
                        NELog.LogMsg(LogLevel.ERROR, string.Format(
                            "附件 邮件预览失败ID={0} url={1} box={2}",
                            mMailID, mAttachmentUrl, mMailBox));
                        MessageBox.Show(Wellevio.StringResourceManager.GetString(
                            Wellevio.StringResourceID.SID_AttachmentPreviewFailed));
                        NavigationService.GoBack();
                    }    

                    //显示mWaitingBox
                    mWaitingBox.Visibility = System.Windows.Visibility.Visible;                
                }
            }

            base.OnNavigatedTo(e);
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App curapp = Application.Current as App;
            // Drops the mail handed over from the reading page, so a later visit looks it up
            // again, and clears the callbacks stored in the access interface.
            curapp.mMailBetweenReadAndAttachmentPage = null;
            mMailAccessInterfaceForRWMail.ClearAllHandle();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        #region 邮件数据处理 

        public void OnAttachmentPreviewed(object state)
        {
            // Rendering touches UI elements, so the work is queued on the page's dispatcher,
            // whichever thread raises the callback.
            this.Dispatcher.BeginInvoke(() =>
            {
                RenderAttachmentPreviewed(state);
            });            
        }

        public void OnAttachmentLoaded(object state)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                RenderAttachmentDownloaded(state);
            }); 
        }

        private bool PreviewAttachment(string aMailID, string aAttachmentUrl, MailBox aMailBox)
        {
            App curapp = Application.Current as App;
            Mail curmail = null;
            // The mail left in App by the reading page is preferred; otherwise it is loaded by id,
            // which yields null and starts a server read when no local copy exists.
            if (curapp.mMailBetweenReadAndAttachmentPage != null)
            {
                curmail = curapp.mMailBetweenReadAndAttachmentPage;
            }
            else
            {
                curmail = mMailAccessInterfaceForRWMail.GetMailByID(aMailID, aMailBox);
            }
            
            if (curmail == null || curmail.AttatchmentList == null)
            {
                return false;
            }

            string szFoundName = string.Empty;
            // The first attachment whose Uri equals the requested URL wins; its name is kept in
            // mAttachmentName so the download callback can pick a renderer by extension.
            foreach (Attatchment att in curmail.AttatchmentList)
            {
                if (att.Uri == aAttachmentUrl)
                {
                    szFoundName = att.Name;
                    mAttachmentName = szFoundName;
                    break;
                }
            }
            // No match, or a match with an empty name, reports false and the caller shows an error
            // and goes back.
            if (szFoundName == string.Empty || mAttachmentName == string.Empty)
            {
                return false;
            }

            // Also false when no preview callback is stored; true only means the request was
            // issued.
            return mMailAccessInterfaceForRWMail.PreviewAttachInMail(
                aAttachmentUrl,
                curmail);
        }

        /// <summary>
        /// Same lookup as PreviewAttachment, but requests a full download whose result goes to
        /// OnAttachmentLoaded.
        /// </summary>
        private bool DownAttachment(string aMailID, string aAttachmentUrl, MailBox aMailBox)
        {
            App curapp = Application.Current as App;
            Mail curmail = null;
            if (curapp.mMailBetweenReadAndAttachmentPage != null)
            {
                curmail = curapp.mMailBetweenReadAndAttachmentPage;
            }
            else
            {
                curmail = mMailAccessInterfaceForRWMail.GetMailByID(aMailID, aMailBox);
            }
            
            if (curmail == null || curmail.AttatchmentList == null)
            {
                return false;
            }

            string szFoundName = string.Empty;
            foreach(Attatchment att in curmail.AttatchmentList)
            {
                if (att.Uri == aAttachmentUrl)
                {
                    szFoundName = att.Name;
                    mAttachmentName = szFoundName;
                    break;
                }
            }
            if (szFoundName == string.Empty || mAttachmentName == string.Empty)
            {
                return false;
            }

            return mMailAccessInterfaceForRWMail.DownAttachInMail(
                aAttachmentUrl,
                curmail);
        }

        /// <summary>
        /// Returns the text after the last dot, trimmed and lower-cased, by counting characters
        /// back from the end until a dot. "Photo.JPG" has length 9, gives extLen 3 and iBegin 6,
        /// and returns "jpg"; "a.tar.gz" returns "gz".
        /// </summary>
        private string GetExtension(string szFile)
        {
            StringBuilder szSB = new StringBuilder(128);

            int extLen = 0;
            int i;
            for (i = szFile.Length - 1; i >= 0; i--)
            {
                if (szFile[i] == '.')
                {
                    break;
                }
                else
                {
                    extLen++;
                }
            }

            // extLen equals the length only when no dot exists; extLen 0 means the name ends with
            // a dot; both give an empty extension.
            if (extLen == szFile.Length || extLen == 0)
            {
                return string.Empty;
            }

            int iBegin = szFile.Length - extLen;
            for (int j = iBegin; j < szFile.Length; j++)
            {
                char c = szFile[j];
                szSB.Append(c);
            }

            string szret = szSB.ToString();
            szret = szret.Trim();
            return szret.ToLower();
        }

        /// <summary>
        /// Comparisons here are case-sensitive and rely on GetExtension having lower-cased the
        /// extension.
        /// </summary>
        private bool IsTxt(string ext)
        {
            if (ext == "txt" ||
                ext == "eml")
            {
                return true;
            }
            
            return false;
        }

        private bool IsImg(string ext)
        {
            if (ext == "jpg" ||
                ext == "jpeg" ||
                ext == "png" ||
                ext == "gif")
            {
                return true;
            }

            return false;
        }

        private bool IsHtml(string ext)
        {
            if (ext == "html" ||
                ext == "htm" ||
                ext == "xhtml" ||
                ext == "xml")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Detects byte-order marks: FE FF as big-endian Unicode, FF FE as little-endian Unicode,
        /// EF BB BF as UTF-8; null gives Unknown and anything else is reported as GBK.
        /// </summary>
        private AttatchmentFormat GuessFormat(byte[] data)
        {
            if (data == null)
            {
                return AttatchmentFormat.Unknown;
            }

            // The strict comparisons mean the two-byte marks are checked only with at least three
            // bytes and the UTF-8 mark only with at least four.
            if (data.Length > 2)
            {
                byte b1 = data[0];
                byte b2 = data[1];

                if (b1 == 0xFE && b2 == 0xFF )
                {
                    return AttatchmentFormat.UnicodeBig;
                }
                else if (b2 == 0xFE && b1 == 0xFF )
                {
                    return AttatchmentFormat.UnicodeLittle;
                }
            }

            if (data.Length > 3 )
            {
                byte b1 = data[0];
                byte b2 = data[1];
                byte b3 = data[2];

                if (b1 == 0xEF && b2 == 0xBB && b3 == 0xBF )
                {
                    return AttatchmentFormat.UTF8;
                }
            }

            return AttatchmentFormat.GBK;
        }

        private void RenderAttachmentPreviewed(object aObject)
        {
            // A null state means no result arrived; the page shows the preview error and goes
            // back.
            if (aObject == null)
            {
                MessageBox.Show(StringResourceManager.GetString(
                    StringResourceID.SID_AttachmentPreviewFailed));
                NavigationService.GoBack();
                return;
            }

            if (aObject is EventHandlersArgs)
            {
                EventHandlersArgs evtArg = aObject as EventHandlersArgs;
                // A nonzero ErrCode shows the failure text followed by the message from
                // ErrCode.GetErrMsgFromCode2 and returns without leaving the page.
                if (evtArg.ErrCode != 0)
                {
                    NELog.LogMsg(LogLevel.ERROR, string.Format(
                        "附件 邮件预览失败，错误码={0}",
                        evtArg.ErrCode));
                    int errcode = evtArg.ErrCode;
                    string szMSG = StringResourceManager.GetString(
                        StringResourceID.SID_AttachmentPreviewFailed);
                    szMSG += ErrCode.GetErrMsgFromCode2(errcode);
                    MessageBox.Show(szMSG);
                    return;
                }
                if (evtArg.Result == null)
                {
                    NELog.LogMsg(LogLevel.ERROR, string.Format(
                        "附件 邮件预览失败，Result==null"
                        ));
                    MessageBox.Show(StringResourceManager.GetString(
                        StringResourceID.SID_AttachmentLoadFailed));
                    NavigationService.GoBack();
                    return;
                }
                if (!(evtArg.Result is AttatchmentBody))
                {
                    NELog.LogMsg(LogLevel.ERROR, string.Format(
                        "附件 邮件预览失败，Result!=AttatchmentBody"
                        ));
                    MessageBox.Show(StringResourceManager.GetString(
                        StringResourceID.SID_AttachmentLoadFailed));
                    NavigationService.GoBack();
                    return;
                }

                AttatchmentBody  attBody= evtArg.Result as AttatchmentBody;

                byte[] data = attBody.Body;
                string szAttBody = string.Empty;
                // The preview body is decoded as UTF-8 and rendered as HTML, whatever the
                // attachment's extension.
                AttatchmentFormat format = AttatchmentFormat.UTF8;

                if (format == AttatchmentFormat.GB ||
                    format == AttatchmentFormat.GB2312)
                {
                    szAttBody = Utility.GB2Unicode(data);
                }
                else if (format == AttatchmentFormat.UTF8)
                {
                    szAttBody = Utility.Utf82Unicode(data);
                }
                else if (format == AttatchmentFormat.UnicodeLittle)
                {
                    szAttBody = Utility.UnicodeLittel2Unicode(data);
                }

                RenderHtml(szAttBody);

                //干掉mWaitingBox
                mWaitingBox.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                NELog.LogMsg(LogLevel.ERROR, string.Format(
                    "附件 邮件预览失败，aObject is not EventHandlersArgs"
                    ));
                MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_TypeNotSupported));
                NavigationService.GoBack();
            }
        }

        private void RenderAttachmentDownloaded(object aObject)
        {
            if (aObject == null)
            {
                // Null state: logged, reported as a load failure, and the page goes back.
                NELog.LogMsg(LogLevel.ERROR, string.Format(
                    "附件 邮件下载失败，aObject==null"
                    ));
                MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_AttachmentLoadFailed));
                NavigationService.GoBack();
                return;
            }

            if (aObject is EventHandlersArgs)
            {
                EventHandlersArgs evtArg = aObject as EventHandlersArgs;
                if (evtArg.ErrCode != 0)
                {
                    int errcode = evtArg.ErrCode;
                    NELog.LogMsg(LogLevel.ERROR, string.Format(
                        "附件 邮件下载失败，错误码{0}",
                        errcode));
                    string szMSG = StringResourceManager.GetString(StringResourceID.SID_AttachmentLoadFailed);
                    szMSG += ErrCode.GetErrMsgFromCode2(errcode);
                    MessageBox.Show(szMSG);
                }
                if (evtArg.Result == null)
                {
                    NELog.LogMsg(LogLevel.ERROR, string.Format(
                        "附件 邮件下载失败，Result=null"
                        ));
                    MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_AttachmentLoadFailed));
                    NavigationService.GoBack();
                    return;
                }
                if (!(evtArg.Result is AttatchmentBody))
                {
                    NELog.LogMsg(LogLevel.ERROR, string.Format(
                        "附件 邮件下载失败，Result!=AttatchmentBody"
                        ));
                    MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_AttachmentLoadFailed));
                    NavigationService.GoBack();
                    return;
                }
                AttatchmentBody attBody = evtArg.Result as AttatchmentBody;

                byte[] data = attBody.Body;
                // mAttachmentName was set by DownAttachment before the request, so the extension
                // is that of the requested attachment.
                if (mAttachmentName != string.Empty)
                {
                    string ext = GetExtension(mAttachmentName);
                    NELog.LogMsg(LogLevel.KEY_INFO,
                        string.Format("附件 下载，后缀，ext={0}", ext));

                    if (IsTxt(ext))
                    {
                        string szAttBody = string.Empty;
                        // Decoding follows the byte-order mark; data without one is decoded as
                        // GBK.
                        AttatchmentFormat guessFmt = GuessFormat(data);

                        if (guessFmt == AttatchmentFormat.GBK)
                        {
                            szAttBody = Utility.GBK2Unicode(data);
                        }
                        else if (guessFmt == AttatchmentFormat.GB ||
                            guessFmt == AttatchmentFormat.GB2312)
                        {
                            szAttBody = Utility.GB2Unicode(data);
                        }
                        else if (guessFmt == AttatchmentFormat.UTF8)
                        {
                            szAttBody = Utility.Utf82Unicode(data);
                        }
                        else if (guessFmt == AttatchmentFormat.UnicodeLittle)
                        {
                            szAttBody = Utility.UnicodeLittel2Unicode(data);
                        }

                        RenderText(szAttBody);
                    }
                    else if (IsImg(ext))
                    {
                        // An image that fails to decode keeps the page open with a "not supported"
                        // message.
                        if (!RenderImage(data))
                        {
                            NELog.LogMsg(LogLevel.KEY_INFO,
                                "附件 下载，图片显示失败");
                            MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_TypeNotSupported));
                        }
                    }
                    else if (IsHtml(ext))
                    {
                        string szAttBody = string.Empty;
                        // HTML attachments are decoded by the same byte-order-mark rule as text
                        // before being placed in the template.
                        AttatchmentFormat guessFmt = GuessFormat(data);

                        if (guessFmt == AttatchmentFormat.GBK)
                        {
                            szAttBody = Utility.GBK2Unicode(data);
                        }
                        else if (guessFmt == AttatchmentFormat.GB ||
                            guessFmt == AttatchmentFormat.GB2312)
                        {
                            szAttBody = Utility.GB2Unicode(data);
                        }
                        else if (guessFmt == AttatchmentFormat.UTF8)
                        {
                            szAttBody = Utility.Utf82Unicode(data);
                        }
                        else if (guessFmt == AttatchmentFormat.UnicodeLittle)
                        {
                            szAttBody = Utility.UnicodeLittel2Unicode(data);
                        }

                        RenderHtml(szAttBody);
                    }
                    else
                    {
                        NELog.LogMsg(LogLevel.KEY_INFO,
                                "附件 下载，不支持的后缀格式");
                        MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_TypeNotSupported));
                        // Unsupported extensions leave the page after the message.
                        NavigationService.GoBack();
                    }

                    //干掉mWaitingBox
                    mWaitingBox.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
            }
            else
            {
                MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_TypeNotSupported));
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// The image panel is shown before decoding, so it stays visible even when SetSource
        /// throws; any exception is logged and reported as false.
        /// </summary>
        private bool RenderImage(byte[] data )
        {
            ImagePanel.Visibility = System.Windows.Visibility.Visible;
            TextPanel.Visibility = System.Windows.Visibility.Collapsed;
            HtmlPanel.Visibility = System.Windows.Visibility.Collapsed;
            try
            {
                System.Windows.Media.Imaging.BitmapImage bmap =
                new System.Windows.Media.Imaging.BitmapImage();

                System.IO.MemoryStream ms = new System.IO.MemoryStream(data);

                bmap.SetSource(ms);

                imageViewer.Source = bmap;
            }
            catch (Exception e)
            {
                NELog.LogMsg(LogLevel.ERROR, string.Format(
                    "附件 下载，RenderImage e={0}",e.ToString()));
                return false;
            }
            return true;
        }

        private void RenderText(string szText)
        {
            ImagePanel.Visibility = System.Windows.Visibility.Collapsed;
            TextPanel.Visibility = System.Windows.Visibility.Visible;
            HtmlPanel.Visibility = System.Windows.Visibility.Collapsed;

            // Only the first 1024 characters are shown; a 3000-character file displays characters
            // 0 to 1023.
            if (szText.Length > 1024)
            {
                szText = szText.Substring(0, 1024);
            }
            TextViewer.Text = szText;
        }

        private string GetBackColor()
        {
            if (mColorMode == 0)
            {
                return "#000000";
            }
            else
            {
                return "#ffffff";
            }
        }

        /// <summary>
        /// Always the opposite of GetBackColor, so text contrasts with the background in both
        /// modes.
        /// </summary>
        private string GetFrontColor()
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

        private void OnBrowserDelayShow(object sender, EventArgs e)
        {           
            // Stopping the timer makes the reveal happen once per navigation.
            mTimerDelayBroswerShow.Stop();
            htmlViewer.Visibility = System.Windows.Visibility.Visible;
        }


        public void OnBrowserNavigated(object sender, NavigationEventArgs e)
        {
            if (!mDelayInited)
            {
                // The Tick handler is attached only on the first navigation; attaching it every
                // time would run OnBrowserDelayShow several times per tick.
                mTimerDelayBroswerShow.Interval = TimeSpan.FromSeconds(0);
                mTimerDelayBroswerShow.Tick += new EventHandler(OnBrowserDelayShow);
                mDelayInited = true;
            }
            
            // With a zero interval the browser appears on a later dispatcher pass instead of
            // inside the Navigated handler.
            mTimerDelayBroswerShow.Start();
        }

        private void FormatMail(string szTemplate, string szHTML)
        {
            // Link colours are fixed; page colours come from mColorMode.
            szTemplate = szTemplate.Replace(
                "<!--WELLEVIO_iLinkColor-->", "#3399cc");
            szTemplate = szTemplate.Replace(
                "<!--WELLEVIO_iLinkVisitedColor-->", "#3399cc");

            szTemplate = szTemplate.Replace(
                "<!--WELLEVIO_iPageBackColor-->", GetBackColor());
            szTemplate = szTemplate.Replace(
                "<!--WELLEVIO_iPageTextColor-->", GetFrontColor());

            // The attachment HTML passes through TextCov.ReplaceBody before insertion.
            szHTML = TextCov.ReplaceBody(szHTML);

            // Content is inserted last, so placeholder text inside the attachment itself is not
            // replaced by the colour substitutions.
            szTemplate = szTemplate.Replace(
                "<!--WELLEVIO_MAIL_CONTENT-->", szHTML);

            // The finished page passes through TextCov.ToAsicc before NavigateToString.
            htmlViewer.NavigateToString(TextCov.ToAsicc(szTemplate));
        }

        private void RenderHtml(string szHTML)
        {
            ImagePanel.Visibility = System.Windows.Visibility.Collapsed;
            TextPanel.Visibility = System.Windows.Visibility.Collapsed;
            HtmlPanel.Visibility = System.Windows.Visibility.Visible;

            // The template is read from the resource file on every render and filled with the
            // decoded body.
            string szTemplate =
                Wellevio.Utility.GetStringFromFile("/Res/AttachmentTemplate.html");
            FormatMail(szTemplate, szHTML);
        }
        #endregion
    }
}
