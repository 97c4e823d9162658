/*
 * Drives the mail compose page: new mail, reply, reply-all, forward, resuming a draft, and a
 * pre-filled report mail. OnNavigatedTo reads the query string, loads the original mail through
 * mMailAccessInterfaceForRWMail and fills the fields in RenderMail. Send and save-as-draft both
 * build a Mail with MakeMail; sending first stores it in the Sending box and finishes in the
 * OnMailSended callback. When the page is left for the contact picker or the Chinese input page,
 * SaveUIInfo copies every field into the App's safe place, and the next OnNavigatedTo restores it
 * through ResumeUIInfo. mNeedSave and mNeedResume choose between saving, clearing and restoring on
 * each navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Threading;
using System.Resources;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Linq;

using System.IO.IsolatedStorage;



using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Devices;


using Wellevio.Dao;
using Wellevio.MailService;
using Wellevio.XMLDB;


namespace Wellevio.MailUI
{
    public partial class NewWriteMail : UIBasePage
    {
        /// <summary>
        /// Character cap on the quoted text shown in edForwardMail; longer text is cut to this
        /// length and a truncation notice is appended.
        /// </summary>
        private int MAX_SIZE_FORWARD = 512;
        /// <summary>
        /// When true, OnNavigatedFrom stores the fields so they can be restored on return; it is
        /// set false once the page is left for good (back confirmed, sent, or saved as draft), and
        /// OnNavigatedFrom then clears any stored state instead.
        /// </summary>
        private bool mNeedSave = true;
        /// <summary>
        /// Set false by OnStringOffer so the next OnNavigatedTo skips restoring stored fields,
        /// which would overwrite the text just inserted; OnNavigatedTo sets it back to true.
        /// </summary>
        private bool mNeedResume = true;
        /// <summary>
        /// UID handed to MakeMail as the forward reference; set from the original mail for
        /// TransmitWithOld, or from a draft's ForwardUID when a draft is resumed.
        /// </summary>
        private string mForwardID = String.Empty;
        /// <summary>
        /// Address picked on the contact page; OnNavigatedTo appends it to
        /// mCurrentEditAccecptSelect and then resets both.
        /// </summary>
        public string mMailAddressSelected = String.Empty;


        /// <summary>
        /// Chosen once from the "type" query value by GetAction; it decides how RenderMail and
        /// GetMailContent fill the page.
        /// </summary>
        private WriteMailAction mWriteMailAction = WriteMailAction.NEW;

        /// <summary>
        /// True while a send is in progress; OnSendClick returns early while it is set, and
        /// OnMailSended clears it on success or failure.
        /// </summary>
        private bool mWorking;
        /// <summary>
        /// Decoded "MailId" of the mail being replied to, forwarded or resumed; after a resumed
        /// draft is sent or re-saved, that draft is removed from the Draft box by this ID.
        /// </summary>
        private string mOldMailID = String.Empty;

        /// <summary>
        /// Mail currently being sent or saved; OnMailSended acts only while it is non-null, which
        /// ties each callback to the send that started it.
        /// </summary>
        private Mail mCurrentSendingMail;

        /// <summary>
        /// Loading, saving, sending and deleting of mails all go through this object, and so do the
        /// read and send callbacks registered on it.
        /// </summary>
        private MailAccessInterfaceForRWMail mMailAccessInterfaceForRWMail;
        /// <summary>
        /// Kept so makeCcAsShow and makeBccAsShow can switch the button text and icon between add
        /// and remove; both must be created before either method runs.
        /// </summary>
        ApplicationBarIconButton mShowCcBarBtn;
        ApplicationBarIconButton mShowBccBarBtn;

        /// <summary>
        /// Brushes used by SetBackgroundForegroundColor: the focused box gets the active pair, all
        /// other boxes the inactive pair.
        /// </summary>
        SolidColorBrush mSeparatorLineColor = new SolidColorBrush(Colors.White);
        SolidColorBrush mActiveTextColor = new SolidColorBrush(Colors.Black);
        SolidColorBrush mActiveBackColor = new SolidColorBrush(Colors.White);
        SolidColorBrush mInActiveTextColor = new SolidColorBrush(Colors.White);
        SolidColorBrush mInActiveBackColor = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Text box that last got focus; the Chinese input flow inserts text here and it is the one
        /// highlighted. Null when no tracked box has focus.
        /// </summary>
        private TextBox mCurrentEdit;
        /// <summary>
        /// Caret position saved in PopupChineseSip and moved forward by OnStringOffer after each
        /// insert.
        /// </summary>
        private int mCurCaretPosInEdit;

        /// <summary>
        /// Attachment name to URI map passed to MakeMail; a name is the key, so two attachments
        /// with the same name keep only the last URI.
        /// </summary>
        Dictionary<string, string> mDictAttachment = new Dictionary<string, string>();

        /// <summary>
        /// Box (To, Cc or Bcc) that receives the address picked on the contact page.
        /// </summary>
        private TextBox mCurrentEditAccecptSelect;
        private MailBox mOldMailBox;
        /// <summary>
        /// Toggled between 0 and 1 by OnExchangeClick.
        /// </summary>
        private int mColorMode;
        /// <summary>
        /// True while the leave-confirmation message box is open, so a second back press during
        /// that time is cancelled.
        /// </summary>
        private bool mbPoped;

        //--------------------------------------------------------------------------
        // methods
        //--------------------------------------------------------------------------
        public NewWriteMail()
        {
            // Created before InitializeComponent because the page's handlers use it once the page
            // is shown.
            mMailAccessInterfaceForRWMail = new MailAccessInterfaceForRWMail();

            // The order matters: CreateBottomMenu creates the Cc/Bcc buttons that makeCcAsShow and
            // makeBccAsShow in InitUI update.
            InitializeComponent();
            CreateBottomMenu();
            InitUI();
        }

        /// <summary>
        /// Asks for confirmation before leaving when any field has content; an empty form is left
        /// without asking. Once leaving is accepted, the callbacks are dropped and mNeedSave is
        /// cleared, so OnNavigatedFrom discards the stored state.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The message box below is still open; swallow this back press.
            if (mbPoped)
            {
                e.Cancel = true;
                return;
            }


            // Only the cleaned address text counts, so a field that cleans down to empty does not
            // trigger the confirmation.
            String szTo = TextCov.CleanMailAddressString(this.edTo.Text);
            String szCc = TextCov.CleanMailAddressString(this.edCc.Text);
            String szBcc = TextCov.CleanMailAddressString(this.edBcc.Text);
            String szSubject = this.edSubject.Text;
            String szBody = this.edContent.Text;

            if (szTo != String.Empty || szCc != String.Empty || szBcc != String.Empty || szSubject != String.Empty || szBody != String.Empty )
            {
                mbPoped = true;
                MessageBoxResult oRes = MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_LeaveWriteMail), StringResourceManager.GetString(StringResourceID.SID_Hint), MessageBoxButton.OKCancel);

                // Cancel keeps the user on the page, with all fields as they were.
                if (oRes == MessageBoxResult.Cancel)
                {
                    mbPoped = false;

                    e.Cancel = true;

                    return;
                }
                mbPoped = false;
            }



            // The read and send callbacks are detached so a late result does not reach a page
            // being closed.
            this.mMailAccessInterfaceForRWMail.ClearAllHandle();
            mNeedSave = false;
        }


        /// <summary>
        /// Saves the fields when leaving for another page of this flow (contacts, Chinese input),
        /// or clears them when the page is left for good.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (mNeedSave == true)
            {
                SaveUIInfo();
            }
            else
            {
                CleanUIInfo();
            }

            base.OnNavigatedFrom(e);
        }
        /// <summary>
        /// Turns ASCII semicolons and full-width semicolons and commas into ASCII commas, so
        /// "a@x；b@y" becomes "a@x,b@y" before sending.
        /// </summary>
        private string CleanAdressSpliter(string adresss)
        {
            String szDes = ",";
            String szAdress = adresss;

            szAdress = szAdress.Replace(";", szDes);
            szAdress = szAdress.Replace("；", szDes);
            szAdress = szAdress.Replace("，", szDes);

            return szAdress;
        }








        /// <summary>
        /// Maps the "type" query value to an action; unknown or missing values give NEW. "transmit"
        /// becomes TransmitWithOld when the forward rule in the app config is 0, and stays Transmit
        /// otherwise or when there is no config.
        /// </summary>
        private WriteMailAction GetAction(string szAction)
        {
            WriteMailAction oRes = WriteMailAction.NEW;
            if (szAction == "reply")
            {
                return WriteMailAction.Replay;
            }
            else if (szAction == "replyAll")
            {
                return WriteMailAction.ReplayAll;
            }
            else if (szAction == "goonWithDraft")
            {
                return WriteMailAction.GoonWithDraft;
            }
            else if (szAction == "wellevioBugReport")
            {
                return WriteMailAction.Report;
            }
            else if (szAction == "transmit")
            {
                oRes = WriteMailAction.Transmit;
            }

            if (oRes == WriteMailAction.Transmit)
            {
                SysConfig xmlCfg = (System.Windows.Application.Current as App).mXmlCfg;

                if (xmlCfg != null)
                {
                    int iCfgVal = xmlCfg.GetForwardRule();

                    if (iCfgVal == 0)
                    {
                        return WriteMailAction.TransmitWithOld;
                    }
                }
            }
            return oRes;
        }

        /// <summary>
        /// Runs on first arrival and on every return from the contact or Chinese input pages. If
        /// stored fields exist they are restored and the query string is not read again; otherwise
        /// the query string decides the action, the original mail and any preset contact.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (mNeedResume == true)
            {
                // ResumeUIInfo is true only when a From value was stored, which SaveUIInfo always
                // writes; on first arrival nothing is stored and the code falls through to the
                // query string.
                if (ResumeUIInfo() == true)
                {

                    if ((this.mMailAddressSelected != string.Empty)
                        && (this.mCurrentEditAccecptSelect != null))
                    {
                        // Adds a comma separator unless the text already ends in one, so "a@x"
                        // plus a picked "b@y" gives "a@x,b@y", while "a@x;" gives "a@x;b@y".
                        if (this.mCurrentEditAccecptSelect.Text != null &&
                            this.mCurrentEditAccecptSelect.Text != string.Empty)
                        {
                            char acEd = (this.mCurrentEditAccecptSelect.Text)[this.mCurrentEditAccecptSelect.Text.Length-1];
                            if (acEd !=  ';' && acEd != ',' && acEd != '，' && acEd != '；')
                            {
                                     this.mCurrentEditAccecptSelect.Text += ",";
                            }
                        }
                        this.mCurrentEditAccecptSelect.Text += this.mMailAddressSelected;
                    }
                    // Reset so an old pick is not appended again on a later return.
                    this.mMailAddressSelected = string.Empty;
                    this.mCurrentEditAccecptSelect = null;

                    base.OnNavigatedTo(e);

                    return;
                }
            }
            else
            {
                // Coming back from the Chinese input page after OnStringOffer inserted text;
                // restoring the stored fields would overwrite that text, so nothing else is done.
                mNeedResume = true;
                return;
            }

            if (NavigationContext.QueryString.ContainsKey("type"))
            {
                mWriteMailAction = GetAction(NavigationContext.QueryString["type"]);

                // The report mail is filled only by FillAuto, and any MailId or Contact values in
                // the query are ignored.
                if (mWriteMailAction == WriteMailAction.Report)
                {
                    FillAuto();
                    return;
                }
            }

            if (NavigationContext.QueryString.ContainsKey("MailId") &&
                NavigationContext.QueryString.ContainsKey("Box"))
            {
                string szBoxName = NavigationContext.QueryString["Box"];
                string szMailID = NavigationContext.QueryString["MailId"];
                // The mail ID arrives in a special Base64 form; an empty result skips loading.
                mOldMailID = Utility.SpecialBase64Decode(szMailID);

                if (mOldMailID != string.Empty)
                {
                    // With TransmitWithOld the original ID goes into the new mail as its forward
                    // reference.
                    if (mWriteMailAction == WriteMailAction.TransmitWithOld)
                    {
                        mForwardID = mOldMailID;
                    }

                    mOldMailBox = MailBoxConverter.ConvertNameToType(szBoxName);
                    // An unknown box name is logged, and the page stays empty except for any
                    // preset contact.
                    if (mOldMailBox == MailBox.Unknown)
                    {
                        NELog.LogMsg(LogLevel.ERROR, String.Format("写邮件 箱子不认识 ID:{0};Box:{1}", szMailID, szBoxName));
                        return;
                    }

                    // The read callback is set before GetMailByID: a null return here is logged
                    // and rendering is left to OnMailLoaded, while a mail returned at once is
                    // rendered now.
                    mMailAccessInterfaceForRWMail.SetReadHandle(new HttpMailReadHandler(OnMailLoaded));
                    Mail oMailOld = mMailAccessInterfaceForRWMail.GetMailByID(mOldMailID, mOldMailBox);
                    if (oMailOld != null)
                    {
                        RenderMail(oMailOld);
                    }
                    else
                    {
                        NELog.LogMsg(LogLevel.ERROR, String.Format("写邮件 邮件加载失败ID:{0};Box:{1}", szMailID, szBoxName));
                    }
                }
            }

            if (NavigationContext.QueryString.ContainsKey("Contact"))
            {
                string szContact = NavigationContext.QueryString["Contact"];
                // The Contact value is decoded the same way as MailId and fills To only when it is
                // not empty.
                szContact = Utility.SpecialBase64Decode(szContact);
                if (szContact != String.Empty)
                {
                    this.edTo.Text = szContact;
                }
            }

            // Unlike the resumed path, the picked address is appended here with no separator
            // added.
            if ((this.mMailAddressSelected != string.Empty)
                && (this.mCurrentEditAccecptSelect != null))
            {
                this.mCurrentEditAccecptSelect.Text += this.mMailAddressSelected;
            }
            this.mMailAddressSelected = string.Empty;
            this.mCurrentEditAccecptSelect = null;

            base.OnNavigatedTo(e);
        }


        /// <summary>
        /// Inserts text from the Chinese input page at the caret saved by PopupChineseSip. For text
        /// "abc", caret 1 and input "XY", the result is "aXYbc" with the caret moved to 3. Any
        /// exception, such as a caret beyond the current text length, is logged and the text left
        /// unchanged.
        /// </summary>
        public void OnStringOffer(string szInput)
        {
            try
            {
                if (this.mCurrentEdit != null)
                {
                    this.mCurrentEdit.Focus();
                    string szText = this.mCurrentEdit.Text;
                    string szPartOne = szText.Substring(0, this.mCurCaretPosInEdit);
                    string szPartTwo = szText.Substring(this.mCurCaretPosInEdit, szText.Length - this.mCurCaretPosInEdit);
                    string szNewVal = szPartOne + szInput + szPartTwo;
                    this.mCurrentEdit.Text = szNewVal;
                    this.mCurCaretPosInEdit += szInput.Length;
                    this.mCurrentEdit.Select(this.mCurCaretPosInEdit, 0);
                    // Tells the next OnNavigatedTo to skip restoring stored fields, which would
                    // replace the text just inserted.
                    this.mNeedResume = false;
                }
            }
            catch (Exception exp)
            {
                NELog.LogMsg(LogLevel.ERROR, String.Format("写邮件 OnStringOffer 异常e:{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// Read callback for a mail that GetMailByID could not return at once; it can arrive off
        /// the UI thread, so rendering is moved to the dispatcher.
        /// </summary>
        private void OnMailLoaded(Object send, EventHandlersArgs e)
        {

            this.Dispatcher.BeginInvoke(delegate
            {
                if (send == null)
                {
                    return;
                }
                // A sender that is not a Mail gives null, and RenderMail then only resets the
                // attachment and forward areas.
                Mail demail = send as Mail;
                RenderMail(demail);

            });

        }

        /// <summary>
        /// Handles the send result on the UI thread. On failure the mail is removed from the
        /// Sending box, an error is shown and the page stays open for another try. On success it
        /// moves from Sending to Sended, any resumed draft is deleted, and the page goes back.
        /// </summary>
        private void OnMailSended(Object obj)
        {
            if (obj is EventHandlersArgs)
            {
                EventHandlersArgs oArg = obj as EventHandlersArgs;
                if (oArg.ErrCode != 0 && mCurrentSendingMail != null)
                {
                    NELog.LogMsg(LogLevel.ERROR, String.Format("写邮件 邮件发送失败 错误码:{0}", oArg.ErrCode));
                    string szInfo = StringResourceManager.GetString(StringResourceID.SID_SendFailed);
                    szInfo += ErrCode.GetErrMsgFromCode2(oArg.ErrCode);

                    // Error path: the send callback is dropped and mWorking cleared so the user
                    // can press send again.
                    mMailAccessInterfaceForRWMail.DeleteMailFromBox2(mCurrentSendingMail.UID, MailBox.Sending);
                    mCurrentSendingMail = null;
                    this.mMailAccessInterfaceForRWMail.SetSendHandle(null);
                    MessageBox.Show(szInfo);
                    mWorking = false;
                }

                if (oArg.ErrCode == 0 && mCurrentSendingMail != null)
                {

                    mMailAccessInterfaceForRWMail.DeleteMailFromBox2(mCurrentSendingMail.UID, MailBox.Sending);
                    mMailAccessInterfaceForRWMail.SaveMailToBox2(mCurrentSendingMail, MailBox.Sended);
                    // A resumed draft has now been sent, so its old copy is removed from the Draft
                    // box by mOldMailID.
                    if (mWriteMailAction == WriteMailAction.GoonWithDraft)
                        MailDao.GetMailDaoInstance(Utility.GlobalUser).RemoveMail(mOldMailID, MailBox.Draft);
                    mCurrentSendingMail = null;
                    this.mMailAccessInterfaceForRWMail.ClearAllHandle();

                    MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_SendSuccess));
                    // Leaving for good: OnNavigatedFrom will clear the stored fields instead of
                    // saving them.
                    mNeedSave = false;

                    mWorking = false;

                    this.NavigationService.GoBack();
                }
            }
        }



        /// <summary>
        /// Send callback given to SendOrPostCallback; the state is passed on to OnMailSended on the
        /// UI thread, since it touches controls and shows message boxes.
        /// </summary>
        private void OnMailSended_s(Object state)
        {

            this.Dispatcher.BeginInvoke(delegate
            {
                OnMailSended(state);
            });

        }

        /// <summary>
        /// Flips mColorMode between 0 and 1; other values are left as they are.
        /// </summary>
        private void OnExchangeClick(object sender, EventArgs e)
        {


            if (mColorMode == 0)
            {
                mColorMode = 1;
            }
            else if (mColorMode == 1)
            {
                mColorMode = 0;
            }

        }

        /// <summary>
        /// Menu handler for Chinese input; it does nothing when no text box has focus.
        /// </summary>
        private void OnChineseClick(object sender, EventArgs e)
        {
            this.PopupChineseSip();

        }

        /// <summary>
        /// Builds and sends the mail. Addresses are cleaned and separators made commas, Cc and Bcc
        /// count only while their rows are visible, and at least one address is required. The
        /// signature and app text are added to the body. The mail is stored in the Sending box
        /// before sending, and OnMailSended later moves it on or removes it.
        /// </summary>
        private void OnSendClick(object sender, EventArgs e)
        {
            // Ignores repeated presses until the previous send has reported back.
            if (this.mWorking)
            {
                return;
            }
            // Each send gets a fresh random 10-character ID, used as the mail's UID for the
            // Sending and Sended boxes.
            string ID = Utility.GetRandomId(10);
            string ForwardUID = this.mForwardID;
            string From = GetCurrentFrom();

            String szTo = TextCov.CleanMailAddressString(this.edTo.Text);
            szTo = CleanAdressSpliter(szTo);


            String szCc = TextCov.CleanMailAddressString(this.edCc.Text);
            szCc = CleanAdressSpliter(szCc);

            // A hidden Cc row is dropped even if it still holds text.
            if (isCcShown() == false)
                szCc = String.Empty;


            String szBcc = TextCov.CleanMailAddressString(this.edBcc.Text);
            szBcc = CleanAdressSpliter(szBcc);

            if (isBccShown() == false)
                szBcc = String.Empty;


            // Sending needs at least one address in To, visible Cc or visible Bcc; otherwise a
            // warning is shown and nothing is sent.
            if (szTo == String.Empty && szCc == String.Empty && szBcc == String.Empty)
            {
                MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_WarningNeedAddress));
                return;
            }

            string Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string Subject = this.edSubject.Text;
            string Body = this.edContent.Text;
            // GetStringAppendedByWellevio adds the signature of the current From account and the
            // app's own appended text.
            Body += GetStringAppendedByWellevio();


            // Set before MakeMail and SendMail so a second tap during the send is ignored.
            mWorking = true;

            mCurrentSendingMail = mMailAccessInterfaceForRWMail.MakeMail(ID, ForwardUID, From, szTo, szCc, szBcc, Time, Subject, Body, mDictAttachment);
            mMailAccessInterfaceForRWMail.SaveMailToBox2(mCurrentSendingMail, MailBox.Sending);
            // The callback is registered before SendMail so a fast result is not missed.
            this.mMailAccessInterfaceForRWMail.SetSendHandle(new SendOrPostCallback(OnMailSended_s));
            this.mMailAccessInterfaceForRWMail.SendMail(mCurrentSendingMail);


        }

        /// <summary>
        /// Stores the current fields as a new draft with a fresh ID, without the separator
        /// normalizing and without the signature that sending adds. On success any resumed draft is
        /// deleted, so the new copy replaces it, and the page goes back; on failure an error is
        /// shown and the page stays.
        /// </summary>
        private void OnSaveAsDraftClick(object sender, EventArgs e)
        {
            string ID = Utility.GetRandomId(10);
            string ForwardUID = this.mForwardID;
            string From = GetCurrentFrom();

            String szTo = TextCov.CleanMailAddressString(this.edTo.Text);
            String szCc = TextCov.CleanMailAddressString(this.edCc.Text);
            // As in sending, hidden Cc and Bcc rows save as empty.
            if (isCcShown() == false)
                szCc = String.Empty;


            String szBcc = TextCov.CleanMailAddressString(this.edBcc.Text);
            if (isBccShown() == false)
                szBcc = String.Empty;
            string Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string Subject = this.edSubject.Text;
            string Body = this.edContent.Text;

            mCurrentSendingMail = mMailAccessInterfaceForRWMail.MakeMail(ID, ForwardUID, From, szTo, szCc, szBcc, Time, Subject, Body, mDictAttachment);

            if (mMailAccessInterfaceForRWMail.SaveMailToBox2(mCurrentSendingMail, MailBox.Draft))
            {
                // Deleted only after the new draft was stored, so a failed save keeps the old
                // draft.
                if (mWriteMailAction == WriteMailAction.GoonWithDraft)
                    MailDao.GetMailDaoInstance(Utility.GlobalUser).RemoveMail(mOldMailID, MailBox.Draft);
                MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_SaveSuccess));

                mCurrentSendingMail = null;
                this.mMailAccessInterfaceForRWMail.ClearAllHandle();

                this.mNeedSave = false;
                this.NavigationService.GoBack();
            }
            else
            {
                NELog.LogMsg(LogLevel.ERROR, "写邮件 邮件存失败");
                MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_SaveFailed));
            }
        }

        /// <summary>
        /// The Cc row's visibility decides whether its text is used in send, draft and saved state.
        /// </summary>
        private bool isCcShown()
        {
            if (this.gdCc.Visibility == Visibility.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool isBccShown()
        {
            if (this.gdBcc.Visibility == Visibility.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Toggles the Cc row; makeCcAsShow also switches the app bar button between add and
        /// remove.
        /// </summary>
        private void OnShowCcClick(object sender, EventArgs e)
        {

            if (this.gdCc.Visibility == Visibility.Visible)
            {

                makeCcAsShow(false);
            }
            else
            {
                makeCcAsShow(true);
            }

        }

        private void OnShowBccClick(object sender, EventArgs e)
        {
            if (this.gdBcc.Visibility == Visibility.Visible)
            {
                makeBccAsShow(false);
            }
            else
            {
                makeBccAsShow(true);
            }
        }

        /// <summary>
        /// Copies the picked account into From and closes the list.
        /// </summary>
        private void OnFromSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.edFrom.Text = this.ltFromList.SelectedItem as String;
            this.ltFromList.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each GotFocus handler closes the From list, records the focused box in mCurrentEdit and
        /// repaints all boxes so only it is highlighted.
        /// </summary>
        private void OnToFocused(object sender, RoutedEventArgs e)
        {
            this.ltFromList.Visibility = Visibility.Collapsed;
            this.mCurrentEdit = this.edTo;
            this.SetBackgroundForegroundColor();
        }

        private void OnCcFocused(object sender, RoutedEventArgs e)
        {
            this.ltFromList.Visibility = Visibility.Collapsed;
            this.mCurrentEdit = this.edCc;
            this.SetBackgroundForegroundColor();
        }

        private void OnBccFocused(object sender, RoutedEventArgs e)
        {
            this.ltFromList.Visibility = Visibility.Collapsed;
            this.mCurrentEdit = this.edBcc;
            this.SetBackgroundForegroundColor();
        }

        private void OnSubjectFocused(object send, RoutedEventArgs e)
        {
            this.ltFromList.Visibility = Visibility.Collapsed;
            this.mCurrentEdit = this.edSubject;
            this.SetBackgroundForegroundColor();
        }

        private void OnBodyFocused(object sender, RoutedEventArgs e)
        {
            this.ltFromList.Visibility = Visibility.Collapsed;
            this.mCurrentEdit = this.edContent;
            this.SetBackgroundForegroundColor();
        }

        /// <summary>
        /// Each LostFocus handler clears mCurrentEdit only while this box is still the recorded
        /// one, so it does not undo a newer focus.
        /// </summary>
        private void OnToLostFocused(object sender, RoutedEventArgs e)
        {
            if (this.mCurrentEdit == this.edTo)
            {
                this.mCurrentEdit = null;
                this.SetBackgroundForegroundColor();
            }
        }

        private void OnCcLostFocused(object sender, RoutedEventArgs e)
        {
            if (this.mCurrentEdit == this.edCc)
            {
                this.mCurrentEdit = null;
                this.SetBackgroundForegroundColor();
            }
        }

        private void OnBccLostFocused(object sender, RoutedEventArgs e)
        {
            if (this.mCurrentEdit == this.edBcc)
            {
                this.mCurrentEdit = null;
                this.SetBackgroundForegroundColor();
            }
        }

        private void OnSubjectLostFocused(object send, RoutedEventArgs e)
        {
            if (this.mCurrentEdit == this.edSubject)
            {
                this.mCurrentEdit = null;
                this.SetBackgroundForegroundColor();
            }
        }

        private void OnBodyLostFocused(object sender, RoutedEventArgs e)
        {
            if (this.mCurrentEdit == this.edContent)
            {
                this.mCurrentEdit = null;
                this.SetBackgroundForegroundColor();
            }
        }

        /// <summary>
        /// The From button opens or closes the account list.
        /// </summary>
        private void OnFrom2Select(object send, RoutedEventArgs e)
        {
            if (this.ltFromList.Visibility == Visibility.Visible)
            {
                this.ltFromList.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ltFromList.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each picker handler records the target box and clears any earlier pick, then opens the
        /// contact page; OnNavigatedTo adds the chosen address on return.
        /// </summary>
        private void OnTo2Select(object send, RoutedEventArgs e)
        {
            this.mMailAddressSelected = String.Empty;
            this.mCurrentEditAccecptSelect = edTo;
            PopupContact();
        }

        private void OnCc2Select(object send, RoutedEventArgs e)
        {
            this.mMailAddressSelected = String.Empty;
            this.mCurrentEditAccecptSelect = edCc;
            PopupContact();
        }

        private void OnBcc2Select(object send, RoutedEventArgs e)
        {
            this.mMailAddressSelected = String.Empty;
            this.mCurrentEditAccecptSelect = edBcc;
            PopupContact();
        }

        /// <summary>
        /// Click handler for an attachment button, with szString as the attachment name. After
        /// confirmation the name is removed from mDictAttachment and the button from the panel; the
        /// attachment area is hidden once no buttons remain.
        /// </summary>
        public void OnAttachmentClick(Object sender, String szString)
        {
            if (sender is WellevioButtonLable)
            {
                WellevioButtonLable oSender = sender as WellevioButtonLable;
                MessageBoxResult oRes = MessageBox.Show(StringResourceManager.GetString(StringResourceID.SID_DeleteAttachment), StringResourceManager.GetString(StringResourceID.SID_Hint), MessageBoxButton.OKCancel);

                if (oRes == MessageBoxResult.Cancel)
                {
                    return;
                }
                if (this.mDictAttachment.ContainsKey(szString))
                {
                    this.mDictAttachment.Remove(szString);
                }
                if (this.spAttachment.Children.Contains(oSender))
                {
                    this.spAttachment.Children.Remove(oSender);
                    if (this.spAttachment.Children.Count == 0)
                    {
                        this.gdAttchment.Visibility = Visibility.Collapsed;
                        this.separatorAttachment.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }


        //--------------------------------------------------------------------------
        // private methods
        //--------------------------------------------------------------------------

        private void SaveUIInfo()
        {
            // Stores each field under a fixed key in the App's safe place for ResumeUIInfo. Cc and
            // Bcc visibility is stored as the presence or absence of a key, since only presence is
            // checked on resume.
            string from = this.edFrom.Text;
            string to = this.edTo.Text;
            string cc = this.edCc.Text;
            string bcc = this.edBcc.Text;
            string subject = this.edSubject.Text;
            string content = this.edContent.Text;
            string forwardmail = this.edForwardMail.Text;

            App oApp = (System.Windows.Application.Current as App);
            oApp.PutObjectToSafePlace("WriteMailFrom", from);
            oApp.PutObjectToSafePlace("WriteMailTo", to);
            oApp.PutObjectToSafePlace("WriteMailCc", cc);
            oApp.PutObjectToSafePlace("WriteMailBcc", bcc);
            oApp.PutObjectToSafePlace("WriteMailSubject", subject);
            oApp.PutObjectToSafePlace("WriteMailAttachment", mDictAttachment);
            oApp.PutObjectToSafePlace("WriteMailBody", content);
            oApp.PutObjectToSafePlace("WriteMailForwardBody", forwardmail);

            if (this.isCcShown() == true)
            {
                oApp.PutObjectToSafePlace("WriteCcShown", "");
            }
            else
            {
                oApp.RemoveObjectFromSafePlace("WriteCcShown");
            }

            if (this.isBccShown() == true)
            {
                oApp.PutObjectToSafePlace("WriteBccShown", "");
            }
            else
            {
                oApp.RemoveObjectFromSafePlace("WriteBccShown");
            }
        }

        /// <summary>
        /// Removes every key SaveUIInfo writes; it runs on final exit and at the start of each
        /// resume, so stored state is used once.
        /// </summary>
        private void CleanUIInfo()
        {
            App oApp = (System.Windows.Application.Current as App);
            oApp.RemoveObjectFromSafePlace("WriteMailFrom");
            oApp.RemoveObjectFromSafePlace("WriteMailTo");
            oApp.RemoveObjectFromSafePlace("WriteMailCc");
            oApp.RemoveObjectFromSafePlace("WriteMailBcc");
            oApp.RemoveObjectFromSafePlace("WriteMailSubject");
            oApp.RemoveObjectFromSafePlace("WriteMailAttachment");
            oApp.RemoveObjectFromSafePlace("WriteMailBody");
            oApp.RemoveObjectFromSafePlace("WriteMailForwardBody");

            oApp.RemoveObjectFromSafePlace("WriteCcShown");
            oApp.RemoveObjectFromSafePlace("WriteBccShown");

        }

        /// <summary>
        /// Restores the fields stored by SaveUIInfo and returns true only when a From value was
        /// present. The stored keys are read first and then cleared, so a later navigation does not
        /// restore them again.
        /// </summary>
        private Boolean ResumeUIInfo()
        {

            App oApp = (System.Windows.Application.Current as App);

            object from = oApp.GetObjectFromSafePlace("WriteMailFrom");
            object to = oApp.GetObjectFromSafePlace("WriteMailTo");
            object cc = oApp.GetObjectFromSafePlace("WriteMailCc");
            object bcc = oApp.GetObjectFromSafePlace("WriteMailBcc");
            object subject = oApp.GetObjectFromSafePlace("WriteMailSubject");
            object dict = oApp.GetObjectFromSafePlace("WriteMailAttachment");
            object content = oApp.GetObjectFromSafePlace("WriteMailBody");
            object forwardmail = oApp.GetObjectFromSafePlace("WriteMailForwardBody");
            object ccShown = oApp.GetObjectFromSafePlace("WriteCcShown");
            object bccShown = oApp.GetObjectFromSafePlace("WriteBccShown");


            // Cleared right after reading, so the stored values are used once.
            CleanUIInfo();

            // A stored shown flag means the row was visible, whatever its text.
            makeCcAsShow((ccShown != null));

            makeBccAsShow((bccShown != null));


            Boolean isOk = false;


            if (from != null)
            {
                this.edFrom.Text = from as string;
                isOk = true;
            }

            if (to != null)
            {
                this.edTo.Text = to as string;
            }

            if (cc != null)
            {
                this.edCc.Text = cc as string;
            }

            if (bcc != null)
            {
                this.edBcc.Text = bcc as string;
            }

            if (subject != null)
            {
                this.edSubject.Text = subject as string;
            }

            // The attachment area is rebuilt from the stored dictionary, with one button per name.
            this.gdAttchment.Visibility = Visibility.Collapsed;
            this.separatorAttachment.Visibility = Visibility.Collapsed;
            this.spAttachment.Children.Clear();

            if (dict != null)
            {
                // The stored object replaces mDictAttachment; when it is not a name-to-URI
                // dictionary the field becomes null.
                this.mDictAttachment = dict as Dictionary<string, string>;
                if (mDictAttachment != null && mDictAttachment.Count >= 1)
                {
                    // Names are copied out first, then a button is created for each one.
                    List<string> listOfKey = new List<string>();
                    foreach (KeyValuePair<string, string> kvp in mDictAttachment)
                    {
                        listOfKey.Add(kvp.Key);
                    }

                    WellevioButtonLable oBtn;
                    foreach (string szString in listOfKey)
                    {
                        oBtn = new WellevioButtonLable(szString);
                        oBtn.SetHandle(new WellevioButtonLable.ClickEventHandler(OnAttachmentClick));
                        this.spAttachment.Children.Add(oBtn);
                    }
                    this.gdAttchment.Visibility = Visibility.Visible;
                    this.separatorAttachment.Visibility = Visibility.Visible;
                }
            }

            if (content != null)
            {
                this.edContent.Text = content as string;
            }


            this.edForwardMail.Visibility = Visibility.Collapsed;
            if (this.edForwardMail != null)
            {
                // Stored forward text may already be cut; cutting again gives the same result.
                // Text of 512 characters plus the notice is cut back to those 512 characters and
                // the same notice is added, so its length does not grow on each resume.
                string szForwardText = forwardmail as string;

                if ((szForwardText != null) && szForwardText.Length > this.MAX_SIZE_FORWARD)
                {
                    szForwardText = szForwardText.Substring(0, this.MAX_SIZE_FORWARD);
                    szForwardText += "\r\n以下引文略......";
                }

                if (szForwardText != null)
                {
                    this.edForwardMail.Text = szForwardText;
                }

                // The quoted area is shown only when it has text.
                if (this.edForwardMail.Text.Length > 0)
                {
                    this.edForwardMail.Visibility = Visibility.Visible;
                }
            }
            return isOk;
        }

        /// <summary>
        /// Accessors for the fixed brushes used in focus highlighting and separators.
        /// </summary>
        private SolidColorBrush GetSeparatorLineColor()
        {

            return this.mSeparatorLineColor;

        }


        private SolidColorBrush GetActiveTextColor()
        {

            return this.mActiveTextColor;

        }


        private SolidColorBrush GetActiveBlackColor()
        {

            return this.mActiveBackColor;


        }

        private SolidColorBrush GetInActiveTextColor()
        {

            return this.mInActiveTextColor;

        }


        private SolidColorBrush GetInActiveBlackColor()
        {

            return this.mInActiveBackColor;


        }

        /// <summary>
        /// Builds the text appended to a sent body: the From account's signature, if any, then
        /// three line breaks and the app's resource text if that is not empty. With no signature
        /// and an empty resource text the result is empty.
        /// </summary>
        private string GetStringAppendedByWellevio()
        {
            string szEmail = GetCurrentFrom();

            string szSignature = UserMailSignature.GetSignatureByUrs(szEmail);
            string szAppend = StringResourceManager.GetString(StringResourceID.SID_WELLEVIOAppend);
            string szCaculatedAppend = String.Empty;
            if (szSignature != null)
            {
                szCaculatedAppend += szSignature;
            }
            if (szAppend != null && szAppend != string.Empty)
            {
                szCaculatedAppend += "\r\n\r\n\r\n";
                szCaculatedAppend += szAppend;
            }
            return szCaculatedAppend;
        }

        /// <summary>
        /// Fills the page from a loaded mail according to mWriteMailAction. Draft and forward
        /// actions copy attachments; reply actions set recipients from the original; Cc and Bcc
        /// rows follow the original's fields. Then the body goes into edContent or, for
        /// TransmitWithOld, into the quoted area.
        /// </summary>
        private void RenderMail(Mail mail)
        {
            // The read callback is used only once; it is cleared before anything else so a later
            // result does not render again.
            this.mMailAccessInterfaceForRWMail.ClearReadHandle();
            this.spAttachment.Children.Clear();
            this.gdAttchment.Visibility = Visibility.Collapsed;
            this.separatorAttachment.Visibility = Visibility.Collapsed;
            this.edForwardMail.Visibility = Visibility.Collapsed;

            // The attachment and quoted areas stay reset when no mail was loaded.
            if (mail == null)
            {
                return;
            }

            if (this.mWriteMailAction == WriteMailAction.Transmit ||
                mWriteMailAction == WriteMailAction.TransmitWithOld ||
                this.mWriteMailAction == WriteMailAction.GoonWithDraft)
            {
                // A resumed draft brings back its recipients, subject and forward reference, so a
                // forwarding draft keeps quoting its original.
                if (mWriteMailAction == WriteMailAction.GoonWithDraft)
                {
                    this.edTo.Text = mail.To;
                    this.edCc.Text = mail.CC;
                    this.edBcc.Text = mail.Bcc;
                    this.edSubject.Text = mail.Subject;
                    this.mForwardID = mail.ForwardUID;
                }
                else
                {
                    // A forward gets the resource prefix before the original subject and no
                    // recipients.
                    this.edSubject.Text = StringResourceManager.GetString(StringResourceID.SID_Transport2) + mail.Subject;
                }


                // GetMulAttachment also refills mDictAttachment, so the new mail carries the same
                // attachment URIs.
                List<string> listOfAttachment = GetMulAttachment(mail);
                if (listOfAttachment != null && listOfAttachment.Count >= 1)
                {
                    WellevioButtonLable oBtn;

                    foreach (string szString in listOfAttachment)
                    {
                        oBtn = new WellevioButtonLable(szString);
                        oBtn.SetHandle(new WellevioButtonLable.ClickEventHandler(OnAttachmentClick));
                        this.spAttachment.Children.Add(oBtn);
                    }
                    this.gdAttchment.Visibility = Visibility.Visible;
                    this.separatorAttachment.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.mWriteMailAction == WriteMailAction.Replay ||
                    this.mWriteMailAction == WriteMailAction.ReplayAll)
                {
                    // Reply and reply-all start with the original sender in To.
                    this.edTo.Text = mail.from;
                }

                if (this.mWriteMailAction == WriteMailAction.ReplayAll)
                {
                    // Reply-all adds each other To address, leaving out the owner's own mailbox
                    // after trimming angle brackets. For To "a@x, <me@y>" with BelongMailBox
                    // "me@y" only ",a@x" is added.
                    foreach (string szAddress in mail.To.Split(','))
                    {
                        if (szAddress.Trim() != string.Empty && Utility.TrimAngleBracket(szAddress.Trim()) != mail.BelongMailBox)
                            this.edTo.Text += "," + szAddress.Trim();
                    }
                }

                // Cc and Bcc are copied for every action in this branch except a plain reply.
                if (mWriteMailAction != WriteMailAction.Replay)
                {
                    this.edCc.Text = mail.CC;
                    this.edBcc.Text = mail.Bcc;
                }

                this.edSubject.Text = mail.Subject;
            }

            // The Cc row shows only when the original had Cc and this is not a plain reply; Bcc
            // follows the original's Bcc.
            if (mail.CC == string.Empty || mWriteMailAction == WriteMailAction.Replay)
            {
                makeCcAsShow(false);
            }
            else
            {
                makeCcAsShow(true);
            }

            if (mail.Bcc == string.Empty)
            {
                makeBccAsShow(false);
            }
            else
            {
                makeBccAsShow(true);
            }



            string Content = mail.Body;
            // GetMailContent builds the quoted body for the action, and it is then turned from
            // HTML into plain text.
            Content = GetMailContent(mail, mWriteMailAction);
            Content = TextCov.parserHTML2Plain(Content);

            if (mWriteMailAction == WriteMailAction.GoonWithDraft)
            {
                this.edContent.Text = Content;

                // A draft made while forwarding loads its forwarded mail from MailList to show the
                // quote again; if that mail cannot be found, no quote is shown.
                if (this.mForwardID != string.Empty)
                {
                    Mail forwardMail = this.mMailAccessInterfaceForRWMail.GetMailByID(mForwardID, MailBox.MailList);

                    if (forwardMail != null)
                    {
                        Content = GetMailContent(forwardMail, mWriteMailAction);
                        Content = TextCov.parserHTML2Plain(Content);

                        if (Content.Length > 0)
                        {
                            string szForwardText = Content;

                            // The quote is capped the same way as on resume: text of 700
                            // characters shows its first 512 followed by the notice.
                            if ((szForwardText != null) && szForwardText.Length > this.MAX_SIZE_FORWARD)
                            {
                                szForwardText = szForwardText.Substring(0, this.MAX_SIZE_FORWARD);
                                szForwardText += "\r\n以下引文略......";

                            }
                            this.edForwardMail.Text = szForwardText;
                            this.edForwardMail.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            else if (mWriteMailAction == WriteMailAction.TransmitWithOld)
            {
                // TransmitWithOld puts the quoted original into the quoted area and leaves the
                // body for the user to write.
                if (Content.Length > 0)
                {
                    string szForwardText = Content;

                    if ((szForwardText != null) && szForwardText.Length > this.MAX_SIZE_FORWARD)
                    {
                        szForwardText = szForwardText.Substring(0, this.MAX_SIZE_FORWARD);
                        szForwardText += "\r\n以下引文略......";

                    }
                    this.edForwardMail.Text = szForwardText;
                    this.edForwardMail.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.edContent.Text = Content;
            }
        }

        /// <summary>
        /// Builds the app bar with send, save-as-draft, Cc toggle and Bcc toggle buttons, plus a
        /// Chinese input menu item. The Cc and Bcc buttons are kept in fields for makeCcAsShow and
        /// makeBccAsShow.
        /// </summary>
        private void CreateBottomMenu()
        {
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsVisible = true;

            //发送按钮
            ApplicationBarIconButton appBarButton = new ApplicationBarIconButton();
            appBarButton.IconUri = new Uri("Assets/appbar.check.rest.png", UriKind.Relative);
            appBarButton.Text = StringResourceManager.GetString(StringResourceID.SID_Send);
            appBarButton.Click += new EventHandler(OnSendClick);
            this.ApplicationBar.Buttons.Add(appBarButton);

            appBarButton = new ApplicationBarIconButton();
            appBarButton.IconUri = new Uri("Assets/appbar.save.rest.png", UriKind.Relative);
            appBarButton.Text = StringResourceManager.GetString(StringResourceID.SID_SaveAsDraft);
            appBarButton.Click += new EventHandler(OnSaveAsDraftClick);
            this.ApplicationBar.Buttons.Add(appBarButton);


            mShowCcBarBtn = new ApplicationBarIconButton();
            mShowCcBarBtn.IconUri = new Uri("Assets/appbar.add.rest.png", UriKind.Relative);
            mShowCcBarBtn.Text = StringResourceManager.GetString(StringResourceID.SID_AddCc);
            mShowCcBarBtn.Click += new EventHandler(OnShowCcClick);
            this.ApplicationBar.Buttons.Add(mShowCcBarBtn);

            mShowBccBarBtn = new ApplicationBarIconButton();
            mShowBccBarBtn.IconUri = new Uri("Assets/appbar.add.rest.png", UriKind.Relative);
            mShowBccBarBtn.Text = StringResourceManager.GetString(StringResourceID.SID_AddBcc);
            mShowBccBarBtn.Click += new EventHandler(OnShowBccClick);
            this.ApplicationBar.Buttons.Add(mShowBccBarBtn);



            ApplicationBarMenuItem menuItemEx = new Microsoft.Phone.Shell.ApplicationBarMenuItem();
            if (menuItemEx != null)
            {
                menuItemEx.Text = StringResourceManager.GetString(StringResourceID.SID_InputChinese);
                menuItemEx.Click += new EventHandler(OnChineseClick);
                this.ApplicationBar.MenuItems.Add(menuItemEx);
            }


        }

        /// <summary>
        /// Decodes a photo captured by the camera task into a bitmap when the task returns OK.
        /// </summary>
        void cameraCaptureTask_Completed(object sender, Microsoft.Phone.Tasks.PhotoResult e)
        {
            if (e.TaskResult == Microsoft.Phone.Tasks.TaskResult.OK)
            {
                BitmapImage temp = new BitmapImage();
                temp.SetSource(e.ChosenPhoto);

            }
        }

        /// <summary>
        /// Starts the camera capture task; an InvalidOperationException from Show is caught and
        /// ignored.
        /// </summary>
        void CallCamera()
        {

            try
            {
                Microsoft.Phone.Tasks.CameraCaptureTask oTask = new Microsoft.Phone.Tasks.CameraCaptureTask();
                oTask.Completed += new EventHandler<Microsoft.Phone.Tasks.PhotoResult>(cameraCaptureTask_Completed);
                oTask.Show();

            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Shows or hides the Cc row and its separator and sets the app bar button to remove or add
        /// to match.
        /// </summary>
        void makeCcAsShow(Boolean bShown)
        {
            if (bShown)
            {
                this.gdCc.Visibility = Visibility.Visible;
                this.separatorCc.Visibility = Visibility.Visible;
                this.mShowCcBarBtn.Text = StringResourceManager.GetString(StringResourceID.SID_RmCc);
                this.mShowCcBarBtn.IconUri = new Uri("Assets/appbar.minus.rest.png", UriKind.Relative);


            }
            else
            {
                this.gdCc.Visibility = Visibility.Collapsed;
                this.separatorCc.Visibility = Visibility.Collapsed;
                this.mShowCcBarBtn.Text = StringResourceManager.GetString(StringResourceID.SID_AddCc);
                this.mShowCcBarBtn.IconUri = new Uri("Assets/appbar.add.rest.png", UriKind.Relative);
            }

        }

        /// <summary>
        /// The Bcc version of makeCcAsShow, for the Bcc row, separator and button.
        /// </summary>
        void makeBccAsShow(Boolean bShown)
        {

            if (bShown)
            {
                this.gdBcc.Visibility = Visibility.Visible;
                this.separatorBcc.Visibility = Visibility.Visible;
                this.mShowBccBarBtn.Text = StringResourceManager.GetString(StringResourceID.SID_RmBcc);
                this.mShowBccBarBtn.IconUri = new Uri("Assets/appbar.minus.rest.png", UriKind.Relative);

            }
            else
            {
                this.gdBcc.Visibility = Visibility.Collapsed;
                this.separatorBcc.Visibility = Visibility.Collapsed;
                this.mShowBccBarBtn.Text = StringResourceManager.GetString(StringResourceID.SID_AddBcc);
                this.mShowBccBarBtn.IconUri = new Uri("Assets/appbar.add.rest.png", UriKind.Relative);
            }

        }

        /// <summary>
        /// Returns the Urs of each stored account as the choices for From.
        /// </summary>
        private List<string> GetFroms()
        {
            AccountDao oDao = new AccountDao();
            List<MailAccount> acc = new List<MailAccount>();
            oDao.LoadAccountListFromDB(ref acc);

            List<string> szFroms = new List<string>();

            foreach (MailAccount aacc in acc)
            {
                szFroms.Add(aacc.Urs);
            }

            return szFroms;

        }

        /// <summary>
        /// The From box text is the sending account; it also picks the signature in
        /// GetStringAppendedByWellevio.
        /// </summary>
        private string GetCurrentFrom()
        {
            return this.edFrom.Text;
        }

        /// <summary>
        /// Repaints all six boxes; each is active only when it equals mCurrentEdit, so a null
        /// mCurrentEdit leaves all inactive.
        /// </summary>
        private void SetBackgroundForegroundColor()
        {
            SetBackgroundForegroundColorAsFocused(this.edFrom, this.mCurrentEdit);
            SetBackgroundForegroundColorAsFocused(this.edTo, this.mCurrentEdit);
            SetBackgroundForegroundColorAsFocused(this.edCc, this.mCurrentEdit);
            SetBackgroundForegroundColorAsFocused(this.edBcc, this.mCurrentEdit);
            SetBackgroundForegroundColorAsFocused(this.edSubject, this.mCurrentEdit);
            SetBackgroundForegroundColorAsFocused(this.edContent, this.mCurrentEdit);
        }

        private void SetSeparatorBackgroundColor()
        {
            SolidColorBrush oColor = GetSeparatorLineColor();
            this.separatorFrom.Background = oColor;
            this.separatorTo.Background = oColor;
            this.separatorCc.Background = oColor;
            this.separatorBcc.Background = oColor;
            this.separatorSubject.Background = oColor;
            this.separatorAttachment.Background = oColor;
        }

        private void SetBackgroundForegroundColorAsFocused(TextBox aTextBox, TextBox aTextBoxFocused)
        {
            if (aTextBox == aTextBoxFocused)
            {
                this.SetTextAndBackground(aTextBox, GetActiveTextColor(), GetActiveBlackColor());
            }
            else
            {
                this.SetTextAndBackground(aTextBox, GetInActiveTextColor(), GetInActiveBlackColor());
            }
        }
        private void SetTextAndBackground(TextBox aTextBox, SolidColorBrush aTextColor, SolidColorBrush aBackColor)
        {
            aTextBox.Foreground = aTextColor;
            aTextBox.Background = aBackColor;
        }

        /// <summary>
        /// Builds a quoted header with sender, recipients, subject and, only when not empty, Cc,
        /// one per line.
        /// </summary>
        private string GetHead(Mail aMail)
        {
            string szHead = string.Empty;

            szHead += "发件人:";
            szHead += aMail.from;
            szHead += "\r\n";
            szHead += "收件人:";
            szHead += aMail.to;
            szHead += "\r\n";
            if (aMail.CC != string.Empty)
            {
                szHead += "抄送:";
                szHead += aMail.CC;
                szHead += "\r\n";
            }
            szHead += "标题:";
            szHead += aMail.Subject;


            return szHead;
        }

        /// <summary>
        /// Builds the starting body text for an action. Replies quote the header and up to 1024
        /// characters of the original body, so a 3000-character body is cut to 1024 plus a notice.
        /// A plain forward quotes the full body; TransmitWithOld adds a marker line and the body;
        /// drafts return the body; the report gives device info; NEW gives empty text.
        /// </summary>
        private string GetMailContent(Mail aMail, WriteMailAction aWriteMailAction)
        {
            String szContent = string.Empty;


            if (aWriteMailAction == WriteMailAction.NEW)
            {
            }
            else if (aWriteMailAction == WriteMailAction.ReplayAll || aWriteMailAction == WriteMailAction.Replay)
            {


                // Blank lines at the top leave room for the user's own text above the quote.
                szContent += "\r\n\r\n\r\n\r\n\r\n\r\n";
                szContent += "以下是原邮件引文\r\n";
                szContent += GetHead(aMail);
                szContent += "\r\n";
                int iReplayMaxLenIntalBytes = 1024;
                if (aMail.Body.Length > iReplayMaxLenIntalBytes)
                {

                    szContent += aMail.Body.Substring(0, iReplayMaxLenIntalBytes);
                    szContent += "\r\n以下引文省略....";
                }
                else
                {
                    szContent += aMail.Body;
                }

            }
            else if (aWriteMailAction == WriteMailAction.Transmit)
            {
                szContent += "\r\n\r\n\r\n\r\n\r\n\r\n";
                szContent += "以下是转发的邮件\r\n";
                szContent += GetHead(aMail);
                szContent += "\r\n";
                szContent += aMail.Body;
            }
            else if (aWriteMailAction == WriteMailAction.TransmitWithOld)
            {
                szContent += "以下部分将由服务器转发原文\r\n";
                szContent += aMail.Body; //引用原邮件
            }
            else if (aWriteMailAction == WriteMailAction.GoonWithDraft)
            {
                szContent += aMail.Body;
            }
            else if (aWriteMailAction == WriteMailAction.Report)
            {
                szContent += GetMobileInfo();
            }

            return szContent;
        }

        /// <summary>
        /// Sets labels and default values, hooks focus and picker handlers, and starts with the Cc,
        /// Bcc, attachment and quoted areas hidden.
        /// </summary>
        private void InitUI()
        {
            this.InitializeComponent();

            List<string> szFroms = GetFroms();
            this.tbFrom.Text = StringResourceManager.GetString(StringResourceID.SID_From);
            // From defaults to the global user, then the bound mail, else null.
            if (Utility.GlobalUser != null)
            {
                this.edFrom.Text = Utility.GlobalUser;
            }
            else if (Utility.WellevioState.BindingMail != null)
            {
                this.edFrom.Text = Utility.WellevioState.BindingMail;
            }
            else
            {
                this.edFrom.Text = null;
            }

            // The account list is filled only when at least one account exists.
            if (szFroms != null && szFroms.Count >= 1)
            {
                this.ltFromList.ItemsSource = szFroms;
            }
            this.ltFromList.Visibility = Visibility.Collapsed;
            this.ltFromList.SelectionChanged += new SelectionChangedEventHandler(OnFromSelectionChanged);

            this.btnFrom.Click += new RoutedEventHandler(OnFrom2Select);

            this.tbTo.Text = StringResourceManager.GetString(StringResourceID.SID_Recver);
            this.edTo.Text = string.Empty;
            this.edTo.GotFocus += new RoutedEventHandler(OnToFocused);
            this.edTo.LostFocus += new RoutedEventHandler(OnToLostFocused);
            this.btnTo.Click += new RoutedEventHandler(OnTo2Select);

            this.tbCc.Text = StringResourceManager.GetString(StringResourceID.SID_Ccer);
            this.edCc.Text = string.Empty;
            this.edCc.GotFocus += new RoutedEventHandler(OnCcFocused);
            this.edCc.LostFocus += new RoutedEventHandler(OnCcLostFocused);
            this.btnCc.Click += new RoutedEventHandler(OnCc2Select);

            this.tbBcc.Text = StringResourceManager.GetString(StringResourceID.SID_Bccer);
            this.edBcc.Text = string.Empty;
            this.edBcc.GotFocus += new RoutedEventHandler(OnBccFocused);
            this.edBcc.LostFocus += new RoutedEventHandler(OnBccLostFocused);
            this.btnBcc.Click += new RoutedEventHandler(OnBcc2Select);

            this.tbSubject.Text = StringResourceManager.GetString(StringResourceID.SID_Subject);
            this.edSubject.Text = string.Empty;
            this.edSubject.GotFocus += new RoutedEventHandler(OnSubjectFocused);
            this.edSubject.LostFocus += new RoutedEventHandler(OnSubjectLostFocused);

            this.tbAttachment.Text = StringResourceManager.GetString(StringResourceID.SID_Attachment);

            this.edContent.Text = string.Empty;
            this.edContent.GotFocus += new RoutedEventHandler(OnBodyFocused);
            this.edContent.LostFocus += new RoutedEventHandler(OnBodyLostFocused);


            // Nothing has focus yet, so every box gets the inactive colors.
            SetBackgroundForegroundColor(); // 根据项目设置背景色
            SetSeparatorBackgroundColor();

            makeCcAsShow(false);

            makeBccAsShow(false);

            this.gdAttchment.Visibility = Visibility.Collapsed;
            this.separatorAttachment.Visibility = Visibility.Collapsed;

            this.edForwardMail.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Returns the attachment names of a mail and rebuilds mDictAttachment from them, each name
        /// mapped to its URI. The dictionary is cleared first, so a mail without attachments leaves
        /// it empty.
        /// </summary>
        private List<string> GetMulAttachment(Mail aMail)
        {
            List<string> oRes = new List<string>();
            mDictAttachment.Clear();

            if (!aMail.HasAttachment)
            {
                return oRes;
            }

            List<Attatchment> list = aMail.AttatchmentList;
            foreach (Attatchment attment in list)
            {
                oRes.Add(attment.Name);
                mDictAttachment[attment.Name] = attment.Uri;
            }


            return oRes;
        }



        /// <summary>
        /// Saves the caret of the focused box and opens the Chinese input page; OnStringOffer
        /// inserts the result at that caret on return. Without a focused box nothing happens.
        /// </summary>
        private void PopupChineseSip()
        {
            if (this.mCurrentEdit == null)
            {
                return;
            }
            this.mCurCaretPosInEdit = mCurrentEdit.SelectionStart;

            NavigationService.Navigate(new Uri("/SipTest.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Opens the contact page in address-pick mode; the target box was set by the picker
        /// handler that calls this.
        /// </summary>
        private void PopupContact()
        {

            NavigationService.Navigate(new Uri("/ContactUI/ContactMainUI.xaml?action=selectMailAddress", UriKind.Relative));
        }
        /// <summary>
        /// Fills the report mail with a fixed recipient, a resource subject, and a body of device
        /// info, a separator line and recent log text from NELog.
        /// </summary>
        private void FillAuto()
        {
            this.edTo.Text = GetToAuto();
            this.edSubject.Text = GetSubjectAuto();

            string infor = GetMobileInfo();
            NELog oLog = NELog.GetInstance();
            string szLog = oLog.GetLog(1024);

            string szSeparator = "\r\n以下是日志\r\n";

            this.edContent.Text = infor + szSeparator + szLog;

        }

        /// <summary>
        /// Lists device name, manufacturer and firmware version, one per line, after five blank
        /// lines.
        /// </summary>
        private string GetMobileInfo()
        {
            string szInfo = "\r\n\r\n\r\n\r\n\r\n";
            szInfo += "DeviceName:";
            szInfo += DeviceInfo.GetDeviceName();
            szInfo += "\r\n";
            szInfo += "Manufacturer:";
            szInfo += DeviceInfo.GetManufacturer();
            szInfo += "\r\n";
            szInfo += "FirmwareVersion:";
            szInfo += DeviceInfo.GetDeviceFirmwareVersion();
            szInfo += "\r\n";

            return szInfo;
        }
        /// <summary>
        /// Subject for the report mail, from string resources.
        /// </summary>
        private string GetSubjectAuto()
        {
            return StringResourceManager.GetString(StringResourceID.SID_AutoSubject);
        }


        /// <summary>
        /// Fixed recipient for the report mail.
        /// </summary>
        private string GetToAuto()
        {
            return "feedback@mailapp.example";
        }
    }
}
