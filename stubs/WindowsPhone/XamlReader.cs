// Stand-in for the Windows Phone 7.1 platform: the XAML loader behind Application.LoadComponent.
// Each element becomes its type, x:Name is registered for FindName, event attributes are wired to the
// component's methods, simple properties are converted from their text, property elements, resources,
// {StaticResource} and {Binding Path} work. An unknown element type, or a handler the component lacks, is an error.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Unlike Silverlight's XamlParseException, which also reports the line number and position of
    /// the fault, this one carries only a message, and the loader puts nothing in it but the source
    /// name.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    public static class XamlReader
    {
        internal const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] sDefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Imaging", "System.Windows.Data", "System.Windows.Input",
        };

        internal static void LoadInto(object component, Stream xaml, string source)
        {
            XElement root = XDocument.Load(xaml).Root;
            Type rootType = ResolveType(root.Name, source, component.GetType().Assembly);
            if (!rootType.IsInstanceOfType(component))
                throw new XamlParseException(source + ": the root " + rootType.FullName + " is not a base of " + component.GetType().FullName);
            new Loader(component, source, new List<object>(), true).Fill(component, root);
        }

        /// <summary>
        /// Only this stub's own assembly and the app's assembly are searched. Any ";assembly=" part
        /// of a clr-namespace is cut off, and non-public types are passed over. Types from other
        /// referenced assemblies are therefore never found, unlike Silverlight, which loads the
        /// assembly the namespace names.
        /// </summary>
        internal static Type ResolveType(XName name, string source, Assembly app)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> namespaces;
            if (ns == Presentation) namespaces = sDefaultNamespaces;
            else if (ns.StartsWith("clr-namespace:")) namespaces = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            else throw new XamlParseException(source + ": unknown XML namespace " + ns);
            foreach (string n in namespaces)
                foreach (Assembly a in new[] { typeof(XamlReader).Assembly, app })
                {
                    Type t = a.GetType(n + "." + name.LocalName);
                    if (t != null && t.IsPublic) return t;
                }
            throw new XamlParseException(source + ": unknown element type " + name.LocalName + " in " + ns);
        }

        private class Loader
        {
            private readonly object mComponent;
            private readonly string mSource;
            private readonly List<object> mAncestors;
            private readonly bool mRegisterNames;

            private Assembly App { get { return mComponent.GetType().Assembly; } }

            public Loader(object component, string source, List<object> ancestors, bool registerNames)
            {
                mComponent = component; mSource = source; mAncestors = ancestors; mRegisterNames = registerNames;
            }

            public void Fill(object obj, XElement el)
            {
                mAncestors.Add(obj);
                try
                {
                    foreach (XAttribute a in el.Attributes()) Attribute(obj, a);
                    foreach (XElement child in el.Elements())
                    {
                        if (child.Name.LocalName.Contains('.')) PropertyElement(obj, child);
                        else AddContent(obj, Create(child));
                    }
                }
                finally { mAncestors.RemoveAt(mAncestors.Count - 1); }
            }

            private object Create(XElement el)
            {
                Type t = ResolveType(el.Name, mSource, App);
                if (t == typeof(DataTemplate))
                {
                    XElement body = el.Elements().FirstOrDefault();
                    List<object> scope = new List<object>(mAncestors);
                    object component = mComponent;
                    string source = mSource;
                    return new DataTemplate
                    {
                        Factory = () => body == null ? null : (FrameworkElement)new Loader(component, source, new List<object>(scope), false).Create(body)
                    };
                }
                object obj = Activator.CreateInstance(t);
                Fill(obj, el);
                return obj;
            }

            private void Attribute(object obj, XAttribute a)
            {
                if (a.IsNamespaceDeclaration) return;
                string local = a.Name.LocalName;
                if (a.Name.NamespaceName == Xaml)
                {
                    if (local == "Name") Name(obj, a.Value);
                    return;
                }
                if (local == "Name" && obj is FrameworkElement) { Name(obj, a.Value); return; }
                if (local.Contains('.')) { AttachedAttribute(obj, a); return; }

                Type t = obj.GetType();
                EventInfo ev = t.GetEvent(local);
                if (ev != null)
                {
                    MethodInfo m = FindMethod(mComponent.GetType(), a.Value);
                    if (m == null) throw new XamlParseException(mSource + ": " + mComponent.GetType().Name + " has no handler " + a.Value + " for " + local);
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, m.IsStatic ? null : mComponent, m));
                    return;
                }
                PropertyInfo p = FindProperty(t, local);
                // An attribute that names neither an event nor a writable public property is
                // silently skipped here. Silverlight's parser reports such an unknown attribute as
                // a parse error instead.
                if (p == null || !p.CanWrite) return;
                string text = a.Value;
                if (text.StartsWith("{") && !text.StartsWith("{}"))
                {
                    string[] ext = text.Trim('{', '}').Trim().Split(new[] { ' ' }, 2);
                    string arg = ext.Length > 1 ? ext[1].Trim() : "";
                    if (ext[0] == "StaticResource") { p.SetValue(obj, Resource(arg)); return; }
                    if (ext[0] == "Binding")
                    {
                        // Only a bare path or a Path= value is understood. Text such as "Name,
                        // Mode=TwoWay" becomes the whole path, because Mode, Converter and the
                        // other settings are not parsed as Silverlight's Binding extension parses
                        // them. On an object that is not a FrameworkElement, the binding is
                        // dropped without an error.
                        if (arg.StartsWith("Path=")) arg = arg.Substring(5);
                        if (obj is FrameworkElement) ((FrameworkElement)obj).SetBinding(p, new Binding(arg));
                        return;
                    }
                    // StaticResource and Binding are the only extensions known here. Others that
                    // Silverlight accepts, such as TemplateBinding, throw instead.
                    throw new XamlParseException(mSource + ": unknown markup extension " + ext[0]);
                }
                p.SetValue(obj, Convert(text, p.PropertyType));
            }

            private void Name(object obj, string name)
            {
                if (obj is FrameworkElement) ((FrameworkElement)obj).Name = name;
                if (mRegisterNames && mComponent is FrameworkElement) ((FrameworkElement)mComponent).RegisterName(name, obj);
            }

            private void AttachedAttribute(object obj, XAttribute a)
            {
                string[] parts = a.Name.LocalName.Split('.');
                XName ownerName = a.Name.Namespace == XNamespace.None ? XName.Get(parts[0], Presentation) : XName.Get(parts[0], a.Name.NamespaceName);
                Type owner = ResolveType(ownerName, mSource, App);
                MethodInfo set = owner.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                if (set != null) set.Invoke(null, new[] { obj, Convert(a.Value, set.GetParameters()[1].ParameterType) });
                else if (obj is DependencyObject) Attached.Set((DependencyObject)obj, a.Name.LocalName, a.Value);
            }

            private void PropertyElement(object obj, XElement el)
            {
                string[] parts = el.Name.LocalName.Split('.');
                Type owner = ResolveType(el.Name.Namespace + parts[0], mSource, App);
                List<XElement> children = el.Elements().ToList();
                if (owner.IsInstanceOfType(obj))
                {
                    PropertyInfo p = FindProperty(obj.GetType(), parts[1]);
                    if (p == null) throw new XamlParseException(mSource + ": " + obj.GetType().Name + " has no property " + parts[1]);
                    object current = p.CanRead ? p.GetValue(obj) : null;
                    if (current is ResourceDictionary)
                    {
                        foreach (XElement c in children)
                        {
                            XAttribute key = c.Attribute(XName.Get("Key", Xaml));
                            ((ResourceDictionary)current)[key != null ? key.Value : (object)ResolveType(c.Name, mSource, App)] = Create(c);
                        }
                        return;
                    }
                    if (current is IList && !(current is Array))
                    {
                        foreach (XElement c in children) ((IList)current).Add(Create(c));
                        return;
                    }
                    if (current is ItemCollection || current is UIElementCollection)
                    {
                        foreach (XElement c in children) AddContent(obj, Create(c));
                        return;
                    }
                    if (children.Count != 1) throw new XamlParseException(mSource + ": " + el.Name.LocalName + " must hold one element");
                    p.SetValue(obj, Create(children[0]));
                    return;
                }
                MethodInfo set = owner.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                if (set == null) throw new XamlParseException(mSource + ": unknown attached property " + el.Name.LocalName);
                foreach (XElement c in children) set.Invoke(null, new[] { obj, Create(c) });
            }

            private void AddContent(object obj, object child)
            {
                if (obj is Panel) ((Panel)obj).Children.Add((UIElement)child);
                else if (obj is ItemsControl) ((ItemsControl)obj).Items.Add(child);
                else if (obj is ContentControl) ((ContentControl)obj).Content = child;
                else if (obj is UserControl) ((UserControl)obj).Content = (UIElement)child;
                else if (obj is Border) ((Border)obj).Child = (UIElement)child;
                else if (obj is Popup) ((Popup)obj).Child = (UIElement)child;
                else throw new XamlParseException(mSource + ": " + obj.GetType().Name + " cannot hold " + child.GetType().Name);
            }

            private object Resource(string key)
            {
                for (int i = mAncestors.Count - 1; i >= 0; i--)
                {
                    FrameworkElement fe = mAncestors[i] as FrameworkElement;
                    if (fe != null && fe.HasResources && fe.Resources.ContainsKey(key)) return fe.Resources[key];
                    Application app = mAncestors[i] as Application;
                    if (app != null && app.Resources.ContainsKey(key)) return app.Resources[key];
                }
                if (Application.Current != null && Application.Current.Resources.ContainsKey(key)) return Application.Current.Resources[key];
                throw new XamlParseException(mSource + ": no resource " + key);
            }

            private static MethodInfo FindMethod(Type t, string name)
            {
                for (; t != null; t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (m != null) return m;
                }
                return null;
            }

            private static PropertyInfo FindProperty(Type t, string name)
            {
                for (; t != null; t = t.BaseType)
                {
                    PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (p != null) return p;
                }
                return null;
            }
        }

        /// <summary>Converts an attribute's text to the property's type.</summary>
        internal static object Convert(string text, Type t)
        {
            Type u = Nullable.GetUnderlyingType(t);
            if (u != null) t = u;
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (t == typeof(string) || t == typeof(object)) return text;
            if (t.IsEnum) return Enum.Parse(t, text, true);
            if (t == typeof(bool)) return bool.Parse(text);
            if (t == typeof(int)) return int.Parse(text, inv);
            if (t == typeof(double)) return text == "Auto" ? double.NaN : double.Parse(text, inv);
            if (t == typeof(Thickness))
            {
                double[] v = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, inv)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (t == typeof(GridLength))
            {
                if (text == "Auto") return new GridLength(1, GridUnitType.Auto);
                if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), inv), GridUnitType.Star);
                return new GridLength(double.Parse(text, inv), GridUnitType.Pixel);
            }
            if (t == typeof(Brush) || t == typeof(SolidColorBrush)) return new SolidColorBrush(Color.Parse(text));
            if (t == typeof(Color)) return Color.Parse(text);
            if (t == typeof(ImageSource) || t == typeof(BitmapImage)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (t == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (t == typeof(FontFamily)) return new FontFamily(text);
            if (t == typeof(InputScope)) return new InputScope { Name = text };
            if (t == typeof(DateTime)) return DateTime.Parse(text, inv);
            throw new XamlParseException("cannot convert \"" + text + "\" to " + t.Name);
        }
    }
}
