// Stand-in for the Windows Phone 7.1 platform: System.Windows.Application (resources, XAML loading, lifetime objects).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        private static Application sCurrent;
        public static Application Current { get { return sCurrent; } }

        public Application()
        {
            SilverlightHttp.Register();
            sCurrent = this;
            Resources = Theme.Create();
            ApplicationLifetimeObjects = new List<object>();
        }

        public ResourceDictionary Resources { get; private set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal static void Forget() { sCurrent = null; }

        /// <summary>An exception that left a piece of UI work: the app's handler sees it; unhandled, the app closes.</summary>
        internal static void RaiseUnhandled(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Application app = sCurrent;
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e, false);
            if (app != null && app.UnhandledException != null)
            {
                try { app.UnhandledException(app, args); }
                catch (Exception inner) { e = inner; }
            }
            if (!args.Handled && WindowsPhone.Phone.Current != null) WindowsPhone.Phone.Current.Crash(e);
        }

        /// <summary>Builds the element tree of the XAML at the component URI onto the given object.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (Stream s = OpenResource(component.GetType().Assembly, ResourcePath(resourceLocator)))
            {
                if (s == null) throw new Markup.XamlParseException("no XAML resource at " + resourceLocator);
                Markup.XamlReader.LoadInto(component, s, resourceLocator.OriginalString);
            }
        }

        /// <summary>Reads one of the app's resources: "wellevio;component/Res/x", "/Wellevio;component/Res/x" or "/Res/x".</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream s = sCurrent != null ? OpenResource(sCurrent.GetType().Assembly, ResourcePath(uriResource)) : null;
            return s == null ? null : new StreamResourceInfo(s, null);
        }

        /// <summary>The path inside the app of a resource URI (the app is the one assembly there is).</summary>
        internal static string ResourcePath(Uri uri)
        {
            string s = uri.OriginalString.TrimStart('/');
            int i = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (i >= 0) s = s.Substring(i + ";component/".Length);
            int q = s.IndexOf('?');
            return q >= 0 ? s.Substring(0, q) : s;
        }

        internal static Stream OpenResource(Assembly assembly, string path)
        {
            foreach (string name in assembly.GetManifestResourceNames())
                if (string.Equals(name, path, StringComparison.OrdinalIgnoreCase)) return assembly.GetManifestResourceStream(name);
            return null;
        }
    }

    /// <summary>The phone's own theme resources (dark theme).</summary>
    internal static class Theme
    {
        /// <summary>
        /// Always builds the dark theme with one fixed accent colour, while the phone's real theme
        /// resources follow the user's light or dark and accent settings. The four text styles here
        /// have no setters, unlike the real ones, which set font, size and colour.
        /// </summary>
        public static ResourceDictionary Create()
        {
            ResourceDictionary r = new ResourceDictionary();
            Color accent = Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2);
            r["PhoneAccentColor"] = accent;
            r["PhoneAccentBrush"] = new SolidColorBrush(accent);
            r["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            r["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            r["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F));
            r["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            r["PhoneFontSizeNormal"] = 20.0;
            foreach (string style in new[] { "PhoneTextNormalStyle", "PhoneTextTitle1Style", "PhoneTextLargeStyle", "PhoneTextSubtleStyle" })
                r[style] = new Style { TargetType = typeof(Controls.TextBlock) };
            return r;
        }
    }
}

namespace System.Windows
{
    using System.Net;

    /// <summary>Silverlight's HttpWebRequest reads the whole response before handing it over (the stream can seek).</summary>
    internal class SilverlightHttp : IWebRequestCreate
    {
        private static bool sRegistered;

        public static void Register()
        {
            if (sRegistered) return;
            sRegistered = true;
#pragma warning disable SYSLIB0014
            WebRequest.RegisterPrefix("http://", new SilverlightHttp());
        }

        private static readonly System.Collections.Generic.List<HttpWebRequest> sPending = new System.Collections.Generic.List<HttpWebRequest>();

        public WebRequest Create(Uri uri)
        {
            HttpWebRequest r = WebRequest.CreateHttp(uri);
#pragma warning restore SYSLIB0014
            r.AllowReadStreamBuffering = true;
            lock (sPending) { sPending.RemoveAll(p => p.HaveResponse); sPending.Add(r); }
            return r;
        }

        /// <summary>The app's process ends: its requests end with it.</summary>
        public static void AbortAll()
        {
            lock (sPending) { foreach (HttpWebRequest r in sPending) { try { r.Abort(); } catch (Exception) { } } sPending.Clear(); }
        }
    }
}
