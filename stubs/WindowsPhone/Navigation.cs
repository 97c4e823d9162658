// Stand-in for the Windows Phone 7.1 platform: page navigation, the frame and its back stack.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public Uri Uri { get; internal set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception error) { Uri = uri; Exception = error; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Frame mFrame;
        internal NavigationService(Frame frame) { mFrame = frame; }
        public bool Navigate(Uri source) { return mFrame.Navigate(source); }
        public void GoBack() { mFrame.GoBack(); }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Navigation;

    /// <summary>Shows one page at a time; Navigate creates the page whose XAML sits at the path (its x:Class) and keeps the back stack.</summary>
    public class Frame : ContentControl
    {
        internal class Entry { public Uri Uri; public Page Page; }
        internal readonly List<Entry> BackStack = new List<Entry>();
        private readonly NavigationService mService;

        public Frame() { mService = new NavigationService(this); }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return BackStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Show(source, null, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (BackStack.Count == 0) throw new InvalidOperationException("there is no page to go back to");
            Dispatcher.BeginInvoke(() =>
            {
                Entry e = BackStack[BackStack.Count - 1];
                BackStack.RemoveAt(BackStack.Count - 1);
                Show(e.Uri, e.Page, NavigationMode.Back);
            });
        }

        /// <summary>Makes the page at the URI the current one (the given instance, or a new one).</summary>
        internal void Show(Uri uri, Page page, NavigationMode mode)
        {
            try
            {
                if (page == null) page = CreatePage(uri);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                NavigationFailedEventArgs f = new NavigationFailedEventArgs(uri, ex);
                if (NavigationFailed != null) NavigationFailed(this, f);
                if (!f.Handled) throw new InvalidOperationException("navigation to " + uri + " failed: " + ex.Message, ex);
                return;
            }
            Page old = Content as Page;
            NavigationEventArgs args = new NavigationEventArgs(page, uri) { NavigationMode = mode };
            if (old != null)
            {
                // Cancel set by the old page is never read here, so the navigation always goes on,
                // unlike Windows Phone, which stops a cancellable navigation when Cancel is set.
                old.CallNavigatingFrom(new NavigatingCancelEventArgs { Uri = uri, NavigationMode = mode });
                old.CallNavigatedFrom(args);
                old.RaiseUnloaded();
                if (mode == NavigationMode.New) BackStack.Add(new Entry { Uri = CurrentSource, Page = old });
            }
            if (WindowsPhone.Phone.Current != null) WindowsPhone.Phone.Current.PageLeft();
            page.NavigationService = mService;
            page.NavigationContext = new NavigationContext(ParseQuery(uri));
            Content = page;
            CurrentSource = uri;
            if (Navigated != null) Navigated(this, args);
            page.CallNavigatedTo(args);
            page.RaiseLoaded();
        }

        /// <summary>The phone leaves the app: the current page is told, and the frame's URIs are what survives.</summary>
        internal List<Uri> Leave()
        {
            Page old = Content as Page;
            if (old != null) old.CallNavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/")) { NavigationMode = NavigationMode.New });
            List<Uri> uris = new List<Uri>();
            foreach (Entry e in BackStack) uris.Add(e.Uri);
            uris.Add(CurrentSource);
            return uris;
        }

        internal static Page CreatePage(Uri uri)
        {
            string path = uri.OriginalString;
            int q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            Assembly app = Application.Current.GetType().Assembly;
            string xaml;
            using (Stream s = Application.OpenResource(app, path.TrimStart('/')))
            {
                if (s == null) throw new InvalidOperationException("no page at " + path);
                xaml = new StreamReader(s).ReadToEnd();
            }
            Match m = Regex.Match(xaml, "x:Class\\s*=\\s*\"([^\"]+)\"");
            Type t = m.Success ? app.GetType(m.Groups[1].Value) : null;
            if (t == null) throw new InvalidOperationException("the XAML at " + path + " names no class of the app");
            return (Page)Activator.CreateInstance(t);
        }

        internal static Dictionary<string, string> ParseQuery(Uri uri)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            string s = uri.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0) return d;
            foreach (string pair in s.Substring(q + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = eq >= 0 ? pair.Substring(0, eq) : pair;
                string v = eq >= 0 ? pair.Substring(eq + 1) : "";
                d[Uri.UnescapeDataString(k)] = Uri.UnescapeDataString(v);
            }
            return d;
        }
    }
}
