/*
 * Wraps the shared mail services used by the reading and attachment pages: HttpMail for server
 * reads, MailManager for local mail, attachments and sending, and MailDao for saving and moving
 * mail of Utility.GlobalUser. A page stores its callbacks through the Set*Handle methods before
 * calling the matching request method, because preview and download requests are only issued when
 * their callback is set. Results of those requests reach the page through the stored
 * SendOrPostCallback, not through return values, which only tell whether a request was handed off.
 * ClearAllHandle drops every stored callback and the Read subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Wellevio.Dao;
using Wellevio.MailService;
using Wellevio.MailUI;

namespace Wellevio.MailUI
{
    public class MailAccessInterfaceForRWMail
    {
        /// <summary>
        /// Attached to the HttpMail.Read event and kept so the same delegate can be detached later.
        /// </summary>
        HttpMailReadHandler mReadHandle;
        /// <summary>
        /// Callbacks passed as arguments to MailManager by SendMail, DownAttachInMail and
        /// PreviewAttachInMail.
        /// </summary>
        SendOrPostCallback mSendHandle;
        SendOrPostCallback mDownHandle;

        SendOrPostCallback mPreviewHandle;

        HttpMail mHttpMail;
        MailManager mMailManager;

        /// <summary>
        /// Constructor。
        /// </summary>
        public MailAccessInterfaceForRWMail()
        {
            // Both come from GetInstance, so every instance of this class works with the same
            // HttpMail and MailManager objects.
            mHttpMail = HttpMail.GetInstance();
            mMailManager = MailManager.GetInstance();
        }
        /// <summary>
        /// 设置读邮件传入事件。
        /// </summary>
        public void SetReadHandle(HttpMailReadHandler handle)
        {
            // The previous handler is detached first, so this instance keeps at most one
            // subscription on Read; passing null only detaches.
            if (mHttpMail != null && mReadHandle != null)
            {
                mHttpMail.Read -= mReadHandle;
                mReadHandle = null;
            }
            mReadHandle = handle;
            if (mHttpMail != null && mReadHandle != null)
            {
                mHttpMail.Read += mReadHandle;
            }
        }

        public void ClearAllHandle()
        {
            ClearReadHandle();
            ClearSendHandle();
            ClearDownHandle();
            ClearPreviewHandle();
        }
        /// <summary>
        /// 清除读邮件传入事件。
        /// </summary>
        public void ClearReadHandle()
        {
            if (mHttpMail != null && mReadHandle != null)
            {
                mHttpMail.Read -= mReadHandle;
            }
            mReadHandle = null;
        }
        /// <summary>
        /// 设置发件发送成功后的回调事件。
        /// </summary>
        public void SetSendHandle(SendOrPostCallback handle)
        {
            // Replacing the field does not touch requests already issued, since those received the
            // earlier delegate as an argument.
            mSendHandle = null;
            mSendHandle = handle;
        }
        /// <summary>
        /// 撤消发件发送成功后的回调事件。
        /// </summary>
        public void ClearSendHandle()
        {
            mSendHandle = null;
        }
        /// <summary>
        /// 设置附件下载后的回调事件
        /// </summary>
        public void SetDownHandle(SendOrPostCallback handle)
        {
            mDownHandle = null;
            mDownHandle = handle;
        }
        /// <summary>
        /// 撤消附件下载后的回调事件
        /// </summary>
        public void ClearDownHandle()
        {
            mDownHandle = null;
        }

        public void SetPreviewHandle(SendOrPostCallback handle)
        {
            mPreviewHandle = null;
            mPreviewHandle = handle;
        }

        public void ClearPreviewHandle()
        {
            mPreviewHandle = null;
        }

        /// <summary>
        /// 返回邮件实体对象。
        /// </summary>
        /// <param name="id">邮件ID。</param>
        /// <param name="from">发件人</param>
        /// <param name="to">收件人。</param>
        /// <param name="cc">抄送。</param>
        /// <param name="subject">主题。</param>
        /// <param name="body">正文。</param>
        /// <returns>邮件实体对象</returns>
        public Mail MakeMail(string id, string szForwardID, 
            string from, string to, string cc, string szBcc, 
            string time, string subject, string body, 
            Dictionary<string, string> dictAttachment)
        {
            // Builds a plain-text mail in memory; folder and body UId start empty, and
            // HasAttachment is true only for a non-empty dictionary.
            Mail tMail = new Mail();
            tMail.BodyType = BodyType.Plain;

            tMail.From = from;
            tMail.To = to;
            tMail.CC = cc;
            tMail.Bcc = szBcc;

            tMail.SavedFolder = string.Empty;
            tMail.Subject = subject;
            tMail.BodyUId = string.Empty;
            tMail.Body = body;
            tMail.HasAttachment = false;
            tMail.Time = time;
            tMail.UID = id;
            tMail.ForwardUID = szForwardID;
            
            if (dictAttachment != null &&
                dictAttachment.Count > 0 )
            {
                tMail.HasAttachment = true;

                List<Attatchment> szListAttachment = 
                    new List<Attatchment>();
                // Each key becomes an attachment name and its value the URI, e.g. {"a.txt": "u1"}
                // gives one Attatchment with Name "a.txt" and Uri "u1".
                foreach (KeyValuePair<string, string> kvPair in 
                    dictAttachment)
                {
                    Attatchment attT = new Attatchment();
                    attT.Name = kvPair.Key;
                    attT.Uri = kvPair.Value;
                    szListAttachment.Add(attT);
                }

                tMail.AttatchmentList = szListAttachment;
            }

            return tMail;
        }
        /// <summary>
        /// 获取邮件，本地没有时向服务器请求，返回本地邮件或null。
        /// </summary>
        public Mail GetMailByID(string mailID, MailBox aMailBox)
        {
            if (mMailManager != null)
            {
                Mail rtnmail = null;
                // The locally stored copy is tried first.
                rtnmail = mMailManager.ReadMail(mailID, aMailBox);
                if (rtnmail == null)
                {
                    // On a local miss a server read is started and this call still returns null;
                    // the fetched mail is not handed back here.
                    mHttpMail.ReadMail(mailID);
                }
                else
                {
                    // A local hit gets its UID set to the id that was asked for.
                    rtnmail.UID = mailID;
                }
                return rtnmail;
            }
            return null;
        }

        public System.IO.IsolatedStorage.IsolatedStorageFileStream 
            GetAttacheFileStream(string path)
        {
            if (mMailManager != null)
            {
                return mMailManager.GetAttacheFileStream(path);
            }
            return null;
        }

        public char[] GetAttachment(string uri)
        {
            if (mMailManager != null)
            {
                return mMailManager.ReadAttatchment(uri);
            }
            return null;
        }

        public bool PreviewAttachInMail(string attachmentUri, Mail aMail)
        {
            if (mMailManager != null)
            {
                // A preview is requested only when a preview callback is stored, because its
                // result is delivered only through that callback; true means requested, not
                // finished.
                if (mPreviewHandle != null)
                {
                    mMailManager.PreviewMailAttatchment(attachmentUri, aMail, mPreviewHandle);
                    return true;
                }
            }
            return false;
        }
        
        public bool DownAttachInMail(string attachmentUri, Mail aMail)
        {
            if (mMailManager != null)
            {
                // Same rule for downloads: no stored download callback, no request.
                if (mDownHandle != null)
                {
                    mMailManager.GetMailAttatchment(attachmentUri, aMail, mDownHandle);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 发送邮件。
        /// </summary>
        /// <param name="aMail">邮件。</param>
        public bool SendMail(Mail aMail, List<Attatchment> attlist)
        {
            if (mMailManager != null)
            {
                // Unlike preview and download, sending is handed to MailManager even when no send
                // callback is stored.
                mMailManager.SendMail(aMail,
                    mSendHandle);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 发送邮件。
        /// </summary>
        /// <param name="aMail">邮件。</param>
        public bool SendMail(Mail aMail)
        {
            if (mMailManager != null)
            {
                mMailManager.SendMail(aMail,
                    mSendHandle);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 保存邮件内容至指定邮箱。
        /// </summary>
        /// <param name="mail">邮件。</param>
        public bool SaveMailContentToBox2(Mail mail, MailBox aBox)
        {
            // The DAO is fetched per call for the current global user; a null DAO makes the save
            // report false.
            MailDao mailDI = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if (mailDI != null)
            {
                return mailDI.SaveReadMailContent(mail, aBox);
            }
            return false;
        }
        /// <summary>
        /// 保存邮件至指定邮箱。
        /// </summary>
        /// <param name="mail">邮件。</param>
        public bool SaveMailToBox2(Mail mail, MailBox aBox)
        {
            MailDao mailDI = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if (mailDI != null)
            {
                return mailDI.SaveMail(mail, aBox);
            }
            return false;
        }

        /// <summary>
        /// 把邮件移动到已删除文件夹中
        /// </summary>
        public bool DeleteMailFromBox2(string aMailID, MailBox aBox)
        {
            MailDao mailDI = MailDao.GetMailDaoInstance(Utility.GlobalUser);
            if (mailDI != null)
            {
                // Deleting moves the mail from aBox into MailBox.Deleted instead of removing it.
                return mailDI.MoveMailBetweenBox(aMailID , aBox , MailBox.Deleted);
            }
            return false;
        }
    }
}
