/*
 * Lets the user pick which stored mails to purge (the Deleted box, read mails, sent mails, or
 * mails dated up to a chosen day) and runs the purge through MailDao on a background thread.
 * CommitBtnClick copies the checkbox state into a ClearCondition, locks the controls and starts
 * ClearMails. ClearMails works through the chosen categories in a fixed order, checks
 * mClearStopEvent before each removal, and finally marshals back to the UI thread to unlock the
 * page, report completion and navigate back. Across navigation, mNeedSave decides whether
 * OnNavigatedFrom saves the selections in the App's safe place or removes them; OnNavigatedTo
 * restores them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Threading;
using Wellevio.Dao;
using Microsoft.Phone.Shell;

namespace Wellevio.ToolsUI
{
    public partial class ClearupMails : UIBasePage
    {
        /// <summary>
        /// Snapshot of the user's choices, taken once per commit so the worker thread reads fixed
        /// values instead of touching UI controls off the UI thread.
        /// </summary>
        class ClearCondition
        {
            public bool bDelDeleted { get; set; }
            public bool bDelReaded { get; set; }
            public bool bDelSended { get; set; }
            public bool bDelCondition { get; set; }
            /// <summary>
            /// Cut-off used only when bDelCondition is set; mails whose parsed time is earlier than
            /// or equal to it are removed.
            /// </summary>
            public DateTime sometime { get; set; }
            public ClearCondition()
            {
                bDelDeleted = false;
                bDelReaded = false;
                bDelSended = false;
                bDelCondition = false;
                sometime = DateTime.Now;
            }
        }

        /// <summary>
        /// Keys under which the five selections are stored in the App's safe place between
        /// navigations.
        /// </summary>
        private const string ClearMailDelKey = "ClearMailDelKey";
        private const string ClearMailReadedKey = "ClearMailReadedKey";
        private const string ClearMailSendedKey = "ClearMailSendedKey";
        private const string ClearMailCondKey = "ClearMailCondKey";
        private const string ClearMailDateKey = "ClearMailDateKey";

        private ClearCondition mClearCon;
        /// <summary>
        /// Created unsignalled on each commit; setting it makes the worker return at its next
        /// per-mail check.
        /// </summary>
        private ManualResetEvent mClearStopEvent;
        /// <summary>
        /// Non-null while a purge is considered running, which blocks a second commit and the back
        /// key.
        /// </summary>
        private Thread mClearThread;

        public ClearupMails()
        {
            InitializeComponent();

            LoadAppBar();
        }

        #region "事件响应"
        /// <summary>
        /// If a worker reference survives to a page load, signals it to stop and drops the
        /// reference so a new purge can be committed.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (mClearThread != null)
            {
                try
                {
                    mClearStopEvent.Set();
                }
                finally
                {
                    mClearThread = null;
                }
            }
        }

        private void CancelBtnClick(object sender, EventArgs e)
        {
            // Cancelling discards the saved selections: OnNavigatedFrom then removes the keys
            // instead of saving them.
            mNeedSave = false;
            NavigationService.GoBack();
        }

        private void CommitBtnClick(object sender, EventArgs e)
        {
            // Ignores the tap while a purge is in progress, so two workers never run at once.
            if (mClearThread != null)
                return;

            mClearCon = new ClearCondition();
            mClearStopEvent = new ManualResetEvent(false);

            if (tDelDeletedOpt != null)
            {
                // IsChecked is a nullable bool; reading Value requires it to be set, which holds
                // for two-state checkboxes.
                if (tDelDeletedOpt.IsChecked.Value)
                    mClearCon.bDelDeleted = true;
            }

            if (tDelReadedOpt != null)
            {
                if (tDelReadedOpt.IsChecked.Value)
                    mClearCon.bDelReaded = true;
            }

            if (tDelSendedOpt != null)
            {
                if (tDelSendedOpt.IsChecked.Value)
                    mClearCon.bDelSended = true;
            }

            // The date only counts when its checkbox is ticked; otherwise sometime keeps the
            // DateTime.Now default and is unused.
            if (tDelCondition != null && tChooseDate != null)
            {
                if (tDelCondition.IsChecked.Value)
                {
                    mClearCon.bDelCondition = true;
                    // The picker must hold a date here, because reading Value on an empty nullable
                    // DateTime throws.
                    mClearCon.sometime = tChooseDate.Value.Value;
                }
            }

            // With nothing selected the method returns before any UI change or thread start, so
            // the page stays editable.
            if (!mClearCon.bDelCondition && !mClearCon.bDelDeleted &&
                !mClearCon.bDelReaded && !mClearCon.bDelSended)
                return;

            // Controls are locked before the thread starts, so the selections cannot change while
            // the worker runs.
            ClearProcessingUIChanged();
            mClearThread = new Thread(ClearMails);
            if (mClearThread != null)
            {
                mClearThread.Start();
            }
        }
        #endregion
        private void LoadAppBar()
        {
            // Builds the two buttons in code. The "清理" button commits the purge and the "取消"
            // button cancels.
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;

            ApplicationBarIconButton abarCheck = new ApplicationBarIconButton();
            abarCheck.IconUri = new Uri("/Assets/ApplicationBar.Check.png", UriKind.Relative);
            abarCheck.Text = "清理";
            abarCheck.Click += new EventHandler(CommitBtnClick);
            ApplicationBar.Buttons.Add(abarCheck);

            ApplicationBarIconButton abarCancel = new ApplicationBarIconButton();
            abarCancel.IconUri = new Uri("/Assets/ApplicationBar.Cancel.png", UriKind.Relative);
            abarCancel.Text = "取消";
            abarCancel.Click += new EventHandler(CancelBtnClick);
            ApplicationBar.Buttons.Add(abarCancel);
        }

        #region "界面改变"
        /// <summary>
        /// Hides the application bar as well, which removes the commit and cancel buttons while the
        /// purge runs.
        /// </summary>
        private void ClearProcessingUIChanged()
        {
            tProgressBar.Visibility = Visibility.Visible;

            tDelDeletedOpt.IsEnabled = false;
            tDelReadedOpt.IsEnabled = false;
            tDelSendedOpt.IsEnabled = false;
            tDelCondition.IsEnabled = false;
            tChooseDate.IsHitTestVisible = false;

            if (ApplicationBar != null)
            {
                ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Undoes ClearProcessingUIChanged. It is only invoked through the dispatcher because
        /// ClearMails runs off the UI thread.
        /// </summary>
        private void ClearFinishUIChanged()
        {
            tProgressBar.Visibility = Visibility.Collapsed;

            tDelDeletedOpt.IsEnabled = true;
            tDelReadedOpt.IsEnabled = true;
            tDelSendedOpt.IsEnabled = true;
            tDelCondition.IsEnabled = true;
            tChooseDate.IsHitTestVisible = true;

            if (ApplicationBar != null)
            {
                ApplicationBar.IsVisible = true;
            }
        }

        /// <summary>
        /// Called for each mail removed from the Deleted box or by date; its body is empty, so
        /// these calls have no effect.
        /// </summary>
        private void DelCurMailUIChanged(Mail mail)
        {
        }
        #endregion

        #region 清理邮件功能
        /// <summary>
        /// Runs on mClearThread. Each enabled category is processed in turn: deleted, read, sent,
        /// then by date. Each removal is preceded by a 1 ms wait on the stop event, and a signalled
        /// event makes the method return at once without restoring the UI.
        /// </summary>
        private void ClearMails()
        {
            MailDao md = MailDao.GetMailDaoInstance(null);
            // Without a DAO nothing can be removed, so the UI is restored and the thread reference
            // is cleared on the UI thread.
            if (md == null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => { ClearFinishUIChanged(); mClearThread = null; });
                return;
            }

            // Empties the Deleted box: every entry in it is removed, whatever its state.
            if (mClearCon.bDelDeleted)
            {
                List<Mail> mMl = md.GetDupMListOfBox(MailBox.Deleted);
                if (mMl != null && mMl.Count > 0)
                {
                    foreach (Mail m in mMl)
                    {
                        // WaitOne(1) returns true only if the stop event is set, so each mail
                        // costs at most about 1 ms of waiting when no stop is requested.
                        if (mClearStopEvent.WaitOne(1))
                            return;

                        md.RemoveMail(m.UID, MailBox.Deleted);
                    }
                }

            }

            // Removes read mails from MailList, then removes Deleted-box entries that are marked
            // as MailList mails and are read.
            if (mClearCon.bDelReaded)
            {
                List<Mail> mMl = md.GetDupMListOfBox(MailBox.MailList);
                if (mMl != null && mMl.Count > 0)
                {
                    foreach (Mail m in mMl)
                    {
                        if (mClearStopEvent.WaitOne(1))
                            return;

                        // Unread mails are kept; for example, a list of three mails with one
                        // unread leaves that one in place.
                        if (m.Unread == false)
                        {
                            md.RemoveMail(m.UID, MailBox.MailList);
                        }
                    }
                }

                //同时删除已读邮件，已经在删除事项中的邮件
                List<Mail> mDelList = md.GetDupMListOfBox(MailBox.Deleted);
                if (mDelList != null && mDelList.Count > 0)
                {
                    foreach (Mail m in mDelList)
                    {
                        if (mClearStopEvent.WaitOne(1))
                            return;

                        // Both conditions must hold, so read mails from other boxes stay in the
                        // Deleted box.
                        if (m.Mailbox == MailBox.MailList && m.Unread == false)
                        {
                            DelCurMailUIChanged(m);
                            md.RemoveMail(m.UID, MailBox.Deleted);
                        }
                    }
                }
            }

            // Removes every mail in the Sended box, then removes Deleted-box entries whose Mailbox
            // is Sended.
            if (mClearCon.bDelSended)
            {
                List<Mail> mMl = md.GetDupMListOfBox(MailBox.Sended);
                foreach (Mail m in mMl)
                {
                    if (mClearStopEvent.WaitOne(1))
                        return;

                    md.RemoveMail(m.UID, MailBox.Sended);
                }

                //同时删除已删除箱中的已发送邮件
                List<Mail> mDelList = md.GetDupMListOfBox(MailBox.Deleted);
                if (mDelList != null && mDelList.Count > 0)
                {
                    foreach (Mail m in mDelList)
                    {
                        if (mClearStopEvent.WaitOne(1))
                            return;

                        if (m.Mailbox == MailBox.Sended)
                        {
                            DelCurMailUIChanged(m);
                            md.RemoveMail(m.UID, MailBox.Deleted);
                        }
                    }
                }
            }

            // Mails whose time is earlier than or equal to the chosen cut-off are removed, first
            // from MailList and then from the Deleted box, where only entries marked as MailList
            // qualify.
            if (mClearCon.bDelCondition)
            {
                DateTime dt = mClearCon.sometime;
                List<Mail> mMl = md.GetDupMListOfBox(MailBox.MailList);
                foreach (Mail m in mMl)
                {
                    if (mClearStopEvent.WaitOne(1))
                        return;

                    // If m.Time cannot be parsed, mailTime stays at the current moment, so such a
                    // mail is removed only when the cut-off is not earlier than now.
                    DateTime mailTime = DateTime.Now;
                    try
                    {
                        mailTime = Convert.ToDateTime(m.Time);
                    }
                    catch
                    {
                    }
                    // Inclusive comparison: with a cut-off of midnight on some day, a mail stamped
                    // exactly at that midnight is removed, and one a second later is kept.
                    if (mailTime <= dt)
                    {
                        DelCurMailUIChanged(m);
                        md.RemoveMail(m.UID, MailBox.MailList);
                    }
                }

                List<Mail> mDelList = md.GetDupMListOfBox(MailBox.Deleted);
                if (mDelList != null && mDelList.Count > 0)
                {
                    foreach (Mail m in mDelList)
                    {
                        if (mClearStopEvent.WaitOne(1))
                            return;

                        DateTime mailTime = DateTime.Now;
                        try
                        {
                            mailTime = Convert.ToDateTime(m.Time);
                        }
                        catch
                        {
                            mailTime = DateTime.Now;
                        }
                        // Deleted-box entries marked with other boxes are kept even when they are
                        // older than the cut-off.
                        if (mailTime <= dt && m.Mailbox == MailBox.MailList)
                        {
                            DelCurMailUIChanged(m);
                            md.RemoveMail(m.UID, MailBox.Deleted);
                        }
                    }
                }
            }

            // Marks the event as set once the work is done.
            mClearStopEvent.Set();

            // UI objects and navigation may only be used on the UI thread, hence the dispatcher.
            // mNeedSave is cleared before GoBack so the finished selections are removed rather
            // than saved.
            Deployment.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        ClearFinishUIChanged();
                        MessageBox.Show("清理邮件完成！",
                                        "提示", MessageBoxButton.OK);
                        mNeedSave = false;
                        NavigationService.GoBack();
                    }
                );
        }
        #endregion

        #region "保存恢复界面"
        /// <summary>
        /// Removes all five keys, so the next visit opens with the controls' default state.
        /// </summary>
        private void RemoveClearMailKey()
        {
            App theApp = App.Current as App;
            theApp.RemoveObjectFromSafePlace(ClearMailDelKey);
            theApp.RemoveObjectFromSafePlace(ClearMailReadedKey);
            theApp.RemoveObjectFromSafePlace(ClearMailSendedKey);
            theApp.RemoveObjectFromSafePlace(ClearMailCondKey);
            theApp.RemoveObjectFromSafePlace(ClearMailDateKey);
        }

        private bool SaveUIContent()
        {
            App theApp = App.Current as App;
            theApp.PutObjectToSafePlace(ClearMailDelKey, tDelDeletedOpt.IsChecked);
            theApp.PutObjectToSafePlace(ClearMailReadedKey, tDelReadedOpt.IsChecked);
            theApp.PutObjectToSafePlace(ClearMailSendedKey, tDelSendedOpt.IsChecked);
            theApp.PutObjectToSafePlace(ClearMailCondKey, tDelCondition.IsChecked);
            // The date is stored as a nullable DateTime, matching the DateTime? cast in
            // RestoreUIContent.
            theApp.PutObjectToSafePlace(ClearMailDateKey, tChooseDate.Value);
            return true;
        }

        /// <summary>
        /// Each stored value is applied only if it is present with the expected type and its
        /// control exists; a missing key leaves that control's default in place.
        /// </summary>
        private bool RestoreUIContent()
        {
            App theApp = App.Current as App;
            bool? btValue = theApp.GetObjectFromSafePlace(ClearMailDelKey) as bool?;
            if (btValue.HasValue)
            {
                if (tDelDeletedOpt != null)
                {
                    tDelDeletedOpt.IsChecked = btValue.Value;
                }
            }
            btValue = theApp.GetObjectFromSafePlace(ClearMailReadedKey) as bool?;
            if (btValue.HasValue)
            {
                if (tDelReadedOpt != null)
                {
                    tDelReadedOpt.IsChecked = btValue.Value;
                }
            }
            btValue = theApp.GetObjectFromSafePlace(ClearMailSendedKey) as bool?;
            if (btValue.HasValue)
            {
                if (tDelSendedOpt != null)
                {
                    tDelSendedOpt.IsChecked = btValue.Value;
                }
            }
            // The date is restored only when the condition checkbox value was found, so a saved
            // date without a saved checkbox state is ignored.
            btValue = theApp.GetObjectFromSafePlace(ClearMailCondKey) as bool?;
            if (btValue.HasValue)
            {
                if (tDelCondition != null)
                {
                    tDelCondition.IsChecked = btValue.Value;
                    DateTime? dtValue = theApp.GetObjectFromSafePlace(ClearMailDateKey) as DateTime?;
                    if (dtValue.HasValue)
                    {
                        if (tChooseDate != null)
                        {
                            tChooseDate.Value = dtValue.Value;
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        #region 页面状态处理
        /// <summary>
        /// Selections are restored before the base handling runs.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            RestoreUIContent();
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Starts true so that leaving the page, for example to the start screen, keeps the
        /// selections. Cancel, back and a finished purge set it to false.
        /// </summary>
        private bool mNeedSave = true;
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (mNeedSave)
            {
                SaveUIContent();
            }
            else
            {
                RemoveClearMailKey();
            }

            base.OnNavigatedFrom(e);
        } 
        #endregion

        /// <summary>
        /// While a worker is running, the back key is swallowed and a wait message is shown, so the
        /// page cannot be left mid-purge this way.
        /// </summary>
        private void UIBasePage_BackKeyPress(object sender, CancelEventArgs e)
        {
            if (mClearThread != null)
            {
                MessageBox.Show("正在删除邮件,请稍候",
                                "提示", MessageBoxButton.OK);
                e.Cancel = true;
                return;
            }

            // A normal back navigation discards the selections instead of saving them.
            mNeedSave = false;
        }

        /// <summary>
        /// Stores the date as soon as it changes, independently of the save done in
        /// OnNavigatedFrom.
        /// </summary>
        private void tChooseDate_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            App theApp = App.Current as App;
            theApp.PutObjectToSafePlace(ClearMailDateKey, tChooseDate.Value);
        }
    }
}
