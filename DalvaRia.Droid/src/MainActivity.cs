using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Plugin.CurrentActivity;
using Xamarin.Forms;

using System;
using System.Threading;
using Android.Content;
using Android.Widget;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;

namespace DalvaRia.Droid
{
    /// <summary>
    /// Orientation and size changes are handled without recreating the activity, so JSBridge
    /// orientation switches keep the page state.
    /// </summary>
    [Activity(Label = "设备监控", Icon = "@drawable/runlogo", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]    
    public class MainActivity : FormsAppCompatActivity
    {
        App mainApp;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);

            // Update server address passed to the shared App.
            string updateUrl = "http://update.example:15084/AppView/CloudMethod/control/posthandler.ashx";
            mainApp = new App(updateUrl, PackageName);

            LoadApplication(mainApp);


            //获取权限
            if (!GetPermissions())
            {
                AutoUpdate update = new AutoUpdate(this);
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    update.CheckVersion();
                });
            }
        }



        //下载权限检查.没有权限就去申请权限
        private bool GetPermissions()
        {
            bool ret = false;
            // The permission is requested from M on, where runtime permissions apply; true means a
            // request is in flight.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != (int)Permission.Granted)
                {
                    ret = true;
                    ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, 1);
                }
            }
            return ret;
        }

        //权限申请回调
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [global::Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == 1)
            {
                // Only the first result, read storage, is checked before starting the update
                // check.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    AutoUpdate update = new AutoUpdate(this);
                    ThreadPool.QueueUserWorkItem((a) =>
                    {
                        update.CheckVersion();
                    });
                }
                else
                {
                    Toast.MakeText(this, "权限获取失败,文件无法下载.", ToastLength.Short).Show();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        //允许未知来源返回后回调
        protected override void OnActivityResult(int requestCode, [global::Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            // Request code 1 is the unknown-sources settings screen opened by AutoUpdate; false
            // stops it from being reopened in a loop.
            if (resultCode == Result.Ok
                    && requestCode == 1)
            {
                AutoUpdate update = new AutoUpdate(this);
                update.InstallApk(false);
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        private System.DateTime? lastBackKeyDownTime;

        public override bool OnKeyDown([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // The shared App handles back first; only when it does not is the double-press-to-exit
            // rule applied, with the second press within 3 seconds closing the activity.
            if (keyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                // picks the current time, if this is the first time back key is down or the previous back key press was more than 3 second ago...
                if (!lastBackKeyDownTime.HasValue || System.DateTime.Now - lastBackKeyDownTime.Value > new System.TimeSpan(0, 0, 3))
                {
                    // ...we show a Toast here.
                   
                    // And pick the current time as the last back press time.
                    if (!mainApp.Back())
                    {
                        Toast.MakeText(ApplicationContext, "再按一次退出程序", ToastLength.Short).Show();
                        lastBackKeyDownTime = System.DateTime.Now;
                    }
                }
                // otherwise (the user already pressed back once and only after 3 second the user pressed it again), we close the app
                else
                {
                    Finish();
                }

                // returning true dismisses the default event... i.e. it prevents MainActivity from being closed, which would lead
                // to a weird display of a black screen
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        
    }

    
}
