/*
 * Android renderer for MyTabbedPage that reacts to two page properties: an IsHidden change toggles
 * the bottom tab bar's visibility, and a NeedScape change sets the current activity's requested
 * orientation to landscape or portrait.
 */
using System.Reflection;

using Android.Content.PM;
using Android.Support.Design.Widget;
using DalvaRia.Common;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MyTabbedPage), typeof(DalvaRia.Droid.TabbedRenderer))]

namespace DalvaRia.Droid
{
    internal class TabbedRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {
        public TabbedRenderer(Android.Content.Context context) : base(context)
        {
        }

        private static int BottomViewHeight = 0;

        private static BottomNavigationView _TabsLayout = null;

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base handler runs first, so the standard tab page updates are applied before
            // these custom ones.
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "IsHidden")
            {
                // The tab bar is read by reflection because the base renderer keeps it in a
                // non-public instance field.
                var bnv = typeof(Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer).GetField("_bottomNavigationView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this) as BottomNavigationView;
                // If the field holds no bottom navigation view, the cast gives null and the change
                // is ignored.
                if (bnv != null)
                {
                    if (_TabsLayout == null)
                    {
                        _TabsLayout = bnv;
                    }

                    if ((this.Element as MyTabbedPage).IsHidden)
                    {
                        // Invisible, unlike Gone, keeps the bar's space in the layout.
                        bnv.Visibility = Android.Views.ViewStates.Invisible;
                    }
                    else
                    {
                        bnv.Visibility = Android.Views.ViewStates.Visible;
                    }
                }
            }
            if (e.PropertyName == "NeedScape")
            {
                if ((this.Element as MyTabbedPage).NeedScape)
                {
                    // The orientation is set on the activity that the CurrentActivity plugin
                    // tracks, so it applies to the whole screen.
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestedOrientation = ScreenOrientation.Landscape;
                }
                else
                {
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestedOrientation = ScreenOrientation.Portrait;
                }
            }
        }
    }
}
