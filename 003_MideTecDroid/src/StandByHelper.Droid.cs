/*
 * Toggles the main activity window's keep-screen-on flag: true adds it so the screen stays on, and
 * false clears it.
 */
using Android.Views;

namespace MideTec.Droid
{
    class StandByHelper_Droid : ISupportStandBy
    {
        public void EnableStandBy(bool enabled)
        {
            if (enabled)
            {
                MainActivity.Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }
            else 
            {
                MainActivity.Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            }
        }
    }
}
