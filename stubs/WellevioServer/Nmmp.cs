// Stand-in for the Wellevio servers: the mail host (nmmp_httpproxy): login, and each nmmp.do request answered
// from the model (search, new mail, header and body fetch, send and forward, move, logout, attachments, POP
// accounts, password change, address book).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WellevioServer
{
    public partial class Server
    {
        private const string Alnum = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>POST /nmmp_httpproxy/login: two frames, &lt;st from=..&gt; and &lt;auth&gt;&lt;vr&gt;&lt;u&gt;user&lt;/u&gt;&lt;p&gt;password&lt;/p&gt;.</summary>
        private Reply Login(byte[] body)
        {
            XElement vr;
            try { vr = XElement.Parse(Encoding.UTF8.GetString(Unframe(body)[1])).Element("vr"); }
            catch (Exception) { return Reply.Text("<st ver='2.0' t='error' code='400'/>"); }
            string user = (string)vr.Element("u"), password = (string)vr.Element("p");
            lock (Model)
            {
                Mailbox box = Model.FindUser(user);
                int code = box == null || box.Phone == null ? 412 : box.Password != password ? 403 : 0;
                if (code != 0) return Reply.Text("<st ver='2.0' t='error' code='" + code + "'/>");
                Session s = new Session { Sid = Model.Random("0123456789abcdef", 32), Id = Model.Random(Alnum, 10), User = box };
                Model.Sessions[s.Sid] = s;
                Reply r = Reply.Text("<st id='" + s.Id + "' ver='2.0' t='ok'><bind>" + box.Address + "</bind></st>");
                r.Cookie = "JSESSIONID=" + s.Sid + "; Path=/";
                return r;
            }
        }

        /// <summary>POST /nmmp_httpproxy/nmmp.do?jsessionid=S: one framed &lt;iq&gt;; every reply is framed.</summary>
        private Reply Nmmp(string sid, byte[] body)
        {
            List<byte[]> frames = Unframe(body);
            XElement iq;
            try { iq = XElement.Parse(Encoding.UTF8.GetString(frames[0])); }
            catch (Exception) { return Framed(Error("", 601)); }
            string id = (string)iq.Attribute("id") ?? "";
            lock (Model)
            {
                Session s;
                if (sid == null || !Model.Sessions.TryGetValue(sid, out s)) return Framed(Error(id, 602));
                XElement op = iq.Elements().FirstOrDefault();
                string name = op == null ? "" : op.Name.LocalName;
                string t = op == null ? null : (string)op.Attribute("t");
                if (name == "qr" && t == "search") return Framed(Search(s, id, op));
                if (name == "qr" && t == "POP") return Framed(PopList(s, id));
                if (name == "qr" && t == "contact") return Framed(Contacts(s, id));
                if (name == "fetch") return Fetch(s, id, op);
                if (name == "send" || name == "forward") return Framed(Send(s, id, op));
                if (name == "act" && t == "mv") return Framed(Move(s, id, op));
                if (name == "act" && t == "changePWD") return Framed(ChangePassword(s, id, op));
                if (name == "act") return Framed(PopAct(s, id, op, t));
                if (name == "logout") { Model.Sessions.Remove(s.Sid); return Framed(Ok(id)); }
                if (name == "si") return Attachment(s, id, op);
                return Framed(Error(id, 600));
            }
        }

        private static Reply Framed(XElement x) { return new Reply { Body = Frame(Encoding.UTF8.GetBytes(x.ToString(SaveOptions.DisableFormatting))) }; }

        private static XElement Ok(string id) { return new XElement("iq", new XAttribute("t", "ok"), new XAttribute("id", id)); }

        /// <summary>An error every parser of the client can read: it/err@code, @code, err@code, error@errorcode, si@t.</summary>
        private static XElement Error(string id, int code)
        {
            return new XElement("iq", new XAttribute("t", "error"), new XAttribute("id", id), new XAttribute("code", code),
                new XElement("it", new XElement("err", new XAttribute("code", code))),
                new XElement("err", new XAttribute("code", code)),
                new XElement("error", new XAttribute("errorcode", code)),
                new XElement("si", new XAttribute("t", "error")));
        }

        /// <summary>qr t=search: limit=N newest first per mailbox (-1 all), or prd start=T: mails that arrived since T
        /// and were not reported to this session yet. Grouped by mailbox: &lt;it v=box&gt;&lt;it v=mid/&gt;...&lt;/it&gt;.</summary>
        private XElement Search(Session s, string id, XElement qr)
        {
            XElement prd = qr.Element("prd");
            DateTime start = prd == null ? DateTime.MinValue : DateTime.ParseExact((string)prd.Attribute("start"), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            int limit = prd == null && qr.Attribute("limit") != null ? int.Parse((string)qr.Attribute("limit")) : -1;
            XElement reply = Ok(id);
            foreach (Mailbox box in Model.BoxesOf(s.User))
            {
                IEnumerable<Mail> mails = Model.InboxOf(box.Address).OrderByDescending(m => m.Date);
                if (prd != null) mails = mails.Where(m => m.Arrived >= start && !s.Reported.Contains(m.Mid));
                if (limit >= 0) mails = mails.Take(limit);
                XElement group = new XElement("it", new XAttribute("v", box.Address));
                foreach (Mail m in mails)
                {
                    group.Add(new XElement("it", new XAttribute("v", m.Mid)));
                    s.Reported.Add(m.Mid);
                }
                reply.Add(group);
            }
            return reply;
        }

        /// <summary>fetch: the header (nc=true), or the header, main@t and the body as a second frame (pg).</summary>
        private Reply Fetch(Session s, string id, XElement fetch)
        {
            XElement it = fetch.Elements("it").FirstOrDefault(e => (string)e.Attribute("t") == "mid");
            Mail m = it == null ? null : Model.FindMail(s.User, MidOf((string)it.Attribute("v")));
            if (m == null) return Framed(Error(id, 620));
            bool body = fetch.Element("pg") != null;
            XElement msg = new XElement("msg", new XElement("hdp",
                Dsc("From", m.From), Dsc("To", m.To), Dsc("CC", m.Cc), Dsc("Subject", m.Subject),
                Dsc("ReceivedDate", m.Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture))));
            if (body) msg.Add(new XElement("main", new XAttribute("t", m.ContentType)));
            XElement amp = new XElement("amp", new XElement("fl", new XAttribute("uri", m.BodyUri)));
            foreach (Attachment a in m.Attachments)
                amp.Add(new XElement("fl", new XAttribute("n", a.Name), new XAttribute("t", a.Type), new XAttribute("sz", a.Bytes.Length), new XAttribute("uri", a.Uri)));
            msg.Add(amp);
            XElement reply = Ok(id);
            reply.Add(new XElement("it", new XAttribute("t", "mid"), new XAttribute("v", m.Mid), msg));
            byte[] xml = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
            return new Reply { Body = body ? Frames(xml, Encoding.UTF8.GetBytes(m.Body)) : Frame(xml) };
        }

        private static XElement Dsc(string n, string v) { return new XElement("dsc", new XAttribute("n", n), v ?? ""); }

        /// <summary>A client UID is mid$$from$$to$$mailbox; the server's mid is its first part.</summary>
        private static string MidOf(string uid) { return uid == null ? null : uid.Split(new[] { "$$" }, StringSplitOptions.None)[0]; }

        private static readonly Regex sAddress = new Regex("[A-Za-z0-9._%+\\-]+@[A-Za-z0-9.\\-]+[A-Za-z0-9]");

        public static List<string> Addresses(string list)
        {
            return list == null ? new List<string>() : sAddress.Matches(list).Cast<Match>().Select(x => x.Value.ToLowerInvariant()).Distinct().ToList();
        }

        /// <summary>send / forward mid=M: delivers the mail to each recipient mailbox the server holds; a forward carries
        /// the original's attachments, a send the attachments whose uris it names.</summary>
        private XElement Send(Session s, string id, XElement op)
        {
            XElement msg = op.Element("msg");
            if (msg == null) return Error(id, 601);
            Func<string, string> header = n => msg.Element("hdp") == null ? "" :
                msg.Element("hdp").Elements("dsc").Where(d => (string)d.Attribute("n") == n).Select(d => d.Value).FirstOrDefault() ?? "";
            List<Attachment> attachments = new List<Attachment>();
            string body = msg.Element("bd") == null ? "" : msg.Element("bd").Value;
            if (op.Name.LocalName == "forward")
            {
                Mail original = Model.FindMail(s.User, MidOf((string)op.Attribute("mid")));
                if (original == null) return Error(id, 620);
                attachments.AddRange(original.Attachments);
                string text = original.ContentType.Contains("html") ? System.Net.WebUtility.HtmlDecode(Regex.Replace(original.Body, "<[^>]*>", "")) : original.Body;
                body += "\r\n\r\n----- 原始邮件 -----\r\nFrom: " + original.From + "\r\nSubject: " + original.Subject + "\r\n\r\n" + text;
            }
            if (msg.Element("amp") != null)
                foreach (XElement fl in msg.Element("amp").Elements("fl"))
                {
                    Attachment a = Model.FindAttachment(s.User, (string)fl.Attribute("uri"));
                    if (a != null && a.Name != "body" && !attachments.Contains(a)) attachments.Add(a);
                }
            List<string> to = Addresses(header("To") + "," + header("CC") + "," + header("Bcc"));
            if (to.Count == 0) return Error(id, 601);
            string from = Addresses(header("From")).FirstOrDefault() ?? s.User.Address;
            foreach (string address in to)
            {
                Mailbox box = Model.FindMailbox(address);
                if (box != null) Model.Deliver(box.Address, from, header("To"), header("CC"), header("Subject"), "text/plain", body, attachments);
            }
            return Ok(id);
        }

        /// <summary>act t=mv: moves a mail to the named folder.</summary>
        private XElement Move(Session s, string id, XElement act)
        {
            XElement mb = act.Element("it");
            XElement it = mb == null ? null : mb.Element("it");
            Mail m = it == null ? null : Model.FindMail(s.User, MidOf((string)it.Attribute("v")));
            if (m == null) return Error(id, 620);
            m.Folder = (string)mb.Attribute("v");
            return Ok(id);
        }

        /// <summary>si t=get fl uri=U [preview=true]: three frames, the ready reply, an empty head, the bytes
        /// (or, for a preview, the attachment as UTF-8 HTML).</summary>
        private Reply Attachment(Session s, string id, XElement si)
        {
            XElement fl = si.Element("fl");
            Attachment a = fl == null ? null : Model.FindAttachment(s.User, (string)fl.Attribute("uri"));
            if (a == null) return Framed(Error(id, 620));
            bool preview = (string)fl.Attribute("preview") == "true";
            byte[] content = preview ? Encoding.UTF8.GetBytes(a.Preview ?? PreviewOf(a)) : a.Bytes;
            XElement reply = new XElement("iq", new XAttribute("t", "si"), new XAttribute("id", id),
                new XElement("si", new XAttribute("sid", (string)si.Attribute("sid") ?? ""), new XAttribute("t", "ready"),
                    new XElement("fl", new XAttribute("uri", a.Uri), new XAttribute("t", preview ? "text/html" : a.Type), new XAttribute("cs", preview ? "UTF-8" : a.Charset ?? "UTF-8"))));
            return new Reply { Body = Frames(Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting)), new byte[0], content) };
        }

        /// <summary>The server's HTML view of an attachment: its text, or its name.</summary>
        private static string PreviewOf(Attachment a)
        {
            if (a.Type.StartsWith("text/html")) return Encoding.GetEncoding(a.Charset ?? "UTF-8").GetString(a.Bytes).TrimStart('\uFEFF');
            string inner = a.Type.StartsWith("text/")
                ? "<pre>" + System.Net.WebUtility.HtmlEncode(Encoding.GetEncoding(a.Charset ?? "UTF-8").GetString(a.Bytes)) + "</pre>"
                : "<p>" + System.Net.WebUtility.HtmlEncode(a.Name) + " (" + a.Type + ", " + a.Bytes.Length + " bytes)</p>";
            return "<html><body><h3>" + System.Net.WebUtility.HtmlEncode(a.Name) + "</h3>" + inner + "</body></html>";
        }

        /// <summary>qr t=POP: the POP accounts the user collects.</summary>
        private XElement PopList(Session s, string id)
        {
            XElement reply = Ok(id);
            foreach (Mailbox b in Model.BoxesOf(s.User).Skip(1))
                reply.Add(new XElement("it", new XAttribute("v", b.Address), new XElement("server", b.PopServer), new XElement("port", b.PopPort)));
            return reply;
        }

        /// <summary>act t=crPOP/upPOP/delPOP/syncPOP on it v=urs (with p, server, port for create and update).</summary>
        private XElement PopAct(Session s, string id, XElement act, string t)
        {
            XElement it = act.Element("it");
            string urs = it == null ? null : (string)it.Attribute("v");
            Mailbox target = Model.FindMailbox(urs);
            bool collected = target != null && s.User.PopAccounts.Any(p => string.Equals(p, target.Address, StringComparison.OrdinalIgnoreCase));
            if (t == "crPOP" || t == "upPOP")
            {
                if (target == null || target == s.User) return Error(id, 1004);
                if (!string.Equals((string)it.Element("server"), target.PopServer, StringComparison.OrdinalIgnoreCase)) return Error(id, 1002);
                if ((string)it.Element("p") != target.Password) return Error(id, 1005);
                if (t == "crPOP" && collected) return Error(id, 1000);
                if (t == "upPOP" && !collected) return Error(id, 670);
                if (t == "crPOP")
                {
                    s.User.PopAccounts.Add(target.Address);
                    // collection starts (create, enable again) by fetching the mailbox: its inbox mails arrive now
                    foreach (Mail m in Model.InboxOf(target.Address)) m.Arrived = DateTime.Now;
                }
                return Ok(id);
            }
            if (t == "delPOP" || t == "syncPOP")
            {
                if (!collected) return Error(id, 670);
                if (t == "delPOP") s.User.PopAccounts.RemoveAll(p => string.Equals(p, target.Address, StringComparison.OrdinalIgnoreCase));
                return Ok(id);
            }
            return Error(id, 600);
        }

        /// <summary>act t=changePWD: imresult 200 when the old password is right, 202 when not, 214 for an empty new one.</summary>
        private XElement ChangePassword(Session s, string id, XElement act)
        {
            string old = (string)act.Element("old"), neu = (string)act.Element("new");
            int result = old != s.User.Password ? 202 : string.IsNullOrEmpty(neu) ? 214 : 200;
            if (result == 200) s.User.Password = neu;
            XElement reply = Ok(id);
            reply.Add(new XElement("imresult", result));
            return reply;
        }

        /// <summary>qr t=contact: the user's address book as vCard-like dsc lines.</summary>
        private XElement Contacts(Session s, string id)
        {
            string[] tel = { "TEL;CELL", "TEL;HOME;VOICE", "TEL;WORK;VOICE" };
            string[] mail = { "EMAIL;PREF", "EMAIL;BAK1", "EMAIL;BAK2" };
            XElement reply = Ok(id);
            foreach (Contact c in s.User.Contacts)
            {
                XElement x = new XElement("contact", Dsc("FN", c.Name));
                for (int i = 0; i < c.Phones.Count && i < tel.Length; i++) x.Add(Dsc(tel[i], c.Phones[i]));
                for (int i = 0; i < c.Emails.Count && i < mail.Length; i++) x.Add(Dsc(mail[i], c.Emails[i]));
                reply.Add(x);
            }
            return reply;
        }
    }
}
