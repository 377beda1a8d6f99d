// Stand-in for Silverlight's System.Windows core on Windows Phone 7: dependency objects, elements and their
// DataContext, the application object with the phone theme's resources, Deployment's dispatcher, MessageBox.
// Nothing is rendered or laid out.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public sealed class DependencyProperty
    {
        internal string Name;
        internal Type PropertyType;
        internal object DefaultValue;

        /// <summary>
        /// ownerType is ignored and nothing is registered; each call just returns a new property
        /// object that carries the name, type and default.
        /// </summary>
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
            => new DependencyProperty { Name = name, PropertyType = propertyType, DefaultValue = typeMetadata?.DefaultValue };
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public object DefaultValue { get; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new();

        // Raised with the property's name when a value that a two-way binding can follow changes.
        internal event Action<string> PropertyValueChanged;

        public Dispatcher Dispatcher => Deployment.Current.Dispatcher;

        public bool CheckAccess() => Dispatcher.CheckAccess();

        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out var v) ? v : dp.DefaultValue;

        public void SetValue(DependencyProperty dp, object value)
        {
            // No thread check: Silverlight throws UnauthorizedAccessException when a dependency
            // property is set off the UI thread; the value's type is not checked either, and the
            // change is reported even when the value is the same.
            values[dp] = value;
            Changed(dp.Name);
        }

        protected void Changed([CallerMemberName] string name = null) => PropertyValueChanged?.Invoke(name);
    }

    public enum TextWrapping { NoWrap, Wrap }

    public class UIElement : DependencyObject
    {
        public double Opacity { get; set; } = 1;
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        bool hasDataContext;
        readonly List<FrameworkElement> children = new();

        // The names of a loaded XAML file, kept on its root element.
        internal Dictionary<string, object> NameScope;

        public event RoutedEventHandler Loaded;
        internal event Action DataContextChanged;

        public string Name { get; set; }
        public Thickness Margin { get; set; }
        public Style Style { get; set; }
        public FrameworkElement Parent { get; private set; }

        // Inherited from the parent until set here.
        public object DataContext
        {
            get => hasDataContext ? dataContext : Parent?.DataContext;
            set
            {
                dataContext = value;
                hasDataContext = true;
                OnDataContextChanged();
            }
        }

        internal void SetParent(FrameworkElement parent)
        {
            Parent?.children.Remove(this);
            Parent = parent;
            parent?.children.Add(this);
            if (!hasDataContext) OnDataContextChanged();
        }

        void OnDataContextChanged()
        {
            DataContextChanged?.Invoke();
            foreach (var child in children.ToArray())
                if (!child.hasDataContext) child.OnDataContextChanged();
        }

        public object FindName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.NameScope != null) return e.NameScope.GetValueOrDefault(name);
            return null;
        }

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());

        internal virtual IList<DependencyObject> VisualChildren => Array.Empty<DependencyObject>();
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
    }

    // Kept as markup: templates are not expanded.
    public class DataTemplate : DependencyObject
    {
        internal Xml.Linq.XElement Template;
    }

    public class ResourceDictionary
    {
        readonly Dictionary<object, object> items = new();
        public object this[object key] { get => items.GetValueOrDefault(key); set => items[key] = value; }
        public void Add(object key, object value) => items.Add(key, value);
        public bool Contains(object key) => items.ContainsKey(key);
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            foreach (var (name, color) in PhoneTheme.Brushes) Resources.Add(name, new SolidColorBrush(color));
            // Each text style is an empty Style for TextBlock, with none of the theme's font
            // settings.
            foreach (var name in PhoneTheme.TextStyles) Resources.Add(name, new Style(typeof(TextBlock)));
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);

        internal bool OnUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    // The dark phone theme's brushes and the text styles that the pages name.
    static class PhoneTheme
    {
        internal static readonly (string, Color)[] Brushes =
        {
            ("PhoneForegroundBrush", Colors.White), ("PhoneBackgroundBrush", Colors.Black),
            ("PhoneSubtleBrush", Color.FromArgb(153, 255, 255, 255)), ("PhoneChromeBrush", Color.FromArgb(255, 31, 31, 31)),
            ("PhoneBorderBrush", Color.FromArgb(191, 255, 255, 255)), ("PhoneDisabledBrush", Color.FromArgb(102, 255, 255, 255)),
            ("PhoneContrastBackgroundBrush", Colors.White), ("PhoneContrastForegroundBrush", Colors.Black),
            ("PhoneTextBoxBrush", Color.FromArgb(191, 255, 255, 255)), ("PhoneTextBoxEditBackgroundBrush", Colors.White),
            ("PhoneTextBoxForegroundBrush", Colors.Black), ("PhoneTextBoxEditBorderBrush", Colors.White),
            ("PhoneTextBoxSelectionForegroundBrush", Colors.White), ("PhoneTextCaretBrush", Colors.Black),
            ("PhoneAccentBrush", Color.FromArgb(255, 27, 161, 226)),
        };

        internal static readonly string[] TextStyles = { "PhoneTextNormalStyle", "PhoneTextTitle1Style", "PhoneTextSubtleStyle" };
    }

    public sealed class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public enum MessageBoxResult { None, OK }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            // Prints the text and returns OK at once, whereas the phone shows a dialog and blocks
            // until the user dismisses it.
            Console.WriteLine("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        /// <summary>
        /// Has no effect here; on the phone, setting it shows the frame-rate counters.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string html) => WebUtility.HtmlDecode(html);
    }
}
