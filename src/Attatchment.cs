/*
 * Holds one mail attachment's download location, raw character content, name, size text and type
 * text, with no behaviour of its own.
 */
using System;

namespace Wellevio
{
    public class Attatchment
    {
        /// <summary>
        /// 附件路径，以下载附件路径
        /// </summary>
        public string Uri { get; set; }
        public char[] Body { get; set; }
        public string Name { get; set; }
        public string Size { get; set; }
        public string Type { get; set; }
    }
}
