/*
 * Builds the rows shown for mail accounts: a fixed all-mail row first, then one row per account
 * loaded through AccountDao. Each account row gets an icon and IconType chosen from the account's
 * main and enabled flags, and a display name taken from its alias. MailAccountUI holds one row and
 * compares rows by account, name and icon type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Wellevio.MailService;

namespace Wellevio.MailUI
{
    public class MailAccountUI
    {
        public ImageSource Icon { get; set; }

        public string MailAccount { get; set; }

        public string AccountName { get; set; }

        public int IconType { get; set; }

        /// <summary>
        /// Two null strings count as equal, and null against non-null counts as different; Icon is
        /// not compared. This is an overload taking MailAccountUI, not an override of
        /// object.Equals, so it runs only where it is called with that type.
        /// </summary>
        public bool Equals(MailAccountUI rhs)
        {
            if (null == rhs)
            {
                return false;
            }

            if (MailAccount != null && rhs.MailAccount != null)
            {
                if (MailAccount.Equals(rhs.MailAccount) == false)
                {
                    return false;
                }
            }
            else if (MailAccount != null || rhs.MailAccount != null)
            {
                return false;
            }

            if (AccountName != null && rhs.AccountName != null)
            {
                if (AccountName.Equals(rhs.AccountName) == false)
                {
                    return false;
                }
            }
            else if (AccountName != null || rhs.AccountName != null)
            {
                return false;
            }

            if (IconType != rhs.IconType)
            {
                return false;
            }

            return true;
        }
    }

    public class AccountListModel
    {
        /// <summary>
        /// Returns a new list on each call; its first entry has a null MailAccount and IconType 0,
        /// so the list is never empty.
        /// </summary>
        public static List<MailAccountUI> GetAccountListUIModel()
        {
           List<MailAccountUI> uiaccounts = new List<MailAccountUI>();

           List<MailService.MailAccount> accounts = new List<MailService.MailAccount>();
            
            if (null == uiaccounts || null == accounts)
            {
                return null;
            }


            //ALL UI
            MailAccountUI all = new MailAccountUI();
            if (null != all)
            {
                all.AccountName = "所有邮件";
                all.MailAccount = null;
                all.IconType = 0;
                all.Icon = new BitmapImage(new Uri(@"/Assets/appbar.share.rest.png", UriKind.Relative));

                uiaccounts.Add(all);
            }

            //Parse the mail accounts list

            Dao.AccountDao accountDao = new Dao.AccountDao();
            // The DAO may replace the list through ref, so it is checked again below for null and
            // emptiness; with no accounts, only the all-mail row is returned.
            accountDao.LoadAccountListFromDB(ref accounts);

            if (null != accounts && accounts.Count > 0)
            {
                MailAccountUI accountui;

                foreach (MailService.MailAccount ac in accounts)
                {
                    accountui = new MailAccountUI();

                    // Main takes priority over enabled: a main account gets type 1 even when it is
                    // disabled. Otherwise an enabled account gets 2 and any other account gets 3.
                    if (ac.bMain)
                    {
                        accountui.IconType = 1;
                        accountui.Icon = new BitmapImage(new Uri(@"/Assets/appbar.share.rest.png", UriKind.Relative));
                    }
                    else if (ac.bEnable)
                    {
                        accountui.Icon = new BitmapImage(new Uri(@"/Assets/person.png", UriKind.Relative));                 
                        accountui.IconType = 2;
                    }
                    else
                    {
                        accountui.Icon = new BitmapImage(new Uri(@"/Assets/cloud.png", UriKind.Relative));          
                        accountui.IconType = 3;
                    }

                    accountui.MailAccount = ac.Urs;
                    // A blank alias such as "  " falls back to Urs, so a row shows a name whenever
                    // Urs is set.
                    if (ac.Alias != null && ac.Alias.Trim().Length > 0)
                    {
                        accountui.AccountName = ac.Alias;
                    }
                    else
                    {
                        accountui.AccountName = ac.Urs;
                    }

                    uiaccounts.Add(accountui);
                }

            }

            return uiaccounts;
        }
    }
}
