// Stand-in for the Windows Phone 7.1 platform: the Silverlight controls (System.Windows.Controls).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class Control : FrameworkElement
    {
        private bool mEnabled = true;
        public bool IsEnabled { get { return mEnabled; } set { mEnabled = value; } }
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }

        /// <summary>
        /// Returns true whenever a phone exists. The real Control.Focus returns false for a control
        /// that is disabled, not visible or outside the tree.
        /// </summary>
        public bool Focus()
        {
            if (WindowsPhone.Phone.Current == null) return false;
            WindowsPhone.Phone.Current.MoveFocus(this);
            return true;
        }
    }

    public class ContentControl : Control
    {
        private object mContent;
        public object Content
        {
            get { return mContent; }
            set { mContent = value; Adopt(this, value); }
        }
        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { if (mContent is UIElement) yield return (UIElement)mContent; }
        }
    }

    public class UserControl : Control
    {
        private UIElement mContent;
        public UIElement Content
        {
            get { return mContent; }
            set { mContent = value; Adopt(this, value); }
        }
        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { if (mContent != null) yield return mContent; }
        }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        internal void CallNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void CallNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void CallNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    public class UIElementCollection : IList<UIElement>
    {
        private readonly List<UIElement> mItems = new List<UIElement>();
        private readonly FrameworkElement mOwner;
        internal UIElementCollection(FrameworkElement owner) { mOwner = owner; }
        public UIElement this[int index] { get { return mItems[index]; } set { mItems[index] = value; FrameworkElement.Adopt(mOwner, value); } }
        public int Count { get { return mItems.Count; } }
        public bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Only sets the child's Parent. Adding an element that already has a parent does not throw
        /// here as it does in Silverlight, and Remove, RemoveAt and Clear leave Parent set where
        /// Silverlight clears it.
        /// </summary>
        public void Add(UIElement item) { mItems.Add(item); FrameworkElement.Adopt(mOwner, item); }
        public void Clear() { mItems.Clear(); }
        public bool Contains(UIElement item) { return mItems.Contains(item); }
        public void CopyTo(UIElement[] array, int arrayIndex) { mItems.CopyTo(array, arrayIndex); }
        public IEnumerator<UIElement> GetEnumerator() { return mItems.GetEnumerator(); }
        public int IndexOf(UIElement item) { return mItems.IndexOf(item); }
        public void Insert(int index, UIElement item) { mItems.Insert(index, item); FrameworkElement.Adopt(mOwner, item); }
        public bool Remove(UIElement item) { return mItems.Remove(item); }
        public void RemoveAt(int index) { mItems.RemoveAt(index); }
        IEnumerator IEnumerable.GetEnumerator() { return mItems.GetEnumerator(); }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren { get { return Children.ToList(); } }
    }

    public class RowDefinition { public GridLength Height { get; set; } }
    public class ColumnDefinition { public GridLength Width { get; set; } }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Border : FrameworkElement
    {
        private UIElement mChild;
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public UIElement Child { get { return mChild; } set { mChild = value; Adopt(this, value); } }
        internal override IEnumerable<UIElement> LogicalChildren { get { if (mChild != null) yield return mChild; } }
    }

    public class TextBlock : FrameworkElement
    {
        private string mText = "";
        public string Text { get { return mText; } set { mText = value ?? ""; } }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string mText = "";
        public string Text
        {
            get { return mText; }
            set
            {
                string v = value ?? "";
                if (v == mText) return;
                mText = v;
                if (SelectionStart > mText.Length) SelectionStart = mText.Length;
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public bool IsReadOnly { get; set; }
        public bool AcceptsReturn { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public Input.InputScope InputScope { get; set; }
        public event TextChangedEventHandler TextChanged;

        public void Select(int start, int length)
        {
            SelectionStart = Math.Max(0, Math.Min(start, mText.Length));
            SelectionLength = Math.Max(0, Math.Min(length, mText.Length - SelectionStart));
        }
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal virtual void OnClick() { RaiseClick(); }
        internal void RaiseClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ToggleButton : ButtonBase
    {
        private bool? mChecked = false;
        public bool? IsChecked
        {
            get { return mChecked; }
            set
            {
                if (mChecked == value) return;
                mChecked = value;
                // A null IsChecked raises Unchecked here, while the real ToggleButton raises its
                // Indeterminate event, which this stub lacks. OnClick also never cycles through
                // null as a three-state button would.
                RoutedEventHandler h = value == true ? Checked : Unchecked;
                if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            RaiseClick();
        }
    }

    public class Popup : FrameworkElement
    {
        private UIElement mChild;
        public bool IsOpen { get; set; }
        public UIElement Child { get { return mChild; } set { mChild = value; Adopt(this, value); } }
        internal override IEnumerable<UIElement> LogicalChildren { get { if (IsOpen && mChild != null) yield return mChild; } }
    }

    public class Selector : ItemsControl
    {
        private int mSelectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return mSelectedIndex; }
            set
            {
                List<object> items = Items.ToList();
                int v = value >= 0 && value < items.Count ? value : -1;
                if (v == mSelectedIndex) return;
                object old = mSelectedIndex >= 0 && mSelectedIndex < items.Count ? items[mSelectedIndex] : null;
                mSelectedIndex = v;
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, v < 0 ? new object[0] : new[] { items[v] }));
            }
        }

        public object SelectedItem
        {
            get { List<object> items = Items.ToList(); return mSelectedIndex >= 0 && mSelectedIndex < items.Count ? items[mSelectedIndex] : null; }
            set { SelectedIndex = Items.ToList().IndexOf(value); }
        }

        internal override void OnItemsSourceChanged()
        {
            mSelectedIndex = -1;
        }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Controls.Primitives;

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>The items of an ItemsControl: those added in XAML or code, or those of ItemsSource.</summary>
    public class ItemCollection : IEnumerable<object>
    {
        private readonly List<object> mItems = new List<object>();
        private readonly ItemsControl mOwner;
        internal ItemCollection(ItemsControl owner) { mOwner = owner; }
        private IEnumerable<object> Current { get { return mOwner.ItemsSource != null ? mOwner.ItemsSource.Cast<object>() : mItems; } }
        public int Count { get { return Current.Count(); } }
        public object this[int index] { get { return Current.ElementAt(index); } }
        /// <summary>
        /// Adds to the hidden list even while ItemsSource is set, where Silverlight throws
        /// InvalidOperationException. Such items show only after ItemsSource becomes null.
        /// </summary>
        public void Add(object item) { mItems.Add(item); FrameworkElement.Adopt(mOwner, item); mOwner.OnItemAdded(); }
        public void Clear() { mItems.Clear(); }
        public IEnumerator<object> GetEnumerator() { return Current.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ItemsControl : Control
    {
        private IEnumerable mItemsSource;
        private readonly Dictionary<object, FrameworkElement> mContainers = new Dictionary<object, FrameworkElement>(ReferenceEqualityComparer.Instance);

        public ItemsControl() { Items = new ItemCollection(this); }
        public ItemCollection Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }
        public string DisplayMemberPath { get; set; }
        public IEnumerable ItemsSource
        {
            get { return mItemsSource; }
            set { if (value == mItemsSource) return; mItemsSource = value; mContainers.Clear(); OnItemsSourceChanged(); }
        }

        internal virtual void OnItemsSourceChanged() { }
        internal virtual void OnItemAdded() { }

        /// <summary>What the phone shows for each item: the item itself if it is an element, else its template filled with it.</summary>
        internal List<UIElement> Containers()
        {
            List<UIElement> list = new List<UIElement>();
            foreach (object item in Items)
            {
                if (item is UIElement) { list.Add((UIElement)item); continue; }
                FrameworkElement c;
                if (item == null || !mContainers.TryGetValue(item, out c))
                {
                    c = ItemTemplate != null ? ItemTemplate.Instantiate(item) : null;
                    if (c == null)
                    {
                        TextBlock tb = new TextBlock();
                        tb.SetBinding(typeof(TextBlock).GetProperty("Text"), new Binding(DisplayMemberPath));
                        tb.DataContext = item;
                        c = tb;
                    }
                    c.Parent = this;
                    if (item != null) mContainers[item] = c;
                }
                c.ApplyBindings();
                list.Add(c);
            }
            return list;
        }

        internal override IEnumerable<UIElement> LogicalChildren { get { return Containers(); } }
    }

    public class ListBox : Selector { }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }
        internal override void OnClick()
        {
            if (IsChecked != true)
            {
                FrameworkElement root = this;
                while (root.Parent != null) root = root.Parent;
                foreach (UIElement e in Tree.Descendants(root))
                {
                    RadioButton other = e as RadioButton;
                    // Buttons with equal GroupName, including every one whose GroupName is null,
                    // are grouped across the whole tree. Silverlight instead groups buttons
                    // without a GroupName by their shared parent.
                    if (other != null && other != this && other.GroupName == GroupName) other.IsChecked = false;
                }
                IsChecked = true;
            }
            RaiseClick();
        }
    }
}
