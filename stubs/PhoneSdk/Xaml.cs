/*
 * Stand-in for Silverlight's XAML reader: builds the .xaml that an assembly embeds onto its
 * component at run time. Elements, attributes, property elements, content properties, x:Name,
 * x:Key, attached properties, event attributes bound to the root object's methods,
 * {StaticResource}, {Binding} and {TemplateBinding}. clr-namespace types are found by namespace,
 * whatever assembly the xmlns names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows.Controls", "System.Windows", "System.Windows.Shapes", "System.Windows.Media",
            "System.Windows.Media.Imaging", "System.Windows.Media.Animation", "System.Windows.Data"
        };

        /// <summary>What a piece of markup is built for: the object whose methods handle its events, the names it registers, the objects around it.</summary>
        internal class Context
        {
            public object Root;
            public Assembly Assembly;
            public Dictionary<string, object> NameScope;
            public List<object> Ancestors = new List<object>();

            public Context Snapshot()
            {
                return new Context { Root = Root, Assembly = Assembly, Ancestors = new List<object>(Ancestors) };
            }
        }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            int start = path.IndexOf(";component/", StringComparison.Ordinal);
            string resource = start < 0 ? path.TrimStart('/') : path.Substring(start + ";component/".Length);
            // The assembly named before ;component/ is never consulted: the markup is always read
            // from a manifest resource of the component's own assembly, named by the rest of the
            // path, whereas Silverlight's Application.LoadComponent loads it from the assembly the
            // Uri names.
            Assembly assembly = component.GetType().Assembly;
            XElement markup;
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    throw new IOException("No embedded markup " + resource + " in " + assembly.GetName().Name);
                }
                markup = XDocument.Load(stream).Root;
            }
            var context = new Context { Root = component, Assembly = assembly, NameScope = new Dictionary<string, object>() };
            var element = component as FrameworkElement;
            if (element != null)
            {
                element.NameScope = context.NameScope;
            }
            Fill(component, markup, context, null);
        }

        internal static object Create(XElement markup, Context context, FrameworkElement owner)
        {
            Type type = ResolveType(markup.Name, context);
            object target = Activator.CreateInstance(type);
            var template = target as FrameworkTemplate;
            if (template != null)
            {
                var targetType = markup.Attribute("TargetType");
                var controlTemplate = template as ControlTemplate;
                if (targetType != null && controlTemplate != null)
                {
                    controlTemplate.TargetType = ResolveType(PrefixedName(markup, targetType.Value), context);
                }
                template.Markup = markup.Elements().FirstOrDefault();
                template.Context = context.Snapshot();
                return template;
            }
            var setter = target as Setter;
            if (setter != null)
            {
                setter.Context = context.Snapshot();
            }
            Fill(target, markup, context, owner);
            return target;
        }

        private static void Fill(object target, XElement markup, Context context, FrameworkElement owner)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in markup.Attributes().OrderBy(a => a.Name.LocalName == "Style" ? 0 : 1))
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    continue;
                }
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (name == "Name")
                    {
                        SetProperty(target, "Name", attribute.Value);
                        if (context.NameScope != null)
                        {
                            context.NameScope[attribute.Value] = target;
                        }
                    }
                    continue;
                }
                if (name.Contains("."))
                {
                    XNamespace ns = attribute.Name.Namespace == XNamespace.None ? markup.Name.Namespace : attribute.Name.Namespace;
                    SetAttached(target, ResolveType(ns + name.Split('.')[0], context), name.Split('.')[1], Evaluate(attribute.Value, markup, context, owner));
                    continue;
                }
                EventInfo info = type.GetEvent(name);
                if (info != null)
                {
                    MethodInfo handler = context.Root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    info.AddEventHandler(target, Delegate.CreateDelegate(info.EventHandlerType, context.Root, handler));
                    continue;
                }
                if (target is Style && name == "TargetType")
                {
                    ((Style)target).TargetType = ResolveType(PrefixedName(markup, attribute.Value), context);
                    continue;
                }
                if (target is Setter && name == "Property")
                {
                    ((Setter)target).Property = QualifiedMember(markup, attribute.Value);
                    continue;
                }
                object value = Evaluate(attribute.Value, markup, context, owner);
                var binding = value as Binding;
                if (binding != null && target is FrameworkElement)
                {
                    ((FrameworkElement)target).SetBinding(name, binding);
                }
                else
                {
                    SetProperty(target, name, value);
                }
            }

            context.Ancestors.Add(target);
            foreach (XElement child in markup.Elements())
            {
                string local = child.Name.LocalName;
                if (local.Contains("."))
                {
                    Type ownerType = ResolveType(child.Name.Namespace + local.Split('.')[0], context);
                    string member = local.Split('.')[1];
                    if (ownerType.IsInstanceOfType(target))
                    {
                        PropertyInfo property = FindProperty(type, member);
                        foreach (XElement value in child.Elements())
                        {
                            AddOrSet(target, property, Create(value, context, owner), value);
                        }
                    }
                    else
                    {
                        SetAttached(target, ownerType, member, Create(child.Elements().Single(), context, owner));
                    }
                    continue;
                }
                object created = Create(child, context, owner);
                var dictionary = target as ResourceDictionary;
                if (dictionary != null)
                {
                    AddResource(dictionary, child, created);
                    continue;
                }
                AddOrSet(target, ContentProperty(type), created, child);
            }
            context.Ancestors.RemoveAt(context.Ancestors.Count - 1);

            string text = string.Concat(markup.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if (text.Length > 0)
            {
                SetProperty(target, ContentProperty(type).Name, text);
            }
        }

        /// <summary>Adds a value to a collection property, or sets the property to it.</summary>
        private static void AddOrSet(object target, PropertyInfo property, object value, XElement markup)
        {
            object current = property.GetValue(target, null);
            var dictionary = current as ResourceDictionary;
            if (dictionary != null)
            {
                AddResource(dictionary, markup, value);
                return;
            }
            var list = current as IList;
            if (list != null && !(property.CanWrite && property.PropertyType.IsInstanceOfType(value)))
            {
                list.Add(value);
                return;
            }
            SetProperty(target, property.Name, value);
        }

        private static void AddResource(ResourceDictionary dictionary, XElement markup, object value)
        {
            XAttribute key = markup.Attribute(XName.Get("Key", XamlNamespace));
            var style = value as Style;
            dictionary[key != null ? (object)key.Value : style.TargetType] = value;
        }

        private static PropertyInfo ContentProperty(Type type)
        {
            var attribute = (ContentPropertyAttribute)type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).FirstOrDefault();
            if (attribute == null)
            {
                throw new InvalidOperationException(type.Name + " takes no content");
            }
            return FindProperty(type, attribute.Name);
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            PropertyInfo property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name);
            if (property == null)
            {
                throw new InvalidOperationException(type.Name + " has no property " + name);
            }
            return property;
        }

        /// <summary>Sets a property, turning markup text or a bound value into the property's type.</summary>
        internal static void SetProperty(object target, string name, object value)
        {
            PropertyInfo property = FindProperty(target.GetType(), name);
            property.SetValue(target, ConvertTo(value, property.PropertyType), null);
        }

        /// <summary>Sets a property by name, or an attached one named Owner.Property with its namespace.</summary>
        internal static void SetMember(object target, string member, object value, Context context)
        {
            int dot = member.LastIndexOf('.');
            if (dot < 0)
            {
                SetProperty(target, member, value);
                return;
            }
            string typeName = member.Substring(0, dot);
            Type owner = AllAssemblies(context).Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            SetAttached(target, owner, member.Substring(dot + 1), value);
        }

        private static void SetAttached(object target, Type owner, string name, object value)
        {
            MethodInfo setter = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
            setter.Invoke(null, new[] { target, ConvertTo(value, setter.GetParameters()[1].ParameterType) });
        }

        private static object ConvertTo(object value, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || underlying.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is Color && typeof(Brush).IsAssignableFrom(underlying))
            {
                return new SolidColorBrush((Color)value);
            }
            if (underlying == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            string text = value as string;
            if (text == null)
            {
                return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            }
            if (underlying.IsEnum)
            {
                return Enum.Parse(underlying, text, true);
            }
            if (underlying == typeof(double))
            {
                return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (underlying == typeof(Thickness))
            {
                double[] parts = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                return parts.Length == 1 ? new Thickness(parts[0]) : parts.Length == 2 ? new Thickness(parts[0], parts[1], parts[0], parts[1]) : new Thickness(parts[0], parts[1], parts[2], parts[3]);
            }
            if (underlying == typeof(Color))
            {
                return Color.Parse(text);
            }
            if (typeof(Brush).IsAssignableFrom(underlying))
            {
                return new SolidColorBrush(Color.Parse(text));
            }
            if (underlying == typeof(FontFamily))
            {
                return new FontFamily(text);
            }
            if (underlying == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (typeof(ImageSource).IsAssignableFrom(underlying))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            // Every value becomes Underline in this stub, whatever its text; Silverlight reads the
            // decoration from the text.
            if (underlying == typeof(TextDecorationCollection))
            {
                return TextDecorations.Underline;
            }
            if (underlying == typeof(GridLength))
            {
                if (text == "Auto")
                {
                    return new GridLength(1, GridUnitType.Auto);
                }
                if (text.EndsWith("*"))
                {
                    return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                }
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
            }
            return Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture);
        }

        /// <summary>Markup text, or the value of a markup extension in braces.</summary>
        private static object Evaluate(string text, XElement markup, Context context, FrameworkElement owner)
        {
            if (!text.StartsWith("{"))
            {
                return text;
            }
            string inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOf(' ');
            string extension = space < 0 ? inner : inner.Substring(0, space);
            List<string> arguments = SplitArguments(space < 0 ? "" : inner.Substring(space + 1));
            switch (extension)
            {
                case "StaticResource":
                    return FindResource(arguments[0], context);
                case "TemplateBinding":
                    return new Binding(arguments[0]) { Source = owner };
                case "Binding":
                    var binding = new Binding();
                    // Only a bare path, Path= and Source= are read here; any other setting, such
                    // as Mode, Converter or ElementName, is dropped without error, where
                    // Silverlight applies it to the binding.
                    foreach (string argument in arguments)
                    {
                        int equals = argument.IndexOf('=');
                        if (equals < 0)
                        {
                            binding.Path = argument;
                        }
                        else if (argument.Substring(0, equals).Trim() == "Path")
                        {
                            binding.Path = argument.Substring(equals + 1).Trim();
                        }
                        else if (argument.Substring(0, equals).Trim() == "Source")
                        {
                            binding.Source = Evaluate(argument.Substring(equals + 1).Trim(), markup, context, owner);
                        }
                    }
                    return binding;
                // Any other extension, {x:Null} among them, throws NotSupportedException in this
                // stub, while Silverlight's reader supports it.
                default:
                    throw new NotSupportedException("Markup extension " + extension);
            }
        }

        private static List<string> SplitArguments(string text)
        {
            var arguments = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                depth += text[i] == '{' ? 1 : text[i] == '}' ? -1 : 0;
                if (text[i] == ',' && depth == 0)
                {
                    arguments.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            if (text.Trim().Length > 0)
            {
                arguments.Add(text.Substring(start).Trim());
            }
            return arguments;
        }

        private static object FindResource(string key, Context context)
        {
            for (int i = context.Ancestors.Count - 1; i >= 0; i--)
            {
                var element = context.Ancestors[i] as FrameworkElement;
                var application = context.Ancestors[i] as Application;
                ResourceDictionary resources = element != null ? element.Resources : application != null ? application.Resources : null;
                if (resources != null && resources.Contains(key))
                {
                    return resources[key];
                }
            }
            object value = Application.Current != null ? Application.Current.Resources[key] : null;
            if (value == null)
            {
                // A key found nowhere throws KeyNotFoundException here; Silverlight reports a
                // missing StaticResource as a XamlParseException instead.
                throw new KeyNotFoundException("No resource " + key);
            }
            return value;
        }

        private static XName PrefixedName(XElement markup, string text)
        {
            int colon = text.IndexOf(':');
            XNamespace ns = colon < 0 ? markup.GetDefaultNamespace() : markup.GetNamespaceOfPrefix(text.Substring(0, colon));
            return ns + text.Substring(colon + 1);
        }

        /// <summary>"prefix:Owner.Property" as "Clr.Namespace.Owner.Property"; a plain name stays as it is.</summary>
        private static string QualifiedMember(XElement markup, string text)
        {
            if (!text.Contains("."))
            {
                return text;
            }
            XName name = PrefixedName(markup, text);
            return ClrNamespaces(name.NamespaceName).First() + "." + name.LocalName;
        }

        private static IEnumerable<string> ClrNamespaces(string xmlNamespace)
        {
            if (xmlNamespace.StartsWith("clr-namespace:"))
            {
                return new[] { xmlNamespace.Substring("clr-namespace:".Length).Split(';')[0] };
            }
            return PresentationClrNamespaces;
        }

        private static IEnumerable<Assembly> AllAssemblies(Context context)
        {
            var assemblies = new List<Assembly> { context.Assembly, typeof(UIElement).Assembly };
            AssemblyLoadContext loadContext = AssemblyLoadContext.GetLoadContext(context.Assembly);
            if (loadContext != null)
            {
                assemblies.AddRange(loadContext.Assemblies);
            }
            assemblies.AddRange(AssemblyLoadContext.Default.Assemblies);
            return assemblies.Distinct();
        }

        private static Type ResolveType(XName name, Context context)
        {
            IEnumerable<Assembly> assemblies = name.NamespaceName == PresentationNamespace ? new[] { typeof(UIElement).Assembly } : AllAssemblies(context);
            foreach (string clrNamespace in ClrNamespaces(name.NamespaceName))
            {
                foreach (Assembly assembly in assemblies)
                {
                    Type type = assembly.GetType(clrNamespace + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new TypeLoadException("No type for " + name);
        }
    }
}
