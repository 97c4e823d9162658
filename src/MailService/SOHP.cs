/*
 * Opens, uses and closes a session on a server that carries streamed data over plain HTTP
 * requests, and reports each stage through the Open, Read, Write, Close and Cancel events with a
 * States value. SOHPOpen first asks a balancer for a semicolon-separated address list and posts
 * the third entry back to the thread that built the object. It then sends an open request, and the
 * reply body becomes SOHPId. SOHPRead, SOHPWrite and SOHPClose all put that id in their query
 * string, so they belong after a successful Open. Each request uses its own WebClient and
 * completes asynchronously in a matching handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Text;
using System.Net;
using System.Threading;
using Wellevio.WellevioControl;

/*
 * SOHP是基于HTTP的流式数据上传/下载协议
 * */

namespace Wellevio.MailService
{
    public class SOHP
    {
        private const string SOHPSVR_IP = "203.0.113.10";
        private const int SOHPSVR_PORT = 40004;
        private const string SOHPSVR_URL = "203.0.113.10:40004";//整合SOHP SERVER IP和PORT
        /// <summary>
        /// Base of every request URI built below; each action path is appended after a slash.
        /// </summary>
        private const string SOHPSVR_URL_WITH_HTTP = "http://203.0.113.20:9090";//整合SOHP SERVER URL
        private const string LinkBalancer = "http://link-balancer.example/getServerIP?server=mim,mail";     

        /// <summary>
        /// Action paths appended to the base URL. Open and close end in a parameter name, so the
        /// host or id is concatenated directly; read and write get their &amp;id and &amp;seq parts
        /// from the callers' format strings.
        /// </summary>
        private const string SOHPOpenUri = "sohp?action=open&host=";
        private const string SOHPCloseUri = "sohp?action=close&id=";
        private const string SOHPReadUri = "sohp?action=read";
        private const string SOHPWriteUri = "sohp?action=write";

        public event SOHPOpenHandler Open;

        public event SOHPCloseHandler Close;

        public event SOHPReadHandler Read;

        public event SOHPWriteHandler Write;

        public event SOHPCancelHandler Cancel;

        /// <summary>
        /// Checked at the start of SOHPOpen, in the balancer callback and in SOHPRead, and each of
        /// those points raises Cancel when it is true.
        /// </summary>
        public bool Canceled { get; set; }

        /// <summary>
        /// Session id from the open request; it stays empty until then, and SOHPRead treats empty
        /// as a failed read.
        /// </summary>
        private string SOHPId = string.Empty;

        public SOHP()
        {
            // Captured so that the balancer reply can be posted back to the constructing thread;
            // the object must be created where SynchronizationContext.Current is not null, or the
            // Post in wcIp_DownloadStringCompleted throws.
            SyncContext = System.Threading.SynchronizationContext.Current;
        }

        //步骤一：
        //成功返回 sohpid
        public void SOHPOpen()
        {

                if (this.Canceled == true && Cancel != null)
                {
                    EventHandlersArgs e = new EventHandlersArgs();
                    e.States = States.Canceled;   
                    Cancel(null, e);
                }

            // Open is raised up to twice per attempt: first with GettingIP here, then once more
            // with Failed or Success when the lookup or the open request finishes.
            if (Open != null)
            {
                EventHandlersArgs e = new EventHandlersArgs();
                e.States = States.GettingIP;
                Open(null, e);
            }
            GetLinkServerIP(GetLinkIPCallback);
        }

        /// <summary>
        /// Runs on the captured context with the third balancer entry, or with null when the lookup
        /// failed; a null or empty value ends the attempt with Open Failed before any open request
        /// is sent.
        /// </summary>
        private void GetLinkIPCallback(object state)
        {
            if (this.Canceled == true)
            {                
                EventHandlersArgs e = new EventHandlersArgs();
                e.States = States.Canceled;
                if (Cancel != null)
                    Cancel(null, e);
                return;
            }

            string link = state as string;
            if (link == null || link == string.Empty)
            {
                if (Open != null)
                {
                    EventHandlersArgs e = new EventHandlersArgs();
                    e.States = States.Failed;
                    Open(null, e);
                }
                return;
            }

            // The link is appended as the host parameter without escaping; for example, a link of
            // A gives base/sohp?action=open&host=A.
            string uri = string.Format("{0}/{1}{2}", SOHPSVR_URL_WITH_HTTP, SOHPOpenUri, link);
            WebClient wc = new WebClient();
            wc.DownloadStringAsync(new Uri(uri, UriKind.Absolute));
            wc.DownloadStringCompleted += new System.Net.DownloadStringCompletedEventHandler(wcOpen_DownloadStringCompleted);
        }

