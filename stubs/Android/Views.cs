// Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Webkit, and for the support
// libraries (Android.Support.*): views print what the device shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using AndroidHost;

namespace Android.Views
{
    public enum Keycode
    {
        Back = 4
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public ViewStates Visibility { get; set; }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // Context and duration are ignored; Show just prints the text, with no short or long
            // display time.
            return new Toast(text);
        }

        public void Show()
        {
            Host.Show("toast: " + text);
        }
    }
}

namespace Android.Webkit
{
    public enum CacheModes
    {
        Default = -1,
        NoCache = 2
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool AppCacheEnabled { get; private set; } = true;
        public CacheModes CacheMode { get; set; }

        public void SetAppCacheEnabled(bool flag)
        {
            AppCacheEnabled = flag;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    /// <summary>Loads a URL (an asset of the app or any other), keeps the scripts evaluated on the page and the Java objects exposed to it.</summary>
    public class WebView : Views.View
    {
        WebViewClient client;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Error { get; private set; }
        public List<string> Scripts { get; } = new List<string>();
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string name)
        {
            JavascriptInterfaces[name] = obj;
        }

        public void RemoveJavascriptInterface(string name)
        {
            JavascriptInterfaces.Remove(name);
        }

        public void LoadUrl(string url)
        {
            const string assets = "file:///android_asset/";
            Url = url;
            Error = null;
            Scripts.Clear();
            // Nothing is fetched: only asset URLs are checked, for a file under AppDir/Assets with
            // query or fragment cut off, and OnPageFinished runs at once, not after an
            // asynchronous load as on Android.
            if (url.StartsWith(assets) && !File.Exists(Path.Combine(Host.AppDir, "Assets", url.Substring(assets.Length).Split('?', '#')[0])))
            {
                Error = "net::ERR_FILE_NOT_FOUND";
            }
            client?.OnPageFinished(this, url);
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            // The script is recorded and printed but never run, and resultCallback is never
            // called, unlike Android's WebView.
            Scripts.Add(script);
            Host.Show("script on " + Url + ": " + script);
        }
    }

    public class WebStorage : Java.Lang.Object
    {
        public static WebStorage Instance { get; } = new WebStorage();

        public void DeleteAllData()
        {
            Host.Show("web storage cleared");
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie()
        {
            Host.Show("cookies cleared");
        }

        public void RemoveSessionCookie()
        {
            Host.Show("session cookies cleared");
        }

        public void Flush()
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class BottomNavigationView : Views.View
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }

        public event Action<int> ItemSelected;

        /// <summary>The user taps item index (0 is the first).</summary>
        public void Tap(int index)
        {
            ItemSelected?.Invoke(index);
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            // Every call prompts, even for permissions already in Host.Granted, whereas Android
            // answers already granted ones without asking.
            Host.PermissionPrompt = permissions;
            Host.PermissionRequestCode = requestCode;
            Host.Show("permission prompt: " + string.Join(", ", permissions) + " (allow/deny)");
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int CheckSelfPermission(Context context, string permission)
        {
            return (int)(Host.Granted.Contains(permission) ? Permission.Granted : Permission.Denied);
        }
    }

    /// <summary>Gives content:// URIs for files under the paths of the provider's meta-data in the manifest.</summary>
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            XNamespace android = Host.AndroidNs;
            var provider = Host.Manifest().Descendants("provider").First(p => (string)p.Attribute(android + "authorities") == authority);
            string resource = ((string)provider.Element("meta-data").Attribute(android + "resource")).TrimStart('@');
            var paths = XDocument.Load(Path.Combine(Host.AppDir, "Resources", resource + ".xml")).Root.Elements();
            foreach (var path in paths)
            {
                // Any path element other than external-files-path is rooted at Host.Storage here,
                // whereas FileProvider gives files-path, cache-path and the others their own
                // directories.
                string root = path.Name.LocalName == "external-files-path" ? context.GetExternalFilesDir(null).AbsolutePath : Host.Storage;
                root = Path.Combine(root, (string)path.Attribute("path") ?? "");
                if (file.AbsolutePath.StartsWith(root))
                {
                    return Android.Net.Uri.Parse("content://" + authority + "/" + (string)path.Attribute("name") + "/" + Path.GetRelativePath(root, file.AbsolutePath));
                }
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}
