/*
 * Stores application settings in the XML file "wellevio.xml" through the XML helper. Each setting
 * has a dotted tag and a typed getter and setter. Every get or set opens the file, reads or writes
 * one node by its name path, and closes the file again. Getters write their default back when a
 * node is missing, and integer getters also do so when the value is not a number, so a read can
 * change the file. The constructor makes sure a root node exists before any of these calls run.
 */
using System;

namespace Wellevio.XMLDB
{
    public class SysConfig
    {
        public SysConfig()
        {
            m_XmlConfig = new XML();
            m_XmlConfig.FileName = s_CfgFileName;
            m_XmlConfig.OpenXML();
            // A missing file and a zero-length stream are both given a "root" node, so later path
            // lookups have a root to work from.
            if (!m_XmlConfig.IsFileExist)
            {
                m_XmlConfig.RootNode("root");
            }
            if (m_XmlConfig.mFileStream.Length <= 0)
            {
                m_XmlConfig.RootNode("root");
            }
            // The file stays closed between calls; every later accessor reopens it.
            m_XmlConfig.CloseXML();
        }

        public void SetLogLevel(int level)
        {
            SetIntConfig(LogLevelTag, level);
        }

        public int GetLogLevel()
        {
            return GetIntConfig(LogLevelTag, 1);
        }

        public void SetSkinMode(string skin)
        {
            SetStringConfig(SkinTag, skin);
        }

        public string GetSkinMode()
        {
            return GetStringConfig(SkinTag, "");
        }

        public void SetRemPasswdOption(int rem)
        {
            // Any value other than 0 or 1 is stored as 1; for example, 5 becomes 1.
            if (rem != 0 && rem != 1)
                rem = 1;
            SetIntConfig(RemPWTag, rem);
        }

        public int GetRemPasswdOption()
        {
            return GetIntConfig(RemPWTag, 1);
        }

        public void SetAutoLoginOption(int rem)
        {
            // Invalid values are stored as 1 here too, even though an unset option reads as 0.
            if (rem != 0 && rem != 1)
                rem = 1;
            SetIntConfig(AutoLoginTag, rem);
        }

        public int GetAutoLoginOption()
        {
            return GetIntConfig(AutoLoginTag, 0);
        }

        public void SetPhoneNum(string phoneNo)
        {
            SetStringConfig(PhoneNumTag, phoneNo);
        }

        public string GetPhoneNum()
        {
            return GetStringConfig(PhoneNumTag, "");
        }

        public void SetBindedEmail(string email)
        {
            SetStringConfig(BindEmailTag, email);
        }

        public string GetBindedEmail()
        {
            return GetStringConfig(BindEmailTag, "");
        }

        public void SetPassword(string passwd)
        {
            SetStringConfig(PasswdTag, passwd);
        }

        public string GetPassword()
        {
            return GetStringConfig(PasswdTag, "");
        }

        public void SetLastLoginType(int type)
        {
            SetIntConfig(LastLoginTypeTag, type);
        }

        public int GetLastLoginType()
        {
            return GetIntConfig(LastLoginTypeTag, 0);
        }

        public void SetNetType(string nettype)
        {
            SetStringConfig(NetTypeTag, nettype);
        }

        public string GetNetType()
        {
            // When no network type is stored, this default text is saved and returned.
            return GetStringConfig(NetTypeTag, "自动选择网络");
        }


        public void SetRecvNum(int num)
        {
            SetIntConfig(RecvNumTag, num);
        }

        public int GetRecvNum()
        {
            // An unset receive count reads as 25 and is written back, and the show count below
            // defaults to 10 in the same way.
            return GetIntConfig(RecvNumTag, 25);
        }

        public void SetShowNum(int num)
        {
            SetIntConfig(ShowNumTag, num);
        }

        public int GetShowNum()
        {
            return GetIntConfig(ShowNumTag, 10);
        }

        public void SetDefAccount(string defAccount)
        {
            SetStringConfig(DefAccountTag, defAccount);
        }

        public string GetDefAccount()
        {
            return GetStringConfig(DefAccountTag, "");
        }

        public void SetRecvRule(int recvrule)
        {
            SetIntConfig(RecvRuleTag, recvrule);
        }

        public int GetRecvRule()
        {
            return GetIntConfig(RecvRuleTag, 0);
        }

