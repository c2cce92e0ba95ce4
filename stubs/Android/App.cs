// Stand-in for Mono.Android's Android.App: Activity, AlertDialog, DownloadManager.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum DownloadVisibility
    {
        Visible = 0,
        VisibleNotifyCompleted = 1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        ScreenOrientation orientation = ScreenOrientation.Unspecified;

        /// <summary>
        /// Only stores the value and reports it to the host; on Android, setting it rotates the
        /// activity's screen.
        /// </summary>
        public ScreenOrientation RequestedOrientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                Host.Show("orientation: " + value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Returns the activity itself, whereas Android returns the separate application-wide
        /// context.
        /// </summary>
        public Context ApplicationContext => this;

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>Without an override the back key closes the activity.</summary>
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                Finish();
                return true;
            }
            return false;
        }

        public void Finish()
        {
            Host.Finished = true;
            Host.Show("activity finished");
        }

        /// <summary>
        /// The unknown-sources intent is only parked in Host.SettingsScreen; other intents go to
        /// StartActivity, dropping the request code that Android would pass back to
        /// OnActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action == Android.Provider.Settings.ActionManageUnknownAppSources)
            {
                intent.RequestCode = requestCode;
                Host.SettingsScreen = intent;
                Host.Show("settings: install unknown apps from " + intent.Data + "? (allow/deny)");
                return;
            }
            StartActivity(intent);
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        public string Title;
        public string Message;
        public bool Cancelable = true;
        public readonly Dictionary<string, EventHandler<DialogClickEventArgs>> Buttons = new Dictionary<string, EventHandler<DialogClickEventArgs>>();

        public override string ToString()
        {
            return Title + " / " + Message + " " + string.Join(" ", Buttons.Keys.Select(b => "[" + b + "]"));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                dialog.Cancelable = cancelable;
                return this;
            }

            public Builder SetIcon(int iconId)
            {
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons[text] = handler;
                return this;
            }

            /// <summary>
            /// Both button kinds share one table keyed by text, so equal texts replace each other;
            /// Android keeps neutral and negative buttons separate.
            /// </summary>
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons[text] = handler;
                return this;
            }

            public AlertDialog Show()
            {
                Host.Dialog = dialog;
                Host.Show("dialog: " + dialog);
                return dialog;
            }
        }
    }

    /// <summary>Downloads over HTTP in the background, then broadcasts ActionDownloadComplete.</summary>
    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ExtraDownloadId = "extra_download_id";
        public const string ColumnLocalUri = "local_uri";

        static long lastId;
        static readonly ConcurrentDictionary<long, string> localUris = new ConcurrentDictionary<long, string>();

        /// <summary>
        /// A request without a destination fails here but still broadcasts completion, with an
        /// empty local_uri; Android would download it to a default location.
        /// </summary>
        public long Enqueue(Request request)
        {
            long id = Interlocked.Increment(ref lastId);
            localUris[id] = null;
            Task.Run(async () =>
            {
                string localUri = "";
                try
                {
                    using (var client = new HttpClient())
                    {
                        byte[] data = await client.GetByteArrayAsync(request.Uri.ToString());
                        Directory.CreateDirectory(Path.GetDirectoryName(request.Destination));
                        File.WriteAllBytes(request.Destination, data);
                        localUri = "file://" + request.Destination;
                    }
                }
                catch (Exception ex)
                {
                    Host.Show("download failed: " + ex.Message);
                }
                localUris[id] = localUri;
                Host.Broadcast(new Intent(ActionDownloadComplete).PutExtra(ExtraDownloadId, id));
            });
            return id;
        }

        /// <summary>
        /// Rows hold only _id and local_uri, and a query with no id filter matches nothing;
        /// Android's cursor has more columns, such as status, and an unfiltered query lists every
        /// download.
        /// </summary>
        public ICursor InvokeQuery(Query query)
        {
            var rows = query.Ids.Where(localUris.ContainsKey).Select(id => new[] { id.ToString(), localUris[id] ?? "" }).ToList();
            return new Cursor(new[] { "_id", ColumnLocalUri }, rows);
        }

        public class Request : Java.Lang.Object
        {
            internal Android.Net.Uri Uri;
            internal string Destination;

            public Request(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public Request SetDestinationUri(Android.Net.Uri uri)
            {
                Destination = new System.Uri(uri.ToString()).LocalPath;
                return this;
            }

            public Request SetDestinationInExternalFilesDir(Context context, string dirType, string subPath)
            {
                Destination = Path.Combine(context.GetExternalFilesDir(dirType).AbsolutePath, subPath);
                return this;
            }

            /// <summary>
            /// This setter and those below ignore their arguments; Android applies them to the
            /// download and its notification.
            /// </summary>
            public Request SetAllowedOverRoaming(bool allowed)
            {
                return this;
            }

            public Request SetNotificationVisibility(DownloadVisibility visibility)
            {
                return this;
            }

            public Request SetMimeType(string mimeType)
            {
                return this;
            }

            public Request SetTitle(string title)
            {
                return this;
            }

            public Request SetDescription(string description)
            {
                return this;
            }

            public Request SetVisibleInDownloadsUi(bool visible)
            {
                return this;
            }

            public void AllowScanningByMediaScanner()
            {
            }
        }

        public class Query : Java.Lang.Object
        {
            internal long[] Ids = new long[0];

            public Query SetFilterById(params long[] ids)
            {
                Ids = ids;
                return this;
            }
        }

        class Cursor : Java.Lang.Object, ICursor
        {
            readonly string[] columns;
            readonly List<string[]> rows;
            int position = -1;

            public Cursor(string[] columns, List<string[]> rows)
            {
                this.columns = columns;
                this.rows = rows;
            }

            public bool MoveToFirst()
            {
                position = 0;
                return rows.Count > 0;
            }

            public int GetColumnIndex(string columnName)
            {
                return Array.IndexOf(columns, columnName);
            }

            public string GetString(int columnIndex)
            {
                return rows[position][columnIndex];
            }

            public void Close()
            {
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}
