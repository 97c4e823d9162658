/*
 * Static helpers for checking phone numbers and mail addresses, loading packaged resources by
 * path, decoding GBK, GB2312 and little-endian UTF-16 bytes into strings, reading and writing
 * isolated storage, and reshaping mail addresses and text before sending. The resource loaders
 * share one pattern: GetStream resolves the path, the loader parses the stream and closes it in
 * finally, and when GetStream returns null the loader returns an empty dictionary. The GBK and
 * GB2312 decoders keep their tables in static fields that are built on first use. The pinyin
 * loaders rely on GetStringFromUtfBuf to read each zero-terminated UTF-8 name and to report how
 * far to advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Resources;

using System.IO.IsolatedStorage;
using Mag.ClassLibrary;

namespace Wellevio
{
    public class Utility
    {
        /// <summary>
        /// These decoding tables are built on the first call of GBK2Unicode or GB2Unicode
        /// respectively and reused on every later call.
        /// </summary>
        private static Dictionary<UInt16, char> mGBKTable;
        private static Dictionary<UInt16, char> mGB2312Table;

        //绑定上下文因子
        public static object Helper { get; set; }
        //应用运行状态
        public static WellevioStates WellevioState { get; set; }

        public static string GlobalUser { get; set; }
        #region Regular Expression
        /// <summary>
        /// Trims the input, strips one leading "+86" and then one leading "600", and requires
        /// exactly 11 remaining characters whose first three are in the list; the other eight are
        /// not checked. For example, " +8613812345678 " becomes "13812345678" with prefix "138", so
        /// the result is true.
        /// </summary>
        public static bool IsValidMobileNum(string mobileNum)
        {
            if (mobileNum == null || mobileNum.Trim().Length <= 0)
            {
                return false;
            }

            mobileNum = mobileNum.Trim();

            if (mobileNum.StartsWith("+86"))
            {
                mobileNum = mobileNum.Substring("+86".Length);
            }

            if (mobileNum.StartsWith("600"))
            {
                mobileNum = mobileNum.Substring("600".Length);
            }

            if (mobileNum.Length != 11)
            {
                return false;
            }

            string prefix = mobileNum.Substring(0, 3);

            string[] validPrefixes =
            {
                "130","131","132","133","134","135","136","137","138","139",
                "150","151","152","153","154","155","156","157","158","159",
                "180","181","182","183","184","185","186","187","188","189"
            };

            for (int i = 0; i < validPrefixes.Length; i++)
            {
                if (prefix.Equals(validPrefixes[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsValidEmailAddress(string mailAddress)
        {
            if (mailAddress == null || mailAddress.Trim().Length <= 1)
            {
                return false;
            }
            if (mailAddress.IndexOf("@") > 0)
            {
                return true;
            }
            return false;
        }

        public bool IsNotQiyeEmailAddress(string mailAddress)
        {
            string[] invalidPrefixes =
            {
                "@163.com","@126.com","@yeah.net","@188.com","@vip.163.com","@vip.126.com"
            };

            for (int i = 0; i < invalidPrefixes.Length; i++)
            {
                if (mailAddress.IndexOf(invalidPrefixes[i]) > 0)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion


        /// <summary>
        /// Puts the given path in place of the FileName placeholder in the URI template, then reads
        /// the whole resource as text; StreamReader decodes it as UTF-8 unless a byte order mark
        /// says otherwise. If no resource info comes back, the resulting exception propagates after
        /// the finally block.
        /// </summary>
        public static string GetStringFromFile(string szPathAndName)
        {
            string szUri = "wellevio;componentFileName";
            szUri = szUri.Replace("FileName", szPathAndName);
            string szString = string.Empty;
            StreamReader reader = null;
            try
            {
               
                Uri uri = new Uri(szUri, UriKind.RelativeOrAbsolute);
                StreamResourceInfo info = Application.GetResourceStream(uri);
                reader = new StreamReader(info.Stream);
                szString = reader.ReadToEnd();
            }
            finally
            {
                if (null != reader)
                {
                    reader.Close();
                }
            }
            return szString;
        }

        /// <summary>
        /// Builds num characters, each drawn uniformly from 36 symbols (digits and uppercase
        /// letters). A num of zero or less gives an empty string.
        /// </summary>
        public static string GetRandomId(int num)
        {
            string[] strDic = {"1", "2", "3", "4", "5", "6", "7", "8", "9", "0",
                               "A", "B", "C", "D", "E", "F", "G", "H", "I", "J",
                               "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T",
                               "U", "V", "W", "X", "Y", "Z" };
            string res = string.Empty;

            // Seeding from a GUID hash keeps generators created in quick succession from sharing a
            // seed.
            Random rdd = new Random(Guid.NewGuid().GetHashCode());

            for (int i = 0; i < num; i++)
            {
                int idx = rdd.Next(strDic.Length);

                res += strDic[idx];
            }

            return res;
        }

        /// <summary>
        /// 获取可扩充输出数据流
        /// </summary>
        public static void ExpandToBuffer(byte[] buffer, ref Stream outstream)
        {
            ByteBuffer pBuf = new ByteBuffer();
            pBuf.PushInt((UInt32)buffer.Length);
            outstream.Write(pBuf.ToByteArray(), pBuf.Position, pBuf.Length);
            outstream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// 获取扩充缓冲数据长度
        /// </summary>
        public static UInt32 GetExpandBufferNum(byte[] buffer)
        {
            ByteBuffer pBuf = new ByteBuffer(buffer);
            UInt32 HNum = pBuf.PopUInt();
            return HNum;
        }

        /// <summary>
        /// Null maps to null. The string is UTF-8 encoded before standard Base64, so "A" becomes
        /// "QQ==".
        /// </summary>
        public static string ConvertString2Base64(string str)
        {
            if (str == null)
            {
                return null;
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);

            string ret = Convert.ToBase64String(bytes);

            return ret;

        }

        /// <summary>
        /// Decodes the zero-terminated UTF-8 text that starts at idx and returns its length in
        /// bytes, not counting the terminator; if the buffer has no zero byte, the text ends at the
        /// array's end. For bytes 'a','b',0 at idx, ret becomes "ab" and the return value is 2, so
        /// a caller that adds the return value lands on the terminator.
        /// </summary>
        public static int GetStringFromUtfBuf(byte[] pBuf, int idx, ref string ret)
        {
            int len = 0;

            for (int i = idx; i < pBuf.Length; i++)
            {
                if (pBuf[i] == 0)
                {
                    break;
                }
                len++;
            }

            // The bytes are converted to UTF-16 first and then read as a string; a zero length
            // gives an empty string.
            byte[] pOutBuf = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, pBuf, idx, len);
            
            if (pOutBuf == null)
            {
                ret = string.Empty;
                return len;
            }

            ret = Encoding.Unicode.GetString(pOutBuf, 0, pOutBuf.Length);

            return len;

        }

        public static string UnicodeToUtf8(string szUnicode)
        {
            byte[] utf8Data = Encoding.UTF8.GetBytes(szUnicode);

            return string.Empty;
        }

        /// <summary>
        /// 获取指定程序文件的流
        /// </summary>
        public static Stream GetStream(string szPathAndName)
        {
            string szUri = "wellevio;componentFileName";
            szUri = szUri.Replace("FileName", szPathAndName);

            Uri uri = new Uri(szUri, UriKind.RelativeOrAbsolute);
            StreamResourceInfo info = Application.GetResourceStream(uri);

            if (info != null)
            {
                return info.Stream;
            }

            return null;

        }

        /// <summary>
        /// True only for the CJK Unified Ideographs block, U+4E00 to U+9FFF. Punctuation,
        /// full-width forms and extension blocks give false.
        /// </summary>
        public static bool IsChineseChar(char c)
        {
            bool ret = false;
            int unicode = (int)c;
            if (unicode >= 0x4E00 &&
                unicode <= 0x9FFF)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Parses records made of a two-byte big-endian character code followed by its
        /// zero-terminated UTF-8 pinyin into a character-to-pinyin map. A repeated code makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<char, string> GetPinYinDatabase(string szPathAndName)
        {
            Dictionary<char, string> dic = new Dictionary<char, string>();
            Stream s = null;
            try
            {
                s = GetStream(szPathAndName);
                if (null == s)
                {
                    return dic;
                }

                byte[] buf = new byte[s.Length];

                s.Read(buf, 0, (int)s.Length);
                string szOut = "";
                for (int i = 0; i < s.Length; i++)
                {
                    byte v1 = buf[i];
                    byte v2 = buf[i + 1];
                    char cLow = (char)v2;
                    char cHigh = (char)((char)v1 << 8);
                    char key = (char)(cHigh + cLow);
                    // Index trace for a record at i=0 with pinyin "yi": the code is read from
                    // bytes 0 and 1, and i moves to 2. GetStringFromUtfBuf then returns 2, so i
                    // becomes 4 on the terminator, and the loop's i++ starts the next record at 5.
                    i += 2;
                    szOut = string.Empty;

                    int offset = Utility.GetStringFromUtfBuf(buf, i, ref szOut);

                    dic.Add(key, szOut);

                    i += offset;
                }
               
            }
            finally
            {
                if (null != s)
                {
                    s.Close();
                }
                s = null;
            }
            return dic;
        }

        /// <summary>
        /// Only arrays longer than three bytes are checked for the EF BB BF byte order mark. An
        /// array of exactly those three bytes is decoded as it is.
        /// </summary>
        public static string Utf82Unicode(byte[] utf8Data)
        {
            bool HasBom = false;

            if (utf8Data.Length > 3)
            {
                byte char1 = utf8Data[0];
                byte char2 = utf8Data[1];
                byte char3 = utf8Data[2];
                if (char1 == 0xEF && char2 == 0xBB && char3 == 0xBF)
                {
                    HasBom = true;
                }
            }

            System.Text.UTF8Encoding Utf8ToUnicode = new System.Text.UTF8Encoding();
            if (HasBom)
            {
                return Utf8ToUnicode.GetString(utf8Data, 3, utf8Data.Length - 3);
            }

            return Utf8ToUnicode.GetString(utf8Data, 0, utf8Data.Length);

        }

        /// <summary>
        /// An odd byte count returns an empty string. Otherwise each pair is read low byte first,
        /// so bytes 41 00 give U+0041, 'A'.
        /// </summary>
        public static string UnicodeLittel2Unicode(byte[] unicodeLData)
        {
            StringBuilder uniBuilder = new StringBuilder(unicodeLData.Length);
            if (unicodeLData.Length % 2 != 0)
            {
                return string.Empty;
            }

            for (int i = 0; i < unicodeLData.Length; i += 2)
            {
                byte c1 = unicodeLData[i];
                byte c2 = unicodeLData[i + 1];
                char uniChar = (char)((c2 << 8) | c1);
                uniBuilder.Append(uniChar);
            }
            return uniBuilder.ToString();
        }

        /// <summary>
        /// The table is loaded only once. GetGBKTable returns an empty map for a missing resource;
        /// in that case every byte is dropped and the result is empty.
        /// </summary>
        public static string GBK2Unicode(byte[] gbkData)
        {
            if (null == mGBKTable)
            {
                mGBKTable = GetGBKTable(@"/Res/gbk.tbl");
            }
            if (null == mGBKTable)
            {
                return string.Empty;
            }

            StringBuilder uniBuilder = new StringBuilder(gbkData.Length);

            int i = 0;

            while (i < gbkData.Length)
            {
                UInt16 c = gbkData[i];
                
                i++;
                
                // A byte that is itself a key is taken as a single-byte character. Otherwise it is
                // joined with the next byte as a big-endian key; for example, B0 A1 forms 0xB0A1.
                if (mGBKTable.ContainsKey(c))
                {
                    char uniChar = mGBKTable[c];

                    uniBuilder.Append(uniChar);
                }
                else
                {
                    if (i < gbkData.Length)
                    {
                        UInt16 nextc = gbkData[i];
                        UInt16 key = (UInt16)((c << 8) + nextc);
                        // Only a pair that is found consumes the second byte. If the pair is
                        // unknown, the lead byte is dropped and the following byte is tried again
                        // as a new lead.
                        if (mGBKTable.ContainsKey(key))
                        {
                            i++;
                            char uniChar = mGBKTable[key];

                            uniBuilder.Append(uniChar);
                        }
                    }
                }
            }

            return uniBuilder.ToString();
        }

        /// <summary>
        /// Each two-byte little-endian entry in the file is a GBK key, and its position in the file
        /// is the UTF-16 code it decodes to: the entry at byte offset 6 maps to U+0003. When a key
        /// appears more than once, the first position wins.
        /// </summary>
        public static Dictionary<UInt16, char> GetGBKTable(string szPathAndName)
        {
            Dictionary<UInt16, char> dic = new Dictionary<UInt16, char>();
            Stream s = null;
            try
            {
                s = GetStream(szPathAndName);
                if (null == s)
                {
                    return dic;
                }
                byte[] buf = new byte[2];
                char code = '\0';
                for (int i = 0; i < s.Length; i += 2)
                {
                    s.Read(buf, 0, 2);
                    byte v1 = buf[1];
                    byte v2 = buf[0];
                    UInt16 high = (UInt16)((UInt16)v1 << 8);
                    UInt16 low = (UInt16)v2;
                    UInt16 key = (UInt16)(high + low);
                    if (!dic.ContainsKey(key))
                    {
                        dic.Add(key, code);
                    }

                    code++;
                }
            }
            finally
            {
                if (null != s)
                {
                    s.Close();
                }
                s = null;
            }
            return dic;
        }

        /// <summary>
        /// Performs the same lookup as GBK2Unicode but with the GB2312 table. The difference is
        /// that an unknown two-byte pair consumes both bytes rather than retrying the second one.
        /// </summary>
        public static string GB2Unicode(byte[] gbkData)
        {
            if (null == mGB2312Table)
            {
                mGB2312Table = GetGB2312Table(@"/Res/gb2312.tbl");
            }
            if (null == mGB2312Table)
            {
                return string.Empty;
            }

            StringBuilder uniBuilder = new StringBuilder(gbkData.Length);

            int i = 0;

            while (i < gbkData.Length)
            {
                UInt16 c = gbkData[i];
                i++;
                if (mGB2312Table.ContainsKey(c))
                {
                    char uniChar = mGB2312Table[c];

                    uniBuilder.Append(uniChar);
                }
                else
                {
                    if (i < gbkData.Length)
                    {
                        UInt16 nextc = gbkData[i];
                        UInt16 key = (UInt16)((c << 8) + nextc);
                        if (mGB2312Table.ContainsKey(key))
                        {
                            char uniChar = mGB2312Table[key];

                            uniBuilder.Append(uniChar);
                        }
                        i++;
                    }
                }
            }

            return uniBuilder.ToString();
        }

        /// <summary>
        /// 一个中文的区位码是从 B0A1 到 F7FE，沿行递增，其中高8位取值B0~F7是该区位码的区码，低8位A1~FE是该区位码的位码。
        /// </summary>
        public static Dictionary<UInt16, char> GetGB2312Table(string szPathAndName)
        {
            Dictionary<UInt16, char> dic = new Dictionary<UInt16, char>();
            Stream s = null;
            try
            {
                s = GetStream(szPathAndName);
                if (null == s)
                {
                    return dic;
                }

                UInt16 i;

                for (i = 0; i < 0x80; i++)
                {
                    dic.Add(i, (char)i);
                }

                byte[] buf = new byte[2];

                for (UInt16 codehig = 0; codehig <= (0xF7 - 0xA1); codehig++)
                {
                    // Row start: for codehig 0, keys run from 0xA1A1 to 0xA1FE; for codehig 0x0F,
                    // 0xA1A0 + 0x0F00 + 1 gives 0xB0A1.
                    UInt16 deky = (UInt16)(0xA1A0 + (codehig << 8));
                    UInt16 startkey = (UInt16)(deky + 0x01);

                    UInt16 j = 0;
                    while (j < 94)
                    {
                        s.Read(buf, 0, 2);
                        byte v1 = buf[0];
                        byte v2 = buf[1];
                        UInt16 high = (UInt16)((UInt16)v1 << 8);
                        UInt16 low = (UInt16)v2;
                        char key = (char)(high + low);
                       
                        dic.Add(startkey, key);

                        j++;
                        startkey++;
                    }
                }
            }
            finally
            {
                if (null != s)
                {
                    s.Close();
                }
                s = null;
            }
            return dic;
        }

        /// <summary>
        /// Reads the same record layout as GetPinYinDatabase but inverts it, mapping each
        /// lowercased pinyin to the characters that share it, in file order. Records with an empty
        /// pinyin are skipped, and repeated codes are kept rather than rejected.
        /// </summary>
        public static Dictionary<string, List<char>> GetPinYinDB(string szPathAndName)
        {
            Dictionary<string, List<char>> dic = new Dictionary<string, List<char>>();
            Stream s = null;
            try
            {
                s = GetStream(szPathAndName);
                if (null == s)
                {
                    return dic;
                }

                byte[] buf = new byte[s.Length];

                s.Read(buf, 0, (int)s.Length);
                string szOut = "";
                for (int i = 0; i < s.Length; i++)
                {
                    byte v1 = buf[i];
                    byte v2 = buf[i + 1];
                    char cLow = (char)v2;
                    char cHigh = (char)((char)v1 << 8);
                    char curChar = (char)(cHigh + cLow);
                    i += 2;
                    szOut = string.Empty;

                    int offset = Utility.GetStringFromUtfBuf(buf, i, ref szOut);
                    szOut = szOut.ToLower();
                    if (szOut.Length >= 1)
                    {
                        if (dic.ContainsKey(szOut))
                        {
                            List<char> chlist = dic[szOut];
                            if (null != chlist)
                            {
                                chlist.Add(curChar);
                            }
                        }
                        else
                        {
                            List<char> chlist = new List<char>();
                            chlist.Add(curChar);

                            dic.Add(szOut, chlist);
                        }
                    }

                    i += offset;
                }

            }
            finally
            {
                if (null != s)
                {
                    s.Close();
                }
                s = null;
            }
            return dic;
        }

        /// <summary>
        /// A null array writes nothing. The folder is created when missing, CreateFile replaces any
        /// existing file of that name, and the using block disposes the stream.
        /// </summary>
        public static void SaveToLocalStorage(byte[] rgbData, string szFolder, string szfileName)
        {
            if (null == rgbData)
            {
                return;
            }

            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();

            if (!userStore.DirectoryExists(szFolder))
            {
                userStore.CreateDirectory(szFolder);
            }

            string szFilePath = Path.Combine(szFolder, szfileName);

            using (IsolatedStorageFileStream isoStream = userStore.CreateFile(szFilePath))
            {
                isoStream.Write(rgbData, 0, rgbData.Length);
            }

        }

        /// <summary>
        /// Copies a seekable stream from its current position into an array sized to its full
        /// Length, 10 KB at a time; a 25,000-byte stream is read as 10,240, 10,240 and 4,520 bytes.
        /// An early end of stream leaves the remaining bytes zero, and any exception returns null.
        /// </summary>
        public static byte[] GetAllDataFrom(Stream aStream)
        {
            try
            {
                int nLoadPos = 0;			// where to fill
                int nNeedSize = (int)aStream.Length;
                int nBlockSize = 1024 * 10;	// read at once
                byte[] bytBuf = new byte[nBlockSize];
                byte[] bytData = new byte[aStream.Length];

                while (nNeedSize > 0)
                {
                    int nSizeRead = aStream.Read(bytBuf, 0, nBlockSize);
                    if (nSizeRead <= 0)
                        break;		// EOF

                    for (int i = 0; i < nSizeRead; i++)
                    {
                        bytData[nLoadPos + i] = bytBuf[i];
                    }
                    nLoadPos += nSizeRead;

                    nNeedSize -= nSizeRead;
                }
                return bytData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the folder when it is absent, even though this method only reads. A missing file
        /// makes OpenFile throw, and that exception is not caught here; read errors after the file
        /// opens come back as null from GetAllDataFrom.
        /// </summary>
        public static byte[] LoadFromLocalStorage(string szFolder, string szFileName)
        {
            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();

            if (!userStore.DirectoryExists(szFolder))
            {
                userStore.CreateDirectory(szFolder);
            }

            string szFilePath = Path.Combine(szFolder, szFileName);

            using (IsolatedStorageFileStream isoStream = userStore.OpenFile(szFilePath, FileMode.Open, FileAccess.Read))
            {
                return GetAllDataFrom(isoStream);
            }
        }

        /// <summary>
        /// 将字符串中的&lt;&gt;convert to xml format utility function
        /// </summary>
        public static string ConvertAngleBracketsToHtmlText(string address)
        {
            string temp = address;
            if (temp.IndexOf("<") >= 0)
            {
                string tempstr = temp.Replace("<", "&lt;");
                temp = tempstr.Replace(">", "&gt;");
            }
            return temp;
        }

        /// <summary>
        /// 将字符串中的《》convert to Normal 
        /// </summary>
        public static string ConvertHtmlTextToAngleBrackets(string address)
        {
            string temp = address;
            if (temp.IndexOf("&lt;") >= 0)
            {
                string tempstr = temp.Replace("&lt;", "<");
                temp = tempstr.Replace("&gt;", ">");
            }
            return temp;
        }
        /// <summary>
        /// Base64 编码函数
        /// </summary>
        public static string SpecialBase64Encode(string szPlain)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(szPlain);

            string szMa = Convert.ToBase64String(bytes);

            StringBuilder builder = new StringBuilder(szMa.Length);

            foreach (char c in szMa)
            {
                char c2 = c;
                if (c == '+')
                {
                    c2 = '#';
                }
                else if (c == '/')
                {
                    c2 = '!';
                }
                else if (c == '=')
                {
                    c2 = '-';
                }

                builder.Append(c2);
            }

            return builder.ToString();

        }
        /// <summary>
        /// Base64 解码函数
        /// </summary>
        public static string SpecialBase64Decode(string szMa)
        {
            // Undoes the substitution made by SpecialBase64Encode before decoding. Text that is
            // still not valid Base64 makes Convert.FromBase64String throw FormatException.
            StringBuilder builder = new StringBuilder(szMa.Length);

            foreach (char c in szMa)
            {
                char c2 = c;
                if (c == '#')
                {
                    c2 = '+';
                }
                else if (c == '!')
                {
                    c2 = '/';
                }
                else if (c == '-')
                {
                    c2 = '=';
                }

                builder.Append(c2);
            }

            szMa = builder.ToString();

            byte[] bytes = Convert.FromBase64String(szMa);

            string szPln = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            return szPln;

        }

        public static string TrimAngleBracket(string str)
        {
            string[] strArray = str.Split(',');
            string address = strArray[0];
            int index = strArray[0].IndexOf("<");
            if (index >= 0)
            {
                address = strArray[0].Substring(index+1, strArray[0].Length - index-2);
            }

            return address;
        }

        public static string TrimFirstAndEndAngleBracket(string str)
        {
            string dest = str;
            string[] strArray = str.Split(',');
            foreach (string res in strArray)
            {
                int index = res.IndexOf("<");
                if ( 0 == index )
                {
                    dest = dest.Replace(res, res.Substring(1, res.Length - index -2));
                }
            }
            return dest;
        }

        /// <summary>
        /// 将mail地址列表字符串转换为能够发送或存储的格式
        /// </summary>
        public static string ConvertMailAdressListToSendList(string addressList)
        {
           if (null == addressList || string.Empty == addressList)
           {
               return string.Empty;
           }
           
           string res = addressList;

            res = res.Replace(',', '|');
            res = res.Replace(';', '|');
            if (res.LastIndexOf('|') == (res.Length - 1))
            {
                res = res.Substring(0, res.Length - 1);
            }
            res = res.Replace('|', ',');
            return res;
        }

        public static string ConvertSubjectOrContentToSendFormat(string content)
        {
            if (null == content || string.Empty == content)
            {
                return string.Empty;
            }
            
            // '&' is escaped first, so the '&' in entities added by the later replacements is not
            // escaped again; "a<b & c" becomes "a&lt;b &amp; c".
            content = content.Replace("&", "&amp;");
            content = content.Replace("<", "&lt;");
            content = content.Replace(">", "&gt;");
            content = content.Replace("\"", "&quot;");
            content = content.Replace("'", "&apos;");

            return content;
        }
    }
}
