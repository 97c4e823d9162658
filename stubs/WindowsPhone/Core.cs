// Stand-in for the Windows Phone 7.1 platform: the element tree of Silverlight for Windows Phone (System.Windows).
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct GridLength
    {
        public double Value; public GridUnitType GridUnitType;
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// Has no dependency-property system. The properties of these classes are plain CLR properties,
    /// so the styles, animations and change callbacks of real Silverlight do not apply to them.
    /// </summary>
    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Deployment.Current.UIDispatcher; } }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event KeyEventHandler KeyUp;
        /// <summary>
        /// Empty body: nothing is laid out, whereas Silverlight schedules a new arrange pass.
        /// </summary>
        public void InvalidateArrange() { }

        internal void RaiseMouse(bool down)
        {
            MouseButtonEventHandler h = down ? MouseLeftButtonDown : MouseLeftButtonUp;
            if (h != null) h(this, new MouseButtonEventArgs { OriginalSource = this });
        }
        internal void RaiseFocus(bool got)
        {
            RoutedEventHandler h = got ? GotFocus : LostFocus;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
        }
        internal bool RaiseKeyUp(Key key)
        {
            KeyEventArgs e = new KeyEventArgs(key) { OriginalSource = this };
            if (KeyUp != null) KeyUp(this, e);
            return e.Handled;
        }
    }

    public class FrameworkElement : UIElement
    {
        private Dictionary<string, object> mNames;
        private ResourceDictionary mResources;
        private readonly List<KeyValuePair<PropertyInfo, Binding>> mBindings = new List<KeyValuePair<PropertyInfo, Binding>>();
        private object mDataContext;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinHeight { get; set; }
        public Thickness Margin { get; set; }
        public object Tag { get; set; }
        public Style Style { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public ResourceDictionary Resources
        {
            get { if (mResources == null) mResources = new ResourceDictionary(); return mResources; }
            set { mResources = value; }
        }
        internal bool HasResources { get { return mResources != null; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        public object DataContext
        {
            get { return mDataContext ?? (Parent != null ? Parent.DataContext : null); }
            set { mDataContext = value; ApplyBindings(); }
        }

        public object FindName(string name)
        {
            for (FrameworkElement fe = this; fe != null; fe = fe.Parent)
                if (fe.mNames != null) { object o; return fe.mNames.TryGetValue(name, out o) ? o : null; }
            foreach (UIElement e in Tree.Descendants(this))
                if (e is FrameworkElement && ((FrameworkElement)e).Name == name) return e;
            return null;
        }

        internal void RegisterName(string name, object element)
        {
            if (mNames == null) mNames = new Dictionary<string, object>();
            mNames[name] = element;
        }

        internal void SetBinding(PropertyInfo property, Binding binding)
        {
            mBindings.Add(new KeyValuePair<PropertyInfo, Binding>(property, binding));
        }

        /// <summary>Evaluates the {Binding Path} properties of this element and of its children against the data context.</summary>
        internal void ApplyBindings()
        {
            object source = DataContext;
            foreach (KeyValuePair<PropertyInfo, Binding> b in mBindings)
                b.Key.SetValue(this, b.Value.Evaluate(source, b.Key.PropertyType));
            foreach (UIElement child in Tree.Children(this))
                if (child is FrameworkElement) ((FrameworkElement)child).ApplyBindings();
            foreach (object attached in Attached.Values(this))
                if (attached is FrameworkElement) ((FrameworkElement)attached).ApplyBindings();
        }

        internal void RaiseLoaded()
        {
            foreach (UIElement child in Tree.Children(this))
                if (child is FrameworkElement) ((FrameworkElement)child).RaiseLoaded();
            if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseUnloaded()
        {
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>The elements this one holds (content, children, items), for the tree walk.</summary>
        internal virtual IEnumerable<UIElement> LogicalChildren { get { yield break; } }

        internal static void Adopt(FrameworkElement parent, object child)
        {
            if (child is FrameworkElement) ((FrameworkElement)child).Parent = parent;
        }
    }

    internal static class Tree
    {
        public static IEnumerable<UIElement> Children(UIElement e)
        {
            return e is FrameworkElement ? ((FrameworkElement)e).LogicalChildren : new UIElement[0];
        }

        public static IEnumerable<UIElement> Descendants(UIElement e)
        {
            foreach (UIElement c in Children(e))
            {
                if (c == null) continue;
                yield return c;
                foreach (UIElement d in Descendants(c)) yield return d;
            }
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object o; return TryGetValue(key, out o) ? o : null; }
            set { base[key] = value; }
        }
    }

    /// <summary>
    /// Keeps only TargetType and holds no setters, so a style assigned to an element changes none
    /// of its properties.
    /// </summary>
    public class Style
    {
        public Type TargetType { get; set; }
    }

    public class DataTemplate
    {
        internal Func<FrameworkElement> Factory;
        /// <summary>Builds a fresh copy of the template's elements.</summary>
        public DependencyObject LoadContent() { return Factory != null ? Factory() : null; }

        internal FrameworkElement Instantiate(object item)
        {
            FrameworkElement fe = LoadContent() as FrameworkElement;
            if (fe != null) fe.DataContext = item;
            return fe;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    /// <summary>Puts the message on the phone's screen and returns the user's answer (OK unless the user said otherwise).</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxResult answer = WindowsPhone.Phone.Current != null ? WindowsPhone.Phone.Current.ShowMessage(caption, messageBoxText) : MessageBoxResult.OK;
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            return answer;
        }
    }
}

namespace System.Windows.Data
{
    using System.Globalization;

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>{Binding Path}: the value of the path on the data context.</summary>
    public class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = path; }
        public string Path { get; set; }

        /// <summary>
        /// Runs only when ApplyBindings is called, so unlike a Silverlight Binding it does not
        /// follow INotifyPropertyChanged. A value of another type becomes its ToString for a string
        /// target and null otherwise, with no converter or fallback value.
        /// </summary>
        internal object Evaluate(object source, Type target)
        {
            object value = source;
            if (!string.IsNullOrEmpty(Path) && Path != ".")
            {
                foreach (string part in Path.Split('.'))
                {
                    if (value == null) break;
                    PropertyInfo p = value.GetType().GetProperty(part);
                    value = p != null ? p.GetValue(value) : null;
                }
            }
            if (value == null || target.IsInstanceOfType(value)) return value;
            if (target == typeof(string)) return value.ToString();
            return null;
        }
    }
}

namespace System.Windows.Resources
{
    using System.IO;

    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}

namespace System.Windows.Input
{
    /// <summary>
    /// Holds far fewer keys than Silverlight's Key enum.
    /// </summary>
    public enum Key { None, Back, Tab, Enter, Shift, Ctrl, Alt, Escape, Space, Left, Up, Right, Down, Delete, Unknown }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class InputScope
    {
        public string Name { get; set; }
    }
}

namespace System.Windows
{
    using System.Runtime.CompilerServices;

    /// <summary>Values of attached properties (Grid.Row, ContextMenuService.ContextMenu, ...), kept per element.</summary>
    internal static class Attached
    {
        private static readonly ConditionalWeakTable<DependencyObject, Dictionary<string, object>> sValues = new ConditionalWeakTable<DependencyObject, Dictionary<string, object>>();
        public static void Set(DependencyObject o, string key, object value) { sValues.GetOrCreateValue(o)[key] = value; }
        public static object Get(DependencyObject o, string key)
        {
            Dictionary<string, object> d; object v;
            return sValues.TryGetValue(o, out d) && d.TryGetValue(key, out v) ? v : null;
        }
        public static IEnumerable<object> Values(DependencyObject o)
        {
            Dictionary<string, object> d;
            return sValues.TryGetValue(o, out d) ? d.Values : (IEnumerable<object>)new object[0];
        }
    }
}

// Namespaces the app imports without using a type of them.
namespace System.Windows.Ink { internal static class Namespace { } }
namespace System.Windows.Media.Animation { internal static class Namespace { } }
namespace System.Windows.Documents { internal static class Namespace { } }
namespace System.Windows.Shapes { internal static class Namespace { } }
namespace Microsoft.Devices { internal static class Namespace { } }
namespace Microsoft.Phone.Net.NetworkInformation { internal static class Namespace { } }
