/*
 * Logs in through the shared HttpMail instance and reports the outcome through OnAuthLogin, or
 * through OnCancelOp when cancelled. IAuthLogin resets Utility.WellevioState before each attempt.
 * On success, HttpMail_Open fills in the bound mail address that AccountDao and other code use to
 * find per-account storage. ReLogin repeats a login with the saved credentials.
 */
using System;
using System.Threading;
using System.Windows;
using Wellevio.XMLDB;

namespace Wellevio.MailService
{
    /// <summary>
    /// 登录服务：用HttpMail登录（先取服务器IP，再握手），成功后填好Utility.WellevioState
    /// </summary>
    public class AuthLoginService
    {
        public WellevioCancelHandler OnCancelOp;
        public WellevioAuthLoginHandler OnAuthLogin;

        private HttpMail mHttpMail;
        private string mUser;

        public AuthLoginService()
        {
            // The handlers are attached to the instance returned by HttpMail.GetInstance each time
            // a service is constructed.
            mHttpMail = HttpMail.GetInstance();
            mHttpMail.InitHttpMail();
            mHttpMail.Open += new HttpMailLogInHandler(HttpMail_Open);
            mHttpMail.Cancel += new HttpMailCancelHandler(HttpMail_Cancel);
        }

        /// <summary>
        /// 是否已取消登录
        /// </summary>
        public bool Canceled
        {
            // The flag is kept on HttpMail itself, so setting it affects the shared instance.
            get { return mHttpMail.Canceled; }
            set { mHttpMail.Canceled = value; }
        }

        /// <summary>
        /// 用手机号或邮箱地址登录
        /// </summary>
        public void IAuthLogin(string user, string passwd)
        {
            mUser = user;
            // A fresh state object is created before the request so that HttpMail_Open can write
            // BindingMail into it.
            Utility.WellevioState = new WellevioStates();
            mHttpMail.LogIn(user, passwd);
        }

        /// <summary>
        /// 用保存的帐号和密码重新登录，成功后调用callback
        /// </summary>
        public static void ReLogin(SendOrPostCallback callback)
        {
            SysConfig config = (Application.Current as App).mXmlCfg;
            AuthLoginService service = new AuthLoginService();
            service.OnAuthLogin = delegate(object sender, EventHandlersArgs e)
            {
                if (e.States == States.Success && callback != null)
                {
                    callback(e);
                }
            };
            // Login type 0 uses the saved phone number; any other value uses the bound e-mail.
            string user = config.GetLastLoginType() == 0 ? config.GetPhoneNum() : config.GetBindedEmail();
            service.IAuthLogin(user, config.GetPassword());
        }

        private void HttpMail_Open(object sender, EventHandlersArgs e)
        {
            if (e.States == States.Success)
            {
                // A success that arrives after a cancel is reported as a cancel and never reaches
                // OnAuthLogin.
                if (Canceled)
                {
                    HttpMail_Cancel(sender, new EventHandlersArgs { States = States.Canceled });
                    return;
                }
                // 绑定的邮箱：用邮箱登录时即登录帐号，用手机号登录时为本机注册绑定时保存的邮箱
                SysConfig config = (Application.Current as App).mXmlCfg;
                Utility.WellevioState.BindingMail = Utility.IsValidEmailAddress(mUser) ? mUser : config.GetBindedEmail();
                // If no bound address can be found, a successful login is turned into a failure
                // with ERR_NMMP_CODE_412.
                if (Utility.WellevioState.BindingMail.Length <= 0)
                {
                    e = new EventHandlersArgs { States = States.Failed, ErrCode = ErrCode.ERR_NMMP_CODE_412 };
                }
            }
            // Other states, such as progress or cancel, are not forwarded to OnAuthLogin.
            if (e.States == States.Success || e.States == States.Failed)
            {
                if (OnAuthLogin != null)
                {
                    OnAuthLogin(this, e);
                }
            }
        }

        private void HttpMail_Cancel(object sender, EventHandlersArgs e)
        {
            if (OnCancelOp != null)
            {
                OnCancelOp(this, e);
            }
        }
    }
}
