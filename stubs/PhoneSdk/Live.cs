/*
 * Stand-in for the Live SDK for Windows Phone (Microsoft.Live and Microsoft.Live.Controls): the
 * sign-in button and the client that backs the app's data up to the user's cloud drive (SkyDrive).
 * There is no Live service here: signing in always succeeds, and the cloud drive is a local folder,
 * PhoneStub.Device.DriveFolder (DATA_FOLDER/drive), created when first needed. LiveConnectClient
 * really lists, creates, deletes, uploads and downloads there and answers with the JSON-like
 * dictionaries the service gives ({"data": [...]} with "id", "name", "type"). Ids are opaque
 * strings made here ("folder.<path>", "file.<folder path>.<name>"). Every completion is raised
 * later, through Device.Post, never inside the *Async call. A drive that cannot be read or written,
 * or an id or path that names nothing, completes with Error = a LiveConnectException and no Result.
 * Only the members the app calls are carried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using PhoneStub;

namespace Microsoft.Live
{
    /// <summary>A signed-in user's session; the stand-in holds nothing in it.</summary>
    public class LiveConnectSession
    {
    }

    public enum LiveConnectSessionStatus
    {
        Unknown,
        Connected,
        NotConnected
    }

    public class LiveConnectSessionChangedEventArgs : EventArgs
    {
        public LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus status, LiveConnectSession session, Exception error)
        {
            Status = status;
            Session = session;
            Error = error;
        }

        public LiveConnectSession Session { get; private set; }

        public LiveConnectSessionStatus Status { get; private set; }

        public Exception Error { get; private set; }
    }

    public class LiveConnectException : Exception
    {
        public LiveConnectException(string message)
            : base(message)
        {
        }

        public LiveConnectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class LiveOperationCompletedEventArgs : EventArgs
    {
        public LiveOperationCompletedEventArgs(IDictionary<string, object> result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public Exception Error { get; private set; }

        public IDictionary<string, object> Result { get; private set; }
    }

    public class LiveDownloadCompletedEventArgs : EventArgs
    {
        public LiveDownloadCompletedEventArgs(Stream result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public Exception Error { get; private set; }

        /// <summary>The file's content, a MemoryStream at position 0.</summary>
        public Stream Result { get; private set; }
    }

    /// <summary>
    /// Works on the local folder that stands for the user's cloud drive. Paths understood:
    /// GET "me/skydrive/files" (optionally "?filter=folders" or "?filter=files"), "FOLDER/files",
    /// "ID"; POST "me/skydrive" or "FOLDER" with {"name"} makes a folder; DELETE "ID";
    /// upload into "me/skydrive" or "FOLDER"; download "FILE/content". A leading "/" is ignored.
    /// </summary>
    public class LiveConnectClient
    {
        private const string RootPath = "me/skydrive";
        private const string FolderPrefix = "folder.";
        private const string FilePrefix = "file.";

        private readonly LiveConnectSession session;

        public LiveConnectClient(LiveConnectSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            this.session = session;
        }

        public event EventHandler<LiveOperationCompletedEventArgs> GetCompleted;

        public event EventHandler<LiveOperationCompletedEventArgs> PostCompleted;

        public event EventHandler<LiveOperationCompletedEventArgs> DeleteCompleted;

        public event EventHandler<LiveOperationCompletedEventArgs> UploadCompleted;

        public event EventHandler<LiveDownloadCompletedEventArgs> DownloadCompleted;

        public void GetAsync(string path)
        {
            CheckPath(path);
            Device.Post(delegate
            {
                LiveOperationCompletedEventArgs e = Perform(delegate { return Get(path); });
                EventHandler<LiveOperationCompletedEventArgs> handler = GetCompleted;
                if (handler != null)
                {
                    handler(this, e);
                }
            });
        }

        public void PostAsync(string path, IDictionary<string, object> body)
        {
            CheckPath(path);
            if (body == null)
            {
                throw new ArgumentNullException("body");
            }
            Device.Post(delegate
            {
                LiveOperationCompletedEventArgs e = Perform(delegate { return Post(path, body); });
                EventHandler<LiveOperationCompletedEventArgs> handler = PostCompleted;
                if (handler != null)
                {
                    handler(this, e);
                }
            });
        }

        public void DeleteAsync(string path)
        {
            CheckPath(path);
            Device.Post(delegate
            {
                LiveOperationCompletedEventArgs e = Perform(delegate { return Delete(path); });
                EventHandler<LiveOperationCompletedEventArgs> handler = DeleteCompleted;
                if (handler != null)
                {
                    handler(this, e);
                }
            });
        }

        /// <summary>
        /// Writes what is left of <paramref name="inputStream"/> (read when the upload runs, so the
        /// caller keeps it open until UploadCompleted) as <paramref name="fileName"/> in the folder.
        /// </summary>
        public void UploadAsync(string path, string fileName, bool overwriteExisting, Stream inputStream, object userState)
        {
            CheckPath(path);
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }
            Device.Post(delegate
            {
                LiveOperationCompletedEventArgs e = Perform(delegate { return Upload(path, fileName, overwriteExisting, inputStream); });
                EventHandler<LiveOperationCompletedEventArgs> handler = UploadCompleted;
                if (handler != null)
                {
                    handler(this, e);
                }
            });
        }

        public void DownloadAsync(string path)
        {
            CheckPath(path);
            Device.Post(delegate
            {
                LiveDownloadCompletedEventArgs e;
                try
                {
                    e = new LiveDownloadCompletedEventArgs(Download(path), null);
                }
                catch (Exception ex)
                {
                    e = new LiveDownloadCompletedEventArgs(null, AsLiveError(ex));
                }
                EventHandler<LiveDownloadCompletedEventArgs> handler = DownloadCompleted;
                if (handler != null)
                {
                    handler(this, e);
                }
            });
        }

        #region Operations on the drive folder

        private static IDictionary<string, object> Get(string path)
        {
            string query = null;
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                query = path.Substring(q + 1);
                path = path.Substring(0, q);
            }
            path = Normalize(path);

            const string filesSuffix = "/files";
            if (path.EndsWith(filesSuffix, StringComparison.Ordinal))
            {
                string folder = ResolveFolder(path.Substring(0, path.Length - filesSuffix.Length));
                return ListFolder(folder, ReadFilter(query));
            }

            // GET of a folder or file id: its own entry.
            string folderRel;
            if (TryParseFolderId(path, out folderRel))
            {
                string dir = FullPath(folderRel);
                if (!Directory.Exists(dir))
                {
                    throw NotFound(path);
                }
                return Entry(FolderId(folderRel), folderRel.Length == 0 ? "SkyDrive" : Path.GetFileName(dir), "folder");
            }
            string fileName;
            if (TryParseFileId(path, out folderRel, out fileName))
            {
                if (!File.Exists(Path.Combine(FullPath(folderRel), fileName)))
                {
                    throw NotFound(path);
                }
                return Entry(FileId(folderRel, fileName), fileName, "file");
            }
            throw NotFound(path);
        }

        private static IDictionary<string, object> Post(string path, IDictionary<string, object> body)
        {
            string parentRel = ResolveFolder(Normalize(path));
            object nameValue;
            string name = body.TryGetValue("name", out nameValue) ? nameValue as string : null;
            if (!IsValidName(name))
            {
                throw new LiveConnectException("The request does not give a valid folder name.");
            }
            string target = Path.Combine(FullPath(parentRel), name);
            if (Directory.Exists(target) || File.Exists(target))
            {
                throw new LiveConnectException("An item named '" + name + "' already exists on the cloud drive.");
            }
            Directory.CreateDirectory(target);

            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("id", FolderId(Combine(parentRel, name)));
            result.Add("name", name);
            return result;
        }

        private static IDictionary<string, object> Delete(string path)
        {
            path = Normalize(path);
            string folderRel;
            string fileName;
            if (TryParseFolderId(path, out folderRel) && folderRel.Length > 0)
            {
                string dir = FullPath(folderRel);
                if (!Directory.Exists(dir))
                {
                    throw NotFound(path);
                }
                Directory.Delete(dir, true);
            }
            else if (TryParseFileId(path, out folderRel, out fileName))
            {
                string file = Path.Combine(FullPath(folderRel), fileName);
                if (!File.Exists(file))
                {
                    throw NotFound(path);
                }
                File.Delete(file);
            }
            else
            {
                throw NotFound(path);
            }
            return new Dictionary<string, object>();
        }

        private static IDictionary<string, object> Upload(string path, string fileName, bool overwriteExisting, Stream input)
        {
            string folderRel = ResolveFolder(Normalize(path));
            if (!IsValidName(fileName))
            {
                throw new LiveConnectException("'" + fileName + "' is not a valid file name.");
            }
            string target = Path.Combine(FullPath(folderRel), fileName);
            if (Directory.Exists(target))
            {
                throw new LiveConnectException("A folder named '" + fileName + "' already exists on the cloud drive.");
            }
            if (File.Exists(target) && !overwriteExisting)
            {
                throw new LiveConnectException("The file '" + fileName + "' already exists on the cloud drive.");
            }

            using (MemoryStream content = new MemoryStream())
            {
                input.CopyTo(content);
                File.WriteAllBytes(target, content.ToArray());
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("id", FileId(folderRel, fileName));
            result.Add("name", fileName);
            return result;
        }

        private static Stream Download(string path)
        {
            path = Normalize(path);
            const string contentSuffix = "/content";
            string folderRel;
            string fileName;
            if (!path.EndsWith(contentSuffix, StringComparison.Ordinal)
                || !TryParseFileId(path.Substring(0, path.Length - contentSuffix.Length), out folderRel, out fileName))
            {
                throw NotFound(path);
            }
            string file = Path.Combine(FullPath(folderRel), fileName);
            if (!File.Exists(file))
            {
                throw NotFound(path);
            }

            MemoryStream result = new MemoryStream();
            byte[] bytes = File.ReadAllBytes(file);
            result.Write(bytes, 0, bytes.Length);
            result.Position = 0;
            return result;
        }

        private static IDictionary<string, object> ListFolder(string folderRel, string filter)
        {
            string dir = FullPath(folderRel);
            if (!Directory.Exists(dir))
            {
                throw NotFound(FolderId(folderRel));
            }

            List<object> data = new List<object>();
            if (filter != "files")
            {
                string[] folders = Directory.GetDirectories(dir);
                Array.Sort(folders, StringComparer.Ordinal);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    data.Add(Entry(FolderId(Combine(folderRel, name)), name, "folder"));
                }
            }
            if (filter != "folders")
            {
                string[] files = Directory.GetFiles(dir);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    data.Add(Entry(FileId(folderRel, name), name, "file"));
                }
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("data", data);
            return result;
        }

        #endregion

        #region Paths and ids

        private static void CheckPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (path.Trim().Length == 0)
            {
                throw new ArgumentException("The path is empty.", "path");
            }
        }

        private static string Normalize(string path)
        {
            return path.Trim().Trim('/');
        }

        private static string ReadFilter(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return null;
            }
            foreach (string pair in query.Split('&'))
            {
                if (pair.StartsWith("filter=", StringComparison.Ordinal))
                {
                    string filter = pair.Substring("filter=".Length);
                    if (filter != "folders" && filter != "files")
                    {
                        throw new LiveConnectException("The filter '" + filter + "' is not supported.");
                    }
                    return filter;
                }
            }
            return null;
        }

        /// <summary>The drive folder, made if missing; fails if something else stands there.</summary>
        private static string DriveRoot()
        {
            string drive = Device.DriveFolder;
            Directory.CreateDirectory(drive);
            return drive;
        }

        /// <summary>The folder below the drive that a relative path ("" the drive itself, "a/b") names.</summary>
        private static string FullPath(string relative)
        {
            string root = DriveRoot();
            if (relative.Length == 0)
            {
                return root;
            }
            return Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>"me/skydrive" or a folder id, as a relative path in the drive.</summary>
        private static string ResolveFolder(string path)
        {
            if (path == RootPath)
            {
                return "";
            }
            string folderRel;
            if (!TryParseFolderId(path, out folderRel))
            {
                throw NotFound(path);
            }
            return folderRel;
        }

        private static string Combine(string folderRel, string name)
        {
            return folderRel.Length == 0 ? name : folderRel + "/" + name;
        }

        private static string FolderId(string folderRel)
        {
            return FolderPrefix + Escape(folderRel);
        }

        private static string FileId(string folderRel, string name)
        {
            return FilePrefix + Escape(folderRel) + "." + Escape(name);
        }

        private static bool TryParseFolderId(string id, out string folderRel)
        {
            folderRel = null;
            if (!id.StartsWith(FolderPrefix, StringComparison.Ordinal))
            {
                return false;
            }
            string rest = id.Substring(FolderPrefix.Length);
            if (rest.IndexOf('.') >= 0 || rest.IndexOf('/') >= 0)
            {
                return false;
            }
            folderRel = Uri.UnescapeDataString(rest);
            return IsValidRelative(folderRel);
        }

        private static bool TryParseFileId(string id, out string folderRel, out string name)
        {
            folderRel = null;
            name = null;
            string[] parts = id.Split('.');
            if (parts.Length != 3 || parts[0] + "." != FilePrefix || parts[1].IndexOf('/') >= 0 || parts[2].IndexOf('/') >= 0)
            {
                return false;
            }
            folderRel = Uri.UnescapeDataString(parts[1]);
            name = Uri.UnescapeDataString(parts[2]);
            return IsValidRelative(folderRel) && IsValidName(name);
        }

        /// <summary>Keeps "." (the id separator), "/" and "%" out of an id's parts.</summary>
        private static string Escape(string text)
        {
            return text.Replace("%", "%25").Replace(".", "%2E").Replace("/", "%2F");
        }

        private static bool IsValidRelative(string relative)
        {
            if (relative.Length == 0)
            {
                return true;
            }
            foreach (string name in relative.Split('/'))
            {
                if (!IsValidName(name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>One name in the drive: no separators, and nothing that leaves the folder.</summary>
        private static bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(new[] { '/', '\\', '\0' }) < 0;
        }

        #endregion

        #region Results and errors

        private static Dictionary<string, object> Entry(string id, string name, string type)
        {
            Dictionary<string, object> entry = new Dictionary<string, object>();
            entry.Add("id", id);
            entry.Add("name", name);
            entry.Add("type", type);
            return entry;
        }

        private static LiveOperationCompletedEventArgs Perform(Func<IDictionary<string, object>> operation)
        {
            try
            {
                return new LiveOperationCompletedEventArgs(operation(), null);
            }
            catch (Exception ex)
            {
                return new LiveOperationCompletedEventArgs(null, AsLiveError(ex));
            }
        }

        private static LiveConnectException AsLiveError(Exception ex)
        {
            LiveConnectException live = ex as LiveConnectException;
            if (live != null)
            {
                return live;
            }
            return new LiveConnectException("The cloud drive could not be read or written: " + ex.Message, ex);
        }

        private static LiveConnectException NotFound(string path)
        {
            return new LiveConnectException("'" + path + "' does not name anything on the cloud drive.");
        }

        #endregion
    }
}

namespace Microsoft.Live.Controls
{
    public enum BrandingType
    {
        Windows,
        Skydrive,
        Messenger,
        Hotmail
    }

    /// <summary>
    /// Tapped, it signs in (a new session, SessionChanged with Connected); tapped again, it signs
    /// out (SessionChanged with no session and Unknown). There is no account to check, so signing
    /// in always works.
    /// </summary>
    public class SignInButton : Button
    {
        private LiveConnectSession session;

        public SignInButton()
        {
            Branding = BrandingType.Windows;
            Content = "Sign in";
        }

        public string ClientId { get; set; }

        public string Scopes { get; set; }

        public BrandingType Branding { get; set; }

        public event EventHandler<LiveConnectSessionChangedEventArgs> SessionChanged;

        protected override void OnClick()
        {
            base.OnClick();

            LiveConnectSessionChangedEventArgs e;
            if (session == null)
            {
                session = new LiveConnectSession();
                Content = "Sign out";
                e = new LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus.Connected, session, null);
            }
            else
            {
                session = null;
                Content = "Sign in";
                e = new LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus.Unknown, null, null);
            }

            EventHandler<LiveConnectSessionChangedEventArgs> handler = SessionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
