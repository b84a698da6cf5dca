/*
 * Stand-in for the Live SDK for Windows Phone (Microsoft.Live and Microsoft.Live.Controls): the
 * sign-in button and the client that backs the app's data up to the user's cloud drive. There is
 * no Live service here: signing in always works, and the cloud drive is a local folder,
 * PhoneStub.Device.DriveFolder, with folders of files. LiveConnectClient really lists, makes,
 * deletes, uploads and downloads there and answers with the dictionaries the service gives
 * ({"data": [...]} of "id", "name", "type"). Every completion comes later, through Device.Post.
 * A drive that cannot be read or written completes with a LiveConnectException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PhoneStub;

namespace Microsoft.Live
{
    public class LiveConnectSession
    {
    }

    public enum LiveConnectSessionStatus
    {
        Unknown,
        Connected
    }

    public class LiveConnectSessionChangedEventArgs : EventArgs
    {
        public LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus status, LiveConnectSession session)
        {
            Status = status;
            Session = session;
        }

        public LiveConnectSession Session { get; private set; }
        public LiveConnectSessionStatus Status { get; private set; }
    }

    public class LiveConnectException : Exception
    {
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
        public Stream Result { get; private set; }
    }

    /// <summary>
    /// Ids are "folder.NAME" for a folder of the drive and "file.FOLDER/NAME" for a file in one.
    /// Paths: "me/skydrive/files" lists the folders, "ID/files" a folder's files, "ID/content" is a
    /// file's content; a folder is made in "me/skydrive".
    /// </summary>
    public class LiveConnectClient
    {
        public LiveConnectClient(LiveConnectSession session)
        {
        }

        public event EventHandler<LiveOperationCompletedEventArgs> GetCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> PostCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> DeleteCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> UploadCompleted;
        public event EventHandler<LiveDownloadCompletedEventArgs> DownloadCompleted;

        public void GetAsync(string path)
        {
            Device.Post(delegate
            {
                LiveOperationCompletedEventArgs e = Run(delegate
                {
                    if (path.TrimStart('/').StartsWith("me/skydrive/files"))
                    {
                        return List(Directory.GetDirectories(Drive()), "folder");
                    }
                    return List(Directory.GetFiles(FullPath(path.Substring(0, path.LastIndexOf("/files")))), "file");
                });
                Raise(GetCompleted, e);
            });
        }

        public void PostAsync(string path, IDictionary<string, object> body)
        {
            Device.Post(delegate
            {
                Raise(PostCompleted, Run(delegate
                {
                    string folder = Path.Combine(Drive(), (string)body["name"]);
                    Directory.CreateDirectory(folder);
                    return Entry(folder, "folder");
                }));
            });
        }

        public void DeleteAsync(string path)
        {
            Device.Post(delegate
            {
                Raise(DeleteCompleted, Run(delegate
                {
                    Directory.Delete(FullPath(path), true);
                    return new Dictionary<string, object>();
                }));
            });
        }

        public void UploadAsync(string path, string fileName, bool overwriteExisting, Stream inputStream, object userState)
        {
            Device.Post(delegate
            {
                Raise(UploadCompleted, Run(delegate
                {
                    string file = Path.Combine(FullPath(path), fileName);
                    using (var output = new FileStream(file, overwriteExisting ? FileMode.Create : FileMode.CreateNew))
                    {
                        inputStream.CopyTo(output);
                    }
                    return Entry(file, "file");
                }));
            });
        }

        public void DownloadAsync(string path)
        {
            Device.Post(delegate
            {
                LiveDownloadCompletedEventArgs e;
                try
                {
                    e = new LiveDownloadCompletedEventArgs(new MemoryStream(File.ReadAllBytes(FullPath(path.Substring(0, path.LastIndexOf("/content"))))), null);
                }
                catch (Exception ex)
                {
                    e = new LiveDownloadCompletedEventArgs(null, new LiveConnectException("The cloud drive could not be read: " + ex.Message, ex));
                }
                if (DownloadCompleted != null)
                {
                    DownloadCompleted(this, e);
                }
            });
        }

        private void Raise(EventHandler<LiveOperationCompletedEventArgs> handler, LiveOperationCompletedEventArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private static LiveOperationCompletedEventArgs Run(Func<IDictionary<string, object>> operation)
        {
            try
            {
                return new LiveOperationCompletedEventArgs(operation(), null);
            }
            catch (Exception ex)
            {
                return new LiveOperationCompletedEventArgs(null, new LiveConnectException("The cloud drive could not be read or written: " + ex.Message, ex));
            }
        }

        /// <summary>The drive's folder, made when first needed; this fails when a file stands there.</summary>
        private static string Drive()
        {
            Directory.CreateDirectory(Device.DriveFolder);
            return Device.DriveFolder;
        }

        /// <summary>The folder or file an id names.</summary>
        private static string FullPath(string id)
        {
            id = id.TrimStart('/');
            return Path.Combine(Drive(), id.Substring(id.IndexOf('.') + 1));
        }

        private static IDictionary<string, object> List(IEnumerable<string> paths, string type)
        {
            return new Dictionary<string, object> { { "data", paths.OrderBy(p => p, StringComparer.Ordinal).Select(p => (object)Entry(p, type)).ToList() } };
        }

        private static IDictionary<string, object> Entry(string path, string type)
        {
            string id = type + "." + Path.GetRelativePath(Device.DriveFolder, path).Replace('\\', '/');
            return new Dictionary<string, object> { { "id", id }, { "name", Path.GetFileName(path) }, { "type", type } };
        }
    }
}

namespace Microsoft.Live.Controls
{
    public enum BrandingType
    {
        Windows,
        Skydrive
    }

    /// <summary>Loaded, it reports that there is no session; tapped, it signs in; tapped again, it signs out.</summary>
    public class SignInButton : Button
    {
        private LiveConnectSession session;
        private bool reported;

        public SignInButton()
        {
            Content = "Sign in";
            Loaded += SignInButton_Loaded;
        }

        public string ClientId { get; set; }
        public string Scopes { get; set; }
        public BrandingType Branding { get; set; }

        public event EventHandler<LiveConnectSessionChangedEventArgs> SessionChanged;

        private void SignInButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (!reported)
            {
                reported = true;
                ReportSession();
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            session = session == null ? new LiveConnectSession() : null;
            Content = session == null ? "Sign in" : "Sign out";
            ReportSession();
        }

        private void ReportSession()
        {
            if (SessionChanged != null)
            {
                SessionChanged(this, new LiveConnectSessionChangedEventArgs(session == null ? LiveConnectSessionStatus.Unknown : LiveConnectSessionStatus.Connected, session));
            }
        }
    }
}
