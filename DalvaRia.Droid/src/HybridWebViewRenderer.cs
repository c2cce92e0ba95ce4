/*
 * Renders HybridWebView on Android with a native WebView whose pages can call into C#. The
 * renderer disables caching and loads the element's Uri. It injects a JavaScript InvokeCS function
 * after every page load and exposes a JSBridge under the name JS2CS. Each string a page passes to
 * InvokeCS reaches JSBridge.InvokeAction, which handles three command strings itself and then
 * forwards every string to the HybridWebView element.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using DalvaRia.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Java.Interop;
using Java.Lang;
using Plugin.CurrentActivity;
using Android.Provider;

[assembly: ExportRenderer(typeof(DalvaRia.HybridWebView), typeof(HybridWebViewRenderer))]

namespace DalvaRia.Droid
{
    public class HybridWebViewRenderer : WebViewRenderer
    {
        public Context _context;
         /// <summary>
         /// Defines a global InvokeCS(data) that calls the JS2CS bridge; it is prefixed with
         /// "javascript: " and run after each page finishes.
         /// </summary>
         const string JavaScriptFunction = "function InvokeCS(data){JS2CS.invokeAction(data);}";
        public HybridWebViewRenderer(Context context) : base(context)//增加构造函数，让网页内页可以进行A标签链接跳转
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            // Caching is switched off on each element change, so pages are not served from cache.
            Control.Settings.SetAppCacheEnabled(false);
            Control.Settings.CacheMode = CacheModes.NoCache;
            // For the outgoing element the bridge is detached and the element's Cleanup is called
            // before any new element is wired.
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("JS2CS");
                ((HybridWebView)e.OldElement).Cleanup();
            }
            if (e.NewElement != null)
            {
                Control.SetWebViewClient(new JavascriptWebViewClient(this, $"javascript: {JavaScriptFunction}"));
                Control.AddJavascriptInterface(new JSBridge(this), "JS2CS");
                string surl = "";

                if (((HybridWebView)Element).Uri.IndexOf("http") == 0)
                {
                    surl = ((HybridWebView)Element).Uri;
                    if (surl == null)
                    {
                        surl = "";
                    }
                }
                else
                {
                    surl = "file:///android_asset/" + ((HybridWebView)Element).Uri;
                }
                Control.LoadUrl(surl);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((HybridWebView)Element)?.Cleanup();
            }

            base.Dispose(disposing);
        }
        
     
    }
    public class JavascriptWebViewClient : FormsWebViewClient//增加构造函数，让网页内页可以进行A标签链接跳转
    {
        string _javascript;

        public JavascriptWebViewClient(HybridWebViewRenderer renderer, string javascript) : base(renderer)
        {
            _javascript = javascript;
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // Runs after every finished page, because each navigation starts a fresh script
            // context without the earlier InvokeCS definition.
            view.EvaluateJavascript(_javascript,null);
        }
    }

    //JS调用Android后台
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Weak reference so the bridge, held by the Java WebView, does not keep the renderer
        /// alive; once the renderer is collected InvokeAction does nothing.
        /// </summary>
        readonly System.WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;
        Activity activity;
        /// <summary>
        /// Without a renderer the weak reference stays null, so InvokeAction ignores every call on
        /// a bridge built this way.
        /// </summary>
        public JSBridge()
        {
            activity = CrossCurrentActivity.Current.Activity;
        }
         public JSBridge(HybridWebViewRenderer hybridRenderer)
         {
            // The activity is captured once at construction; the orientation methods and the toast
            // act on it.
            activity = CrossCurrentActivity.Current.Activity;//获取当前启动MainActivity对象context.
            hybridWebViewRenderer = new System.WeakReference<HybridWebViewRenderer>(hybridRenderer);
         }
        //JavascriptInterface方法，js调用android进行处理的方法
        //js只能调用android里加了JavascriptInterface注解的方法.
        [Java.Interop.Export("invokeAction")]
        [JavascriptInterface]
        public void InvokeAction(string data)
        {

            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out HybridWebViewRenderer hybridRenderer))
            {
                // WebView calls this on a background thread, not the UI thread. "Landscape",
                // "Portrait" and "ClearCache" act natively, and every string, those three
                // included, is then passed to the element's InvokeAction.
                switch (data)
                {
                    case "Landscape":
                        Landscape();
                        break;
                    case "Portrait":
                        Portrait();
                        break;
                    case "ClearCache":
                        ClearCache();
                        break;
                }
                ((HybridWebView)hybridRenderer.Element).InvokeAction(data);
            }
        }

        public void Landscape()
        {
            activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
        }
        public void Portrait()
        {
            activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
        }
        public void ClearCache()
        {
            // Clears web storage and all cookies, flushing the cookie store so the clearing is
            // written out before the process is killed below.
            Android.Webkit.WebStorage.Instance.DeleteAllData();
            //清除cookie即退出登录
            Android.Webkit.CookieManager.Instance.RemoveAllCookie();
//清除cookie即退出登录
Android.Webkit.CookieManager.Instance.RemoveSessionCookie();
Android.Webkit.CookieManager.Instance.Flush();
            Toast.MakeText(activity, "缓存清除完毕,程序将自动退出。", ToastLength.Short).Show();
            // Kills the process after three seconds, leaving time for the toast to show.
            System.Threading.Tasks.Task.Run(async () =>
            {
              await System.Threading.Tasks.Task.Delay(3000);
              System.Diagnostics.Process.GetCurrentProcess().Kill();
            });
        }

    }
}
