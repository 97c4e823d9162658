/*
 * Caches contacts read from MailContacts in one static list sorted by Contact.CompareByNamePinYin,
 * and serves ID lookups from it. The list is filled lazily on first access or replaced by an
 * explicit reload. It also turns names into pinyin through a lazily loaded character dictionary.
 * It reports, at most once per process, whether the SysConfig first-download flag was still 0.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Wellevio.XMLDB;
using System.Xml.Schema;
using System.IO.IsolatedStorage;

namespace Wellevio.Dao
{
    /// <summary>
    /// 负责读取联系人的类.
    /// </summary>
    public class ContactDao
    {
        //IsFirst表示是否为第一次通讯录同步
        private static bool? IsFirst;
        /// <summary>
        /// 所有联系人
        /// </summary>
        private static List<Contact> g_AllContacts = null;

        /// <summary>
        /// 汉字到汉语拼音对照字典表
        /// </summary>
        private static Dictionary<char, string> g_ChnPinYinDic = null;
        /// <summary>
        /// 获取所有联系人，第一次调用时，会从数据库中读取，之后直接返回值
        /// </summary>
        /// <returns>联系人列表</returns>
        public static List<Contact> GetAll163Contacts()
        {
            if (g_AllContacts == null)//如果还没有从数据库读取过
            {
                // A null result is not cached, so the next call tries the read again.
                g_AllContacts = MailContacts.Read163ContactList();

                if (g_AllContacts != null)
                {
                    g_AllContacts.Sort(Contact.CompareByNamePinYin);//读取后，进行排序
                }
            }
            return g_AllContacts;
        }

        //通过ID查找联系人
        public static Contact FindContactByID(int id)
        {
            Contact contact = null;
            // Linear scan: the first matching ID wins, and null comes back when nothing matches or
            // no list could be read.
            List<Contact> addressBooks = GetAll163Contacts();
            if (addressBooks != null)
            {
                foreach (Contact c in addressBooks)
                {
                    if (c.ID == id)
                    {
                        contact = Contact.Clone(c);//这里返回一份克隆，以防恶意修改
                        break;
                    }
                }
            }
            return contact;
        }

        //从数据库重新读取所有联系人
        public static void Reload163ContactsFromDB()
        {
            // Replaces the cache even with null, which makes the next GetAll163Contacts call read
            // again.
            g_AllContacts = MailContacts.Read163ContactList();


            if (g_AllContacts != null)
            {
                g_AllContacts.Sort(Contact.CompareByNamePinYin);//读取后，进行排序
            }
        }

        /// <summary>
        /// 将汉字名字，转化为汉语拼音
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string LookUpPinYinString(string name)
        {
            string pinyin = string.Empty;

            if (name == null)
                return null;

            // 加载汉语拼音数据库文件
            if (g_ChnPinYinDic == null)
            {
                g_ChnPinYinDic = Utility.GetPinYinDatabase("/Res/UnicodeToPinYin.dat");
            }

            // Characters with a dictionary entry are replaced by that entry and all others are
            // kept. An empty name gives an empty string, and a name with no listed characters,
            // such as "Tom", comes back unchanged.
            foreach (char ch in name)
            {
                // 如果是汉字
                if (g_ChnPinYinDic.ContainsKey(ch))
                {
                    pinyin += g_ChnPinYinDic[ch];
                }
                else
                {
                    pinyin += ch;
                }
            }

            return pinyin;
        }

        /// <summary>
        /// 首次下载本地通讯录到服务器当中。
        /// </summary>
        /// <returns>当为TRUE时为第一次同步。</returns>
        public static bool IsFirstDownContact()
        {
            if (IsFirst.HasValue == false)
            {
                IsFirst = false;
                SysConfig config = (Application.Current as App).mXmlCfg;
                // The flag is set to 1 as soon as it is found at 0.
                if (config != null && config.GetDownContactFirst() == 0)
                {
                    config.SetDownContactFirst(1);
                    return true;
                }
            }
            return false;
        }
    }
}
