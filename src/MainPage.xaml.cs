/*
 * Drives the login page. On navigation it fills the account and password boxes from the stored
 * SysConfig. On the first navigation after construction, it starts a login by itself when both
 * auto-login and remember-password are 1. The single login button runs a small state machine over
 * iLoginUiStatus: in UI_Init it validates the input and starts AuthLoginService, and in
 * UI_Logining it asks the service to cancel. The service answers through Mail_Open and
 * Mail_LoginCancel, which queue all UI work on the page dispatcher. Success saves the account and
 * session state and moves to the mail UI, and success, failure and cancel each return the page to
 * UI_Init.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Wellevio.XMLDB;

namespace Wellevio
{
    public partial class MainPage : UIBasePage
    {
        /// <summary>
        /// Static, but each constructor sets it to true and the first OnNavigatedTo clears it. So
        /// auto-login is tried once per new page instance, not when navigating back to the same
        /// instance.
        /// </summary>
        private static bool bFirstLoad;

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            MainPage.bFirstLoad = true;
            iUiStatus = iLoginUiStatus.UI_Init;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The boxes are refilled from config on every navigation, before the auto-login check
            // relies on them.
            LoadContentFromXML();

            // Each navigation replaces the service and resets the state; Button_Click then
            // attaches its handlers to this new instance.
            LoginService = new MailService.AuthLoginService();
            iUiStatus = iLoginUiStatus.UI_Init;

            if (MainPage.bFirstLoad) {
                SysConfig xmlCfg = (Application.Current as App).mXmlCfg;
                // A missing config returns before bFirstLoad is cleared, so the next navigation
                // checks auto-login again.
                if (xmlCfg == null) { return; }
                if (xmlCfg.GetAutoLoginOption() == 1) {
                    int iRemPasswdOption = xmlCfg.GetRemPasswdOption();
                    if (iRemPasswdOption == 1) {
                        // Acts like a tap on the button, so it goes through the same validation,
                        // using the password LoadContentFromXML just filled in.
                        Button_Click(null, null);
                    }
                }
            }

            MainPage.bFirstLoad = false;
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/RegBind/RegChooseModeStep.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The typed account must equal the last-used one: the phone number when the last login
        /// type is 0, otherwise the bound email. A bound email must also exist, and the typed
        /// password must equal the saved one. If either box is null, the checks are skipped and
        /// true is returned.
        /// </summary>
        private bool CheckOfflineLoginCondition()
        {
            SysConfig xmlCfg = (Application.Current as App).mXmlCfg;

            int iLastLoginType = xmlCfg.GetLastLoginType();
            if ((tboxUser != null) && (tboxPasswd != null)) {
                string szUser = tboxUser.Text;
                string szPasswd = tboxPasswd.Password;

                string szLastLoginUser = String.Empty;
                if (iLastLoginType == 0) {
                    szLastLoginUser = xmlCfg.GetPhoneNum();
                }
                else {
                    szLastLoginUser = xmlCfg.GetBindedEmail();
                }

                string szSavedPasswd = xmlCfg.GetPassword();
                string szBindedEmail = xmlCfg.GetBindedEmail();

                // Fails when the account differs from the last one or no email is bound, with a
                // message that offline mode is not available on an account's first login.
                if ((!szLastLoginUser.Equals(szUser)) || (szBindedEmail.Length <= 0)) {
                    MessageBox.Show("账号第一次登陆无法使用离线模式.", "提示", MessageBoxButton.OK);
                    return false;
                }

                if (!szPasswd.Equals(szSavedPasswd)) {
                    MessageBox.Show("请正确输入1-128位字符登录密码.", "提示", MessageBoxButton.OK);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The account must be a valid mobile number or a valid email address. The password only
        /// has to be non-empty after trimming, though the untrimmed text is what gets sent. A
        /// missing control fails without a message.
        /// </summary>
        private bool CheckLoginCondition()
        {
            if (tboxUser != null) {
                String szInputedUser = tboxUser.Text;
                if ((Utility.IsValidMobileNum(szInputedUser) == false) &&
                     (Utility.IsValidEmailAddress(szInputedUser) == false)) {
                    MessageBox.Show("当前输入的登录帐号不合法，请检查您的输入.", "提示", MessageBoxButton.OK);
                    return false;
                }
            }
            else {
                return false;
            }

            if (tboxPasswd != null) {
                string szPasswd = tboxPasswd.Password.Trim();
                if ((szPasswd.Length <= 0)) {
                    MessageBox.Show("请正确输入1-128位字符密码.", "提示", MessageBoxButton.OK);
                    return false;
                }
            }
            else {
                return false;
            }

            return true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (iUiStatus == iLoginUiStatus.UI_Init) {
                // 登录前，先检查该邮箱账号是否填写正确
                if (CheckLoginCondition() == false) {
                    return;
                }

                // Handlers are attached before IAuthLogin is called, so any reply from that call
                // finds them in place.
                LoginService.OnCancelOp = Mail_LoginCancel;
                LoginService.OnAuthLogin = Mail_Open;

                LoginService.IAuthLogin(this.tboxUser.Text, this.tboxPasswd.Password);
                // The page enters UI_Logining once the call is issued, and the button becomes a
                // cancel button.
                OnUILoginingStatus();
            }
            else if (iUiStatus == iLoginUiStatus.UI_Logining) {
                // Cancel is only requested here. In UI_Canceling the button is disabled and
                // Button_Click ignores taps until a callback runs OnUIInitStatus.
                LoginService.Canceled = true;
                LoginProgressBar.BarLabel = "正在取消...";
                iUiStatus = iLoginUiStatus.UI_Canceling;
                tLoginBtn.IsEnabled = false;
            }
        }

        public enum iLoginUiStatus
        {
            UI_Init, UI_Logining, UI_Canceling,
        }

        public MailService.AuthLoginService LoginService;
        /// <summary>
        /// Changed only by the constructor, OnNavigatedTo, Button_Click, OnUIInitStatus and
        /// OnUILoginingStatus.
        /// </summary>
        iLoginUiStatus iUiStatus;

        /// <summary>
        /// Back to idle: clears the service's Canceled flag so it does not carry into the next
        /// attempt, hides the progress bar and re-enables the inputs.
        /// </summary>
        void OnUIInitStatus()
        {
            LoginService.Canceled = false;

            this.LoginProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            iUiStatus = iLoginUiStatus.UI_Init;
            tLoginBtn.Content = "登录";
            tLoginBtn.IsEnabled = true;

            OnLoginBackUiChanged();
        }

        void OnUILoginingStatus()
        {
            this.LoginProgressBar.Visibility = System.Windows.Visibility.Visible;
            this.LoginProgressBar.BarLabel = "正在登陆......";
            iUiStatus = iLoginUiStatus.UI_Logining;
            tLoginBtn.Content = "取消";
            tLoginBtn.IsEnabled = true;

            OnLoginingUiChanged();
        }

        /// <summary>
        /// Success queues, in this order: saving the typed account to config; copying the session
        /// fields from Utility.WellevioState into a WellevioStates record for TombstoneStates; then
        /// navigating to the mail UI. Failure queues an error message built from e.ErrCode. Both
        /// then queue the reset to UI_Init; any other state changes nothing.
        /// </summary>
        void Mail_Open(Object send, MailService.EventHandlersArgs e)
        {
            if (e.States == States.Success) {
                this.Dispatcher.BeginInvoke(() =>
                {
                    SaveContentToXML();
                });

                // 保存WellevioStates
                this.Dispatcher.BeginInvoke(() =>
                {
                    WellevioStates wellevioState = new WellevioStates();
                    wellevioState.BindingMail = Utility.WellevioState.BindingMail;
                    wellevioState.JsessionId = Utility.WellevioState.JsessionId;
                    wellevioState.Id = Utility.WellevioState.Id;
                    wellevioState.ServerIP = Utility.WellevioState.ServerIP;

                    TombstoneStates.SaveWellevioStates(wellevioState);

                    this.NavigationService.Navigate(new Uri("/MailUI/MailMainUI.xaml", UriKind.Relative));
                });
            }
            else if (e.States == States.Failed) {
                this.Dispatcher.BeginInvoke(() =>
                {
                    ErrCode.ShowCommonErrMessage(e.ErrCode, "登录失败");
                });
            }

            if ((e.States == States.Success) || (e.States == States.Failed)) {
                this.Dispatcher.BeginInvoke(() =>
                {
                    OnUIInitStatus();
                });
            }
        }

        /// <summary>
        /// The reset is queued for every callback here, whatever e.States is; the message is shown
        /// only for Canceled.
        /// </summary>
        void Mail_LoginCancel(Object send, MailService.EventHandlersArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                OnUIInitStatus();
            });

            if (e.States == States.Canceled) {
                this.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("登陆已被取消！", "提示", MessageBoxButton.OK);
                });
            }
        }

        /// <summary>
        /// Locks the account box, password box and the three link buttons while a login runs;
        /// OnLoginBackUiChanged unlocks exactly the same set.
        /// </summary>
        void OnLoginingUiChanged()
        {
            tboxUser.IsEnabled = false;
            tboxPasswd.IsEnabled = false;
            tGetPwLinkBtn.IsEnabled = false;
            tHelpLinkBtn.IsEnabled = false;
            tRegLinkBtn.IsEnabled = false;
        }

        void OnLoginBackUiChanged()
        {
            tboxUser.IsEnabled = true;
            tboxPasswd.IsEnabled = true;
            tGetPwLinkBtn.IsEnabled = true;
            tHelpLinkBtn.IsEnabled = true;
            tRegLinkBtn.IsEnabled = true;
        }

        /// <summary>
        /// Leaving the page puts it back in UI_Init, which also clears the service's Canceled flag.
        /// </summary>
        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            OnUIInitStatus();
        }

        /// <summary>
        /// A last login type of 0 shows the stored phone number in the account box, and any other
        /// value shows the bound email. The password is filled in only when remember-password is 1.
        /// </summary>
        private void LoadContentFromXML()
        {
            SysConfig xmlCfg = (Application.Current as App).mXmlCfg;
            if (xmlCfg == null) { return; }

            int iLastLoginType = xmlCfg.GetLastLoginType();
            if (tboxUser != null) {
                if (iLastLoginType == 0) {
                    tboxUser.Text = xmlCfg.GetPhoneNum();
                }
                else {
                    tboxUser.Text = xmlCfg.GetBindedEmail();
                }
            }

            if (tboxPasswd != null) {
                int iRemPasswdOption = xmlCfg.GetRemPasswdOption();
                if (iRemPasswdOption == 1) {
                    tboxPasswd.Password = xmlCfg.GetPassword();
                }
            }

            String szBindedEmail = xmlCfg.GetBindedEmail();
        }

        /// <summary>
        /// Mirror of LoadContentFromXML: a valid mobile number is saved as the phone with type 0,
        /// and anything else as the bound email with type 1. Any exception, such as from a missing
        /// config, ends the save quietly.
        /// </summary>
        private void SaveContentToXML()
        {
            try {
                SysConfig xmlCfg = (Application.Current as App).mXmlCfg;

                if (tboxUser != null) {
                    string szUser = tboxUser.Text;
                    if (Utility.IsValidMobileNum(szUser)) {
                        xmlCfg.SetPhoneNum(szUser);
                        xmlCfg.SetLastLoginType(0);
                    }
                    else {
                        xmlCfg.SetBindedEmail(szUser);
                        xmlCfg.SetLastLoginType(1);
                    }
                }

                int iRemPasswdOption = xmlCfg.GetRemPasswdOption();
                if ((tboxPasswd != null) && (iRemPasswdOption == 1)) {
                    xmlCfg.SetPassword(tboxPasswd.Password);
                }
            }
            catch (Exception) {
                return;
            }
        }

        private void tGetPwLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/ToolsUI/FindBackPasswd.xaml", UriKind.Relative));
        }

        private void tHelpLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/ToolsUI/UserHelp.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Shows the account hint in green while the box has focus.
        /// </summary>
        private void tboxUser_GotFocus(object sender, RoutedEventArgs e)
        {
            tAccountHint.Text = "如果为网易免费邮用户，请输入您已绑定成功的邮箱帐户或手机号码，如果为企业邮用户，请输入您的企业邮帐户。";
            tAccountHint.Foreground = new SolidColorBrush(Colors.Green);
            tAccountHint.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Invalid input turns the hint red and leaves it visible, while valid input hides it.
        /// </summary>
        private void tboxUser_LostFocus(object sender, RoutedEventArgs e)
        {
            String szInputMailAddr = tboxUser.Text;
            if ((Utility.IsValidMobileNum(szInputMailAddr) == false) &&
                 (Utility.IsValidEmailAddress(szInputMailAddr) == false)) {
                tAccountHint.Text = "当前输入的登录帐号不合法，请检查您的输入";
                tAccountHint.Foreground = new SolidColorBrush(Colors.Red);
            }
            else {
                tAccountHint.Visibility = Visibility.Collapsed;
            }
        }

        private void tboxPasswd_GotFocus(object sender, RoutedEventArgs e)
        {
            tPasswdHint.Text = "请输入1-128位字符登录密码";
            tPasswdHint.Foreground = new SolidColorBrush(Colors.Green);
            tPasswdHint.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Here the password must be 1 to 128 characters after trimming, a tighter rule than the
        /// non-empty test in CheckLoginCondition.
        /// </summary>
        private void tboxPasswd_LostFocus(object sender, RoutedEventArgs e)
        {
            string szInputPasswd = tboxPasswd.Password.Trim();
            if (szInputPasswd.Length > 0 && szInputPasswd.Length <= 128) {
                tPasswdHint.Visibility = Visibility.Collapsed;
            }
            else {
                tPasswdHint.Text = "当前输入的登录密码不合法，请检查您的输入";
                tPasswdHint.Foreground = new SolidColorBrush(Colors.Red);
            }
        }
    }
}
