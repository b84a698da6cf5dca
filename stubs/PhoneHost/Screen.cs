/*
 * The phone's screen as text: what the current page shows, element by element, with the pivot's
 * selected page only, hub tiles and list rows by their item's key, and the application bar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Screen
    {
        private readonly TextWriter output;

        public Screen(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>The elements the user can see, or all of them with hidden ones too: a pivot shows its selected page only.</summary>
        public static IEnumerable<UIElement> Elements(UIElement root, bool all = false)
        {
            if (root == null || (!all && root.Visibility == Visibility.Collapsed))
            {
                yield break;
            }
            yield return root;
            var pivot = root as Pivot;
            IEnumerable<UIElement> children = pivot != null && !all ? new[] { pivot.SelectedItem as UIElement } : root.VisualChildren;
            foreach (UIElement child in children)
            {
                foreach (UIElement element in Elements(child, all))
                {
                    yield return element;
                }
            }
        }

        public static string KeyOf(object item)
        {
            var property = item == null ? null : item.GetType().GetProperty("Key");
            return property == null ? null : Convert.ToString(property.GetValue(item, null));
        }

        public void Show(PhoneApplicationPage page)
        {
            output.WriteLine("== " + page.GetType().Name + " ==");
            Print(page, "");
            ApplicationBar bar = page.ApplicationBar;
            if (bar != null)
            {
                output.WriteLine(!bar.IsVisible ? "app bar: hidden" : "app bar" + (bar.Mode == ApplicationBarMode.Minimized ? " (minimized)" : "") + ": " + string.Join(" ", bar.Buttons.OfType<ApplicationBarIconButton>().Select(b => "[" + b.Text + (b.IsEnabled ? "" : " (disabled)") + "]")));
            }
            ProgressIndicator progress = SystemTray.GetProgressIndicator(page);
            if (progress != null && progress.IsVisible)
            {
                output.WriteLine("progress: " + progress.Text);
            }
        }

        private void Print(UIElement element, string indent)
        {
            if (element == null || element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            string name = element is FrameworkElement && ((FrameworkElement)element).Name != null ? " " + ((FrameworkElement)element).Name : "";
            var pivot = element as Pivot;
            if (pivot != null)
            {
                output.WriteLine(indent + "pivot" + name + " \"" + pivot.Title + "\": " + string.Join(" | ", pivot.ItemList.OfType<PivotItem>().Select((p, i) => i == pivot.SelectedIndex ? "[" + p.Header + "]" : Convert.ToString(p.Header))));
                Print(pivot.SelectedItem as UIElement, indent + "  ");
                return;
            }
            var tile = element as HubTile;
            if (tile != null)
            {
                output.WriteLine(indent + "tile " + tile.Tag + ": " + tile.Notification + " | " + tile.Title + " | " + tile.Message + (tile.Source != null ? " | pinned" : "") + " | " + tile.Background + (tile.Opacity < 1 ? " | faded" : ""));
                return;
            }
            var picker = element as ListPicker;
            if (picker != null)
            {
                output.WriteLine(indent + "picker" + name + ": " + string.Join(" | ", picker.ItemList.Select((item, i) => i == picker.SelectedIndex ? "[" + picker.DisplayText(item) + "]" : picker.DisplayText(item))));
                return;
            }
            var list = element as ListBox;
            if (list != null)
            {
                output.WriteLine(indent + "list" + name + ": " + list.ItemList.Count + " rows");
                for (int i = 0; i < list.ItemList.Count; i++)
                {
                    output.WriteLine(indent + "  row " + KeyOf(list.ItemList[i]) + ": " + Texts(list.Containers[i]));
                }
                return;
            }
            var toggle = element as ToggleSwitch;
            if (toggle != null)
            {
                output.WriteLine(indent + "switch" + name + ": " + (toggle.IsChecked == true ? "On" : "Off"));
                return;
            }
            var box = element as TextBox;
            if (box != null)
            {
                output.WriteLine(indent + "box" + name + ": \"" + box.Text + "\"");
                return;
            }
            var date = element as DatePicker;
            if (date != null)
            {
                output.WriteLine(indent + "date" + name + ": " + (date.Value.HasValue ? date.Value.Value.ToString("yyyy-MM-dd") : ""));
                return;
            }
            var button = element as ButtonBase;
            if (button != null && !(button.Content is UIElement))
            {
                output.WriteLine(indent + "button" + name + ": " + button.Content + (button.IsEnabled ? "" : " (disabled)"));
                return;
            }
            var text = element as TextBlock;
            if (text != null)
            {
                if (!string.IsNullOrEmpty(text.Text))
                {
                    output.WriteLine(indent + text.Text.Replace("\n", " / "));
                }
                return;
            }
            var image = element as Image;
            if (image != null)
            {
                var bitmap = image.Source as WriteableBitmap;
                var file = image.Source as BitmapImage;
                if (bitmap != null)
                {
                    output.WriteLine(indent + "picture" + name + ":");
                    foreach (string line in Picture(bitmap.Element))
                    {
                        output.WriteLine(indent + "  " + line);
                    }
                }
                else if (file != null)
                {
                    output.WriteLine(indent + "image" + name + ": " + file.UriSource);
                }
                return;
            }
            var bar = element as ProgressBar;
            if (bar != null)
            {
                output.WriteLine(indent + "progress bar" + name + (bar.IsIndeterminate ? ": working" : ""));
                return;
            }
            foreach (UIElement child in element.VisualChildren)
            {
                Print(child, indent);
            }
        }

        /// <summary>A list row's or a picture's texts in one line.</summary>
        private static string Texts(UIElement element)
        {
            return string.Join(" | ", Elements(element).Select(e => e is TextBlock ? ((TextBlock)e).Text : e is Image ? "pin" : null).Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>
        /// A drawn canvas as lines of text by position: today's cell in brackets, an underlined day
        /// with "_", a day of another month in parentheses, an image by its address.
        /// </summary>
        private static IEnumerable<string> Picture(UIElement element)
        {
            var cells = new List<Tuple<double, double, string>>();
            Collect(element, 0, 0, false, cells);
            if (cells.Count == 0)
            {
                return new[] { "(blank)" };
            }
            return cells.GroupBy(c => Math.Round(c.Item1)).OrderBy(g => g.Key).Select(g => string.Join(" ", g.OrderBy(c => c.Item2).Select(c => c.Item3.PadLeft(4))));
        }

        private static void Collect(UIElement element, double top, double left, bool marked, List<Tuple<double, double, string>> cells)
        {
            top += Canvas.GetTop(element);
            left += Canvas.GetLeft(element);
            var canvas = element as Canvas;
            marked = marked || (canvas != null && canvas.Background != null && element.VisualChildren.Count() == 1);
            var image = element as Image;
            if (image != null && image.Source is BitmapImage)
            {
                cells.Add(Tuple.Create(top, left, "image " + ((BitmapImage)image.Source).UriSource));
            }
            var text = element as TextBlock;
            if (text != null && !string.IsNullOrEmpty(text.Text))
            {
                var color = text.Foreground as SolidColorBrush;
                string cell = text.Text + (text.TextDecorations != null ? "_" : "");
                cell = color != null && color.Color.ToString() == Colors.Gray.ToString() ? "(" + cell + ")" : cell;
                cells.Add(Tuple.Create(top, left, marked ? "[" + cell + "]" : cell));
            }
            foreach (UIElement child in element.VisualChildren)
            {
                Collect(child, top, left, marked, cells);
            }
        }
    }
}
