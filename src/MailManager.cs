/*
 * Keeps a local mail store in isolated storage, one folder per account, and drives a remote mail
 * service to fetch, send, move and download attachments. Each mailbox (list, deleted, draft,
 * sending, sended) is a separate XML database file inside the account folder. A mail whose body is
 * saved also gets its own subfolder, which holds a one-row database and any downloaded
 * attachments. Most local operations first point the shared UserFolderName at the right account
 * folder, open a box database through CreateMailDB, then run Select, Insert, Update or Delete
 * against that open database. Remote operations attach a handler to the HttpMail object and report
 * through one stored callback, which each new request replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using Wellevio.MailService;
using Wellevio.XMLDB;
using System.IO.IsolatedStorage;
using System.IO;

namespace Wellevio
{
    /// <summary>
    /// Instances are not shared: GetInstance builds a new one each time, and each carries its own
    /// folder path, open-database handle and callback.
    /// </summary>
    public class MailManager
    {
        /// <summary>
        /// Box database file names. GetDBNameOfMailbox maps each MailBox value to one, and the name
        /// is joined to UserFolderName as 'folder/name'.
        /// </summary>
        private const string MailListDBName = "MailListBoxDB.xdb";
        private const string DeletedDBName = "DeletedMailBoxDB.xdb";
        private const string SendingDBName = "SendingMailBoxDB.xdb";
        private const string SendedDBName = "SendedMailBoxDB.xdb";
        private const string DraftDBName = "DraftMailBoxDB.xdb";
        /// <summary>
        /// Select, Insert, Update and Delete calls name no file, so they act on whichever database
        /// CreateMailDB or CreateDB opened last; every operation must open its box before querying.
        /// </summary>
        private DB _DB;
        private HttpMail _HttpMail;
        /// <summary>
        /// Set by the header handlers, so the search handlers can request headers one at a time and
        /// wait up to 30 seconds for each.
        /// </summary>
        private ManualResetEvent AllDone;
        private SynchronizationContext _syncContext;
        /// <summary>
        /// The one callback that all remote operations report to. Starting any request overwrites
        /// it, so results of an earlier request still in flight go to the newer caller.
        /// </summary>
        private SendOrPostCallback _Callback;
        /// <summary>
        /// Kept apart from _Callback so the timer can hand the same callback to GetNewMail on every
        /// tick.
        /// </summary>
        private SendOrPostCallback _PullMailCallback;
        private List<string> MailUidList;
        private List<string> NewMailUidList;
        /// <summary>
        /// Headers fetched from the server during this manager's life: new-mail results go to the
        /// front, initial-list results to the back. GetMailsCount returns its size when no sub
        /// account is selected.
        /// </summary>
        public List<Mail> AllAccountsMailList;
        private int NewMailCount;
        private int SearchMailCount;
        /// <summary>
        /// The bound address converted by Utility.ConvertString2Base64. It is the root folder under
        /// which sub account folders sit, and IsMainMailAddress compares against it.
        /// </summary>
        private string MainUserFolderName;
        /// <summary>
        /// Folder prefix for every database path. Many methods switch it to a mail's account folder
        /// and put back the earlier value before returning, so treat it as transient state.
        /// </summary>
        public string UserFolderName { get; set; }
        private string SubUserFolderName;
        /// <summary>
        /// Set by GetMailAttatchment and PreviewMailAttatchment, then read by the download handler,
        /// SaveAttatchment and ReadAttatchment, so one of the first two must run before the others.
        /// </summary>
        private Mail _Mail;
        private string _AttatchmentUri;

        /// <summary>
        /// Created by PullMailByTime; StopPullMail stops the one it last created.
        /// </summary>
        private DispatcherTimer _PullMailTimer;

        /// <summary>
        /// Picks the starting folder: the main account folder, or 'main/sub' when a global user
        /// other than the bound address is selected.
        /// </summary>
        private MailManager()
        {
            _DB = new DB();
            _HttpMail = HttpMail.GetInstance();
            AllDone = new ManualResetEvent(false);
            _syncContext = SynchronizationContext.Current;
            AllAccountsMailList = new List<Mail>();

            if (Utility.WellevioState.BindingMail != null)
            {
                MainUserFolderName = Utility.ConvertString2Base64(Utility.WellevioState.BindingMail);
                UserFolderName = MainUserFolderName;
            }

            if (Utility.GlobalUser != null)
            {
                // A global user equal to the bound address maps to the main folder rather than to
                // a nested copy of it.
                if (!IsMainMailAddress(Utility.GlobalUser))
                {
                    SubUserFolderName = Utility.ConvertString2Base64(Utility.GlobalUser);
                    UserFolderName = MainUserFolderName + "/" + SubUserFolderName;
                }
                else
                {
                    UserFolderName = MainUserFolderName;
                }
            }

        }

        /// <summary>
        /// 获得邮件管理器的实例
        /// </summary>
        /// <returns>一个邮件管理器对象</returns>
        public static MailManager GetInstance()
        {
            // Each call builds a separate manager with its own folder state, database handle and
            // callbacks; nothing is cached between calls.
            return new MailManager();
        }

        #region 针对本地邮件获取邮件实体

        /// <summary>
        /// 从邮件数据库获得一封特定的邮件
        /// </summary>
        /// <param name="mb">邮箱类型</param>
        /// <param name="mailId">需要获取的邮件UID</param>
        private Mail GetMailFromDB(MailBox mb, string mailId)
        {
            // The folder comes from the account part of the UID, not from the current
            // UserFolderName. It is restored on every return path, so callers keep their own
            // folder.
            string OldUserFolderName = this.UserFolderName;
            string[] ss = ParserMailUID(mailId);
            this.UserFolderName = this.CombineMailPath(ss, mb);
            if (!CreateMailDB(mb))
            {
                this.UserFolderName = OldUserFolderName;
                return null;
            }

            // Select syntax here is 'columns|condition'. The UID must match exactly, and only the
            // first matching row is used.
            DBGrid dbg = _DB.Select("Subject,From,To,Bcc,CC,Time,UID,"
                + "HasAttachment,SavedFolder,BodyUId,Body,Unread,Mailbox,AttachmentUris,HasDownloaded,"
                + "BelongMailBox,BodyType,ForwardUID|UID=" + mailId);
            if (dbg == null || dbg.RowCount == 0)
            {
                this.UserFolderName = OldUserFolderName;
                return null;
            }
            DBRow mailRow = dbg.GetRow(0);
            Mail mail = GetMailFromDBRow(mailRow);

            this.UserFolderName = OldUserFolderName;
            return mail;
        }

        /// <summary>
        /// 从DB的查询结果集中生成邮件对象
        /// </summary>
        private Mail GetMailFromDBRow(DBRow row)
        {
            // Cells are matched by name, so column order in the Select does not matter, and
            // columns the query left out keep the Mail defaults. Address, subject and body text
            // are stored HTML-escaped and converted back to angle brackets on read, the reverse of
            // ComposedInsertMail.
            Mail mail = new Mail();
            for (int i = 0; i < row.CellCount; i++)
            {
                DBCell cell = row.GetValue(i);
                switch (cell.Name)
                {
                    case "Subject":
                        {
                            // A null cell leaves the property at its default. Here continue moves
                            // on to the next cell of the for loop rather than only leaving the
                            // switch.
                            if (cell.Value == null)
                                continue;
                            mail.Subject = Utility.ConvertHtmlTextToAngleBrackets(cell.Value);
                        } break;
                    case "From":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.From = Utility.ConvertHtmlTextToAngleBrackets(cell.Value);
                        } break;
                    case "To":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.To = Utility.ConvertHtmlTextToAngleBrackets(cell.Value);
                        } break;
                    case "Bcc":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.Bcc = Utility.ConvertHtmlTextToAngleBrackets(cell.Value);
                        } break;
                    case "CC":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.CC = Utility.ConvertHtmlTextToAngleBrackets(cell.Value);
                        } break;
                    case "Time":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.Time = cell.Value;
                        } break;
                    case "UID":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.UID = cell.Value;
                        } break;
                    case "HasAttachment":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.HasAttachment = Convert.ToBoolean(cell.Value);
                        } break;
                    case "SavedFolder":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.SavedFolder = cell.Value;
                        } break;
                    case "BodyUId":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.BodyUId = cell.Value;
                        } break;
                    case "Body":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.Body = Utility.ConvertHtmlTextToAngleBrackets(cell.Value);
                        } break;
                    case "BodyType":
                        {
                            if (cell.Value == null)
                                continue;
                            mail.BodyType = (BodyType)Convert.ToInt32(cell.Value);
                        } break;
                    case "Unread":
                        // There is no null check here: Convert.ToBoolean of a null string gives
                        // false, so a missing Unread value reads as read.
                        mail.Unread = Convert.ToBoolean(cell.Value); break;
                    case "Mailbox":
                        // Convert.ToInt32 of a null string gives 0, so a missing Mailbox value
                        // yields MailBox value 0.
                        mail.Mailbox = (MailBox)Convert.ToInt32(cell.Value); break;
                    case "HasDownloaded":
                        {
                            mail.HasDownloadedAttatchments = cell.Value;
                        } break;
                    case "BelongMailBox":
                        {
                            mail.BelongMailBox = cell.Value;
                        } break;
                    case "ForwardUID":
                        {
                            mail.ForwardUID = cell.Value;
                        } break;
                    case "AttachmentUris":
                        {
                            // Stored as 'uri,name;' pairs. For example, 'u1,a.pdf;u2,b.doc;'
                            // splits into 'u1,a.pdf' and 'u2,b.doc' with the trailing empty entry
                            // dropped, giving two attachments.
                            if (cell.Value == null || cell.Value == string.Empty)
                                continue;
                            char[] split = { ';' };
                            string[] names = cell.Value.Split(split, StringSplitOptions.RemoveEmptyEntries);
                            mail.AttatchmentList = new List<Attatchment>();
                            foreach (String str in names)
                            {
                                // Each entry must contain a comma, since both the URI and the name
                                // are read from it.
                                String[] sUris = str.Split(new char[] { ',' });
                                Attatchment attatchment = new Attatchment();
                                attatchment.Uri = sUris[0];
                                attatchment.Name = sUris[1];

                                mail.AttatchmentList.Add(attatchment);
                            }
                        } break;
                }

            }
            return mail;
        }

        #endregion
        #region 基础的数据库操作
        /// <summary>
        /// 销毁数据库
        /// </summary>
        private void DeleteMailDB(MailBox mb)
        {
            // Works on the current UserFolderName; a missing file is skipped.
            string dbName = GetDBNameOfMailbox(mb);
            if (_DB.IsDBExist(UserFolderName + "/" + dbName))
            {
                _DB.DestroyDB(UserFolderName + "/" + dbName);
            }
        }

        /// <summary>
        /// 打开或创建邮箱数据库
        /// </summary>
        private bool CreateMailDB(MailBox mb)
        {
            // Returns true when the box database is open for the following _DB calls. A new file
            // gets its last-time stamp at once, so GetSaveMailDBFileTime has a value even before
            // any mail is fetched. An existing file is just opened and keeps its stamp.
            string dbName = UserFolderName + "/" + GetDBNameOfMailbox(mb);
            if (!_DB.IsDBExist(dbName))
            {
                if (_DB.CreateDB(dbName))
                {
                    // The stamp is DateTime.Now.ToFileTime() as a decimal string: 100-nanosecond
                    // ticks since 1601 UTC.
                    _DB.SetDBLastTime(DateTime.Now.ToFileTime().ToString());
                    return true;
                }
            }
            else
            {
                return _DB.CreateDB(dbName);
            }
            return false;
        }

        /// <summary>
        /// 从数据库中删除选定的邮件，包括实体的邮件和附件
        /// </summary>
        public bool RemoveMail(string mailId, MailBox mb)
        {
            string OldUserFolderName = this.UserFolderName;
            string[] ss = ParserMailUID(mailId);
            this.UserFolderName = this.CombineMailPath(ss, mb);
            // Unread is a filtered view over the list box, not a database of its own, so removal
            // from it acts on MailList.
            MailBox mb2delete = mb;
            if (mb == MailBox.UnRead)
            {
                mb2delete = MailBox.MailList;
            }
            string savefolder = string.Empty;
            if (CreateMailDB(mb2delete))
            {
                // Only SavedFolder is read. An empty value means the body was never saved to its
                // own folder, so there is nothing on disk to remove.
                String cmd1 = String.Format("SavedFolder|UID={0}", mailId);
                DBGrid dbg = _DB.Select(cmd1);
                if (dbg.RowCount == 0)
                {
                    this.UserFolderName = OldUserFolderName;
                    return false;
                }
                DBRow row = dbg.GetRow(0);
                for (int i = 0; i < row.CellCount; ++i)
                {
                    DBCell dbc = row.GetValue(i);
                    if (dbc.Name.Equals("SavedFolder"))
                    {
                        savefolder = dbc.Value;
                        break;
                    }
                }

                if (savefolder != string.Empty)
                {
                    IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                    if (isf.DirectoryExists(this.UserFolderName + "/" + savefolder))
                    {
                        // The per-mail database is named after its folder, so folder 'F' holds
                        // 'F/F.xdb'. The file goes first and the directory afterwards.
                        isf.DeleteFile(this.UserFolderName + "/" + savefolder + "/" + savefolder + ".xdb");
                        isf.DeleteDirectory(this.UserFolderName + "/" + savefolder);
                    }
                }
                String cmd = String.Format("UID={0}", mailId);
                return _DB.Delete(cmd);
            }
            this.UserFolderName = OldUserFolderName;
            return false;
        }

        /// <summary>
        /// 从邮件数据库中删除一封邮件，只对邮件列表操作
        /// </summary>
        private bool RemoveMailFromDB(string mailId, MailBox mb)
        {
            // Unlike RemoveMail, this leaves any saved per-mail folder in place, which lets
            // MoveMail move a mail without losing its saved copy.
            string OldUserFolderName = this.UserFolderName;
            string[] ss = ParserMailUID(mailId);
            this.UserFolderName = this.CombineMailPath(ss, mb);
            if (CreateMailDB(mb))
            {
                String cmd = String.Format("UID={0}", mailId);
                return _DB.Delete(cmd);
            }
            this.UserFolderName = OldUserFolderName;
            return false;
        }
        /// <summary>
        /// 创建存储主帐号文件夹
        /// </summary>
        public void CreateUserFolder()
        {
            // Resets UserFolderName to the main folder as a side effect, so later calls work on
            // the main account until something switches it.
            this.UserFolderName = this.MainUserFolderName;
            IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
            if (!file.DirectoryExists(this.UserFolderName))
            {
                file.CreateDirectory(this.UserFolderName);
            }
        }

        private void CreateSubUserFolder(string subUser)
        {
            // The main address has no sub folder, so the method returns without touching
            // UserFolderName.
            if (IsMainMailAddress(subUser))
                return;
            this.SubUserFolderName = Utility.ConvertString2Base64(subUser);
            // UserFolderName still points at the sub folder after this method returns; callers
            // rely on that for the CreateMailDB that follows.
            this.UserFolderName = this.MainUserFolderName + "/" + this.SubUserFolderName;
            IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
            if (!file.DirectoryExists(this.UserFolderName))
            {
                file.CreateDirectory(this.UserFolderName);
            }
        }

        /// <summary>
        /// 获取一个邮箱分支的邮件数
        /// </summary>
        public int GetMailsCount(MailBox mb)
        {
            // With no sub account selected and headers already fetched, this returns the in-memory
            // count whatever mb is. Otherwise it returns the row count of the box database in the
            // current folder.
            if (!IsSelectedSubMail() && AllAccountsMailList.Count > 0)
            {
                return AllAccountsMailList.Count;
            }
            if (CreateMailDB(mb))
            {
                return _DB.GetRowCount();
            }
            else
                return 0;
        }

        #endregion
        #region 邮件列表操作
        /// <summary>
        /// 存储一封邮件到DB
        /// </summary>
        /// <param name="needBody">是否需要插入正文</param>
        private void SaveToMailDB(Mail mail, bool needBody, bool isFirst)
        {
            // Routes the mail to its own account folder by BelongMailBox and writes to the
            // MailList box in both branches, then leaves UserFolderName at the main folder.
            if (mail != null)
            {
                Dictionary<string, string> parms = ComposedInsertMail(mail, needBody);
                string belongMailBox = mail.BelongMailBox;
                if (IsMainMailAddress(belongMailBox))
                {
                    CreateMailDB(MailBox.MailList);
                }
                else
                {
                    CreateSubUserFolder(belongMailBox);
                    CreateMailDB(MailBox.MailList);
                }
                // isFirst selects InsertEx with true; new-mail results use it and are also put at
                // the front of AllAccountsMailList. Initial-list results use Insert.
                if (isFirst)
                    _DB.InsertEx(parms, true);
                else
                    _DB.Insert(parms);
                this.UserFolderName = this.MainUserFolderName;
            }
        }

        /// <summary>
        /// 将邮件实体编译为DB的插入项
        /// </summary>
        private Dictionary<string, string> ComposedInsertMail(Mail mail, bool needBody)
        {
            // Builds one column-to-value map per mail. Text fields are HTML-escaped into the form
            // GetMailFromDBRow expects, booleans are stored as 'True' or 'False', and enums as
            // their integer, matching the Unread=True filter in GetMailListFromDB.
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("Subject", Utility.ConvertAngleBracketsToHtmlText(mail.Subject));
            parms.Add("From", Utility.ConvertAngleBracketsToHtmlText(mail.From));
            parms.Add("To", Utility.ConvertAngleBracketsToHtmlText(mail.To));
            parms.Add("Bcc", Utility.ConvertAngleBracketsToHtmlText(mail.Bcc));
            parms.Add("CC", Utility.ConvertAngleBracketsToHtmlText(mail.CC));
            parms.Add("Time", mail.Time);
            parms.Add("UID", mail.UID);
            parms.Add("SavedFolder", mail.SavedFolder);
            parms.Add("BodyUId", mail.BodyUId);
            parms.Add("Unread", mail.Unread.ToString());
            parms.Add("Mailbox", ((int)mail.Mailbox).ToString());
            parms.Add("HasDownloaded", mail.HasDownloadedAttatchments);
            parms.Add("BelongMailBox", mail.BelongMailBox);
            parms.Add("BodyType", ((int)mail.BodyType).ToString());
            parms.Add("ForwardUID", mail.ForwardUID);
            if (mail.AttatchmentList != null && mail.AttatchmentList.Count > 0)
            {
                string attaList = string.Empty;
                foreach (Attatchment attatachment in mail.AttatchmentList)
                {
                    // For example, attachments (u1, a.pdf) and (u2, b.doc) give
                    // 'u1,a.pdf;u2,b.doc;', the format GetMailFromDBRow splits.
                    attaList = attaList + attatachment.Uri + "," + attatachment.Name + ";";
                }
                parms.Add("AttachmentUris", attaList);
                // Sets HasAttachment on the passed mail itself, so the caller's object changes
                // too.
                mail.HasAttachment = true;
            }
            parms.Add("HasAttachment", mail.HasAttachment.ToString());
            // The body is left out of list rows for received mail. Box rows keep it only when the
            // caller asks, and per-mail saved databases always keep it.
            if (needBody)
                parms.Add("Body", Utility.ConvertAngleBracketsToHtmlText(mail.Body));
            return parms;
        }

        /// <summary>
        /// 将一封指定的邮件保存入数据库中的相应邮箱中
        /// </summary>
        /// <param name="mail">指定的邮件</param>
        /// <param name="destBox">指定的邮箱</param>
        public bool SaveMailToBoxDB(Mail mail, MailBox destBox)
        {
            bool CanGo = false;
            bool needbody = false;
            // Draft, Sended and Sending rows keep the body, because ReadMail reads those boxes
            // straight from their rows.
            if (destBox == MailBox.Draft || destBox == MailBox.Sended
                || destBox == MailBox.Sending)
            {
                needbody = true;
            }
            if (!IsSelectedSubMail())
            {
                CanGo = CreateMailDB(destBox);
                // A mail without an owner is given the bound address, and that address is appended
                // to its UID; for example, UID 'abc' with owner 'a@b' becomes 'abca@b'.
                if (mail.BelongMailBox == string.Empty)
                {
                    mail.BelongMailBox = Utility.WellevioState.BindingMail;
                    mail.UID = mail.UID + mail.BelongMailBox;
                }
            }
            else
            {
                if (mail.BelongMailBox == string.Empty)
                {
                    mail.BelongMailBox = Utility.GlobalUser;
                    mail.UID = mail.UID + mail.BelongMailBox;
                }
                // BelongMailBox may be HTML-escaped, so it is unescaped and stripped of angle
                // brackets before the sub folder is chosen.
                CreateSubUserFolder(Utility.TrimAngleBracket(Utility.ConvertHtmlTextToAngleBrackets(mail.BelongMailBox)));
                CanGo = CreateMailDB(destBox);
            }
            if (mail != null)
            {
                if (CanGo)
                {
                    Dictionary<string, string> parms = ComposedInsertMail(mail, needbody);
                    return _DB.Insert(parms);
                }
            }
            return false;
        }

        /// <summary>
        /// Same folder routing as SaveMailToBoxDB, but the body is always stored. MoveMail uses it
        /// when a draft, sent or sending mail goes to Deleted, so ReadMail can later read that body
        /// straight from the Deleted row.
        /// </summary>
        private bool SaveMailToBoxDBWithBody(Mail mail, MailBox destBox)
        {
            bool CanGo = false;
            if (!IsSelectedSubMail())
            {
                CanGo = CreateMailDB(destBox);
                if (mail.BelongMailBox == string.Empty)
                {
                    mail.BelongMailBox = Utility.WellevioState.BindingMail;
                    mail.UID = mail.UID + mail.BelongMailBox;
                }
            }
            else
            {
                if (mail.BelongMailBox == string.Empty)
                {
                    mail.BelongMailBox = Utility.GlobalUser;
                    mail.UID = mail.UID + mail.BelongMailBox;
                }
                CreateSubUserFolder(Utility.TrimAngleBracket(Utility.ConvertHtmlTextToAngleBrackets(mail.BelongMailBox)));
                CanGo = CreateMailDB(destBox);
            }
            if (mail != null)
            {
                if (CanGo)
                {
                    Dictionary<string, string> parms = ComposedInsertMail(mail, true);
                    return _DB.Insert(parms);
                }
            }
            return false;
        }

        /// <summary>
        /// 将邮件列表保存到相应的数据库
        /// </summary>
        /// <param name="needBody">是否需要插入正文</param>
        private void SaveToMailDB(List<Mail> maillist, bool needBody)
        {
            // Each call goes through the single-mail overload, which resets UserFolderName to the
            // main folder after every mail.
            foreach (Mail mail in maillist)
            {
                SaveToMailDB(mail, needBody, false);
            }

        }

        /// <summary>
        /// 邮箱是否已经初始化
        /// </summary>
        public bool IsMailDBExist(MailBox mb)
        {
            // Checks only the file under the current UserFolderName and does not open it, so the
            // database _DB has open stays unchanged.
            if (_DB.IsDBExist(UserFolderName + "/" + GetDBNameOfMailbox(mb)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获得数据库类型对应的实际的数据库名称
        /// </summary>
        private string GetDBNameOfMailbox(MailBox boxType)
        {
            // UnRead has no file of its own and gets an empty name, so callers map it to MailList
            // before building a path.
            string DBName = string.Empty;
            switch (boxType)
            {
                case MailBox.MailList:
                    {
                        DBName = MailListDBName;
                    } break;
                case MailBox.Deleted:
                    {
                        DBName = DeletedDBName;
                    } break;
                case MailBox.Draft:
                    {
                        DBName = DraftDBName;
                    } break;
                case MailBox.Sended:
                    {
                        DBName = SendedDBName;
                    } break;
                case MailBox.Sending:
                    {
                        DBName = SendingDBName;
                    } break;
            }
            return DBName;
        }

        /// <summary>
        /// 获得上次存储邮件数据的时间
        /// </summary>
        public string GetSaveMailDBFileTime(MailBox mb)
        {
            // A box that cannot be opened, or any exception while opening or reading, yields null;
            // the pull timer passes that value on to GetNewMail.
            try
            {
                if (!CreateMailDB(mb))
                    return null;
                return _DB.GetDBLastTime();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 获取所有账号的邮件
        /// </summary>
        public void GetAllAccountMailsFromDB(ref List<Mail> mailList, MailBox mb)
        {
            // Appends to mailList rather than clearing it: first the box in the current folder,
            // then the same box in each sub folder of the main folder.
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            string OldUserFolderName = this.UserFolderName;
            GetMailListFromDB(ref mailList, mb);

            // Sub folders also include the per-mail folders that SaveMailToIS creates under the
            // main folder. The existence check below skips any folder without this box's database.
            string[] userFolders = isf.GetDirectoryNames(MainUserFolderName + "/*");
            foreach (string s in userFolders)
            {
                MailBox mbCur = mb;
                if (mb == MailBox.UnRead)
                {
                    mbCur = MailBox.MailList;
                }
                if (this._DB.IsDBExist((MainUserFolderName + "/" + s + "/" + GetDBNameOfMailbox(mbCur))))
                {
                    this.UserFolderName = MainUserFolderName + "/" + s;
                    GetMailListFromDB(ref mailList, mb);
                    // UserFolderName is restored after each sub folder, so the next path is built
                    // from the original.
                    this.UserFolderName = OldUserFolderName;
                }
            }
        }
        /// <summary>
        /// 选择邮箱文件夹
        /// </summary>
        public void GetMailList(ref List<Mail> mailList, MailBox mb)
        {
            // Clears the list first. When a global user is selected, only that user's folder is
            // read; otherwise every account folder is merged.
            mailList.Clear();
            if (IsSelectedSubMail())
            {
                CreateSubUserFolder(Utility.GlobalUser);
                GetMailListFromDB(ref mailList, mb);
            }
            else
            {
                GetAllAccountMailsFromDB(ref mailList, mb);
            }
        }

        /// <summary>
        /// 从邮件MailBoxDB中读取邮件列表
        /// </summary>
        public void GetMailListFromDB(ref List<Mail> list, MailBox mb)
        {
            DBGrid dg = null;
            // UnRead reads the MailList database filtered on Unread=True, which matches the 'True'
            // text that ComposedInsertMail stores.
            if (mb == MailBox.UnRead)
            {
                if (!CreateMailDB(MailBox.MailList))
                    return;
                dg = _DB.Select("Subject,From,To,Bcc,CC,Time,UID,"
                    + "HasAttachment,SavedFolder,BodyUId,Unread,Mailbox,AttachmentUris,HasDownloaded,"
                    + "BelongMailBox,BodyType,ForwardUID|Unread=True");
            }
            else
            {
                if (!CreateMailDB(mb))
                    return;
                // Body is not selected for list views; ReadMail fetches it when a mail is opened.
                dg = _DB.Select("Subject,From,To,Bcc,CC,Time,UID,"
                    + "HasAttachment,SavedFolder,BodyUId,Unread,Mailbox,AttachmentUris,HasDownloaded,"
                    + "BelongMailBox,BodyType,ForwardUID");
            }
            if (dg == null)
                return;
            for (int i = 0; i < dg.RowCount; i++)
            {
                DBRow row = dg.GetRow(i);
                Mail mail = GetMailFromDBRow(row);
                list.Add(mail);
            }
        }

        #endregion
        #region 通信操作
        /// <summary>
        /// 在取消和通信管理器的链接时，需要登出
        /// </summary>
        public void LogOut()
        {
            _HttpMail.LogOut();
        }

        /// <summary>
        /// 根据时间获取新邮件
        /// </summary>
        public void GetNewMail(string time, SendOrPostCallback callback)
        {
            // Starts a server search for mail newer than time, then attaches Newmail_Search.
            // Removing the handler before adding it keeps a single handler attached across
            // repeated calls.
            this._Callback = callback;
            _HttpMail.SearchNewMail(time);
            _HttpMail.SearchNew -= new HttpMailSearchHandler(Newmail_Search);
            _HttpMail.SearchNew += new HttpMailSearchHandler(Newmail_Search);
        }

        /// <summary>
        /// Requests headers one UID at a time. Each request blocks this handler on AllDone until
        /// newMail_ReadHeader sets it or 30 seconds pass, and Reset rearms the event for the next
        /// UID. A Failed header does not set AllDone, so that UID waits the full 30 seconds.
        /// </summary>
        private void Newmail_Search(object send, EventHandlersArgs e)
        {
            if (e.States == States.Success)
            {
                NewMailUidList = e.Result as List<string>;
                if (NewMailUidList != null)
                {
                    if (CreateMailDB(MailBox.MailList))
                    {
                        // The list box's last-time stamp moves to now before the headers are read,
                        // so the next pull searches from this point.
                        _DB.SetDBLastTime(DateTime.Now.ToFileTime().ToString());
                    }
                    // mail_ReadHeader is detached so that headers from this search are handled
                    // only by the new-mail handler, which puts them at the front.
                    _HttpMail.ReadHeader -= new HttpMailReadHeaderhHandler(mail_ReadHeader);
                    _HttpMail.ReadHeader -= new HttpMailReadHeaderhHandler(newMail_ReadHeader);
                    _HttpMail.ReadHeader += new HttpMailReadHeaderhHandler(newMail_ReadHeader);
                    foreach (string uid in NewMailUidList)
                    {
                        _HttpMail.GetMailHeader(uid);
                        AllDone.WaitOne(TimeSpan.FromSeconds(30));
                        AllDone.Reset();
                    }
                }
                // After the loop the callback gets a Closed state with Result 'finish', marking
                // the end of the batch. A null UID list still reports finish, and so does a Failed
                // search below.
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Closed;
                args.ErrCode = 0;
                args.Result = "finish";
                this._Callback(args);
            }
            else if (e.States == States.Failed)
            {
                e.Result = "finish";
                this._Callback(e);
            }
        }

        private void newMail_ReadHeader(object send, EventHandlersArgs e)
        {
            if (e.States == States.Failed)
            {
                this._Callback(e);
            }
            else if (e.States == States.Success)
            {
                Mail newmail = send as Mail;
                newmail.Mailbox = MailBox.MailList;
                // The newest mail goes to the front of the in-memory list and is saved with
                // isFirst true.
                AllAccountsMailList.Insert(0, newmail);
                SaveToMailDB(newmail, false, true);
                this._Callback(e);
                // AllDone is set only after saving, so the next header request starts once this
                // mail is stored.
                this.AllDone.Set();
            }
            else if (e.States == States.Ignor)
            {
                // Ignored headers are still reported and release the wait, but are not saved.
                this._Callback(e);
                this.AllDone.Set();
            }
        }

        /// <summary>
        /// 获取最初的邮件列表
        /// </summary>
        public void GetMail(DateTime time, SendOrPostCallback callback)
        {
            // Fetches the first batch of mail; the batch size comes from GetRecvNum in the app
            // configuration.
            this._Callback = callback;
            if (CreateMailDB(MailBox.MailList))
            {
                // The list box is stamped before searching, as Newmail_Search does for later
                // pulls.
                _DB.SetDBLastTime(DateTime.Now.ToFileTime().ToString());
            }
            SysConfig config = (Application.Current as App).mXmlCfg;
            int number = config.GetRecvNum();
            _HttpMail.SearchMail(number, false, time);
            _HttpMail.Search -= new HttpMailSearchHandler(mail_Search);
            _HttpMail.Search += new HttpMailSearchHandler(mail_Search);
        }

        private void mail_Search(object send, EventHandlersArgs e)
        {
            if (e.States == States.Failed)
            {
                e.Result = "finish";
                this._Callback(e);
            }
            else if (e.States == States.Success)
            {
                // Here the UID list arrives as the sender, whereas the new-mail search reads it
                // from e.Result.
                MailUidList = send as List<string>;
                if (MailUidList != null)
                {
                    this._HttpMail.ReadHeader -= new HttpMailReadHeaderhHandler(mail_ReadHeader);
                    this._HttpMail.ReadHeader += new HttpMailReadHeaderhHandler(mail_ReadHeader);
                    // Same one-at-a-time pattern as Newmail_Search, with up to 30 seconds per
                    // header.
                    foreach (string uid in MailUidList)
                    {
                        _HttpMail.GetMailHeader(uid);
                        AllDone.WaitOne(TimeSpan.FromSeconds(30));
                        AllDone.Reset();
                    }
                }
                EventHandlersArgs Args = new EventHandlersArgs();
                Args.States = States.Closed;
                Args.ErrCode = 0;
                Args.Result = "finish";
                this._Callback(Args);
            }
        }

        private void mail_ReadHeader(object send, EventHandlersArgs e)
        {
            if (e.States == States.Failed)
            {
                this._Callback(e);
            }
            else if (e.States == States.Success)
            {
                Mail newmail = send as Mail;
                newmail.Mailbox = MailBox.MailList;
                // Initial headers are appended in arrival order.
                AllAccountsMailList.Add(newmail);
                SaveToMailDB(newmail, false, false);
                SearchMailCount++;
                this._Callback(e);
                this.AllDone.Set();
            }
            else if (e.States == States.Ignor)
            {
                // An ignored header releases the wait but, unlike in newMail_ReadHeader, is not
                // reported to the callback.
                this.AllDone.Set();
            }
        }
        /// <summary>
        /// 删除邮件
        /// </summary>
        public void DeleteMail(string mailId, SendOrPostCallback callback)
        {
            // Asks the server to move the mail into the folder named by the literal. The local
            // databases are not changed here; MoveMail or RemoveMail handles that separately.
            this._Callback = callback;
            _HttpMail.MoveSelectedMail(mailId, "已删除");
            _HttpMail.Move -= new HttpMaiMoveHandler(HttpMail_Move);
            _HttpMail.Move += new HttpMaiMoveHandler(HttpMail_Move);
        }

        /// <summary>
        /// The callback gets this manager on success and null on failure, not the event args.
        /// </summary>
        private void HttpMail_Move(object send, EventHandlersArgs e)
        {
            if (e.States == States.Success)
            {
                this._Callback(this);
            }
            else if (e.States == States.Failed)
            {
                this._Callback(null);
            }
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        public void SendMail(Mail mail, SendOrPostCallback callback)
        {
            this._Callback = callback;
            // An empty ForwardUID sends a new mail; any other value, null included, forwards.
            if (mail.ForwardUID == string.Empty)
                _HttpMail.SendMail(mail);
            else
                _HttpMail.ForwardMail(mail);
            _HttpMail.Send -= new HttpMailSendHandler(HttpMail_Send);
            _HttpMail.Send += new HttpMailSendHandler(HttpMail_Send);
        }

        /// <summary>
        /// Only final Failed or Success states reach the callback.
        /// </summary>
        private void HttpMail_Send(object send, EventHandlersArgs e)
        {
            if ((e.States == States.Failed)
                || (e.States == States.Success))
            {
                this._Callback(e);
            }
        }
        #endregion

        /// <summary>
        /// Logs in again with the phone number and password from the app configuration.
        /// </summary>
        public void Relogin(SendOrPostCallback callback)
        {
            this._Callback = callback;
            SysConfig config = (Application.Current as App).mXmlCfg;
            _HttpMail.LogIn(config.GetPhoneNum(), config.GetPassword());
            _HttpMail.Open -= new HttpMailLogInHandler(_HttpMail_Open);
            _HttpMail.Open += new HttpMailLogInHandler(_HttpMail_Open);
        }

        /// <summary>
        /// Only a successful login reaches the callback, with this manager as its argument; a
        /// failed login calls nothing.
        /// </summary>
        private void _HttpMail_Open(object send, EventHandlersArgs e)
        {
            if (e.States == States.Success)
            {
                this._Callback(this);
            }
        }

        /// <summary>
        /// 保存邮件到数据库和文档库
        /// </summary>
        public bool SaveMail(Mail mail, MailBox mb)
        {
            // Writes the full mail into its own per-mail database, then records that folder name
            // in the mail's row in box mb. Nothing is saved unless the account folder already has
            // a MailList database.
            string OldUserFolderName = this.UserFolderName;
            string belongMailbox = mail.BelongMailBox;
            belongMailbox = Utility.TrimAngleBracket(belongMailbox);
            if (!IsMainMailAddress(belongMailbox))
            {
                // Sub account mail goes under 'main/<converted address>'.
                this.UserFolderName = MainUserFolderName + "/" + Utility.ConvertString2Base64(belongMailbox);
            }

            if (IsMailDBExist(MailBox.MailList))
            {
                string savedFolder = SaveMailToIS(mail);
                if (savedFolder != null)
                {
                    mail.SavedFolder = savedFolder;
                    // SaveMailToIS left the per-mail database open, so the box database is
                    // reopened before the Update. Update syntax here is 'set|condition'.
                    _DB.CreateDB(UserFolderName + "/" + GetDBNameOfMailbox(mb));
                    String cmd = String.Format("SavedFolder={0}|UID={1}", savedFolder, mail.UID);
                    this.UserFolderName = OldUserFolderName;
                    return _DB.Update(cmd);
                }
            }
            this.UserFolderName = OldUserFolderName;
            return false;
        }

        private string SaveMailToIS(Mail mail)
        {
            // The folder name is the current time as a file-time number. The new database is
            // 'folder/folder' under UserFolderName, and the mail row, body included, is written
            // into it.
            string folderName = DateTime.Now.ToFileTime().ToString();
            try
            {
                IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
                file.CreateDirectory(UserFolderName + "/" + folderName);
                if (_DB.CreateDB(UserFolderName + "/" + folderName + "/" + folderName))
                {
                    mail.SavedFolder = folderName;
                    Dictionary<string, string> parms = ComposedInsertMail(mail, true);
                    _DB.Insert(parms);
                }
            }
            catch
            {
                return null;
            }
            return folderName;
        }
        /// <summary>
        /// 读取邮件正文
        /// </summary>
        public Mail ReadMail(string mailid, MailBox mb)
        {
            // Picks where the body lives: draft, sent and sending rows carry it in the box
            // database, while other boxes point to a per-mail folder through SavedFolder.
            string OldUserFolderName = this.UserFolderName;
            string[] ss = ParserMailUID(mailid);
            this.UserFolderName = this.CombineMailPath(ss, mb);
            string savedFolder = null;
            if (_DB.CreateDB(UserFolderName + "/" + GetDBNameOfMailbox(mb)))
            {
                if ((mb == MailBox.Sending) || (mb == MailBox.Sended) || (mb == MailBox.Draft))
                {
                    Mail mail = GetMailFromDB(mb, mailid);
                    this.UserFolderName = OldUserFolderName;
                    return mail;
                }
                String cmd = String.Format("SavedFolder|UID={0}", mailid);
                DBGrid dbg = _DB.Select(cmd);
                if (dbg.RowCount == 0)
                {
                    this.UserFolderName = OldUserFolderName;
                    return null;
                }
                DBRow row = dbg.GetRow(0);
                for (int i = 0; i < row.CellCount; ++i)
                {
                    DBCell dbc = row.GetValue(i);
                    if (dbc.Name.Equals("SavedFolder"))
                    {
                        savedFolder = dbc.Value;
                        break;
                    }
                }
                // A Deleted row with no saved folder may carry its own body, as written by
                // SaveMailToBoxDBWithBody, so it is read from the box.
                if ((savedFolder == string.Empty) && (mb == MailBox.Deleted))
                {
                    Mail mail = GetMailFromDB(mb, mailid);
                    this.UserFolderName = OldUserFolderName;
                    return mail;
                }
                if (savedFolder != string.Empty)
                {
                    IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
                    // Opens 'user/F/F.xdb' and reads its first row. UID, Unread and Mailbox are
                    // not selected, so the returned mail keeps its defaults for them.
                    if (file.FileExists(UserFolderName + "/" + savedFolder + "/" + savedFolder + ".xdb"))
                    {
                        if (_DB.CreateDB(UserFolderName + "/" + savedFolder + "/" + savedFolder + ".xdb"))
                        {
                            String cmd1 = "From,To,CC,Bcc,Subject,Time,HasAttachment,AttachmentUris,HasDownloaded,SavedFolder,Body," +
                                "BelongMailBox,BodyType,ForwardUID";
                            DBGrid dbg1 = _DB.Select(cmd1);
                            if (dbg1.RowCount == 0)
                            {
                                this.UserFolderName = OldUserFolderName;
                                return null;
                            }
                            DBRow row1 = dbg1.GetRow(0);
                            Mail mail = GetMailFromDBRow(row1);
                            this.UserFolderName = OldUserFolderName;
                            return mail;
                        }
                    }
                }
            }
            this.UserFolderName = OldUserFolderName;
            return null;
        }
        /// <summary>
        /// 将一封邮件从指定的邮箱移到指定的邮箱
        /// </summary>
        public bool MoveMail(string mailid, MailBox srcmb, MailBox desmb)
        {
            // Reads the mail from the source box, deletes its row there, then inserts it into the
            // destination; removal comes before the insert. UnRead maps to MailList as elsewhere.
            MailBox infactBox = srcmb;
            if (srcmb == MailBox.UnRead)
            {
                infactBox = MailBox.MailList;
            }
            Mail mail = GetMailFromDB(infactBox, mailid);
            if (mail != null)
            {
                if (RemoveMailFromDB(mailid, infactBox))
                {
                    if ((srcmb == MailBox.Draft) || (srcmb == MailBox.Sended) || (srcmb == MailBox.Sending))
                    {
                        // A draft, sent or sending mail moved to Deleted keeps its body. If that
                        // insert fails, the plain SaveMailToBoxDB below is tried.
                        if (desmb == MailBox.Deleted)
                        {
                            if (this.SaveMailToBoxDBWithBody(mail, desmb))
                                return true;
                        }
                    }
                    if (SaveMailToBoxDB(mail, desmb))
                        return true;
                }
            }
            return false;
        }

        #region UI操作支援
        /// <summary>
        /// True whenever a global user is set, even when it equals the bound address.
        /// </summary>
        private bool IsSelectedSubMail()
        {
            if (Utility.GlobalUser == null)
                return false;
            return true;
        }

        /// <summary>
        /// Compares converted forms, so the address must match the bound one exactly as a string.
        /// </summary>
        private bool IsMainMailAddress(string addr)
        {
            string temp = Utility.ConvertString2Base64(addr);
            if (this.MainUserFolderName == temp)
            {
                return true;
            }
            return false;
        }

        public static string[] ParserMailUID(string mailId)
        {

            // Both characters are '$', so any run of '$' separates parts and empty parts are
            // dropped. 'u$$a$$b$$c' gives u, a, b, c, while 'u$$a$$$$c' gives only three parts.
            char[] split = { '$', '$' };
            string[] ss = mailId.Split(split, StringSplitOptions.RemoveEmptyEntries);
            return ss;
        }
        
        /// <summary>
        /// Uses the fourth part of a combined UID, the owning account, to choose the folder. Fewer
        /// than four parts, or the main address, give the main folder.
        /// </summary>
        private string CombineMailPath(string[] mailinfo,MailBox mb)
        {
            
            if (mailinfo != null)
            {
                if (mailinfo.Length < 4)
                    return MainUserFolderName;
                string SubUserFolderName = string.Empty;
                // The owner part may be HTML-escaped, so it is unescaped before it is compared and
                // converted.
                SubUserFolderName = Utility.ConvertHtmlTextToAngleBrackets(mailinfo[3]);
                if (!IsMainMailAddress(SubUserFolderName))
                {
                    return MainUserFolderName + "/" + Utility.ConvertString2Base64(SubUserFolderName);
                }
            }

            return MainUserFolderName;
            
        }
        /// <summary>
        /// 设置一封邮件是否被阅读
        /// </summary>
        public void SetRead(string mailId, bool isRead, MailBox mb)
        {
            // UnRead maps to MailList, and the row's folder comes from the UID.
            MailBox mbCur = mb;
            if (mb == MailBox.UnRead)
            {
                mbCur = MailBox.MailList;
            }
            string OldUserFolderName = this.UserFolderName;
            this.UserFolderName = this.CombineMailPath(ParserMailUID(mailId), mbCur);
            if (CreateMailDB(mbCur))
            {
                // Stores the inverse in the Unread column; for example, isRead true writes
                // Unread=False.
                String cmd = String.Format("Unread={0}|UID={1}", Convert.ToString(!isRead), mailId);
                _DB.Update(cmd);
            }
            this.UserFolderName = OldUserFolderName;
        }

        /// <summary>
        /// 根据邮件的日期删除邮箱中过期的邮件
        /// </summary>
        public bool RemoveMailsByTime(DateTime time, MailBox mb)
        {
            // Compares calendar dates only. A mail from the same day as time is kept at any hour,
            // and one from an earlier day is removed. The first failed removal stops the loop and
            // returns false.
            if (CreateMailDB(mb))
            {
                List<Mail> maillist = new List<Mail>();
                GetMailListFromDB(ref maillist, mb);
                foreach (Mail mail in maillist)
                {
                    // Convert.ToDateTime of a null string gives DateTime.MinValue, so a mail
                    // without a Time counts as old.
                    DateTime mailDate = Convert.ToDateTime(mail.Time);
                    if (mailDate.Date < time.Date)
                    {
                        if (!this.RemoveMail(mail.UID, mb))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 返回组合的邮件标识号
        /// </summary>
        public static string CombinedUID(string uid, string from, string to, string belong)
        {
            // Joins the parts with '$$'. For example, ('7','a@x','b@x','c@x') gives
            // '7$$a@x$$b@x$$c@x', which ParserMailUID splits back into four parts and
            // CombineMailPath reads 'c@x' from.
            return uid + "$$" + from + "$$" + to + "$$" + belong;
        }
        #endregion
        #region 附件操作

        /// <summary>
        /// Stores the mail and attachment URI for the download handler, then requests the file.
        /// </summary>
        public void GetMailAttatchment(string attachmentUri, Mail mail, SendOrPostCallback callback)
        {
            this._Callback = callback;
            _Mail = mail;
            _AttatchmentUri = attachmentUri;
            _HttpMail.DownloadAttatchment(attachmentUri);
            _HttpMail.Download -= new HttpMaiDownloadHandler(_HttpMail_Download);
            _HttpMail.Download += new HttpMaiDownloadHandler(_HttpMail_Download);
        }
        /// <summary>
        /// Shares the Download event and handler with GetMailAttatchment; the result's
        /// IsPreviewType decides the saved file name.
        /// </summary>
        public void PreviewMailAttatchment(string attachmentUri, Mail mail, SendOrPostCallback callback)
        {
            this._Callback = callback;
            _Mail = mail;
            _AttatchmentUri = attachmentUri;
            _HttpMail.PreviewAttatchment(attachmentUri);
            _HttpMail.Download -= new HttpMaiDownloadHandler(_HttpMail_Download);
            _HttpMail.Download += new HttpMaiDownloadHandler(_HttpMail_Download);
        }

        /// <summary>
        /// After a success the callback runs whether or not a file was written; a null Body saves
        /// nothing.
        /// </summary>
        private void _HttpMail_Download(object send, EventHandlersArgs e)
        {
            if (e.States == States.Failed)
            {
                this._Callback(e);
            }
            else if (e.States == States.Success)
            {
                AttatchmentBody body = e.Result as AttatchmentBody;
                if (body.Body != null)
                    SaveAttatchment(body.Body, body.IsPreviewType);
                this._Callback(e);
            }
        }
        //保存一个附件到独立存储
        private string SaveAttatchment(byte[] body, bool isPreview)
        {
            // Finds the file name by matching _AttatchmentUri in _Mail's list. A preview keeps the
            // name up to the first '.' and adds '.html', so 'report.v2.pdf' becomes 'report.html'.
            try
            {
                string filename = string.Empty;
                foreach (Attatchment attach in _Mail.AttatchmentList)
                {
                    if (attach.Uri == _AttatchmentUri)
                    {
                        if (isPreview)
                        {
                            string tempfilename = attach.Name;
                            // For a name without '.', IndexOf returns -1 and Substring throws,
                            // which the catch turns into null.
                            filename = tempfilename.Substring(0, tempfilename.IndexOf(".")) + ".html";
                        }
                        else
                        {
                            filename = attach.Name;
                        }
                    }
                }

                string filepath = string.Format("{0}/{1}/{2}", UserFolderName, _Mail.SavedFolder, filename);
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                // CreateNew throws if the file already exists, so saving the same name twice
                // returns null.
                IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(filepath,
                    FileMode.CreateNew, FileAccess.Write, isf);

                isfs.Write(body, 0, body.Length);
                isfs.Close();

                string dbpath = string.Format("{0}/{1}/{2}.xdb", UserFolderName, _Mail.SavedFolder, _Mail.SavedFolder);
                if (_DB.CreateDB(dbpath))
                {
                    // The downloaded list grows by ';name', going from '' to ';a.pdf' to
                    // ';a.pdf;b.html'. It is written to the per-mail database's row for the mail's
                    // UID.
                    _Mail.HasDownloadedAttatchments = _Mail.HasDownloadedAttatchments + ";" + filename;
                    _DB.Update("HasDownloaded=" + _Mail.HasDownloadedAttatchments + "|UID=" + _Mail.UID);
                }
                return filepath;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 从独立存储打开指定的附件
        /// </summary>
        public IsolatedStorageFileStream GetAttacheFileStream(string path)
        {
            // The caller owns the returned stream and must close it; any failure, such as a
            // missing file, gives null.
            try
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(path, FileMode.Open, FileAccess.Read, isf);
                return isfs;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 读取指定的附件，如果在本地有用户下载过了的附件的话
        /// </summary>
        public char[] ReadAttatchment(string path)
        {
            // Depends on _Mail from a prior attachment request. When To is an address other than
            // the bound one, UserFolderName switches to that sub folder and stays there.
            try
            {
                string realFolderName;
                if (_Mail.To != null)
                {
                    realFolderName = Utility.TrimAngleBracket(_Mail.To);
                    if (!IsMainMailAddress(realFolderName))
                    {
                        this.UserFolderName = MainUserFolderName + "/" + Utility.ConvertString2Base64(realFolderName);
                    }
                }
                string realAttachmentName = path;
                if (_Mail.HasDownloadedAttatchments == string.Empty)
                    return null;
                // Matches downloaded names by the part before the first '.', so path 'report.pdf'
                // finds 'report.html' or 'report.pdf'. When several names contain it, the last one
                // wins; when none does, the path itself is used.
                string attchmentLikelyName = path.Substring(0, path.IndexOf("."));
                char[] split = { ';' };
                string attachmentListString = _Mail.HasDownloadedAttatchments;
                string[] attachmentList = attachmentListString.Split(split, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in attachmentList)
                {
                    if (name.IndexOf(attchmentLikelyName) >= 0)
                        realAttachmentName = name;
                }
                string filepath = string.Format("{0}/{1}/{2}", UserFolderName, _Mail.SavedFolder, realAttachmentName);
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(filepath,
                    FileMode.Open, FileAccess.Read, isf);
                // Reads the file as text through StreamReader and returns its characters.
                StreamReader sr = new StreamReader(isfs);
                char[] buffer = new char[(int)isfs.Length];
                sr.Read(buffer, 0, ((int)isfs.Length));
                sr.Close();
                isfs.Close();
                return buffer;


            }
            catch
            {
                return null;
            }
        }
        #endregion
        #region 定时拉取邮件

        /// <summary>
        /// Each tick runs on the dispatcher thread and calls GetNewMail with the list box's
        /// last-time stamp, which Newmail_Search moves forward.
        /// </summary>
        public void PullMailByTime(TimeSpan ts, SendOrPostCallback callback)
        {
            _PullMailCallback = callback;
            // A new timer is created on each call, and StopPullMail stops only this latest one.
            _PullMailTimer = new DispatcherTimer();
            _PullMailTimer.Interval = ts;
            _PullMailTimer.Tick += new EventHandler(_PullMailTimer_Tick);
            _PullMailTimer.Start();
        }
        void _PullMailTimer_Tick(object sender, EventArgs e)
        {
            // A null time, from a box that cannot be opened, is passed on as is.
            string fileTime = GetSaveMailDBFileTime(MailBox.MailList);
            GetNewMail(fileTime,_PullMailCallback);

        }

        public void StopPullMail()
        {
            // Does nothing if pulling was never started.
            if (this._PullMailTimer != null)
                _PullMailTimer.Stop();
        }

        #endregion


    }
}
