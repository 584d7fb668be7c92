/*
 * CompleteDialog click data; Target holds the chosen action, set once in the constructor.
 */
using System;

namespace MideTec.Dialogs
{
    public class CompleteDialogEventArgs : EventArgs
    {
        public CompleteDialogEvents Target { get; private set; }

        public CompleteDialogEventArgs(CompleteDialogEvents args)
        {
            Target = args;
        }
    }
}
