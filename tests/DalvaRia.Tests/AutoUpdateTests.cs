using System.Globalization;
using System.IO;
using Android.App;
using Android.Content;
using AndroidHost;
using DalvaRia.Droid;
using Xunit;

namespace DalvaRia.Tests
{
    public class AutoUpdateTests
    {
        const string Offer = "检测到新版本,是否更新?";
        const string Downloaded = "更新包下载完成,点击确定将自动安装,如安装失败,请先卸载当前程序.";
        const string Saved = TestDevice.Package + ".apk";

        /// <summary>
        /// A false result always costs the full wait, which is why checks that expect no dialog
        /// pass 1500 ms instead of the default 10 s.
        /// </summary>
        static bool Shows(string message, int milliseconds = 10000) => Host.WaitFor(() => Host.Dialog?.Message == message, milliseconds);

        /// <summary>A launch with a package on disk and none offered by the server.</summary>
        static TestDevice WithPackageOnDisk(string package, string version, string certificate = "CN=Android Debug,O=Android,C=US", int api = 28)
        {
            string storage = Directory.CreateTempSubdirectory("device").FullName;
            TestDevice.WriteApk(Path.Combine(TestDevice.Downloads(storage), Saved), package, version, certificate);
            // The server is told to offer no package, so any offer must come from the package
            // written to the downloads folder; the default certificate text matches
            // Host.DebugCertificate's.
            var device = new TestDevice(api, storage, "null");
            // Answers the storage permission prompt, without which no update check follows, as the
            // permission test shows.
            device.Run("allow");
            return device;
        }

        [Fact]
        public void Permission_DenyToastsAndChecksNothing_AllowChecks()
        {
            const string Prompt = "permission prompt: android.permission.READ_EXTERNAL_STORAGE, android.permission.WRITE_EXTERNAL_STORAGE";
            // API 23 (M) already asks at runtime, and so does the default device.
            Assert.Contains(Prompt, new TestDevice(23).Phone.Screen());
            var device = new TestDevice();
            Assert.Contains(Prompt, device.Phone.Screen());
            Assert.Contains("toast: 权限获取失败,文件无法下载.", device.Run("deny"));
            Assert.False(Shows(Offer, 1500));
            // Each new device prompts again; this one is allowed, so the server's offer appears.
            new TestDevice().Run("allow");
            Assert.True(Shows(Offer));
        }

        [Fact]
        public void UpdateFromServer_DownloadsUnderThePackageNameThenInstalls()
        {
            var device = new TestDevice();
            device.Run("allow");
            Assert.Contains("dialog: 软件更新 / " + Offer + " [更新] [取消]", device.Run("click 取消"));
            // Cancelling closes the offer without leaving another dialog.
            Assert.Null(Host.Dialog);
            device = new TestDevice();
            device.Run("allow");
            Assert.Contains("toast: 更新安装包已在后台运行", device.Run("click 更新"));
            Assert.True(Shows(Downloaded));
            // The package is saved under the package name plus .apk.
            Assert.True(File.Exists(Path.Combine(TestDevice.Downloads(Host.Storage), Saved)));
            device.Run("click 确定");
            // At the default API the OK click opens the install-unknown-apps settings screen
            // first, as the install test shows for API 26 and up.
            Assert.NotNull(Host.SettingsScreen);
        }

        [Fact]
        public void UpdateFromServer_NoVersionShowsNothing_MissingPackageToastsFailure()
        {
            new TestDevice(serverApk: "null").Run("allow");
            Assert.False(Shows(Offer, 1500));
            var device = new TestDevice(serverApk: "{\"version\":\"v1.1\",\"file\":\"missing.apk\"}");
            device.Run("allow");
            device.Run("click 更新");
            // The server has no missing.apk under apk/ and answers 404; the wait polls Output
            // because a toast leaves no Host state.
            Assert.True(Host.WaitFor(() => device.Output.Contains("toast: 下载失败")));
        }

