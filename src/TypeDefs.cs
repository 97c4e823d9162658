/*
 * Value sets shared across the mail client, plus one event delegate; MailBox and BodyType pin
 * explicit numbers because their summaries say those numbers are stored in database columns, while
 * every other enum takes its values from declaration order starting at 0.
 */
namespace Wellevio
{
    /// <summary>
    /// 邮箱类型，数值存于本地数据库（Mailbox列），不可更改
    /// </summary>
    public enum MailBox
    {
        /// <summary>
        /// Zero is also what an unset MailBox field holds, so a default value reads as Unknown.
        /// </summary>
        Unknown = 0,
        UnRead = 1,     // 未读（收件箱中未读邮件的视图）
        MailList = 2,   // 收件箱
        Draft = 3,      // 草稿
        Sending = 4,    // 发件箱
        Sended = 5,     // 已发
        Deleted = 6,    // 废件箱
    }

    /// <summary>
    /// 邮件正文类型，数值存于本地数据库（BodyType列），不可更改
    /// </summary>
    public enum BodyType
    {
        /// <summary>
        /// An unset BodyType field holds 0 and so reads as Unknow.
        /// </summary>
        Unknow = 0,
        Plain = 1,
        HTML = 2,
    }

    /// <summary>
    /// 操作状态：先报告进行中的状态，再报告Success/Failed/Canceled
    /// </summary>
    public enum States
    {
        /// <summary>
        /// Values follow position: None is 0, Success is 4 and Upload is 15, so inserting a member
        /// renumbers every member after it.
        /// </summary>
        None, GettingIP, Canceled, Failed, Success, Sending, Searching, Reading, Ignor,
        Closing, Closed, GettingVerCode, Binding, Downloading, GetCount, Upload,
    }

    /// <summary>
    /// 日志级别，由低到高
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// DEBUG is 0 and ERROR is 4, so comparing levels as numbers follows the low-to-high order.
        /// </summary>
        DEBUG, INFO, KEY_INFO, WARNING, ERROR,
    }

    public enum StringResourceID
    {
        SID_From, SID_FromTxt, SID_MailToSomeBody, SID_Hint, SID_Reply, SID_ReplyAll, SID_MailLoadFailed, SID_ShowAll,
        SID_Recver, SID_Ccer, SID_Bccer, SID_Subject, SID_Attachment, SID_SendFailed, SID_SendSuccess, SID_SaveFailed,
        SID_SaveSuccess, SID_Send, SID_SaveAsDraft, SID_AddCc, SID_AddBcc, SID_RmCc, SID_RmBcc, SID_ToTxt, SID_CcTxt,
        SID_SendTime, SID_InputChinese, SID_WELLEVIOAppend, SID_WarningNeedAddress, SID_SeeAttachment,
        SID_AttachmentLoadFailed, SID_AttachmentPreviewFailed, SID_AttachmetTxt, SID_Exchange, SID_TypeNotSupported,
        SID_LeaveWriteMail, SID_AutoSubject, SID_Transport, SID_Transport2, SID_AttachmentOperator,
        SID_AttachmentDownLoad, SID_AttachmentPreview, SID_AttachmentCancel, SID_DeleteAttachment,
    }

    /// <summary>
    /// 附件格式：图片格式或文本编码
    /// </summary>
    public enum AttatchmentFormat
    {
        Unknown, JPEG, GIF, PNG, GBK, GB2312, GB, UTF8, ANSI, Unicode, UnicodeBig, UnicodeLittle,
    }

    /// <summary>
    /// 文件浏览器中的项目：文件或目录
    /// </summary>
    public enum FileType
    {
        File, Direction,
    }

    public enum MBButton
    {
        LEFT, MIDDLE, RIGHT,
    }

    /// <summary>
    /// 注册绑定页面的状态
    /// </summary>
    public enum iBindUIStatus
    {
        UI_Init, UI_Binding, UI_Canceling,
    }

    /// <summary>
    /// Handlers get the object that raised the change and a FileBrowserEventArg.
    /// </summary>
    public delegate void FileBrowserSelectChangedHander(object sender, FileBrowserEventArg e);
}
