using System;

namespace Wellevio
{
    /// <summary>
    /// 文件标记
    /// </summary>
    public class File
    {
        /// <summary>
        /// 文件名字
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public FileType Type { get; set; }

        /// <summary>
        /// 文件的完整路径
        /// </summary>
        public string Path { get; set; }
    }
}
