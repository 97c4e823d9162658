/*
 * Caches mail lists per mailbox in memory and pages through them, writing changes through
 * MailManager. MailboxPage holds one box's paging numbers, AccountMailPage keeps one MailboxPage
 * per box, and MailDao owns the lists. Two static MailDao instances exist: one built with a null
 * account loads every box from storage, and a per-account one filters the global lists by
 * BelongMailBox, so both hold the same Mail objects. Removals and moves update storage first, then
 * this instance's lists, then the other instance through OtherMailDaos; the UnRead box is never
 * stored and is rebuilt from MailList on each request.
 */
using System;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using Wellevio.XMLDB;


namespace Wellevio.Dao
{
    /// <summary>
    /// Paging state for one mailbox: the page count comes from TotalMailNum and MailNumInPage by
    /// rounding up, and CurPageIdx is zero-based.
    /// </summary>
    public class MailboxPage
    {
        public int TotalMailNum {get;set;}
        public int TotalPageNum {get;set;}
        public int MailNumInPage {get;set;}
        public int CurPageIdx {get;set;}
        public MailboxPage()
        {
            TotalMailNum = 0;
            TotalPageNum = 0;

            // Page size starts from the configured show number; TotalPageNum stays 0 until
            // RefreshPage, UpdatePage or AdjustPage runs.
            MailNumInPage = new SysConfig().GetShowNum();
            CurPageIdx = 0;
        }

        public void AdjustPage(int numInPage)
        {
            // A page size of 0 is ignored so the division below cannot divide by zero; the page
            // state is left as it was.
            if (numInPage == 0)
            {
                return;
            }

            // Rounds up and resets to the first page: 23 mails at 10 per page give (23 + 9) / 10 =
            // 3 pages.
            TotalPageNum = (TotalMailNum + numInPage -1)/numInPage;
            CurPageIdx = 0;
            MailNumInPage = numInPage;
        }


        /// <summary>
        /// Zero-based item range of the current page; with 10 per page, page 1 spans items 10
        /// through 19, even when fewer mails exist.
        /// </summary>
        public int GetPageBeginIdx()
        {
            return CurPageIdx * this.MailNumInPage;
        }

        public int GetPageEndIdx()
        {
            return ((CurPageIdx + 1) * this.MailNumInPage) - 1;
        }

        public void PrevPage()
        {
            if (CurPageIdx > 0)
            {
                CurPageIdx -= 1;
            }
        }

        public void SetPage(int num)
        {
            // Out-of-range page numbers, including any number when TotalPageNum is 0, are ignored.
            if (num < 0 || num > (TotalPageNum - 1))
            {
                return;
            }
            CurPageIdx = num;
        }

        public void NextPage()
        {
            // Stays on the last page; with TotalPageNum 0 the condition is false and nothing
            // moves.
            if (CurPageIdx < (TotalPageNum -1))
            {
                CurPageIdx += 1;
            }
        }

        /// <summary>
        /// Like UpdatePage, but always returns to the first page.
        /// </summary>
        public void RefreshPage(int totalMailNum)
        {
            this.TotalMailNum = totalMailNum;
            this.TotalPageNum = (TotalMailNum + this.MailNumInPage -1) / this.MailNumInPage;
            this.CurPageIdx = 0;
        }

        /// <summary>
        /// Keeps the current page when it still exists and clamps it otherwise: on page index 2
        /// with 10 per page, a drop to 15 mails gives 2 pages and moves CurPageIdx to 1.
        /// </summary>
        public void UpdatePage(int total)
        {
            this.TotalMailNum = total;
            this.TotalPageNum = (TotalMailNum + this.MailNumInPage - 1) / this.MailNumInPage;
            if (TotalPageNum == 0)
            {
                this.CurPageIdx = 0;
                return;
            }
            if (CurPageIdx > (TotalPageNum - 1))
            {
                this.CurPageIdx = TotalPageNum - 1;
            }
        }
    }

