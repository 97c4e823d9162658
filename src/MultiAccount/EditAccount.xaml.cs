/*
 * Shows an account and lets it be edited, with mode=view opening it read-only behind an Edit
 * button. Alias, signature and the attach-signature flag are kept only locally. For the main
 * account or a disabled account, the password and POP settings are saved locally at once. For an
 * enabled collection account, the password and POP settings are first sent to the server as an
 * update, and mAccount takes them only after success. Every save ends in OnSaved, which writes the
 * whole account through AccountDao.SaveAccountDB and goes back.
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
    /// 查看（mode=view）或编辑帐户：启用的代收帐户在服务器上更新，其余只存本地
    /// </summary>
    public partial class EditAccount : UIBasePage
    {
        private AccountDao mAccountDao = new AccountDao();
        private MailAccount mAccount;

        public EditAccount()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("urs"))
            {
                // A missing urs, or an unknown address, leaves mAccount null. The fields stay
                // empty and SetEditMode hides the application bar.
                mAccount = mAccountDao.GetAccountByUrs(NavigationContext.QueryString["urs"]);
            }
            if (mAccount != null)
            {
                tUrsLabel.Text = mAccount.Urs;
                tAliasEdit.Text = mAccount.Alias;
                tPasswdEdit.Password = mAccount.Password;
                tServerEdit.Text = mAccount.Pop3Server;
                tPortEdit.Text = mAccount.Pop3Port;
                tSignatureEdit.Text = mAccount.Signature;
                tAttachSignCheck.IsChecked = mAccount.bAttachSign;
                // POP server fields are hidden for the main account, which has no collection
                // settings.
                tPopPanel.Visibility = mAccount.bMain ? Visibility.Collapsed : Visibility.Visible;
            }
            bool view = NavigationContext.QueryString.ContainsKey("mode") && NavigationContext.QueryString["mode"] == "view";
            // Editing starts at once unless view mode was requested, and never without an account.
            SetEditMode(!view && mAccount != null);
            base.OnNavigatedTo(e);
        }

        private void SetEditMode(bool edit)
        {
            tAliasEdit.IsEnabled = edit;
            tPasswdEdit.IsEnabled = edit;
            tServerEdit.IsEnabled = edit;
            tPortEdit.IsEnabled = edit;
            tSignatureEdit.IsEnabled = edit;
            tAttachSignCheck.IsEnabled = edit;

            // A new application bar is built on each call, so switching from view to edit replaces
            // the Edit button with Save rather than adding a second button.
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = mAccount != null;
            ApplicationBarIconButton button = new ApplicationBarIconButton();
            if (edit)
            {
                button.IconUri = new Uri("Assets/appbar.save.rest.png", UriKind.Relative);
                button.Text = "保存";
                button.Click += new EventHandler(SaveBtnClick);
            }
            else
            {
                button.IconUri = new Uri("Assets/appbar.edit.rest.png", UriKind.Relative);
                button.Text = "编辑";
                button.Click += new EventHandler(EditBtnClick);
            }
            ApplicationBar.Buttons.Add(button);
        }

        private void EditBtnClick(object sender, EventArgs e)
        {
            SetEditMode(true);
        }

        private void SaveBtnClick(object sender, EventArgs e)
        {
            // These local-only fields change in mAccount before the server call. After a failed
            // update they stay changed in memory but are not saved.
            mAccount.Alias = tAliasEdit.Text.Trim();
            mAccount.Signature = tSignatureEdit.Text;
            mAccount.bAttachSign = tAttachSignCheck.IsChecked == true;
            if (mAccount.bMain || !mAccount.bEnable)
            {
                mAccount.Password = tPasswdEdit.Password;
                mAccount.Pop3Server = tServerEdit.Text.Trim();
                mAccount.Pop3Port = tPortEdit.Text.Trim();
                OnSaved();
                return;
            }

            AccountMgrService accountMgrService = AccountMgrService.GetAccountMgrService();
            if (accountMgrService != null)
            {
                // The update request carries only the address and the server-side fields, as a
                // separate object so that mAccount is untouched until success.
                MailAccount account = new MailAccount();
                account.Urs = mAccount.Urs;
                account.Password = tPasswdEdit.Password;
                account.Pop3Server = tServerEdit.Text.Trim();
                account.Pop3Port = tPortEdit.Text.Trim();

                tProgressBar.Visibility = Visibility.Visible;
                ApplicationBar.IsVisible = false;
                accountMgrService.OnUpdateAccount = new WellevioAccountMgrHandler(OnUpdateAccountResult);
                accountMgrService.UpdateMailAccount(account);
            }
        }

        private void OnUpdateAccountResult(object sender, EventHandlersArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                tProgressBar.Visibility = Visibility.Collapsed;
                ApplicationBar.IsVisible = true;

                if (e.States == States.Success)
                {
                    // The new values are read from the controls again when the result arrives, so
                    // the edits made before the request are the ones stored.
                    mAccount.Password = tPasswdEdit.Password;
                    mAccount.Pop3Server = tServerEdit.Text.Trim();
                    mAccount.Pop3Port = tPortEdit.Text.Trim();
                    OnSaved();
                }
                else if (e.States == States.Failed)
                {
                    ErrCode.ShowCommonErrMessage(e.ErrCode, "操作失败");
                }
            });
        }

        private void OnSaved()
        {
            // SaveAccountDB replaces the row with the same address, keeping the account's position
            // in the stored list.
            mAccountDao.SaveAccountDB(mAccount);
            MessageBox.Show("操作成功", "提示", MessageBoxButton.OK);
            NavigationService.GoBack();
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
