using Android.Content.Res;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorteTia.Mobile.Droid
{
    /// <summary>
    /// Starts Forms and its maps, points the web views at the app's assets and loads the
    /// application that CreateApplication makes.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            ApplicationManager.BaseUrl = "file:///android_asset/";

            LoadApplication(CreateApplication());
        }

        protected virtual Xamarin.Forms.Application CreateApplication()
        {
            return new App();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            App.ChangeOrientation(newConfig.Orientation == Orientation.Landscape ? StackOrientation.Horizontal : StackOrientation.Vertical);
        }
    }
}
