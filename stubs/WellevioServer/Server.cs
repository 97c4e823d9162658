// Stand-in for the Wellevio servers: one HTTP server on 127.0.0.1 that answers, by the request's host, the link
// balancer, the mail host (nmmp_httpproxy: login and nmmp.do) and the registration host. Clients reach it through
// the standard http_proxy setting (absolute-URI requests) or directly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WellevioServer
{
    public class Reply
    {
        public byte[] Body = new byte[0];
        public string ContentType = "application/octet-stream";
        public string Cookie;
        public int Status = 200;

        public static Reply Text(string text, string type = "text/plain; charset=utf-8") { return new Reply { Body = Encoding.UTF8.GetBytes(text), ContentType = type }; }
    }

    public partial class Server : IDisposable
    {
        private readonly TcpListener mListener;
        private volatile bool mStopped;

        /// <summary>The server's state; lock on it while looking or changing.</summary>
        public Model Model { get; set; }
        /// <summary>The network's latency: each reply waits this many milliseconds.</summary>
        public int Delay { get; set; }
        public int Port { get; private set; }
        /// <summary>Where the mail host is: the balancer names it as ServerIP.</summary>
        public string Address { get { return "127.0.0.1:" + Port; } }
        /// <summary>Told each verify code as it is issued (phone, code).</summary>
        public Action<string, string> CodeIssued;

        private Server(Model model, int port)
        {
            Model = model;
            mListener = new TcpListener(IPAddress.Loopback, port);
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "WellevioServer" }.Start();
        }

        public static Server Start(Model model, int port = 0) { return new Server(model, port); }

        public void Dispose()
        {
            mStopped = true;
            mListener.Stop();
        }

        private void Accept()
        {
            while (!mStopped)
            {
                TcpClient c;
                try { c = mListener.AcceptTcpClient(); }
                catch (Exception) { if (mStopped) return; continue; }
                Task.Run(() => Serve(c));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream s = client.GetStream())
            {
                try
                {
                    string head = ReadHead(s);
                    if (head == null) return;
                    string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] request = lines[0].Split(' ');
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string l in lines.Skip(1))
                    {
                        int c = l.IndexOf(':');
                        if (c > 0) headers[l.Substring(0, c).Trim()] = l.Substring(c + 1).Trim();
                    }
                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.ToLowerInvariant().Contains("100-continue"))
                        Write(s, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    byte[] body = ReadBody(s, headers);
                    Uri uri = request[1].StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                        ? new Uri(request[1]) : new Uri("http://" + (headers.TryGetValue("Host", out value) ? value : Address) + request[1]);
                    Reply reply;
                    if (Delay > 0) Thread.Sleep(Delay);
                    try { reply = Route(request[0], uri, body); }
                    catch (Exception e) { Console.Error.WriteLine("server: " + e); reply = new Reply { Status = 500 }; }
                    StringBuilder sb = new StringBuilder();
                    sb.Append("HTTP/1.1 ").Append(reply.Status).Append(reply.Status == 200 ? " OK" : " Error").Append("\r\n");
                    sb.Append("Content-Type: ").Append(reply.ContentType).Append("\r\n");
                    sb.Append("Content-Length: ").Append(reply.Body.Length).Append("\r\n");
                    if (reply.Cookie != null) sb.Append("Set-Cookie: ").Append(reply.Cookie).Append("\r\n");
                    sb.Append("Connection: close\r\n\r\n");
                    Write(s, Encoding.ASCII.GetBytes(sb.ToString()));
                    Write(s, reply.Body);
                }
                catch (IOException) { }
            }
        }

        /// <summary>Picks the server by the request's host and path.</summary>
        private Reply Route(string method, Uri uri, byte[] body)
        {
            string host = uri.Host.ToLowerInvariant();
            string path = uri.AbsolutePath;
            if (path.EndsWith("/getServerIP")) return Reply.Text("HTTPMail;100;" + Address + ";" + Port);
            if (host.StartsWith("register.") || host.StartsWith("mclient.")) return Register(body);
            if (path.EndsWith("/nmmp_httpproxy/login")) return Login(body);
            if (path.EndsWith("/nmmp_httpproxy/nmmp.do"))
            {
                string sid = null;
                foreach (string p in uri.Query.TrimStart('?').Split('&'))
                    if (p.StartsWith("jsessionid=")) sid = Uri.UnescapeDataString(p.Substring("jsessionid=".Length));
                return Nmmp(sid, body);
            }
            return new Reply { Status = 404 };
        }

        private static string ReadHead(Stream s)
        {
            List<byte> bytes = new List<byte>();
            int b;
            while ((b = s.ReadByte()) >= 0)
            {
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                    return Encoding.ASCII.GetString(bytes.ToArray(), 0, n - 4);
            }
            return null;
        }

        private static byte[] ReadBody(Stream s, Dictionary<string, string> headers)
        {
            string value;
            MemoryStream body = new MemoryStream();
            if (headers.TryGetValue("Content-Length", out value))
            {
                Copy(s, body, int.Parse(value));
            }
            else if (headers.TryGetValue("Transfer-Encoding", out value) && value.ToLowerInvariant().Contains("chunked"))
            {
                while (true)
                {
                    string size = ReadLine(s);
                    int n = Convert.ToInt32(size.Split(';')[0].Trim(), 16);
                    if (n == 0) { ReadLine(s); break; }
                    Copy(s, body, n);
                    ReadLine(s);
                }
            }
            return body.ToArray();
        }

        private static string ReadLine(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0 && b != '\n') if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        private static void Copy(Stream from, Stream to, int n)
        {
            byte[] buf = new byte[8192];
            while (n > 0)
            {
                int r = from.Read(buf, 0, Math.Min(buf.Length, n));
                if (r <= 0) throw new IOException("the request ended early");
                to.Write(buf, 0, r);
                n -= r;
            }
        }

        private static void Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); }

        // ---------------- frames ----------------

        /// <summary>The 4-byte frame length (network byte order) and the bytes.</summary>
        public static byte[] Frame(byte[] data)
        {
            byte[] f = new byte[4 + data.Length];
            f[0] = (byte)(data.Length >> 24); f[1] = (byte)(data.Length >> 16); f[2] = (byte)(data.Length >> 8); f[3] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, f, 4, data.Length);
            return f;
        }

        public static byte[] Frames(params byte[][] parts) { return parts.SelectMany(p => Frame(p)).ToArray(); }

        /// <summary>Splits a request body into its frames.</summary>
        public static List<byte[]> Unframe(byte[] body)
        {
            List<byte[]> frames = new List<byte[]>();
            int at = 0;
            while (at + 4 <= body.Length)
            {
                int n = (body[at] << 24) | (body[at + 1] << 16) | (body[at + 2] << 8) | body[at + 3];
                if (n < 0 || at + 4 + n > body.Length) break;
                frames.Add(body.Skip(at + 4).Take(n).ToArray());
                at += 4 + n;
            }
            return frames;
        }
    }
}
