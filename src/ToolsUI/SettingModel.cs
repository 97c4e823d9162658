/*
 * Translates stored mail settings between the app-wide SysConfig and the values a settings screen
 * shows as list indexes or on/off toggles. InitData reads every setting once into the public
 * m...UI properties, and each Store...Setting call maps a control value back to the stored
 * encoding and writes it. The config object is taken from the running App when the model is
 * constructed. If that config is null, each reader falls back to a fixed default and each store
 * returns false without writing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Wellevio.XMLDB;

namespace Wellevio.ToolsUI
{
    public class SettingModel
    {
        /// <summary>
        /// Not owned here; it is the same object the App holds, so writes made through it are what
        /// the rest of the app reads.
        /// </summary>
        SysConfig mXmlDao = null;

        public SettingModel()
        {
            App app = App.Current as App;
            mXmlDao = app.mXmlCfg;
        }

        public void InitData()
        {
            //邮件接收数量
            mRecvNumUI = GetRecvNumUI();
            //邮件显示数量
            mShowNumUI = GetShowNumUI();
            // Must run before GetDefAccountUI, which compares the stored default account against
            // the mPhoneMail and mBindedMail values filled in here.
            GetPhoneAndBindedMail();
            //默认邮箱
            mDefAccountUI = GetDefAccountUI();
            //接收规则
            mRecvRuleUI = GetRecvRuleUI();
            //服务器标记邮件为已读
            mMarkServerUI = GetMarkServerUI();
            //转发规则
            mForwardRuleUI = GetForwardRuleUI();
            //自动同步联系人
            mSyncContactUI = GetSyncContactUI();
            //记住密码
            mRemPasswdUI = GetRemPasswdUI();
            //自动登录
            mAutoLoginUI = GetAutoLoginUI();
        }


        public int mRecvNumUI { get; set; }
        /// <summary>
        /// Maps the stored receive count to a list index: 10 to 0, 25 to 1, 50 to 2 and -1 to 3.
        /// Any other stored value, or a missing config, leaves index 2.
        /// </summary>
        int GetRecvNumUI()
        {
            int uiIndex = 2;

            if (mXmlDao != null)
            {
                int recvNum = mXmlDao.GetRecvNum();
                switch (recvNum)
                {
                    case 10:
                        uiIndex = 0;
                        break;
                    case 25:
                        uiIndex = 1;
                        break;
                    case 50:
                        uiIndex = 2;
                        break;
                    case -1:
                        uiIndex = 3;
                        break;
                }
            }

            return uiIndex;
        }
        /// <summary>
        /// Inverse of GetRecvNumUI; an index outside 0..3 stores 50. For example, index 3 writes
        /// -1, which GetRecvNumUI reads back as index 3.
        /// </summary>
        public bool StoreRecvNumSetting(int uiIndex)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            int recvNum = 50;	//默认值
            switch (uiIndex)
            {
                case 0:
                    recvNum = 10;
                    break;
                case 1:
                    recvNum = 25;
                    break;
                case 2:
                    recvNum = 50;
                    break;
                case 3:
                    recvNum = -1;
                    break;
            }
            mXmlDao.SetRecvNum(recvNum);

            return true;
        }

        public int mShowNumUI { get; set; }
        /// <summary>
        /// Stored show counts 10, 20 and 50 map to indexes 0, 1 and 2; any other value, or a
        /// missing config, gives index 1, the 20 entry.
        /// </summary>
        int GetShowNumUI()
        {
            int uiIndex = 1;

            if (mXmlDao != null)
            {
                int showNum = mXmlDao.GetShowNum();
                switch (showNum)
                {
                    case 10:
                        uiIndex = 0;
                        break;
                    case 20:
                        uiIndex = 1;
                        break;
                    case 50:
                        uiIndex = 2;
                        break;
                }
            }

            return uiIndex;
        }
        public bool StoreShowNumSetting(int uiIndex)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            // An index outside 0..2 falls through the switch and writes this 50.
            int showNum = 50;	//默认值
            switch (uiIndex)
            {
                case 0:
                    showNum = 10;
                    break;
                case 1:
                    showNum = 20;
                    break;
                case 2:
                    showNum = 50;
                    break;
            }
            mXmlDao.SetShowNum(showNum);

            // Runs only after the config write, passing the same count on to the mail data layer.
            Wellevio.Dao.MailDao.AjustPagesByShownum(showNum);

            return true;
        }

        public string mPhoneMail { get; set; }
        public string mBindedMail { get; set; }
        /// <summary>
        /// Builds the phone-based login address by appending the bound address's domain part, with
        /// its '@', to the stored phone number. Example: bound 'name@host' and phone '12345' give
        /// mPhoneMail '12345@host'. A bound address without '@' leaves the phone number unchanged,
        /// and a null or empty phone number sets mPhoneMail to an empty string. With no config,
        /// both properties keep their earlier values.
        /// </summary>
        void GetPhoneAndBindedMail()
        {
            if (mXmlDao == null)
            {
                return;
            }

            mBindedMail = mXmlDao.GetBindedEmail();
            string loginMail = null;
            if (mBindedMail != null)
            {
                int indexOf = mBindedMail.IndexOf('@');
                if (indexOf >= 0)
                {
                    loginMail = mBindedMail.Substring(indexOf);
                }
            }

            mPhoneMail = mXmlDao.GetPhoneNum();
            if (mPhoneMail == null || mPhoneMail.Length <= 0)
            {
                mPhoneMail = "";
                return;
            }

            if (loginMail != null)
            {
                mPhoneMail += loginMail;
            }
        }

        public int mDefAccountUI { get; set; }
        /// <summary>
        /// Returns 1 only when the stored default equals mBindedMail and does not equal mPhoneMail.
        /// Every other case returns 0, including a missing default or two addresses that are
        /// identical.
        /// </summary>
        int GetDefAccountUI()
        {
            int uiIndex = 0;
            if (mXmlDao != null)
            {
                string defaultAccount = mXmlDao.GetDefAccount();
                if (defaultAccount != null && defaultAccount == mPhoneMail)
                {
                    uiIndex = 0;
                }
                else if (defaultAccount != null && defaultAccount == mBindedMail)
                {
                    uiIndex = 1;
                }
            }
            return uiIndex;
        }
        /// <summary>
        /// Index 1 stores the bound address and any other index stores the phone address, so
        /// InitData must already have filled both properties in.
        /// </summary>
        public bool StoreDefAccountSetting(int uiIndex)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            if (uiIndex == 1)
            {
                mXmlDao.SetDefAccount(mBindedMail);
            }
            else
            {
                mXmlDao.SetDefAccount(mPhoneMail);
            }

            return true;
        }

        public bool mRecvRuleUI { get; set; }
        /// <summary>
        /// Stored rule 0 means the toggle is on and any other value means off, the reverse of the
        /// other toggles in this class.
        /// </summary>
        bool GetRecvRuleUI()
        {
            bool bflag = false;
            if (mXmlDao != null)
            {
                int recvRule = mXmlDao.GetRecvRule();
                if (recvRule == 0)
                {
                    bflag = true;
                }
                else
                {
                    bflag = false;
                }
            }
            return bflag;
        }
        /// <summary>
        /// Writes 0 for on and 1 for off, the form GetRecvRuleUI decodes.
        /// </summary>
        public bool StoreRecvRuleSetting(bool bflag)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            if (bflag)
            {
                mXmlDao.SetRecvRule(0);
            }
            else
            {
                mXmlDao.SetRecvRule(1);
            }

            return true;
        }

        public bool mMarkServerUI { get; set; }
        /// <summary>
        /// Only a stored 0 reads as off; any nonzero value reads as on.
        /// </summary>
        bool GetMarkServerUI()
        {
            bool bflag = false;
            if (mXmlDao != null)
            {
                int markServer = mXmlDao.GetMarkServerMail();
                if (markServer == 0)
                {
                    bflag = false;
                }
                else
                {
                    bflag = true;
                }
            }

            return bflag;
        }
        /// <summary>
        /// Writes 1 for on and 0 for off, so a round trip through GetMarkServerUI gives back the
        /// same flag.
        /// </summary>
        public bool StoreMarkServerSetting(bool bflag)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            if (bflag)
            {
                mXmlDao.SetMarkServerMail(1);
            }
            else
            {
                mXmlDao.SetMarkServerMail(0);
            }

            return true;
        }

        public int mForwardRuleUI { get; set; }
        /// <summary>
        /// Only stored values 0 and 1 pass through as the index; anything else, or a missing
        /// config, gives 0.
        /// </summary>
        int GetForwardRuleUI()
        {
            int uiIndex = 0;

            if (mXmlDao != null)
            {
                int forwardRule = mXmlDao.GetForwardRule();
                if (forwardRule >= 0 && forwardRule <= 1)
                {
                    uiIndex = forwardRule;
                }
            }

            return uiIndex;
        }
        /// <summary>
        /// An index outside 0..1 writes nothing, yet the method still returns true; only a missing
        /// config returns false.
        /// </summary>
        public bool StoreForwardRuleSetting(int uiIndex)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            if (uiIndex >= 0 && uiIndex <= 1)
            {
                mXmlDao.SetForwardRule(uiIndex);
            }

            return true;
        }

        public bool mSyncContactUI { get; set; }
        /// <summary>
        /// Uses the same decoding as GetMarkServerUI: a stored 0 is off and anything else is on.
        /// </summary>
        bool GetSyncContactUI()
        {
            bool bflag = false;

            if (mXmlDao != null)
            {
                int syncContact = mXmlDao.GetSyncContact();
                if (syncContact == 0)
                {
                    bflag = false;
                }
                else
                {
                    bflag = true;
                }
            }

            return bflag;
        }
        /// <summary>
        /// Encodes on as 1 and off as 0, matching what GetSyncContactUI reads.
        /// </summary>
        public bool StoreSyncContactSetting(bool bflag)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            if (bflag)
            {
                mXmlDao.SetSyncContact(1);
            }
            else
            {
                mXmlDao.SetSyncContact(0);
            }

            return true;
        }

        public bool mRemPasswdUI { get; set; }
        /// <summary>
        /// A stored 0 is off and any nonzero value is on; with no config the toggle shows off.
        /// </summary>
        bool GetRemPasswdUI()
        {
            bool bflag = false;

            if (mXmlDao != null)
            {
                int remPasswd = mXmlDao.GetRemPasswdOption();
                if (remPasswd == 0)
                {
                    bflag = false;
                }
                else
                {
                    bflag = true;
                }
            }

            return bflag;
        }
        /// <summary>
        /// Writes 1 or 0 through SetRemPasswdOption, matching the decoding in GetRemPasswdUI.
        /// </summary>
        public bool StoreRemPasswdSetting(bool bflag)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            if (bflag)
            {
                mXmlDao.SetRemPasswdOption(1);
            }
            else
            {
                mXmlDao.SetRemPasswdOption(0);
            }

            return true;
        }

        public bool mAutoLoginUI { get; set; }
        /// <summary>
        /// Reads the auto-login option with the same 0/nonzero rule, defaulting to off when the
        /// config is missing.
        /// </summary>
        bool GetAutoLoginUI()
        {
            bool bflag = false;

            if (mXmlDao != null)
            {
                int autoLogin = mXmlDao.GetAutoLoginOption();
                if (autoLogin == 0)
                {
                    bflag = false;
                }
                else
                {
                    bflag = true;
                }
            }
            return bflag;
        }
        /// <summary>
        /// Writes 1 for on and 0 for off, so GetAutoLoginUI reads the same flag back.
        /// </summary>
        public bool StoreAutoLoginSetting(bool bflag)
        {
            if (mXmlDao == null)
            {
                return false;
            }

            if (bflag)
            {
                mXmlDao.SetAutoLoginOption(1);
            }
            else
            {
                mXmlDao.SetAutoLoginOption(0);
            }

            return true;
        }
    }
}
