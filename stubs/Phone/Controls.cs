// Stand-in for Silverlight's System.Windows.Controls: the controls that the app's XAML and code use, with the
// values that bindings follow. A ListBox's one visual child is a ScrollViewer, and a ScrollViewer's one visual
// child holds its vertical and horizontal ScrollBar. Nothing is rendered or laid out.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    // A child list whose elements take the owner as their parent.
    public class ElementCollection<T>(FrameworkElement owner) : Collection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            (item as FrameworkElement)?.SetParent(owner);
        }
    }

    public class UIElementCollection(FrameworkElement owner) : ElementCollection<UIElement>(owner) { }

    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get => content;
            set
            {
                (content as FrameworkElement)?.SetParent(null);
                content = value;
                (value as FrameworkElement)?.SetParent(this);
            }
        }
    }

    public class UserControl : ContentControl { }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        internal override IList<DependencyObject> VisualChildren => Children.Cast<DependencyObject>().ToList();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public Collection<RowDefinition> RowDefinitions { get; } = new();
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength(double value, GridUnitType type)
    {
        public double Value { get; } = value;
        public GridUnitType GridUnitType { get; } = type;
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextBox : Control
    {
        string text;
        public string Text { get => text; set { text = value; Changed(); } }
    }

    public class PasswordBox : Control
    {
        string password;
        public string Password { get => password; set { password = value; Changed(); } }
    }

    public class Button : ButtonBase { }

    public class CheckBox : ToggleButton { }

    public class Slider : RangeBase { }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        readonly ElementCollection<object> items;

        public ItemsControl() { items = new ElementCollection<object>(this); }

        /// <summary>
        /// While this is set, Items gives a fresh copy on each read, so a change made to it is
        /// lost, whereas Silverlight's Items throws on such a change.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        // The items of ItemsSource as they are now, or the items declared in XAML.
        public IList Items => ItemsSource == null ? items : ItemsSource.Cast<object>().ToList();
    }

    public class ListBox : Selector
    {
        readonly ScrollViewer scrollViewer = new();
        internal override IList<DependencyObject> VisualChildren => new DependencyObject[] { scrollViewer };
    }

    public class SelectionChangedEventArgs(IList removedItems, IList addedItems) : RoutedEventArgs
    {
        public IList RemovedItems { get; } = removedItems;
        public IList AddedItems { get; } = addedItems;
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ScrollViewer : ContentControl
    {
        readonly Grid root = new();
        readonly ScrollBar vertical = new() { Orientation = Orientation.Vertical };

        public ScrollViewer()
        {
            root.Children.Add(vertical);
            root.Children.Add(new ScrollBar { Orientation = Orientation.Horizontal });
        }

        /// <summary>
        /// The offset goes straight into the vertical bar's Value, unclamped, whereas Silverlight
        /// keeps it between 0 and ScrollableHeight.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) => vertical.Value = offset;

        internal override IList<DependencyObject> VisualChildren => new DependencyObject[] { root };
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public ICommand Command { get; set; }
    }

    public class ToggleButton : ButtonBase
    {
        bool? isChecked = false;
        public bool? IsChecked { get => isChecked; set { isChecked = value; Changed(); } }
    }

    public class RangeBase : Control
    {
        double value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;

        public double Value
        {
            get => value;
            // Value is stored as given and not coerced between Minimum and Maximum, as
            // Silverlight's RangeBase does.
            set
            {
                var old = this.value;
                if (old == value) return;
                this.value = value;
                Changed();
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(old, value));
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class ScrollBar : RangeBase
    {
        public Orientation Orientation { get; set; }
    }

    public class Selector : ItemsControl
    {
        int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value) return;
                var removed = SelectedItem;
                selectedIndex = value;
                var added = SelectedItem;
                Changed();
                Changed(nameof(SelectedItem));
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                    removed == null ? Array.Empty<object>() : new[] { removed }, added == null ? Array.Empty<object>() : new[] { added }));
            }
        }

        public object SelectedItem
        {
            get
            {
                var items = Items;
                return selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null;
            }
            set => SelectedIndex = Items.IndexOf(value);
        }
    }
}
