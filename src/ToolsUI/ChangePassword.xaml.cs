/*
 * Changes the main account's password on the server. The old password must be non-empty and the
 * new one must be 1 to 128 characters and match the confirmation before a request is sent. While
 * the request runs, the progress bar is shown, the application bar is hidden and the back key is
 * refused. The result is handled on the dispatcher. On success the saved password is updated only
 * when the remember-password option is 1, and the page goes back. On failure a shared error
 * message is shown.
 */
using System;
using System.Windows;
using Microsoft.Phone.Shell;
using Wellevio.MailService;
using Wellevio.XMLDB;

namespace Wellevio.ToolsUI
{
    /// <summary>
    /// 修改主帐户密码
    /// </summary>
    public partial class ChangePassword : UIBasePage
    {
        public ChangePassword()
        {
            InitializeComponent();

            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBarIconButton okButton = new ApplicationBarIconButton();
            okButton.IconUri = new Uri("Assets/appbar.check.rest.png", UriKind.Relative);
            okButton.Text = "确定";
            okButton.Click += new EventHandler(OkBtnClick);
            ApplicationBar.Buttons.Add(okButton);
        }

        private void OkBtnClick(object sender, EventArgs e)
        {
            string szNew = tNewPasswdEdit.Password;
            // Only the new password is length-checked. For example, a 129-character new password
            // is rejected here, while any non-empty old password is accepted and left to the
            // server to verify.
            if (tOldPasswdEdit.Password.Length <= 0 || szNew.Length <= 0 || szNew.Length > 128)
            {
                MessageBox.Show("请正确输入1-128位字符密码.", "提示", MessageBoxButton.OK);
                return;
            }
            if (szNew != tConfirmEdit.Password)
            {
                MessageBox.Show("两次输入的新密码不一致.", "提示", MessageBoxButton.OK);
                return;
            }

            AccountMgrService accountMgrService = AccountMgrService.GetAccountMgrService();
            // If no service is available the click does nothing and the page stays editable.
            if (accountMgrService != null)
            {
                tProgressBar.Visibility = Visibility.Visible;
                ApplicationBar.IsVisible = false;
                accountMgrService.OnChangePasswd = new WellevioAccountMgrHandler(OnChangePasswdResult);
                accountMgrService.ChangeMainAccountPasswd(tOldPasswdEdit.Password, szNew);
            }
        }

        private void OnChangePasswdResult(object sender, EventHandlersArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                tProgressBar.Visibility = Visibility.Collapsed;
                ApplicationBar.IsVisible = true;

                if (e.States == States.Success)
                {
                    SysConfig xmlCfg = (Application.Current as App).mXmlCfg;
                    // The saved password is overwritten only when GetRemPasswdOption returns 1, so
                    // a later ReLogin uses the new password only in that case.
                    if (xmlCfg.GetRemPasswdOption() == 1)
                    {
                        // The value is read from the box when the result arrives, which is the one
                        // sent because the application bar stays hidden until then.
                        xmlCfg.SetPassword(tNewPasswdEdit.Password);
                    }
                    MessageBox.Show("密码修改成功", "提示", MessageBoxButton.OK);
                    NavigationService.GoBack();
                }
                else if (e.States == States.Failed)
                {
                    ErrCode.ShowCommonErrMessage(e.ErrCode, "密码修改失败");
                }
            });
        }

        private void UIBasePage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //操作过程中不能后退
            if (tProgressBar.Visibility == Visibility.Visible)
            {
                MessageBox.Show("正在修改密码，请稍候", "提示", MessageBoxButton.OK);
                e.Cancel = true;
            }
        }
    }
}
