// Stand-in for the Windows Phone 7.1 platform: how the phone's screen reads as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace WindowsPhone
{
    internal static class ScreenText
    {
        public static void Render(UIElement e, int depth, List<string> lines)
        {
            if (e == null || e.Visibility != Visibility.Visible) return;
            string pad = new string(' ', depth * 2);
            string name = e is FrameworkElement && !string.IsNullOrEmpty(((FrameworkElement)e).Name) ? ((FrameworkElement)e).Name : null;
            string off = e is Control && !((Control)e).IsEnabled ? " (disabled)" : "";
            if (e is Pivot)
            {
                Pivot p = (Pivot)e;
                List<object> items = p.Items.ToList();
                lines.Add(pad + "pivot " + name + ": " + string.Join(" | ", items.Select((it, i) => (i == p.SelectedIndex ? "[" : "") + Text(((PivotItem)it).Header) + (i == p.SelectedIndex ? "]" : ""))));
                foreach (UIElement c in PivotChildren(p).Skip(items.Count)) Render(c, depth + 1, lines);
                return;
            }
            if (e is ListPicker)
            {
                ListPicker lp = (ListPicker)e;
                lines.Add(pad + "picker " + name + ": " + string.Join(" | ", lp.Containers().Select((c, i) => i == lp.SelectedIndex ? "[" + Text(c) + "]" : Text(c))) + off);
                return;
            }
            if (e is ItemsControl && !(e is MenuItem))
            {
                List<UIElement> items = ((ItemsControl)e).Containers();
                lines.Add(pad + "list " + name + ": " + items.Count + " item(s)" + off);
                for (int i = 0; i < items.Count; i++) lines.Add(pad + "  [" + i + "] " + Text(items[i]));
                return;
            }
            if (e is TextBlock) { if (((TextBlock)e).Text.Length > 0) lines.Add(pad + Lines(((TextBlock)e).Text, pad)); return; }
            if (e is TextBox) { lines.Add(pad + name + ": [" + Lines(((TextBox)e).Text, pad) + "]" + (((TextBox)e).IsReadOnly ? " (read-only)" : "") + off); return; }
            if (e is PasswordBox) { lines.Add(pad + name + ": [" + new string('*', ((PasswordBox)e).Password.Length) + "]" + off); return; }
            if (e is ButtonBase || e is ToggleSwitch || e is DatePicker || e is Image || e is ProgressBar)
            {
                lines.Add(pad + Label(e, true) + off);
                return;
            }
            if (e is WebBrowser)
            {
                WebBrowser b = (WebBrowser)e;
                lines.Add(pad + "browser " + name + ":" + (b.Source != null ? " -> " + b.Source : ""));
                if (b.Html != null)
                {
                    foreach (string l in HtmlText(b.Html)) lines.Add(pad + "  " + l);
                    foreach (KeyValuePair<string, string> l in NotifyLinks(b.Html)) lines.Add(pad + "  {link " + l.Key + "}");
                }
                return;
            }
            if (e is ContentControl && ((ContentControl)e).Content != null && !(((ContentControl)e).Content is UIElement))
            {
                lines.Add(pad + ((ContentControl)e).Content);
                return;
            }
            foreach (UIElement c in Tree.Children(e)) Render(c, depth, lines);
        }

        /// <summary>A text of several lines, each further line indented under the first.</summary>
        private static string Lines(string text, string pad)
        {
            return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\n" + pad + "  ");
        }

        /// <summary>What the user reads on an element: a button's content, a switch's header, a text.</summary>
        public static string Label(UIElement e) { return Label(e, false); }

        private static string Label(UIElement e, bool full)
        {
            if (e is CheckBox) return full ? "[" + (((CheckBox)e).IsChecked == true ? "x" : " ") + "] " + Text(((CheckBox)e).Content) : Text(((CheckBox)e).Content);
            if (e is RadioButton) return full ? "(" + (((RadioButton)e).IsChecked == true ? "o" : " ") + ") " + Text(((RadioButton)e).Content) : Text(((RadioButton)e).Content);
            if (e is HyperlinkButton) return full ? "<" + Text(((HyperlinkButton)e).Content) + ">" : Text(((HyperlinkButton)e).Content);
            if (e is ButtonBase) return full ? "(" + Text(((ButtonBase)e).Content) + ")" : Text(((ButtonBase)e).Content);
            if (e is ToggleSwitch) return full ? Text(((ToggleSwitch)e).Header) + ": " + (((ToggleSwitch)e).IsChecked == true ? "On" : "Off") : Text(((ToggleSwitch)e).Header);
            if (e is DatePicker) return full ? ((DatePicker)e).Name + ": " + (((DatePicker)e).Value.HasValue ? ((DatePicker)e).Value.Value.ToString("yyyy-MM-dd") : "") : ((DatePicker)e).Name;
            if (e is ProgressBar) return "[progress]";
            if (e is Image)
            {
                BitmapSource s = ((Image)e).Source as BitmapSource;
                if (s == null) return full ? "[no image]" : "";
                BitmapImage bi = s as BitmapImage;
                return bi != null && bi.UriSource != null ? "[image " + bi.UriSource + "]" : "[picture " + s.PixelWidth + "x" + s.PixelHeight + "]";
            }
            if (e is TextBlock) return ((TextBlock)e).Text;
            return "";
        }

        /// <summary>The text of a value or of an element's visible subtree.</summary>
        public static string Text(object o)
        {
            if (o == null) return "";
            if (!(o is UIElement)) return o.ToString();
            List<string> lines = new List<string>();
            Render((UIElement)o, 0, lines);
            return string.Join(" ", lines.Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        /// <summary>A pivot shows its headers and the selected item's content.</summary>
        public static IEnumerable<UIElement> PivotChildren(Pivot p)
        {
            List<object> items = p.Items.ToList();
            foreach (object it in items) yield return ((PivotItem)it).Header as UIElement;
            PivotItem sel = p.SelectedItem as PivotItem;
            if (sel != null && sel.Content is UIElement) yield return (UIElement)sel.Content;
        }

        /// <summary>The page's text, as a browser shows it.</summary>
        public static List<string> HtmlText(string html)
        {
            string s = Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<!--.*?-->", "", RegexOptions.Singleline);
            s = Regex.Replace(s, "<(br|/p|/div|/tr|/h\\d|/li|/title)[^>]*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]*>", "");
            return WebUtility.HtmlDecode(s).Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0).ToList();
        }

        /// <summary>The page's links that call window.external.notify (directly, or through a function of the page that does): (text, value).</summary>
        public static List<KeyValuePair<string, string>> NotifyLinks(string html)
        {
            List<KeyValuePair<string, string>> links = new List<KeyValuePair<string, string>>();
            if (html == null) return links;
            List<string> calls = new List<string> { "window\\.external\\.notify" };
            foreach (Match f in Regex.Matches(html, "function\\s+(\\w+)\\s*\\(\\s*(\\w+)\\s*\\)\\s*\\{[^}]*window\\.external\\.notify\\(\\s*\\2\\s*\\)"))
                calls.Add(Regex.Escape(f.Groups[1].Value));
            string call = "(?:" + string.Join("|", calls) + ")\\(\\s*(?:'([^']*)'|&quot;(.*?)&quot;|\"([^\"]*)\")\\s*\\)";
            foreach (Match a in Regex.Matches(html, "<a\\b([^>]*)>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                Match c = Regex.Match(a.Groups[1].Value, call);
                if (!c.Success) continue;
                string value = c.Groups[1].Success ? c.Groups[1].Value : c.Groups[2].Success ? c.Groups[2].Value : c.Groups[3].Value;
                links.Add(new KeyValuePair<string, string>(string.Join(" ", HtmlText(a.Groups[2].Value)), WebUtility.HtmlDecode(value)));
            }
            return links;
        }
    }

    /// <summary>A blank (white) PNG picture of the given size: what the stand-in camera takes.</summary>
    public static class BlankPicture
    {
        public static byte[] Png(int width, int height)
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = Enumerable.Repeat((byte)0xFF, 1 + width * 3).ToArray();
                row[0] = 0;
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)width); BigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            byte[] c = new byte[4];
            BigEndian(c, 0, ~crc);
            s.Write(c, 0, 4);
        }

        private static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
