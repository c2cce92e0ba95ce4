/*
 * Login page: every message from its web view is taken as the user JSON and replaces the root with
 * the tab page.
 */
using System;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalvaRia
{
    public partial class MainPage : ContentPage
    {
        public MainPage(bool clear=false)
        {
            InitializeComponent();
            if (clear)
            {
                // With clear set, loads the login page with c=1 in its query, as HomePage does
                // when it returns to login.
                hybridWebView.Uri = "login.html?c=1";
            }

            NavigationPage.SetHasNavigationBar(this, false);

            hybridWebView.RegisterAction(data =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new HomePage(data);
                    
                });
            });
        }

    }

}
