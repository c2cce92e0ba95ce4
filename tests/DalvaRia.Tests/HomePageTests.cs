/*
 * Drives the home screen of an app that has been launched and logged in with TestDevice.Home. Most
 * tests send console commands such as "tab N", "back" and "js Action:arg" and check the screen
 * text that Run returns. Some tests also inspect the HomePage tabs directly. The ClearCache test
 * runs the device as a separate dotnet process, because that command ends the process. It points
 * the child process at the cloud API through http_proxy and gives it a fresh storage folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using AndroidHost;
using Xamarin.Forms;
using Xunit;

namespace DalvaRia.Tests
{
    public class HomePageTests
    {
        /// <summary>
        /// Base that relative page URLs resolve against; the expected tab and web view URLs are
        /// built from it.
        /// </summary>
        const string Pages = "http://update.example:15084/pages/";
        /// <summary>
        /// Opens the menu level titled 设备列表 with id 5; that id is joined onto the query of some of
        /// the level's URLs.
        /// </summary>
        const string ChangeMenu = "js ChangeMenu:{\"title\":\"设备列表\",\"id\":\"5\"}";

        /// <summary>
        /// The cast throws unless a command such as nologin has already made HomePage the main
        /// page.
        /// </summary>
        static HomePage Home => (HomePage)Application.Current.MainPage;

        [Fact]
        public void Tabs_SelectHideTheBarAndTurnTheScreen()
        {
            var device = TestDevice.Home();
            device.Run("tab 2");
            device.Run("js LoadUrl:/pages/detail.html");
            // Only the selected tab 2 grows to a stack of 2, which shows that LoadUrl pushes onto
            // the current tab's navigation.
            Assert.Equal(new[] { 1, 2, 1 }, Home.Children.Select(tab => tab.Navigation.NavigationStack.Count));
            device.Run(ChangeMenu);
            Assert.Contains("tab bar: invisible", device.Run("tab 3"));
            // Back from tab 3 of this level reselects tab 1 and makes the tab bar visible again.
            Assert.Contains("tab 1: 设备列表 [list.png] (selected)\ntab 2: 报警记录 [alarm.png]\ntab 3: 全屏监控 [video.png]\ntab 4: 趋势图 [chart.png]\ntab bar: visible", device.Run("back"));
            Assert.Contains("orientation: landscape", device.Run("tab 4"));
            Assert.Contains("orientation: portrait", device.Run("tab 1"));
        }

        [Fact]
        public void ChangeMenu_ShowsTheLevelWithItsQueryJoinedByQuestionMarkOrAmpersand()
        {
            var device = TestDevice.Home();
            // An unknown title leaves the first-level tabs and their selection unchanged.
            Assert.Contains("tab 1: 首页 [home.png] (selected)", device.Run("js ChangeMenu:{\"title\":\"无此菜单\"}"));
            device.Run(ChangeMenu);
            string user = HttpUtility.UrlEncode("{\"UserName\":\"zhang\"}");
            Assert.Equal(new[] { "设备列表", "报警记录", "全屏监控", "趋势图" }, Home.Children.Select(tab => tab.Title));
            // The first two URLs already have a query, so "&id=5" follows it; video.html and
            // chart.html get nothing appended.
            Assert.Equal(new[] { Pages + "devices.html?userjson=" + user + "&id=5", Pages + "alarms.html?type=1&id=5", Pages + "video.html", Pages + "chart.html" }, Home.Children.Select(tab => TestDevice.WebView(tab).Url));
        }

        [Fact]
        public void LoadUrl_PushesRelativeUrlAtTheCurrentHostAndAbsoluteUrlAsItIs()
        {
            var device = TestDevice.Home();
            Assert.Contains("depth: 2\nweb view: " + Pages + "detail.html (InvokeCS ready)", device.Run("js LoadUrl:/pages/detail.html"));
            // The absolute URL keeps its own host and port and is pushed on top, taking the depth
            // from 2 to 3.
            Assert.Contains("depth: 3\nweb view: http://other.example:8080/a.html (InvokeCS ready)", device.Run("js LoadUrl:http://other.example:8080/a.html"));
        }

        [Fact]
        public void Back_PopsThenLeavesTheLevelThenAsksThenFinishes()
        {
            var device = TestDevice.Home();
            device.Run(ChangeMenu);
            device.Run("js LoadUrl:/pages/detail.html");
            // First back pops detail.html and stays in the level, at depth 1.
            Assert.Contains("tab 1: 设备列表 [list.png] (selected)", device.Run("back"));
            Assert.Contains("depth: 1", device.Phone.Screen());
            // With the stack at its root, back leaves the level for the first-level menu.
            Assert.Contains("tab 1: 首页 [home.png] (selected)", device.Run("back"));
            device.Run("js LoadUrl:/pages/detail.html");
            Assert.Contains("depth: 1", device.Run("back"));
            // At the root of the first level, one back only shows a toast; the next one finishes
            // the activity.
            Assert.Contains("toast: 再按一次退出程序", device.Run("back"));
            Assert.False(Host.Finished);
            Assert.Contains("activity finished", device.Run("back"));
            Assert.True(Host.Finished);
        }

        [Fact]
        public void Back2Login_ShowsLoginClearingTheUser()
        {
            var device = TestDevice.Home();
            Assert.Contains("page: MainPage\nweb view: file:///android_asset/login.html?c=1 (InvokeCS ready)", device.Run("js Back2Login"));
        }

        [Fact]
        public void Orientation_FollowsLandscapeAndPortrait()
        {
            var device = TestDevice.Home();
            Assert.Contains("orientation: landscape", device.Run("js Landscape"));
            Assert.Contains("orientation: portrait", device.Run("js Portrait"));
        }

        [Fact]
        public async Task ClearCache_ClearsStorageAndCookiesThenEndsTheProcess()
        {
            // Runs the static constructor so the cloud API is serving before the child process
            // sends requests through the proxy.
            RuntimeHelpers.RunClassConstructor(typeof(TestDevice).TypeHandle);
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["http_proxy"] = CloudApi.Program.Url;
            start.Environment["DEVICE_STORAGE"] = Directory.CreateTempSubdirectory("device").FullName;
            using (var device = Process.Start(start))
            {
                device.StandardInput.WriteLine("js nologin:{\"UserName\":\"zhang\"}");
                device.StandardInput.WriteLine("js ClearCache");
                device.StandardInput.Flush();
                // ReadToEndAsync completes only when the child closes stdout; WaitAsync fails the
                // test after 20 seconds.
                string output = await device.StandardOutput.ReadToEndAsync().WaitAsync(TimeSpan.FromSeconds(20));
                Assert.True(device.WaitForExit(5000));
                // The test requires the process to end with a non-zero code.
                Assert.NotEqual(0, device.ExitCode);
                Assert.Contains("web storage cleared", output);
                Assert.Contains("cookies cleared", output);
                Assert.Contains("toast: 缓存清除完毕,程序将自动退出。", output);
                Assert.Contains("window.callback=true;", output);
            }
        }
    }
}
