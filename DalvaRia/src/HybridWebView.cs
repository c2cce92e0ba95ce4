/*
 * Extends WebView with a bindable Uri and a single callback slot that InvokeAction fires with a
 * string message. It also has helpers that run short scripts in the loaded page.
 */
using System;
using Xamarin.Forms;

namespace DalvaRia
{
    public class HybridWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        Action<string> action;

        /// <summary>
        /// Replaces any earlier callback; only one is kept.
        /// </summary>
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }
        public void InvokeAction(string data)
        {
            // A message arriving with no callback registered, or a null message, is dropped
            // without effect.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
        public void ReloadView()
        {
            this.EvaluateJavaScriptAsync("location.reload();");
        }
        public void GetCookie()
        {
            // Shows the stored userjson value from the page's localStorage in an alert dialog.
            this.EvaluateJavaScriptAsync(@"alert(localStorage.getItem('userjson'));");
        }
        public void ClearLoginInfo()
        {
            this.EvaluateJavaScriptAsync(@"localStorage.removeItem('userjson');");
        }
        public void SetValue()
        {
            this.EvaluateJavaScriptAsync(@"window.callback=true;");
        }
    }
}
