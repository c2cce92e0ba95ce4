/*
 * Covers launch: the app opens IndexPage with index.html, and its bridge actions lead to the login
 * page or straight to HomePage. Logging in with a user JSON shows HomePage with that user in the
 * URLs. The first-level menu shows its tabs with icons and URLs. A web view whose renderer has
 * been detached and disposed moves to no other page.
 */
using System.Linq;
using System.Web;
using DalvaRia.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DalvaRia.Tests
{
    public class LaunchTests
    {
        const string Pages = "http://update.example:15084/pages/";

        [Fact]
        public void Launch_ShowsIndexPage_WhichOpensLoginOrHome()
        {
            var device = new TestDevice();
            Assert.Contains("page: IndexPage\nweb view: file:///android_asset/index.html (InvokeCS ready)", device.Phone.Screen());
            // An action IndexPage does not know leaves it as the main page.
            Assert.Contains("page: IndexPage", device.Run("js hello"));
            Assert.Contains("page: MainPage\nweb view: file:///android_asset/login.html (InvokeCS ready)", device.Run("js login"));
            // A fresh launch in the same process; nologin with a user skips the login page.
            Assert.Contains("page: HomePage", new TestDevice().Run("js nologin:{\"UserName\":\"zhang\"}"));
            // A renderer detached from its web view cleans up that web view, which then reaches no page.
            new TestDevice();
            var webView = (HybridWebView)((ContentPage)Application.Current.MainPage).Content;
            var renderer = (HybridWebViewRenderer)Platform.GetRenderer(webView);
            renderer.SetElement(null);
            renderer.Dispose();
            webView.InvokeAction("login");
            // Runs queued host work, so any navigation the action caused would already have
            // happened before the assert.
            AndroidHost.Host.RunPending();
            Assert.IsType<IndexPage>(Application.Current.MainPage);
        }

        [Fact]
        public void Login_ShowsHomePageForThatUser()
        {
            var device = new TestDevice();
            device.Run("js login");
            // On the login page, a bare user JSON is taken as the login result.
            string screen = device.Run("js {\"UserName\":\"li\"}");
            Assert.Contains("page: HomePage", screen);
            Assert.Contains("userjson=" + HttpUtility.UrlEncode("{\"UserName\":\"li\"}"), screen);
        }

        [Fact]
        public void HomeMenu_ShowsFirstLevelSortedWithIconsAndLoadsEachUrl()
        {
            var device = TestDevice.Home();
            // Relative icon names stay as they are, while the monitor icon is an absolute URL on
            // the update host.
            Assert.Contains("tab 1: 首页 [home.png] (selected)\ntab 2: 监控 [http://update.example:15084/icons/monitor.png]\ntab 3: 我的 [mine.png]\ntab bar: visible\n", device.Phone.Screen());
            var home = (HomePage)Application.Current.MainPage;
            string user = HttpUtility.UrlEncode("{\"UserName\":\"zhang\"}");
            // Only the home tab gets a query: tab=1 first, then the URL-encoded user.
            Assert.Equal(new[] { Pages + "home.html?tab=1&userjson=" + user, Pages + "monitor.html", Pages + "mine.html" }, home.Children.Select(tab => TestDevice.WebView(tab).Url));
        }
    }
}
