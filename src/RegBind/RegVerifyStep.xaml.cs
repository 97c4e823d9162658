/*
 * Page where the user enters a phone number, asks for a verification code and then goes forward,
 * with the mode query parameter deciding what going forward means. Modes 0 and 1 only navigate to
 * a following registration page, with phone and code in the query string. Mode 2 starts a combined
 * register-and-bind call on RegisterService and shows progress with a cancel button. m_UiStatus
 * tracks that call as Init, Binding or Canceling, and the service callbacks, marshalled through
 * the dispatcher, return it to Init. A one-second DispatcherTimer keeps the get-code button
 * disabled for a countdown after each request.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Wellevio.MailService;
using System.Windows.Threading;

namespace Wellevio
{
    public partial class RegVerifyStep : UIBasePage
    {
        /// <summary>
        /// Countdown length in timer ticks, one per second; m_duration restarts from this value
        /// after each countdown and on unload.
        /// </summary>
        private const int MIN_DURATION = 180;
        RegisterService regService;
        
        private int m_iMode;
        private DispatcherTimer myTimer;
        private int m_duration;
        
        /// <summary>
        /// Gates mode-2 submissions: only Init starts a bind, while Binding and Canceling just show
        /// a message.
        /// </summary>
        private iBindUIStatus m_UiStatus;

        // Constructor
        public RegVerifyStep()
        {
            InitializeComponent();

            // 设置应用程序栏
            LoadAppBar();
            m_UiStatus = iBindUIStatus.UI_Init;
            m_duration = MIN_DURATION;
            // Created here but started only by tGetCodeBtn_Click.
            myTimer = new System.Windows.Threading.DispatcherTimer();
            myTimer.Interval = TimeSpan.FromSeconds(1);
            myTimer.Tick += new EventHandler(myTimer_Tick);
        }

        /// <summary>
        /// 设置应用程序栏
        /// </summary>
        private void LoadAppBar()
        {
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsVisible = true;

            //上一步按钮
            ApplicationBarIconButton GoBackBarBtn = new ApplicationBarIconButton();
            GoBackBarBtn.IconUri = new Uri("Assets/appbar.back.rest.png", UriKind.Relative);
            GoBackBarBtn.Text = "上一步";
            // Both app bar buttons reuse the page button handlers with null arguments, which those
            // handlers never read.
            GoBackBarBtn.Click += new EventHandler(GoBackBarBtn_Click);
            this.ApplicationBar.Buttons.Add(GoBackBarBtn);

            //下一步按钮
            ApplicationBarIconButton GoForwardBarBtn = new ApplicationBarIconButton();
            GoForwardBarBtn.IconUri = new Uri("Assets/appbar.next.rest.png", UriKind.Relative);
            GoForwardBarBtn.Text = "下一步";
            GoForwardBarBtn.Click += new EventHandler(GoForwardBarBtn_Click);
            this.ApplicationBar.Buttons.Add(GoForwardBarBtn);
        }

        private void OnRegBindingUIChanged()
        {
            tPhoneEdit.IsEnabled = false;
            tGetCodeBtn.IsEnabled = false;
            tCodeEdit.IsEnabled = false;
        }
        private void OnRegBindBackUIChanged()
        {
            tPhoneEdit.IsEnabled = true;
            tGetCodeBtn.IsEnabled = true;
            tCodeEdit.IsEnabled = true;
        }
        private void OnUIInitStatus()
        {
            // Canceled, set by tCancelBtn_Click, is cleared here so that the next bind attempt is
            // not seen as canceled; this needs regService to exist, so Loaded must have run.
            regService.Canceled = false;
            m_UiStatus = iBindUIStatus.UI_Init;
            tBindProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            tCancelBtn.Visibility = System.Windows.Visibility.Collapsed;
            
            OnRegBindBackUIChanged();
        }

        private void OnUIBindingStatus()
        {
            m_UiStatus = iBindUIStatus.UI_Binding;
            tBindProgressBar.Visibility = System.Windows.Visibility.Visible;
            tBindProgressBar.BarLabel = "正在注册绑定......";
            tCancelBtn.Visibility = System.Windows.Visibility.Visible;
            OnRegBindingUIChanged();
        }

        private void GoBackBarBtn_Click(object sender, EventArgs e)
        {
            this.BackBtn_Click(null, null);
        }

        private void GoForwardBarBtn_Click(object sender, EventArgs e)
        {
            this.ForwardBtn_Click(null, null);
        }

        /// <summary>
        /// With m_duration at 180, the first tick shows 179 and the 180th shows 0. The 181st tick
        /// takes the else branch, so the button re-enables about 181 seconds after the start.
        /// </summary>
        void myTimer_Tick(object sender, EventArgs e)
        {
            if (this.tGetCodeBtn != null)
            {
                if (m_duration > 0)
                {
                    m_duration--;
                    string szTxt = string.Format("{0}秒后可再次获得", m_duration);
                    this.tGetCodeBtn.Content = szTxt;
                }
                else
                {
                    myTimer.Stop();
                    m_duration = MIN_DURATION;
                    this.tGetCodeBtn.Content = "点击获取验证码";
                    this.tGetCodeBtn.IsEnabled = true;
                }
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The service is created once per page instance on first load, and later loads keep it
            // and its assigned handlers; tGetCodeBtn_Click and mode 2 rely on it existing.
            if(regService == null)
                regService = new RegisterService();
            
            m_UiStatus = iBindUIStatus.UI_Init;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            IDictionary<string, string> paraQueryStrings = NavigationContext.QueryString;
            if (paraQueryStrings.ContainsKey("mode"))
            {
                // Int32.Parse throws on a non-numeric mode; with no mode parameter m_iMode stays 0
                // and the mode-0 navigation is used.
                m_iMode = Int32.Parse(paraQueryStrings["mode"]);
            }

            base.OnNavigatedTo(e);
        }

        private void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must be non-empty before any mode proceeds, and each empty field gets
            // its own prompt.
            if (this.tPhoneEdit != null && this.tCodeEdit != null)
            {
                string sPhone = this.tPhoneEdit.Text;
                string sVerify = this.tCodeEdit.Text;
                if (sPhone.Length <= 0)
                {
                    MessageBox.Show("请输入要绑定的手机号码.", "提示", MessageBoxButton.OK);
                    return;
                }
                if (sVerify.Length <= 0)
                {
                    MessageBox.Show("请输入验证码.", "提示", MessageBoxButton.OK);
                    return;
                }
                // Null arguments are passed because OnVerifyCodeResult reads only the text boxes
                // and page state.
                OnVerifyCodeResult(null, null);
            }
        }

        private void OnVerifyCodeResult(object sender, EventHandlersArgs e)
        {
            string phoneNumber = this.tPhoneEdit.Text;
            string verificationCode = this.tCodeEdit.Text;
            // Values go into the query without escaping; for example, phone 123 and code 45 give
            // ?phone=123&code=45.
            string strParam = string.Format("?phone={0}&code={1}", phoneNumber, verificationCode);
            if (m_iMode == 0)
            {
                string szTarget = @"/RegBind/RegBindExistStep.xaml";
                szTarget += strParam;
                this.NavigationService.Navigate(new Uri(szTarget, UriKind.Relative));
            }
            else if (m_iMode == 1)
            {
                string szTarget = @"/RegBind/RegNewStep.xaml";
                szTarget += strParam;
                this.NavigationService.Navigate(new Uri(szTarget, UriKind.Relative));
            }
            else if (m_iMode == 2)
            {
                if (m_UiStatus == iBindUIStatus.UI_Init)
                {
                    // Plain assignment, so each attempt replaces the previous handlers instead of
                    // adding more.
                    regService.OnRegBindAccount = new WellevioRegBindHandler(this.OnAutoCreateRegBindResult);
                    regService.OnRegCancel = new WellevioCancelHandler(this.OnRegBindCancel);
                    regService.RegBindMailAccount(phoneNumber, verificationCode, null, null, 2);
                    OnUIBindingStatus();
                }
                else if (m_UiStatus == iBindUIStatus.UI_Binding)
                {
                    MessageBox.Show("正在注册绑定,请稍候.", "提示", MessageBoxButton.OK);
                }
                else if (m_UiStatus == iBindUIStatus.UI_Canceling)
                {
                    MessageBox.Show("正在取消,请稍候.", "提示", MessageBoxButton.OK);
                    return;
                }
            }
        }
        /// <summary>
        /// Cancel only sets the service flag and moves to Canceling; the controls return to Init
        /// when OnRegBindCancel runs, and clicks in any other state do nothing.
        /// </summary>
        private void tCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (m_UiStatus == iBindUIStatus.UI_Binding)
            {
                regService.Canceled = true;
                tBindProgressBar.BarLabel = "正在取消......";
                m_UiStatus = iBindUIStatus.UI_Canceling;
                return;
            }
        }

        private void OnRegBindCancel(object sender, EventHandlersArgs e)
        {
            // The message box is queued as a separate dispatcher item, so it runs after
            // OnUIInitStatus has reset the controls.
            Deployment.Current.Dispatcher.BeginInvoke(new System.Action(delegate()
            {
                OnUIInitStatus();
                Deployment.Current.Dispatcher.BeginInvoke(new System.Action(delegate()
                {
                    MessageBox.Show("自动创建邮箱并绑定已被取消！", "提示", MessageBoxButton.OK);
                }));
            }));
        }

        private void OnAutoCreateRegBindResult(object sender, EventHandlersArgs e)
        {
            // Success and Failed each queue their own action and then a separate reset to Init;
            // any other state leaves the page unchanged.
            if (e.States == States.Success)
            {
                Deployment.Current.Dispatcher.BeginInvoke(new System.Action(delegate()
                {
                    this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                }));
            }
            else if (e.States == States.Failed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(new System.Action(delegate()
                {
                    // The service error code is offset by ERR_REG_CODE before being passed to
                    // ShowCommonErrMessage.
                    ErrCode.ShowCommonErrMessage(e.ErrCode + ErrCode.ERR_REG_CODE, "绑定失败");
                }));
            }

            if (e.States == States.Success || e.States == States.Failed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(new System.Action(delegate()
                {
                    OnUIInitStatus();
                }));
            }
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void tGetCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.tPhoneEdit != null)
            {
                string sPhone = this.tPhoneEdit.Text;
                if (sPhone.Length <= 0)
                {
                    MessageBox.Show("请输入要绑定的手机号码.", "提示", MessageBoxButton.OK);
                    return;
                }
                // The button stays disabled until the countdown ends, even if the request fails,
                // because a failure only shows a message.
                this.tGetCodeBtn.IsEnabled = false;
                myTimer.Start();
                regService.OnGetVerifyCode = new WellevioGetVerifyCodeHandler(this.OnGetVerifyCodeResult);
                regService.GetVerifyCode(sPhone);			
            }
        }

        private void OnGetVerifyCodeResult(object sender, EventHandlersArgs e)
        {
            // Nothing is done on success, since the countdown started in tGetCodeBtn_Click is
            // already running.
            if (e.States == States.Success)
            {
            }
            else if (e.States == States.Failed)
            {
                Deployment.Current.Dispatcher.BeginInvoke(new System.Action(delegate()
                {
                    ErrCode.ShowCommonErrMessage(e.ErrCode + ErrCode.ERR_REG_CODE, "绑定失败");
                }));
            }
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page stops any countdown and restores the button text and state, so a
            // return visit starts fresh.
            if (myTimer != null)
            {
                myTimer.Stop();
                m_duration = MIN_DURATION;
                this.tGetCodeBtn.Content = "点击获取验证码";
                this.tGetCodeBtn.IsEnabled = true;
            }
        }
    }
}
