/*
 * DeleteDialog click data; Target holds the chosen action, set once in the constructor.
 */
using System;

namespace MideTec.Dialogs
{
    public class DeleteDialogEventArgs : EventArgs
    {
        public DeleteDialogEvents Target { get; private set; }

        public DeleteDialogEventArgs(DeleteDialogEvents args)
        {
            Target = args;
        }
    }
}
