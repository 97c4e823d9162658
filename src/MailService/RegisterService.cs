/*
 * Drives a two-step phone-number registration over HTTP: GetVerifyCode posts a phone-number
 * request, and RegBindMailAccount later posts one of three bind requests carrying the verification
 * token. Each public call builds an XML iq command into mXmlCommand and then chains three steps:
 * BeginGetRequestStream, a callback that writes that command, and BeginGetResponse, whose callback
 * parses the reply. The parsed reply raises OnGetVerifyCode or OnRegBindAccount with Success, or
 * with Failed and an error code. The request-stream callback reads the shared mXmlCommand field
 * later, so the field must still hold the same call's command when the stream becomes ready. A
 * successful bind also writes the phone number, mail and password into the app's config through
 * SaveBindedMailInfo.
 */
using System;
using System.Net;
using System.IO;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Text;
using System.Xml.Linq;

namespace Wellevio.MailService
{
    public class RegisterService
    {
        /// <summary>
        /// Both request kinds POST to this same address; the XML command travels in the request
        /// body, not in the data query value.
        /// </summary>
        private const string REGBIND_URI = "http://register.mail.example/app/mclient/?data=";

        //Property for cancel the registration and account bind task
        public bool Canceled { get; set;}

        //Events for register and bind account
        public WellevioGetVerifyCodeHandler OnGetVerifyCode;

        /// <summary>
        /// Receives the bind outcome, either Success or Failed with an ErrCode, always with a null
        /// sender; when unset, the result is simply dropped.
        /// </summary>
        public WellevioRegBindHandler OnRegBindAccount;

        /// <summary>
        /// Raised with States.Canceled in place of continuing the bind when Canceled is true at
        /// either bind callback; Canceled is consulted only while this handler is set.
        /// </summary>
        public WellevioCancelHandler OnRegCancel;

        /// <summary>
        /// Body of the request in flight: written by the public methods and read back by the
        /// request-stream callbacks.
        /// </summary>
        private string mXmlCommand;

        //Temporary store the register account info for save to mail config file
        private string PhoneNo;

        /// <summary>
        /// Starts as the caller's email, which may be null or empty; an autobind reply replaces it
        /// before it is saved.
        /// </summary>
        private string BindMail;

        private string Passwd;

        /// <summary>
        /// 0 builds a bind element, 1 a bindreg element and 2 an autobindreg element; in mode 2 the
        /// server reply supplies BindMail and Passwd.
        /// </summary>
        private int BindMode;

        //Send request to server to register account
        //Step:
        //  1. User input phone number and email addr (optional)
        //  2. Click get verify code will trigger send request of register service
        //  3. The register service thread will do this step and return the result asynchron
        public void GetVerifyCode(string phoneno)
        {
            // Id for the iq element; the reply parsing below does not compare it with anything.
            string iqid = Utility.GetRandomId(10);

            // The phone number is escaped so quotes or ampersands in it cannot break the
            // attribute.
            string xml = "<iq type=\"set\" id=\"" + iqid + "\">" +
                            string.Format("<phone psnumber=\"{0}\"/>", EscapeXml(phoneno)) + 
                         "</iq>";

            mXmlCommand = xml;

            // Logs the whole command, which holds only the id and the phone number.
            NELog.LogMsg(LogLevel.INFO, String.Format("Getting verify code:{0}", xml));

            HttpWebRequest request = WebRequest.Create(new Uri(REGBIND_URI, UriKind.Absolute)) as HttpWebRequest;

            request.Method = "POST";

            // Returns at once; GetVerifyCodeRequestReady continues once the stream is ready,
            // receiving the request as the async state.
            request.BeginGetRequestStream(new AsyncCallback(GetVerifyCodeRequestReady), request);
        
        }

        /// <summary>
        /// Writes mXmlCommand as UTF-8 into the request body, then starts reading the response. Any
        /// exception here, including one from EndGetRequestStream, is reported as ERR_POST_HTTPREQ.
        /// Unlike the bind path, Canceled is not consulted.
        /// </summary>
        private void GetVerifyCodeRequestReady(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream upStream = request.EndGetRequestStream(result);

                byte[] postData = Encoding.UTF8.GetBytes(mXmlCommand);

                upStream.Write(postData, 0, postData.Length);

                // The body stream is closed before BeginGetResponse so the request can go out.
                upStream.Close();

                request.BeginGetResponse(new AsyncCallback(GetVerifyCodeResponse), request);
            }
            catch(Exception ex)
            {
                NELog.LogMsg(LogLevel.DEBUG, String.Format("Sending getcode request failed:{0}", ex.ToString()));
                if (OnGetVerifyCode != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = ErrCode.ERR_POST_HTTPREQ;
                    OnGetVerifyCode(null, args);
                }

            }
        }

