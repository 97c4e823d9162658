/*
 * Manages mail accounts against a remote server by sending small XML commands in HTTP POST
 * requests and reporting results through public handler delegates. Each public operation stores
 * the values it needs, opens a POST to an address built from ServerIP, MAILACTION_URI and
 * JSessionId, then continues in two asynchronous callbacks: a RequestReady method that builds and
 * writes the command, and a Response method that reads and parses the reply. Both callbacks check
 * Canceled first, so a cancel stops the chain at the next step. Per-operation state (mMailAccount,
 * mCurUrs, mIqCmd) is read inside these callbacks, so a second operation started before the first
 * finishes overwrites it. GetAccountMgrService hands out a single shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO;
using System.Xml.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;

namespace Wellevio.MailService
{
    public class AccountMgrService
    {
        private const string MAILACTION_URI = "nmmp_httpproxy/nmmp.do?jsessionid=";

        public string JSessionId { get; set; }
        public string ServerIP { get; set; }
        public string Id { get; set; }
        public string BindedMail { get; set; }
        /// <summary>
        /// Checked at the start of every callback step; only the constructor and
        /// GetAccountMgrService set it back to false, so once set it stops every later operation on
        /// the shared instance until then.
        /// </summary>
        public bool Canceled { get; set; }
        //handlers for receiving 
        public WellevioAccountMgrHandler OnGetAccountList;
        public WellevioAccountMgrHandler OnAddAccount;
        public WellevioAccountMgrHandler OnUpdateAccount;
        public WellevioAccountMgrHandler OnDelAccount;
        public WellevioAccountMgrHandler OnSyncAccount;
        public WellevioCancelHandler OnCancelOp;
        public WellevioAccountMgrHandler OnChangePasswd;
        /// <summary>
        /// Holds the change-password command between ChangeMainAccountPasswd and its request
        /// callback, because the passwords are not kept anywhere else.
        /// </summary>
        private string mIqCmd = null;
        /// <summary>
        /// Shared instance returned by GetAccountMgrService; stays null until all four session
        /// values are available.
        /// </summary>
        private static AccountMgrService g_AccMgrService = null;
        /// <summary>
        /// Account read by the add and update command builders; set only by AddMailAccount and
        /// UpdateMailAccount.
        /// </summary>
        private MailAccount mMailAccount;
        /// <summary>
        /// Account identifier for the operation in progress; used in delete and sync commands and
        /// returned as Result on success.
        /// </summary>
        private string mCurUrs = null;

        public AccountMgrService()
        {
            Canceled = false;
            mIqCmd = null;
            mMailAccount = null;
            mCurUrs = null;
        }

        /// <summary>
        /// Returns the cached instance with Canceled cleared, or builds one from
        /// Utility.WellevioState; returns null if it cannot. Once cached, the instance keeps the
        /// values copied at creation even if WellevioState changes later.
        /// </summary>
        public static AccountMgrService GetAccountMgrService()
        {
            if (g_AccMgrService != null)
            {
                g_AccMgrService.Canceled = false;
                return g_AccMgrService;
            }

            g_AccMgrService = new AccountMgrService();
            g_AccMgrService.Canceled = false;
            // The nested checks require ServerIP, JsessionId, Id and BindingMail all to be
            // non-null; if any one is null control falls through to the failure path below.
            if (Utility.WellevioState.ServerIP != null)
            {
                g_AccMgrService.ServerIP = Utility.WellevioState.ServerIP;
                if (Utility.WellevioState.JsessionId != null)
                {
                    g_AccMgrService.JSessionId = Utility.WellevioState.JsessionId;
                    if(Utility.WellevioState.Id != null)
                    {
                        g_AccMgrService.Id = Utility.WellevioState.Id;
                         if (Utility.WellevioState.BindingMail != null)
                        {
                            g_AccMgrService.BindedMail = Utility.WellevioState.BindingMail;
                            return g_AccMgrService;
                        }
                    }
                }
            }

            // Clearing the field means a later call tries again instead of returning a half-filled
            // instance.
            g_AccMgrService = null;
            NELog.LogMsg(LogLevel.DEBUG, "Create AccountMgrService Failed.\n");
            return null;
        }

        /// <summary>
        /// Makes a value safe to place in element text or inside the single-quoted attributes used
        /// by the command builders; null becomes an empty string.
        /// </summary>
        private static string EscapeXml(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // The ampersand must be replaced first: for "a<b" this yields "a&lt;b", whereas
            // replacing it last would turn the new "&lt;" into "&amp;lt;".
            return value.ToString()
                        .Replace("&", "&amp;")
                        .Replace("<", "&lt;")
                        .Replace(">", "&gt;")
                        .Replace("'", "&apos;")
                        .Replace("\"", "&quot;");
        }

        /// <summary>
        /// Produces a copy of a command suitable for logging, with the contents of &lt;p&gt;,
        /// &lt;old&gt; and &lt;new&gt; elements replaced.
        /// </summary>
        private static string MaskPasswords(string xmlCommand)
        {
            if (xmlCommand == null)
            {
                return null;
            }

            // The backreference \1 makes the closing tag match the opening one, so "<p>abc</p>"
            // becomes "<p>***</p>"; [^<]* works because EscapeXml has already turned any '<' in a
            // password into "&lt;".
            return Regex.Replace(xmlCommand, "<(p|old|new)>[^<]*</\\1>", "<$1>***</$1>");
        }

        /// <summary>
        /// Starts the account-list chain: GetAccountListRequestReady writes the query,
        /// GetAccountListResponse parses it, and OnGetAccountList receives the list or an error.
        /// </summary>
        public void GetAccountList()
        {
            // Same address format as every other operation; ServerIP and JSessionId come from
            // GetAccountMgrService.
            string uriString = string.Format("http://{0}/{1}{2}", 
                                 ServerIP, MAILACTION_URI, JSessionId);
            HttpWebRequest req = WebRequest.Create(new Uri(uriString)) as HttpWebRequest;
            req.Method = "POST";
            // The request object is passed as state so the callback can retrieve it from
            // IAsyncResult.AsyncState.
            req.BeginGetRequestStream(GetAccountListRequestReady, req);
        }

        /// <summary>
        /// Query command carrying the session Id; Id is inserted unescaped into a single-quoted
        /// attribute.
        /// </summary>
        private string PrepareGetAccountsCommand()
        {
            string xmlCommand = string.Format("<iq t='get' id='{0}'>", Id) 
                                + @"<qr t='POP'/></iq>";
            return xmlCommand;
        }

        /// <summary>
        /// Shared send step for every operation: finishes opening the request stream, writes the
        /// UTF-8 command and asks for the response with the given callback. On any exception the
        /// handler gets Failed with ERR_POST_HTTPREQ and no response is requested, so the chain
        /// ends there.
        /// </summary>
        private void SendHttpXMLRequest(IAsyncResult result, string xmlCommand, 
                                         AsyncCallback callback, WellevioAccountMgrHandler handler)
        {
            try
            {
                HttpWebRequest req = result.AsyncState as HttpWebRequest;
                // Completes the BeginGetRequestStream call started by the public method; a network
                // failure surfaces here as an exception.
                Stream stream = req.EndGetRequestStream(result);

                byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlCommand);
                Stream toSend = new MemoryStream();
                Utility.ExpandToBuffer(xmlBytes, ref toSend);

                // Copies whatever Utility.ExpandToBuffer wrote into toSend; the seek is needed
                // because the stream position sits at its end after writing.
                byte[] dataToSend = new byte[toSend.Length];
                toSend.Seek(0, SeekOrigin.Begin);
                toSend.Read(dataToSend, 0, (int)toSend.Length);

                // Only the masked copy is logged, so passwords in add, update and change-password
                // commands are not written to the log.
                NELog.LogMsg(LogLevel.INFO, string.Format("Sending Http reuqest:{0}.\n", MaskPasswords(xmlCommand)));

                stream.Write(dataToSend, 0, dataToSend.Length);
                // The request stream must be closed before BeginGetResponse for the body to be
                // sent.
                stream.Close();

                // callback.Invoke is passed as the method group, so the Response method receives
                // the same request via AsyncState.
                req.BeginGetResponse(callback.Invoke, req);
            }
            catch (System.Exception e)
            {
                NELog.LogMsg(LogLevel.DEBUG, string.Format("Send HttpRequest Failed:{0}.\n", e.ToString()));
                if (handler != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Failed;
                    argument.ErrCode = ErrCode.ERR_POST_HTTPREQ;
                    handler(null, argument);
                }
            }
        }

        /// <summary>
        /// Returns true and raises OnCancelOp with States.Canceled when Canceled is set; callers
        /// return immediately, so no further request or result handler runs.
        /// </summary>
        private bool TestWetherCanceled()
        {
            if (Canceled)
            {
                NELog.LogMsg(LogLevel.INFO, "User canceled Op.\n");
                if (OnCancelOp != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Canceled;
                    OnCancelOp(null, argument);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// First callback of the list operation; a cancel here means the request stream is never
        /// written.
        /// </summary>
        private void GetAccountListRequestReady(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string reqCmd = PrepareGetAccountsCommand();
            SendHttpXMLRequest(result, reqCmd, GetAccountListResponse,
                                OnGetAccountList);
        }

        /// <summary>
        /// Reads the full response body as a string, or returns null after reporting Failed with
        /// ERR_GET_RESPONSE to the handler. An empty body returns "" rather than null, which the
        /// result parsers then treat as a parse error.
        /// </summary>
        private string GetHttpResponseString(IAsyncResult result, WellevioAccountMgrHandler handler)
        {
            string retString = null;
            try
            {
                HttpWebRequest req = result.AsyncState as HttpWebRequest;
                WebResponse response = req.EndGetResponse(result);
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                // StreamReader detects the encoding from a byte order mark and otherwise reads
                // UTF-8.
                retString = reader.ReadToEnd();
            }
            catch (System.Exception e)
            {
                NELog.LogMsg(LogLevel.DEBUG, string.Format("Get HttpResponse Failed:{0}.\n", e.ToString()));
                if (handler != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Failed;
                    argument.ErrCode = ErrCode.ERR_GET_RESPONSE;
                    handler(null, argument);
                }
            }

            // Null tells the caller the failure was already reported, so it must not call a result
            // handler as well.
            return retString;
        }

        /// <summary>
        /// Second callback of the list operation; the parse step only runs if a body was read.
        /// </summary>
        private void GetAccountListResponse(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string retString = GetHttpResponseString(result, OnGetAccountList);
            if (retString != null)
            {
                HandleGetAccountsResult(retString);
            }
        }

        /// <summary>
        /// Turns the server reply into a list of MailAccount and reports it to OnGetAccountList,
        /// with errCode 0 meaning success.
        /// </summary>
        private void HandleGetAccountsResult(string ret)
        {
            int errCode = 0;
            List<MailAccount> accounts = new List<MailAccount>();
            NELog.LogMsg(LogLevel.INFO, string.Format("HttpResponse from server:{0}.\n", ret));
            // Text before the first "<iq" is dropped before parsing; without it the result is
            // ERR_PARSE_XML.
            string xmlPart = GetIqPartXML(ret);
            if (xmlPart == null)
            {
                errCode = ErrCode.ERR_PARSE_XML;
            }
            else
            {
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(xmlPart);
                    MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length);
                    // A missing t attribute, error element or errorcode attribute throws, and the
                    // catch below turns that into ERR_PARSE_XML, as does a non-numeric errorcode.
                    XDocument doc = XDocument.Load(stream);

                    //SUCCESS:
                    if (doc.Root.Attribute("t").Value == "ok")
                    {
                        errCode = 0;
                        // Each direct child <it> element is one account; its v attribute, server
                        // element and port element are all required.
                        var list = from it in doc.Root.Elements("it")
                                   select it;
                        foreach (var node in list)
                        {
                            MailAccount account = new MailAccount();
                            if (account != null)
                            {
                                if (node.Attribute("v") != null)
                                {
                                    account.Urs = node.Attribute("v").Value;
                                }
                                else
                                {
                                    // A node missing any required part ends the loop, so that node
                                    // and all later ones are left out; accounts already added are
                                    // still reported as success.
                                    break;
                                }

                                if (node.Element("server") != null)
                                {
                                    account.Pop3Server = node.Element("server").Value;
                                }
                                else
                                {
                                    break;
                                }

                                if (node.Element("port") != null)
                                {
                                    account.Pop3Port = node.Element("port").Value;
                                }
                                else
                                {
                                    break;
                                }

                                accounts.Add(account);
                            }
                        }
                    }
                    else //FAILED:
                    {
                        // List failures use an <error errorcode='...'> element, unlike the <err
                        // code='...'> element read by HandleCommonOpResult.
                        var errNode = doc.Root.Element("error");
                        errCode = Int32.Parse(errNode.Attribute("errorcode").Value);
                    }
                }
                catch
                {
                    NELog.LogMsg(LogLevel.ERROR, "Parse response XmlString Failed.\n");
                    errCode = ErrCode.ERR_PARSE_XML;
                }
            }

            // An empty list with errCode 0 is still reported as success, for example when the
            // reply has t='ok' and no <it> children.
            if (errCode == 0)
            {
                //call back to notify of success.
                if (OnGetAccountList != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Success;
                    argument.Result = accounts;
                    OnGetAccountList(null, argument);
                }
            }
            else//call back to notify of failed.
            {
                if (OnGetAccountList != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Failed;
                    argument.ErrCode = errCode;
                    OnGetAccountList(null, argument);
                }
            }
        }

        /// <summary>
        /// Returns the text from the first "&lt;iq" onward, so "xx&lt;iq t='ok'/&gt;" gives "&lt;iq
        /// t='ok'/&gt;"; returns null when no "&lt;iq" appears.
        /// </summary>
        private string GetIqPartXML(string str)
        {
            int pos = str.IndexOf("<iq");

            if (pos < 0)
            {
                return null;
            }

            return str.Substring(pos);
        }

        /// <summary>
        /// Stores the account and its Urs for the callbacks, then starts the add chain that ends in
        /// OnAddAccount.
        /// </summary>
        public void AddMailAccount(MailAccount newAccount)
        {
            // Read later by PrepareAddAccountCommand on the callback, not here.
            mMailAccount = newAccount;
            mCurUrs = newAccount.Urs;
            string uriString = string.Format("http://{0}/{1}{2}",
                                 ServerIP, MAILACTION_URI, JSessionId);
            HttpWebRequest req = WebRequest.Create(new Uri(uriString)) as HttpWebRequest;
            req.Method = "POST";
            req.BeginGetRequestStream(AddMailAccountRequestReady, req);
        }

        /// <summary>
        /// Builds the crPOP command from mMailAccount; every field goes through EscapeXml, so a
        /// quote or '&lt;' in the password cannot break the XML.
        /// </summary>
        private string PrepareAddAccountCommand()
        {
            string reqCmd = string.Format("<iq t='set' id='{0}'>", Id)
                                + "<act t='crPOP'>"
                                + string.Format("<it v='{0}' t='ma'>", EscapeXml(mMailAccount.Urs))
                                + string.Format("<p>{0}</p>", EscapeXml(mMailAccount.Password))
                                + string.Format("<server>{0}</server>", EscapeXml(mMailAccount.Pop3Server))
                                + string.Format("<port>{0}</port>", EscapeXml(mMailAccount.Pop3Port))
                                + "</it></act></iq>";
            return reqCmd;
        }

        /// <summary>
        /// First callback of the add operation; builds the command here, so it uses mMailAccount as
        /// it is at this moment.
        /// </summary>
        private void AddMailAccountRequestReady(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string reqCmd = PrepareAddAccountCommand();
            SendHttpXMLRequest(result, reqCmd, AddAccountResponse, 
                                 OnAddAccount);
        }

        /// <summary>
        /// Second callback of the add operation; parsing is shared with update, delete and sync.
        /// </summary>
        private void AddAccountResponse(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string retString = GetHttpResponseString(result, OnAddAccount);
            if (retString != null)
            {
                HandleCommonOpResult(retString, OnAddAccount);
            }
        }

        /// <summary>
        /// Shared result parser for add, update, delete and sync: t='ok' gives success with mCurUrs
        /// as Result, any other t value reads the numeric code from &lt;err code='...'&gt;.
        /// </summary>
        private void HandleCommonOpResult(string result, WellevioAccountMgrHandler handler)
        {
            int errCode = 0;
            NELog.LogMsg(LogLevel.INFO, string.Format("Get response XmlString:{0}.\n", result));
            string xmlPart = GetIqPartXML(result);
            if (xmlPart == null)
            {
                errCode = ErrCode.ERR_PARSE_XML;
            }
            else
            {
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(xmlPart);
                    MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length);
                    XDocument doc = XDocument.Load(stream);

                    //SUCCESS:
                    if (doc.Root.Attribute("t").Value == "ok")
                    {
                        errCode = 0;
                    }
                    else //FAILED:
                    {
                        // A missing err element or code attribute throws and becomes ERR_PARSE_XML
                        // in the catch below.
                        var errNode = doc.Root.Element("err");
                        errCode = Int32.Parse(errNode.Attribute("code").Value);
                    }
                }
                catch
                {
                    NELog.LogMsg(LogLevel.ERROR, "Parse response XmlString failed.\n");
                    errCode = ErrCode.ERR_PARSE_XML;
                }
            }

            if (errCode == 0)
            {
                //call back to notify of success.
                if (handler != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Success;
                    // mCurUrs is whatever the last started operation stored, so it matches this
                    // reply only if no other operation began in between.
                    argument.Result = mCurUrs;
                    handler(null, argument);
                }
            }
            else//call back to notify of failed.
            {
                if (handler != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Failed;
                    argument.ErrCode = errCode;
                    handler(null, argument);
                }
            }
        }

        /// <summary>
        /// Same shape as the add command but with action upPOP; also reads mMailAccount.
        /// </summary>
        private string PrepareUpdateAccountCommand()
        {
            string reqCmd = string.Format("<iq t='set' id='{0}'>", Id)
                                + "<act t='upPOP'>"
                                + string.Format("<it v='{0}' t='ma'>", EscapeXml(mMailAccount.Urs))
                                + string.Format("<p>{0}</p>", EscapeXml(mMailAccount.Password))
                                + string.Format("<server>{0}</server>", EscapeXml(mMailAccount.Pop3Server))
                                + string.Format("<port>{0}</port>", EscapeXml(mMailAccount.Pop3Port))
                               + "</it></act></iq>";
            return reqCmd;
        }

        /// <summary>
        /// Starts the update chain, storing the account exactly as AddMailAccount does; results go
        /// to OnUpdateAccount.
        /// </summary>
        public void UpdateMailAccount(MailAccount newAccount)
        {
            mMailAccount = newAccount;
            mCurUrs = newAccount.Urs;
            string uriString = string.Format("http://{0}/{1}{2}",
                                 ServerIP, MAILACTION_URI, JSessionId);
            HttpWebRequest req = WebRequest.Create(new Uri(uriString)) as HttpWebRequest;
            req.Method = "POST";
            req.BeginGetRequestStream(UpdateMailAccountRequestReady, req);
        }

        /// <summary>
        /// First callback of the update operation; a cancel here means no command is sent.
        /// </summary>
        private void UpdateMailAccountRequestReady(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string reqCmd = PrepareUpdateAccountCommand();
            SendHttpXMLRequest(result, reqCmd, UpdateMailAccountResponse,
                                OnUpdateAccount);
        }

        /// <summary>
        /// Second callback of the update operation; success and failure are reported through
        /// HandleCommonOpResult.
        /// </summary>
        private void UpdateMailAccountResponse(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string retString = GetHttpResponseString(result, OnUpdateAccount);
            if (retString != null)
            {
                HandleCommonOpResult(retString, OnUpdateAccount);
            }
        }

        /// <summary>
        /// Delete needs only the identifier, sent as a self-closing &lt;it&gt; element with action
        /// delPOP.
        /// </summary>
        private string PrepareDelAccountCommand()
        {
            string reqCmd = string.Format("<iq t='set' id='{0}'>", Id)
                                + @"<act t='delPOP'>"
                                + string.Format("<it v='{0}' t='ma' />", EscapeXml(mCurUrs))
                               + "</act></iq>";
            return reqCmd;
        }

        /// <summary>
        /// Starts the delete chain; only mCurUrs is set, mMailAccount keeps its previous value.
        /// </summary>
        public void DeleteMailAccount(string mailUrs)
        {
            mCurUrs = mailUrs;
            string uriString = string.Format("http://{0}/{1}{2}",
                                 ServerIP, MAILACTION_URI, JSessionId);
            HttpWebRequest req = WebRequest.Create(new Uri(uriString)) as HttpWebRequest;
            req.Method = "POST";
            req.BeginGetRequestStream(DelMailAccountRequestReady, req);
        }

        /// <summary>
        /// First callback of the delete operation; builds the delPOP command from mCurUrs.
        /// </summary>
        private void DelMailAccountRequestReady(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string reqCmd = PrepareDelAccountCommand();
            SendHttpXMLRequest(result, reqCmd, DelMailAccountResponse,
                                OnDelAccount);
        }

        /// <summary>
        /// Second callback of the delete operation; results go to OnDelAccount.
        /// </summary>
        private void DelMailAccountResponse(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string retString = GetHttpResponseString(result, OnDelAccount);
            if (retString != null)
            {
                HandleCommonOpResult(retString, OnDelAccount);
            }
        }

        /// <summary>
        /// Same shape as the delete command but with action syncPOP.
        /// </summary>
        private string PrepareSyncRecvAccountCommand()
        {
            string reqCmd = string.Format("<iq t='set' id='{0}'>", Id)
                                + @"<act t='syncPOP'>"
                                + string.Format("<it v='{0}' t='ma' />", EscapeXml(mCurUrs))
                                + "</act></iq>";
            return reqCmd;
        }

        /// <summary>
        /// Starts the sync chain for one account; results go to OnSyncAccount.
        /// </summary>
        public void SyncMailAccount(string mailUrs)
        {
            mCurUrs = mailUrs;

            string uriString = string.Format("http://{0}/{1}{2}",
                                 ServerIP, MAILACTION_URI, JSessionId);
            HttpWebRequest req = WebRequest.Create(new Uri(uriString)) as HttpWebRequest;
            req.Method = "POST";
            req.BeginGetRequestStream(SyncMailAccountRequestReady, req);
        }

        /// <summary>
        /// First callback of the sync operation; builds the syncPOP command from mCurUrs.
        /// </summary>
        private void SyncMailAccountRequestReady(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string reqCmd = PrepareSyncRecvAccountCommand();
            SendHttpXMLRequest(result, reqCmd, SyncMailAccountResponse,
                                OnSyncAccount);
        }

        /// <summary>
        /// Second callback of the sync operation; parsing is shared through HandleCommonOpResult.
        /// </summary>
        private void SyncMailAccountResponse(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string retString = GetHttpResponseString(result, OnSyncAccount);
            if (retString != null)
            {
                HandleCommonOpResult(retString, OnSyncAccount);
            }
        }

        /// <summary>
        /// Builds the changePWD command and stores it in mIqCmd instead of returning it; both
        /// passwords are escaped and are masked by MaskPasswords when logged.
        /// </summary>
        private void PrepareChangeAccountPasswdCommand(string oldPasswd, string newPasswd)
        {
            string reqCmd = string.Format("<iq t='set' id='{0}'>", Id)
                                + @"<act t='changePWD'>"
                                + string.Format("<old>{0}</old>", EscapeXml(oldPasswd))
                                + string.Format("<new>{0}</new>", EscapeXml(newPasswd))
                                + "</act></iq>";
            mIqCmd = reqCmd;
        }

        /// <summary>
        /// The command is built before the request starts, so the callback sends whatever mIqCmd
        /// holds when it runs.
        /// </summary>
        public void ChangeMainAccountPasswd(string oldPasswd, string newPasswd)
        {
            PrepareChangeAccountPasswdCommand(oldPasswd, newPasswd);
            string uriString = string.Format("http://{0}/{1}{2}",
                                 ServerIP, MAILACTION_URI, JSessionId);
            HttpWebRequest req = WebRequest.Create(new Uri(uriString)) as HttpWebRequest;
            req.Method = "POST";
            req.BeginGetRequestStream(ChangeAccountPasswdRequestReady, req);
        }

        /// <summary>
        /// Unlike the other RequestReady methods, this one builds nothing and sends the stored
        /// mIqCmd.
        /// </summary>
        private void ChangeAccountPasswdRequestReady(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            // If another password change starts before this callback runs, mIqCmd already holds
            // the newer command.
            SendHttpXMLRequest(result, mIqCmd, ChangeAccountPasswdResponse,
                                OnChangePasswd);
        }

        /// <summary>
        /// Second callback of the password change; the reply format differs, so it uses its own
        /// parser.
        /// </summary>
        private void ChangeAccountPasswdResponse(IAsyncResult result)
        {
            if (TestWetherCanceled())
            {
                return;
            }

            string retString = GetHttpResponseString(result, OnChangePasswd);
            if (retString != null)
            {
                HandleChangePasswdResult(retString, OnChangePasswd);
            }
        }

        /// <summary>
        /// Password replies carry their outcome in an &lt;imresult&gt; element rather than in the t
        /// attribute alone.
        /// </summary>
        private void HandleChangePasswdResult(string result, WellevioAccountMgrHandler handler)
        {
            int errCode = ErrCode.RES_SUCCESS;
            NELog.LogMsg(LogLevel.INFO, string.Format("Get response XmlString:{0}.\n", result));
            string xmlPart = GetIqPartXML(result);
            if (xmlPart == null)
            {
                errCode = ErrCode.ERR_PARSE_XML;
            }
            else
            {
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(xmlPart);
                    MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length);
                    XDocument doc = XDocument.Load(stream);

                    //SUCCESS:
                    if (doc.Root.Attribute("t").Value == "ok")
                    {
                       var result_node = doc.Root.Element("imresult");
                        // The numeric imresult text is shifted by ERR_IM_CODE, and success is
                        // reported only when the sum equals RES_SUCCESS; a missing or non-numeric
                        // imresult becomes ERR_PARSE_XML in the catch.
                        errCode = Int32.Parse(result_node.Value) + ErrCode.ERR_IM_CODE;
                    }
                    else //FAILED:
                    {
                        // Any t value other than "ok" gives this single generic code, since no
                        // server error code is read in that case.
                        errCode = ErrCode.RES_EUNKNOWN;//Common Passwd Change Error.
                    }
                }
                catch
                {
                    NELog.LogMsg(LogLevel.ERROR, "Parse response XmlString failed.\n");
                    errCode = ErrCode.ERR_PARSE_XML;
                }
            }

            // Success here means the shifted imresult equals RES_SUCCESS, not just that t was
            // "ok".
            if (errCode == ErrCode.RES_SUCCESS)
            {
                //call back to notify of success.
                if (handler != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Success;
                    // Result carries the current mCurUrs; ChangeMainAccountPasswd does not set it,
                    // so it holds whatever an earlier operation stored.
                    argument.Result = mCurUrs;
                    handler(null, argument);
                }
            }
            else//call back to notify of failed.
            {
                if (handler != null)
                {
                    EventHandlersArgs argument = new EventHandlersArgs();
                    argument.States = States.Failed;
                    argument.ErrCode = errCode;
                    handler(null, argument);
                }
            }
        }
    }
}
