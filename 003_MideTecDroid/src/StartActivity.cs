/*
 * Launcher activity shown with the splash theme. It immediately starts MainActivity and, being
 * NoHistory, leaves the back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace MideTec.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class StartActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
