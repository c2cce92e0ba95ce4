/*
 * Hosts one menu URL in a web view and forwards every message from the page to the owning HomePage
 * on the main thread.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalvaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyContentPage : ContentPage
    {
        public string Uri;
        public MyContentPage(HomePage homePage,string url)
        {
            InitializeComponent();
            hybridWebView.Uri = url;
            // Kept in a field so HomePage can resolve relative LoadUrl targets against this page's
            // scheme, host and port.
            Uri = url;
            NavigationPage.SetHasNavigationBar(this, false);
            hybridWebView.RegisterAction(data =>
            {
                // Runs on the UI thread because the handler may rebuild tabs or push pages.
                Device.BeginInvokeOnMainThread(() =>
                {
                    homePage.InvokeMethod(data);
                });
            });
        }
        public void ReloadView()
        {
            hybridWebView.ReloadView();
        }
        public void GetCookie()
        {
            hybridWebView.GetCookie();
        }
        public void SetValue()
        {
            hybridWebView.SetValue();
        }
    }

}