    /// <summary>
    /// Paging state for the six boxes; GetAccountMailPageInstance builds a new object on every
    /// call, so each MailDao owns its own.
    /// </summary>
    public class AccountMailPage
    {
        public Dictionary<MailBox, MailboxPage> MboxPagesCfg;


        public string CurAccount { get; set; }

        private AccountMailPage(string account)
        {
            CurAccount = account;

            MboxPagesCfg = new Dictionary<MailBox, MailboxPage>();
            MboxPagesCfg.Add(MailBox.UnRead, new MailboxPage());
            MboxPagesCfg.Add(MailBox.MailList, new MailboxPage());
            MboxPagesCfg.Add(MailBox.Draft, new MailboxPage());
            MboxPagesCfg.Add(MailBox.Sended, new MailboxPage());
            MboxPagesCfg.Add(MailBox.Sending, new MailboxPage());
            MboxPagesCfg.Add(MailBox.Deleted, new MailboxPage());
        }

        /// <summary>
        /// Returns null for a box without an entry; the constructor adds all six boxes.
        /// </summary>
        public MailboxPage GetMailboxPageCfg(MailBox mb)
        {
            if (MboxPagesCfg.ContainsKey(mb))
            {
                return MboxPagesCfg[mb];
            }
            return null;
        }

        public void RefreshPageCfg(MailBox mb, int total)
        {
            MailboxPage pageCfg = GetMailboxPageCfg(mb);
            if (pageCfg != null)
            {
                pageCfg.RefreshPage(total);
            }
        }


        public static AccountMailPage GetAccountMailPageInstance(string account)
        {
            return new AccountMailPage(account);
        }

        /// <summary>
        /// Applies the new page size to every box, which also sends each box back to its first
        /// page; a size of 0 leaves all boxes unchanged.
        /// </summary>
        public void AdjustNewPageCfg(int numInPage)
        {
            if (MboxPagesCfg != null)
            {
                MailboxPage cfg;
                foreach(KeyValuePair<MailBox,MailboxPage> item in MboxPagesCfg)
                    {
                        cfg = item.Value;
                        cfg.AdjustPage(numInPage);
                    }
            }
        }

    }

    public class MailDao
    {
        /// <summary>
        /// Cached lists per stored box; the unread view is not stored and is derived from MailList.
        /// </summary>
        private List<Mail> MailList;
        private List<Mail> DraftList;
        private List<Mail> SendedList;
        private List<Mail> SendingList;
        private List<Mail> DeletedList;
        public string CurAccount { get; set; }
        private MailManager MailMgr;
        private AccountMailPage MailPages;

        /// <summary>
        /// Instance with a null account that holds every account's mails; per-account instances are
        /// filled from it.
        /// </summary>
        private static MailDao g_AllMailDao = null;
        /// <summary>
        /// Instance for the most recently requested account; it is replaced when a different
        /// account is requested.
        /// </summary>
        private static MailDao g_MailDao = null;

        

        private MailDao(String account)
        {
            CurAccount = account;
            MailList = null;
            DraftList = null;
            SendedList = null;
            DeletedList = null;
            MailMgr = MailManager.GetInstance();
            // MailPages must exist before LoadMailsOfAccount, which refreshes page totals in the
            // global case.
            MailPages = AccountMailPage.GetAccountMailPageInstance(account);
            LoadMailsOfAccount();
        }

        /// <summary>
        /// Returns the live paging object, so changes made through it affect this instance's
        /// paging.
        /// </summary>
        public AccountMailPage GetTombstonePages()
        {
            return this.MailPages;
        }

        /// <summary>
        /// Adjusts only the instance for Utility.GlobalUser, or the global one when that is null,
        /// creating instances if needed; returns true when the instance and its paging object are
        /// found.
        /// </summary>
        public static bool AjustPagesByShownum(int numInPage)
        {      
            MailDao dao = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if(dao != null)
            {
                AccountMailPage pages = dao.GetTombstonePages();
                if (pages != null)
                {
                    pages.AdjustNewPageCfg(numInPage);
                    return true;
                }
            }
            return false;

        }

