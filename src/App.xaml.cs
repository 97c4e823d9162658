/*
 * Acts as the phone application object: it builds the transition frame, loads the persisted
 * settings, and holds values that pages share. The "safe place" methods wrap
 * PhoneApplicationService.Current.State, a key/value dictionary that lasts across deactivation. On
 * activation, saved states are restored only when TombstoneStates reports a tombstone. On both
 * deactivation and closing, the log is released. Quit throws a private exception that the
 * unhandled-exception handler lets through without breaking into the debugger.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Wellevio.XMLDB;
using Wellevio.MailService;

namespace Wellevio
{
    public partial class App : Application
    {
        #region public fields
        public string JSessionId;
        /// <summary>
        /// 在MailDetailPage和AttachListPage中，共享一个Mail对象
        /// </summary>
        public Mail mMailBetweenReadAndAttachmentPage;
        #endregion
        /// <summary>
        /// 提供对电话应用程序的根框架的轻松访问。
        /// </summary>
        /// <returns>电话应用程序的根框架。</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// 判定应用程序是中的一个否移至墓碑信号。
        /// </summary>
        public bool IsTombstone { get; set; }

        /// <summary>
        /// Created once in the constructor, after phone initialization, and read-only from outside.
        /// Every settings read or write goes through this single instance.
        /// </summary>
        public SysConfig mXmlCfg { get; private set; }

        #region Application Safe Place
        /// <summary>
        /// 从安全地方返回对象
        /// </summary>
        public object GetObjectFromSafePlace(string szID)
        {
            // A missing key returns null, so a caller cannot tell an absent entry from one stored
            // as null.
            System.Collections.Generic.IDictionary<string, object> state = PhoneApplicationService.Current.State;
            if (state.ContainsKey(szID))
                return state[szID];

            return null;
        }

        /// <summary>
        /// 从安全地方移除对象
        /// </summary>
        public bool RemoveObjectFromSafePlace(string szID)
        {
            System.Collections.Generic.IDictionary<string, object> state = PhoneApplicationService.Current.State;
            // Returns false when the ID is absent; otherwise it returns the dictionary's own
            // Remove result.
            if (state.ContainsKey(szID))
                return state.Remove(szID);

            return false;
        }

        public bool CantainObjectInSafePlace(string szID)
        {
            System.Collections.Generic.IDictionary<string, object> state = PhoneApplicationService.Current.State;

            // Only checks presence; a key stored with a null value still counts as contained.
            return state.ContainsKey(szID);
        }

        /// <summary>
        /// 把对象放到安全地方
        /// </summary>
        public void PutObjectToSafePlace(string szID, object aObject)
        {
            System.Collections.Generic.IDictionary<string, object> state = PhoneApplicationService.Current.State;
            // The indexer overwrites a value already stored under the same ID instead of throwing
            // as Add would, so repeated saves under one key are allowed.
            state[szID] = aObject;
        }
        #endregion
     
        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // 对未捕获的异常的全局处理程序。
            UnhandledException += Application_UnhandledException;

            // 标准 Silverlight 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();

            // The SysConfig constructor opens the settings file and creates its root node when the
            // file is missing or empty, so getters work from the first use.
            mXmlCfg = new SysConfig();
        }

        // 应用程序启动(比如从“开始”菜单启动)时执行的代码
        // 此代码在重新激活应用程序时不执行
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // 应用程序激活(被置于前台)时执行的代码
        // 此代码在首次启动应用程序时不执行
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Restoring is conditional, so a normal activation leaves the in-memory state
            // untouched.
            if (TombstoneStates.IsTombstoneStatus())
                TombstoneStates.RestoreWellevioStates();
        }

        // 在应用程序停用(切换到另一个应用程序)时执行的代码
        // 此代码在关闭应用程序时不执行
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // The log is released here as well as in Closing, because a deactivated application
            // may never come back to reach Closing.
            NELog.Release();
        }

        // 在终止应用程序(比如用户点击“后退”按钮)时执行的代码
        // 如果发生异常，将调用 UnhandledException 处理程序
        // 此代码在取消激活应用程序时不执行
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            NELog.Release();
        }

        // 导航失败时执行的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 导航失败，请中断到调试器
                Debugger.Break();
            }
        }

        public static void Quit()
        {
            // Control leaves through the unhandled-exception path; no code after a Quit call runs.
            throw new QuitException();
        }
        private class QuitException : System.Exception
        {
            public QuitException() : base() { }
        }

        // 处理未知异常，至少要保证容错性足够好
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Checked first, so quitting never triggers the debugger break. The handler returns
            // without setting Handled, so the exception stays unhandled.
            if (e.ExceptionObject is QuitException)
            {
                return;
            }
            if (Debugger.IsAttached)
            {
                // 出现未捕获异常，请中断到调试器
                Debugger.Break();
            }
        }

        #region 特定于电话的应用程序初始化

        // 请勿将将 Silverlight 的控件添加到下面的链接，因为这将导致嵌套链接
        // Visual Studio 设计器不支持之
        private bool phoneApplicationInitialized = false;

        // 请勿将附加的初始化代码添加到入口方法
        private void InitializePhoneApplication()
        {
            // Guard so that a second call cannot create a second frame or attach handlers twice.
            if (phoneApplicationInitialized)
                return;

            // 创建框架但先不要将其设置为 RootVisual；这允许初始
            // 屏幕保持活动状态，直到应用程序准备呈现
            RootFrame = new TransitionFrame();
            // RootVisual is assigned only after the first navigation completes, so the splash
            // screen stays visible until a page is ready.
            RootFrame .Navigated += CompleteInitializePhoneApplication;

            // 处理导航故障
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保我们不会再次初始化
            phoneApplicationInitialized = true;
        }

        // 请勿将附加的初始化代码添加到此方法
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置根视觉效果以允许应用程序呈现
            if (RootVisual != RootFrame) RootVisual = RootFrame;

            // 删除此处理程序，因为它不再是必需的
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
