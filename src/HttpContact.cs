/*
 * Talks to a contacts server over HTTP POST to download the contact list, fetch a contact count
 * and upload contacts. Each operation is a chain of asynchronous steps. A step builds an XML
 * command, stores it in m_command and opens a request stream; its RequestReady callback writes
 * that command, and the Response callback parses the reply and starts the next step. m_command is
 * shared by every chain, so each step must write it before its callback reads it, and m_id, m_sid,
 * m_uri and m_nSize carry server-issued or generated values between steps. Download runs listimc
 * query, si get, parse, ok. Upload runs ppsend, send, tf, uploadimc set. Progress and outcomes
 * reach callers only through the three events, as ContactHandlerArgs holding a States value and an
 * optional Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Xml.Linq;
using Wellevio.MailService;
using Microsoft.Phone.Shell;

namespace Wellevio
{
    #region 数据交互的接口
    /// <summary>
    /// All three delegates share one signature. The class raises them with sender set to this in
    /// some steps and to null in others, so handlers cannot rely on sender to identify the
    /// instance.
    /// </summary>
    public delegate void ContactDownloadHandlerEvent(Object sender, ContactHandlerArgs e);
    public delegate void ContactUploadHandlerEvent(Object sender, ContactHandlerArgs e);
    public delegate void ContactGetCountHandlerEvent(Object sender, ContactHandlerArgs e);
    #endregion
    /// <summary>
    /// Outside the first notice each public entry point raises, events come from inside
    /// HttpWebRequest callbacks rather than from the caller's own call.
    /// </summary>
    public class HttpContact
    {
        /// <summary>
        /// The file name placed in the n attribute of the ppsend command; it is set by
        /// UploadContactsPPSend.
        /// </summary>
        private string m_fileName;
        /// <summary>
        /// The declared upload size. It appears as sz in the ppsend command and again as len of the
        /// single range in the send command.
        /// </summary>
        private int m_nSize;
        private HttpMail m_httpMail;
        /// <summary>
        /// The iq id that ties the steps of one exchange together. The si get and its ok
        /// acknowledgement share it, and ppsend, send and the uploadimc set all reuse the id
        /// generated at the start of an upload.
        /// </summary>
        private string m_id;
        /// <summary>
        /// The transfer session id from Utility.GetRandomId(6). The ppsend, send and tf commands
        /// all carry the same value, so it must stay unchanged for the whole upload.
        /// </summary>
        private string m_sid;
        /// <summary>
        /// The file uri returned in the ppsend reply, which the send and uploadimc commands point
        /// back to.
        /// </summary>
        private string m_uri;
        #region 下载通讯录接口
        /// <summary>
        /// 通讯录事件通知
        /// </summary>
        public event ContactDownloadHandlerEvent m_downloadHandler;
        #endregion
        #region 获取联系人数量
        /// <summary>
        /// 获取联系人数量事件通知
        /// </summary>
        public event ContactGetCountHandlerEvent m_getCountHandler;
        #endregion
        #region 上传联系人接口
        /// <summary>
        /// 通讯录上传事件通知
        /// </summary>
        public event ContactUploadHandlerEvent m_uploadHandler;

        #endregion
        #region 发送短信请求消息
        private const string MAILACTION_URI = "nmmp_httpproxy/nmmp.do?jsessionid=";
        /// <summary>
        /// The body for the request currently being opened. It is assigned before
        /// BeginGetRequestStream and read only inside the matching callback, so any other operation
        /// started on this instance in between replaces what that callback sends.
        /// </summary>
        private string m_command;
        #endregion

        /// <summary>
        /// 联系人类
        /// </summary>
        public HttpContact()
        {
            m_httpMail = HttpMail.GetInstance();
            
            // A value already held in Utility.WellevioState takes priority; the stored one,
            // written by SaveServerIP, is copied in only when the in-memory value is null.
            if (PhoneApplicationService.Current.State.ContainsKey("ServerIP") && Utility.WellevioState.ServerIP == null)
            {
                //此处是发送短信页和设置页的参数保存
                Utility.WellevioState.ServerIP = PhoneApplicationService.Current.State["ServerIP"].ToString();
            }
            // The saved session id is copied with ToString(). This pairs with SaveJsessionId the
            // same way the server address pairs with SaveServerIP.
            if (PhoneApplicationService.Current.State.ContainsKey("JSessionId") && Utility.WellevioState.JsessionId == null)
            {
                //此处是发送短信页和设置页的参数保存
                Utility.WellevioState.JsessionId = PhoneApplicationService.Current.State["JSessionId"].ToString();
            }
        }
        /// <summary>
        /// 开始连接用户帐号查询接口
        /// </summary>
        public void DownloadContacts()
        {
            ContactHandlerArgs args;
            // Downloading is raised synchronously on the caller's thread before any network work
            // begins.
            if (m_downloadHandler != null)
            {
                args = new ContactHandlerArgs();
                args.States = States.Downloading;
                m_downloadHandler(this, args);
            }
            string strUriRequest = string.Empty;

            // The command has the form <iq t="get" id="ID"><qr t="listimc"/></iq>, where ID is a
            // fresh value from Utility.GetRandomId(10) that is not kept.
            strUriRequest = string.Format("<iq t=\"get\" id=\"{0}\">", Utility.GetRandomId(10)) +
                "<qr t=\"listimc\"/>" +
                "</iq>";
            m_command = strUriRequest;
            // The URL is rebuilt from the current WellevioState on every call, so a changed server
            // or session applies to the next request.
            string uri = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);

            // There is no try block here, so an exception while building the URI or starting the
            // request reaches the caller instead of the Failed event.
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            // The chain continues in DownloadContactsUriRequestReady once the request stream is
            // available.
            request.BeginGetRequestStream(new AsyncCallback(DownloadContactsUriRequestReady), request);
        }
        /// <summary>
        /// 请求通讯录数据
        /// </summary>
        /// <param name="result"></param>
        private void DownloadContactsUriRequestReady(IAsyncResult result)
        {
            // Any exception in this step, from ending the stream to starting the response, becomes
            // a single Failed event without details.
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream requestStream = request.EndGetRequestStream(result);
                // The command is encoded as UTF-8 and then run through Utility.ExpandToBuffer.
                // What goes on the wire is whatever that call leaves in the memory stream, copied
                // out into an array sized to the stream's length.
                byte[] bytmp = Encoding.UTF8.GetBytes(m_command);

                Stream httplistStream = new MemoryStream();
                Utility.ExpandToBuffer(bytmp, ref httplistStream);
                byte[] bytearraySent = new byte[httplistStream.Length];
                // The stream is rewound first because ExpandToBuffer may leave its position at the
                // end; reading without seeking would copy nothing.
                httplistStream.Seek(0, SeekOrigin.Begin);
                httplistStream.Read(bytearraySent, 0, (int)httplistStream.Length);

                requestStream.Write(bytearraySent, 0, bytearraySent.Length);//请求通讯录数据条目信息
                // The request body must be closed before BeginGetResponse can complete the
                // request.
                requestStream.Close();

                //获取Response，回调函数为DownloadContactsUriResponse
                request.BeginGetResponse(new AsyncCallback(DownloadContactsUriResponse), request);
            }
            catch
            {
                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Failed;
                    m_downloadHandler(this, args);
                }
            }
        }

        /// <summary>
        /// 请求通讯录响应
        /// </summary>
        /// <param name="result"></param>
        private void DownloadContactsUriResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                // EndGetResponse throws for an HTTP error status, which lands in the catch and
                // raises Failed.
                WebResponse response = request.EndGetResponse(result);
                Stream httpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(httpStream);
                string strResponse = reader.ReadToEnd();

                // A null here covers a missing "<iq", unparsable XML or a missing fl/uri. The
                // KeyNotFoundException only serves to route that case into the shared catch.
                string strUri = GetDownloadIMUri(strResponse);
                if (strUri == null)
                {
                    throw new KeyNotFoundException();
                }
                // A second Downloading notice, this time with a null sender, marks that the list
                // uri was found and the data request is starting.
                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Downloading;
                    m_downloadHandler(null, args);
                }
                DownloadContactsData(strUri);
            }
            catch
            {
                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Failed;
                    m_downloadHandler(this, args);
                }
            }
        }
        /// <summary>
        /// 请求通讯录数据
        /// </summary>
        /// <param name="fileuri"></param>
        private void DownloadContactsData(string fileuri)
        {
            string strUriRequest = string.Empty;
            // The new id is stored rather than discarded because DownloadContactsDataOk has to
            // echo it in its acknowledgement.
            m_id = Utility.GetRandomId(10);
            // For uri U this builds <iq t="si" id="ID"><si t="get" sid="S"><fl uri="U"
            // rcs="utf-8"/></si></iq>. The sid here is a fresh value and is not stored in m_sid.
            strUriRequest = string.Format("<iq t=\"si\" id=\"{0}\">", m_id) +
                string.Format("<si t=\"get\" sid=\"{0}\">", Utility.GetRandomId(10)) +
                string.Format("<fl uri=\"{0}\" rcs=\"utf-8\"/>", fileuri) +
                "</si></iq>";
            m_command = strUriRequest;
            string uri = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);

            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(DownloadContactsDataRequestReady), request);
        }

        /// <summary>
        /// 联系人请求数据
        /// </summary>
        /// <param name="result"></param>
        private void DownloadContactsDataRequestReady(IAsyncResult result)
        {
            
            // The body is written with the same encode, expand and copy sequence as
            // DownloadContactsUriRequestReady, this time for the si get command; any failure
            // raises Failed.
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream requestStream = request.EndGetRequestStream(result);
                byte[] bytmp = Encoding.UTF8.GetBytes(m_command);

                Stream httplistStream = new MemoryStream();
                Utility.ExpandToBuffer(bytmp, ref httplistStream);
                byte[] bytearraySent = new byte[httplistStream.Length];
                httplistStream.Seek(0, SeekOrigin.Begin);
                httplistStream.Read(bytearraySent, 0, (int)httplistStream.Length);

                requestStream.Write(bytearraySent, 0, bytearraySent.Length);//请求通讯录数据条目信息
                requestStream.Close();

                //获取Response，回调函数为DownloadContactsDataResponse
                request.BeginGetResponse(new AsyncCallback(DownloadContactsDataResponse), request);
            }
            catch
            {
                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Failed;
                    m_downloadHandler(this, args);
                }
            }
        }
        /// <summary>
        /// 联系人请求数据响应
        /// </summary>
        /// <param name="result"></param>
        private void DownloadContactsDataResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                WebResponse response = request.EndGetResponse(result);
                Stream httpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(httpStream);
                string strResponse = reader.ReadToEnd();

                // Null is returned only when parsing throws. A reply with no contacts yields an
                // empty list and still counts as success.
                List<Contact> liteList = ParserDownloadIMList(strResponse);
                if (liteList == null)
                {
                    throw new KeyNotFoundException();
                }
                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    // Result holds a List<Contact>. Handlers receive it before the acknowledgement
                    // below is sent.
                    args.States = States.Success;
                    args.Result = liteList;
                    m_downloadHandler(this, args);
                }
                // An exception from a handler or from starting the acknowledgement is caught
                // below, so handlers can receive Failed after Success has already been delivered.
                DownloadContactsDataOk();
            }
            catch
            {
                if (m_downloadHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Failed;
                    m_downloadHandler(this, args);
                }
            }
        }
        #region 通讯录查询方法
        /// <summary>
        /// 获取通讯录URI
        /// </summary>
        /// <param name="strResponse"></param>
        /// <returns></returns>
        private string GetDownloadIMUri(string strResponse)
        {
            try
            {
                // IndexOf returns -1 when there is no "<iq", and Substring(-1) then throws, so
                // that case returns null through the catch.
                string strTmp = strResponse.Substring(strResponse.IndexOf("<iq"));
                byte[] bytmp = Encoding.UTF8.GetBytes(strTmp);
                MemoryStream xmlStream = new MemoryStream(bytmp, 0, bytmp.Length);

                XDocument xdTree = XDocument.Load(xmlStream);
                // The fl element must be a direct child of the root, and the t attribute is not
                // checked. For example, "x<iq t=\"ok\"><fl uri=\"u1\"/></iq>" returns "u1".
                return xdTree.Root.Element("fl").Attribute("uri").Value;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 解析通讯录内容
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<Contact> ParserDownloadIMList(string data)
        {
            List<Contact> liteList = null;
            try
            {
                // All text from the first "<imcontact" to the end must parse once wrapped in a
                // single root; any trailing content that is not well-formed makes Load throw and
                // the method return null.
                string strTmp = data.IndexOf("<imcontact") < 0 ? string.Empty : data.Substring(data.IndexOf("<imcontact"));
                if (strTmp != null)
                {
                    // The wrap gives sibling elements one root.
                    // "<imcontact>…</imcontact><imcontact>…</imcontact>" becomes
                    // "<temp><imcontact>…</imcontact><imcontact>…</imcontact></temp>".
                    strTmp = "<temp>" + strTmp + "</temp>";

                    liteList = new List<Contact>();
                    byte[] bytmp = Encoding.UTF8.GetBytes(strTmp);
                    MemoryStream xmlStream = new MemoryStream(bytmp, 0, bytmp.Length);

                    XDocument xdTree = XDocument.Load(xmlStream);
                    // Only direct imcontact children of the wrapper are read, and their id
                    // attribute is not used.
                    IEnumerable<XElement> contacts = from qContacts in xdTree.Root.Elements("imcontact") select qContacts;
                    foreach (XElement contact in contacts)
                    {
                        Contact con = new Contact();
                        // Each field arrives as a dsc element keyed by its n attribute.
                        IEnumerable<XElement> content = from qcontact in contact.Elements("dsc") select qcontact;
                        foreach(XElement q in content)
                        {
                            // A dsc element without an n attribute throws NullReferenceException,
                            // which discards the whole list. Names not listed below are ignored.
                            switch (q.Attribute("n").Value)
                            {
                                case "birthday":   
                                    con.Birthday = q.Value;
                                    break;
                                case "friendTel":
                                    // friendTel and email values are appended, so repeated entries
                                    // collect into lists. Every other key overwrites its field, so
                                    // the last occurrence wins.
                                    con.FriendTel.Add(q.Value);
                                    break;
                                case "defaultTel":
                                    con.DefaultTel = q.Value;
                                    break;
                                case "email":
                                    con.Email.Add(q.Value);
                                    break;
                                case "homeAddress":
                                    con.HomeAddress = q.Value;
                                    break;
                                case "parent":
                                    con.Parent = q.Value;
                                    break;
                                case "friendNamePinYin":
                                    con.FriendNamePinYin = q.Value;
                                    break;
                                case "friendstate":
                                    // Convert.ToInt32 throws FormatException on empty or
                                    // non-numeric text, which makes the whole parse return null
                                    // rather than skipping the single contact.
                                    con.Frindestate = Convert.ToInt32(q.Value);
                                    break;
                                case "friendName":
                                    con.FriendName = q.Value;
                                    break;
                                case "version":
                                    con.Version = Convert.ToInt32(q.Value);
                                    break;  
                                default:break;
                            }
                        }
                        liteList.Add(con);
                    }
                }
            }
            catch
            {
                return null;
            }
            return liteList;
        }
        /// <summary>
        /// 通讯录查询请求成功
        /// </summary>
        public void DownloadContactsDataOk()
        {
            string uri = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // The acknowledgement <iq t="ok" id="ID"/> carries m_id from the si get. If an upload
            // starts in between, m_id holds a different id.
            string strUriRequest = string.Format("<iq t=\"ok\" id=\"{0}\"/>", m_id);
            m_command = strUriRequest;
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(DownloadContactsDataOkRequestReady), request);
        }
        /// <summary>
        /// 成功请求完成，资源释放
        /// </summary>
        /// <param name="result"></param>
        private void DownloadContactsDataOkRequestReady(IAsyncResult result)
        {
            // Failures while sending the acknowledgement are swallowed, and no event is raised for
            // this step.
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream requestStream = request.EndGetRequestStream(result);
                byte[] bytmp = Encoding.UTF8.GetBytes(m_command);

                Stream httplistStream = new MemoryStream();
                Utility.ExpandToBuffer(bytmp, ref httplistStream);
                byte[] bytearraySent = new byte[httplistStream.Length];
                httplistStream.Seek(0, SeekOrigin.Begin);
                httplistStream.Read(bytearraySent, 0, (int)httplistStream.Length);

                requestStream.Write(bytearraySent, 0, bytearraySent.Length);//请求通讯录数据条目信息
                requestStream.Close();

                //获取Response，回调函数为ParseDownloadContactsDataOkResponse
                request.BeginGetResponse(new AsyncCallback(ParseDownloadContactsDataOkResponse), request);
            }
            catch
            {
            }
        }

        private void ParseDownloadContactsDataOkResponse(IAsyncResult result)
        {
            
        }
        
        #endregion

        /// <summary>
        /// 保存JSessionid
        /// </summary>
        public void SaveJsessionId()
        {
            // The key is removed before Add because Dictionary-style Add throws on an existing
            // key. The current value is stored even when it is null.
            if (PhoneApplicationService.Current.State.ContainsKey("JSessionId"))
            {
                PhoneApplicationService.Current.State.Remove("JSessionId");
            }
            PhoneApplicationService.Current.State.Add("JSessionId", Utility.WellevioState.JsessionId);
        }

        /// <summary>
        /// 服务器名字或IP的保存
        /// </summary>
        public void SaveServerIP()
        {
            // Stores the value that the constructor copies back into WellevioState when
            // WellevioState has none.
            if (PhoneApplicationService.Current.State.ContainsKey("ServerIP"))
            {
                PhoneApplicationService.Current.State.Remove("ServerIP");
            }
            PhoneApplicationService.Current.State.Add("ServerIP", Utility.WellevioState.ServerIP);
        }
        #region 获取联系人综述
        public void GetContactsCount()
        {
            ContactHandlerArgs args;
            // GetCount is raised synchronously, with a null sender, before the request starts.
            // Every later count notice also uses a null sender.
            if (m_getCountHandler != null)
            {
                args = new ContactHandlerArgs();
                args.States = States.GetCount;
                m_getCountHandler(null,args);
            }
            string uri = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // The command has the form <iq t="get" id="ID"><qr t="countimc"/></iq>, with a
            // throwaway id.
            string strUriRequest = string.Format("<iq t=\"get\" id=\"{0}\">", Utility.GetRandomId(10)) +
                "<qr t=\"countimc\"/>" +
                "</iq>";
            m_command = strUriRequest;
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(GetContactsCountRequestReady), request);
        }
        /// <summary>
        /// The body is written with the same sequence used in every RequestReady callback; failure
        /// raises Failed on the count event.
        /// </summary>
        private void GetContactsCountRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream requestStream = request.EndGetRequestStream(result);
                byte[] bytmp = Encoding.UTF8.GetBytes(m_command);

                Stream httplistStream = new MemoryStream();
                Utility.ExpandToBuffer(bytmp, ref httplistStream);
                byte[] bytearraySent = new byte[httplistStream.Length];
                httplistStream.Seek(0, SeekOrigin.Begin);
                httplistStream.Read(bytearraySent, 0, (int)httplistStream.Length);

                requestStream.Write(bytearraySent, 0, bytearraySent.Length);//请求通讯录数据条目信息
                requestStream.Close();

                //获取Response，回调函数为ParseGetContactsCountResponse
                request.BeginGetResponse(new AsyncCallback(ParseGetContactsCountResponse), request);
            }
            catch
            {
                if (m_getCountHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Failed;
                    m_getCountHandler(null, args);
                }
            }
        }
        private void ParseGetContactsCountResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                WebResponse response = request.EndGetResponse(result);
                Stream httpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(httpStream);
                string strResponse = reader.ReadToEnd();
                // Result is the text of the dsc element, not a number. A reply of <iq
                // t="ok"><dsc>42</dsc></iq> delivers the string "42".
                strResponse = ParseContactsCount(strResponse);
                if (strResponse == null)
                {
                    throw new KeyNotFoundException();
                }
                if (m_getCountHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Success;
                    args.Result = strResponse;
                    m_getCountHandler(null, args);
                }
            }
            catch
            {
                if (m_getCountHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Failed;
                    m_getCountHandler(null, args);
                }
            }
        }
        /// <summary>
        /// Returns the dsc text only when the root's t attribute is "ok". A missing "&lt;iq", a
        /// missing t or dsc, or bad XML all yield null.
        /// </summary>
        private string ParseContactsCount(string strResponse)
        {
            try
            {
                string strTmp = strResponse.Substring(strResponse.IndexOf("<iq"));
                byte[] bytmp = Encoding.UTF8.GetBytes(strTmp);
                MemoryStream xmlStream = new MemoryStream(bytmp, 0, bytmp.Length);

                XDocument xdTree = XDocument.Load(xmlStream);
                if (xdTree.Root.Attribute("t").Value == "ok")
                {
                    return xdTree.Root.Element("dsc").Value;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        #endregion
        #region 上传通讯录接口
        /// <summary>
        /// nSz is the size declared to the server for the upload.
        /// </summary>
        public void UploadContacts(string fileName,int nSz)
        {
            UploadContactsPPSend(fileName, nSz);
        }
        
        /// <summary>
        /// 上传通讯录
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="nSz">文件大小</param>
        private void UploadContactsPPSend(string fileName, int nSz)
        {
             // These four values are kept because the send, tf and uploadimc steps reuse them.
             m_fileName = fileName;
             m_nSize = nSz;
             m_id = Utility.GetRandomId(10);
             m_sid = Utility.GetRandomId(6);
             string uri = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
             // For name "c.xml" and size 120 this builds <iq t="si" id="ID"><si sid="SID"
             // t="ppsend"><fl n="c.xml" sz="120"/></si></iq>.
             string strUriRequest = string.Format("<iq t=\"si\" id=\"{0}\">", m_id) +
                 string.Format("<si sid=\"{0}\" t=\"ppsend\">", m_sid) +
                 string.Format("<fl n=\"{0}\" sz=\"{1}\"/>", m_fileName, m_nSize) +
                 "</si></iq>";
             m_command = strUriRequest;
             HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
             request.Method = "POST";
             request.BeginGetRequestStream(new AsyncCallback(UploadContactsPPSendRequestReady), request);
        }
        /// <summary>
        /// 上传通讯录的数据(ppsend)
        /// </summary>
        /// <param name="result"></param>
        private void UploadContactsPPSendRequestReady(IAsyncResult result)
        {
            // Failures in this step and the next four upload steps are reported through
            // UploadContactsFailed.
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream requestStream = request.EndGetRequestStream(result);
                byte[] bytmp = Encoding.UTF8.GetBytes(m_command);

                Stream httplistStream = new MemoryStream();
                Utility.ExpandToBuffer(bytmp, ref httplistStream);
                byte[] bytearraySent = new byte[httplistStream.Length];
                httplistStream.Seek(0, SeekOrigin.Begin);
                httplistStream.Read(bytearraySent, 0, (int)httplistStream.Length);

                requestStream.Write(bytearraySent, 0, bytearraySent.Length);//请求通讯录数据条目信息
                requestStream.Close();

                //获取Response，回调函数为ParseUploadContactsPPSendResponse
                request.BeginGetResponse(new AsyncCallback(ParseUploadContactsPPSendResponse), request);
            }
            catch
            {
                UploadContactsFailed();
            }
        }
        /// <summary>
        /// 解析通讯录数据上传请求后的响应(ppsend)
        /// </summary>
        /// <param name="result"></param>
        private void ParseUploadContactsPPSendResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                WebResponse response = request.EndGetResponse(result);
                Stream httpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(httpStream);
                string strResponse = reader.ReadToEnd();
                // The uri must be kept in the field because both UploadContactsSend and
                // UploadContactsOk place it in their commands.
                m_uri = GetUploadIMUri(strResponse);
                if (m_uri == null)
                {
                    throw new KeyNotFoundException();
                }
                UploadContactsSend();
            }
            catch
            {
                UploadContactsFailed();
            }
        }


        /// <summary>
        /// Unlike GetDownloadIMUri, this requires t="ok" on the root and looks for fl inside si.
        /// For example, &lt;iq t="ok"&gt;&lt;si&gt;&lt;fl uri="u2"/&gt;&lt;/si&gt;&lt;/iq&gt;
        /// returns "u2".
        /// </summary>
        private string GetUploadIMUri(string strResponse)
        {
            try
            {
                string strTmp = strResponse.Substring(strResponse.IndexOf("<iq"));
                byte[] bytmp = Encoding.UTF8.GetBytes(strTmp);
                MemoryStream xmlStream = new MemoryStream(bytmp, 0, bytmp.Length);

                XDocument xdTree = XDocument.Load(xmlStream);
                if (xdTree.Root.Attribute("t").Value == "ok")
                {
                    return xdTree.Root.Element("si").Element("fl").Attribute("uri").Value;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 通讯录上传请求
        /// </summary>
        private void UploadContactsSend()
        {
            string uri = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // The whole declared size is requested as one range starting at offset 0, so a size of
            // 120 gives <range off="0" len="120"/>.
            string strUriRequest = string.Format("<iq t=\"si\" id=\"{0}\">", m_id) +
                string.Format("<si sid=\"{0}\" t=\"send\">", m_sid) +
                string.Format("<fl uri=\"{0}\">", m_uri) + string.Format("<range off=\"0\" len=\"{0}\"/>",m_nSize)+
                "</fl></si></iq>";
            m_command = strUriRequest;
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(UploadContactsSendRequestReady), request);
        }
        /// <summary>
        /// 通讯录上传请求
        /// </summary>
        /// <param name="result"></param>
        private void UploadContactsSendRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream requestStream = request.EndGetRequestStream(result);
                byte[] bytmp = Encoding.UTF8.GetBytes(m_command);

                Stream httplistStream = new MemoryStream();
                Utility.ExpandToBuffer(bytmp, ref httplistStream);
                byte[] bytearraySent = new byte[httplistStream.Length];
                httplistStream.Seek(0, SeekOrigin.Begin);
                httplistStream.Read(bytearraySent, 0, (int)httplistStream.Length);

                requestStream.Write(bytearraySent, 0, bytearraySent.Length);//请求通讯录数据条目信息
                requestStream.Close();

                //获取Response，回调函数为ParseUploadContactsSendResponse
                request.BeginGetResponse(new AsyncCallback(ParseUploadContactsSendResponse), request);
            }
            catch
            {
                UploadContactsFailed();
            }
        }
        /// <summary>
        /// 解析通讯录上传请求后的响应(send)
        /// </summary>
        /// <param name="result"></param>
        private void ParseUploadContactsSendResponse(IAsyncResult result)
        {
            // Only an HTTP error or a reply lacking "<iq" (Substring throws) stops the chain here;
            // otherwise the reply text is not examined before moving on.
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                WebResponse response = request.EndGetResponse(result);
                Stream httpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(httpStream);
                string strResponse = reader.ReadToEnd();
                string strTmp = strResponse.Substring(strResponse.IndexOf("<iq"));
                UploadContactsData();
            }
            catch
            {
                UploadContactsFailed();
            }
        }

        /// <summary>
        /// 通讯录上传请求
        /// </summary>
        public void UploadContactsData()
        {

            // The body begins with <tf sid="SID"/>, which reuses the sid from the ppsend and send
            // commands.
            string uri = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            string strUriRequest = string.Format("<tf sid=\"{0}\"/>", m_sid);
            m_command = strUriRequest;
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(UploadContactsDataReady), request);
        }
        /// <summary>
        /// 异步请求上传通讯录数据
        /// </summary>
        /// <param name="result"></param>
        private void UploadContactsDataReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream requestStream = request.EndGetRequestStream(result);
                byte[] bytmp = Encoding.UTF8.GetBytes(m_command);

                Stream httplistStream = new MemoryStream();
                Utility.ExpandToBuffer(bytmp, ref httplistStream);
                byte[] bytearraySent = new byte[httplistStream.Length];
                httplistStream.Seek(0, SeekOrigin.Begin);
                httplistStream.Read(bytearraySent, 0, (int)httplistStream.Length);

                string strUriRequest ="<imcontact id=\"123456\"><dsc n=\"friendTel\">13000000001</dsc><dsc n=\"friendstate\">1</dsc><dsc n=\"friendName\">test2</dsc><dsc n=\"version\">0</dsc></imcontact>";
                strUriRequest += "<imcontact id=\"123457\"><dsc n=\"friendTel\">13000000002</dsc><dsc n=\"friendstate\">1</dsc><dsc n=\"friendName\">test3</dsc><dsc n=\"version\">0</dsc></imcontact>";
                byte[] bytmp1 = Encoding.UTF8.GetBytes(strUriRequest);
                Stream httplistStream1= new MemoryStream();
                Utility.ExpandToBuffer(bytmp1, ref httplistStream1);
                byte[] bytearraySent1 = new byte[httplistStream1.Length];
                httplistStream1.Seek(0, SeekOrigin.Begin);
                httplistStream1.Read(bytearraySent1, 0, (int)httplistStream1.Length);

                // The tf command bytes go first and the payload bytes follow in the same body,
                // with nothing between them.
                requestStream.Write(bytearraySent, 0, bytearraySent.Length);//请求通讯录数据条目信息
                requestStream.Write(bytearraySent1, 0, bytearraySent1.Length);//请求通讯录数据条目信息
                requestStream.Close();

                //获取Response，回调函数为ParseUploadContactsDataResponse
                request.BeginGetResponse(new AsyncCallback(ParseUploadContactsDataResponse), request);
            }
            catch
            {
                UploadContactsFailed();
            }
        }
        /// <summary>
        /// 解析上传通讯录数据的响应
        /// </summary>
        /// <param name="result"></param>
        private void ParseUploadContactsDataResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                WebResponse response = request.EndGetResponse(result);
                Stream httpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(httpStream);
                string strResponse = reader.ReadToEnd();
                string strTmp = strResponse.Substring(strResponse.IndexOf("<iq"));
                //上传异常处理，如果数据已经上次，ok动作不会执行
                byte[] bytmp = Encoding.UTF8.GetBytes(strTmp);
                MemoryStream xmlStream = new MemoryStream(bytmp, 0, bytmp.Length);
                XDocument xdTree = XDocument.Load(xmlStream);
                // The upload continues only when the reply's root t attribute is exactly "ok"; any
                // other value, or a missing t, raises Failed.
                if (xdTree.Root.Attribute("t").Value != "ok")
                {
                    throw new KeyNotFoundException();
                }
                UploadContactsOk();
            }
            catch
            {
                UploadContactsFailed();
            }
        }
        /// <summary>
        /// 通讯录上传失败通知
        /// </summary>
        private void UploadContactsFailed()
        {
            if (m_uploadHandler != null)
            {
                ContactHandlerArgs args = new ContactHandlerArgs();
                args.States = States.Failed;
                m_uploadHandler(null, args);
            }
        }
        /// <summary>
        /// 通讯录上传数据OK
        /// </summary>
        private void UploadContactsOk()
        {
            ContactHandlerArgs args;
            // States.Upload is the last non-failure notice the upload chain gives, raised just
            // before the final request; the uploadimc reply below can only produce Failed.
            if (m_uploadHandler != null)
            {
                args = new ContactHandlerArgs();
                args.States = States.Upload;
                m_uploadHandler(null, args);
            }
            string uri = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // This builds <iq t="set" id="ID"><act t="uploadimc"><fl cs="UTF-8"
            // uri="U"/></act></iq>, reusing the ppsend id and the uri the server returned.
            string strUriRequest = string.Format("<iq t=\"set\" id=\"{0}\">", m_id) +
                "<act t=\"uploadimc\">" +
                string.Format("<fl cs=\"UTF-8\" uri=\"{0}\"/>",m_uri)+
                "</act></iq>";
            m_command = strUriRequest;
            HttpWebRequest request = WebRequest.Create(new Uri(uri, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(UploadContactsOkRequestReady), request);
        }
        /// <summary>
        /// 通讯录上传完成请求数据开始
        /// </summary>
        /// <param name="result"></param>
        private void UploadContactsOkRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream requestStream = request.EndGetRequestStream(result);
                byte[] bytmp = Encoding.UTF8.GetBytes(m_command);

                Stream httplistStream = new MemoryStream();
                Utility.ExpandToBuffer(bytmp, ref httplistStream);
                byte[] bytearraySent = new byte[httplistStream.Length];
                httplistStream.Seek(0, SeekOrigin.Begin);
                httplistStream.Read(bytearraySent, 0, (int)httplistStream.Length);

                requestStream.Write(bytearraySent, 0, bytearraySent.Length);//请求通讯录数据条目信息
                requestStream.Close();
                //获取Response，回调函数为ParseUploadContactsOkResponse
                request.BeginGetResponse(new AsyncCallback(ParseUploadContactsOkResponse), request);
            }
            catch
            {
                // Failures in this step raise Failed directly rather than through
                // UploadContactsFailed, with the same effect.
                if (m_uploadHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Failed;
                    m_uploadHandler(null, args);
                }
            }
        }
        /// <summary>
        /// 解析通讯录数据上传完成后的响应
        /// </summary>
        /// <param name="result"></param>
        private void ParseUploadContactsOkResponse(IAsyncResult result)
        {
            // An HTTP error or a reply without "<iq" raises Failed; any other reply ends the
            // upload with no further event.
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                WebResponse response = request.EndGetResponse(result);
                Stream httpStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(httpStream);
                string strResponse = reader.ReadToEnd();
                string strTmp = strResponse.Substring(strResponse.IndexOf("<iq"));
            }
            catch
            {
                if (m_uploadHandler != null)
                {
                    ContactHandlerArgs args = new ContactHandlerArgs();
                    args.States = States.Failed;
                    m_uploadHandler(null, args);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Result holds a List&lt;Contact&gt; on download success and a string on count success; it is
    /// left null on every other notice.
    /// </summary>
    public class ContactHandlerArgs : EventArgs
    {
        public object Result
        {
            get;
            set;
        }
        /// <summary>
        /// This class sets the values Downloading, GetCount, Upload, Success and Failed.
        /// </summary>
        public States States
        {
            get;
            set;
        }

    }
}
