/*
 * Keeps the list of mail accounts in an XML database file inside a directory named after the
 * Base64 form of the bound main address. Every read or write first opens or creates that database
 * through OpenAccountDB, which fails when no main address is bound. Whole-list updates load the
 * current rows and merge or replace entries by Urs, then WriteAccountList destroys and rewrites
 * the file in list order. Accounts become rows of string cells. Nulls are stored as empty strings
 * and booleans as "True" or "False".
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Threading;
using Wellevio.MailService;
using Wellevio.XMLDB;

namespace Wellevio.Dao
{
    /// <summary>
    /// 负责读写邮件帐户（主帐户和代收的POP帐户）的类，帐户列表存于主帐户目录下的XML数据库.
    /// </summary>
    public class AccountDao
    {
        private const string AccountDBName = "AccountListDB.xdb";
        /// <summary>
        /// Used as the column list in selects. Adding a field needs a matching entry here, in
        /// GetDBRowOfAccount and in GetAccountFromDBRow.
        /// </summary>
        private const string AccountColumns = "Urs,Password,Alias,UserName,Pop3Server,Pop3Port,Signature,bAttachSign,bMain,bEnable";

        /// <summary>
        /// 从服务器下载帐户列表完成后的回调
        /// </summary>
        public static SendOrPostCallback g_DownAccountsCallback;

        private DB _DB;

        public AccountDao()
        {
            _DB = new DB();
        }

        /// <summary>
        /// 从服务器获取代收帐户列表，存入数据库后通知g_DownAccountsCallback
        /// </summary>
        public static void GetAccountListFromServer()
        {
            AccountMgrService service = AccountMgrService.GetAccountMgrService();
            if (service == null)
            {
                return;
            }

            service.OnGetAccountList = delegate(object sender, EventHandlersArgs e)
            {
                if (e.States == States.Success)
                {
                    new AccountDao().StoreAccountListIntoDB(e.Result as List<MailAccount>);
                }
                // The callback runs whatever the outcome, and receives the service's event
                // arguments, so listeners must check States themselves.
                if (g_DownAccountsCallback != null)
                {
                    g_DownAccountsCallback(e);
                }
            };
            service.GetAccountList();
        }

        /// <summary>
        /// 读取所有帐户
        /// </summary>
        public void LoadAccountListFromDB(ref List<MailAccount> list)
        {
            if (!OpenAccountDB())
            {
                return;
            }

            DBGrid dbg = _DB.Select(AccountColumns);
            if (dbg == null)
            {
                return;
            }

            // Rows are appended to the caller's list, which is not cleared first. Any failure to
            // open or select leaves the list unchanged.
            for (int i = 0; i < dbg.RowCount; i++)
            {
                list.Add(GetAccountFromDBRow(dbg.GetRow(i)));
            }
        }

        /// <summary>
        /// 用服务器返回的帐户列表更新数据库：主帐户在首，保留本地的密码、别名、签名，
        /// 本地已停用（服务器上已删除）的帐户保留为停用
        /// </summary>
        public void StoreAccountListIntoDB(List<MailAccount> list)
        {
            if (list == null)
            {
                return;
            }

            List<MailAccount> oldList = new List<MailAccount>();
            LoadAccountListFromDB(ref oldList);

            List<MailAccount> newList = new List<MailAccount>();
            // The main account is built from the bound address, reusing its stored entry when one
            // exists so that its local settings survive. It is always first and always enabled.
            MailAccount main = FindAccount(oldList, Utility.WellevioState.BindingMail) ?? new MailAccount();
            main.Urs = Utility.WellevioState.BindingMail;
            main.bMain = true;
            main.bEnable = true;
            newList.Add(main);

            foreach (MailAccount account in list)
            {
                // Addresses already in the new list are skipped, so the main account and duplicate
                // server entries appear only once.
                if (FindAccount(newList, account.Urs) != null)
                {
                    continue;
                }
                MailAccount old = FindAccount(oldList, account.Urs);
                if (old != null)
                {
                    // Only the locally kept fields are copied over. Pop3Server and Pop3Port come
                    // from the server copy.
                    account.Password = old.Password;
                    account.Alias = old.Alias;
                    account.UserName = old.UserName;
                    account.Signature = old.Signature;
                    account.bAttachSign = old.bAttachSign;
                }
                account.bMain = false;
                account.bEnable = true;
                newList.Add(account);
            }

            // For example, with a stored list of [A main, B enabled, C disabled] and a server list
            // of [A, B, D], the result is [A, B (local password kept), D, C disabled]. A stored
            // account that is enabled but missing from the server list is dropped.
            foreach (MailAccount old in oldList)
            {
                if (!old.bEnable && FindAccount(newList, old.Urs) == null)
                {
                    newList.Add(old);
                }
            }

            WriteAccountList(newList);
        }

        /// <summary>
        /// 保存一个帐户（替换同名帐户，或加在最后）
        /// </summary>
        public bool SaveAccountDB(MailAccount account)
        {
            if (account == null)
            {
                return false;
            }
            List<MailAccount> list = new List<MailAccount>();
            LoadAccountListFromDB(ref list);
            // Matching is by Urs only, so saving an account with an existing address overwrites
            // every field of that row, including bEnable and bMain.
            int index = list.FindIndex(a => a.Urs == account.Urs);
            if (index >= 0)
            {
                list[index] = account;
            }
            else
            {
                list.Add(account);
            }
            return WriteAccountList(list);
        }

        private bool WriteAccountList(List<MailAccount> list)
        {
            // The old file is destroyed before reopening. A false return therefore leaves no
            // stored list.
            _DB.DestroyDB(GetAccountDBName());
            if (!OpenAccountDB())
            {
                return false;
            }
            foreach (MailAccount account in list)
            {
                _DB.Insert(GetDBRowOfAccount(account));
            }
            return true;
        }

        /// <summary>
        /// 删除帐户
        /// </summary>
        public bool DelAccountDB(string urs)
        {
            if (urs == null || !OpenAccountDB())
            {
                return false;
            }
            // The condition is built by plain concatenation of the address into the filter text.
            return _DB.Delete("(Urs=" + urs + ")");
        }

        /// <summary>
        /// 按帐户名查找帐户，找不到返回null
        /// </summary>
        public MailAccount GetAccountByUrs(string urs)
        {
            if (urs == null || !OpenAccountDB())
            {
                return null;
            }

            // Only the first matching row is used.
            DBGrid dbg = _DB.Select(AccountColumns + "|Urs=" + urs);
            if (dbg == null || dbg.RowCount == 0)
            {
                return null;
            }
            return GetAccountFromDBRow(dbg.GetRow(0));
        }

        /// <summary>
        /// 停用帐户
        /// </summary>
        public bool DisableAccountDB(string urs)
        {
            return SetAccountEnable(urs, false);
        }

        /// <summary>
        /// 启用帐户
        /// </summary>
        public bool EnableAccountDB(string urs)
        {
            return SetAccountEnable(urs, true);
        }

        private bool SetAccountEnable(string urs, bool enable)
        {
            if (urs == null || !OpenAccountDB())
            {
                return false;
            }
            // The flag is written as bool.ToString, "True" or "False", which is the form
            // GetAccountFromDBRow compares against.
            return _DB.Update("(bEnable=" + enable.ToString() + "|Urs=" + urs + ")");
        }

        private static MailAccount FindAccount(List<MailAccount> list, string urs)
        {
            foreach (MailAccount account in list)
            {
                if (account.Urs == urs)
                {
                    return account;
                }
            }
            return null;
        }

        private static string GetAccountDBName()
        {
            return Utility.ConvertString2Base64(Utility.WellevioState.BindingMail) + "/" + AccountDBName;
        }

        /// <summary>
        /// 打开或创建帐户数据库（在主帐户的目录下）
        /// </summary>
        private bool OpenAccountDB()
        {
            if (Utility.WellevioState == null || Utility.WellevioState.BindingMail == null)
            {
                return false;
            }
            IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
            // The per-address directory must exist before the database file inside it is created.
            file.CreateDirectory(Utility.ConvertString2Base64(Utility.WellevioState.BindingMail));
            return _DB.CreateDB(GetAccountDBName());
        }

        private static Dictionary<string, string> GetDBRowOfAccount(MailAccount account)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            // Urs is the only field stored without a null fallback.
            row.Add("Urs", account.Urs);
            row.Add("Password", account.Password ?? string.Empty);
            row.Add("Alias", account.Alias ?? string.Empty);
            row.Add("UserName", account.UserName ?? string.Empty);
            row.Add("Pop3Server", account.Pop3Server ?? string.Empty);
            row.Add("Pop3Port", account.Pop3Port ?? string.Empty);
            row.Add("Signature", account.Signature ?? string.Empty);
            row.Add("bAttachSign", account.bAttachSign.ToString());
            row.Add("bMain", account.bMain.ToString());
            row.Add("bEnable", account.bEnable.ToString());
            return row;
        }

        private static MailAccount GetAccountFromDBRow(DBRow row)
        {
            MailAccount account = new MailAccount();
            for (int i = 0; i < row.CellCount; i++)
            {
                DBCell cell = row.GetValue(i);
                // Cells are matched by name, so unknown cells are ignored and missing ones leave
                // the account's defaults. Any flag text other than bool.TrueString reads as false.
                string value = cell.Value ?? string.Empty;
                switch (cell.Name)
                {
                    case "Urs": account.Urs = value; break;
                    case "Password": account.Password = value; break;
                    case "Alias": account.Alias = value; break;
                    case "UserName": account.UserName = value; break;
                    case "Pop3Server": account.Pop3Server = value; break;
                    case "Pop3Port": account.Pop3Port = value; break;
                    case "Signature": account.Signature = value; break;
                    case "bAttachSign": account.bAttachSign = value == bool.TrueString; break;
                    case "bMain": account.bMain = value == bool.TrueString; break;
                    case "bEnable": account.bEnable = value == bool.TrueString; break;
                }
            }
            return account;
        }
    }
}
