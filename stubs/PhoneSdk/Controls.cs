/*
 * Stand-in for Silverlight's System.Windows.Controls on the phone: panels, text, buttons, lists
 * and their item containers, with the members the project's files and views use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class Control : FrameworkElement
    {
        private ControlTemplate template;
        private UIElement templateRoot;

        public Control()
        {
            IsEnabled = true;
        }

        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>Each control gets its own copy of the template, with the control as its parent.</summary>
        public ControlTemplate Template
        {
            get { return template; }
            set
            {
                template = value;
                // The template is built as soon as it is set, and no OnApplyTemplate call follows.
                // Silverlight builds it later, when the control applies its template during
                // layout.
                templateRoot = value == null ? null : value.LoadContent(this);
                var root = templateRoot as FrameworkElement;
                if (root != null)
                {
                    root.Parent = this;
                    root.UpdateBindings();
                }
            }
        }

        public override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (templateRoot != null)
                {
                    yield return templateRoot;
                }
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                var old = content as FrameworkElement;
                if (old != null && old.Parent == this)
                {
                    old.Parent = null;
                }
                content = value;
                var element = value as FrameworkElement;
                if (element != null)
                {
                    element.Parent = this;
                    element.UpdateBindings();
                }
            }
        }

        public override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                foreach (UIElement child in base.VisualChildren)
                {
                    yield return child;
                }
                // Content that is not an element, such as a string, adds no child here.
                // Silverlight shows such content through a TextBlock that it makes.
                if (content is UIElement)
                {
                    yield return (UIElement)content;
                }
            }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal void PerformClick()
        {
            OnClick();
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            Adopt(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            Leave(this[index]);
            base.SetItem(index, item);
            Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            Leave(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                Leave(item);
            }
            base.ClearItems();
        }

        private void Adopt(UIElement item)
        {
            var element = item as FrameworkElement;
            if (element != null)
            {
                element.Parent = owner;
                element.UpdateBindings();
            }
        }

        private void Leave(UIElement item)
        {
            var element = item as FrameworkElement;
            if (element != null && element.Parent == owner)
            {
                element.Parent = null;
            }
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public Brush Background { get; set; }
        public UIElementCollection Children { get; private set; }

        public override IEnumerable<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
            : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);

        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static int GetRow(FrameworkElement element)
        {
            return (int)element.GetValue(RowProperty);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }

        public static int GetColumn(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnProperty);
        }
    }

    /// <summary>
    /// Text written inside a TextBlock element sets Text here. Silverlight's TextBlock takes that
    /// text as Inlines, which this stub does not have.
    /// </summary>
    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string text = "";

        public event TextChangedEventHandler TextChanged;

        /// <summary>Raises TextChanged when the text changes, whether the user or the code changes it.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                string old = text;
                text = value ?? "";
                if (old != text && TextChanged != null)
                {
                    TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
                }
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }

        public void ScrollToVerticalOffset(double offset)
        {
            // The offset is set at once and kept only from going below zero. Silverlight also
            // limits it to the scrollable height and applies it at the next layout pass.
            VerticalOffset = Math.Max(0, offset);
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ItemCollection : ObservableCollection<object>
    {
    }

    /// <summary>A list: its items come from ItemsSource or Items; an item that is not an element gets a container made from ItemTemplate.</summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        private DataTemplate itemTemplate;
        private List<UIElement> containers;

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += Items_CollectionChanged;
        }

        public ItemCollection Items { get; private set; }

        public string DisplayMemberPath { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            // Changes inside the ItemsSource collection are not watched here, so Containers keeps
            // the old rows until ItemsSource or ItemTemplate is set again. Silverlight updates the
            // list when the source raises CollectionChanged. Silverlight also throws when Items
            // and ItemsSource are used together, but here ItemsSource wins without a word.
            set
            {
                itemsSource = value;
                containers = null;
                OnItemsChanged();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                containers = null;
            }
        }

        /// <summary>The items as the list holds them.</summary>
        public IList<object> ItemList
        {
            get { return itemsSource != null ? itemsSource.Cast<object>().ToList() : Items.ToList(); }
        }

        /// <summary>One element an item, made when first asked for.</summary>
        public IList<UIElement> Containers
        {
            get
            {
                if (containers == null)
                {
                    containers = ItemList.Select(MakeContainer).ToList();
                }
                return containers;
            }
        }

        public override IEnumerable<UIElement> VisualChildren
        {
            get { return base.VisualChildren.Concat(Containers); }
        }

        /// <summary>The text an item shows without a template.</summary>
        public string DisplayText(object item)
        {
            if (item != null && !string.IsNullOrEmpty(DisplayMemberPath))
            {
                var property = item.GetType().GetProperty(DisplayMemberPath);
                if (property != null)
                {
                    return Convert.ToString(property.GetValue(item, null));
                }
            }
            var content = item as ContentControl;
            return Convert.ToString(content != null ? content.Content : item);
        }

        private UIElement MakeContainer(object item)
        {
            var element = item as FrameworkElement;
            if (element != null)
            {
                element.Parent = this;
                return element;
            }
            ContentControl container = MakeItemContainer();
            container.Parent = this;
            container.DataContext = item;
            container.Content = itemTemplate != null ? (object)itemTemplate.LoadContent(container) : DisplayText(item);
            return container;
        }

        protected virtual ContentControl MakeItemContainer()
        {
            return new ContentControl();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FrameworkElement old in e.OldItems.OfType<FrameworkElement>())
                {
                    if (old.Parent == this)
                    {
                        old.Parent = null;
                    }
                }
            }
            containers = null;
            OnItemsChanged();
        }

        protected virtual void OnItemsChanged()
        {
        }
    }

    /// <summary>A list with one selected item; setting the selection in code raises SelectionChanged too.</summary>
    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { Select(value, true); }
        }

        public object SelectedItem
        {
            get
            {
                IList<object> items = ItemList;
                return selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null;
            }
            set { Select(ItemList.IndexOf(value), true); }
        }

        /// <summary>Whether the list always keeps an item selected while it has any, as pivots and pickers do.</summary>
        protected virtual bool AlwaysSelected
        {
            get { return false; }
        }

        private void Select(int index, bool raise)
        {
            if (index == selectedIndex)
            {
                return;
            }
            object old = SelectedItem;
            selectedIndex = index;
            if (raise && SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, SelectedItem == null ? new object[0] : new[] { SelectedItem }));
            }
        }

        protected override void OnItemsChanged()
        {
            int count = ItemList.Count;
            // Every change to the items clears the selection here, or moves it to the first item
            // for lists that always keep one selected, and SelectionChanged is not raised.
            // Silverlight keeps the selected item when other items are added or removed.
            if (selectedIndex >= count || (AlwaysSelected && selectedIndex < 0))
            {
                Select(AlwaysSelected && count > 0 ? 0 : -1, false);
            }
            else if (!AlwaysSelected)
            {
                Select(-1, false);
            }
        }
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class ListBox : Selector
    {
        protected override ContentControl MakeItemContainer()
        {
            return new ListBoxItem();
        }
    }
}
