/*
 * Holds an attachment's raw bytes together with its format and a flag that marks it as a preview
 * type.
 */
namespace Wellevio
{
    /// <summary>
    /// 供dao层使用的附件body数据结构
    /// </summary>
    public class AttatchmentBody
    {
        public byte[] Body { get; set; }
        
        public AttatchmentFormat Format { get; set; }

        public bool IsPreviewType { get; set; }
    }
}
