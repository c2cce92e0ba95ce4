// Stand-in for Mono.Android's Android.Content and Android.Content.PM: contexts, intents, receivers and
// the package manager, which reads the installed app from its AndroidManifest.xml and an APK (a zip
// holding a text AndroidManifest.xml and META-INF/CERT.RSA) from the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using AndroidHost;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string DownloadService = "download";

        public string PackageName => Host.PackageName;

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        /// <summary>The app's folder on external storage: Android/data/PACKAGE/files/TYPE under the device's storage.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            string path = Path.Combine(Host.Storage, "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            // Any other service name gives null here, while Android returns its other system
            // services.
            return name == DownloadService ? new Android.App.DownloadManager() : null;
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Host.Receivers.Add((this, receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Host.Receivers.RemoveAll(r => r.receiver == receiver);
        }

        public void StartActivity(Intent intent)
        {
            Host.Started.Add(intent);
            Host.Show("started: " + intent);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, long> extras = new Dictionary<string, long>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        internal int RequestCode;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        /// <summary>
        /// Extras hold only long values, unlike Android's intents, which take many types.
        /// </summary>
        public Intent PutExtra(string name, long value)
        {
            extras[name] = value;
            return this;
        }

        public long GetLongExtra(string name, long defaultValue)
        {
            return extras.TryGetValue(name, out long value) ? value : defaultValue;
        }

        public override string ToString()
        {
            return Action + " " + Data + " " + Type + " (" + Flags + ")";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 0x1,
        Signatures = 0x40
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] signature;

        public Signature(byte[] signature)
        {
            this.signature = signature;
        }

        public string ToCharsString()
        {
            return string.Concat(signature.Select(b => b.ToString("x2")));
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public string VersionName;
        public IList<Signature> Signatures;

        internal static PackageInfo Read(XElement manifest, byte[] certificate)
        {
            return new PackageInfo
            {
                PackageName = (string)manifest.Attribute("package"),
                VersionName = (string)manifest.Attribute(Host.AndroidNs + "versionName"),
                Signatures = new List<Signature> { new Signature(certificate) }
            };
        }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The installed app, signed with the device's debug certificate.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Host.Manifest();
            if ((string)manifest.Attribute("package") != packageName)
            {
                throw new InvalidOperationException("NameNotFoundException: " + packageName);
            }
            return PackageInfo.Read(manifest, Host.DebugCertificate);
        }

        /// <summary>Reads an APK file; null when it is not one.</summary>
        public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags)
        {
            try
            {
                using (var zip = ZipFile.OpenRead(archiveFilePath))
                using (var manifest = zip.GetEntry("AndroidManifest.xml").Open())
                using (var cert = zip.GetEntry("META-INF/CERT.RSA").Open())
                using (var bytes = new MemoryStream())
                {
                    cert.CopyTo(bytes);
                    return PackageInfo.Read(XDocument.Load(manifest).Root, bytes.ToArray());
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool CanRequestPackageInstalls()
        {
            return Host.InstallPackagesAllowed;
        }
    }
}
