// Stand-in for the Windows Phone 7.1 platform: the phone itself. It starts the app as the phone does, shows the
// screen as text and takes the user's touches. The phone host (stubs/PhoneHost) and the tests drive the app through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    /// <summary>A touch the screen cannot take (nothing there, disabled, ...).</summary>
    public class TouchException : InvalidOperationException
    {
        public TouchException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class Phone
    {
        public static Phone Current { get; private set; }

        private readonly string mAppPath;
        private Assembly mApp;
        private readonly Dispatcher mUI = Deployment.Current.UIDispatcher;
        private List<string[]> mSerializedState;
        private readonly List<string> mMessages = new List<string>();
        private readonly Queue<MessageBoxResult> mAnswers = new Queue<MessageBoxResult>();
        private PhoneApplicationFrame mFrame;
        private List<Uri> mTombstone;
        private Control mFocused;
        private ContextMenu mOpenMenu;
        private string mClosedReason;

        internal Dictionary<string, object> SavedState { get; private set; }

        /// <summary>The app is running (not closed, not crashed, not away).</summary>
        public bool IsRunning { get { return Application.Current != null && mClosedReason == null && mTombstone == null; } }
        public Exception Crashed { get; private set; }

        private Phone(string appPath) { mAppPath = appPath; SavedState = new Dictionary<string, object>(); }

        /// <summary>The app's assembly as this run of it loaded it (each run is a new process: its statics start anew).</summary>
        public Assembly App { get { return mApp; } }

        /// <summary>Starts the app (the assembly at that path) as the phone does: App, its RootFrame at the manifest's
        /// NavigationPage, Launching. A fresh store is the isolated storage of a newly installed app.</summary>
        public static Phone Start(string appPath, bool freshStore = false)
        {
            if (Current != null) Current.Close();
            if (freshStore)
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) store.Remove();
            Phone phone = new Phone(appPath);
            Current = phone;
            phone.mUI.Invoke(() =>
            {
                phone.CreateApp();
                PhoneApplicationService.Current.RaiseLaunching();
                phone.mFrame.Show(phone.StartPage(), null, NavigationMode.New);
            });
            phone.Settle();
            return phone;
        }

        internal static void FrameCreated(PhoneApplicationFrame frame)
        {
            if (Current != null && Current.mFrame == null) Current.mFrame = frame;
        }

        /// <summary>A new process for the app: its assembly loaded anew, then its App created on the UI thread.</summary>
        private void CreateApp()
        {
            mFrame = null;
            mClosedReason = null;
            mApp = new AssemblyLoadContext("app run", true).LoadFromAssemblyPath(mAppPath);
            Dispatcher.CurrentApp = mApp;
            Type appType = mApp.GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
            try { Activator.CreateInstance(appType); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            if (mFrame == null) throw new TouchException("the app made no PhoneApplicationFrame");
        }

        private Uri StartPage()
        {
            using (Stream s = Application.OpenResource(mApp, "Properties/WMAppManifest.xml"))
            {
                string manifest = new StreamReader(s).ReadToEnd();
                string page = Regex.Match(manifest, "NavigationPage\\s*=\\s*\"([^\"]+)\"").Groups[1].Value;
                return new Uri("/" + page.TrimStart('/'), UriKind.Relative);
            }
        }

        // ---------------- what the app calls ----------------

        internal MessageBoxResult ShowMessage(string caption, string text)
        {
            lock (mMessages) mMessages.Add(string.IsNullOrEmpty(caption) ? text : caption + ": " + text);
            lock (mAnswers) return mAnswers.Count > 0 ? mAnswers.Dequeue() : MessageBoxResult.OK;
        }

        internal void Crash(Exception e)
        {
            Crashed = e;
            mClosedReason = e.GetType().Name == "QuitException" ? "the app quit" : "the app closed on " + e.GetType().Name + ": " + e.Message + (e.GetBaseException() != e ? " (" + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message + ")" : "");
            EndRun();
        }

        /// <summary>The page the focus was on has gone: Silverlight raises no LostFocus for it.</summary>
        internal void PageLeft()
        {
            mFocused = null;
            mOpenMenu = null;
        }

        internal void MoveFocus(Control c)
        {
            if (mFocused == c) return;
            Control old = mFocused;
            mFocused = c;
            if (old != null) old.RaiseFocus(false);
            if (c != null) c.RaiseFocus(true);
        }

        // ---------------- the user's touches ----------------

        /// <summary>Taps the element with that x:Name or that text: a button, link, box, check box, switch, image, or an open menu's item.</summary>
        public void Tap(string target) { Touch(() =>
        {
            if (mOpenMenu != null)
            {
                MenuItem mi = mOpenMenu.Items.OfType<MenuItem>().FirstOrDefault(m => m.Visibility == Visibility.Visible && Convert.ToString(m.Header) == target);
                if (mi != null) { mOpenMenu = null; mi.RaiseClick(); return; }
            }
            mOpenMenu = null;
            UIElement e = Find(target);
            Check(e, target);
            if (e is Control) MoveFocus((Control)e);
            if (e is ButtonBase) ((ButtonBase)e).OnClick();
            else if (e is ToggleSwitch) ((ToggleSwitch)e).Toggle();
            else if (!(e is TextBox || e is PasswordBox))
            {
                // the finger touches the element and what it holds; the tap gesture goes up to the nearest listener
                List<UIElement> touched = new[] { e }.Concat(Tree.Descendants(e)).ToList();
                foreach (UIElement t in touched) t.RaiseMouse(true);
                foreach (UIElement t in touched) t.RaiseMouse(false);
                for (FrameworkElement fe = e as FrameworkElement; fe != null; fe = fe.Parent)
                {
                    GestureListener l = Attached.Get(fe, "GestureListener") as GestureListener;
                    if (l != null && l.RaiseTap(fe)) break;
                }
            }
        }); }

        /// <summary>Types into a text or password box (the box gets the focus, its text is replaced).</summary>
        public void Type(string target, string text) { Touch(() =>
        {
            UIElement e = Find(target);
            Check(e, target);
            MoveFocus((Control)e);
            if (e is TextBox)
            {
                TextBox tb = (TextBox)e;
                if (tb.IsReadOnly) throw new TouchException(target + " is read-only");
                tb.Text = text;
                tb.SelectionStart = tb.Text.Length;
            }
            else if (e is PasswordBox) ((PasswordBox)e).Password = text;
            else throw new TouchException(target + " is no text box");
        }); }

        /// <summary>Presses Enter in the focused box (or the named one): KeyUp goes up from it to the page.</summary>
        public void Enter(string target = null) { Touch(() =>
        {
            UIElement e = target != null ? Find(target) : mFocused;
            if (e == null) throw new TouchException("nothing has the focus");
            if (e is Control) MoveFocus((Control)e);
            for (FrameworkElement fe = e as FrameworkElement; fe != null; fe = fe.Parent)
                if (fe.RaiseKeyUp(Key.Enter)) break;
        }); }

        /// <summary>Picks an item (by index or text) of a list, a picker or a pivot.</summary>
        public void Pick(string target, string item) { Touch(() =>
        {
            UIElement e = Find(target);
            Check(e, target);
            if (e is Pivot)
            {
                Pivot p = (Pivot)e;
                p.SelectedIndex = ItemIndex(p.Items.Cast<object>().Select(i => ScreenText.Text(((PivotItem)i).Header)).ToList(), item);
            }
            else if (e is Selector)
            {
                // lists of the same name (one in each item of an outer list): the one that has the item
                Selector s = Visible(CurrentPage).OfType<Selector>().Where(x => x.Name == ((Selector)e).Name)
                    .FirstOrDefault(x => HasItem(x, item)) ?? (Selector)e;
                s.SelectedIndex = ItemIndex(s.Containers().Select(c => ScreenText.Text(c)).ToList(), item);
            }
            else throw new TouchException(target + " is no list");
        }); }

        /// <summary>Holds a list item: its context menu opens (tap one of its items next).</summary>
        public void Hold(string target, string item) { Touch(() =>
        {
            ItemsControl list = Find(target) as ItemsControl;
            Check(list, target);
            List<UIElement> containers = list.Containers();
            UIElement c = containers[ItemIndex(containers.Select(x => ScreenText.Text(x)).ToList(), item)];
            ContextMenu menu = new[] { c }.Concat(Tree.Descendants(c)).Select(x => ContextMenuService.GetContextMenu(x)).FirstOrDefault(m => m != null);
            if (menu == null) throw new TouchException("the item has no context menu");
            menu.IsOpen = true;
            menu.RaiseLoaded();
            mOpenMenu = menu;
        }); }

        /// <summary>Sets a date picker's date.</summary>
        public void SetDate(string target, DateTime date) { Touch(() =>
        {
            DatePicker d = Find(target) as DatePicker;
            Check(d, target);
            d.Value = date;
        }); }

        /// <summary>Taps a link of the page's browser (one that calls window.external.notify).</summary>
        public void Link(string text) { Touch(() =>
        {
            foreach (WebBrowser b in Visible(CurrentPage).OfType<WebBrowser>())
                foreach (KeyValuePair<string, string> l in ScreenText.NotifyLinks(b.Html))
                    if (l.Key == text || l.Value == text) { b.Notify(l.Value); return; }
            throw new TouchException("no link " + text + " on the screen");
        }); }

        /// <summary>Taps an app bar button or menu item by its text.</summary>
        public void Bar(string text) { Touch(() =>
        {
            PhoneApplicationPage p = CurrentPage as PhoneApplicationPage;
            IApplicationBar bar = p != null ? p.ApplicationBar : null;
            if (bar == null || !bar.IsVisible) throw new TouchException("the page shows no app bar");
            IEnumerable<object> items = bar.Buttons.Cast<object>().Concat(bar.IsMenuEnabled ? bar.MenuItems.Cast<object>() : new object[0]);
            ApplicationBarMenuItem i = items.OfType<ApplicationBarMenuItem>().FirstOrDefault(x => x.Text == text);
            if (i == null) throw new TouchException("no app bar entry " + text);
            if (!i.IsEnabled) throw new TouchException(text + " is disabled");
            i.RaiseClick();
        }); }

        /// <summary>The back key: the page may cancel it; else back to the previous page, or the app closes.</summary>
        public void Back() { Touch(() =>
        {
            if (mOpenMenu != null) { mOpenMenu.IsOpen = false; mOpenMenu = null; return; }
            PhoneApplicationPage p = CurrentPage as PhoneApplicationPage;
            if (p != null && p.RaiseBackKeyPress()) return;
            if (mFrame.CanGoBack) mFrame.GoBack();
            else Close();
        }); }

        /// <summary>The answer the user gives to the next message box.</summary>
        public void Answer(MessageBoxResult result) { lock (mAnswers) mAnswers.Enqueue(result); }

        /// <summary>The user leaves the app (start button): it is deactivated and tombstoned; State survives.</summary>
        public void Away() { Touch(() =>
        {
            PhoneApplicationService.Current.RaiseDeactivated();
            mTombstone = mFrame.Leave();
            mSerializedState = SavedState.Select(kv => new[] { kv.Key, kv.Value == null ? null : kv.Value.GetType().Assembly == mApp ? kv.Value.GetType().FullName : kv.Value.GetType().AssemblyQualifiedName,
                JsonSerializer.Serialize(kv.Value, kv.Value == null ? typeof(object) : kv.Value.GetType(), sJson) }).ToList();
            SavedState.Clear();
            EndRun();
        }); }

        private static readonly JsonSerializerOptions sJson = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>The user comes back: a new App, Activated, the pages are created anew from their URIs.</summary>
        public void Return() { Touch(true, () =>
        {
            if (mTombstone == null) throw new TouchException("the app was not left");
            List<Uri> uris = mTombstone;
            mTombstone = null;
            CreateApp();
            foreach (string[] v in mSerializedState)
            {
                System.Type t = v[1] == null ? null : mApp.GetType(v[1]) ?? System.Type.GetType(v[1]);
                SavedState[v[0]] = t == null ? null : JsonSerializer.Deserialize(v[2], t, sJson);
            }
            PhoneApplicationService.Current.RaiseActivated();
            foreach (Uri u in uris.Take(uris.Count - 1)) mFrame.BackStack.Add(new Frame.Entry { Uri = u });
            mFrame.Show(uris.Last(), null, NavigationMode.Back);
        }); }

        /// <summary>Closes the app (Closing is raised) and leaves the phone.</summary>
        public void Close()
        {
            if (mUI.CheckAccess()) CloseNow(); else mUI.Invoke(CloseNow);
            if (Current == this) Current = null;
        }

        private void CloseNow()
        {
            if (Application.Current != null && PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseClosing();
            if (mClosedReason == null) mClosedReason = "the app is closed";
            EndRun();
        }

        /// <summary>The app's process ends: its queued work and timers are dropped.</summary>
        private void EndRun()
        {
            mFocused = null;
            mOpenMenu = null;
            Application.Forget();
            PhoneApplicationService.Forget();
            mUI.Generation++;
            SilverlightHttp.AbortAll();
        }

        // ---------------- the screen ----------------

        /// <summary>The screen as text: page URI, each visible element, app bar, open menu, message boxes.</summary>
        public string Screen() { return mUI.Invoke(() => RenderScreen()); }

        /// <summary>Waits until the screen shows the text; returns the screen.</summary>
        public string WaitFor(string text, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            string s = Screen();
            while (!s.Contains(text))
            {
                if (DateTime.Now > end) throw new TimeoutException("the screen did not show \"" + text + "\":\n" + s);
                Thread.Sleep(50);
                s = Screen();
            }
            return s;
        }

        /// <summary>The page the phone shows.</summary>
        public Page CurrentPage { get { return mFrame != null && IsRunning ? mFrame.Content as Page : null; } }

        /// <summary>Runs code on the UI thread (for looking at the app's state).</summary>
        public T OnUI<T>(Func<T> f) { return mUI.Invoke(f); }

        /// <summary>Waits until the UI thread has had nothing to do for a moment.</summary>
        public void Settle(int quietMs = 150)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            int quiet = 0;
            while (quiet < quietMs && DateTime.Now < end)
            {
                Thread.Sleep(10);
                quiet = mUI.IsIdle ? quiet + 10 : 0;
            }
        }

        private string RenderScreen()
        {
            List<string> lines = new List<string>();
            if (!IsRunning) lines.Add(mTombstone != null ? "(the app is away)" : "(" + (mClosedReason ?? "the app is not running") + ")");
            else
            {
                lines.Add("[" + mFrame.CurrentSource + "]");
                Page p = CurrentPage;
                if (p != null) ScreenText.Render(p, 0, lines);
                if (mOpenMenu != null)
                {
                    lines.Add("--- menu ---");
                    foreach (MenuItem mi in mOpenMenu.Items.OfType<MenuItem>().Where(m => m.Visibility == Visibility.Visible)) lines.Add("  " + mi.Header);
                }
                PhoneApplicationPage pp = p as PhoneApplicationPage;
                if (pp != null && pp.ApplicationBar != null && pp.ApplicationBar.IsVisible)
                {
                    IApplicationBar bar = pp.ApplicationBar;
                    lines.Add("--- app bar: " + string.Join(" ", bar.Buttons.OfType<ApplicationBarMenuItem>().Select(b => "(" + b.Text + (b.IsEnabled ? "" : ", disabled") + ")")));
                    if (bar.IsMenuEnabled && bar.MenuItems.Count > 0)
                        lines.Add("--- app menu: " + string.Join(" | ", bar.MenuItems.OfType<ApplicationBarMenuItem>().Select(b => b.Text)));
                }
            }
            lock (mMessages)
                foreach (string m in mMessages) lines.Add("*** message: " + m);
            return string.Join("\n", lines);
        }

        // ---------------- helpers ----------------

        private void Touch(Action a) { Touch(false, a); }

        private void Touch(bool returning, Action a)
        {
            Settle();
            lock (mMessages) mMessages.Clear();
            if (!returning && !IsRunning) throw new TouchException(mTombstone != null ? "the app is away" : "the app is not running (" + mClosedReason + ")", Crashed);
            mUI.Invoke(() =>
            {
                try { a(); }
                catch (TouchException) { throw; }
                catch (Exception e) { Application.RaiseUnhandled(e); }
            });
            Settle();
        }

        private UIElement Find(string target)
        {
            List<UIElement> all = Visible(CurrentPage).ToList();
            return all.FirstOrDefault(e => e is FrameworkElement && ((FrameworkElement)e).Name == target)
                ?? all.FirstOrDefault(e => ScreenText.Label(e) == target);
        }

        private static void Check(UIElement e, string target)
        {
            if (e == null) throw new TouchException("nothing named or showing \"" + target + "\" on the screen");
            if (e is Control && !((Control)e).IsEnabled) throw new TouchException(target + " is disabled");
        }

        private static bool HasItem(Selector s, string item)
        {
            try { ItemIndex(s.Containers().Select(c => ScreenText.Text(c)).ToList(), item); return true; }
            catch (TouchException) { return false; }
        }

        private static int ItemIndex(List<string> texts, string item)
        {
            int i;
            if (int.TryParse(item, out i) && i >= 0 && i < texts.Count) return i;
            i = texts.FindIndex(t => t.Contains(item));
            if (i < 0) throw new TouchException("no item " + item);
            return i;
        }

        /// <summary>The elements the screen shows: visible ones, the selected pivot item's content only.</summary>
        internal static IEnumerable<UIElement> Visible(UIElement root)
        {
            if (root == null || root.Visibility != Visibility.Visible) yield break;
            yield return root;
            IEnumerable<UIElement> children = root is Pivot ? ScreenText.PivotChildren((Pivot)root) : Tree.Children(root);
            foreach (UIElement c in children)
                foreach (UIElement d in Visible(c)) yield return d;
        }
    }
}
