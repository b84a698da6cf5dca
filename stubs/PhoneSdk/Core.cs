/*
 * Stand-in for Silverlight's System.Windows core as the phone SDK has it: dependency properties,
 * elements, styles, templates, resources, bindings and the Application object. No layout and no
 * drawing: the phone host prints what an element shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata);
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata.DefaultValue != null || !PropertyType.IsValueType)
                {
                    return Metadata.DefaultValue;
                }
                return Activator.CreateInstance(PropertyType);
            }
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        /// <summary>
        /// SetValue stores a value of any type without checking it against the property's type,
        /// unlike Silverlight, which throws an ArgumentException when the value cannot be held by
        /// the property.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value) && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
            }
        }

        /// <summary>The attached values set on this object, for the host's walk.</summary>
        internal IEnumerable<object> AttachedValues
        {
            get { return values.Values; }
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum TextAlignment
    {
        Center,
        Left,
        Right,
        Justify
    }

    public enum TextWrapping
    {
        NoWrap,
        Wrap
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class PropertyPath
    {
        public PropertyPath(object parameter)
        {
            Property = parameter as DependencyProperty;
            Path = Property != null ? Property.Name : Convert.ToString(parameter);
        }

        public string Path { get; private set; }
        internal DependencyProperty Property { get; private set; }
    }

    public class TextDecorationCollection
    {
    }

    public static class TextDecorations
    {
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection();
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        private Transform renderTransform = new MatrixTransform();

        public event EventHandler<GestureEventArgs> Tap;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        public Visibility Visibility { get; set; }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return renderTransform; }
            set { renderTransform = value ?? new MatrixTransform(); }
        }

        public Projection Projection { get; set; }

        /// <summary>The elements inside this one, in order, for routing, bindings and the host's screen.</summary>
        public virtual IEnumerable<UIElement> VisualChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        internal virtual UIElement RouteParent
        {
            get { return null; }
        }

        /// <summary>A finger goes down on this element; the event bubbles up to the page.</summary>
        public void Press()
        {
            var e = new MouseButtonEventArgs { OriginalSource = this };
            for (UIElement element = this; element != null; element = element.RouteParent)
            {
                if (element.MouseLeftButtonDown != null)
                {
                    element.MouseLeftButtonDown(element, e);
                }
            }
        }

        /// <summary>The finger is lifted again.</summary>
        public void Release()
        {
            var e = new MouseButtonEventArgs { OriginalSource = this };
            for (UIElement element = this; element != null; element = element.RouteParent)
            {
                if (element.MouseLeftButtonUp != null)
                {
                    element.MouseLeftButtonUp(element, e);
                }
            }
        }

        /// <summary>A tap: press, release, then Tap bubbling up until handled, then a button's click.</summary>
        public void PerformTap()
        {
            Press();
            Release();
            var e = new GestureEventArgs { OriginalSource = this };
            for (UIElement element = this; element != null && !e.Handled; element = element.RouteParent)
            {
                if (element.Tap != null)
                {
                    element.Tap(element, e);
                }
            }
            var button = this as ButtonBase;
            if (button != null && button.IsEnabled)
            {
                button.PerformClick();
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool hasDataContext;
        private Style style;
        private ResourceDictionary resources;
        private readonly Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();
        private INotifyPropertyChanged boundSource;
        internal Dictionary<string, object> NameScope;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public event RoutedEventHandler Loaded;

        public string Name { get; set; }
        public object Tag { get; set; }
        public Thickness Margin { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public XmlLanguage Language { get; set; }

        /// <summary>The element that holds this one: a panel, a content control, a list.</summary>
        public DependencyObject Parent { get; internal set; }

        /// <summary>Where a DataContext is inherited from when Parent is not set, e.g. a context menu's owner.</summary>
        internal FrameworkElement InheritanceParent { get; set; }

        internal override UIElement RouteParent
        {
            get { return (Parent as UIElement) ?? InheritanceParent; }
        }

        /// <summary>Without a layout pass, an element without a height stretches to its parent's; the phone's screen is 800 high.</summary>
        public double ActualHeight
        {
            get
            {
                if (!double.IsNaN(Height))
                {
                    return Height;
                }
                var parent = RouteParent as FrameworkElement;
                return parent != null ? parent.ActualHeight : 800;
            }
        }

        public object DataContext
        {
            get
            {
                if (hasDataContext)
                {
                    return dataContext;
                }
                var parent = RouteParent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }
            set
            {
                dataContext = value;
                hasDataContext = true;
                UpdateBindings();
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null)
                {
                    resources = new ResourceDictionary();
                }
                return resources;
            }
            set { resources = value; }
        }

        public Style Style
        {
            get { return style; }
            set
            {
                style = value;
                if (value != null)
                {
                    value.ApplyTo(this);
                }
            }
        }

        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element.RouteParent as FrameworkElement)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found))
                {
                    return found;
                }
            }
            return Find(this, name);
        }

        private static object Find(UIElement element, string name)
        {
            var framework = element as FrameworkElement;
            if (framework != null && framework.Name == name)
            {
                return framework;
            }
            foreach (UIElement child in element.VisualChildren)
            {
                object found = Find(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal void SetBinding(string property, Binding binding)
        {
            bindings[property] = binding;
            UpdateBinding(property, binding);
        }

        /// <summary>Sets each bound property from its source, here and below, and follows the source's changes.</summary>
        public void UpdateBindings()
        {
            foreach (var pair in bindings.ToList())
            {
                UpdateBinding(pair.Key, pair.Value);
            }
            var source = DataContext as INotifyPropertyChanged;
            if (source != boundSource)
            {
                if (boundSource != null)
                {
                    boundSource.PropertyChanged -= Source_PropertyChanged;
                }
                boundSource = bindings.Count > 0 ? source : null;
                if (boundSource != null)
                {
                    boundSource.PropertyChanged += Source_PropertyChanged;
                }
            }
            foreach (UIElement child in VisualChildren.ToList())
            {
                var element = child as FrameworkElement;
                if (element != null)
                {
                    element.UpdateBindings();
                }
            }
            foreach (var attached in AttachedValues.OfType<FrameworkElement>())
            {
                attached.UpdateBindings();
            }
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var pair in bindings.ToList())
            {
                if (pair.Value.Source == null && (pair.Value.Path == e.PropertyName || string.IsNullOrEmpty(e.PropertyName)))
                {
                    UpdateBinding(pair.Key, pair.Value);
                }
            }
        }

        private void UpdateBinding(string property, Binding binding)
        {
            object source = binding.Source ?? DataContext;
            if (source == null)
            {
                return;
            }
            object value = source;
            foreach (string part in (binding.Path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PropertyInfo info = value.GetType().GetProperty(part);
                if (info == null)
                {
                    return;
                }
                value = info.GetValue(value, null);
                if (value == null)
                {
                    break;
                }
            }
            XamlReader.SetProperty(this, property, value);
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs { OriginalSource = this });
            }
            foreach (FrameworkElement child in VisualChildren.OfType<FrameworkElement>().ToList())
            {
                child.RaiseLoaded();
            }
        }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style()
        {
            Setters = new List<Setter>();
        }

        public Style(Type targetType)
            : this()
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public List<Setter> Setters { get; private set; }

        internal void ApplyTo(FrameworkElement element)
        {
            if (BasedOn != null)
            {
                BasedOn.ApplyTo(element);
            }
            foreach (Setter setter in Setters)
            {
                setter.ApplyTo(element);
            }
        }
    }

    public class Setter
    {
        /// <summary>The property's name, or Owner.Name for an attached property.</summary>
        public string Property { get; set; }
        public object Value { get; set; }

        internal XamlReader.Context Context { get; set; }

        internal void ApplyTo(FrameworkElement element)
        {
            XamlReader.SetMember(element, Property, Value, Context);
        }
    }

    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        /// <summary>A key not found here is looked up in the application's resources.</summary>
        public object this[object key]
        {
            get
            {
                object value;
                if (items.TryGetValue(key, out value))
                {
                    return value;
                }
                if (Application.Current != null && Application.Current.Resources != this)
                {
                    return Application.Current.Resources[key];
                }
                return null;
            }
            set { items[key] = value; }
        }

        public void Add(object key, object value)
        {
            items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return items.ContainsKey(key);
        }
    }

    /// <summary>Markup kept to be made anew for each use.</summary>
    public abstract class FrameworkTemplate
    {
        internal XElement Markup { get; set; }
        internal XamlReader.Context Context { get; set; }

        internal UIElement LoadContent(FrameworkElement owner)
        {
            return (UIElement)XamlReader.Create(Markup, Context, owner);
        }
    }

    /// <summary>One copy a list item.</summary>
    public class DataTemplate : FrameworkTemplate
    {
    }

    /// <summary>One copy a control.</summary>
    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Application
    {
        /// <summary>Made with the phone's theme: the dark theme and the phone's accent colour.</summary>
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            Host = new SilverlightHost();
            ApplicationLifetimeObjects = new List<object>();
            PhoneStub.Theme.Fill(Resources);
        }

        /// <summary>The running application; the host sets it when a process of the app or its agent starts or ends.</summary>
        public static Application Current { get; set; }

        public ResourceDictionary Resources { get; set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Reads the .xaml that the component's assembly embeds and builds it onto the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlReader.LoadComponent(component, resourceLocator);
        }
    }
}

namespace System.Windows.Data
{
    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
        public object Source { get; set; }
    }
}

namespace System.Windows.Markup
{
    public class XmlLanguage
    {
        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            // The tag is ignored and each call gives a new, empty language object, unlike
            // Silverlight, which returns the language for the given tag.
            return new XmlLanguage();
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Threading
{
    /// <summary>Ticks only when the host lets time pass.</summary>
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> running = new List<DispatcherTimer>();
        private TimeSpan due;

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return running.Contains(this); }
        }

        public void Start()
        {
            due = Interval;
            if (!running.Contains(this))
            {
                running.Add(this);
            }
        }

        public void Stop()
        {
            running.Remove(this);
        }

        /// <summary>Host-facing: lets the given time pass, ticking each running timer as often as it falls due.</summary>
        public static void Pass(TimeSpan time)
        {
            foreach (DispatcherTimer timer in running.ToList())
            {
                TimeSpan left = time;
                while (timer.IsEnabled && timer.Interval > TimeSpan.Zero && left >= timer.due)
                {
                    left -= timer.due;
                    timer.due = timer.Interval;
                    if (timer.Tick != null)
                    {
                        timer.Tick(timer, EventArgs.Empty);
                    }
                }
                timer.due -= left;
            }
        }

        /// <summary>Host-facing: the process that ran the timers ended.</summary>
        public static void StopAll()
        {
            running.Clear();
        }
    }
}
