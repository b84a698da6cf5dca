/*
 * Stand-in for the phone's isolated storage (System.IO.IsolatedStorage in the Windows Phone 7.5
 * SDK): IsolatedStorageFile, IsolatedStorageFileStream and IsolatedStorageSettings. The app's
 * store is the folder Device.StoreFolder; the settings live in its file __ApplicationSettings and
 * are written by Save.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PhoneStub;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageFile : IDisposable
    {
        private IsolatedStorageFile()
        {
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            Directory.CreateDirectory(Device.StoreFolder);
            return new IsolatedStorageFile();
        }

        public bool FileExists(string path)
        {
            return File.Exists(FullPath(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(FullPath(path));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(FullPath(dir));
        }

        /// <summary>Other handles may stay open on the same file.</summary>
        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(FullPath(path), mode);
        }

        public void DeleteFile(string file)
        {
            File.Delete(FullPath(file));
        }

        /// <summary>The names of the store's files that match a pattern such as "*.xml".</summary>
        public string[] GetFileNames(string searchPattern)
        {
            return Directory.GetFiles(Device.StoreFolder, searchPattern).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
        }

        /// <summary>"\" and "/" are one separator; a leading one means the store's root.</summary>
        private static string FullPath(string path)
        {
            return Path.Combine(new[] { Device.StoreFolder }.Concat(path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        internal IsolatedStorageFileStream(string fullPath, FileMode mode)
            : base(fullPath, mode, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)
        {
        }
    }

    /// <summary>The app's settings by key, kept in the store's file __ApplicationSettings.</summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings current;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (current == null)
                {
                    current = new IsolatedStorageSettings();
                    if (File.Exists(SettingsPath()))
                    {
                        foreach (XElement item in XElement.Load(SettingsPath(), LoadOptions.PreserveWhitespace).Elements("item"))
                        {
                            current.values[(string)item.Attribute("key")] = item.Value;
                        }
                    }
                }
                return current;
            }
        }

        /// <summary>Host-facing: the process ended; the next ApplicationSettings reads the file again.</summary>
        public static void Unload()
        {
            current = null;
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            bool has = values.TryGetValue(key, out found) && found is T;
            value = has ? (T)found : default(T);
            return has;
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        /// <summary>Writes the settings, which the app keeps as strings.</summary>
        public void Save()
        {
            new XElement("settings", values.Select(pair => new XElement("item", new XAttribute("key", pair.Key), pair.Value))).Save(SettingsPath());
        }

        private static string SettingsPath()
        {
            return Path.Combine(Device.StoreFolder, FileName);
        }
    }
}
