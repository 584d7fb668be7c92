/*
 * Android activity whose startup, including OnCreate, is handled entirely by its shared base
 * activity.
 */
using Android.App;
using Android.OS;
using Alrifen.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Alrifen.Mobile.Droid
{
	public class MainActivity : DorteTia.Mobile.Droid.MainActivity
    {
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
		}
	}
}
