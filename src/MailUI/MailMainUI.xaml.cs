/*
 * Main mailbox screen: a pivot of five mail lists (unread, all, draft, sent, deleted), each bound
 * to its own collection, which MailDao fills one page at a time for the current global user. On
 * the first navigation to a new instance it starts a full or incremental fetch through
 * MailManager, starts a two-minute timer that repeats the incremental fetch, and restores the
 * saved page indices and selected box. Fetch callbacks are moved onto the UI thread, where they
 * append each received mail and reload the current box. The bIsGettingMail flag makes a new fetch
 * request return early until a callback reports "finish". Paging, context-menu and account
 * handlers change mail data through MailDao and then call LoadMailboxPivot, which redraws the
 * list, the header counts and the paging bar; leaving the page saves state to the App's safe place
 * unless the user has confirmed exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using Wellevio.Dao;
using System.Collections.ObjectModel;
using Wellevio.MailService;

namespace Wellevio.MailUI
{
    public partial class MailMainUI : UIBasePage
    {
        #region state relatived

        /// <summary>
        /// Keys under which SaveUIContent writes, RestoreUIContent reads and RemoveAllKey clears
        /// page state in the App's safe place; a key added or renamed here has to be handled in all
        /// three methods.
        /// </summary>
        private const string MailUIAccountKey = "MailUIAccountKey";

        /// <summary>
        /// Each of the five page keys holds the zero-based CurPageIdx of one mailbox.
        /// </summary>
        private const string MailUIUnreadPageKey = "MailUIUnreadPageKey";

        private const string MailUIMaillistPageKey = "MailUIMaillistPageKey";

        private const string MailUIDraftPageKey = "MailUIDraftPageKey";

        private const string MailUISendedPageKey = "MailUISendedPageKey";

        private const string MailUIDeletedPageKey = "MailUIDeletedPageKey";

        /// <summary>
        /// Holds CurMailBox as a boxed MailBox value, which RestoreUIContent casts back to MailBox.
        /// </summary>
        private const string MailUICurBoxKey = "MailUICurBoxKey";
        #endregion


        // 当前邮箱页
        private MailBox CurMailBox;

        // 邮件管理者
        private MailManager MailMgr;

        // 定时器相关变量
        DispatcherTimer _PullMailTimer = null;

        // 正在收取邮件标志量
        bool bIsGettingMail = false;

        // 各种邮箱列表
        ObservableCollection<Mail> unreadlist;
        ObservableCollection<Mail> maillist;
        ObservableCollection<Mail> draftlist;
        ObservableCollection<Mail> sendedlist;
        ObservableCollection<Mail> deletedlist;

        // 账户列表
        List<MailAccountUI> accountlist = null;

        // 指示是否需要恢复状态
        bool mNeedRestore = false;

        /// <summary>
        /// Set while the exit confirmation box is open, so a second back press during that time is
        /// cancelled instead of opening another box.
        /// </summary>
        bool mHasPoped = false;

        public MailMainUI()
        {
            // UnRead is the default box until a pivot item loads or saved state selects another.
            CurMailBox = MailBox.UnRead;
            InitializeComponent();

            LoadApplicationBar();

            // Marks a freshly built instance: OnNavigatedTo then starts fetching and restores
            // saved state, and the Loaded handler clears the flag so later navigations back to
            // this same instance skip that work.
            mNeedRestore = true;

            // 账户列表集合
            accountlist = null;

            // 各种邮箱列表绑定
            unreadlist = new ObservableCollection<Mail> { };
            maillist = new ObservableCollection<Mail> { };
            draftlist = new ObservableCollection<Mail> { };
            sendedlist = new ObservableCollection<Mail> { };
            deletedlist = new ObservableCollection<Mail> { };

            // ItemsSource is set only here, so each ListBox shows whatever the matching collection
            // field holds.
            tUnReadList.ItemsSource = unreadlist;
            tAllNumList.ItemsSource = maillist;
            tDraftList.ItemsSource = draftlist;
            tSendedList.ItemsSource = sendedlist;
            tDeletedList.ItemsSource = deletedlist;
        }

        // 页面加载后不再需要恢复状态
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            mNeedRestore = false;
        }

        // 加载账户列表
        private void SetMailAccount()
        {

            // Rebuilds the account picker only when the list from AccountListModel differs from
            // the cached one in count or in any element by Equals; an identical list returns
            // early, which keeps the picker's current selection.
            string CurLineUser = Utility.GlobalUser;

            AccountDao ad = new AccountDao();

            List<MailAccountUI> newlist = AccountListModel.GetAccountListUIModel();

            if (null != accountlist && null != newlist &&
                accountlist.Count == newlist.Count)
            {
                bool same = true;
                for (int i = 0; i < accountlist.Count; ++i)
                {
                    if (!accountlist[i].Equals(newlist[i]))
                    {
                        same = false;
                        break;
                    }
                }
                if (same)
                {
                    return;
                }
            }

            accountlist = newlist;

            tSelectAccount.ItemsSource = accountlist;

            // The picker selection stays at -1 when no account equals GlobalUser, and if several
            // match, the last one wins; for accounts [a, b, c] with GlobalUser b the index is 1.
            // Setting it raises tSelectAccount_SelectionChanged, which does nothing when the
            // chosen account already equals GlobalUser.
            int selectIndex = -1;
            if (null != accountlist && accountlist.Count > 0)
            {
                int i = 0;
                foreach (MailAccountUI ma in accountlist)
                {
                    if (ma.MailAccount == CurLineUser)
                    {
                        selectIndex = i;
                    }
                    ++i;
                }
            }
            tSelectAccount.SelectedIndex = selectIndex;
        }

        private void DownloadAccountsCallback(object state)
        {
            // SetMailAccount touches controls, so it is queued on the UI dispatcher instead of
            // running in the thread that invokes the callback.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SetMailAccount();
                });
        }

        // 初始化下载
        private bool LoginDownloadMailFirst()
        {

            // Returns true when this call starts a full download or one is already running;
            // returns false without a manager, and also on the incremental branch, whatever
            // UpdateNewMails does there.
            if (null == MailMgr)
            {
                return false;
            }
            // With no local MailList database for the user, the server account list is requested
            // and a full download runs; otherwise only new mails are fetched.
            if (!MailMgr.IsMailDBExist(MailBox.MailList))
            {
                // The callback is registered before the request so the account picker is refreshed
                // when the server list arrives; this runs even if a fetch is already in progress.
                AccountDao.g_DownAccountsCallback = DownloadAccountsCallback;
                AccountDao.GetAccountListFromServer();
                if (bIsGettingMail)
                {
                    return true;
                }
                StartProgressUIChanged();
                // The user folder is created before GetMail, and the flag is set before the call,
                // so a tick or refresh during the download returns early.
                MailMgr.CreateUserFolder();
                bIsGettingMail = true;
                MailMgr.GetMail(DateTime.Now, UpdateMailCallback);
                return true;

            }
            else
            {
                UpdateNewMails();
                return false;
            }

        }

        // 启动收信逻辑
        public void PullMailByTime(TimeSpan ts)
        {
            // Only one timer can exist: a second call, even with a different interval, does
            // nothing until StopPullMail clears the field.
            if (null != _PullMailTimer)
            {
                return;
            }

            //计时器方式
            _PullMailTimer = new DispatcherTimer();

            if (null != _PullMailTimer)
            {
                _PullMailTimer.Interval = ts;
                _PullMailTimer.Tick += new EventHandler(_PullMailTimer_Tick);
                _PullMailTimer.Start();
            }

        }

        // 此时间驱动收信方法
        void _PullMailTimer_Tick(object sender, EventArgs e)
        {
            // Every tick asks for new mail, but UpdateNewMails returns at once while a fetch is
            // running, so ticks don't start overlapping fetches.
            UpdateNewMails();
        }


        public void StopPullMail()
        {
            if (null != _PullMailTimer)
            {
                _PullMailTimer.Stop();
                // Clearing the field lets a later PullMailByTime create a new timer.
                _PullMailTimer = null;
            }
        }

        private void StartTimingRefresh()
        {
            // Automatic refresh runs at a fixed two-minute interval.
            TimeSpan ts = TimeSpan.FromMinutes(2);
            PullMailByTime(ts);
        }

        private void StopTimingRefresh()
        {
            StopPullMail();
        }

        // 获取新邮件
        private bool UpdateNewMails()
        {
            // Returns false only without a manager; returns true both when a fetch starts and when
            // one is already in progress.
            if (null == MailMgr)
            {
                return false;
            }
            if (bIsGettingMail)
            {
                return true;
            }
            StartProgressUIChanged();
            // GetNewMail receives the time string that MailManager reports for the saved MailList
            // database file.
            String Time = MailMgr.GetSaveMailDBFileTime(MailBox.MailList);
            // The flag is set before the request and cleared only by UpdateMailCallback when the
            // result is "finish".
            bIsGettingMail = true;
            MailMgr.GetNewMail(Time, UpdateMailCallback);
            return true;
        }

        // 收取邮件的回调方法，追加新邮件后
        // 重新加载当前的页面
        private void UpdateMailCallback(object state)
        {

            // All UI and collection work is done on the dispatcher thread. A callback carries
            // either a single Mail to append or the string "finish" that ends the fetch.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // The progress bar is hidden on every callback, including ones that still leave
                // bIsGettingMail set.
                EndProgressUIChanged();

                if (null == state) return;

                EventHandlersArgs args = state as EventHandlersArgs;


                // 所有的邮件已经全部收取完成
                if (args.Result is string && (args.Result as string).Equals("finish"))
                {
                    // Only this result clears the flag; any other result leaves it set, so
                    // UpdateNewMails keeps returning early.
                    bIsGettingMail = false;
                }

                if (args.States == States.Success)
                {
                    MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
                    if (null == md) return;

                    if (args.Result != null && args.Result is Mail)
                    {
                        Mail m = args.Result as Mail;

                        if (null != m)
                        {

                            // The new mail goes into the MailList store, and then the current box
                            // is reloaded, which may be a different box; the reload also refreshes
                            // all header counts.
                            md.AppendNewMailToMailList(m);

                            // 刷新列表
                            LoadMailboxPivot(CurMailBox);
                        }
                    }
                }
                else
                {
                    ErrCode.GetErrMsgFromCode(args.ErrCode);
                }
            });


        }

        /*########进度条相关#########*/
        private void StartProgressUIChanged()
        {
            tProgressBar.Visibility = Visibility.Visible;
        }

        private void EndProgressUIChanged()
        {
            tProgressBar.Visibility = Visibility.Collapsed;
        }

        private void PivotHeadUIChanged()
        {
            // Writes each box's mail count in parentheses under its pivot header; for example, 12
            // unread mails show as "(12)".
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if (null == md) return;

            string tval = string.Format("({0})", md.GetMailNumOfBox(MailBox.UnRead));
            tUnreadNumHead.Text = tval;

            tval = string.Format("({0})", md.GetMailNumOfBox(MailBox.MailList));
            tAllNumHead.Text = tval;

            tval = string.Format("({0})", md.GetMailNumOfBox(MailBox.Draft));
            tDraftNumHead.Text = tval;

            tval = string.Format("({0})", md.GetMailNumOfBox(MailBox.Sended));
            tSendedNumHead.Text = tval;

            tval = string.Format("({0})", md.GetMailNumOfBox(MailBox.Deleted));
            tDeletedNumHead.Text = tval;

        }

        // 在不同的模式下加载邮件到不同的邮箱列表
        private void LoadMailboxPivot(MailBox mb)
        {
            // Picks the collection bound to the box and asks MailDao to fill it with the box's
            // current page. Only when that succeeds are all five header counts and the paging bar
            // redrawn; on failure both stay as they were.
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);

            ObservableCollection<Mail> list = null;

            switch (mb)
            {
                case MailBox.UnRead:
                    list = unreadlist;
                    break;
                case MailBox.MailList:
                    list = maillist;
                    break;
                case MailBox.Draft:
                    list = draftlist;
                    break;
                case MailBox.Sended:
                    list = sendedlist;
                    break;
                case MailBox.Deleted:
                    list = deletedlist;
                    break;
            }

            // A MailBox value outside the five cases leaves list null, and nothing is loaded.
            if (null == list) return;

            if (!md.LoadCurPageOfBox(ref list, mb))
            {
                return;
            }

            PivotHeadUIChanged();

            NavigationUIChanged(mb);
        }

        private void NavigationUIChanged(MailBox mb)
        {
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            // CurPageIdx is zero-based and shown one-based: with CurPageIdx 2 and TotalPageNum 5
            // the label reads "(3/5)" and both buttons are enabled; index 0 disables Prev and
            // index 4 disables Next.
            MailboxPage mp = md.GetPageCfgOfMailBox(mb);
            // With one page or none, the whole paging bar is hidden and the buttons are left as
            // they were.
            if (mp.TotalPageNum <= 1)
            {
                tNavigate.Visibility = Visibility.Collapsed;
                return;
            }
            tNavigate.Visibility = Visibility.Visible;

            if (mp.CurPageIdx <= 0)
            {
                tPrevBtn.IsEnabled = false;
            }
            else
            {
                tPrevBtn.IsEnabled = true;
            }

            if (mp.CurPageIdx >= mp.TotalPageNum - 1)
            {
                tNextBtn.IsEnabled = false;
            }
            else
            {
                tNextBtn.IsEnabled = true;
            }


            string tval = string.Format("({0}/{1})",
                mp.CurPageIdx + 1,
                mp.TotalPageNum);
            tPageLable.Text = tval;

        }

        /*#########事件处理函数############*/

        private void tPrevBtn_Click(object sender, RoutedEventArgs e)
        {
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);

            if (null == md) return;

            // MailDao moves the page index and the reload redraws the list; at the first page the
            // Prev button is already disabled by NavigationUIChanged.
            md.GotoPrePageOfBox(CurMailBox);


            LoadMailboxPivot(CurMailBox);
        }

        private void tNextBtn_Click(object sender, RoutedEventArgs e)
        {
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);

            if (null == md) return;

            // Same flow as Prev; at the last page the Next button is already disabled.
            md.GotoNextPageOfBox(CurMailBox);


            LoadMailboxPivot(CurMailBox);
        }

        private void Pivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            // Pivot items are identified by comparing their Header with the named header panels.
            // An item that matches none keeps the previous CurMailBox, which is still reloaded.
            if (e.Item.Header == tUnreadHeadPanel)
            {
                CurMailBox = MailBox.UnRead;
            }
            else if (e.Item.Header == tAllNumHeadPanel)
            {
                CurMailBox = MailBox.MailList;
            }
            else if (e.Item.Header == tDraftHeadPanel)
            {
                CurMailBox = MailBox.Draft;
            }
            else if (e.Item.Header == tSendedHeadPanel)
            {
                CurMailBox = MailBox.Sended;
            }
            else if (e.Item.Header == tDeletedHeadPanel)
            {
                CurMailBox = MailBox.Deleted;
            }

            LoadMailboxPivot(CurMailBox);
        }

        private void Mail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The selection is reset to -1 right after it is read, so tapping the same mail again
            // raises SelectionChanged; the early return keeps that reset from being handled as a
            // tap.
            ListBox sd = sender as ListBox;
            if (sd.SelectedIndex == -1) return;

            Mail m = sd.SelectedItem as Mail;
            sd.SelectedIndex = -1;

            if (null != m)
            {

                // The UID is encoded with SpecialBase64Encode before it goes into the query
                // string, and the box is passed by name from MailBoxConverter.
                string uid = Utility.SpecialBase64Encode(m.UID);
                // 草稿状态下要分配新的页面
                string boxtype = MailBoxConverter.ConvertTypeToName(CurMailBox);
                string para = string.Empty;

                // Drafts open in the writer with type=goonWithDraft; every other box opens the
                // reader. An unread mail is marked read in the store before navigating, and the
                // list shows this after OnNavigatedTo reloads it on return.
                if (CurMailBox != MailBox.Draft)
                {
                    para = string.Format("/MailUI/NewReadMail.xaml?MailId={0}&Box={1}",
                        uid,
                        boxtype);
                    // 读取一封未读邮件
                    if (m.Unread)
                    {
                        MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
                        if (null != md)
                        {
                            md.SetMailReaded(CurMailBox, m.UID);
                        }
                    }
                }
                else
                {
                    para = string.Format("/MailUI/NewWriteMail.xaml?MailId={0}&Box={1}&type=goonWithDraft",
                        uid,
                        boxtype);
                }

                NavigationService.Navigate(new Uri(para,
                    UriKind.Relative));
            }

        }

        // 将邮件移动到已删除
        private void mtDelete_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag carries the UID of the mail it was opened for.
            MenuItem mi = sender as MenuItem;
            string uid = mi.Tag as string;
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if (null != md && null != uid)
            {
                // Outside Deleted, delete moves the mail into Deleted; inside Deleted, RemoveMail
                // takes it out of that box. In both cases the list is reloaded only when MailDao
                // reports success.
                if (CurMailBox != MailBox.Deleted)
                {
                    if (md.MoveMailBetweenBox(uid, CurMailBox, MailBox.Deleted))
                    {
                        LoadMailboxPivot(CurMailBox);
                    }
                }
                else
                {
                    if (md.RemoveMail(uid, CurMailBox))
                    {
                        LoadMailboxPivot(CurMailBox);
                    }
                }
            }
        }

        // 将已删除邮件移动到原邮箱
        private void mtRecover_Click(object sender, RoutedEventArgs e)
        {
            // Recover applies only in the Deleted box; RecoverMail gets just the UID, so MailDao
            // chooses the box it returns to.
            if (CurMailBox != MailBox.Deleted) return;
            MenuItem mi = sender as MenuItem;
            string uid = mi.Tag as string;
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if (null != md && null != uid)
            {
                if (md.RecoverMail(uid))
                {
                    LoadMailboxPivot(CurMailBox);
                }
            }
        }

        // 设置为已读邮件
        private void mtSetReaded_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            string uid = mi.Tag as string;
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if (null != md && null != uid)
            {
                // Marks the mail read in the current box and reloads only on success, which also
                // updates the unread count in the headers.
                if (md.SetMailReaded(CurMailBox, uid))
                {
                    LoadMailboxPivot(CurMailBox);
                }
            }
        }

        // 设置为未读邮件
        private void mtSetUnRead_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            string uid = mi.Tag as string;
            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if (null != md && null != uid)
            {
                // The reverse of set-read: reloads only when MailDao reports the change.
                if (md.SetMailUnRead(CurMailBox, uid))
                {
                    LoadMailboxPivot(CurMailBox);
                }
            }
        }

        // 根据不同情况，禁用部分menuitem
        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = sender as ContextMenu;
            string uid = cm.Tag as string;
            ItemCollection menuitemlist = cm.Items;

            // Menus with at most one item are left as declared.
            if (null == menuitemlist || menuitemlist.Count <= 1) return;

            // Only in the MailList box, items 0 and 2 are taken as set-read and set-unread, and
            // exactly one of them is shown according to the mail's Unread flag; other boxes keep
            // the visibility declared for their menus.
            if (CurMailBox == MailBox.MailList)
            {
                MenuItem SetReadedMI = menuitemlist.ElementAt(0) as MenuItem;
                MenuItem SetUnReadMI = menuitemlist.ElementAt(2) as MenuItem;

                MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);
                if (null == md) return;

                Mail m = md.GetMailItemOfBoxByID(CurMailBox, uid);

                if (null != m)
                {
                    if (m.Unread)
                    {
                        SetReadedMI.Visibility = Visibility.Visible;
                        SetUnReadMI.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        SetReadedMI.Visibility = Visibility.Collapsed;
                        SetUnReadMI.Visibility = Visibility.Visible;
                    }

                }






            }
        }

        private void LoadApplicationBar()
        {
            // The bar is built in code: four icon buttons (write mail, contacts, account
            // management, receive new mail) and five menu items (settings, change main account
            // password, mail cleanup, feedback, file browser).
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;

            ApplicationBarIconButton MailButton = new ApplicationBarIconButton();
            MailButton.IconUri = new Uri("Assets/appbar.edit.rest.png", UriKind.Relative);
            MailButton.Text = "写邮件";
            MailButton.Click += new EventHandler(MailButton_Click);
            ApplicationBar.Buttons.Add(MailButton);

            ApplicationBarIconButton ContactButton = new ApplicationBarIconButton();
            ContactButton.IconUri = new Uri("Assets/person.png", UriKind.Relative);
            ContactButton.Text = "联系人";
            ContactButton.Click += new EventHandler(ContactButton_Click);
            ApplicationBar.Buttons.Add(ContactButton);


            ApplicationBarIconButton AccountButton = new ApplicationBarIconButton();
            AccountButton.IconUri = new Uri("Assets/cloud.png", UriKind.Relative);
            AccountButton.Text = "帐户管理";
            AccountButton.Click += new EventHandler(AccountButton_Click);
            ApplicationBar.Buttons.Add(AccountButton);

            ApplicationBarIconButton RecvButton = new ApplicationBarIconButton();
            RecvButton.IconUri = new Uri("Assets/refresh.png", UriKind.Relative);
            RecvButton.Text = "收新邮件";
            RecvButton.Click += new EventHandler(RecvButton_Click);
            ApplicationBar.Buttons.Add(RecvButton);


            ApplicationBarMenuItem SettingMenuItem = new ApplicationBarMenuItem();
            SettingMenuItem.Text = "设置";
            SettingMenuItem.Click += new EventHandler(SettingMenuItem_Click);
            ApplicationBar.MenuItems.Add(SettingMenuItem);

            ApplicationBarMenuItem ChangePwMenuItem = new ApplicationBarMenuItem();
            ChangePwMenuItem.Text = "修改主账户密码";
            ChangePwMenuItem.Click += new EventHandler(ChangePwMenuItem_Click);
            ApplicationBar.MenuItems.Add(ChangePwMenuItem);

            ApplicationBarMenuItem ClearMailMenuItem = new ApplicationBarMenuItem();
            ClearMailMenuItem.Text = "邮件清理";
            ClearMailMenuItem.Click += new EventHandler(ClearMailMenuItem_Click);
            ApplicationBar.MenuItems.Add(ClearMailMenuItem);


            ApplicationBarMenuItem AckMenuItem = new ApplicationBarMenuItem();
            AckMenuItem.Text = "问题反馈";
            AckMenuItem.Click += new EventHandler(AckMenuItem_Click);
            ApplicationBar.MenuItems.Add(AckMenuItem);


            ApplicationBarMenuItem FileBrowserMenuItem = new ApplicationBarMenuItem();
            FileBrowserMenuItem.Text = "文件浏览";
            FileBrowserMenuItem.Click += new EventHandler(FileBrowserMenuItem_Click);
            ApplicationBar.MenuItems.Add(FileBrowserMenuItem);


        }
        private void FileBrowserMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/FileBrowserPage.xaml",
                UriKind.Relative));
        }


        private void AckMenuItem_Click(object sender, EventArgs e)
        {
            // Feedback opens the mail writer in its bug-report mode, selected by the type
            // parameter.
            NavigationService.Navigate(new Uri("/MailUI/NewWriteMail.xaml?type=wellevioBugReport",
                UriKind.Relative));
        }

        private void ClearMailMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ToolsUI/ClearupMails.xaml",
                UriKind.Relative));
        }

        private void ChangePwMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ToolsUI/ChangePassword.xaml",
                UriKind.Relative));
        }

        private void SettingMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ToolsUI/SettingPivot.xaml",
                UriKind.Relative));
        }

        private void MailButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/MailUI/NewWriteMail.xaml",
                UriKind.Relative));
        }

        private void ContactButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ContactUI/ContactMainUI.xaml",
                UriKind.Relative));
        }

        private void AccountButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/MultiAccount/AccountMgr.xaml",
                UriKind.Relative));
        }

        private void RecvButton_Click(object sender, EventArgs e)
        {
            // Manual receive runs the same incremental fetch as the timer and is ignored while a
            // fetch is in progress.
            UpdateNewMails();
        }

        private void SetFocusedPivotItemByMailBox(MailBox box)
        {
            // Maps the box to pivot index 0 to 4 in the same order as the cases in
            // LoadMailboxPivot; a value outside the five falls back to 0.
            int index = 0;
            switch (box)
            {
                case MailBox.UnRead:
                    index = 0;
                    break;
                case MailBox.MailList:
                    index = 1;
                    break;
                case MailBox.Draft:
                    index = 2;
                    break;
                case MailBox.Sended:
                    index = 3;
                    break;
                case MailBox.Deleted:
                    index = 4;
                    break;
            }
            if (null != tMBoxPivot)
            {
                tMBoxPivot.SelectedIndex = index;
            }
        }

        // 处理墓碑机制
        bool mNeedSave = true;

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // mNeedSave is cleared only after the user confirms exit, so ordinary navigation away
            // saves state and exit removes the saved keys.
            if (mNeedSave)
            {
                SaveUIContent();
            }
            else
            {
                RemoveAllKey();
            }
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The manager is fetched again on every navigation to the page.
            this.MailMgr = MailManager.GetInstance();

            // Only a new instance fetches mail, starts the timer and restores state; restoring
            // before LoadMailboxPivot makes the saved page indices and account take effect in the
            // first load.
            if (mNeedRestore)
            {
                LoginDownloadMailFirst();
                StartTimingRefresh();

                RestoreUIContent();
            }


            // Runs on every arrival, including returns from the reader or writer, so changes made
            // there show in the list and counts.
            LoadMailboxPivot(CurMailBox);

            // Resynchronises the account picker each time; it returns early when the account list
            // is unchanged.
            SetMailAccount();

            base.OnNavigatedTo(e);
        }

        private void RemoveAllKey()
        {
            // Clears all seven keys written by SaveUIContent.
            App app = (Application.Current as App);
            app.RemoveObjectFromSafePlace(MailUIAccountKey);
            app.RemoveObjectFromSafePlace(MailUIUnreadPageKey);
            app.RemoveObjectFromSafePlace(MailUIMaillistPageKey);
            app.RemoveObjectFromSafePlace(MailUIDraftPageKey);
            app.RemoveObjectFromSafePlace(MailUISendedPageKey);
            app.RemoveObjectFromSafePlace(MailUIDeletedPageKey);
            app.RemoveObjectFromSafePlace(MailUICurBoxKey);
        }

        private bool SaveUIContent()
        {
            App app = (Application.Current as App);
            // The account and current box are always saved; page indices are saved only when
            // MailDao and its tombstone page set exist, and only for boxes that have a page
            // config.
            app.PutObjectToSafePlace(MailUIAccountKey,
                Utility.GlobalUser);
            app.PutObjectToSafePlace(MailUICurBoxKey,
                CurMailBox);

            MailDao md = MailDao.GetMailDaoInstance(Utility.GlobalUser);

            if (null != md)
            {
                AccountMailPage amp = md.GetTombstonePages();
                if (null != amp)
                {
                    MailboxPage mp = amp.GetMailboxPageCfg(MailBox.UnRead);
                    if (null != mp)
                    {
                        app.PutObjectToSafePlace(MailUIUnreadPageKey,
                            mp.CurPageIdx);
                    }
                    mp = amp.GetMailboxPageCfg(MailBox.MailList);
                    if (null != mp)
                    {
                        app.PutObjectToSafePlace(MailUIMaillistPageKey,
                            mp.CurPageIdx);
                    }
                    mp = amp.GetMailboxPageCfg(MailBox.Draft);
                    if (null != mp)
                    {
                        app.PutObjectToSafePlace(MailUIDraftPageKey,
                            mp.CurPageIdx);
                    }
                    mp = amp.GetMailboxPageCfg(MailBox.Sended);
                    if (null != mp)
                    {
                        app.PutObjectToSafePlace(MailUISendedPageKey,
                            mp.CurPageIdx);
                    }
                    mp = amp.GetMailboxPageCfg(MailBox.Deleted);
                    if (null != mp)
                    {
                        app.PutObjectToSafePlace(MailUIDeletedPageKey,
                            mp.CurPageIdx);
                    }
                }
            }


            return true;
        }


        private bool RestoreUIContent()
        {
            App app = (Application.Current as App);
            object account = app.GetObjectFromSafePlace(MailUIAccountKey);
            object curbox = app.GetObjectFromSafePlace(MailUICurBoxKey);
            object unread = app.GetObjectFromSafePlace(MailUIUnreadPageKey);
            object list = app.GetObjectFromSafePlace(MailUIMaillistPageKey);
            object draft = app.GetObjectFromSafePlace(MailUIDraftPageKey);
            object sended = app.GetObjectFromSafePlace(MailUISendedPageKey);
            object deleted = app.GetObjectFromSafePlace(MailUIDeletedPageKey);

            // Nothing is restored and false is returned only when both the account and the box
            // keys are missing; otherwise GlobalUser is overwritten with the saved account, which
            // becomes null if that key alone is missing.
            if (null == account && null == curbox)
            {
                return false;
            }

            Utility.GlobalUser = account as string;

            MailDao md = MailDao.GetMailDaoInstance(
                Utility.GlobalUser);

            if (null != md)
            {
                AccountMailPage amp = md.GetTombstonePages();
                if (null != amp)
                {
                    MailboxPage mp = amp.GetMailboxPageCfg(MailBox.UnRead);
                    if (null != mp)
                    {
                        // Each saved page index comes back boxed and is unboxed to int before
                        // SetPage.
                        mp.SetPage((int)unread);
                    }
                    mp = amp.GetMailboxPageCfg(MailBox.MailList);
                    if (null != mp)
                    {
                        mp.SetPage((int)list);
                    }
                    mp = amp.GetMailboxPageCfg(MailBox.Draft);
                    if (null != mp)
                    {
                        mp.SetPage((int)draft);
                    }
                    mp = amp.GetMailboxPageCfg(MailBox.Sended);
                    if (null != mp)
                    {
                        mp.SetPage((int)sended);
                    }
                    mp = amp.GetMailboxPageCfg(MailBox.Deleted);
                    if (null != mp)
                    {
                        mp.SetPage((int)deleted);
                    }
                }
            }

            // Focuses the pivot on the saved box; true means a restore was attempted.
            SetFocusedPivotItemByMailBox((MailBox)curbox);

            return true;
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A back press while the confirmation box is open is cancelled and does nothing else.
            if (mHasPoped)
            {
                e.Cancel = true;
                return;
            }
            mHasPoped = true;
            MessageBoxResult result;
            // MessageBox.Show blocks until the user answers, so mHasPoped stays set for as long as
            // the box is open.
            result = MessageBox.Show("确定退出掌上邮箱？", "提示", MessageBoxButton.OKCancel);

            if (MessageBoxResult.OK == result)
            {
                // The back navigation is cancelled in both branches; on OK the app logs out,
                // removes every saved tombstone state and quits by itself instead of leaving the
                // page.
                e.Cancel = true;
                // 取消墓碑保存
                mNeedSave = false;
                // 登出
                Wellevio.MailService.HttpMail.GetInstance().LogOut();
                // 移除所有保存的状态
                TombstoneStates.RemoveAllStates();
                App.Quit();
            }
            else
            {
                e.Cancel = true;
            }
            // Clearing the guard allows the next back press to ask again.
            mHasPoped = false;
        }

        private void tSelectAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a different account makes it the global user and reloads the current box
            // for it; choosing the account that is already global, including the selection set by
            // SetMailAccount, does nothing.
            ListPicker lp = sender as ListPicker;
            MailAccountUI ma = lp.SelectedItem as MailAccountUI;
            if (null != ma && ma.MailAccount != Utility.GlobalUser)
            {
                Utility.GlobalUser = ma.MailAccount;
                // 切换帐户后刷新页面
                LoadMailboxPivot(CurMailBox);
            }
        }
    }
}
