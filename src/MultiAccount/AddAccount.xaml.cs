/*
 * Adds a POP collection account. The address, password and server are checked, then the entries
 * are sent to the account service with the progress bar shown and the application bar hidden. When
 * the service answers, the UI is restored on the dispatcher. On success the same account object is
 * saved locally through AccountDao.SaveAccountDB and the page closes. The back key is refused
 * while the request is pending.
 */
using System;
using System.Windows;
using Microsoft.Phone.Shell;
using Wellevio.Dao;
using Wellevio.MailService;

namespace Wellevio.MultiAccount
{
    /// <summary>
    /// 新增代收帐户：在服务器上创建，成功后存入本地帐户列表
    /// </summary>
    public partial class AddAccount : UIBasePage
    {
        private MailAccount mAccount;

        public AddAccount()
        {
            InitializeComponent();

            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBarIconButton saveButton = new ApplicationBarIconButton();
            saveButton.IconUri = new Uri("Assets/appbar.save.rest.png", UriKind.Relative);
            saveButton.Text = "保存";
            saveButton.Click += new EventHandler(SaveBtnClick);
            ApplicationBar.Buttons.Add(saveButton);
        }

        private void SaveBtnClick(object sender, EventArgs e)
        {
            if (!Utility.IsValidEmailAddress(tUrsEdit.Text.Trim()))
            {
                MessageBox.Show("请输入正确的邮箱地址.", "提示", MessageBoxButton.OK);
                return;
            }
            // The port is not checked and may be saved as an empty string.
            if (tPasswdEdit.Password.Length <= 0 || tServerEdit.Text.Trim().Length <= 0)
            {
                MessageBox.Show("请输入密码和POP3服务器.", "提示", MessageBoxButton.OK);
                return;
            }

            AccountMgrService accountMgrService = AccountMgrService.GetAccountMgrService();
            // If no service is available the click does nothing visible.
            if (accountMgrService != null)
            {
                mAccount = new MailAccount();
                mAccount.Urs = tUrsEdit.Text.Trim();
                mAccount.Password = tPasswdEdit.Password;
                mAccount.Pop3Server = tServerEdit.Text.Trim();
                mAccount.Pop3Port = tPortEdit.Text.Trim();
                mAccount.Alias = tAliasEdit.Text.Trim();

                tProgressBar.Visibility = Visibility.Visible;
                ApplicationBar.IsVisible = false;
                // The handler is reassigned on every save, so it is the only add-result listener
                // the service holds for this page.
                accountMgrService.OnAddAccount = new WellevioAccountMgrHandler(OnAddAccountResult);
                accountMgrService.AddMailAccount(mAccount);
            }
        }

        private void OnAddAccountResult(object sender, EventHandlersArgs e)
        {
            // The work is posted to the dispatcher because the controls and MessageBox must be
            // touched on the UI thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                tProgressBar.Visibility = Visibility.Collapsed;
                ApplicationBar.IsVisible = true;

                if (e.States == States.Success)
                {
                    // SaveAccountDB replaces a stored account with the same address or appends a
                    // new one.
                    new AccountDao().SaveAccountDB(mAccount);
                    MessageBox.Show("操作成功", "提示", MessageBoxButton.OK);
                    NavigationService.GoBack();
                }
                else if (e.States == States.Failed)
                {
                    ErrCode.ShowCommonErrMessage(e.ErrCode, "操作失败");
                }
            });
        }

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