        public void SetMarkServerMail(int mark)
        {
            SetIntConfig(MarkServerMailTag, mark);
        }

        public int GetMarkServerMail()
        {
            return GetIntConfig(MarkServerMailTag, 0);
        }

        public void SetForwardRule(int rule)
        {
            SetIntConfig(ForwardRuleTag, rule);
        }

        public int GetForwardRule()
        {
            return GetIntConfig(ForwardRuleTag, 0);
        }
         public void SetSyncContact(int sync)
        {
            SetIntConfig(SyncContactTag, sync);
        }
        public int GetSyncContact()
        {
            // Contact sync reads as enabled (1) until set otherwise.
            return GetIntConfig(SyncContactTag, 1);
        }
        public void SetDownContactFirst(int time)
        {
            SetIntConfig(DownContactFirstTag, time);
        }
        public int GetDownContactFirst()
        {
            return GetIntConfig(DownContactFirstTag, 0);
        }

        #region Private Methods

        private void SetIntConfig(string tag, int value)
        {
            m_XmlConfig.OpenXML();
            // Stored as decimal text; for example, -3 becomes "-3".
            string strValue = string.Format("{0}", value);
            m_XmlConfig.SetNodeValueByNamePath(tag, strValue);
            m_XmlConfig.CloseXML();
        }

        private int GetIntConfig(string tag, int defVal)
        {
            m_XmlConfig.OpenXML();
            string strValue = m_XmlConfig.GetNodeValueByNamePath(tag);
            m_XmlConfig.CloseXML();
            // A missing node gets the default written to it, so the next read finds a stored
            // value.
            if (strValue == null)
            {
                SetIntConfig(tag, defVal);
                return defVal;
            }
            int value = defVal;
            try
            {
                // Non-numeric text such as "abc" causes a FormatException, which resets the node
                // to the default. Only FormatException is caught, so an out-of-range value such as
                // "99999999999" raises OverflowException to the caller.
                value = int.Parse(strValue);
            }
            catch (System.FormatException)
            {
                SetIntConfig(tag, defVal);
                return defVal;
            }
            return value;
        }

        private void SetStringConfig(string tag, string value)
        {
            m_XmlConfig.OpenXML();
            m_XmlConfig.SetNodeValueByNamePath(tag, value);
            m_XmlConfig.CloseXML();
        }

        private string GetStringConfig(string tag, string defVal)
        {
            m_XmlConfig.OpenXML();
            string strValue = m_XmlConfig.GetNodeValueByNamePath(tag);
            m_XmlConfig.CloseXML();
            // Only a missing node falls back to the default; a stored empty string is returned as
            // it is.
            if (strValue == null)
            {
                SetStringConfig(tag, defVal);
                return defVal;
            }
            return strValue;
        }
        #endregion

        #region private fields with constant values
        /// <summary>
        /// This single helper instance is reused for every call; the file is open only for the
        /// length of each accessor.
        /// </summary>
        private XML m_XmlConfig;

        private static readonly string s_CfgFileName = "wellevio.xml";
        /// <summary>
        /// These dotted tags are the name paths given to the XML helper, grouped under the User,
        /// Mail and Contact prefixes.
        /// </summary>
        private static readonly string LogLevelTag = "Log.Level";
        private static readonly string SkinTag = "User.Skin.Mode";
        private static readonly string RemPWTag = "User.RememberPW";
        private static readonly string AutoLoginTag = "User.Auto.Enter";
        private static readonly string PhoneNumTag = "User.Number";
        private static readonly string BindEmailTag = "User.EMail";
        private static readonly string PasswdTag = "User.Password";
        private static readonly string LastLoginTypeTag = "User.LastLoginType";
        private static readonly string NetTypeTag = "User.NetType";

        private static readonly string RecvNumTag = "Mail.RecvNum";
        private static readonly string ShowNumTag = "Mail.ShowNum";
        private static readonly string DefAccountTag = "Mail.DefAccount";
        private static readonly string RecvRuleTag = "Mail.RecvRule";
        private static readonly string MarkServerMailTag = "Mail.MarkServerMail";
        private static readonly string ForwardRuleTag = "Mail.ForwardRule";

        private static readonly string SyncContactTag = "Contact.AutoSync";
        private static readonly string DownContactFirstTag = "Contact.FirstDown";

        #endregion
    }
}