        [Fact]
        public void UpdateFromDisk_AtTheNextLaunchOffersTheDownloadedPackage()
        {
            var device = new TestDevice();
            device.Run("allow");
            device.Run("click 更新");
            Assert.True(Shows(Downloaded));
            // Same storage and no server package: the package downloaded above is offered at the
            // next launch.
            new TestDevice(storage: Host.Storage, serverApk: "null").Run("allow");
            Assert.True(Shows(Offer));
            Host.Click("更新");
            Assert.NotNull(Host.SettingsScreen);
            // Once that version runs, its package left on disk no longer stops the server's offer.
            string installed = Directory.CreateTempSubdirectory("device").FullName;
            TestDevice.WriteApk(Path.Combine(TestDevice.Downloads(installed), Saved), TestDevice.Package, "1.0");
            new TestDevice(storage: installed).Run("allow");
            Assert.True(Shows(Offer));
        }

        [Theory]
        [InlineData(28, "content://com.dalvaria.devicemonitor.provider/download/" + Saved)]
        [InlineData(24, "content://com.dalvaria.devicemonitor.provider/download/" + Saved)]
        [InlineData(23, "file://")]
        public void Install_StartsTheInstallerWithTheUriOfTheApiLevel(int api, string uri)
        {
            var device = WithPackageOnDisk(TestDevice.Package, "1.1", api: api);
            device.Run("click 更新");
            // From API 26 (O) the installer waits for the user to allow installs from this app;
            // below that it starts at once.
            if (api >= 26)
            {
                Assert.Empty(Host.Started);
                Assert.Contains("settings: install unknown apps from package:" + TestDevice.Package, device.Phone.Screen());
                device.Run("allow");
            }
            Assert.StartsWith("android.intent.action.INSTALL_PACKAGE " + uri, Assert.Single(Host.Started).ToString());
            Assert.EndsWith(Saved, Host.Started[0].Data.ToString());
        }

        [Theory]
        [InlineData("com.other.monitor", "CN=Android Debug,O=Android,C=US")]
        [InlineData(TestDevice.Package, "CN=Someone Else")]
        public void Install_RefusesAPackageOfAnotherNameOrCertificate(string package, string certificate)
        {
            var device = WithPackageOnDisk(package, "1.1", certificate);
            // The offer still appears, so name and certificate are checked only when the user
            // chooses to install.
            Assert.True(Shows(Offer));
            Assert.Contains("toast: 更新包校验失败,无法安装.", device.Run("click 更新"));
            Assert.Null(Host.SettingsScreen);
            Assert.Empty(Host.Started);
        }

        [Theory]
        [InlineData("1.10", true)]
        [InlineData("1.0", false)]
        [InlineData("0.9", false)]
        [InlineData("2", true, "de-DE")]
        public void VersionOnDisk_IsComparedAsADecimal(string version, bool offered, string culture = "")
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            // The de-DE case checks that versions are read independent of culture: with German
            // number rules a text like 1.0 parses as 10, which would put 2 below it; 1.10 counts
            // as 1.1, above 1.0, while 1.0 and 0.9 are not offered.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                WithPackageOnDisk(TestDevice.Package, version);
                Assert.Equal(offered, Shows(Offer, 1500));
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void DownloadReceiver_IgnoresAnotherDownloadsId()
        {
            new TestDevice();
            Activity activity = Host.Activity;
            var request = new DownloadManager.Request(Android.Net.Uri.Parse("http://update.example:15084/apk/devicemonitor-v1.1.apk")).SetDestinationInExternalFilesDir(activity, "Download", Saved);
            long id = ((DownloadManager)activity.GetSystemService(Context.DownloadService)).Enqueue(request);
            var receiver = new DownloadBroadcastReceiver(id);
            activity.RegisterReceiver(receiver, new IntentFilter(DownloadManager.ActionDownloadComplete));
            // Called directly with the next id, the receiver shows no dialog; the Downloaded
            // dialog comes only afterwards, from the completion of the enqueued download.
            receiver.OnReceive(activity, new Intent(DownloadManager.ActionDownloadComplete).PutExtra(DownloadManager.ExtraDownloadId, id + 1));
            Assert.Null(Host.Dialog);
            Assert.True(Shows(Downloaded));
        }
    }
}
