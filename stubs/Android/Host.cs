// Stand-in for the Android device itself: the main thread, the screen (toasts, dialogs, prompts,
// settings screen, started intents), the device settings and the launch of an activity.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidHost
{
    public static class Host
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        // Device settings
        public static string Storage = Path.Combine(Path.GetTempPath(), "android-device");
        public static int Api = 28;
        public static bool MediaMounted = true;
        public static readonly byte[] DebugCertificate = Encoding.ASCII.GetBytes("CN=Android Debug,O=Android,C=US");

        // Where the installed app's files (manifest, assets, resources) are
        public static string AppDir = AppContext.BaseDirectory;
        public static string PackageName;
        public static Action<string> Show = Console.WriteLine;

        public static Thread MainThread;
        static BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();

        public static Activity Activity;
        public static bool Finished;
        public static AlertDialog Dialog;
        public static string[] PermissionPrompt;
        public static int PermissionRequestCode;
        public static Intent SettingsScreen;
        public static bool InstallPackagesAllowed;
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static readonly List<Intent> Started = new List<Intent>();
        internal static readonly List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();

        public static XElement Manifest()
        {
            return XDocument.Load(Path.Combine(AppDir, "AndroidManifest.xml")).Root;
        }

        /// <summary>Installs the app of AppDir and launches its activity on the calling thread, which becomes the main thread.</summary>
        public static Activity Launch(Type activityType)
        {
            MainThread = Thread.CurrentThread;
            mainQueue = new BlockingCollection<Action>();
            Finished = false;
            Dialog = null;
            PermissionPrompt = null;
            SettingsScreen = null;
            InstallPackagesAllowed = false;
            Granted.Clear();
            Started.Clear();
            Receivers.Clear();
            PackageName = (string)Manifest().Attribute("package");
            Activity = (Activity)System.Activator.CreateInstance(activityType);
            Activity.PerformCreate(null);
            RunPending();
            return Activity;
        }

        public static void Post(Action action)
        {
            mainQueue.Add(action);
        }

        public static void RunPending()
        {
            while (mainQueue.TryTake(out Action action))
            {
                action();
            }
        }

        /// <summary>Runs the main thread until the condition holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            RunPending();
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                if (mainQueue.TryTake(out Action action, 20))
                {
                    action();
                }
            }
            return true;
        }

        public static void Broadcast(Intent intent)
        {
            Post(() =>
            {
                // Receivers are matched on one action only; Android's IntentFilter can also hold
                // several actions and test categories and data.
                foreach (var r in Receivers.Where(r => r.filter.Action == intent.Action).ToList())
                {
                    r.receiver.OnReceive(r.context, intent);
                }
            });
        }

        /// <summary>The user presses a button of the dialog on screen.</summary>
        public static bool Click(string text)
        {
            if (Dialog == null || !Dialog.Buttons.ContainsKey(text))
            {
                return false;
            }
            var dialog = Dialog;
            Dialog = null;
            // Every button passes which as 0 here, whereas Android passes BUTTON_POSITIVE (-1),
            // BUTTON_NEGATIVE (-2) or BUTTON_NEUTRAL (-3).
            dialog.Buttons[text](dialog, new DialogClickEventArgs(0));
            return true;
        }

        /// <summary>The user answers the permission prompt or the install-unknown-apps settings screen.</summary>
        public static bool Answer(bool allow)
        {
            if (PermissionPrompt != null)
            {
                string[] permissions = PermissionPrompt;
                PermissionPrompt = null;
                if (allow)
                {
                    Granted.UnionWith(permissions);
                }
                var results = permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray();
                Activity.OnRequestPermissionsResult(PermissionRequestCode, permissions, results);
                return true;
            }
            if (SettingsScreen != null)
            {
                int requestCode = SettingsScreen.RequestCode;
                SettingsScreen = null;
                InstallPackagesAllowed = allow;
                Activity.PerformActivityResult(requestCode, allow ? Result.Ok : Result.Canceled, null);
                return true;
            }
            return false;
        }
    }
}
