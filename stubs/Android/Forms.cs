// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity, the renderers the app
// derives from, and the platform services that Xamarin.Forms' own core (the real package) runs on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using AndroidHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        /// <summary>
        /// Ignores both arguments and only sets up platform services, the resource provider and
        /// renderer registration.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        static readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        /// <summary>Creates the registered renderer of the element, if it has one.</summary>
        internal static void CreateRenderer(Element element, Context context)
        {
            // Elements with no registered renderer get none, where Android's platform falls back
            // to a default renderer.
            Type type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (element is VisualElement visual && type != null && !renderers.ContainsKey(visual))
            {
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
                renderers[visual] = renderer;
                renderer.SetElement(visual);
            }
        }

        internal static void DisposeRenderer(Element element)
        {
            if (element is VisualElement visual && renderers.Remove(visual, out var renderer))
            {
                renderer.Dispose();
            }
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>Renders every element that joins the application, now or later.</summary>
        protected void LoadApplication(Application application)
        {
            // No view is built or shown: renderers are only created and disposed as elements join
            // or leave, or as MainPage changes.
            application.DescendantAdded += (sender, e) => Platform.CreateRenderer(e.Element, this);
            application.DescendantRemoved += (sender, e) => Platform.DisposeRenderer(e.Element);
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    ForTree(application.MainPage, Platform.DisposeRenderer);
                }
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    ForTree(application.MainPage, element => Platform.CreateRenderer(element, this));
                }
            };
            ForTree(application, element => Platform.CreateRenderer(element, this));
        }

        static void ForTree(Element root, Action<Element> action)
        {
            if (root == null)
            {
                return;
            }
            action(root);
            foreach (Element child in ((IElementController)root).LogicalChildren.ToList())
            {
                ForTree(child, action);
            }
        }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            TElement oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = (TElement)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; protected set; }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            // Only creates the native view and links script requests; unlike the real renderer,
            // the element's Source is never loaded and no WebViewClient is set.
            if (Control == null)
            {
                Control = new global::Android.Webkit.WebView(Context);
            }
            if (e.OldElement != null)
            {
                ((IWebViewController)e.OldElement).EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
            }
            if (e.NewElement != null)
            {
                ((IWebViewController)e.NewElement).EvaluateJavaScriptRequested += OnEvaluateJavaScriptRequested;
            }
            base.OnElementChanged(e);
        }

        Task<string> OnEvaluateJavaScriptRequested(string script)
        {
            // The script result is never read, so the task always yields null; the real renderer
            // returns the evaluated value.
            Control.EvaluateJavascript(script, null);
            return Task.FromResult<string>(null);
        }
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        /// <summary>
        /// The renderer argument is ignored.
        /// </summary>
        public FormsWebViewClient(WebViewRenderer renderer)
        {
        }
    }

    public class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // An empty dictionary, so none of the Device.Styles entries that Android's provider
            // supplies exist.
            return new ResourceDictionary();
        }
    }

    public class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != Host.MainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always light, where Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            Host.Post(action);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(t => Host.Post(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(Path.Combine(Host.Storage, "isolated"));
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// This and the members below throw NotSupportedException; Android's services create a
        /// ticker, size fonts, look up colors, open URIs, quit and measure native views.
        /// </summary>
        public Ticker CreateTicker()
        {
            throw new NotSupportedException();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            throw new NotSupportedException();
        }

        public Color GetNamedColor(string name)
        {
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            throw new NotSupportedException();
        }

        public void QuitApplication()
        {
            throw new NotSupportedException();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The app's store (for UriImageSource's cache), a folder of the device's storage.</summary>
    class IsolatedStorageFile : IIsolatedStorageFile
    {
        readonly string root;

        public IsolatedStorageFile(string root)
        {
            this.root = root;
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(root, path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Path.Combine(root, path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Path.Combine(root, path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Path.Combine(root, path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return OpenFileAsync(path, mode, access, FileShare.Read);
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        BottomNavigationView _bottomNavigationView;

        public TabbedPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (_bottomNavigationView == null)
            {
                _bottomNavigationView = new BottomNavigationView(Context);
                // Selecting item n shows child n, but no items are built from the children,
                // whereas the real renderer adds one per page.
                _bottomNavigationView.ItemSelected += index => Element.CurrentPage = Element.Children[index];
            }
        }
    }
}
