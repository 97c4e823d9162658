/*
 * Shows the mail accounts stored by AccountDao in the tAccountList list box and lets the user
 * view, edit, add, delete, enable, disable and re-sync them. Every reload clears mAccountList and
 * mAccountUIList, refills the first from the database and rebuilds the second as the bound view
 * models. Server operations go through the shared AccountMgrService: the page sets the matching
 * callback, starts the call and shows the progress state. Each callback hides that state on the UI
 * thread and, on success, updates the database and reloads the list. While the progress bar is
 * visible, the list is disabled, the app bar is hidden and the back key is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Wellevio.MailService;
using Wellevio.Dao;
using Wellevio.WellevioControl;

namespace Wellevio.MultiAccount
{
    public partial class AccountMgr : UIBasePage
    {
        /// <summary>
        /// Raw accounts in database order; GetAccountFromList and the context menu look accounts up
        /// here by Urs.
        /// </summary>
        private List<MailAccount> mAccountList;
        private AccountDao mAccountDao;

        /// <summary>
        /// View models bound to tAccountList, one per non-null account in mAccountList.
        /// </summary>
        private List<AccountUIElem> mAccountUIList;

        /// <summary>
        /// Display model for one list row: the account's Urs as key, a display name and a state
        /// icon.
        /// </summary>
        public class AccountUIElem
        {
            public string URS { get; set; }
            public string Name { get; set; }
            public ImageSource Icon { get; set; }

            public void SetAccountUI(MailAccount account)
            {
                URS = account.Urs;
                // Alias is shown when it is non-empty; otherwise the Urs serves as the name.
                if (account.Alias != null && account.Alias != string.Empty)
                {
                    Name = account.Alias;
                }
                else
                {
                    Name = account.Urs;
                }
                // The icon follows the same three states as the context menu: main account,
                // enabled secondary account and disabled secondary account.
                if (account.bMain)
                {
                    Icon = new BitmapImage(new Uri("/Assets/appbar.share.rest.png", UriKind.Relative));
                }
                else
                {
                    if (account.bEnable)
                    {
                        Icon = new BitmapImage(new Uri("/Assets/person.png", UriKind.Relative));
                    }
                    else
                    {
                        Icon = new BitmapImage(new Uri("/Assets/cloud.png", UriKind.Relative));
                    }
                }
            }
        }

        public AccountMgr()
        {
            InitializeComponent();
            LoadAppBar();

            mAccountList = new List<MailAccount>();
            mAccountUIList = new List<AccountUIElem>();
            mAccountDao = new AccountDao();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReloadAccountListFromDB();
        }

        private void ReloadAccountListFromDB()
        {
            if (mAccountList != null)
            {
                mAccountList.Clear();
                mAccountUIList.Clear();

                // Passed by ref, so the DAO may either fill the cleared list or assign a new one
                // to the field.
                mAccountDao.LoadAccountListFromDB(ref mAccountList);

                AccountUIElem elem;
                foreach (MailAccount account in mAccountList)
                {
                    elem = new AccountUIElem();
                    // Null accounts are skipped, so the UI list can be shorter than mAccountList.
                    if (elem!=null && account!=null)
                    {
                        elem.SetAccountUI(account);
                        mAccountUIList.Add(elem);
                    }
                }
                // The same List instance is reassigned, and List raises no change notifications.
                // Clearing ItemsSource first makes the list box rebuild its items.
                tAccountList.ItemsSource = null;
                tAccountList.ItemsSource = mAccountUIList;
                tAccountList.InvalidateArrange();
            }
        }

        private void SyncAccountListFromServer()
        {
            AccountMgrService accountMgrService = AccountMgrService.GetAccountMgrService();
            if (accountMgrService != null)
            {
                AsynProcessingUIChange();
                // Plain assignment replaces any callback left from an earlier call, so only this
                // page's handler receives the result.
                accountMgrService.OnGetAccountList = new WellevioAccountMgrHandler(OnGetAccountListResult);
                accountMgrService.GetAccountList();
            }
        }

        /// <summary>
        /// The service calls this, possibly off the UI thread, so all UI work is posted to the
        /// dispatcher. Posts run in order, so the progress state is hidden before the result is
        /// handled. States other than Success and Failed only hide the progress state.
        /// </summary>
        private void OnGetAccountListResult(object sender, EventHandlersArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                //Hide Process
                AsynProcessFinishUIChange();
            });

            //Succeed Get AccountList
            if (e.States == States.Success)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    List<MailAccount> resultList = e.Result as List<MailAccount>;

                    // The server list is written to the database first, and the page then reloads
                    // from the database, so the view shows what was stored rather than the raw
                    // server result.
                    mAccountDao.StoreAccountListIntoDB(resultList);

                    ReloadAccountListFromDB();

                    MessageBox.Show("操作成功", "提示", MessageBoxButton.OK);
                });
            }
            else if (e.States == States.Failed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    ErrCode.ShowCommonErrMessage(e.ErrCode, "操作失败");
                });
            }
        }

        private MailAccount GetAccountFromList(string urs)
        {
            // Linear search by Urs; returns the first match, or null when the list is empty or no
            // account matches.
            if (mAccountList != null && mAccountList.Count > 0)
            {
                foreach (MailAccount account in mAccountList)
                {
                    if (account!=null && account.Urs == urs)
                    {
                        return account;
                    }
                }
            }

            return null;
        }

        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            // The menu's Tag is read as the Urs of its row and used to find the account.
            string urs = menu.Tag as string;

            ItemCollection collection = menu.Items;
            // The four items are expected in the order edit, delete, enable, disable; a menu with
            // fewer items is left unchanged.
            if (collection.Count < 4)
            {
                return;
            }
            MenuItem editMenuItem = collection.ElementAt(0) as MenuItem;
            MenuItem deleteMenuItem = collection.ElementAt(1) as MenuItem;
            MenuItem enableMenuItem = collection.ElementAt(2) as MenuItem;
            MenuItem disableMenuItem = collection.ElementAt(3) as MenuItem;

            MailAccount account = GetAccountFromList(urs);
            // For an Urs not in mAccountList, the visibilities are left as they are. The main
            // account gets edit only. An enabled secondary account gets edit and disable. A
            // disabled secondary account gets edit, delete and enable, so deletion is offered only
            // once an account is disabled.
            if (account != null)
            {
                if (account.bMain)
                {
                    editMenuItem.Visibility = Visibility.Visible;
                    deleteMenuItem.Visibility = Visibility.Collapsed;
                    enableMenuItem.Visibility = Visibility.Collapsed;
                    disableMenuItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (account.bEnable)
                    {
                        editMenuItem.Visibility = Visibility.Visible;
                        deleteMenuItem.Visibility = Visibility.Collapsed;
                        enableMenuItem.Visibility = Visibility.Collapsed;
                        disableMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        editMenuItem.Visibility = Visibility.Visible;
                        deleteMenuItem.Visibility = Visibility.Visible;
                        enableMenuItem.Visibility = Visibility.Visible;
                        disableMenuItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void AccountEditMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            string urs = menuItem.Tag as string;

            // Opens EditAccount for the tagged Urs without a mode parameter, whereas a list
            // selection adds mode=view.
            string strUrl = @"/MultiAccount/EditAccount.xaml?";
            strUrl += string.Format("urs={0}", urs);

            this.NavigationService.Navigate(new Uri(strUrl, UriKind.Relative));
        }
        private void AccountDeleteMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            string urs = menuItem.Tag as string;

            if (urs != null && urs.Length >= 0)
            {
                // This page makes no server call here: it removes the database record and rebuilds
                // the list.
                mAccountDao.DelAccountDB(urs);
                ReloadAccountListFromDB();
            }
        }
        private void AccountEnableMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            string urs = menuItem.Tag as string;

            if (urs != null && urs.Length >= 0)
            {
                MailAccount account = mAccountDao.GetAccountByUrs(urs);
                if (account != null)
                {
                    // With no stored password, the user is sent to CheckPassword first; otherwise
                    // the enable request goes straight to the server. An Urs missing from the
                    // database does nothing.
                    if (account.Password == null || account.Password.Length <= 0)
                    {
                        string strUrl = @"/MultiAccount/CheckPassword.xaml?";
                        strUrl += string.Format("urs={0}", urs);

                        this.NavigationService.Navigate(new Uri(strUrl, UriKind.Relative));
                    }
                    else
                    {
                        EnableAccount(urs);
                    }
                }
            }
        }
        private void AccountDisableMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            string urs = menuItem.Tag as string;

            if (urs != null && urs.Length >= 0)
            {
                DisableAccount(urs);
            }
        }

        private void LoadAppBar()
        {
            // 将页面的应用程序栏设置为系统托盘的可视元素。
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;

            //应用程序栏
            ApplicationBarIconButton addButton = new ApplicationBarIconButton();
            // The two buttons run AddAccountBtnClick and SyncAccountBtnClick;
            // AsynProcessingUIChange hides the bar during server operations.
            addButton.IconUri = new Uri("/Assets/db_add.png", UriKind.Relative);
            addButton.Text = "新增帐户";
            addButton.Click += new EventHandler(AddAccountBtnClick);
            this.ApplicationBar.Buttons.Add(addButton);

            ApplicationBarIconButton syncButton = new ApplicationBarIconButton();
            syncButton.IconUri = new Uri("/Assets/refresh.png", UriKind.Relative);
            syncButton.Text = "刷新同步";
            syncButton.Click += new EventHandler(SyncAccountBtnClick);
            this.ApplicationBar.Buttons.Add(syncButton);
        }

        private void AddAccountBtnClick(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/MultiAccount/AddAccount.xaml", UriKind.Relative));
        }

        private void SyncAccountBtnClick(object sender, EventArgs e)
        {
            SyncAccountListFromServer();
        }

        /// <summary>
        /// Paired with AsynProcessFinishUIChange. The progress bar's visibility also serves as the
        /// busy flag that UIBasePage_BackKeyPress checks.
        /// </summary>
        private void AsynProcessingUIChange()
        {
            tAccountList.IsEnabled = false;
            tProgressBar.Visibility = Visibility.Visible;
            this.ApplicationBar.IsVisible = false;
        }
        private void AsynProcessFinishUIChange()
        {
            tAccountList.IsEnabled = true;
            tProgressBar.Visibility = Visibility.Collapsed;
            this.ApplicationBar.IsVisible = true;
        }

        private void tAccountList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            AccountUIElem elem = listbox.SelectedItem as AccountUIElem;
            if (elem != null)
            {
                //转到账户详细页面
                string urs = elem.URS;
                string strUrl = @"/MultiAccount/EditAccount.xaml?";
                strUrl += string.Format("urs={0}", urs);
                // Adds mode=view, which the edit menu item does not pass.
                strUrl += "&mode=view";

                this.NavigationService.Navigate(new Uri(strUrl, UriKind.Relative));
            }
        }

        private void DisableAccount(string urs)
        {
            if (urs == null || urs.Length <= 0)
            {
                return;
            }

            AccountMgrService accountMgrService = AccountMgrService.GetAccountMgrService();
            if (accountMgrService != null)
            {
                AsynProcessingUIChange();

                // Disabling is requested on the server through DeleteMailAccount. Locally, the
                // record is only marked disabled once the result arrives.
                accountMgrService.OnDelAccount = new WellevioAccountMgrHandler(OnDisableAccountResult);
                accountMgrService.DeleteMailAccount(urs);
            }
        }

        private void OnDisableAccountResult(object sender, EventHandlersArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                //Hide Process
                AsynProcessFinishUIChange();
            });

            if (e.States == States.Success)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Result is read as the Urs to mark disabled in the database.
                    string urs = e.Result as string;

                    mAccountDao.DisableAccountDB(urs);

                    ReloadAccountListFromDB();
                    MessageBox.Show("操作成功", "提示", MessageBoxButton.OK);
                });
            }
            else if (e.States == States.Failed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    ErrCode.ShowCommonErrMessage(e.ErrCode, "操作失败");
                });
            }
        }

        private void EnableAccount(string urs)
        {
            if (urs == null || urs.Length <= 0)
            {
                return;
            }

            AccountMgrService accountMgrService = AccountMgrService.GetAccountMgrService();
            if (accountMgrService != null)
            {
                // The callback is set before the request starts, so the reply reaches this page.
                // The progress state is shown only if the account exists and the request was sent.
                accountMgrService.OnAddAccount = new WellevioAccountMgrHandler(OnEnableAccountResult);

                MailAccount account = mAccountDao.GetAccountByUrs(urs);
                if (account != null)
                {
                    accountMgrService.AddMailAccount(account);
                    AsynProcessingUIChange();
                }
            }
        }

        private void OnEnableAccountResult(object sender, EventHandlersArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                //Hide Process
                AsynProcessFinishUIChange();
            });

            if (e.States == States.Success)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    string urs = e.Result as string;

                    // Marks the account enabled in the database only after the server reported
                    // success.
                    mAccountDao.EnableAccountDB(urs);

                    ReloadAccountListFromDB();
                    MessageBox.Show("操作成功", "提示", MessageBoxButton.OK);
                });
            }
            else if (e.States == States.Failed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // For the enable request, ERR_GET_RESPONSE is reported with the
                    // ERR_NMMP_CODE_403 message instead.
                    if (e.ErrCode == ErrCode.ERR_GET_RESPONSE)
                    {
                        e.ErrCode = ErrCode.ERR_NMMP_CODE_403;
                    }
                    ErrCode.ShowCommonErrMessage(e.ErrCode, "操作失败");
                });
            }
        }


        /// <summary>
        /// Cancelling the back key keeps the user on the page until the pending server callback has
        /// restored the UI.
        /// </summary>
        private void UIBasePage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //帐户操作过程中不能后退
            if (tProgressBar.Visibility == Visibility.Visible)
            {
                MessageBox.Show("帐户操作中，请稍候", "提示", MessageBoxButton.OK);
                e.Cancel = true;
            }
        }
    }
}