        /// <summary>
        /// Reads the whole reply as text and passes it to ParseHttpResponseString; network or
        /// HTTP-status errors thrown by EndGetResponse are reported as ERR_GET_RESPONSE.
        /// </summary>
        private void GetVerifyCodeResponse(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                WebResponse response = request.EndGetResponse(result);

                Stream stream = response.GetResponseStream();

                StreamReader reader = new StreamReader(stream);

                string resultStr = reader.ReadToEnd();

                NELog.LogMsg(LogLevel.INFO, String.Format("Get getcode response :{0}", resultStr));
                ParseHttpResponseString(resultStr);
            }
            catch(Exception ex)
            {
                NELog.LogMsg(LogLevel.DEBUG, String.Format("Get getcode response failed:{0}", ex.ToString()));
                if (OnGetVerifyCode != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = ErrCode.ERR_GET_RESPONSE;
                    OnGetVerifyCode(null, args);
                }
            }
        }

        /// <summary>
        /// The root's type attribute decides the outcome: "ok" gives 0, and anything else takes the
        /// errorcode attribute of the root's error child. Example: a root with type="error" and a
        /// child error with errorcode="5" yields Failed with ErrCode 5. A malformed reply, a
        /// missing attribute or element, or a non-numeric code throws and becomes ERR_PARSE_XML.
        /// </summary>
        private void ParseHttpResponseString(string result)
        {
            int errcode = 0;
            try
            {
                byte[] byteArray = Encoding.UTF8.GetBytes(result);
                MemoryStream stream = new MemoryStream(byteArray, 0, byteArray.Length);

                XDocument doc = XDocument.Load(stream);
                if (doc.Root.Attribute("type").Value == "ok")
                {
                    errcode = 0;
                }
                else
                {
                    XElement errEle = doc.Root.Element("error");
                    errcode = Int32.Parse(errEle.Attribute("errorcode").Value);
                }
            }
            catch (Exception ex)
            {
                NELog.LogMsg(LogLevel.ERROR, String.Format("Parse getcode response failed :{0}", ex.ToString()));
                errcode = ErrCode.ERR_PARSE_XML;

            }

            if (OnGetVerifyCode != null)
            {
                EventHandlersArgs args =  new EventHandlersArgs();
                if (errcode == 0)
                {
                    args.States = States.Success;
                }
                else
                {
                    args.States = States.Failed;
                    args.ErrCode = errcode;
                }

                OnGetVerifyCode(null, args);
            }
        }

        //Send request to server to register account and bind account to phone number
        //Step:
        //  1. After get verify code
        //  2. User input verify code
        //  3. Click register will trigger send request of register service
        //  4. The register service thread will do this step and return the result asynchron
        public void RegBindMailAccount(string phoneno, string token, string email, string password, int bindmode)
        {
            //temporary store these param to mail config file if register success
            PhoneNo = phoneno;
            BindMail = email;
            Passwd = password;
            BindMode = bindmode;

            string mail = string.Empty;
            if (email != string.Empty && email != null)
            {
                mail = phoneno + GetMailDomain(email);
            }
            else
            {
                mail = phoneno;
            }
           
            string iqid = Utility.GetRandomId(10);

            string xml = string.Empty;
            // Only modes 0, 1 and 2 build a command; any other value leaves xml empty, and that
            // empty body is posted. Modes 0 and 1 differ only in the element name. Mode 2 sends
            // just the token and psnumber, with a fixed domain literal appended, and takes the
            // account and password from the reply.
            switch (bindmode)
            {
                case 0:
                    xml = "<iq type=\"set\" id=\"" + iqid + "\">" +
                                string.Format("<bind token=\"{0}\" account=\"{1}\" psnumber=\"{2}\" password=\"{3}\" os=\"wp7\" os_version=\"*\"/>", EscapeXml(token), EscapeXml(email), EscapeXml(mail), EscapeXml(password)) +
                             "</iq>";
                    break;
                case 1:
                    xml = "<iq type=\"set\" id=\"" + iqid + "\">" +
                                string.Format("<bindreg token=\"{0}\" account=\"{1}\" psnumber=\"{2}\" password=\"{3}\" os=\"wp7\" os_version=\"*\"/>", EscapeXml(token), EscapeXml(email), EscapeXml(mail), EscapeXml(password)) +
                             "</iq>";
                    break;
                case 2:
                    xml = "<iq type=\"set\" id=\"" + iqid + "\">" +
                                string.Format("<autobindreg token=\"{0}\"  psnumber=\"{1}@163.com\" os=\"wp7\" os_version=\"*\"/>", EscapeXml(token), EscapeXml(mail)) +
                             "</iq>";
                    break;
            }

            mXmlCommand = xml;

            // Only the mode is logged; the body holds the password.
            NELog.LogMsg(LogLevel.INFO, String.Format("Sending bind request, mode:{0}", bindmode));

            HttpWebRequest request = WebRequest.Create(new Uri(REGBIND_URI, UriKind.Absolute)) as HttpWebRequest;

            request.Method = "POST";

            request.BeginGetRequestStream(new AsyncCallback(RegBindMailRequestReady), request);
        }

        /// <summary>
        /// Follows the same write-then-read chain as the verify-code path, but checks Canceled
        /// first. A cancel raises OnRegCancel and skips the write, so no response callback follows.
        /// </summary>
        private void RegBindMailRequestReady(IAsyncResult result)
        {
            if (OnRegCancel != null)
            {
                if (Canceled)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Canceled;
                    OnRegCancel(null, args);
                    return;
                }
            }

            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                Stream upStream = request.EndGetRequestStream(result);

                byte[] postData = Encoding.UTF8.GetBytes(mXmlCommand);

                upStream.Write(postData, 0, postData.Length);

                upStream.Close();

                request.BeginGetResponse(new AsyncCallback(GetRegBindResponse), request);
            }
            catch(Exception ex)
            {
                NELog.LogMsg(LogLevel.DEBUG, String.Format("Send bind request failed :{0}", ex.ToString()));
                if (OnRegBindAccount != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = ErrCode.ERR_POST_HTTPREQ;
                    OnRegBindAccount(null, args);
                }

            }
        }

        /// <summary>
        /// A cancel seen here raises OnRegCancel and leaves the reply unread; otherwise the text
        /// goes to ParseBindResponseString.
        /// </summary>
        private void GetRegBindResponse(IAsyncResult result)
        {
            if (OnRegCancel != null)
            {
                if (Canceled)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Canceled;
                    OnRegCancel(null, args);
                    return;
                }
            }

            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;

                WebResponse response = request.EndGetResponse(result);

                Stream stream = response.GetResponseStream();

                StreamReader reader = new StreamReader(stream);

                string resultStr = reader.ReadToEnd();

                // Only the length is logged; the reply text can carry a password attribute.
                NELog.LogMsg(LogLevel.DEBUG, String.Format("Get bind response, length:{0}", resultStr.Length));
               
                ParseBindResponseString(resultStr);
                
            }
            catch (Exception ex)
            {
                NELog.LogMsg(LogLevel.DEBUG, String.Format("Get bind response failed :{0}", ex.ToString()));
                if (OnRegBindAccount != null)
                {
                    EventHandlersArgs args = new EventHandlersArgs();
                    args.States = States.Failed;
                    args.ErrCode = ErrCode.ERR_GET_RESPONSE;
                    OnRegBindAccount(null, args);
                }

            }
        }

        /// <summary>
        /// Mirrors ParseHttpResponseString, but on an ok reply it also saves the account to config
        /// before reporting. An exception while saving is caught below and reported as
        /// ERR_PARSE_XML, so Success is raised only after the save completes.
        /// </summary>
        private void ParseBindResponseString(string result)
        {
            int errcode = 0;
            try
            {
                byte[] byteArray = Encoding.UTF8.GetBytes(result);
                MemoryStream stream = new MemoryStream(byteArray, 0, byteArray.Length);

                XDocument doc = XDocument.Load(stream);

                if (doc.Root.Attribute("type").Value == "ok")
                {
                    //if bindmode is auto, change bind email using the response 
                    errcode = 0;

                    // Mode 2 sent no account or password, so the reply root's account and password
                    // attributes supply them, with the same fixed domain literal appended to the
                    // account.
                    if (BindMode == 2)
                    {
                        string account = doc.Root.Attribute("account").Value;
                        BindMail = account + "@163.com";

                        Passwd = doc.Root.Attribute("password").Value;
                    }

                    //Save config info to user config file
                    SaveBindedMailInfo();

                }
                else
                {
                    XElement errEle = doc.Root.Element("error");
                    errcode = Int32.Parse(errEle.Attribute("errorcode").Value);
                }
            }
            catch(Exception ex)
            {
                NELog.LogMsg(LogLevel.DEBUG, String.Format("Parse bind requese failed:{0}", ex.ToString()));
                errcode = ErrCode.ERR_PARSE_XML;
            }
            
            if (OnRegBindAccount != null)
            {
                EventHandlersArgs args =  new EventHandlersArgs();
                if (errcode == 0)
                {
                    args.States = States.Success;
                }
                else
                {
                    args.States = States.Failed;
                    args.ErrCode = errcode;
                }

                OnRegBindAccount(null, args);
            }
        }

        //Save phone number and mail account info to the mail config file
        //This function is called only when register successed
        private void SaveBindedMailInfo()
        {
            // Writes into the app-wide config object held by App, using the values
            // RegBindMailAccount stored or that an autobind reply replaced.
            Wellevio.XMLDB.SysConfig configXml = ((App)Application.Current).mXmlCfg;

            configXml.SetPhoneNum(PhoneNo);

            configXml.SetPassword(Passwd);

            configXml.SetBindedEmail(BindMail);

            //when register success, the remember password and auto login option will set to 1
            configXml.SetRemPasswdOption(1);

            configXml.SetAutoLoginOption(1);
        }

        //Utility routines
        private string GetMailDomain(string mail)
        {
            string[] mailarr = mail.Split('@');
            if (mailarr.Length < 2)
            {
                return null;
            }
            
            return "@" + mailarr[1];
        }

        /// <summary>
        /// Replaces &amp; first so the entities added by the later replacements are not escaped a
        /// second time. For example, "a&lt;b" becomes "a&amp;lt;b", whereas replacing &amp; last
        /// would give "a&amp;amp;lt;b". Null becomes an empty attribute value.
        /// </summary>
        private static string EscapeXml(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

    }
}
