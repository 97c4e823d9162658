/*
 * Talks to a mail proxy through HTTP POSTs of small XML commands and reports each outcome through
 * events whose EventHandlersArgs carries a States value. Login first asks a balancer for a server
 * IP. It then posts a handshake, and the reply yields the Id and session id that are copied into
 * Utility.WellevioState. Every later command (send, forward, search, read, header, move, download,
 * logout) builds its URI and iq id from that shared state. Each public method stores its XML in
 * Command and opens a request; a RequestReady/Response callback pair then writes the body and
 * parses the length-prefixed reply. Binding and verify-code requests go to a separate fixed URI
 * with unframed XML.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Text;
using Microsoft.Phone.Controls;
using System.Collections;
using System.Xml.Linq;
using System.Security;

namespace Wellevio.MailService
{
    /// <summary>
    /// All eleven delegates share one signature. The sender is null for most raises in this class,
    /// and EventHandlersArgs carries the outcome in States and, in some cases, in ErrCode or
    /// Result. HttpMailSearchHandler backs both the Search and SearchNew events.
    /// </summary>
    public delegate void HttpMailLogInHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMailLogOutHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMailReadHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMailReadHeaderhHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMailSendHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMailCancelHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMailSearchHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMaiMoveHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMaiBindingHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMaiGettingVerifyCodeHandler(object sender, EventHandlersArgs e);
    public delegate void HttpMaiDownloadHandler(object sender, EventHandlersArgs e);

   /// <summary>
   /// Keep one request in flight per instance. Command, ReadMailId, BelongMailBox and
   /// IsAttatchmentPreview are written by a public method and read later by its asynchronous
   /// callbacks, so a second call in between replaces them for both requests. The login session
   /// itself lives in Utility.WellevioState and is common to every instance.
   /// </summary>
   public class HttpMail
    {
        #region "Field and Constant"

        /// <summary>
        /// Open mail server event
        /// </summary>
        public event HttpMailLogInHandler Open;

        /// <summary>
        /// Close mail server event
        /// </summary>
        public event HttpMailLogOutHandler Close;

        /// <summary>
        /// Read Mail details event
        /// </summary>
        public event HttpMailReadHandler Read;

        /// <summary>
        /// Read mail header event
        /// </summary>
        public event HttpMailReadHeaderhHandler ReadHeader;

        /// <summary>
        /// Mail Send event
        /// </summary>
        public event HttpMailSendHandler Send;

        /// <summary>
        /// Cancel the Mail Transfer event
        /// </summary>
        public event HttpMailCancelHandler Cancel;

        /// <summary>
        /// Search the latest Mail by setted number
        /// </summary>
        public event HttpMailSearchHandler Search;

        /// <summary>
        /// Search the new mail by date criteria
        /// </summary>
        public event HttpMailSearchHandler SearchNew;

        /// <summary>
        /// Mail Move event
        /// </summary>
        public event HttpMaiMoveHandler Move;

        /// <summary>
        /// Mail Binding event
        /// </summary>
        public event HttpMaiBindingHandler Binding;

        /// <summary>
        /// Get binding verify code event
        /// </summary>
        public event HttpMaiGettingVerifyCodeHandler GetVerCode;

        /// <summary>
        /// Download Attatchment event
        /// </summary>
        public event HttpMaiDownloadHandler Download;

        /// <summary>
        /// Test whether the current tansfer is cancelled.
        /// </summary>
        public bool Canceled { get; set; }

        //链路负载均衡URI
        private const string LinkBalancer = "http://link-balancer.mail.example:8081/getServerIP?net=t&server=mail,pushMail,HTTPMail";
        private const string LOGIN_URI = "nmmp_httpproxy/login";
        /// <summary>
        /// Ends with the query key, so callers append Utility.WellevioState.JsessionId directly
        /// after it. Every post-login command goes to this one path and differs only in its XML
        /// body.
        /// </summary>
        private const string MAILACTION_URI = "nmmp_httpproxy/nmmp.do?jsessionid=";
        private const string FILE_URI = "nmmp_httpproxy/file.do?jsessionid=";
        //绑定服务器URI
        private const string BINDING_URI = "http://mclient.mail.example/app/mclient/";
        /// <summary>
        /// Mailbox name stamped onto each Mail parsed by GetMailHeaderResponse. It is set whenever
        /// GetMailHeader receives a "Belong:" marker from a search list, so it always reflects the
        /// latest marker seen. Header requests must therefore follow the list order for each mail
        /// to get the mailbox of its own group.
        /// </summary>
        private string BelongMailBox = string.Empty;
        /// <summary>
        /// Captured from the thread that calls LogIn. wcIp_DownloadStringCompleted posts the
        /// balancer result back through it, so GetLinkIPCallback runs in that caller's context
        /// rather than on the download's thread.
        /// </summary>
        private System.Threading.SynchronizationContext SyncContext;
        /// <summary>
        /// The continuation that GetLinkServerIP stores and that the download handler later posts.
        /// In this class it is always GetLinkIPCallback.
        /// </summary>
        private System.Threading.SendOrPostCallback Callback;

        /// <summary>
        /// The username which used to login.
        /// </summary>
       private string User;
       /// <summary>
       /// The password which used to login.
       /// </summary>
       private string Password;
       /// <summary>
       /// The session id returned from server when login success.
       /// </summary>
       private string JSessionId;
       /// <summary>
       /// The server ip address which the current login account belong to.
       /// </summary>
       private string ServerIP;
       /// <summary>
       /// allocated by each request.
       /// </summary>
       private string Id;
       /// <summary>
       /// Full composite UID of the mail being read. It is kept so that ReadMailResponse can
       /// recover the mailbox from its fourth part; a second ReadMail before the first reply
       /// arrives overwrites it.
       /// </summary>
       private string ReadMailId = string.Empty;
       private string BindedMail;

       /// <summary>
       /// 记录当前发送的请求 xml
       /// </summary>
       private string Command;

       /// <summary>
       /// 是否附件预览
       /// </summary>
       private bool IsAttatchmentPreview;
        #endregion

        #region "Method"

        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private HttpMail()
        {
        }

        /// <summary>
        /// Initialize the HttpMail instance.
        /// </summary>
        public void InitHttpMail()
        {
            // Clearing Canceled matters because LogIn and GetLinkIPCallback check it and stop with
            // a Canceled state while it is true. The credentials cleared here are set again by the
            // next LogIn.
            Canceled = false;
            User = null;
            Password = null;
        }

        /// <summary>
        /// Static method to get an HttpMail instance.
        /// </summary>
        /// <returns></returns>
        public static HttpMail GetInstance()
        {
            // Returns a fresh instance on every call, so each caller has its own event
            // subscriptions, Command and credentials. Only the session data in
            // Utility.WellevioState is common to all of them.
            return new HttpMail();
        }

        /// <summary>
        /// 1. Login server to Get Session and the specified mail server ip address. Mail request will send to mail server directly.
        /// </summary>
        /// <param name="user">Login mail address.</param>
        /// <param name="password">Login password.</param>
        public void LogIn(string user, string password)
        {
            // The early return happens only when Canceled is true and a Cancel handler is
            // attached; otherwise login continues to the balancer lookup.
            if (this.Canceled && this.Cancel != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Canceled;
                this.Cancel(null, args);
                return;
            }
            //触发打开邮箱事件
            if (this.Open != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                // GettingIP is raised synchronously, before any network work starts. The final
                // outcome arrives later on the same Open event as Success or Failed.
                args.States = States.GettingIP;
                this.Open(null, args);
            }
            // Credentials are kept on the instance because HandShakeRequestReady reads them after
            // two asynchronous hops (the balancer download and the request stream). They must be
            // in place before GetLinkServerIP starts.
            this.User = user;
            this.Password = password;
            //首先获取服务器IP

            this.GetLinkServerIP(this.GetLinkIPCallback);
        }

        /// <summary>
        /// getting linker ip , get server ip to open mail service.
        /// </summary>
        /// <param name="state">New server ip address.</param>
        void GetLinkIPCallback(object state)
        {
            // A second cancellation check, made after the balancer round trip, so a cancel
            // requested while the IP was being fetched stops login before the handshake is posted.
            if (this.Canceled)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Canceled;
                this.Cancel(null, args);
                return;
            }
            // The posted state is the IP string on success, or null after a download error. Null
            // and empty are both treated as a failed open.
            string serverip = state as string;
            if (serverip == null || serverip == String.Empty)
            {
                if (this.Open != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Open(null, args);
                    return;
                }
                
            }
            else
            {
                // The balancer's IP becomes the host part and LOGIN_URI the path. Only the IP
                // field of the balancer reply is used here, not its port field.
                string uriString = string.Format("http://{0}/{1}", serverip, LOGIN_URI);
                HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
                request.Method = "POST";
                // The request object travels as AsyncState, which lets HandShakeRequestReady call
                // EndGetRequestStream on the same request. This callback and every later one runs
                // wherever HttpWebRequest completes it, not through SyncContext.
                request.BeginGetRequestStream(this.HandShakeRequestReady, request);
            }
        }

        /// <summary>
        /// Sending handshake xml to server.
        /// </summary>
        /// <param name="result"></param>
        private void HandShakeRequestReady(IAsyncResult result)
        {
            HttpWebRequest request = result.AsyncState as HttpWebRequest;

            // Any exception while opening or writing the stream, or while starting the response,
            // is logged and surfaces as Open Failed with no ErrCode.
            try
            {
                Stream calldata = request.EndGetRequestStream(result);

                //拼装握手请求格式 handshake
                string header = string.Format("<st from='{0}' ver='2.0'>", SecurityElement.Escape(User));
                string body = "<auth t=\"PLAIN\" ><vr agent=\"enable\" os=\"wp7\">" +
                              string.Format("<u>{0}</u>", SecurityElement.Escape(this.User)) +
                              string.Format("<p>{0}</p>", SecurityElement.Escape(this.Password)) +
                              "</vr></auth>";
                // Both parts pass through Utility.ExpandToBuffer into one MemoryStream, header
                // first, before any byte is written to the request.
                Stream streamData = new MemoryStream();

                byte[] bheader = System.Text.Encoding.UTF8.GetBytes(header);
                Utility.ExpandToBuffer(bheader, ref streamData);
                byte[] bbody = System.Text.Encoding.UTF8.GetBytes(body);
                Utility.ExpandToBuffer(bbody, ref streamData);

                // The buffer is sized to the stream's full length after both appends. The Seek
                // rewinds to the first byte so that Read copies everything, whatever position
                // ExpandToBuffer left behind.
                byte[] buffer = new byte[streamData.Length];
                streamData.Seek(0, SeekOrigin.Begin);
                streamData.Read(buffer, 0, (int)streamData.Length);

                calldata.Write(buffer,0, buffer.Length);
                // Closing the request stream completes the body; only then is the response
                // requested, which leads on to GetHandShakeResponse.
                calldata.Close();

                //开始接收反馈内容
                request.BeginGetResponse(this.GetHandShakeResponse, request);
            }
            catch (Exception ex)
            {
                // Failures while writing the handshake and failures while reading its response
                // both end as Open Failed; only the logged prefix tells them apart.
                NELog.GetInstance().Write(LogLevel.ERROR, "HandShakeReadyError:" + ex.ToString());
                if (this.Open != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Open(null, args);
                }
            }
        }

        /// <summary>
        /// Getting server response xml.
        /// </summary>
        /// <param name="result"></param>
        private void GetHandShakeResponse(IAsyncResult result)
        {
            HttpWebRequest request = result.AsyncState as HttpWebRequest;
            try
            {
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                StreamReader readStream = new StreamReader(stream);
                string resultstr = readStream.ReadToEnd();
                // Id comes from the reply body and JSessionId from the Set-Cookie header. A
                // missing header, or text of an unexpected shape, makes a parser throw, and the
                // catch reports Open Failed.
                this.Id = ParserId(resultstr);//从服务器返回xml中获得id
                this.JSessionId = ParserSessionId(response.Headers["set-cookie"]);

                // This copy is what makes the session usable, because every later command reads
                // ServerIP, JsessionId and Id from Utility.WellevioState, not from these private
                // fields. ServerIP was set earlier, in wcIp_DownloadStringCompleted.
                Utility.WellevioState.JsessionId = this.JSessionId;
                Utility.WellevioState.Id = this.Id;
                Utility.WellevioState.ServerIP = this.ServerIP;

                if (this.Open != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Success;
                    this.Open(null, args);
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "HandShakeResponseError:" + ex.ToString());
                if (this.Open != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Open(null, args);
                }                    
            }
        }

        /// <summary>
        /// 从服务器返回的头内容解析出sessionid
        /// </summary>
        /// <param name="str">含sessionid的头</param>
        /// <returns>返回sessionid</returns>
        private string ParserSessionId(string str)
        {
            // Takes the first ;-separated part and returns the text between its first and second
            // '='. Example: "SID=abc123; Path=/" gives "SID=abc123", then "abc123". A header
            // without '=' in that part throws.
            string[] strs = str.Split(';');
            string[] ids = strs[0].Split('=');
            return ids[1];
        }

        /// <summary>
        /// 从handshake返回的xml中解析出Id
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string ParserId(string str)
        {
            // Splits everything before the first "ver" on '=' and strips the first character and
            // the last two from the second piece. Example: "<st id='42' ver='2.0'>" gives "<st
            // id='42' ", then "'42' " (length 5), and Substring(1, 2) returns "42". This relies on
            // exactly one quoted value and one space before "ver"; without "ver", IndexOf gives -1
            // and Substring throws.
            string other = str.Substring(0, str.IndexOf("ver"));
            string[] strs = other.Split('=');
            return strs[1].Substring(1,strs[1].Length-3);
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="mail">邮件结构</param>
        public void SendMail(Mail mail)
        {
            // Sending is raised synchronously. The result arrives later from SendMailRequestReady
            // (write failure) or SendMailResponse (server reply).
            if (this.Send != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Sending;
                this.Send(null, args);
            }
            // Host, session and iq id all come from Utility.WellevioState, so a completed LogIn on
            // some instance must come before this call.
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // Subject, the recipient lists and the body all pass through
            // Utility.ConvertSubjectOrContentToSendFormat; only To has its outer angle brackets
            // trimmed first. The msg sz attribute is written as 1024 for every mail. The amp block
            // from GetAttatchmentUri goes after bd and inside msg.
            string body = string.Format("<iq t=\"get\" id=\"{0}\">", Utility.WellevioState.Id) +
                          "<send>" + string.Format("<msg sz=\"{0}\">",1024)+
                          "<hdp><dsc n=\"Mime-Version\">1.0</dsc>" +
                          string.Format("<dsc n=\"Subject\">{0}</dsc>",Utility.ConvertSubjectOrContentToSendFormat(mail.Subject)) +
                          string.Format("<dsc n=\"To\">{0}</dsc>",Utility.ConvertSubjectOrContentToSendFormat (Utility.ConvertMailAdressListToSendList(Utility.TrimFirstAndEndAngleBracket(mail.To)))) +
                          string.Format("<dsc n=\"From\">{0}</dsc>",Utility.ConvertSubjectOrContentToSendFormat(Utility.ConvertMailAdressListToSendList(mail.From))) +
                          string.Format("<dsc n=\"CC\">{0}</dsc>", Utility.ConvertSubjectOrContentToSendFormat(Utility.ConvertMailAdressListToSendList(mail.CC))) +
                          string.Format("<dsc n=\"Bcc\">{0}</dsc>", Utility.ConvertSubjectOrContentToSendFormat(Utility.ConvertMailAdressListToSendList(mail.Bcc))) +
                          "</hdp>" +
                          string.Format("<bd>{0}</bd>", Utility.ConvertSubjectOrContentToSendFormat(mail .Body))+ GetAttatchmentUri(mail.AttatchmentList,false) +"</msg></send></iq>";
            // Command hands the XML to SendMailRequestReady. SendMail and ForwardMail share that
            // callback, which sends whatever Command holds when the stream opens.
            this.Command = body;
            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.SendMailRequestReady, request);
        }


        /// <summary>
        /// A null list gives an empty string and no amp element, while an empty list gives an empty
        /// amp pair. Entries with a Size become full fl elements carrying name, type, size and uri.
        /// Entries without a Size become uri-only fl elements when isFw is false and are dropped
        /// when it is true. Example: one sized entry plus one unsized entry with isFw true yields
        /// an amp holding only the first fl.
        /// </summary>
        private string GetAttatchmentUri(List<Attatchment> list,bool isFw)
        {
            string value = string.Empty;
            if (list == null)
            {
                return value;   
            }
            else
            {
                foreach (Attatchment at in list)
                {
                    if (at.Size != null)
                    {
                        value += string.Format("<fl  n=\"{0}\" t=\"{1}\" sz=\"{2}\" uri=\"{3}\"/>", at.Name,at.Type,at.Size,at.Uri);
                    }
                    else
                    {
                        // SendMail passes false and ForwardMail passes true, so only new mails
                        // list uri-only attachments.
                        if (isFw == false)
                        {
                            value += string.Format("<fl uri=\"{0}\"/>", at.Uri);
                        }
                    }
                }
                value = string.Format("<amp>{0}</amp>", value);
            }
            return value;
        }

        /// <summary>
        /// 转发邮件
        /// </summary>
        /// <param name="mail">邮件结构</param>
        public void ForwardMail(Mail mail)
        {
            if (this.Send != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Sending;
                this.Send(null, args);
            }
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // The forward element names the original by the first part of its composite UID, the
            // position where ParserMail stores the server mid. Compared with SendMail, both From
            // and To are bracket-trimmed, there is no Mime-Version header, the body is tagged
            // text/plain, and uri-only attachments are left out.
            string body = string.Format("<iq t=\"get\" id=\"{0}\">", Utility.WellevioState.Id) +
                          string.Format("<forward mid=\"{0}\">", MailManager.ParserMailUID(mail.ForwardUID)[0]) +
                          string.Format("<msg sz=\"{0}\">", 1024) +
                          "<hdp>" +
                          string.Format("<dsc n=\"Subject\">{0}</dsc>", Utility.ConvertSubjectOrContentToSendFormat(mail.Subject)) +
                          string.Format("<dsc n=\"From\">{0}</dsc>", Utility.ConvertSubjectOrContentToSendFormat(Utility.ConvertMailAdressListToSendList(Utility.TrimFirstAndEndAngleBracket(mail.From)))) +
                          string.Format("<dsc n=\"To\">{0}</dsc>", Utility.ConvertSubjectOrContentToSendFormat(Utility.ConvertMailAdressListToSendList(Utility.TrimFirstAndEndAngleBracket(mail.To)))) +
                          string.Format("<dsc n=\"CC\">{0}</dsc>", Utility.ConvertSubjectOrContentToSendFormat(Utility.ConvertMailAdressListToSendList(mail.CC))) +
                          string.Format("<dsc n=\"Bcc\">{0}</dsc>", Utility.ConvertSubjectOrContentToSendFormat(Utility.ConvertMailAdressListToSendList(mail.Bcc))) +
                          "</hdp>" +
                          string.Format("<bd t=\"text/plain\">{0}</bd>", Utility.ConvertSubjectOrContentToSendFormat(mail.Body)) + GetAttatchmentUri(mail.AttatchmentList,true) + "</msg></forward></iq>";
            this.Command = body;
            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            // Reuses SendMailRequestReady and SendMailResponse, so a forward reports on the Send
            // event exactly like a new mail.
            request.BeginGetRequestStream(this.SendMailRequestReady, request);
        }

        /// <summary>
        /// 发送邮件,发送请求
        /// </summary>
        /// <param name="result"></param>
        private void SendMailRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                // Command is encoded as UTF-8 and framed through Utility.ExpandToBuffer before
                // being written. Every request callback for the mail proxy repeats this sequence,
                // while the binding-server callbacks write raw UTF-8.
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                //打包
                Stream sendXmlStream = new MemoryStream();
                Utility.ExpandToBuffer(buffer, ref sendXmlStream);
                byte[] sendXmlBuffer = new byte[sendXmlStream.Length];
                sendXmlStream.Seek(0, SeekOrigin.Begin);
                sendXmlStream.Read(sendXmlBuffer, 0, (int)sendXmlStream.Length);

                calldata.Write(sendXmlBuffer,0, sendXmlBuffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.SendMailResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SendMailReadyError:" + ex.ToString());
                if (this.Send != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    // A failure before the response stage carries ERR_POST_HTTPREQ, so subscribers
                    // can tell it apart from the ERR_NMMP_CODE_623 reported for response-stage
                    // exceptions.
                    args.ErrCode = ErrCode.ERR_POST_HTTPREQ;
                    this.Send(null, args);
                }                    
            }
        }

        /// <summary>
        /// 接收邮件发送返回信息
        /// </summary>
        private void SendMailResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                int errorid = 0;
                // ParserResult returns 0 for an ok reply and the server's code otherwise. Any
                // positive value becomes the ErrCode of a Failed Send, and a code of 0 or below
                // falls through to Success.
                if ((errorid = this.ParserResult(stream)) > 0)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = errorid;
                    this.Send(null, args);
                    return;
                }
                if (this.Send != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Success;
                    this.Send(null, args);
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SendMailResponseError:" + ex.ToString());
                if (this.Send != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = ErrCode.ERR_NMMP_CODE_623;
                    this.Send(null, args);
                }                    
            }
        }

        /// <summary>
        /// 1. 搜索服务器邮件列表.
        /// </summary>
        /// <param name="mailcount">指示要查找多少封邮件 .</param>
        /// <param name="isRead">查找已读还是未读 .</param>
        public void SearchMail(int mailcount, bool isRead,DateTime time)
        {
            if (this.Search != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Searching;
                this.Search(null, args);
            }
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // Asks for at most mailcount entries, newest first by date; for example, mailcount 20
            // gives limit="20". ParserSearchMailList flattens the grouped reply.
            string body = string.Format("<iq t=\"get\" id=\"{0}\">", Utility.WellevioState.Id) +
                          string.Format("<qr ver=\"2.0\" t=\"search\" limit=\"{0}\">", mailcount)+
                          "<ord desc=\"true\">date</ord></qr></iq>";
            this.Command = body;

            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.SearchMailRequestReady, request);
        }

        /// <summary>
        ///搜索邮件,发送请求
        /// </summary>
        /// <param name="result"></param>
        private void SearchMailRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                // Same framing and write sequence as SendMailRequestReady; only the continuation
                // and the event raised on failure differ.
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                //打包
                Stream sendXmlStream = new MemoryStream();
                Utility.ExpandToBuffer(buffer, ref sendXmlStream);
                byte[] sendXmlBuffer = new byte[sendXmlStream.Length];
                sendXmlStream.Seek(0, SeekOrigin.Begin);
                sendXmlStream.Read(sendXmlBuffer, 0, (int)sendXmlStream.Length);

                calldata.Write(sendXmlBuffer, 0, sendXmlBuffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.SearchMailResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SearchMailReadyError:" + ex.ToString());
                if (this.Search != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Search(null, args);
                }                    
            }
        }

        /// <summary>
        /// 获取搜索邮件返回的信息.
        /// </summary>
        /// <param name="result"></param>
        private void SearchMailResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                List<string> mailList = new List<string>();
                // On success the flattened list is passed as the sender argument, not in
                // args.Result as SearchNewMailResponse does. A list that parses but comes out
                // empty is reported as Failed.
                if (this.ParserSearchMailList(stream, ref mailList))
                {
                    if (this.Search != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Success;
                        this.Search(mailList, args);
                    }
                }
                else
                {
                    if (this.Search != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Failed;
                        this.Search(null, args);
                    }                    
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SearchMailResponseError:" + ex.ToString());
                if (this.Search != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Search(null, args);
                }                    
            }
        }

        /// <summary>
        /// 读取服务器邮件，如果指定邮件不存在请下载并更新本地邮件.
        /// </summary>
        /// <param name="mailUid"></param>
        public void ReadMail(string mailUid)
        {
            // Only the first part of the UID, the server mid, goes into the fetch. The full UID is
            // kept in ReadMailId for the response handler.
            string[] strs = MailManager.ParserMailUID(mailUid);
            this.ReadMailId = mailUid;
            if (this.Read != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Reading;
                this.Read(null, args);
            }
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // What separates this from the header fetch is that ReadMailResponse parses with
            // IsGetbody true. It therefore reads the length-prefixed block that follows the XML as
            // the mail body.
            string body = string.Format("<iq t=\"get\" id=\"{0}\">", Utility.WellevioState.Id) +
                          "<fetch seen=\"false\"><op t=\"bd\"/><pg>1</pg>" + string.Format("<it t=\"mid\" v=\"{0}\"/>", strs[0]) + "</fetch></iq>";
            this.Command = body;
            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.ReadMailRequestReady, request);
        }

        /// <summary>
        /// 读取邮件,发送请求
        /// </summary>
        /// <param name="result"></param>
        private void ReadMailRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                //打包
                Stream sendXmlStream = new MemoryStream();
                Utility.ExpandToBuffer(buffer, ref sendXmlStream);
                byte[] sendXmlBuffer = new byte[sendXmlStream.Length];
                sendXmlStream.Seek(0, SeekOrigin.Begin);
                sendXmlStream.Read(sendXmlBuffer, 0, (int)sendXmlStream.Length);

                calldata.Write(sendXmlBuffer, 0, sendXmlBuffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.ReadMailResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ReadMailReadyError:" + ex.ToString());
                if (this.Read != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Read(null, args);
                }                    
            }
        }

        //读取邮件
        /// <summary>
        /// 获取相关邮件.
        /// </summary>
        /// <param name="result"></param>
        private void ReadMailResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                Mail mail = new Mail();
                // A UID built by ParserMail has the mailbox as its fourth part, so it is restored
                // onto the new Mail before parsing. With three parts or fewer, BelongMailBox is
                // not assigned.
                string[] strs = MailManager.ParserMailUID(this.ReadMailId);
                if (strs.Length > 3)
                {
                    mail.BelongMailBox = strs[3];
                }
                int errorid = 0;
                // ParserMail fills the Mail in place and returns 0 on success. The Mail is then
                // passed as the sender of Read, not in args.Result.
                if ((errorid = ParserMail(stream, true, ref mail)) > 0)
                {
                    if (this.Read != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Failed;
                        args.ErrCode = errorid;
                        this.Read(null, args);
                    }                    
                }
                else
                {
                    if (this.Read != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Success;
                        this.Read(mail, args);
                    }                        
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ReadMailResponseError:" + ex.ToString());
                if (this.Read != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    // Exceptions at this stage report ERR_NMMP_CODE_50331648, the same code that
                    // ParserMail and ParserResult return for their own parse failures.
                    args.ErrCode = ErrCode.ERR_NMMP_CODE_50331648;
                   this.Read(null, args);
                }                    
            }
        }

        /// <summary>
        /// 读取邮件头.
        /// </summary>
        /// <param name="mailUid">需要获取邮件头的邮件id号.</param>
        public void GetMailHeader(string mailUid)
        {
            if (this.ReadHeader != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Reading;
                this.ReadHeader(null, args);
            }
            // Search-list entries are either mids or "Belong:<mailbox>" markers. A marker only
            // updates BelongMailBox and raises ReadHeader again with Ignor, after the Reading
            // above, and sends no request. The name is the text between the first and second
            // colon, so "Belong:inbox" sets "inbox". Any string containing "Belong" anywhere takes
            // this path.
            if (mailUid.IndexOf("Belong") >= 0)
            {
                string[] strs = mailUid.Split(new char[] { ':' });
                this.BelongMailBox = strs[1]; 
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Ignor;
                this.ReadHeader(null, args);
                return;
            }
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // The header fetch adds nc="true" and has no pg element. Its reply is parsed with
            // IsGetbody false, so any body block after the XML is not read.
            string body = string.Format("<iq t=\"get\" id=\"{0}\">", Utility.WellevioState.Id) +
                          "<fetch seen=\"false\" nc=\"true\"><op t=\"bd\"/>" + string.Format("<it t=\"mid\" v=\"{0}\"/>", mailUid) + "</fetch></iq>";
            this.Command = body;
            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.GetMailHeaderRequestReady, request);
        }

        /// <summary>
        /// 获取邮件头邮件．发送信息
        /// </summary>
        /// <param name="result"></param>
        private void GetMailHeaderRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                //打包
                Stream sendXmlStream = new MemoryStream();
                Utility.ExpandToBuffer(buffer, ref sendXmlStream);
                byte[] sendXmlBuffer = new byte[sendXmlStream.Length];
                sendXmlStream.Seek(0, SeekOrigin.Begin);
                sendXmlStream.Read(sendXmlBuffer, 0, (int)sendXmlStream.Length);

                calldata.Write(sendXmlBuffer, 0, sendXmlBuffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.GetMailHeaderResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetMailHeaderReadyError:" + ex.ToString());
                if (this.ReadHeader != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.ReadHeader(null, args);
                }
                    
            }
        }

        /// <summary>
        /// 获取邮件头的邮件.返回信息
        /// </summary>
        /// <param name="result"></param>
        private void GetMailHeaderResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                Mail mail = new Mail();
                // Set before parsing because ParserMail uses BelongMailBox as the fourth part of
                // the UID it builds.
                mail.BelongMailBox = BelongMailBox;
                int errorid = 0;
                if ((errorid = ParserMail(stream, false, ref mail)) > 0)
                {
                    if (this.ReadHeader != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Failed;
                        args.ErrCode = errorid;
                        this.ReadHeader(null, args);
                    }                    
                }
                else
                {
                    if (this.ReadHeader != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Success;
                        // The Mail is delivered both as sender and as args.Result.
                        args.Result = mail;
                        this.ReadHeader(mail, args);
                    }                        
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetMailHeaderResponseError:" + ex.ToString());
                if (this.ReadHeader != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = ErrCode.ERR_NMMP_CODE_50331648;
                    this.ReadHeader(null, args);
                }                    
            }
        }

        /// <summary>
        /// 5. 登出服务器
        /// </summary>
        public void LogOut()
        {
            if (this.Close != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Closing;
                this.Close(null, args);
            }
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // Logout uses iq t="set" with the same session id and iq id. Neither this call nor its
            // success path resets Utility.WellevioState or the instance fields.
            string body = string.Format("<iq t=\"set\" id=\"{0}\">", Utility.WellevioState.Id) +
                          "<logout></logout></iq>";
            this.Command = body;
            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.LogOutRequestReady, request);
        }

        /// <summary>
        /// 6. 退出发送请求并获取返回信息
        /// </summary>
        /// <param name="result"></param>
        private void LogOutRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                //打包
                Stream sendXmlStream = new MemoryStream();
                Utility.ExpandToBuffer(buffer, ref sendXmlStream);
                byte[] sendXmlBuffer = new byte[sendXmlStream.Length];
                sendXmlStream.Seek(0, SeekOrigin.Begin);
                sendXmlStream.Read(sendXmlBuffer, 0, (int)sendXmlStream.Length);

                calldata.Write(sendXmlBuffer, 0, sendXmlBuffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.LogOutResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "LogOutReadyError:" + ex.ToString());
                if (this.Close != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Close(null, args);
                }                    
            }

        }

        /// <summary>
        /// 7. 退出返回数据并处理.
        /// </summary>
        /// <param name="result"></param>
        private void LogOutResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                int errorid = 0;
                // Success depends on ParserResult alone; nothing else in the reply is read.
                if ((errorid = this.ParserResult(stream)) > 0)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = errorid;
                    this.Close(null, args);
                    return;
                }
                if (this.Close != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Success;
                    this.Close(null, args);
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "LogOutResponseError:" + ex.ToString());
                if (this.Close != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = ErrCode.ERR_NMMP_CODE_50331648;
                    this.Close(null, args);
                }                    
            }
        }

        /// <summary>
        /// 0. 获取最优ip，主要考虑响应速度和链接优化
        /// </summary>
        private void GetLinkServerIP(System.Threading.SendOrPostCallback ServerIPCallback)
        {
            // Capturing SynchronizationContext.Current means LogIn must run on a thread that has
            // one, such as the UI thread, so the later Post can deliver the result to
            // GetLinkIPCallback.
            this.SyncContext = System.Threading.SynchronizationContext.Current; 
            this.Callback = ServerIPCallback;
            // A new WebClient is created for each login. Its completion handler parses the
            // balancer reply and posts the result through SyncContext.
            WebClient wcIp = new WebClient(); //动态获得ip
            wcIp.DownloadStringAsync(new Uri(LinkBalancer, UriKind.Absolute));
            wcIp.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wcIp_DownloadStringCompleted);
        }

        /// <summary>
        /// 获取ip事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void wcIp_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On success the reply is split by ParserLink and its third field becomes ServerIP,
            // which GetHandShakeResponse later copies into Utility.WellevioState. A download error
            // or a null result posts null instead. Example: "mail;50;host1;8080" yields four
            // fields, and ServerIP becomes "host1".
            if (e.Error == null && null != e.Result)
            {
                List<string> linkaddrs = new List<string>();
                this.ParserLink(e.Result, ref linkaddrs);
                this.ServerIP = linkaddrs[2];
                SyncContext.Post(this.Callback, this.ServerIP);
            }
            else
            {
                SyncContext.Post(this.Callback, null); 
            }
        }

        /// <summary>
        /// 从服务器返回的数据中解析出ip和端口(这两个数据应该由负载均衡模块指定)
        /// </summary>
        /// <param name="link"></param>
        /// <param name="linkaddrs"></param>
        private void ParserLink(string link,ref List<string> linkaddrs)
        {
            // Only leading and trailing CR and LF are trimmed. Every ;-separated field, empty ones
            // included, is then appended in order to the list the caller passes in, which is not
            // cleared first.
            char[] erase = new char[] { '\r', '\n' };
            string[] str = link.Trim(erase).Split(';'); //服务器名;概率;IP地址;端口
            for (int i = 0; i < str.Length; i++)
            {
                linkaddrs.Add(str[i]);
            }
        }

        /// <summary>
        /// 解析查找邮件后返回的邮件列表
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        private bool ParserSearchMailList(Stream stream, ref List<string> list)
        {
            try
            {
                int num = 0;
                byte[] buffer = this.GetCommandBuffer(stream, ref num);
                MemoryStream mstream = new MemoryStream(buffer, 0, buffer.Length);
                XDocument xdoc = XDocument.Load(mstream);
                //解析邮件列表

                IEnumerable<XElement> root = xdoc.Root.Elements("it");
                // Each top-level it element is one mailbox group. A "Belong:" marker is added for
                // the group, using its v attribute or, when that is missing,
                // Utility.WellevioState.BindingMail, and then the v of each nested it follows.
                // Example: a group with v="inbox" and nested mids m1 and m2 yields "Belong:inbox",
                // "m1", "m2".
                foreach (XElement item in root)
                {
                    if (item.Attribute("v") != null)
                    {
                        list.Add("Belong:"+item.Attribute("v").Value);
                    }
                    else
                    {
                        list.Add("Belong:" + Utility.WellevioState.BindingMail);
                    }
                    
                    IEnumerable<XElement> it = item.Elements("it");
                    foreach (XElement itm in it)
                    {
                        list.Add(itm.Attribute("v").Value);
                    }
                }
                // Each group adds a marker, so a reply with at least one group succeeds even when
                // it lists no mids. A reply with no groups returns false, and so does one that
                // fails to parse or has a nested it without v.
                if (list.Count > 0)
                {
                    return true;
                }
                return false;                
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ParserSearchMailListError:" + ex.ToString());
                return false;
            }        
        }

        /// <summary>
        /// 解析邮件数据
        /// </summary>
        /// <param name="stream">数据流</param>
        /// <param name="IsGetbody">指示是否需要解析邮件正文</param>
        /// <param name="mail">解析完成后的邮件结构</param>
        /// <returns>如果为0，表示解析成功，否则为解析失败</returns>
        private int ParserMail(Stream stream, bool IsGetbody, ref Mail mail)
        {
            try
            {
                int len = 0;
                byte[] buffer = this.GetCommandBuffer(stream, ref len);
                MemoryStream mstream = new MemoryStream(buffer, 0, buffer.Length);
                XDocument xdoc = XDocument.Load(mstream);
                // An error reply is recognised by the root t attribute, and its code is read from
                // it/err. A root without a t attribute throws, and the catch maps it to
                // ERR_NMMP_CODE_50331648.
                if (xdoc.Root.Attribute("t").Value == "error")
                {
                    string errorid = xdoc.Root.Element("it").Element("err").Attribute("code").Value;
                    return Convert.ToInt32(errorid);
                }
                // Headers are the dsc elements under it/msg/hdp, matched by exact, case-sensitive
                // n values; any other names are ignored. The it element's v attribute becomes the
                // first part of the UID.
                IEnumerable<XElement> heads = xdoc.Root.Element("it").Element("msg").Element("hdp").Elements("dsc");
                string bodyUrl = xdoc.Root.Element("it").Attribute("v").Value;
                foreach (XElement item in heads)
                {
                    if (item.Attribute("n").Value == "From")
                    {
                        mail.From = item.Value;
                    }
                    else if (item.Attribute("n").Value == "Subject")
                    {
                        mail.Subject = item.Value;
                    }
                    else if (item.Attribute("n").Value == "SentDate")
                    {
                        //nmmp返回的是SentDate 
                        DateTime time = Convert.ToDateTime(item.Value);
                        // SentDate and ReceivedDate both write Time, so whichever appears later in
                        // the header list wins. Convert.ToDateTime parses with the current
                        // culture, and the value is re-rendered in a fixed 24-hour year-month-day
                        // form, so a 2:07:09 PM time comes out as 14:07:09.
                        mail.Time = time.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else if (item.Attribute("n").Value == "ReceivedDate")
                    {
                        DateTime time = Convert.ToDateTime(item.Value);
                        mail.Time = time.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else if (item.Attribute("n").Value == "To")
                    {
                        mail.To = item.Value;
                    }
                    else if (item.Attribute("n").Value == "CC")
                    {
                        mail.CC = item.Value;
                    }
                }

                // Four parts joined by "$$": the server mid, then From, To and the mailbox, each
                // of the last three passed through Utility.TrimAngleBracket. ReadMail and
                // ForwardMail read index 0 back, and ReadMailResponse reads index 3.
                mail.UID = bodyUrl+ "$$" + Utility.TrimAngleBracket(mail.From) + "$$" + Utility.TrimAngleBracket(mail.To)+"$$"+Utility.TrimAngleBracket(mail.BelongMailBox);

                if (IsGetbody)
                {
                    // BodyType is assigned only when a main element exists. A t containing "html"
                    // is checked before "plain", a t containing neither leaves BodyType
                    // unassigned, and a main element without t gives Unknow.
                    if (xdoc.Root.Element("it").Element("msg").Element("main") != null)
                    {
                        if (xdoc.Root.Element("it").Element("msg").Element("main").Attribute("t") != null)
                        {
                            string bodyType = xdoc.Root.Element("it").Element("msg").Element("main").Attribute("t").Value;
                            if (bodyType.IndexOf("html") >= 0)
                            {
                                mail.BodyType = BodyType.HTML;
                            }
                            else if (bodyType.IndexOf("plain") >= 0)
                            {
                                mail.BodyType = BodyType.Plain;
                            }
                        }
                        else
                        {
                            mail.BodyType = BodyType.Unknow;
                        }
                    }
                    // The body is not inside the XML. After GetCommandBuffer has consumed the XML
                    // block, the next 4 bytes give the body length and that many bytes follow,
                    // decoded as UTF-8. A length of 0 leaves Body unassigned.
                    byte[] bodyLenbuffer = new byte[4];
                    stream.Read(bodyLenbuffer, 0, 4);
                    uint bodylen = Utility.GetExpandBufferNum(bodyLenbuffer);
                    if (bodylen > 0)
                    {
                        byte[] bodybuffer = new byte[bodylen];
                        stream.Read(bodybuffer, 0, (int)bodylen);
                        string body = System.Text.Encoding.UTF8.GetString(bodybuffer, 0, bodybuffer.Length);
                        mail.Body = body;
                    }
                }
                // An fl element without n is not an attachment; its uri becomes BodyUId. Named
                // files become Attatchment entries holding only a name and a uri. HasAttachment
                // becomes true only when at least one named file is found. Without an amp element,
                // neither AttatchmentList nor HasAttachment is assigned.
                if (xdoc.Root.Element("it").Element("msg").Element("amp") != null)
                {
                    mail.AttatchmentList = new List<Attatchment>();
                    mail.HasAttachment = false;
                    IEnumerable<XElement> files = xdoc.Root.Element("it").Element("msg").Element("amp").Elements("fl");
                    foreach (XElement item in files)
                    {
                        if (item.Attribute("n") == null)
                        {
                            mail.BodyUId = item.Attribute("uri").Value;
                        }
                        else
                        {
                            if (item.Attribute("n").Value != null && item.Attribute("uri").Value != null)
                            {
                                Attatchment attatchment = new Attatchment();
                                attatchment.Name = item.Attribute("n").Value;
                                attatchment.Uri = item.Attribute("uri").Value;
                                mail.HasAttachment = true;
                                mail.AttatchmentList.Add(attatchment);
                            }
                        }
                    }
                }
                return 0;

            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ParserMailError:" + ex.ToString());
                return ErrCode.ERR_NMMP_CODE_50331648;
            }
        }

        /// <summary>
        /// 从流中获得完整xml数据
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private byte[] GetCommandBuffer(Stream stream, ref int readnum)
        {
            // Rewinds to the start, so it always reads the first block and needs a seekable
            // stream. The first 4 bytes, decoded by Utility.GetExpandBufferNum, give the XML
            // length, and that many bytes are read. The stream is left just after them, which is
            // where ParserMail and ParserAttatchment continue reading.
            stream.Seek(0, SeekOrigin.Begin);
            byte[] len = new byte[4];
            stream.Read(len, 0, 4);
            readnum = (int)Utility.GetExpandBufferNum(len);
            byte[] buffer = new byte[readnum];
            stream.Read(buffer, 0, readnum);
            return buffer;
        }

        /// <summary>
        /// 依据http返回的数据得到登录返回的数据
        /// 这里返回的是spi中规定的错误码
        /// 如果返回的是0则说明命令正常执行
        /// 大于0说明出现错误
        /// </summary>
        private int ParserResult(Stream stream)
        {
            try
            {
                int num = 0;
                byte[] buffer = this.GetCommandBuffer(stream, ref num);
                MemoryStream mstream = new MemoryStream(buffer, 0, buffer.Length);
                XDocument xdoc = XDocument.Load(mstream);
                // Any root t other than "ok" counts as an error. The code is looked for in it/err,
                // then in a root code attribute, then in a root err element. The branches exclude
                // each other, so a root that has an it child without err inside is not searched
                // further.
                if (xdoc.Root.Attribute("t").Value != "ok")
                {
                    string errorid = string.Empty;
                    if (xdoc.Root.Element("it")!=null)
                    {
                        if (xdoc.Root.Element("it").Element("err") != null)
                        {
                            errorid = xdoc.Root.Element("it").Element("err").Attribute("code").Value;
                        }
                    }
                    else if(xdoc.Root.Attribute("code")!=null)
                    {
                        errorid = xdoc.Root.Attribute("code").Value;
                    }
                    else if (xdoc.Root.Element("err") != null)
                    {
                        errorid = xdoc.Root.Element("err").Attribute("code").Value;
                    }
                    // When no code was found, errorid is still empty, Convert.ToInt32 throws, and
                    // the catch returns ERR_NMMP_CODE_50331648.
                    return Convert.ToInt32(errorid);
                }
                // The stream is closed here only for an ok reply.
                stream.Close();
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ParserResultError:" + ex.ToString());
                return ErrCode.ERR_NMMP_CODE_50331648;
            }
            return 0;
        }

        /// <summary>
        /// 附件预览结果解析
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        private int ParserAttatchment(Stream stream,ref AttatchmentBody body)
        {
            try
            {
                int num = 0;
                byte[] buffer = this.GetCommandBuffer(stream, ref num);
                MemoryStream mstream = new MemoryStream(buffer, 0, buffer.Length);
                XDocument xdoc = XDocument.Load(mstream);
                // A si t other than "ready" is an error, and its code is read from it/err. A
                // non-ready reply without that path throws and becomes ERR_NMMP_CODE_50331648.
                if (xdoc.Root.Element("si").Attribute("t").Value != "ready")
                {
                    string errorid = xdoc.Root.Element("it").Element("err").Attribute("code").Value;
                    return Convert.ToInt32(errorid);
                }
                // The fl t attribute chooses the family by case-sensitive substring. Image types
                // map to JPEG, GIF or PNG on "jpg", "gif" or "png", so a type naming "jpeg"
                // becomes Unknown. Text types map by their cs charset, tested in the order GBK,
                // GB2312, UTF, ANSI, UNICODE, so a lowercase "utf-8" becomes Unknown. Any other
                // type leaves Format unassigned.
                if (xdoc.Root.Element("si").Element("fl").Attribute("t").Value.IndexOf("image") >= 0)
                {
                    if (xdoc.Root.Element("si").Element("fl").Attribute("t").Value.IndexOf("jpg") >= 0)
                    {
                        body.Format = AttatchmentFormat.JPEG;
                    }
                    else if (xdoc.Root.Element("si").Element("fl").Attribute("t").Value.IndexOf("gif") >= 0)
                    {
                        body.Format = AttatchmentFormat.GIF;
                    }
                    else if (xdoc.Root.Element("si").Element("fl").Attribute("t").Value.IndexOf("png") >= 0)
                    {
                        body.Format = AttatchmentFormat.PNG;
                    }
                    else
                    {
                        body.Format = AttatchmentFormat.Unknown;
                    }
                }
                else if(xdoc.Root.Element("si").Element("fl").Attribute("t").Value.IndexOf("text")>=0)
                {
                    if (xdoc.Root.Element("si").Element("fl").Attribute("cs").Value.IndexOf("GBK") >= 0)
                    {
                        body.Format = AttatchmentFormat.GBK;
                    }
                    else if (xdoc.Root.Element("si").Element("fl").Attribute("cs").Value.IndexOf("GB2312") >= 0)
                    {
                        body.Format = AttatchmentFormat.GB2312;
                    }
                    else if (xdoc.Root.Element("si").Element("fl").Attribute("cs").Value.IndexOf("UTF") >= 0)
                    {
                        body.Format = AttatchmentFormat.UTF8;
                    }
                    else if (xdoc.Root.Element("si").Element("fl").Attribute("cs").Value.IndexOf("ANSI") >= 0)
                    {
                        body.Format = AttatchmentFormat.ANSI;
                    }
                    else if (xdoc.Root.Element("si").Element("fl").Attribute("cs").Value.IndexOf("UNICODE") >= 0)
                    {
                        body.Format = AttatchmentFormat.Unicode;
                    }
                    else
                    {
                        body.Format = AttatchmentFormat.Unknown;
                    }
                }
                // Two more length-prefixed blocks follow the XML. The first is skipped with a
                // relative Seek over its length, and the second is read as the raw attachment
                // bytes. Example: prefixes of 10 and 2048 skip 10 bytes and then read 2048 bytes
                // into Body. Text stays as bytes, and Format tells the caller how to decode it.
                byte[] headlen = new byte[4];
                stream.Read(headlen, 0, 4);
                uint head = Utility.GetExpandBufferNum(headlen);
                stream.Seek(head, SeekOrigin.Current);

                byte[] bodyLenbuffer = new byte[4];
                stream.Read(bodyLenbuffer, 0, 4);
                uint bodylen = Utility.GetExpandBufferNum(bodyLenbuffer);
                byte[] bodybuffer = new byte[bodylen];
                stream.Read(bodybuffer, 0, (int)bodylen);
                body.Body = bodybuffer;
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ParserAttatchmentError:" + ex.ToString());
                return ErrCode.ERR_NMMP_CODE_50331648;
            }
            return 0;
        }

        /// <summary>
        ///获取绑定邮箱操作的验证码
        /// </summary>
        /// <param name="phonenumber"></param>
        public void GetBindingVerifyCode(string phonenumber)
        {
            if (this.GetVerCode != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.GettingVerCode;
                this.GetVerCode(null, args);
            }
            // Binding-server commands use type="set" and a fresh Utility.GetRandomId(10) instead
            // of the session Id, and they are sent to BINDING_URI, so none of them depends on a
            // login.
            string body = string.Format("<iq type=\"set\" id=\"{0}\">", Utility.GetRandomId(10)) +
                          string.Format("<phone psnumber=\"{0}\"/>", phonenumber) + "</iq>";
            this.Command = body;
            // The fixed binding URI replaces the ServerIP-based address used by the mail-proxy
            // commands.
            HttpWebRequest request = WebRequest.Create(new Uri(BINDING_URI, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.GetVerCodeRequestReady, request);   
        }

        /// <summary>
        /// 发送获取验证码
        /// </summary>
        /// <param name="result"></param>
        private void GetVerCodeRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);
                // Written as plain UTF-8 without the ExpandToBuffer framing used for the mail
                // proxy. The reply is likewise read as bare XML by ParserBindingMailReturn.
                calldata.Write(buffer, 0, buffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.GetVerCodeResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetVerCodeReadyError:" + ex.ToString());
                if (this.GetVerCode != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.GetVerCode(null, args);
                }                    
            }
        }

        /// <summary>
        /// 获取验证码返回
        /// </summary>
        /// <param name="result"></param>
        private void GetVerCodeResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                bool ret = ParserBindingMailReturn(stream);
                EventHandlersArgs args;
                // A reply that is not type="ok" is turned into an exception, so it shares the
                // catch path and reports GetVerCode Failed without an ErrCode.
                if (!ret)
                    throw new KeyNotFoundException();
                if (this.GetVerCode != null)
                {
                    args = new EventHandlersArgs();
                    args.States = States.Success;
                    this.GetVerCode(null, args);
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetVerCodeResponseError:" + ex.ToString());
                if (this.GetVerCode != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.GetVerCode(null, args);
                }                    
            }
        }

        /// <summary>
        /// 获取匹配的邮箱域名
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        private string GetMailDomain(string mail)
        {
            // Returns "@" plus the text between the first and second '@'. Example: "a@b" gives
            // "@b", and "a@b@c" also gives "@b". An address without '@' throws.
            string[] nemail = mail.Split(new char[] {'@'});
            return "@"+nemail[1];
        }

        /// <summary>
        /// 绑定邮箱
        /// </summary>
        /// <param name="mailaddr">邮箱地址</param>
        /// <param name="phonenumber">手机号</param>
        /// <param name="password">邮箱密码</param>
        /// <param name="token">验证码</param>
        public void BindingMailBox(string mailaddr, string phonenumber, string password, string token,int bindingtype)
        {
            if (this.Binding != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Binding;
                this.Binding(null, args);
            }
            string nphone = string.Empty;
            // With a mail address, the phone number takes that address's domain, so phone 123 with
            // "a@b" gives psnumber "123@b". A null or empty address leaves the bare number.
            if (mailaddr != string.Empty && mailaddr != null)
            {
                nphone = phonenumber+ this.GetMailDomain(mailaddr);
            }
            else
            {
                nphone = phonenumber; 
            }
            string body = string.Empty;
            // bindingtype chooses the element: 1 is bind and 2 is bindreg, both sending token,
            // account, psnumber and password, while 3 is autobindreg, sending only token and
            // psnumber with a fixed domain appended. Every value inserted is passed through
            // SecurityElement.Escape. Any other bindingtype leaves body empty, and an empty POST
            // is still sent.
            switch (bindingtype)
            {
                case 1:
                    body = string.Format("<iq type=\"set\" id=\"{0}\">", Utility.GetRandomId(10)) +
                           string.Format("<bind token=\"{0}\" account=\"{1}\" psnumber=\"{2}\" password=\"{3}\" os=\"WindMobile\" os_version=\"*\"/>", SecurityElement.Escape(token), SecurityElement.Escape(mailaddr), SecurityElement.Escape(nphone), SecurityElement.Escape(password)) + "</iq>";
                    break;
                case 2:
                    body = string.Format("<iq type=\"set\" id=\"{0}\">", Utility.GetRandomId(10)) +
                           string.Format("<bindreg token=\"{0}\" account=\"{1}\" psnumber=\"{2}\" password=\"{3}\" os=\"WindMobile\" os_version=\"*\"/>", SecurityElement.Escape(token), SecurityElement.Escape(mailaddr), SecurityElement.Escape(nphone), SecurityElement.Escape(password)) + "</iq>";
                    break;
                case 3:
                    body = string.Format("<iq type=\"set\" id=\"{0}\">", Utility.GetRandomId(10)) +
                           string.Format("<autobindreg token=\"{0}\"  psnumber=\"{1}@mail.example\" os=\"WindMobile\" os_version=\"*\"/>", SecurityElement.Escape(token), SecurityElement.Escape(nphone)) + "</iq>";
                    break;
            }
            
            this.Command = body;
            
            HttpWebRequest request = WebRequest.Create(new Uri(BINDING_URI, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.BindingMailRequestReady, request);
        }

        /// <summary>
        /// 开始将绑定请求发送给服务器
        /// </summary>
        /// <param name="result"></param>
        private void BindingMailRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                calldata.Write(buffer, 0, buffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.BindingMailResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "BindingMailReadyError:" + ex.ToString());
                if (this.Binding != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Binding(null, args);
                }
            }
        }

        /// <summary>
        /// 收到绑定邮箱发送的返回
        /// </summary>
        /// <param name="result"></param>
        private void BindingMailResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                // As with the verify code, a non-ok reply is thrown as an exception, so every
                // failure reaches Binding as Failed without an ErrCode.
                if (!ParserBindingMailReturn(stream))
                    throw new KeyNotFoundException();
                if (this.Binding != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Success;
                    this.Binding(null, args);
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "BindingMailResponseError:" + ex.ToString());
                if (this.Binding != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Binding(null, args);
                }
            }
        }

        /// <summary>
        /// 1. 搜索服务器新邮件列表.
        /// </summary>
        /// <param name="datetime">起始时间(文件时间格式) .</param>
        public void SearchNewMail(string datetime)
        {
            if (this.SearchNew != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Searching;
                this.SearchNew(null, args);
            }

            // datetime is a Windows file time written as a decimal string. DateTime.FromFileTime
            // converts it to local time, which is formatted without a time zone. A non-numeric
            // string makes Convert.ToInt64 throw to the caller, after Searching has already been
            // raised.
            string time = DateTime.FromFileTime(Convert.ToInt64(datetime)).ToString("yyyy-MM-ddTHH:mm:ss");
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // Unlike SearchMail there is no limit and no ordering, only a start time. The reply is
            // flattened by the same ParserSearchMailList.
            string body = string.Format("<iq t=\"get\" id=\"{0}\">", Utility.WellevioState.Id) +
                          "<qr ver=\"2.0\" t=\"search\">" + string.Format("<prd start=\"{0}\"/>", time) +
                          "</qr></iq>";
            this.Command = body;

            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.SearchNewMailRequestReady, request);
        }
        /// <summary>
        ///搜索邮件,发送请求
        /// </summary>
        /// <param name="result"></param>
        private void SearchNewMailRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                //打包
                Stream sendXmlStream = new MemoryStream();
                Utility.ExpandToBuffer(buffer, ref sendXmlStream);
                byte[] sendXmlBuffer = new byte[sendXmlStream.Length];
                sendXmlStream.Seek(0, SeekOrigin.Begin);
                sendXmlStream.Read(sendXmlBuffer, 0, (int)sendXmlStream.Length);

                calldata.Write(sendXmlBuffer, 0, sendXmlBuffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.SearchNewMailResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SearchNewMailReadyError:" + ex.ToString());
                if (this.SearchNew != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.SearchNew(null, args);
                }
            }
        }


        /// <summary>
        /// 获取搜索邮件返回的信息.
        /// </summary>
        /// <param name="result"></param>
        private void SearchNewMailResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                List<string> mailList = new List<string>();
                if (this.ParserSearchMailList(stream, ref mailList))
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Success;
                    // Here the list is delivered in args.Result with a null sender, unlike
                    // SearchMailResponse.
                    args.Result = mailList;
                    this.SearchNew(null, args);
                }
                else
                {
                    if (this.SearchNew != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Failed;
                        this.SearchNew(null, args);
                    }
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SearchNewMailResponseError:" + ex.ToString());
                if (this.SearchNew != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.SearchNew(null, args);
                }
            }
        }
        
        /// <summary>
        /// 删除选中的邮件,移动至回收站
        /// </summary>
        /// <param name="mailid">移动邮件的UID</param>
        /// <param name="mailbox">移动到的目标邮箱名</param>
        public void MoveSelectedMail(string mailid, string mailbox)
        {
            // A null UID or target mailbox sends nothing, and Move Failed is raised when a handler
            // is attached.
            if (mailid == null || mailbox == null)
            {
                if (this.Move != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Move(null, args);
                    return;
                }
            }
            else
            {
                string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
                // The act mv element nests the mid inside the target mailbox's it element. mailid
                // is inserted exactly as given, without the ParserMailUID split that ReadMail
                // applies.
                string body = string.Format("<iq t=\"set\" id=\"{0}\">", Utility.WellevioState.Id) +
                              "<act t=\"mv\">" + string.Format("<it t=\"mb\" v=\"{0}\">",mailbox) +
                              string.Format("<it t=\"mid\" v=\"{0}\"/>", mailid) + "</it></act></iq>";
                this.Command = body;

                HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
                request.Method = "POST";
                request.BeginGetRequestStream(this.MoveSelectedMailRequestReady, request);
            }
        }

        /// <summary>
        /// Same framing and write sequence as the other mail-proxy request callbacks; a failure
        /// raises Move Failed without an ErrCode.
        /// </summary>
        private void MoveSelectedMailRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                //打包
                Stream sendXmlStream = new MemoryStream();
                Utility.ExpandToBuffer(buffer, ref sendXmlStream);
                byte[] sendXmlBuffer = new byte[sendXmlStream.Length];
                sendXmlStream.Seek(0, SeekOrigin.Begin);
                sendXmlStream.Read(sendXmlBuffer, 0, (int)sendXmlStream.Length);

                calldata.Write(sendXmlBuffer, 0, sendXmlBuffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.MoveSelectedMailResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "MoveSelectedMailReadyError:" + ex.ToString());
                if (this.Move != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Move(null, args);
                }
            }
        }

        /// <summary>
        /// Reports Move Failed with the server's code when ParserResult returns a positive value,
        /// ERR_NMMP_CODE_623 on exceptions, and Success otherwise.
        /// </summary>
        private void MoveSelectedMailResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                int errorid = 0;
                if ((errorid = this.ParserResult(stream)) > 0)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = errorid;
                    this.Move(null, args);
                    return;
                }
                if (this.Move != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Success;
                    this.Move(null, args);
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "MoveSelectedMailResponseError:" + ex.ToString());
                if (this.Move != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = ErrCode.ERR_NMMP_CODE_623;
                    this.Move(null, args);
                }
            }            
        }

        /// <summary>
        /// 绑定邮箱返回信息的解析
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private bool ParserBindingMailReturn(Stream stream)
        {
            try
            {
                XDocument xdoc = XDocument.Load(stream);
                if (xdoc.Root.Attribute("type") != null)
                {
                    if (xdoc.Root.Attribute("type").Value == "ok")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ParserBindingMailReturnError:" + ex.ToString());
                return false;
            }            
        }

        /// <summary>
        /// 附件下载
        /// </summary>
        /// <param name="attachmentUri"></param>
        public void DownloadAttatchment(string attachmentUri)
        {
            if (this.Download != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Downloading;
                this.Download(null, args);
            }
            // Recorded before the request and read again in DownloadAttatchmentResponse to tag the
            // result. A download and a preview that overlap on one instance would both carry the
            // later value.
            IsAttatchmentPreview = false;
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            // The si element gets a fresh Utility.GetRandomId(10) as its sid, while the iq id is
            // the session Id. The only difference from PreviewAttatchment is the preview attribute
            // on fl.
            string body = string.Format("<iq t=\"si\" id=\"{0}\">", Utility.WellevioState.Id)+string.Format("<si sid=\"{0}\" t=\"get\">",Utility.GetRandomId(10));
            body += string.Format("<fl uri=\"{0}\"/>",attachmentUri);//附件uri
            body += "</si></iq>";
            this.Command = body;
            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.DownloadAttatchmentRequestReady, request);
        }

        /// <summary>
        /// 附件预览
        /// </summary>
        /// <param name="attachmentUri"></param>
        public void PreviewAttatchment(string attachmentUri)
        {
            if (this.Download != null)
            {
                EventHandlersArgs args = new EventHandlersArgs();
                args.States = States.Downloading;
                this.Download(null, args);
            }
            // Uses the same Download event, Downloading state and callbacks as
            // DownloadAttatchment, so subscribers tell a preview from a download only through
            // AttatchmentBody.IsPreviewType.
            IsAttatchmentPreview = true;
            string uriString = string.Format("http://{0}/{1}{2}", Utility.WellevioState.ServerIP, MAILACTION_URI, Utility.WellevioState.JsessionId);
            string body = string.Format("<iq t=\"si\" id=\"{0}\">", Utility.WellevioState.Id) + string.Format("<si sid=\"{0}\" t=\"get\">", Utility.GetRandomId(10));
            body += string.Format("<fl preview=\"true\" uri=\"{0}\"/>", attachmentUri);//附件uri
            body += "</si></iq>";
            this.Command = body;
            HttpWebRequest request = WebRequest.Create(new Uri(uriString, UriKind.Absolute)) as HttpWebRequest;
            request.Method = "POST";
            request.BeginGetRequestStream(this.DownloadAttatchmentRequestReady, request);
        }

        /// <summary>
        ///发送附件下载命令
        /// </summary>
        /// <param name="result"></param>
        private void DownloadAttatchmentRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                Stream calldata = request.EndGetRequestStream(result);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(this.Command);

                //打包
                Stream sendXmlStream = new MemoryStream();
                Utility.ExpandToBuffer(buffer, ref sendXmlStream);
                byte[] sendXmlBuffer = new byte[sendXmlStream.Length];
                sendXmlStream.Seek(0, SeekOrigin.Begin);
                sendXmlStream.Read(sendXmlBuffer, 0, (int)sendXmlStream.Length);

                calldata.Write(sendXmlBuffer, 0, sendXmlBuffer.Length);
                calldata.Close();
                //开始接收反馈内容
                request.BeginGetResponse(this.DownloadAttatchmentResponse, request);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "DownloadAttatchmentReadyError:" + ex.ToString());
                if (this.Download != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    this.Download(null, args);
                }
            }
        }

        /// <summary>
        /// 附件下载数据解析
        /// </summary>
        /// <param name="result"></param>
        private void DownloadAttatchmentResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                AttatchmentBody body = new AttatchmentBody();
                // The flag is copied onto the body before parsing, and on success the whole
                // AttatchmentBody goes out in args.Result with a null sender.
                body.IsPreviewType = IsAttatchmentPreview;
                int errorid = 0;
                if ((errorid = this.ParserAttatchment(stream,ref body)) > 0)
                {
                    if (this.Download != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Failed;
                        args.ErrCode = errorid;
                        this.Download(null, args);
                    }
                }
                else
                {
                    if (this.Download != null)
                    {
                        EventHandlersArgs args = new EventHandlersArgs();
                        args.States = States.Success;
                        args.Result = body;
                        this.Download(null, args);
                    }
                }
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "DownloadAttatchmentResponseError:" + ex.ToString());
                if (this.Download != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    // Exceptions here report ERR_REG_CODE_502, while parse failures carry the code
                    // that ParserAttatchment returns.
                    args.ErrCode = ErrCode.ERR_REG_CODE_502;
                    this.Download(null, args);
                }
            }
        }

        #endregion
    }
}