        private void wcOpen_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null)
            {
                // The whole response body is stored as the session id without trimming, and every
                // later Read, Write or Close sends it back as is.
                SOHPId = e.Result;
                if (Open != null)
                {
                    EventHandlersArgs ee = new EventHandlersArgs();
                    ee.States = States.Success;
                    Open(null, ee);
                }
            }
            else
            {
                if (Open != null)
                {
                    EventHandlersArgs ee = new EventHandlersArgs();
                    ee.States = States.Failed;
                    Open(null, ee);
                }
            }
        }

        SynchronizationContext SyncContext;
        SendOrPostCallback Callback;

        public void GetLinkServerIP(SendOrPostCallback ServerIPCallback)
        {
            // Only one pending callback is kept, so a second call before the first reply arrives
            // replaces it and both replies go to the newer callback.
            Callback = ServerIPCallback;
            WebClient wc = new WebClient();
            wc.DownloadStringAsync(new Uri(LinkBalancer, UriKind.Absolute));
            wc.DownloadStringCompleted += new System.Net.DownloadStringCompletedEventHandler(wcIp_DownloadStringCompleted);
        }

        private void wcIp_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null)
            {
                List<string> linkaddrs = new List<string>();
                ParserLink(e.Result, ref linkaddrs);                                                             
                // The reply must split on ';' into at least three parts, and index 2 takes the
                // third: 'a;b;c' posts 'c'. Fewer parts throw ArgumentOutOfRangeException here.
                SyncContext.Post(Callback, linkaddrs[2]);
            }
            else
            {
                // Posting null tells GetLinkIPCallback that the lookup failed.
                SyncContext.Post(Callback, null);
            }
        }

        private void ParserLink(string link, ref List<string> linkaddrs)
        {
            // An empty reply still yields one empty entry, because Split returns at least one
            // element.
            string[] linkinfos = link.Split(';');         
            for (int i = 0; i < linkinfos.Length; i++)
            {
                linkaddrs.Add(linkinfos[i]);
            }
        }

        //步骤三：读消息
        public void SOHPRead()
        {
                // Here the canceled state goes out as the sender and as the Result text, and
                // States on the args is not set.
                if (this.Canceled == true)
                {
                    EventHandlersArgs ee = new EventHandlersArgs();
                    ee.Result = States.Canceled.ToString();
                    if (Cancel != null)
                        Cancel((States.Canceled),ee);
                    return;
                }
            
            if (SOHPId == string.Empty)
            {
                if (Read != null)
                {
                    EventHandlersArgs ee = new EventHandlersArgs();
                    ee.States = States.Failed;
                    Read(null, ee);
                }
                return;
            }
            // Reads always request sequence 0; for example, id X gives
            // base/sohp?action=read&id=X&seq=0.
            string uri = string.Format("{0}/{1}&id={2}&seq={3}", SOHPSVR_URL_WITH_HTTP, SOHPReadUri, SOHPId, 0);
            WebClient wc = new WebClient();
            wc.DownloadStringAsync(new Uri(uri, UriKind.Absolute));
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wcRead_DownloadStringCompleted);
        }

        private void wcRead_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {

        }

        public void SOHPClose()
        {
            // Sent even when SOHPId is empty, which gives a request ending in id=.
            string uri = string.Format("{0}/{1}{2}", SOHPSVR_URL_WITH_HTTP, SOHPCloseUri, SOHPId);
            WebClient wc = new WebClient();
            wc.DownloadStringAsync(new Uri(uri, UriKind.Absolute));
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wcClose_DownloadStringCompleted);
        }

        private void wcClose_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On failure the exception text travels in Result; success reports only
            // States.Success.
            if(e.Error != null)
            {
                EventHandlersArgs ee = new EventHandlersArgs();
                ee.States = States.Failed;
                ee.Result = e.Error.ToString();
                if (Close != null)
                    Close(null, ee);
                return;
            }
            EventHandlersArgs args = new EventHandlersArgs();
            args.States = States.Success;
            if (Close != null)
                Close(null, args);
        }

        //步骤四：发送消息
        public void SOHPWrite(string seq,string data)
        {
            // The payload waits in WriteData until the write stream opens, so one write should be
            // outstanding at a time: a second call before then replaces the data the first one
            // sends.
            WriteData = data;
            string uri = string.Format("{0}/{1}&id={2}&seq={3}", SOHPSVR_URL_WITH_HTTP, SOHPWriteUri, SOHPId, seq);
            WebClient wc = new WebClient();
            wc.OpenWriteAsync(new Uri(uri, UriKind.Absolute));
            wc.OpenWriteCompleted += new OpenWriteCompletedEventHandler(wcWrite_OpenWriteCompleted);
        }

        string WriteData;

        private void wcWrite_WriteStreamClosed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (Write != null)
                {
                    EventHandlersArgs ee = new EventHandlersArgs();
                    ee.States = States.Success;
                    Write(States.Success, ee);
                }
            }
            else if (Write != null)
            {
                EventHandlersArgs ee = new EventHandlersArgs();
                ee.States = States.Failed;
                Write(States.Failed, ee);
            }
        }

        private void wcWrite_OpenWriteCompleted(object sender, OpenWriteCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The string is sent as UTF-8 bytes, and the stream is closed to finish the
                // upload.
                byte[] data = Encoding.UTF8.GetBytes(WriteData);
                e.Result.Write(data, 0, data.Length);
                e.Result.Close();
            }
            // The open-write args serve as the completion args, so a failed open reports Write
            // Failed; the sender of Write is the States value itself.
            wcWrite_WriteStreamClosed(sender, e);
        }
    }
}
