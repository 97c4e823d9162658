// Stand-in for the Wellevio servers: the state they hold (users, mailboxes, mails, attachments, POP accounts,
// contacts, sessions, verify codes), loaded from a JSON data file and changed by what clients do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace WellevioServer
{
    public class Attachment
    {
        public string Uri;
        public string Name;
        public string Type;
        public string Charset;
        public byte[] Bytes;
        public string Preview;
    }

    public class Mail
    {
        public string Mid;
        public string Mailbox;
        public string Folder = Model.Inbox;
        public string From, To, Cc, Subject;
        public DateTime Date;
        public DateTime Arrived;
        public string ContentType = "text/plain";
        public string Body = "";
        public string BodyUri;
        public List<Attachment> Attachments = new List<Attachment>();
    }

    /// <summary>A mailbox the server holds: a user's bound mailbox, or one a user collects by POP.</summary>
    public class Mailbox
    {
        public string Address;
        public string Password;
        public string Phone;
        public string PopServer = "pop.mail.example";
        public string PopPort = "110";
        public List<string> PopAccounts = new List<string>();
        public List<Contact> Contacts = new List<Contact>();
    }

    public class Contact
    {
        public string Name;
        public List<string> Emails = new List<string>();
        public List<string> Phones = new List<string>();
    }

    public class Session
    {
        public string Sid;
        public string Id;
        public Mailbox User;
        public HashSet<string> Reported = new HashSet<string>();
    }

    public class VerifyCode
    {
        public string Code;
        public DateTime Issued;
    }

    public class Model
    {
        public const string Inbox = "收件箱";
        public const string Deleted = "已删除";

        public readonly List<Mailbox> Mailboxes = new List<Mailbox>();
        public readonly List<Mail> Mails = new List<Mail>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, VerifyCode> Codes = new Dictionary<string, VerifyCode>();
        private int mNextId;
        private readonly Random mRandom = new Random();

        static Model() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        public string NewId(string prefix) { return prefix + (++mNextId).ToString(CultureInfo.InvariantCulture); }

        public string Random(string alphabet, int n)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < n; i++) sb.Append(alphabet[mRandom.Next(alphabet.Length)]);
            return sb.ToString();
        }

        public Mailbox FindMailbox(string address)
        {
            return address == null ? null : Mailboxes.FirstOrDefault(m => string.Equals(m.Address, address.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user who logs in with this phone number (+86/600 prefixes allowed) or bound address.</summary>
        public Mailbox FindUser(string login)
        {
            if (login == null) return null;
            string phone = NormalPhone(login);
            return Mailboxes.FirstOrDefault(m => m.Phone != null && m.Phone == phone) ?? FindMailbox(login);
        }

        public static string NormalPhone(string s)
        {
            s = s.Trim();
            if (s.StartsWith("+86")) s = s.Substring(3);
            if (s.StartsWith("600")) s = s.Substring(3);
            return s;
        }

        /// <summary>The mailboxes a user reads: the bound one, then those collected by POP.</summary>
        public List<Mailbox> BoxesOf(Mailbox user)
        {
            List<Mailbox> boxes = new List<Mailbox> { user };
            foreach (string p in user.PopAccounts) { Mailbox b = FindMailbox(p); if (b != null) boxes.Add(b); }
            return boxes;
        }

        /// <summary>The mails in a mailbox's inbox.</summary>
        public IEnumerable<Mail> InboxOf(string address) { return Mails.Where(m => m.Mailbox == address && m.Folder == Inbox); }

        public Mail FindMail(Mailbox user, string mid)
        {
            List<Mailbox> boxes = BoxesOf(user);
            return Mails.FirstOrDefault(m => m.Mid == mid && boxes.Any(b => b.Address == m.Mailbox));
        }

        public Attachment FindAttachment(Mailbox user, string uri)
        {
            List<Mailbox> boxes = BoxesOf(user);
            foreach (Mail m in Mails.Where(m => boxes.Any(b => b.Address == m.Mailbox)))
            {
                if (m.BodyUri == uri) return new Attachment { Uri = uri, Name = "body", Type = m.ContentType, Charset = "UTF-8", Bytes = Encoding.UTF8.GetBytes(m.Body) };
                Attachment a = m.Attachments.FirstOrDefault(x => x.Uri == uri);
                if (a != null) return a;
            }
            return null;
        }

        /// <summary>Puts a mail into a mailbox's inbox; it arrives now.</summary>
        public Mail Deliver(string mailbox, string from, string to, string cc, string subject, string contentType, string body, IEnumerable<Attachment> attachments)
        {
            Mail m = new Mail
            {
                Mid = NewId("m"), Mailbox = mailbox, From = from, To = to, Cc = cc ?? "", Subject = subject ?? "",
                Date = DateTime.Now, Arrived = DateTime.Now, ContentType = contentType, Body = body ?? "",
            };
            m.BodyUri = NewId("u");
            if (attachments != null)
                foreach (Attachment a in attachments)
                    m.Attachments.Add(new Attachment { Uri = NewId("u"), Name = a.Name, Type = a.Type, Charset = a.Charset, Bytes = a.Bytes, Preview = a.Preview });
            Mails.Add(m);
            return m;
        }

        // ---------------- the data file ----------------

        /// <summary>Loads users, mailboxes (with their POP accounts and contacts) and mails from a JSON data file.</summary>
        public static Model Load(string json)
        {
            Model model = new Model();
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                JsonElement root = doc.RootElement;
                foreach (JsonElement u in Array(root, "mailboxes"))
                {
                    Mailbox box = new Mailbox
                    {
                        Address = Str(u, "address"), Password = Str(u, "password"), Phone = Str(u, "phone"),
                        PopServer = Str(u, "server") ?? "pop.mail.example", PopPort = Str(u, "port") ?? "110",
                    };
                    box.PopAccounts.AddRange(Array(u, "pop").Select(p => p.GetString()));
                    foreach (JsonElement c in Array(u, "contacts"))
                        box.Contacts.Add(new Contact { Name = Str(c, "name"), Emails = Array(c, "emails").Select(e => e.GetString()).ToList(), Phones = Array(c, "phones").Select(e => e.GetString()).ToList() });
                    model.Mailboxes.Add(box);
                    foreach (JsonElement m in Array(u, "mails"))
                    {
                        DateTime date = DateTime.ParseExact(Str(m, "date"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        List<Attachment> atts = Array(m, "attachments").Select(a => new Attachment
                        {
                            Name = Str(a, "name"), Type = Str(a, "type") ?? "application/octet-stream", Charset = Str(a, "charset"),
                            Bytes = Str(a, "base64") != null ? Convert.FromBase64String(Str(a, "base64")) : TextBytes(Str(a, "charset") ?? "UTF-8", Str(a, "text") ?? ""),
                            Preview = Str(a, "preview"),
                        }).ToList();
                        Mail mail = model.Deliver(box.Address, Str(m, "from"), Str(m, "to") ?? box.Address, Str(m, "cc"), Str(m, "subject"), Str(m, "type") ?? "text/plain", Str(m, "body"), atts);
                        mail.Date = mail.Arrived = date;
                    }
                }
            }
            return model;
        }

        /// <summary>A text attachment's bytes in its charset (UTF-8 and UTF-16 with their byte order mark, as files keep them).</summary>
        private static byte[] TextBytes(string charset, string text)
        {
            Encoding e = Encoding.GetEncoding(charset);
            return e.GetPreamble().Concat(e.GetBytes(text)).ToArray();
        }

        public static Model LoadFile(string path) { return Load(File.ReadAllText(path)); }

        private static IEnumerable<JsonElement> Array(JsonElement e, string name)
        {
            JsonElement a;
            return e.TryGetProperty(name, out a) && a.ValueKind == JsonValueKind.Array ? a.EnumerateArray().ToList() : new List<JsonElement>();
        }

        private static string Str(JsonElement e, string name)
        {
            JsonElement v;
            return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }
    }
}
