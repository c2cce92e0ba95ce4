/*
 * Sets up the application's first page. The parameterless constructor opens MainPage. The
 * two-argument constructor first stores the cloud path and app code in static fields that HomePage
 * later reads, then opens IndexPage. Back is handed to HomePage when it is the current root, and
 * returns false otherwise.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
namespace DalvaRia
{
    public partial class App : Application
    {
        public static string cloudPath;
        public static string appCode;
        public App()
        {
            InitializeComponent();

            MainPage = new MainPage();
        }
        public App(string path,string code)
        {
            InitializeComponent();
            cloudPath = path;
            appCode = code;

            MainPage = new IndexPage();
        }
        public bool Back()
        {
            bool result = false;
            if (MainPage is HomePage)
            {
                result = (MainPage as HomePage).Back();
            }
            return result;
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            // Saves Application.Properties to storage when the app goes to sleep.
            this.SavePropertiesAsync();
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
