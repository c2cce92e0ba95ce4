/*
 * Activity that only registers itself with CrossCurrentActivity on creation, so code reading
 * CrossCurrentActivity.Current.Activity, such as JSBridge, gets it.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Java.Lang;
using Xamarin.Forms;

namespace DalvaRia.Droid
{
    [Activity(Label = "Home")]
    public class HomeActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
        }
    }
}
