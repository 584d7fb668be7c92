/*
 * Contract for an object that hides the status bar on request.
 */
namespace MideTec
{
    public interface ISupportHideStatusBar
    {
        void HideStatusBar();
    }
}
