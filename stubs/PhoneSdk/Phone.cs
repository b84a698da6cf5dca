/*
 * Stand-in for the phone SDK's pages, frame and navigation (Microsoft.Phone.Controls,
 * System.Windows.Navigation), the Pivot, the application bar and system tray
 * (Microsoft.Phone.Shell), and the phone toolkit's controls (HubTile, ContextMenu, ListPicker,
 * DatePicker, ToggleSwitch, GestureService, TransitionFrame).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml.Linq;
using PhoneStub;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public Uri Uri { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation
    {
        Portrait,
        Landscape,
        PortraitOrLandscape
    }

    public enum PageOrientation
    {
        None,
        Portrait,
        Landscape
    }

    public class PhoneApplicationPage : UserControl
    {
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal bool BackKey()
        {
            var e = new CancelEventArgs();
            OnBackKeyPress(e);
            return !e.Cancel;
        }
    }

    /// <summary>Navigation takes effect after the current input has been handled; a second Navigate before then replaces the first.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private class Entry
        {
            public Uri Uri;
            public PhoneApplicationPage Page;
        }

        private readonly Stack<Entry> backStack = new Stack<Entry>();
        private Uri currentUri;
        private Uri pendingUri;
        private bool goBackPending;

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public PhoneApplicationPage CurrentPage
        {
            get { return Content as PhoneApplicationPage; }
        }

        /// <summary>Host-facing: the current page's address, then the pages behind it.</summary>
        public IList<Uri> Journal
        {
            get { return new[] { currentUri }.Concat(backStack.Select(entry => entry.Uri)).Where(uri => uri != null).ToList(); }
        }

        public bool Navigate(Uri source)
        {
            bool queued = pendingUri != null;
            pendingUri = source;
            if (!queued)
            {
                Device.Post(delegate
                {
                    Uri uri = pendingUri;
                    pendingUri = null;
                    Show(uri, null, NavigationMode.New);
                });
            }
            return true;
        }

        public void GoBack()
        {
            if (!goBackPending)
            {
                goBackPending = true;
                Device.Post(delegate
                {
                    goBackPending = false;
                    // An empty back stack makes this do nothing, whereas the phone's GoBack throws
                    // InvalidOperationException when there is no page to go back to.
                    if (backStack.Count > 0)
                    {
                        Entry entry = backStack.Pop();
                        Show(entry.Uri, entry.Page, NavigationMode.Back);
                    }
                });
            }
        }

        /// <summary>Host-facing: the hardware back key; false when the app is left.</summary>
        public bool PressBackKey()
        {
            if (CurrentPage != null && !CurrentPage.BackKey())
            {
                return true;
            }
            if (!CanGoBack)
            {
                return false;
            }
            GoBack();
            return true;
        }

        /// <summary>Host-facing: the app goes to the background.</summary>
        public void Leave()
        {
            if (CurrentPage != null)
            {
                CurrentPage.NavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.New));
            }
        }

        /// <summary>Host-facing: the app comes back with its pages kept.</summary>
        public void Return()
        {
            if (CurrentPage != null)
            {
                CurrentPage.NavigatedTo(new NavigationEventArgs(CurrentPage, currentUri, NavigationMode.Back));
                CurrentPage.RaiseLoaded();
            }
        }

        /// <summary>Host-facing: after tombstoning, the pages come back from their addresses; the top one now, the others when gone back to.</summary>
        public void Restore(IList<Uri> journal)
        {
            for (int i = journal.Count - 1; i > 0; i--)
            {
                backStack.Push(new Entry { Uri = journal[i] });
            }
            Show(journal[0], null, NavigationMode.Back);
        }

        private void Show(Uri uri, PhoneApplicationPage page, NavigationMode mode)
        {
            try
            {
                if (page == null)
                {
                    page = CreatePage(uri);
                }
            }
            catch (Exception ex)
            {
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, new NavigationFailedEventArgs { Exception = ex, Uri = uri });
                }
                // The exception is rethrown even when a handler sets Handled, unlike the phone's
                // frame, where a handled navigation failure goes no further.
                throw;
            }
            PhoneApplicationPage old = CurrentPage;
            if (old != null)
            {
                old.NavigatedFrom(new NavigationEventArgs(page, uri, mode));
                if (mode == NavigationMode.New)
                {
                    backStack.Push(new Entry { Uri = currentUri, Page = old });
                }
            }
            currentUri = uri;
            Content = page;
            var e = new NavigationEventArgs(page, uri, mode);
            if (Navigated != null)
            {
                Navigated(this, e);
            }
            page.NavigatedTo(e);
            page.RaiseLoaded();
        }

        private PhoneApplicationPage CreatePage(Uri uri)
        {
            string address = uri.OriginalString;
            string path = address.Split('?')[0].TrimStart('/');
            var query = new Dictionary<string, string>();
            if (address.Contains("?"))
            {
                foreach (string pair in address.Substring(address.IndexOf('?') + 1).Split('&'))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
                }
            }
            var assembly = Application.Current.GetType().Assembly;
            string className;
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No page at " + address);
                }
                className = (string)XDocument.Load(stream).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(className, true));
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext(query);
            return page;
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : Selector
    {
        public object Title { get; set; }

        protected override bool AlwaysSelected
        {
            get { return true; }
        }
    }

    public class HubTile : Control
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Notification { get; set; }
        public ImageSource Source { get; set; }
    }

    public class ContextMenu : ItemsControl
    {
        private bool isOpen;

        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                {
                    return;
                }
                isOpen = value;
                RoutedEventHandler handler = value ? Opened : Closed;
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }
    }

    public class MenuItem : Control
    {
        public event RoutedEventHandler Click;

        public object Header { get; set; }

        /// <summary>Host-facing: the user picks this item; the menu closes first.</summary>
        public void PerformClick()
        {
            var menu = Parent as ContextMenu;
            if (menu != null)
            {
                menu.IsOpen = false;
            }
            if (IsEnabled && Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
            value.InheritanceParent = element as FrameworkElement;
            value.UpdateBindings();
        }

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }
    }

    public class ListPickerItem : ContentControl
    {
    }

    public class ListPicker : Selector
    {
        protected override bool AlwaysSelected
        {
            get { return true; }
        }
    }

    public class DateTimeValueChangedEventArgs : EventArgs
    {
        public DateTimeValueChangedEventArgs(DateTime? oldDateTime, DateTime? newDateTime)
        {
            OldDateTime = oldDateTime;
            NewDateTime = newDateTime;
        }

        public DateTime? OldDateTime { get; private set; }
        public DateTime? NewDateTime { get; private set; }
    }

    public class DatePicker : Control
    {
        private DateTime? value = DateTime.Today;

        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

        public DateTime? Value
        {
            get { return value; }
            set
            {
                DateTime? old = this.value;
                this.value = value;
                if (old != value && ValueChanged != null)
                {
                    ValueChanged(this, new DateTimeValueChangedEventArgs(old, value));
                }
            }
        }
    }

    public class ToggleSwitch : ContentControl
    {
        private bool? isChecked = false;

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                // A null value raises Unchecked here; the toolkit's ToggleSwitch raises its
                // Indeterminate event for null instead, and this stub has no such event.
                EventHandler<RoutedEventArgs> handler = value == true ? Checked : Unchecked;
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }
    }

    public class DragStartedGestureEventArgs : EventArgs
    {
        private readonly Point position;

        public DragStartedGestureEventArgs(Point position)
        {
            this.position = position;
        }

        public Point GetPosition(UIElement relativeTo)
        {
            // relativeTo is ignored and the start point comes back exactly as the host gave it,
            // while the toolkit returns the position in the given element's coordinates.
            return position;
        }
    }

    public class DragDeltaGestureEventArgs : EventArgs
    {
        public double HorizontalChange { get; set; }
        public double VerticalChange { get; set; }
    }

    public class DragCompletedGestureEventArgs : EventArgs
    {
        public double HorizontalChange { get; set; }
        public double VerticalChange { get; set; }
    }

    public class GestureListener
    {
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;

        /// <summary>Host-facing: a finger drags the element from the given point by dx, dy.</summary>
        public void Drag(object element, Point start, double dx, double dy)
        {
            if (DragStarted != null)
            {
                DragStarted(element, new DragStartedGestureEventArgs(start));
            }
            if (DragDelta != null)
            {
                DragDelta(element, new DragDeltaGestureEventArgs { HorizontalChange = dx, VerticalChange = dy });
            }
            if (DragCompleted != null)
            {
                DragCompleted(element, new DragCompletedGestureEventArgs { HorizontalChange = dx, VerticalChange = dy });
            }
        }
    }

    public static class GestureService
    {
        private static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null)
            {
                listener = new GestureListener();
                obj.SetValue(GestureListenerProperty, listener);
            }
            return listener;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
            IsEnabled = true;
        }

        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        /// <summary>Host-facing: the user taps the button; a disabled one does nothing.</summary>
        public void PerformClick()
        {
            if (IsEnabled && Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new ArrayList();
            IsVisible = true;
            Opacity = 1;
        }

        public IList Buttons { get; private set; }
        public bool IsVisible { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public double Opacity { get; set; }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
        public string Text { get; set; }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
        }

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsVisibleProperty);
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator)
        {
            element.SetValue(ProgressIndicatorProperty, progressIndicator);
        }

        public static ProgressIndicator GetProgressIndicator(DependencyObject element)
        {
            return (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
        }
    }
}
