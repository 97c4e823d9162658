/*
 * Models one mail message for a WPF view: headers, body, attachments, folder and read state. From,
 * To, Subject, Time and Unread wrap fields and raise PropertyChanged only when the value actually
 * changes, so bound views refresh. The other properties are plain auto-properties that notify
 * nothing. CompareTo orders mails newest first by parsing Time, so sorting a list of Mail puts the
 * latest at the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
namespace Wellevio
{
    public class Mail : IComparable, INotifyPropertyChanged
    {
        /// <summary>
        /// Public backing fields for the notifying properties; assigning them directly changes the
        /// value without raising PropertyChanged.
        /// </summary>
        public string from;
        public string to;
        public string subject;
        public string time;

        bool unread;//是否未读 

        /// <summary>
        /// Sets every text property to empty so bindings and comparisons never start with null.
        /// AttatchmentList and AttatchmentImage stay null, so callers must check them. Unread
        /// starts true, and because the field defaults to false, that assignment raises a
        /// notification before any handler can be attached.
        /// </summary>
        public Mail()
        {
            From = string.Empty;
            To = string.Empty;
            CC = string.Empty;
            Bcc = string.Empty;
            Subject = string.Empty;
            Body = string.Empty;
            BodyUId = string.Empty;
            BodyType = BodyType.Unknow;
            Time = string.Empty;
            UID = string.Empty;
            HasAttachment = false;
            AttatchmentImage = null;
            AttatchmentList = null;
            SavedFolder = string.Empty;
            Unread = true;
            Mailbox = MailBox.Unknown;
            HasDownloadedAttatchments = string.Empty;
            BelongMailBox = string.Empty;
            ForwardUID = string.Empty;
        }
        /// <summary>
        /// 属于的代收邮箱  主要针对代收箱中的转发功能
        /// </summary>
        public string BelongMailBox { get; set; }

        /// <summary>
        /// 发件人
        /// </summary>
        public string From
        {
            get { return from; }
            set
            {
                // String != compares content, so assigning equal text raises nothing. The field is
                // set before the event, so handlers read the new value.
                if (from != value)
                {
                    from = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("From"));
                }
            }
        }

        /// <summary>
        /// 收件人
        /// </summary>
        public string To
        {
            get { return to; }
            set
            {
                if (to != value)
                {
                    to = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("To"));
                }
            }
        }
        /// <summary>
        /// 抄送
        /// </summary>
        public string CC { get; set; }
        /// <summary>
        /// 密送
        /// </summary>
        public string Bcc { get; set; }

        /// <summary>
        /// 主题
        /// </summary>
        public string Subject
        {
            get { return subject; }
            set
            {
                if (subject != value)
                {
                    subject = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Subject"));
                }
            }
        }
        /// <summary>
        /// 正文
        /// </summary>
        public string Body { get; set; }
        public string BodyUId { get; set; }
        public BodyType BodyType { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public string Time
        {
            get { return time; }
            set
            {
                if (time != value)
                {
                    time = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Time"));
                }
            }
        }
        /// <summary>
        /// 邮件UID
        /// </summary>
        public string UID { get; set; }
        public string ForwardUID { get; set; }

        /// <summary>
        /// 附件
        /// </summary>
        public bool HasAttachment { get; set; }
        /// <summary>
        /// 附件List
        /// </summary>
        public List<Attatchment> AttatchmentList { get; set; }
        /// <summary>
        /// 附件图片
        /// </summary>
        public ImageSource AttatchmentImage { get; set; }
        /// <summary>
        /// 保存到的目录
        /// </summary>
        public string SavedFolder { get; set; }
        /// <summary>
        /// 是否未读
        /// </summary>
        public bool Unread
        {
            get { return unread; }
            set
            {
                if (unread != value)
                {
                    unread = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Unread"));
                }
            }
        }

        /// <summary>
        /// 邮件所属文件夹
        /// </summary>
        public MailBox Mailbox { get; set; }
        /// <summary>
        /// 邮件附件是否下载过，NULL表示未下载过
        /// </summary>
        public string HasDownloadedAttatchments { get; set; }

        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a subclass can intercept notifications; does nothing when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion
        /// <summary>
        /// Sorts by Time in descending order: returns -1 when this mail is newer, 1 when older and
        /// 0 when equal. Unparseable times and a null or non-Mail argument count as
        /// DateTime.MinValue, so two unparseable mails compare equal and any parseable time sorts
        /// ahead of them.
        /// </summary>
        public int CompareTo(object obj)
        {
            int temp = 0;
            try
            {
                Mail s = obj as Mail;
                DateTime x;
                // TryParse leaves x at DateTime.MinValue on failure, including the null passed for
                // a non-Mail argument.
                DateTime.TryParse(s == null ? null : s.Time, out x);
                DateTime c;
                DateTime.TryParse(this.Time, out c);
                if (c > x)
                {
                    return -1;//以时间降序排
                }
                else if (c < x)
                {
                    return 1;//以时间降序排
                }
            }
            catch
            {
                return -1;
            }
            return temp;
        }
    }
}
