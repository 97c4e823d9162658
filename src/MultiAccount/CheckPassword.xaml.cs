/*
 * Re-enables an account that is missing its password. The account named by the urs query parameter
 * is loaded, the typed password is sent to the service as a new add request, and on success the
 * account is saved locally and marked enabled. While the request runs the application bar is
 * hidden, and the back key is refused.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Wellevio.Dao;
using Wellevio.MailService;

namespace Wellevio.MultiAccount
{
    /// <summary>
    /// 启用没有保存密码的帐户：询问密码，在服务器上重新创建，成功后保存密码并启用
    /// </summary>
    public partial class CheckPassword : UIBasePage
    {
        private AccountDao mAccountDao = new AccountDao();
        private MailAccount mAccount;

        public CheckPassword()
        {
            InitializeComponent();

            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBarIconButton okButton = new ApplicationBarIconButton();
            okButton.IconUri = new Uri("Assets/appbar.check.rest.png", UriKind.Relative);
            okButton.Text = "启用";
            okButton.Click += new EventHandler(OkBtnClick);
            ApplicationBar.Buttons.Add(okButton);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("urs"))
            {
                mAccount = mAccountDao.GetAccountByUrs(NavigationContext.QueryString["urs"]);
                // The label shows the address even when no stored account matches. The OK button
                // then reports a missing password, because mAccount is null.
                tUrsLabel.Text = NavigationContext.QueryString["urs"];
            }
            base.OnNavigatedTo(e);
        }

        private void OkBtnClick(object sender, EventArgs e)
        {
            if (mAccount == null || tPasswdEdit.Password.Length <= 0)
            {
                MessageBox.Show("请输入密码.", "提示", MessageBoxButton.OK);
                return;
            }

            AccountMgrService accountMgrService = AccountMgrService.GetAccountMgrService();
            if (accountMgrService != null)
            {
                // The password is written into mAccount before the request. After a failure the
                // typed value stays in memory but is not saved.
                mAccount.Password = tPasswdEdit.Password;
                tProgressBar.Visibility = Visibility.Visible;
                ApplicationBar.IsVisible = false;
                accountMgrService.OnAddAccount = new WellevioAccountMgrHandler(OnEnableAccountResult);
                accountMgrService.AddMailAccount(mAccount);
            }
        }

        private void OnEnableAccountResult(object sender, EventHandlersArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                tProgressBar.Visibility = Visibility.Collapsed;
                ApplicationBar.IsVisible = true;

                if (e.States == States.Success)
                {
                    // The order matters. SaveAccountDB rewrites the row with mAccount's current
                    // bEnable value, and EnableAccountDB then sets the flag. Reversing the two
                    // would overwrite the enabled flag with the stored one.
                    mAccountDao.SaveAccountDB(mAccount);
                    // The account to enable is named by the result string. A null result makes
                    // SetAccountEnable return false and leaves the flag unchanged.
                    mAccountDao.EnableAccountDB(e.Result as string);
                    MessageBox.Show("操作成功", "提示", MessageBoxButton.OK);
                    NavigationService.GoBack();
                }
                else if (e.States == States.Failed)
                {
                    // A failure to get a response is shown with the same message as
                    // ERR_NMMP_CODE_403.
                    ErrCode.ShowCommonErrMessage(e.ErrCode == ErrCode.ERR_GET_RESPONSE ? ErrCode.ERR_NMMP_CODE_403 : e.ErrCode, "操作失败");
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
