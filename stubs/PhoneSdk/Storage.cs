/*
 * Stand-in for the phone's isolated storage (System.IO.IsolatedStorage in the Windows Phone 7.5
 * SDK): IsolatedStorageFile, IsolatedStorageFileStream and IsolatedStorageSettings. The app's
 * store is the folder Device.StoreFolder; the settings live in its file __ApplicationSettings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using PhoneStub;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageException : Exception
    {
        public IsolatedStorageException(string message)
            : base(message)
        {
        }

        public IsolatedStorageException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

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
            return File.Exists(ToFullPath(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(ToFullPath(path));
        }

        /// <summary>Creates the folder and any missing folders above it.</summary>
        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(ToFullPath(dir));
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            // Append cannot be combined with read access; everything else opens read/write. Other
            // handles may stay open on the same file.
            FileAccess access = mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite;
            string fullPath = ToFullPath(path);
            try
            {
                return new IsolatedStorageFileStream(fullPath, mode, access);
            }
            catch (FileNotFoundException e)
            {
                throw new IsolatedStorageException("Operation not permitted on IsolatedStorageFileStream.", e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new IsolatedStorageException("Operation not permitted on IsolatedStorageFileStream.", e);
            }
        }

        public void DeleteFile(string file)
        {
            string fullPath = ToFullPath(file);
            if (!File.Exists(fullPath))
            {
                throw new IsolatedStorageException("Unable to delete file.");
            }
            File.Delete(fullPath);
        }

        /// <summary>
        /// Names (without folders) of the files matching the pattern, e.g. "*.xml" in the root or
        /// "Shared/*.png" in a folder. Matching ignores case, as on the phone.
        /// </summary>
        public string[] GetFileNames(string searchPattern)
        {
            if (searchPattern == null)
            {
                throw new ArgumentNullException("searchPattern");
            }
            string pattern = searchPattern.Replace('\\', '/');
            int cut = pattern.LastIndexOf('/');
            string folder = ToFullPath(cut < 0 ? "" : pattern.Substring(0, cut));
            string namePattern = cut < 0 ? pattern : pattern.Substring(cut + 1);
            if (namePattern.Length == 0)
            {
                namePattern = "*";
            }
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }
            EnumerationOptions options = new EnumerationOptions();
            options.MatchCasing = MatchCasing.CaseInsensitive;
            options.RecurseSubdirectories = false;
            return Directory.EnumerateFiles(folder, namePattern, options)
                .Select(Path.GetFileName)
                .OrderBy(n => n, StringComparer.Ordinal)
                .ToArray();
        }

        public void Dispose()
        {
            // Nothing is held open.
        }

        /// <summary>
        /// Maps a store path to the real file. "\" and "/" are one separator; a leading one means
        /// the store's root. Paths may not climb out of the store.
        /// </summary>
        internal static string ToFullPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            string root = Device.StoreFolder;
            string[] parts = path.Replace('\\', '/')
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => p != ".")
                .ToArray();
            if (parts.Contains(".."))
            {
                throw new IsolatedStorageException("Path must be inside the store: " + path);
            }
            return parts.Length == 0 ? root : Path.Combine(root, Path.Combine(parts));
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        internal IsolatedStorageFileStream(string fullPath, FileMode mode, FileAccess access)
            : base(fullPath, mode, access, FileShare.ReadWrite | FileShare.Delete)
        {
        }
    }

    /// <summary>
    /// The app's settings: string, bool and int values (and null) by key, kept in the store's file
    /// __ApplicationSettings and written only by Save.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";

        private static readonly object sync = new object();
        private static IsolatedStorageSettings current;

        private readonly Dictionary<string, object> values;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (sync)
                {
                    if (current == null)
                    {
                        current = new IsolatedStorageSettings(Load());
                    }
                    return current;
                }
            }
        }

        /// <summary>Host: the process died; the next ApplicationSettings access reads the file again.</summary>
        public static void Unload()
        {
            lock (sync)
            {
                current = null;
            }
        }

        public object this[string key]
        {
            get
            {
                CheckKey(key);
                object value;
                if (!values.TryGetValue(key, out value))
                {
                    throw new KeyNotFoundException("No setting named " + key + ".");
                }
                return value;
            }
            set
            {
                CheckKey(key);
                values[key] = value;
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            CheckKey(key);
            object found;
            if (values.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }

        public bool Contains(string key)
        {
            CheckKey(key);
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            CheckKey(key);
            if (values.ContainsKey(key))
            {
                throw new ArgumentException("A setting named " + key + " already exists.");
            }
            values.Add(key, value);
        }

        public bool Remove(string key)
        {
            CheckKey(key);
            return values.Remove(key);
        }

        public void Save()
        {
            XElement root = new XElement("settings");
            foreach (KeyValuePair<string, object> pair in values)
            {
                root.Add(new XElement("item",
                    new XAttribute("key", pair.Key),
                    new XAttribute("type", TypeTag(pair.Key, pair.Value)),
                    ValueText(pair.Value)));
            }

            Directory.CreateDirectory(Device.StoreFolder);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Keeps line breaks inside values exactly as they were.
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlWriter.Create(SettingsPath(), settings))
            {
                root.Save(writer);
            }
        }

        private static string SettingsPath()
        {
            return Path.Combine(Device.StoreFolder, FileName);
        }

        private static void CheckKey(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
        }

        private static string TypeTag(string key, object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string)
            {
                return "string";
            }
            if (value is bool)
            {
                return "bool";
            }
            if (value is int)
            {
                return "int";
            }
            throw new NotSupportedException("Setting " + key + " holds a " + value.GetType().FullName
                + "; only string, bool and int values can be saved.");
        }

        private static string ValueText(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is int)
            {
                return ((int)value).ToString(CultureInfo.InvariantCulture);
            }
            return value as string ?? "";
        }

        private static Dictionary<string, object> Load()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            string path = SettingsPath();
            if (!File.Exists(path))
            {
                return result;
            }

            // Whitespace is kept, so a value of spaces stays spaces.
            XElement root = XElement.Load(path, LoadOptions.PreserveWhitespace);
            foreach (XElement item in root.Elements("item"))
            {
                string key = (string)item.Attribute("key");
                string type = (string)item.Attribute("type");
                string text = item.Value;
                object value;
                switch (type)
                {
                    case "null":
                        value = null;
                        break;
                    case "bool":
                        value = bool.Parse(text);
                        break;
                    case "int":
                        value = int.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    default:
                        value = text;
                        break;
                }
                result[key] = value;
            }
            return result;
        }
    }
}
