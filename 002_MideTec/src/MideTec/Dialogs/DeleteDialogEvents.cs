/*
 * Outcomes a delete dialog can report: delete clicked or close clicked.
 */
namespace MideTec.Dialogs
{
    public enum DeleteDialogEvents
    {
        DeleteClicked,
        CloseClicked
    }
}
