/*
 * Launches the app in this process against a cloud API that is started once per test run. The
 * static constructor copies the APK into a temp cloud folder, starts the API on that data, and
 * sends all HTTP through it by proxy. Each instance rewrites apps.json with the offered APK, sets
 * the static Host storage and API level, and launches a Phone that writes to its own StringWriter.
 * Because Host state is static, the assembly attribute turns off parallel tests.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using AndroidHost;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalvaRia.Tests
{
    /// <summary>The device console with the app launched, against the cloud API stand-in (started once, in this process).</summary>
    public class TestDevice
    {
        public const string Package = "com.dalvaria.devicemonitor";
        public const string ServerApk = "{\"version\":\"v1.1\",\"file\":\"devicemonitor-v1.1.apk\"}";
        /// <summary>
        /// Shared by every instance; the constructor rewrites it before each launch.
        /// </summary>
        static readonly string data = Path.Combine(Directory.CreateTempSubdirectory("cloud").FullName, "apps.json");

        static TestDevice()
        {
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(data), "apk"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "apk", "devicemonitor-v1.1.apk"), Path.Combine(Path.GetDirectoryName(data), "apk", "devicemonitor-v1.1.apk"));
            // Wait blocks until the API is listening, so the first launch can reach it.
            CloudApi.Program.CreateApp(new[] { "--data", data }).StartAsync().Wait();
            // Sets the proxy for both HttpClient and WebRequest so that either client reaches the
            // cloud API.
            HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new WebProxy(CloudApi.Program.Url);
        }

        readonly StringWriter output = new StringWriter();

        /// <summary>Launches the app; the server offers the package <paramref name="serverApk"/> (JSON, "null" for none).</summary>
        public TestDevice(int api = 28, string storage = null, string serverApk = ServerApk)
        {
            var apps = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "apps.json")));
            // Replaces only the apk entry; passing "null" leaves a JSON null, so no package is
            // offered.
            apps["devicemonitor"]["apk"] = JsonNode.Parse(serverApk);
            File.WriteAllText(data, apps.ToJsonString());
            // A null storage gives a new empty temp folder; passing an existing path lets a launch
            // reuse that folder's files.
            Host.Storage = storage ?? Directory.CreateTempSubdirectory("device").FullName;
            Host.Api = api;
            Phone = new Device.Phone(output);
            Phone.Launch();
        }

        public Device.Phone Phone { get; }

        public string Output => output.ToString();

        /// <summary>
        /// Download folder for this package under the given storage root.
        /// </summary>
        public static string Downloads(string storage) => Path.Combine(storage, "Android", "data", Package, "files", "Download");

        public string Run(string command)
        {
            // The length before the command lets Substring return only the text this command
            // wrote.
            int start = output.GetStringBuilder().Length;
            Phone.Run(command);
            return output.ToString().Substring(start);
        }

        public static TestDevice Home()
        {
            var device = new TestDevice();
            device.Run("js nologin:{\"UserName\":\"zhang\"}");
            return device;
        }

        public static Android.Webkit.WebView WebView(Page tab)
        {
            // Throws unless the tab is a NavigationPage whose current page is a ContentPage.
            var page = (ContentPage)((NavigationPage)tab).CurrentPage;
            // The renderer's Control is the native web view, so its Url is the page that was
            // loaded.
            return ((WebViewRenderer)Platform.GetRenderer(page.Content)).Control;
        }

        /// <summary>An APK of this device's kind: a zip with a text manifest and the certificate.</summary>
        public static void WriteApk(string path, string package, string version, string certificate = "CN=Android Debug,O=Android,C=US")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Create mode opens the file as new, so an existing file at path makes this throw.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("AndroidManifest.xml").Open()))
                {
                    // The package and version are concatenated into the attributes without
                    // escaping.
                    writer.Write("<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"" + package + "\" android:versionName=\"" + version + "\" />");
                }
                using (var writer = new StreamWriter(zip.CreateEntry("META-INF/CERT.RSA").Open()))
                {
                    // The certificate is stored as plain text in the signature entry.
                    writer.Write(certificate);
                }
            }
        }
    }
}
