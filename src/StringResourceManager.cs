/*
 * Maps each StringResourceID to a fixed UI string through one switch, so text for mail header
 * labels, compose and reply actions, send and save results, and attachment prompts comes from a
 * single place. Nothing is loaded from resource files: every string is a literal in the code. Some
 * IDs share the same text, and one entry is a format string with a placeholder. An ID without a
 * case falls through to an empty string, so an enum value added without a matching case shows
 * blank text instead of throwing.
 */
using System.Linq;
using Microsoft.Phone.Controls;
using System.Resources;
using System.Windows.Resources;
namespace Wellevio
{
    /// <summary>
    /// Holds no state. All lookups go through the static GetString, so callers never need an
    /// instance.
    /// </summary>
    public class StringResourceManager
    {
        /// <summary>
        /// Returns the literal for the given ID, or string.Empty when no case matches. The result
        /// is never null.
        /// </summary>
        public static string GetString(StringResourceID id)
        {
            switch (id)
            {
                // Both IDs fall through to the same sender label, so changing this text changes
                // both uses.
                case StringResourceID.SID_From:
                case StringResourceID.SID_FromTxt:
                    {
                        return (@"发件人:");
                    }
                case StringResourceID.SID_MailToSomeBody:
                    {
                        // Contains a {0} placeholder meant for string.Format. For example,
                        // formatting it with a contact's address inserts that address where {0}
                        // stands, giving the question about mailing that contact.
                        return "向{0}发邮件吗?";
                    }
                case StringResourceID.SID_Hint:
                    {
                        return "提示";
                    }
                case StringResourceID.SID_Reply:
                    {
                        return "回复";
                    }
                case StringResourceID.SID_ReplyAll:
                    {
                        return "回复所有";
                    }
                case StringResourceID.SID_MailLoadFailed:
                    {
                        return "邮件加载失败:";
                    }
                case StringResourceID.SID_ShowAll:
                    {
                        return "显示所有";
                    }
                // The recipient, copy and blind-copy labels end with a colon, like the other
                // header labels, so a value can follow them directly.
                case StringResourceID.SID_Recver:
                    {
                        return ("收件人:");
                    }
                case StringResourceID.SID_Ccer:
                    {
                        return ("抄送:");
                    }
                case StringResourceID.SID_Bccer:
                    {
                        return ("密送:");
                    }
                case StringResourceID.SID_Subject:
                    {
                        return "主题:";
                    }
                // SID_Attachment and SID_AttachmetTxt return the same text through separate cases,
                // so either one can be changed without affecting the other.
                case StringResourceID.SID_Attachment:
                    {
                        return ("附件:");
                    }
                case StringResourceID.SID_SendFailed:
                    {
                        return "发送失败!";
                    }
                case StringResourceID.SID_SendSuccess:
                    {
                        return "发送成功";
                    }
                case StringResourceID.SID_SaveFailed:
                    {
                        return "保存失败!";
                    }
                case StringResourceID.SID_SaveSuccess:
                    {
                        return "保存成功";
                    }
                case StringResourceID.SID_Send:
                    {
                        return "发送";
                    }
                case StringResourceID.SID_SaveAsDraft:
                    {
                        return "存草稿";
                    }
                // The add and remove entries for copy and blind copy come in pairs, each with its
                // own ID.
                case StringResourceID.SID_AddCc:
                    {
                        return "插入抄送";
                    }
                case StringResourceID.SID_AddBcc:
                    {
                        return "插入密送";
                    }
                case StringResourceID.SID_RmCc:
                    {
                        return "取消抄送";
                    }
                case StringResourceID.SID_RmBcc:
                    {
                        return "取消密送";
                    }
                case StringResourceID.SID_ToTxt:
                    {
                        return "发送至:";
                    }
                case StringResourceID.SID_CcTxt:
                    {
                        return "抄送至:";
                    }
                case StringResourceID.SID_SendTime:
                    {
                        return "发送时间:";
                    }
                case StringResourceID.SID_InputChinese:
                    {
                        return "输入中文";
                    }
                // The only entry whose text is English rather than Chinese.
                case StringResourceID.SID_WELLEVIOAppend:
                    {
                        return "Sent from my WP7 Zenvalor Pushmail Client";
                    }
                case StringResourceID.SID_WarningNeedAddress:
                    {
                        return "请填写必要的收件人信息";
                    }
                case StringResourceID.SID_SeeAttachment:
                    {
                        return "查看附件";
                    }
                case StringResourceID.SID_AttachmentLoadFailed:
                    {
                        return "附件加载失败";
                    }
                case StringResourceID.SID_AttachmentPreviewFailed:
                    {
                        return "获取附件预览数据失败";
                    }
                case StringResourceID.SID_AttachmetTxt:
                    {
                        return "附件:";
                    }
                case StringResourceID.SID_Exchange:
                    {
                        return "改变背景颜色";
                    }
                case StringResourceID.SID_TypeNotSupported:
                    {
                        return "格式目前不支持预览";
                    }
                case StringResourceID.SID_LeaveWriteMail:
                    {
                        return "放弃写邮件?";
                    }
                case StringResourceID.SID_AutoSubject:
                    {
                        return "问题反馈(wphone7)";
                    }
                // SID_Transport and SID_Transport2 differ only in the trailing colon.
                case StringResourceID.SID_Transport:
                    {
                        return "转发";
                    }
                case StringResourceID.SID_Transport2:
                    {
                        return "转发:";
                    }
                case StringResourceID.SID_AttachmentOperator:
                    {
                        return "附件操作";
                    }
                case StringResourceID.SID_AttachmentDownLoad:
                    {
                        return "查看原文";
                    }
                case StringResourceID.SID_AttachmentPreview:
                    {
                        return "预览文件";
                    }
                // Shares its text with no other ID here, although other entries also express
                // cancel actions in their own wording.
                case StringResourceID.SID_AttachmentCancel:
                    {
                        return "取消";
                    }
                case StringResourceID.SID_DeleteAttachment:
                    {
                        return "删除该附件吗？";
                    }
                // Any ID without a case breaks out of the switch to the empty-string return below.
                default:
                    break;
            }

            // string.Empty rather than null lets callers display or concatenate the result without
            // a null check.
            return string.Empty;
        }
    }
}
