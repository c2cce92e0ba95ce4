/*
 * Start page shown when the app is launched with a cloud path. Its web view reports whether a
 * login is needed, and the app's root page is switched to match.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalvaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndexPage : ContentPage
    {
        public IndexPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this,false);

            hybridWebView.RegisterAction(data =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Text containing nologin opens the tab page with the nologin: prefix removed,
                    // so the rest is the user JSON; text that is exactly login opens the login
                    // page.
                    if (data.Contains("nologin"))
                    {
                        Application.Current.MainPage = new HomePage(data.Replace("nologin:", ""));
                    }
                    if (data == "login")
                    {
                        Application.Current.MainPage = new MainPage();
                    }
                });
            });


        }

    }

}
