/*
 * Stand-in for the phone shell of the Windows Phone 7.5 SDK: start-screen tiles and the
 * application lifetime service (Microsoft.Phone.Shell), the store's review page
 * (Microsoft.Phone.Tasks) and Silverlight's MessageBox (System.Windows).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using PhoneStub;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
    }

    public class StandardTileData : ShellTileData
    {
        public string Title { get; set; }

        public Uri BackgroundImage { get; set; }


        public string BackTitle { get; set; }

        public string BackContent { get; set; }

        public Uri BackBackgroundImage { get; set; }
    }

    public sealed class ShellTile
    {
        private static readonly List<ShellTile> tiles = new List<ShellTile>
        {
            new ShellTile(new Uri("/", UriKind.Relative), "my days", new Uri("/Background.png", UriKind.Relative))
        };

        private ShellTile(Uri navigationUri, string title, Uri backgroundImage)
        {
            NavigationUri = navigationUri;
            Data = new StandardTileData();
            Data.Title = title;
            Data.BackgroundImage = backgroundImage;
        }

        /// <summary>The app's tiles on the start screen; the primary tile is always first.</summary>
        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return tiles; }
        }

        /// <summary>Host: what the tile shows now.</summary>
        public StandardTileData Data { get; private set; }

        /// <summary>Host: where the tile leads; "/" for the primary tile.</summary>
        public Uri NavigationUri { get; private set; }

        /// <summary>
        /// Merges the data into the tile as the phone does: parts left null stay as they are, and
        /// an empty string or an empty Uri clears that part.
        /// </summary>
        public void Update(ShellTileData data)
        {
            StandardTileData given = (StandardTileData)data;
            Data.Title = Merge(Data.Title, given.Title);
            Data.BackgroundImage = Merge(Data.BackgroundImage, given.BackgroundImage);
            Data.BackTitle = Merge(Data.BackTitle, given.BackTitle);
            Data.BackContent = Merge(Data.BackContent, given.BackContent);
            Data.BackBackgroundImage = Merge(Data.BackBackgroundImage, given.BackBackgroundImage);
        }

        private static string Merge(string kept, string given)
        {
            if (given == null)
            {
                return kept;
            }
            return given.Length == 0 ? null : given;
        }

        private static Uri Merge(Uri kept, Uri given)
        {
            if (given == null)
            {
                return kept;
            }
            return given.OriginalString.Length == 0 ? null : given;
        }
    }

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        /// <summary>True when the app was only deactivated, false after tombstoning.</summary>
        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        private readonly Dictionary<string, object> state = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            Current = this;
            UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>Survives deactivation; the host carries it over tombstoning.</summary>
        public IDictionary<string, object> State
        {
            get { return state; }
        }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>Host: the app was started from its tile.</summary>
        public void RaiseLaunching()
        {
            EventHandler<LaunchingEventArgs> handler = Launching;
            if (handler != null)
            {
                handler(this, new LaunchingEventArgs());
            }
        }

        /// <summary>Host: the app comes back; preserved is false after tombstoning.</summary>
        public void RaiseActivated(bool preserved)
        {
            EventHandler<ActivatedEventArgs> handler = Activated;
            if (handler != null)
            {
                handler(this, new ActivatedEventArgs(preserved));
            }
        }

        /// <summary>Host: the app leaves the foreground.</summary>
        public void RaiseDeactivated()
        {
            EventHandler<DeactivatedEventArgs> handler = Deactivated;
            if (handler != null)
            {
                handler(this, new DeactivatedEventArgs());
            }
        }

        /// <summary>Host: the app is closed with the back key.</summary>
        public void RaiseClosing()
        {
            EventHandler<ClosingEventArgs> handler = Closing;
            if (handler != null)
            {
                handler(this, new ClosingEventArgs());
            }
        }

        /// <summary>
        /// Host, for tombstoning: State as plain strings, three per entry: the key, the value's
        /// assembly-qualified type name and the value as DataContractSerializer XML (both null
        /// for a null value).
        /// </summary>
        public static string[] SaveState(IDictionary<string, object> state)
        {
            List<string> saved = new List<string>();
            foreach (KeyValuePair<string, object> pair in state)
            {
                saved.Add(pair.Key);
                if (pair.Value == null)
                {
                    saved.Add(null);
                    saved.Add(null);
                    continue;
                }
                Type type = pair.Value.GetType();
                DataContractSerializer serializer = new DataContractSerializer(type);
                XmlWriterSettings settings = new XmlWriterSettings();
                // Keeps line breaks inside strings exactly as they were.
                settings.NewLineHandling = NewLineHandling.Entitize;
                using (StringWriter text = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(text, settings))
                    {
                        serializer.WriteObject(writer, pair.Value);
                    }
                    saved.Add(type.AssemblyQualifiedName);
                    saved.Add(text.ToString());
                }
            }
            return saved.ToArray();
        }

        /// <summary>
        /// Host, for tombstoning: rebuilds a State dictionary from SaveState's strings. Assembly
        /// names in the type names go through assemblyResolver (e.g. to the app's new load
        /// context); where it returns null, the assembly is loaded as usual.
        /// </summary>
        public static IDictionary<string, object> RestoreState(string[] saved, Func<AssemblyName, Assembly> assemblyResolver)
        {
            Func<AssemblyName, Assembly> resolve = name => assemblyResolver(name) ?? Assembly.Load(name);

            Dictionary<string, object> state = new Dictionary<string, object>();
            for (int i = 0; i < saved.Length; i += 3)
            {
                string key = saved[i];
                string typeName = saved[i + 1];
                string xml = saved[i + 2];
                if (typeName == null)
                {
                    state[key] = null;
                    continue;
                }
                Type type = Type.GetType(typeName, resolve, null, true);
                DataContractSerializer serializer = new DataContractSerializer(type);
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    state[key] = serializer.ReadObject(reader);
                }
            }
            return state;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceReviewTask
    {
        /// <summary>Opens the app's review page in the store.</summary>
        public void Show()
        {
            Device.Log("Marketplace: the app's review page opened.");
        }
    }
}

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>
        /// Prints the box and returns the host's next answer. A box with only OK takes no answer
        /// from the queue.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxResult result = MessageBoxResult.OK;
            if (button == MessageBoxButton.OKCancel && Device.Answers.Count > 0)
            {
                result = Device.Answers.Dequeue() ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            }

            string title = string.IsNullOrEmpty(caption) ? "" : caption + ": ";
            string buttons = button == MessageBoxButton.OKCancel ? "[ok] [cancel]" : "[ok]";
            Device.Log("MessageBox: " + title + messageBoxText + "  " + buttons + " -> " + (result == MessageBoxResult.OK ? "ok" : "cancel"));
            return result;
        }
    }
}
