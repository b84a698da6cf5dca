/*
 * Stand-in for the phone: it reads the app's manifest, runs the app in a process of its own (a
 * load context that is dropped when the process ends), raises the lifetime events, plays the
 * user's input on the current page and runs the background agent the way the phone does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using PhoneStub;

namespace PhoneHost
{
    public class Phone
    {
        /// <summary>Loads the app's own assemblies anew; the SDK stand-in is shared with the phone.</summary>
        private class AppLoadContext : AssemblyLoadContext
        {
            private readonly string[] names;

            public AppLoadContext(params string[] names)
            {
                this.names = names;
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                string path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
                return names.Contains(assemblyName.Name) && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        private readonly TextWriter output;
        private readonly string appAssembly;
        private readonly string appType;
        private readonly string firstPage;
        private readonly string agentAssembly;
        private readonly string agentType;
        private AppLoadContext process;
        private Application app;
        private bool deactivated;
        private ContextMenu openMenu;

        public Phone(string dataFolder, TextWriter output)
        {
            this.output = output;
            Directory.CreateDirectory(dataFolder);
            Device.DataFolder = Path.GetFullPath(dataFolder);
            Device.Log = output.WriteLine;
            // The culture is always en-US here; on the phone it follows the user's region and
            // language settings.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");

            // A new phone: no scheduled actions, and the start tile as the app is installed.
            foreach (ScheduledAction action in ScheduledActionService.GetActions())
            {
                ScheduledActionService.Remove(action.Name);
            }
            ShellTile.ActiveTiles.First().Update(new StandardTileData { Title = "my days", BackgroundImage = new Uri("/Background.png", UriKind.Relative), BackTitle = "", BackContent = "", BackBackgroundImage = new Uri("", UriKind.Relative) });

            XElement manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml")).Root;
            appAssembly = (string)manifest.Attribute("EntryPointAssembly");
            appType = (string)manifest.Attribute("EntryPointType");
            firstPage = (string)manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            XElement agent = manifest.Descendants().First(e => e.Name.LocalName == "BackgroundServiceAgent");
            agentAssembly = (string)agent.Attribute("Source");
            agentType = (string)agent.Attribute("Type");
        }

        /// <summary>The running app's frame; null when the app is not running.</summary>
        public PhoneApplicationFrame Frame
        {
            get { return app == null ? null : (PhoneApplicationFrame)app.GetType().GetProperty("RootFrame").GetValue(app, null); }
        }

        public PhoneApplicationPage Page
        {
            get { return Frame == null ? null : Frame.CurrentPage; }
        }

        /// <summary>A type of the running app's process, e.g. "mydays.App".</summary>
        public Type AppTypeOf(string fullName)
        {
            return process.Assemblies.Select(a => a.GetType(fullName)).First(t => t != null);
        }

        /// <summary>Runs one command and prints what it did; a fault of the app is printed, not thrown.</summary>
        public void Run(string command)
        {
            string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? command.Substring(command.IndexOf(words[1], command.IndexOf(' '), StringComparison.Ordinal)) : "";
            try
            {
                Execute(words[0], words.Skip(1).ToArray(), rest);
                Device.RunPending();
            }
            catch (Exception ex)
            {
                Device.ClearPending();
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                output.WriteLine("error: " + inner.GetType().Name + ": " + inner.Message);
            }
        }

        private void Execute(string verb, string[] args, string rest)
        {
            if (verb != "launch" && verb != "tiles" && verb != "scheduled" && verb != "agent" && verb != "files" && verb != "drive" && verb != "answer" && verb != "activate" && app == null)
            {
                output.WriteLine("the app is not running");
                return;
            }
            switch (verb)
            {
                case "screen":
                    new Screen(output).Show(Page);
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "appbar":
                    var button = Page.ApplicationBar == null ? null : Page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == rest);
                    if (button == null || !Page.ApplicationBar.IsVisible)
                    {
                        output.WriteLine("no app bar button " + rest);
                    }
                    else if (!button.IsEnabled)
                    {
                        output.WriteLine("app bar button " + rest + " is disabled");
                    }
                    else
                    {
                        output.WriteLine("tapped app bar button " + rest);
                        button.PerformClick();
                    }
                    break;
                case "type":
                    Find<TextBox>(args[0]).Text = rest.Substring(args[0].Length).TrimStart();
                    output.WriteLine("typed into " + args[0]);
                    break;
                case "date":
                    Find<DatePicker>(args[0]).Value = DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    output.WriteLine("set " + args[0] + " to " + args[1]);
                    break;
                case "pick":
                    Find<Selector>(args[0]).SelectedIndex = int.Parse(args[1]);
                    output.WriteLine("picked item " + args[1] + " of " + args[0]);
                    break;
                case "switch":
                    var toggle = Find<ToggleSwitch>(args[0]);
                    toggle.IsChecked = toggle.IsChecked != true;
                    output.WriteLine("switched " + args[0] + (toggle.IsChecked == true ? " on" : " off"));
                    break;
                case "pivot":
                    Screen.Elements(Page).OfType<Pivot>().First().SelectedIndex = int.Parse(args[0]);
                    output.WriteLine("pivot page " + args[0]);
                    break;
                case "hold":
                    Hold(rest);
                    break;
                case "menu":
                    MenuItem item = openMenu == null ? null : openMenu.Containers.OfType<MenuItem>().FirstOrDefault(m => Convert.ToString(m.Header) == rest);
                    if (item == null)
                    {
                        output.WriteLine("no menu item " + rest);
                        return;
                    }
                    openMenu = null;
                    output.WriteLine(item.IsEnabled ? "picked menu item " + rest : "menu item " + rest + " is disabled");
                    item.PerformClick();
                    break;
                case "drag":
                    Drag(args[0], double.Parse(args[1], CultureInfo.InvariantCulture), double.Parse(args[2], CultureInfo.InvariantCulture));
                    break;
                case "answer":
                    Device.Answers.Enqueue(args[0] == "ok");
                    output.WriteLine("the next message box gets " + args[0]);
                    break;
                case "back":
                    output.WriteLine("back key");
                    if (!Frame.PressBackKey())
                    {
                        Close();
                    }
                    break;
                case "wait":
                    DispatcherTimer.Pass(TimeSpan.FromSeconds(double.Parse(args[0], CultureInfo.InvariantCulture)));
                    output.WriteLine("waited " + args[0] + " s");
                    break;
                case "launch":
                    Launch();
                    break;
                case "deactivate":
                    Deactivate();
                    break;
                case "activate":
                    if (app == null || !deactivated)
                    {
                        output.WriteLine("nothing to activate");
                        return;
                    }
                    deactivated = false;
                    PhoneApplicationService.Current.RaiseActivated(true);
                    Frame.Return();
                    output.WriteLine("activated (instance kept)");
                    break;
                case "tombstone":
                    Tombstone();
                    break;
                case "close":
                    Close();
                    break;
                case "tiles":
                    foreach (ShellTile tile in ShellTile.ActiveTiles)
                    {
                        StandardTileData data = tile.Data;
                        output.WriteLine("tile " + tile.NavigationUri + ": title \"" + data.Title + "\", background " + data.BackgroundImage + ", back title \"" + data.BackTitle + "\", back content \"" + (data.BackContent ?? "").Replace("\n", " / ") + "\", back background " + data.BackBackgroundImage);
                    }
                    break;
                case "scheduled":
                    foreach (ScheduledAction action in ScheduledActionService.GetActions())
                    {
                        var task = action as ScheduledTask;
                        var reminder = action as Reminder;
                        output.WriteLine(action.GetType().Name + " " + action.Name + (task != null ? ": " + task.Description : "") + (reminder != null ? ": \"" + reminder.Title + "\" from " + reminder.BeginTime.ToString("yyyy-MM-dd") + ", " + reminder.RecurrenceType + ", opens " + reminder.NavigationUri : ""));
                    }
                    output.WriteLine(ScheduledActionService.GetActions().Count() + " scheduled");
                    break;
                case "agent":
                    RunAgent();
                    break;
                case "files":
                    List(Device.StoreFolder);
                    break;
                case "drive":
                    List(Device.DriveFolder);
                    break;
                default:
                    output.WriteLine("unknown command " + verb);
                    break;
            }
        }

        private void Launch()
        {
            EndProcess();
            StartProcess();
            PhoneApplicationService.Current.RaiseLaunching();
            Frame.Navigate(new Uri("/" + firstPage, UriKind.Relative));
            output.WriteLine("launched " + appAssembly);
        }

        private void Deactivate()
        {
            if (deactivated)
            {
                return;
            }
            deactivated = true;
            Frame.Leave();
            PhoneApplicationService.Current.RaiseDeactivated();
            output.WriteLine("deactivated");
        }

        private void Tombstone()
        {
            Deactivate();
            string[] state = PhoneApplicationService.SaveState(PhoneApplicationService.Current.State);
            IList<Uri> journal = Frame.Journal;
            EndProcess();
            StartProcess();
            foreach (var pair in PhoneApplicationService.RestoreState(state, name => process.LoadFromAssemblyName(name)))
            {
                PhoneApplicationService.Current.State[pair.Key] = pair.Value;
            }
            PhoneApplicationService.Current.RaiseActivated(false);
            Frame.Restore(journal);
            output.WriteLine("tombstoned and activated anew");
        }

        private void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            EndProcess();
            output.WriteLine("closed");
        }

        private void StartProcess()
        {
            process = new AppLoadContext(appAssembly, agentAssembly);
            app = (Application)Activator.CreateInstance(process.LoadFromAssemblyName(new AssemblyName(appAssembly)).GetType(appType, true));
            deactivated = false;
        }

        private void EndProcess()
        {
            app = null;
            process = null;
            openMenu = null;
            Application.Current = null;
            IsolatedStorageSettings.Unload();
            DispatcherTimer.StopAll();
            Device.ClearPending();
        }

        /// <summary>The phone runs the agent for a scheduled PeriodicTask in a process of its own.</summary>
        private void RunAgent()
        {
            // The agent runs here only when the agent command asks for it, and only for the first
            // PeriodicTask found. The phone runs a periodic agent on its own, roughly every 30
            // minutes.
            PeriodicTask task = ScheduledActionService.GetActions().OfType<PeriodicTask>().FirstOrDefault();
            if (task == null)
            {
                output.WriteLine("no PeriodicTask is scheduled");
                return;
            }
            Application appProcess = Application.Current;
            IsolatedStorageSettings.Unload();
            try
            {
                new Application();
                var context = new AppLoadContext(agentAssembly);
                var agent = (ScheduledTaskAgent)Activator.CreateInstance(context.LoadFromAssemblyName(new AssemblyName(agentAssembly)).GetType(agentType, true));
                output.WriteLine("agent " + agentType + (agent.Invoke(task) ? " ran and called NotifyComplete" : " ran without NotifyComplete"));
            }
            finally
            {
                Application.Current = appProcess;
                IsolatedStorageSettings.Unload();
            }
        }

        private void Tap(string name)
        {
            UIElement element = Screen.Elements(Page).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
            if (element == null)
            {
                element = FindItem(name);
            }
            if (element == null)
            {
                output.WriteLine("nothing named " + name + " on the screen");
                return;
            }
            output.WriteLine("tapped " + name);
            element.PerformTap();
        }

        /// <summary>A hub tile or a list row on the screen, by its item's key.</summary>
        private FrameworkElement FindItem(string key)
        {
            foreach (UIElement element in Screen.Elements(Page))
            {
                var tile = element as HubTile;
                if (tile != null && Convert.ToString(tile.Tag) == key)
                {
                    return tile;
                }
                var list = element as ListBox;
                if (list != null)
                {
                    for (int i = 0; i < list.ItemList.Count; i++)
                    {
                        if (Screen.KeyOf(list.ItemList[i]) == key)
                        {
                            list.SelectedIndex = i;
                            return (FrameworkElement)list.Containers[i];
                        }
                    }
                }
            }
            return null;
        }

        private void Hold(string key)
        {
            FrameworkElement element = FindItem(key);
            ContextMenu menu = element == null ? null : Screen.Elements(element, true).Select(e => ContextMenuService.GetContextMenu(e)).FirstOrDefault(m => m != null);
            if (menu == null)
            {
                output.WriteLine("no context menu on " + key);
                return;
            }
            openMenu = menu;
            menu.IsOpen = true;
            output.WriteLine("context menu: " + string.Join(", ", menu.Containers.OfType<MenuItem>().Select(m => "[" + m.Header + (m.IsEnabled ? "" : " (disabled)") + "]")));
        }

        private void Drag(string key, double dx, double dy)
        {
            var tile = FindItem(key) as HubTile;
            if (tile == null)
            {
                output.WriteLine("no hub tile " + key);
                return;
            }
            var start = new Point(Grid.GetColumn(tile) * 185 + 86, Grid.GetRow(tile) * 185 + 86);
            output.WriteLine("dragged " + key + " by " + dx + ", " + dy);
            GestureService.GetGestureListener(tile).Drag(tile, start, dx, dy);
        }

        private T Find<T>(string name) where T : FrameworkElement
        {
            T element = Screen.Elements(Page).OfType<T>().FirstOrDefault(e => e.Name == name);
            if (element == null)
            {
                throw new ArgumentException("no " + typeof(T).Name + " " + name + " on the screen");
            }
            return element;
        }

        private void List(string folder)
        {
            if (!Directory.Exists(folder))
            {
                output.WriteLine("(empty)");
                return;
            }
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                output.WriteLine(Path.GetRelativePath(folder, file) + " (" + new FileInfo(file).Length + " bytes)");
            }
        }
    }
}
