/*
 * The app's Android activity, which exposes itself through a static property. Before the Forms app
 * is built, it registers the platform services, sets up the info-window adapter and gives the map
 * renderer its marker factory. The assembly attributes map the shared ListSwitch and MapManager
 * controls to their Android renderers.
 */
using Android.App;
using Android.OS;
using Android.Views;
using DorteTia.Mobile;
using MideTec.Components;
using MideTec.Droid.Adapters;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ListSwitch), typeof(ListSwitchAdapter))]
[assembly: ExportRenderer(typeof(MapManager), typeof(Alrifen.Mobile.Droid.CustomMapRenderer))]

namespace MideTec.Droid
{
    /// <summary>
    /// The app's activity: registers the Android services and renderers of the app, then loads
    /// MideTec.App.
    /// </summary>
    [Activity(Label = "GT Fleet", MainLauncher = false)]
    public class MainActivity : Alrifen.Mobile.Droid.MainActivity
    {
        public static MainActivity Activity { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            // Assigned before base.OnCreate, so Activity is already set while the base setup runs.
            Activity = this;
            base.OnCreate(bundle);
        }

        protected override Xamarin.Forms.Application CreateApplication()
        {
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IGetConnectionString, DatabasePath>();
            DependencyService.Register<ISupportStandBy, StandByHelper_Droid>();
            DependencyService.Register<ISupportHideStatusBar, UIHelpers>();
            InfoWindowAdapter.Initialize();
            Alrifen.Mobile.Droid.CustomMapRenderer.Initialize(CustomMapRendererAdapter.CreateMarkerOptions);
            return new App();
        }

        public void HideStatusBar()
        {
            Window.AddFlags(WindowManagerFlags.Fullscreen);
        }
    }
}
