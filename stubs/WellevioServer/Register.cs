// Stand-in for the Wellevio servers: the registration host (register.mail.example/app/mclient/): verify codes by
// SMS (the stand-in prints them), binding an existing mailbox, registering a new one, or creating one.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WellevioServer
{
    public partial class Server
    {
        /// <summary>An unframed &lt;iq type="set"&gt; with phone, bind, bindreg or autobindreg; the reply is unframed.</summary>
        private Reply Register(byte[] body)
        {
            XElement iq;
            try { iq = XElement.Parse(Encoding.UTF8.GetString(body)); }
            catch (Exception) { return RegReply("", 502, null); }
            string id = (string)iq.Attribute("id") ?? "";
            XElement op = iq.Elements().FirstOrDefault();
            if (op == null) return RegReply(id, 502, null);
            string psnumber = (string)op.Attribute("psnumber") ?? "";
            string phone = Model.NormalPhone(psnumber.Split('@')[0]);
            lock (Model)
            {
                if (op.Name.LocalName == "phone")
                {
                    if (!Regex.IsMatch(phone, "^1\\d{10}$")) return RegReply(id, 301, null);
                    string code = Model.Random("0123456789", 6);
                    Model.Codes[phone] = new VerifyCode { Code = code, Issued = DateTime.Now };
                    Console.WriteLine("验证码 " + phone + ": " + code);
                    if (CodeIssued != null) CodeIssued(phone, code);
                    return RegReply(id, 0, null);
                }
                VerifyCode vc;
                if (!Model.Codes.TryGetValue(phone, out vc) || vc.Code != (string)op.Attribute("token")) return RegReply(id, 412, null);
                if (Model.Mailboxes.Any(m => m.Phone == phone)) return RegReply(id, 404, null);
                string account = (string)op.Attribute("account");
                string password = (string)op.Attribute("password");
                Mailbox box = Model.FindMailbox(account);
                XElement reply = null;
                switch (op.Name.LocalName)
                {
                    case "bind":
                        if (box == null) return RegReply(id, 401, null);
                        if (box.Phone != null) return RegReply(id, 402, null);
                        if (box.Password != password) return RegReply(id, 403, null);
                        box.Phone = phone;
                        break;
                    case "bindreg":
                        if (box != null) return RegReply(id, 400, null);
                        if (account == null || !Regex.IsMatch(account, "^[^@\\s]+@[^@\\s]+$") || string.IsNullOrEmpty(password)) return RegReply(id, 406, null);
                        Model.Mailboxes.Add(new Mailbox { Address = account, Password = password, Phone = phone });
                        break;
                    case "autobindreg":
                        account = phone + "@163.com";
                        if (Model.FindMailbox(account) != null) return RegReply(id, 400, null);
                        password = Model.Random("abcdefghijkmnpqrstuvwxyz23456789", 8);
                        Model.Mailboxes.Add(new Mailbox { Address = account, Password = password, Phone = phone });
                        reply = new XElement("iq", new XAttribute("account", phone), new XAttribute("password", password));
                        break;
                    default:
                        return RegReply(id, 502, null);
                }
                Model.Codes.Remove(phone);
                return RegReply(id, 0, reply);
            }
        }

        private static Reply RegReply(string id, int code, XElement reply)
        {
            XElement x = reply ?? new XElement("iq");
            x.Add(new XAttribute("type", code == 0 ? "ok" : "error"), new XAttribute("id", id));
            if (code != 0) x.Add(new XElement("error", new XAttribute("errorcode", code)));
            return Reply.Text(x.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }
    }
}
