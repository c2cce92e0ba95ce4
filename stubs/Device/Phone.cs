// Stand-in for the phone: installs and launches the app's launcher activity, runs its main thread and
// does what the user does (commands on standard input), printing the screen after each command.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Webkit;
using AndroidHost;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace Device
{
    public class Phone
    {
        readonly TextWriter output;

        public Phone(TextWriter output)
        {
            this.output = TextWriter.Synchronized(output);
            Host.Show = this.output.WriteLine;
        }

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Host.Storage = System.Environment.GetEnvironmentVariable("DEVICE_STORAGE") ?? Host.Storage;
            Host.Api = int.Parse(System.Environment.GetEnvironmentVariable("DEVICE_API") ?? "28");
            Host.MediaMounted = System.Environment.GetEnvironmentVariable("DEVICE_MEDIA") != "unmounted";
            var phone = new Phone(Console.Out);
            phone.Launch();
            var lines = new BlockingCollection<string>();
            Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.Add(null);
            });
            while (!Host.Finished)
            {
                Host.RunPending();
                if (lines.TryTake(out string line, 20))
                {
                    if (line == null)
                    {
                        break;
                    }
                    phone.Run(line);
                }
            }
            return 0;
        }

        /// <summary>Installs the app and starts its launcher activity.</summary>
        public Activity Launch()
        {
            Type launcher = Assembly.Load("DalvaRia.Droid").GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            output.WriteLine("launching " + launcher.Name + " (API " + Host.Api + ", storage " + Host.Storage + ")");
            Activity activity = Host.Launch(launcher);
            output.Write(Screen());
            return activity;
        }

        /// <summary>Does one command of the user, then prints the screen.</summary>
        public void Run(string command)
        {
            string[] parts = command.Trim().Split(' ', 2);
            string argument = parts.Length > 1 ? parts[1] : "";
            string refused = null;
            switch (parts[0])
            {
                case "js":
                    refused = InvokeCS(argument);
                    break;
                case "tab":
                    refused = Tap(argument);
                    break;
                case "back":
                    if (!Host.Activity.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)))
                    {
                        Host.Activity.Finish();
                    }
                    break;
                case "click":
                    Host.WaitFor(() => Host.Dialog != null && Host.Dialog.Buttons.ContainsKey(argument));
                    refused = Host.Click(argument) ? null : "no button " + argument + " on screen";
                    break;
                case "allow":
                case "deny":
                    Host.WaitFor(() => Host.PermissionPrompt != null || Host.SettingsScreen != null);
                    refused = Host.Answer(parts[0] == "allow") ? null : "nothing to answer";
                    break;
                case "screen":
                    break;
                default:
                    refused = "unknown command: " + parts[0];
                    break;
            }
            if (refused != null)
            {
                output.WriteLine("refused: " + refused);
            }
            Host.RunPending();
            output.Write(Screen());
        }

        /// <summary>The page on screen runs InvokeCS(data), as the script injected into it defines.</summary>
        string InvokeCS(string data)
        {
            var webView = OnScreenWebView();
            // No JavaScript runs here: the call goes through the last injected script that defines
            // InvokeCS as a one-line forward to a bridge method, found by this pattern, and that
            // method is invoked by reflection with data as its only argument.
            var function = webView?.Scripts.Select(s => Regex.Match(s, @"function InvokeCS\((\w+)\)\{(\w+)\.(\w+)\(\1\);\}")).LastOrDefault(m => m.Success);
            if (function == null)
            {
                return "the page has no InvokeCS";
            }
            if (!webView.JavascriptInterfaces.TryGetValue(function.Groups[2].Value, out Java.Lang.Object bridge))
            {
                return function.Groups[2].Value + " is not defined";
            }
            MethodInfo method = bridge.GetType().GetMethods().First(m => m.GetCustomAttribute<ExportAttribute>()?.Name == function.Groups[3].Value && m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null);
            // Java objects exposed to pages are called on the web view's own thread
            Task.Run(() => method.Invoke(bridge, new object[] { data })).Wait();
            return null;
        }

        string Tap(string argument)
        {
            var tabs = Xamarin.Forms.Application.Current.MainPage as TabbedPage;
            var bar = TabBar(tabs);
            if (bar == null || bar.Visibility != ViewStates.Visible)
            {
                return "no tab bar on screen";
            }
            if (!int.TryParse(argument, out int number) || number < 1 || number > tabs.Children.Count)
            {
                return "no tab " + argument;
            }
            bar.Tap(number - 1);
            return null;
        }

        /// <summary>The bottom bar of the tabbed page's renderer (a private field, as the app's TabbedRenderer reads it).</summary>
        static BottomNavigationView TabBar(TabbedPage tabs)
        {
            var renderer = Platform.GetRenderer(tabs);
            return renderer == null ? null : typeof(TabbedPageRenderer).GetField("_bottomNavigationView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(renderer) as BottomNavigationView;
        }

        static Android.Webkit.WebView OnScreenWebView()
        {
            Page page = Xamarin.Forms.Application.Current?.MainPage;
            if (page is TabbedPage tabs)
            {
                page = tabs.CurrentPage;
            }
            if (page is NavigationPage navigation)
            {
                page = navigation.CurrentPage;
            }
            var view = (page as ContentPage)?.Content as Xamarin.Forms.WebView;
            return (Platform.GetRenderer(view) as WebViewRenderer)?.Control;
        }

        public string Screen()
        {
            var screen = new StringBuilder("--- screen ---\n");
            Page page = Xamarin.Forms.Application.Current?.MainPage;
            screen.AppendLine("page: " + page?.GetType().Name);
            if (page is TabbedPage tabs)
            {
                foreach (Page tab in tabs.Children)
                {
                    string icon = tab.IconImageSource is UriImageSource uri ? uri.Uri.ToString() : (tab.IconImageSource as FileImageSource)?.File;
                    screen.AppendLine("tab " + (tabs.Children.IndexOf(tab) + 1) + ": " + tab.Title + " [" + icon + "]" + (tab == tabs.CurrentPage ? " (selected)" : ""));
                }
                screen.AppendLine("tab bar: " + TabBar(tabs).Visibility.ToString().ToLowerInvariant());
                screen.AppendLine("depth: " + (tabs.CurrentPage as NavigationPage)?.Navigation.NavigationStack.Count);
            }
            var webView = OnScreenWebView();
            if (webView != null)
            {
                bool invokeCS = webView.Scripts.Any(s => s.Contains("function InvokeCS("));
                screen.AppendLine("web view: " + webView.Url + (webView.Error != null ? " (error " + webView.Error + ")" : "") + (invokeCS ? " (InvokeCS ready)" : " (no InvokeCS)"));
            }
            screen.AppendLine("orientation: " + Host.Activity.RequestedOrientation.ToString().ToLowerInvariant());
            if (Host.Dialog != null)
            {
                screen.AppendLine("dialog: " + Host.Dialog);
            }
            if (Host.PermissionPrompt != null)
            {
                screen.AppendLine("permission prompt: " + string.Join(", ", Host.PermissionPrompt));
            }
            if (Host.SettingsScreen != null)
            {
                screen.AppendLine("settings: install unknown apps from " + Host.SettingsScreen.Data);
            }
            return screen.ToString();
        }
    }
}
