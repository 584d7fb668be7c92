/*
 * Outcomes a completion dialog can report: complete, close, repeat, or repeat confirmation.
 */
namespace MideTec.Dialogs
{
    public enum CompleteDialogEvents
    {
        CompleteClicked,
        CloseClicked,
        RepeatClicked,
        RepeatConfirmationClicked
    }
}
