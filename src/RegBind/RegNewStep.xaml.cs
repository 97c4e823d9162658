/*
 * Registration step that takes a phone number and code from the previous page, collects a mail
 * address and a password entered twice, and asks the register service to register and bind that
 * mailbox. The page moves through three states held in iUiStatus: UI_Init allows a new request,
 * UI_Binding marks a request in flight, and UI_Canceling marks a requested cancel.
 * ForwardBtn_Click checks the input, hooks the service callbacks and starts the request. The
 * callbacks run their UI work through the dispatcher and bring the page back to UI_Init, either
 * after navigating to the main page or after showing an error or cancel message.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Wellevio.MailService;

using Microsoft.Phone.Shell;

using System.Windows.Threading;

namespace Wellevio
{
    public partial class RegNewStep : UIBasePage
    {
        /// <summary>
        /// Created once in the Loaded handler and then kept. ForwardBtn_Click, the cancel button
        /// and OnUIInitStatus all reach the service through this field, so they rely on Loaded
        /// having run first.
        /// </summary>
        private MailService.RegisterService RegBindService;
        /// <summary>
        /// Phone number and code read from the query string in OnNavigatedTo. They are passed
        /// unchanged to the register-and-bind call.
        /// </summary>
        private string mszPhone;
        private string mszCode;

        /// <summary>
        /// Current page state. It decides whether the forward button starts a request or only shows
        /// a wait prompt, and whether the cancel button does anything.
        /// </summary>
        private iBindUIStatus iUiStatus;


        public RegNewStep()
        {
            InitializeComponent();
            
            LoadAppBar();

            iUiStatus = iBindUIStatus.UI_Init;
        }

        /// <summary>
        /// Builds the application bar in code with a back button and a register button. Each one
        /// forwards to the same handler as the matching on-page button, passing null sender and
        /// args, which those handlers do not read.
        /// </summary>
        private void LoadAppBar()
        {
            ApplicationBar = new Microsoft.Phone.Shell.ApplicationBar();
            ApplicationBar.IsVisible = true;

            ApplicationBarIconButton appBarGoBackButton = new ApplicationBarIconButton();
            appBarGoBackButton.IconUri = new Uri("Assets/appbar.back.rest.png", UriKind.Relative);
            appBarGoBackButton.Text = "上一步";
            appBarGoBackButton.Click += new EventHandler(GoBackBarBtn_Click);
            ApplicationBar.Buttons.Add(appBarGoBackButton);

            ApplicationBarIconButton appBarGoForwardButton = new ApplicationBarIconButton();
            appBarGoForwardButton.IconUri = new Uri("Assets/appbar.next.rest.png", UriKind.Relative);
            appBarGoForwardButton.Text = "注册";
            appBarGoForwardButton.Click += new EventHandler(GoForwardBarBtn_Click);
            ApplicationBar.Buttons.Add(appBarGoForwardButton);
        }


        private void GoBackBarBtn_Click(object sender, EventArgs e)
        {
            BackBtn_Click(null, null);
        }

        private void GoForwardBarBtn_Click(object sender, EventArgs e)
        {
            ForwardBtn_Click(null, null);
        }
       
        /// <summary>
        /// When a key is absent the field keeps its earlier value, so navigating back to this page
        /// keeps the phone and code from the first visit.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            IDictionary<string, string> dictionary = this.NavigationContext.QueryString;
            if (dictionary.ContainsKey("phone"))
            {
                mszPhone = dictionary["phone"];
            }

            if (dictionary.ContainsKey("code"))
            {
                mszCode = dictionary["code"];
            }

            base.OnNavigatedTo(e);
        }


        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Returns false when any of the three input controls is missing. Otherwise it checks mail,
        /// password and confirmation for empty text in that order, showing a prompt and stopping at
        /// the first failure. It then requires the two passwords to match with an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        private bool CheckUserRegInfoValid()
        {
            if ((tMailEdit != null) && (tPasswdEdit != null) && (tConfirmEdit != null))
            {
                string szMailAddr = tMailEdit.Text;
                string szPaswd = tPasswdEdit.Password;
                string szConfirm = tConfirmEdit.Password;

                //check
                if (szMailAddr.Length <= 0)
                {
                    MessageBox.Show("请输入要注册的邮箱地址.", "提示", MessageBoxButton.OK);
                    return false;
                }

                if (szPaswd.Length <= 0)
                {
                    MessageBox.Show("请输入6-16位字符密码.", "提示", MessageBoxButton.OK);
                    return false;
                }

                if (szConfirm.Length <= 0)
                {
                    MessageBox.Show("请输入6-16位字符确认密码.", "提示", MessageBoxButton.OK);
                    return false;
                }

                //must same
                if (!szPaswd.Equals(szConfirm))
                {
                    MessageBox.Show("您输入的密码与确认密码不一致.", "提示", MessageBoxButton.OK);
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a request only from UI_Init. In the busy states it only tells the user to wait,
        /// so repeated taps cannot start a second request.
        /// </summary>
        private void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            if (iUiStatus == iBindUIStatus.UI_Init)
            {
                if (CheckUserRegInfoValid())
                {
                    string szMailAddr = tMailEdit.Text;
                    string szPaswd = tPasswdEdit.Password;

                    //normal reg and bind
                    RegBindService.OnRegBindAccount = new WellevioRegBindHandler(OnRegAndBindResult);
                    RegBindService.OnRegCancel = new WellevioCancelHandler(OnRegBindCancelResult);
                    RegBindService.RegBindMailAccount(mszPhone, mszCode, szMailAddr, szPaswd, 1);
                    // The UI switches to the busy state as soon as the call returns. The outcome
                    // arrives later through OnRegAndBindResult or OnRegBindCancelResult.
                    OnUIBindingStatus();
                }
            }
            else
            {
                if (iUiStatus == iBindUIStatus.UI_Binding)
                {
                    MessageBox.Show("正在注册绑定，请稍候.", "提示", MessageBoxButton.OK);
                }
                else if(iUiStatus == iBindUIStatus.UI_Canceling)
                {
                    MessageBox.Show("正在取消，请稍候.", "提示", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Acts only while a request is in flight. It sets the service's Canceled flag and waits in
        /// UI_Canceling; the page returns to UI_Init only when the cancel callback fires.
        /// </summary>
        private void tCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (iUiStatus == iBindUIStatus.UI_Binding)
            {
                RegBindService.Canceled = true;
                tBindProgressBar.BarLabel = "正在取消......";
                iUiStatus = iBindUIStatus.UI_Canceling;
            }
        }

        /// <summary>
        /// Moves its work onto the UI thread before touching controls. The inner BeginInvoke queues
        /// the message box behind the reset, so the inputs are already re-enabled when the prompt
        /// appears.
        /// </summary>
        private void OnRegBindCancelResult(object sender, EventHandlersArgs e)
        {
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                OnUIInitStatus();
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show("注册并绑定邮箱已被取消！", "提示", MessageBoxButton.OK));
            });
        }

        /// <summary>
        /// Success navigates to the main page and Failed shows an error; both then queue a reset to
        /// UI_Init. Any other state leaves the page as it is.
        /// </summary>
        private void OnRegAndBindResult(object sender, EventHandlersArgs e)
        {
            if (e.States == States.Success)
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                });
            }
            else if (e.States == States.Failed)
            {
                // The service error code is offset by ERR_REG_CODE before it is shown; for
                // example, a returned code of 3 is shown as ERR_REG_CODE + 3.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => ErrCode.ShowCommonErrMessage(e.ErrCode + ErrCode.ERR_REG_CODE, "绑定失败"));
            }
            if ((e.States == States.Success) || (e.States == States.Failed))
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => OnUIInitStatus());
            }
        }


        private void OnBindingUIChanged()
        {
            tMailEdit.IsEnabled = false;
            tPasswdEdit.IsEnabled = false;
            tConfirmEdit.IsEnabled = false;
        }

        private void OnBindBackUIChanged()
        {
            tMailEdit.IsEnabled = true;
            tPasswdEdit.IsEnabled = true;
            tConfirmEdit.IsEnabled = true;
        }

        /// <summary>
        /// Clears the Canceled flag so the next request does not start out cancelled. It then hides
        /// the progress bar and cancel button and re-enables the inputs.
        /// </summary>
        private void OnUIInitStatus()
        {
            RegBindService.Canceled = false;
            iUiStatus = iBindUIStatus.UI_Init;
            tBindProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            tCancelBtn.Visibility = System.Windows.Visibility.Collapsed;
            OnBindBackUIChanged();
        }

        /// <summary>
        /// Disables the inputs so the values that were sent cannot be edited while the request
        /// runs.
        /// </summary>
        private void OnUIBindingStatus()
        {
            iUiStatus = iBindUIStatus.UI_Binding;
            tBindProgressBar.Visibility = System.Windows.Visibility.Visible;
            tBindProgressBar.BarLabel = "正在注册绑定......";
            tCancelBtn.Visibility = System.Windows.Visibility.Visible;
            OnBindingUIChanged();
        }

        /// <summary>
        /// Resets the state on every load but creates the service only once, so the same instance
        /// is kept if the page loads again.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            iUiStatus = iBindUIStatus.UI_Init;
            if (RegBindService == null)
            {
                RegBindService = new MailService.RegisterService();
            }
        }
        
        
        
        
    }
}
