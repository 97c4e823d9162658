/*
 * Fetches the mail account's contact list from the proxy server through an asynchronous HTTP POST,
 * and can re-read the last saved copy. Download163Contacts reports Downloading, builds an iq
 * request, keeps it in m_command and opens the request stream. The request callback writes that
 * command and starts the response. The response callback cuts the text to start at "<iq", saves it
 * to ContactFile, parses it into Contact objects and reports Success or Failed through
 * m_downloadHandler. Read163ContactList runs the same parser on the saved file without using the
 * network.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Text;
using Microsoft.Phone.Controls;
using System.Xml.Linq;
using System.IO;
using Wellevio.XMLDB;

namespace Wellevio
{
    // HTTP MailContacts
    public class MailContacts
    {
        private const string MAILACTION_URI = "nmmp_httpproxy/nmmp.do?jsessionid=";

        public MailContacts()
        {
            m_httpMail = Wellevio.MailService.HttpMail.GetInstance();
            // Each value is copied from phone state only when the static field is still null, so a
            // value already in memory wins over the saved one.
            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey("ServerIP") == true
                && Utility.WellevioState.ServerIP == null)
                Utility.WellevioState.ServerIP = Microsoft.Phone.Shell.PhoneApplicationService.Current.State["ServerIP"].ToString();
            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey("JSessionId") == true
                && Utility.WellevioState.JsessionId == null)
                Utility.WellevioState.JsessionId = Microsoft.Phone.Shell.PhoneApplicationService.Current.State["JSessionId"].ToString();
        }

        /// <summary>
        /// 从163邮箱获取通讯录
        /// </summary>
        public void Download163Contacts()
        {
            // This notification runs synchronously on the caller's thread, before any network work
            // starts.
            if (m_downloadHandler != null)
            {
                ContactHandlerArgs downloadFirstHandler = new ContactHandlerArgs();
                downloadFirstHandler.States = States.Downloading;
                m_downloadHandler(this, downloadFirstHandler);
            }
            string request = string.Empty;
            request = string.Format("<iq t=\"get\" id=\"{0}\">", Wellevio.Utility.GetRandomId(9))
                    + "<qr t=\"contact\"/></iq>";
            // Kept in a field because the stream callback reads it later; a second call before
            // that callback runs replaces the command that is sent.
            m_command = request;

            string url = string.Format("http://{0}/{1}{2}",
 Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            HttpWebRequest HttpReq = System.Net.WebRequest.Create(new Uri(url, UriKind.Absolute)) as HttpWebRequest;
            // From here on, every handler notification comes from the asynchronous callbacks, not
            // from the caller's thread.
            HttpReq.Method = "POST";
            HttpReq.BeginGetRequestStream(Download163ContactsRequestReady, HttpReq);
        }

        /// <summary>
        /// 请求发送完成的回调函数
        /// </summary>
        private void Download163ContactsRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest HttpReq = result.AsyncState as HttpWebRequest;
                Stream HttpStream = HttpReq.EndGetRequestStream(result);
                byte[] xmlbuff = UTF8Encoding.UTF8.GetBytes(m_command);
                Stream xmlMemoryStream = new MemoryStream();
                // The body sent is whatever Utility.ExpandToBuffer writes into the memory stream,
                // not the raw UTF-8 bytes of the command.
                Utility.ExpandToBuffer(xmlbuff, ref xmlMemoryStream);
                byte[] TempBuffer = new byte[xmlMemoryStream.Length];
                // Rewinds so the copy starts at the first byte, whatever position the writes left
                // behind.
                xmlMemoryStream.Seek(0, SeekOrigin.Begin);
                xmlMemoryStream.Read(TempBuffer, 0, (int)xmlMemoryStream.Length);
                HttpStream.Write(TempBuffer, 0, TempBuffer.Length);
                HttpStream.Close();

                // The response phase starts only after the body has been written and the stream
                // closed.
                HttpReq.BeginGetResponse(ParseDownload163ContactsResponse, HttpReq);
            }
            catch(Exception)
            {
                // Any exception while writing the body, including one from EndGetRequestStream,
                // ends the download with Failed, and no response is requested.
                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs DownloadFail =
                        new ContactHandlerArgs();
                    DownloadFail.States = States.Failed;
                    m_downloadHandler(this, DownloadFail);
                }
            }
        }

        /// <summary>
        /// 从服务器的响应中解析通讯录
        /// </summary>
        /// <param name="result">响应的返回结果</param>
        private void ParseDownload163ContactsResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest HttpReq = result.AsyncState as HttpWebRequest;
                WebResponse HttpResponse = HttpReq.EndGetResponse(result);
                Stream resp = HttpResponse.GetResponseStream();
                StreamReader sr = new StreamReader(resp);

                string temp = sr.ReadToEnd();
                // Text in front of the first "<iq" is discarded; for "xx<iq ...", IndexOf gives 2.
                // When "<iq" is absent, IndexOf gives -1 and Substring throws, which is reported
                // as Failed.
                string xmlDataString = temp.Substring(temp.IndexOf("<iq"));

                // 将接收到的数据保存到文件
                ContactFile xmlContactFile = new ContactFile();
                // The file is written before parsing, so data that later fails to parse still
                // replaces the saved copy.
                if (true == xmlContactFile.OpenFile())
                {
                    xmlContactFile.WriteFile(xmlDataString);
                    xmlContactFile.CloseFile();
                }

                List<Contact> cList = ParserDownload163ContactList(xmlDataString);
                // A null from the parser is turned into an exception so that the catch below
                // reports Failed.
                if (cList == null)
                    throw new KeyNotFoundException();

                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs contactListHandler =
                        new ContactHandlerArgs();
                    contactListHandler.States = States.Success;
                    contactListHandler.Result = cList;
                    m_downloadHandler(this, contactListHandler);
                }
            }
            catch (Exception)
            {
                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs downloadHandler =
                        new ContactHandlerArgs();
                    downloadHandler.States = States.Failed;
                    m_downloadHandler(this, downloadHandler);
                }
            }
        }

        /// <summary>
        /// 解析我们邮箱返回的通讯录
        /// </summary>
        /// <param name="data">返回的数据，文本形式</param>
        /// <returns>成功则返回解析后的通讯录，失败则返回null</returns>
        private static List<Contact> ParserDownload163ContactList(string data)
        {
            // Any exception returns null, for example malformed XML or a dsc element without an
            // "n" attribute. A root with no contact children yields an empty list, not null.
            List<Contact> lCList = null;
            try
            {
                lCList = new List<Contact>();
                byte[] byteArr = System.Text.UTF8Encoding.UTF8.GetBytes(data);
                MemoryStream mStream = new MemoryStream(byteArr, 0, byteArr.Length);
                XDocument xmlDoc = XDocument.Load(mStream);
                // Only direct children of the root named "contact" are read; deeper elements are
                // ignored.
                IEnumerable<XElement> cList = xmlDoc.Root.Elements("contact");
                foreach (var contact in cList)
                {
                    Contact newContact = new Contact();
                    IEnumerable<XElement> dscList = contact.Elements("dsc");
                    foreach (var dscNode in dscList)
                    {
                        string key = dscNode.Attribute("n").Value;
                        // Keys other than the listed ones are skipped. Several phone or email keys
                        // add to one list, while a repeated FN keeps the last value.
                        switch (key)
                        {
                            case "TEL;CELL": 
                            case "TEL;HOME;VOICE":
                            case "TEL;WORK;VOICE":
                                // The list is created lazily, so a contact with no phone entries
                                // keeps FriendTel as null; Email behaves the same way.
                                if (newContact.FriendTel == null)
                                    newContact.FriendTel = new List<string>();
                                newContact.FriendTel.Add(dscNode.Value); 
                                break;
                            case "EMAIL;PREF":
                            case "EMAIL;BAK1":
                            case "EMAIL;BAK2":
                                if(newContact.Email == null)
                                    newContact.Email = new List<string>();
                                newContact.Email.Add(dscNode.Value); break;
                            case "FN": newContact.FriendName = dscNode.Value; break;
                        }
                    }
                    if(newContact.FriendName != null)
                        newContact.FriendNamePinYin = Wellevio.Dao.ContactDao.LookUpPinYinString(newContact.FriendName);
                    // The ID equals the position in the list, so three contacts get 0, 1 and 2.
                    newContact.ID = lCList.Count;
                    lCList.Add(newContact);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return lCList;
        }

        /// <summary>
        /// 读取存储的CList
        /// </summary>
        public static List<Contact> Read163ContactList()
        {
            ContactFile xmlContactFile = new ContactFile();
            // Returns null when the file cannot be opened or when its content fails to parse.
            if (xmlContactFile.OpenFile())
            {
                string DataXML = xmlContactFile.ReadFile();
                xmlContactFile.CloseFile();
                return ParserDownload163ContactList(DataXML);
            }
            return null;
        }


        /// <summary>
        /// Receives every state change of a download; when null, downloads run without any
        /// notification.
        /// </summary>
        public ContactDownloadHandlerEvent m_downloadHandler;

        #region 私有数据成员
        private string m_command;
        private Wellevio.MailService.HttpMail m_httpMail;
        #endregion
    }
}
