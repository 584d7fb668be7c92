/*
 * Hides the status bar by forwarding to MainActivity.Activity.HideStatusBar.
 */
namespace MideTec.Droid
{
    public class UIHelpers : ISupportHideStatusBar
    {
        public void HideStatusBar()
        {
            MainActivity.Activity.HideStatusBar();
        }
    }
}