        public MailboxPage GetPageCfgOfMailBox(MailBox mb)
        {
            MailboxPage cfg = null;
            if (MailPages != null)
            {
                cfg = MailPages.GetMailboxPageCfg(mb);
            }
            return cfg;
        }

        /// <summary>
        /// Fills maillist with the current page of box mb, editing the collection in place.
        /// GetListOfBox first brings the box's TotalMailNum in line with the list size, so with 23
        /// mails, 10 per page and page index 2, start is 20 and num is min(23 - 20, 10) = 3.
        /// </summary>
        public bool LoadCurPageOfBox(ref ObservableCollection<Mail> maillist, MailBox mb)
        {
            bool retVal = true;
            List<Mail> tmpList = GetListOfBox(mb);
            
            // An empty or missing box clears the collection and still counts as success.
            if (tmpList == null || tmpList.Count <= 0) 
            { 
                maillist.Clear(); 
                return true; 
            }
            
            MailboxPage cfg = MailPages.GetMailboxPageCfg(mb);
            if (cfg == null)
            {
                return false;
            }
            int start = cfg.CurPageIdx * cfg.MailNumInPage;
            int num_remain = cfg.TotalMailNum - cfg.CurPageIdx * cfg.MailNumInPage;
            int num = num_remain < cfg.MailNumInPage ? num_remain : cfg.MailNumInPage;

            // A page index past the end makes num negative; the collection is then left untouched
            // and false is returned.
            if (start < 0 || num < 0)
            {
                return false;
            }

            List<Mail> newList = tmpList.GetRange(start, num);
            if (newList == null || newList.Count <= 0)
            {
                maillist.Clear();
            }
            else
            {
                int newcnt = newList.Count;
                int oldcnt = maillist.Count;

                // The collection is edited rather than rebuilt: surplus items are dropped from the
                // end, positions holding a different Mail are replaced, and missing ones are
                // appended, so positions already holding the same Mail are not touched.
                if (oldcnt > newcnt)
                {
                    for (int i = newcnt; i < oldcnt; i++)
                    {
                        if (maillist.Count > 0)
                        {
                            maillist.RemoveAt(maillist.Count - 1);
                        }
                    }
                }

                oldcnt = maillist.Count;
                for (int i = 0; i < oldcnt; i++)
                {
                    if (newList[i] != maillist[i])
                    {
                        maillist.Remove(maillist[i]);
                        maillist.Insert(i, newList[i]);
                    }
                }

                for (int i = oldcnt; i < newcnt; i++)
                {
                    maillist.Add(newList[i]);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Page bounds are enforced by MailboxPage, so these report true even when the page does
        /// not change.
        /// </summary>
        public bool GotoPrePageOfBox(MailBox mb)
        {
            MailboxPage cfg = MailPages.GetMailboxPageCfg(mb);
            cfg.PrevPage();
            
            return true;
        }

        public bool GotoNextPageOfBox(MailBox mb)
        {
            MailboxPage cfg = MailPages.GetMailboxPageCfg(mb);
            cfg.NextPage();

            return true;
        }

        /// <summary>
        /// Counts the cached lists directly without touching paging; Sending has no case and gives
        /// 0, and UnRead builds the filtered list to count it.
        /// </summary>
        public int GetMailNumOfBox(MailBox mb)
        {
            int total = 0;
            switch (mb)
            {
                case MailBox.UnRead:
                    total = GetUnreadlistCount();
                    break;
                case MailBox.MailList:
                    if (MailList != null)
                    {
                        total = MailList.Count;
                    }                    
                    break;
                case MailBox.Draft:
                    if (DraftList != null)
                    {
                        total = DraftList.Count;
                    }
                    break;
                case MailBox.Sended:
                    if (SendedList != null)
                    {
                        total = SendedList.Count;
                    }
                    break;
                case MailBox.Deleted:
                    if (DeletedList != null)
                    {
                        total = DeletedList.Count;
                    }
                    break;
            }

            return total;
        }

        /// <summary>
        /// Builds a new sorted list of MailList entries flagged Unread on every call, so flag
        /// changes show at once; returns null when MailList is missing or empty, and as a side
        /// effect syncs MailList's paging total.
        /// </summary>
        private List<Mail> GetUnreadList()
        {
            List<Mail> unreadList = null;

            List<Mail> tmpList = GetListOfBox(MailBox.MailList);
            if (tmpList != null && tmpList.Count > 0)
            {
                unreadList = new List<Mail>();
                foreach(Mail mail in tmpList)
                {
                    if(mail.Unread)
                    {
                        unreadList.Add(mail);
                    }
                }
                unreadList.Sort();
            }
            return unreadList;
        }

        private int GetUnreadlistCount()
        {
            int cnt = 0;
            List<Mail> unreadList = GetUnreadList();
            if (unreadList != null)
            {
                cnt = unreadList.Count;
            }
            return cnt;
        }

        /// <summary>
        /// Returns a new list holding the same Mail objects as the box, never null; edits to the
        /// returned list do not change the cache, but edits to its mails do.
        /// </summary>
        public List<Mail> GetDupMListOfBox(MailBox mb)
        {
            List<Mail> maillist = new List<Mail>();
            List<Mail> tmpList = GetListOfBox(mb);
            
            if (tmpList != null && tmpList.Count > 0)
            {
                foreach (Mail mail in tmpList)
                {
                    maillist.Add(mail);
                }
            }

            return maillist;
        }

        private void LoadMailsOfAccount()
        {
            if (CurAccount == null)
            {
                //Account is null, then global instance, load mails of all account;
                MailList = new List<Mail>();
                // Each stored box is loaded from MailManager, sorted, and its paging reset to the
                // first page; SendingList is loaded without sorting or a paging refresh.
                LoadMailListFromDB(ref MailList, MailBox.MailList);
                MailList.Sort();
                MailPages.RefreshPageCfg(MailBox.MailList, MailList.Count);

                DraftList = new List<Mail>();
                LoadMailListFromDB(ref DraftList, MailBox.Draft);
                DraftList.Sort();
                MailPages.RefreshPageCfg(MailBox.Draft, DraftList.Count);

                SendedList = new List<Mail>();
                LoadMailListFromDB(ref SendedList, MailBox.Sended);
                SendedList.Sort();
                MailPages.RefreshPageCfg(MailBox.Sended, SendedList.Count);

                SendingList = new List<Mail>();
                LoadMailListFromDB(ref SendingList, MailBox.Sending);

                DeletedList = new List<Mail>();
                LoadMailListFromDB(ref DeletedList, MailBox.Deleted);
                DeletedList.Sort();
                MailPages.RefreshPageCfg(MailBox.Deleted, DeletedList.Count);
            }
            else
            {
                // Per-account instances copy from the global lists, which GetMailDaoInstance
                // creates first; without them the lists stay null.
                if (g_AllMailDao == null)
                {
                    NELog.LogMsg(LogLevel.ERROR, "g_AllMailDao not exist!");
                    return;
                }

                // The filtered lists are new but hold the same Mail objects as the global lists,
                // so flag changes made through either instance are seen by both. Source order is
                // kept, and paging totals are not set here; GetListOfBox corrects them on first
                // access.
                MailList = new List<Mail>();
                foreach (Mail m in g_AllMailDao.MailList)
                {
                    if (m.BelongMailBox == CurAccount)
                    {
                        MailList.Add(m);
                    }
                }

                DraftList = new List<Mail>();
                foreach (Mail m in g_AllMailDao.DraftList)
                {
                    if (m.BelongMailBox == CurAccount)
                    {
                        DraftList.Add(m);
                    }
                }

                SendedList = new List<Mail>();
                foreach (Mail m in g_AllMailDao.SendedList)
                {
                    if (m.BelongMailBox == CurAccount)
                    {
                        SendedList.Add(m);
                    }
                }

                SendingList = g_AllMailDao.SendingList.FindAll(m => m.BelongMailBox == CurAccount);

                DeletedList = new List<Mail>();
                foreach (Mail m in g_AllMailDao.DeletedList)
                {
                    if (m.BelongMailBox == CurAccount)
                    {
                        DeletedList.Add(m);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live cached list, not a copy, so callers that insert or remove change the
        /// cache directly. Before returning, the box's paging total is synced with the list size
        /// through UpdatePage, which clamps the current page; every box that yields a list here has
        /// a paging entry.
        /// </summary>
        private List<Mail> GetListOfBox(MailBox mb)
        {
            List<Mail> rtnList = null;
            MailboxPage cfg;
            switch (mb)
            {
                case MailBox.UnRead:
                    rtnList = GetUnreadList();
                    break;
                case MailBox.MailList:
                    rtnList = MailList;
                    break;
                case MailBox.Draft:
                    rtnList = DraftList;
                    break;
                case MailBox.Sended:
                    rtnList = SendedList;
                    break;
                case MailBox.Sending:
                    rtnList = SendingList;
                    break;
                case MailBox.Deleted:
                    rtnList = DeletedList;
                    break;
            }
            if (rtnList == null)
            {
                return rtnList;
            }
            cfg = MailPages.GetMailboxPageCfg(mb);

            if (cfg.TotalMailNum != rtnList.Count)
            {
                cfg.UpdatePage(rtnList.Count);
            }
            
            return rtnList;
        }

        /// <summary>
        /// MailManager fills the list passed by reference; false only when no MailManager was
        /// obtained.
        /// </summary>
        private bool LoadMailListFromDB(ref List<Mail> mailList, MailBox mb)
        {
            if (MailMgr == null)
            {
                return false;
            }
            MailMgr.GetMailList(ref mailList, mb);
            return true;
        }

        /// <summary>
        /// Linear search for the first mail whose UID equals mailID; null for a null list, a null
        /// ID or no match.
        /// </summary>
        private Mail GetMailItemByID(List<Mail> list, string mailID)
        {
            Mail retMail = null;

            if (list == null || mailID == null)
            {
                return retMail;
            }
            foreach (Mail mail in list)
            {
                if (mail.UID == mailID)
                {
                    retMail = mail;
                    break;
                }
            }
            return retMail;
        }

        private bool DeleteMailFromMBoxList(MailBox mb, string mailID)
        {
            // UnRead is a view over MailList, so removal acts on MailList.
            MailBox inbox = mb;
            if (inbox == MailBox.UnRead)
            {
                inbox = MailBox.MailList;
            }

            List<Mail> mailList = GetListOfBox(inbox);
            if (mailList == null)
            {
                return false;
            }

            Mail mail = GetMailItemByID(mailList, mailID);
            if (mail != null)
            {
                mailList.Remove(mail);
                return true;
            }
            return false;
        }

        public Mail GetMailItemOfBoxByID(MailBox mb, string mailID)
        {
            List<Mail> tmp = GetListOfBox(mb);
            if (tmp == null)
            {
                return null;
            }

            return GetMailItemByID(tmp, mailID);

        }

        private bool SetCacheMailInListReadFlag(MailBox mb, string mailID, bool bSetReaded)
        {
            List<Mail> maillist = GetListOfBox(mb);

            if (maillist == null)
            {
                
                return false;
            }

            Mail mail = GetMailItemByID(maillist, mailID);
            if (mail != null)
            {
                // Changes the cached Mail object itself, which any list sharing it sees.
                mail.Unread = !bSetReaded;
                return true;
            }
            return false;

        }

        private bool InsertMailToMBoxList(MailBox mb, Mail mail)
        {
            List<Mail> mailList = GetListOfBox(mb);
            if (mailList == null || mail == null)
            {
                return false;
            }

            // The final position comes from the Mail ordering used by Sort, not from the insert at
            // 0; a mail already in the list is added again.
            mailList.Insert(0,mail);
            mailList.Sort();
            
            
            return true;

        }

        private bool InsertMailToBoxById(string mailId, MailBox srcBox, MailBox destBox)
        {
            // Only the same-box check maps UnRead to MailList; the lookups below use the boxes as
            // given.
            MailBox srcBO = (srcBox == MailBox.UnRead) ? MailBox.MailList : srcBox;
            MailBox destBO = (destBox == MailBox.UnRead) ? MailBox.MailList : destBox;
            if (srcBO == destBO)
            {
                return true;
            }


            List<Mail> srcList = GetListOfBox(srcBox);
            if (srcList == null)
            {
                return false;
            }

            Mail mail = GetMailItemByID(srcList, mailId);
            if (mail == null)
            {
                return false;
            }
            return InsertMailToMBoxList(destBox, mail);
        }

        /// <summary>
        /// 所有帐户与当前帐户的缓存实例中，除本实例之外的那些
        /// </summary>
        private IEnumerable<MailDao> OtherMailDaos()
        {
            // Skips null and this instance, so a static instance sees at most the other one, while
            // an instance already replaced by GetMailDaoInstance sees both.
            return new MailDao[] { g_AllMailDao, g_MailDao }.Where(dao => dao != null && dao != this);
        }

        public bool RemoveMail(string mailId, MailBox mb)
        {
            bool retVal = true;


            if (MailMgr == null)
            {
                return false;
            }

            MailBox inbox = (mb == MailBox.UnRead) ? MailBox.MailList : mb;
            // Storage is changed first, and the caches are touched only when MailMgr.RemoveMail
            // succeeds. The result then reflects only this instance's cache removal; removals from
            // the other instances have their results ignored.
            if (retVal = MailMgr.RemoveMail(mailId, inbox))
            {
                retVal = DeleteMailFromMBoxList(inbox, mailId);
                foreach (MailDao dao in OtherMailDaos())
                    dao.DeleteMailFromMBoxList(inbox, mailId);
            }

            return retVal;
        }



        private bool SetMailReadFlag(MailBox mb, string mailId, bool bSetReaded)
        {
            if (MailMgr == null)
            {
                return false;
            }

            MailBox inbox = (mb == MailBox.UnRead) ? MailBox.MailList : mb;

            // The result reports only that MailMgr exists; neither SetRead's outcome nor whether
            // the cached mail was found is checked.
            MailMgr.SetRead(mailId, bSetReaded, inbox);

            // Only this instance's list is searched, but because the Mail object is shared, the
            // other instance sees the new flag too if it holds that mail.
            SetCacheMailInListReadFlag(inbox, mailId, bSetReaded);

            return true;
        }

        public bool SetMailReaded(MailBox mb, string mailId)
        {
            return SetMailReadFlag(mb, mailId, true);
        }

        public bool SetMailUnRead(MailBox mb, string mailId)
        {
            return SetMailReadFlag(mb, mailId, false);
        }

        public bool RecoverMail(string mailId)
        {
            bool retVal = true;

            // The mail returns to the box recorded in its Mailbox property, which SaveMail sets
            // for Draft, Sending and Sended.
            Mail deletedMail = GetMailItemOfBoxByID(MailBox.Deleted, mailId);
            if (deletedMail == null)
            {
                retVal = false;
            }
            else
            {
                MailBox orgBox = deletedMail.Mailbox;
                retVal = MoveMailBetweenBox(mailId, MailBox.Deleted, orgBox);
            }

            return retVal;
        }

        public bool MoveMailBetweenBox(string mailId, MailBox srcBox, MailBox destBox)
        {
            bool retVal = true;

            MailBox inbox = (srcBox == MailBox.UnRead) ? MailBox.MailList : srcBox;
            MailBox outbox = (destBox == MailBox.UnRead) ? MailBox.MailList : destBox;

            if (MailMgr == null)
            {
                retVal = false;
            }
            else if (inbox == outbox)
            {
                retVal = true;
            }
            else
            {
                // The mail must be in this instance's source list before storage is asked to move
                // it; a missing mail returns false without touching storage.
                List<Mail> srcList = GetListOfBox(inbox);
                if (srcList == null)
                {
                    
                    return false;
                }
                Mail mail = GetMailItemByID(srcList, mailId);
                if (mail == null)
                {
                    retVal = false;
                }
                else
                {
                    // After a successful storage move, this cache drops and re-inserts the same
                    // Mail object; another instance gains it only if it held it in the source box,
                    // so a per-account instance for a different account is not changed.
                    if (retVal = MailMgr.MoveMail(mailId, inbox, outbox))
                    {
                        DeleteMailFromMBoxList(inbox, mailId);
                        InsertMailToMBoxList(outbox, mail);
                        foreach (MailDao dao in OtherMailDaos())
                        {
                            if (dao.DeleteMailFromMBoxList(inbox, mailId))
                                dao.InsertMailToMBoxList(outbox, mail);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns false only for a null or empty list; results for single mails are ignored.
        /// </summary>
        public bool AppendNewMailsToMaillist(List<Mail> newMailList)
        {
            if (newMailList == null ||newMailList.Count <= 0)
            {
                return false;
            }

            foreach (Mail m in newMailList)
            {
                AppendNewMailToMailList(m);
            }

            return true;
        }

        /// <summary>
        /// Works on the static instances whatever this instance is: the global MailList always gets
        /// the mail, and the per-account one only when its account equals BelongMailBox. The result
        /// is that of the last insert attempted.
        /// </summary>
        public bool AppendNewMailToMailList(Mail newmail)
        {
            if (newmail == null)
            {
                return false;
            }
            bool retVal = true;
            
            if(g_AllMailDao != null)
            {
                retVal = g_AllMailDao.InsertMailToMBoxList(MailBox.MailList, newmail);
            }
            
            if(g_MailDao != null &&  g_MailDao.CurAccount == newmail.BelongMailBox)
            {
                retVal = g_MailDao.InsertMailToMBoxList(MailBox.MailList, newmail);
            }

            return retVal;
        }

        public bool SaveMail(Mail mail, MailBox destBox)
        {
            // For draft and outgoing boxes the mail gets a combined UID, a read flag and its box
            // before saving, which RecoverMail later relies on.
            if (mail != null && (destBox == MailBox.Draft || destBox == MailBox.Sending || destBox == MailBox.Sended))
            {
                mail.UID = MailManager.CombinedUID(mail.UID, mail.From, mail.To, mail.BelongMailBox);
                mail.Unread = false;
                mail.Mailbox = destBox;
            }

            bool retVal = true;
            if (MailMgr == null)
            {
                retVal = false;
            }
            else if (mail == null)
            {
                // A null mail with a MailManager present counts as success and saves nothing.
                retVal = true;
            }
            else if (retVal = MailMgr.SaveMailToBoxDB(mail, destBox))
            {
                // Only this instance's list receives the saved mail.
                InsertMailToMBoxList(destBox, mail);
            }

            return retVal;
        }

        

        /// <summary>
        /// Writes through MailManager only; the cached lists are not changed.
        /// </summary>
        public bool SaveReadMailContent(Mail mail, MailBox destBox)
        {
            if (MailMgr == null)
            {
                return false;
            }

            return MailMgr.SaveMail(mail, destBox);
        }

        public static MailDao GetMailDaoInstance(string account)
        {
            // The global instance is always created first, because a per-account constructor
            // copies from it.
            if (g_AllMailDao == null)
            {
                g_AllMailDao = new MailDao(null);
            }

            if (account == null)
            {
                return g_AllMailDao;
            }

            if (g_MailDao == null)
            {
                g_MailDao = new MailDao(account);
            }
            else
            {
                // Strings compare by value: asking again for the same account reuses the instance,
                // while a different account builds a new one from the global lists.
                if (g_MailDao.CurAccount != account)
                {
                    g_MailDao = new MailDao(account);
                }
            }


            return g_MailDao;
        }


    }
}
