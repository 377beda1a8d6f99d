// Stand-in for Silverlight's XAML reader behind Application.LoadComponent: it builds an embedded XAML file's
// objects onto its x:Class instance. Elements come from their xmlns (clr-namespace, or the presentation
// namespace searched in this stand-in's System.Windows namespaces); attributes set properties, attached
// properties and events (bound to the component's methods); content and property elements, x:Key resources,
// {StaticResource} and {Binding Path} one-way or two-way (dotted paths, Source) that follow PropertyChanged.
// DataTemplates are kept, not expanded.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    sealed class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationNamespaces =
            { "System.Windows.Controls", "System.Windows", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Media.Imaging" };

        readonly object component;
        readonly Dictionary<string, object> names = new();

        XamlLoader(object component) { this.component = component; }

        internal static XDocument Read(Assembly assembly, Uri uri)
        {
            // The URI, minus its query, is taken as a manifest resource name in the component's
            // own assembly; Silverlight instead reads it as /Assembly;component/path and loads the
            // file from that assembly's resources.
            var name = uri.OriginalString.Split('?')[0];
            using var stream = assembly.GetManifestResourceStream(name) ?? throw new InvalidOperationException("No XAML resource " + name);
            return XDocument.Load(stream);
        }

        internal static void Load(object component, Uri uri)
        {
            var loader = new XamlLoader(component);
            if (component is FrameworkElement element) element.NameScope = loader.names;
            loader.Fill(component, Read(component.GetType().Assembly, uri).Root);
        }

        void Fill(object target, XElement element)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
                SetMember(target, element, attribute.Name, attribute.Value);
            var name = (string)element.Attribute(X + "Name") ?? (string)element.Attribute("Name");
            if (name != null)
            {
                names[name] = target;
                if (target is FrameworkElement fe) fe.Name = name;
            }
            // Only child elements are read; text inside an element is dropped, where Silverlight's
            // reader assigns it to the content property.
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    FillProperty(target, child);
                    continue;
                }
                var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>()
                    ?? throw new InvalidOperationException(target.GetType() + " takes no content");
                Assign(target, target.GetType().GetProperty(content.Name), Create(child), child);
            }
        }

        void FillProperty(object target, XElement element)
        {
            var property = target.GetType().GetProperty(element.Name.LocalName.Split('.')[1])
                ?? throw new InvalidOperationException("Unknown property " + element.Name);
            foreach (var child in element.Elements()) Assign(target, property, Create(child), child);
        }

        // A collection property takes the value as an item (a dictionary by its x:Key); any other is set to it.
        static void Assign(object target, PropertyInfo property, object value, XElement element)
        {
            switch (property.GetValue(target))
            {
                case ResourceDictionary resources: resources.Add((string)element.Attribute(X + "Key"), value); break;
                case IList list when property.PropertyType != typeof(object): list.Add(value); break;
                default: property.SetValue(target, value); break;
            }
        }

        object Create(XElement element)
        {
            var type = ResolveType(element.Name);
            if (type == typeof(DataTemplate)) return new DataTemplate { Template = element };
            var value = Activator.CreateInstance(type);
            Fill(value, element);
            return value;
        }

        static Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            var candidates = ns == Presentation ? PresentationNamespaces
                : ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : Array.Empty<string>();
            // Only assemblies already loaded are searched and any assembly= part of a
            // clr-namespace is ignored, whereas Silverlight loads the named assembly; the first
            // namespace that has the name wins.
            return candidates.SelectMany(n => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n + "." + name.LocalName)))
                .FirstOrDefault(t => t != null) ?? throw new InvalidOperationException("Unknown XAML element " + name);
        }

        void SetMember(object target, XElement element, XName name, string value)
        {
            var parts = name.LocalName.Split('.');
            if (parts.Length == 2)
            {
                var owner = ResolveType((name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : name.Namespace) + parts[0]);
                // The value is always parsed as plain text, so {StaticResource} or {Binding} on an
                // attached property is not resolved as Silverlight's reader would.
                var dp = (DependencyProperty)owner.GetField(parts[1] + "Property").GetValue(null);
                ((DependencyObject)target).SetValue(dp, Parse(value, dp.PropertyType));
                return;
            }
            var type = target.GetType();
            var evt = type.GetEvent(name.LocalName);
            if (evt != null)
            {
                var method = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException("No handler " + value);
                evt.AddEventHandler(target, method.CreateDelegate(evt.EventHandlerType, component));
                return;
            }
            var property = type.GetProperty(name.LocalName) ?? throw new InvalidOperationException("Unknown property " + name + " of " + type);
            if (!value.StartsWith('{'))
                property.SetValue(target, Parse(value, property.PropertyType));
            else if (value.StartsWith("{Binding"))
                new Binding((FrameworkElement)target, property, Arguments(value));
            else
                property.SetValue(target, Extension(value));
        }

        // The arguments of a markup extension: the positional one under "", the others by name.
        static Dictionary<string, string> Arguments(string text)
        {
            var args = new Dictionary<string, string>();
            var body = text.Substring(1, text.Length - 2);
            int space = body.IndexOf(' ');
            if (space < 0) return args;
            int depth = 0, start = space + 1;
            for (int i = start; i <= body.Length; i++)
            {
                if (i < body.Length && (body[i] == '{' || body[i] == '}')) depth += body[i] == '{' ? 1 : -1;
                if (i < body.Length && (body[i] != ',' || depth > 0)) continue;
                var arg = body.Substring(start, i - start).Trim();
                int eq = arg.IndexOf('=');
                if (eq < 0 || arg.StartsWith('{')) args[""] = arg;
                else args[arg.Substring(0, eq).Trim()] = arg.Substring(eq + 1).Trim();
                start = i + 1;
            }
            return args;
        }

        internal static object Extension(string text)
        {
            // Only StaticResource is known, so others such as {x:Null} throw; its key is looked up
            // in the application's resources alone, not first in the enclosing elements' resources
            // as Silverlight does.
            if (!text.StartsWith("{StaticResource ")) throw new InvalidOperationException("Unknown markup extension " + text);
            var key = Arguments(text)[""];
            return Application.Current.Resources.Contains(key) ? Application.Current.Resources[key] : throw new InvalidOperationException("No resource " + key);
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (value is string text) return Parse(text, type);
            if (type == typeof(string)) return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        static object Parse(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var numbers = () => text.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Color)) return ParseColor(text);
            if (type == typeof(Brush)) return new SolidColorBrush(ParseColor(text));
            if (type == typeof(Thickness))
            {
                var n = numbers();
                return n.Length == 1 ? new Thickness(n[0]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
                return text == "Auto" ? new GridLength(1, GridUnitType.Auto)
                    : text.EndsWith('*') ? new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star)
                    : new GridLength(numbers()[0], GridUnitType.Pixel);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static Color ParseColor(string text)
        {
            if (!text.StartsWith('#')) return (Color)typeof(Colors).GetProperty(text).GetValue(null);
            var argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber) | (text.Length == 7 ? 0xFF000000 : 0);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }

    // {Binding}: puts the source's value into the target property whenever a step of the path changes, and with
    // Mode=TwoWay puts the target's new values back into the source.
    sealed class Binding
    {
        readonly FrameworkElement target;
        readonly PropertyInfo property;
        readonly string[] path;
        readonly object source;
        readonly List<(INotifyPropertyChanged Owner, PropertyChangedEventHandler Handler)> hooks = new();
        bool updating;

        internal Binding(FrameworkElement target, PropertyInfo property, Dictionary<string, string> args)
        {
            this.target = target;
            this.property = property;
            // Only Path, Source and Mode are read; other arguments such as Converter or
            // ElementName are ignored, where Silverlight applies them.
            var path = args.GetValueOrDefault("Path") ?? args.GetValueOrDefault("");
            this.path = string.IsNullOrEmpty(path) ? Array.Empty<string>() : path.Split('.');
            if (args.TryGetValue("Source", out var source))
                this.source = XamlLoader.Extension(source);
            else
                target.DataContextChanged += Refresh;
            if (args.GetValueOrDefault("Mode") == "TwoWay")
                target.PropertyValueChanged += name =>
                {
                    // The source is written on every change of the target property, whereas
                    // Silverlight writes a TextBox's Text back only when the box loses focus.
                    if (name == property.Name && !updating) Push();
                };
            Refresh();
        }

        object Root => source ?? (property.Name == nameof(FrameworkElement.DataContext) ? target.Parent?.DataContext : target.DataContext);

        void Refresh()
        {
            // A change raised off the UI thread is moved onto it here; Silverlight's binding
            // throws UnauthorizedAccessException instead.
            if (!target.CheckAccess())
            {
                target.Dispatcher.BeginInvoke(Refresh);
                return;
            }
            foreach (var (owner, handler) in hooks) owner.PropertyChanged -= handler;
            hooks.Clear();
            var value = Root;
            foreach (var step in path)
            {
                if (value == null) break;
                if (value is INotifyPropertyChanged owner)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step) Refresh();
                    };
                    owner.PropertyChanged += handler;
                    hooks.Add((owner, handler));
                }
                value = value.GetType().GetProperty(step)?.GetValue(value);
            }
            updating = true;
            try
            {
                property.SetValue(target, XamlLoader.Convert(value, property.PropertyType));
            }
            finally
            {
                updating = false;
            }
        }

        void Push()
        {
            var owner = Root;
            foreach (var step in path.Take(path.Length - 1))
                owner = owner?.GetType().GetProperty(step)?.GetValue(owner);
            var sourceProperty = path.Length == 0 ? null : owner?.GetType().GetProperty(path[^1]);
            if (sourceProperty?.CanWrite == true)
                sourceProperty.SetValue(owner, XamlLoader.Convert(property.GetValue(target), sourceProperty.PropertyType));
        }
    }
}
