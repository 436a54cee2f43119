using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// The status of a dialog changed.
    /// </summary>
    public class DialogStatusChangeEventArgs : EventArgs
    {
        private DialogStatus _oldStatus;
        private DialogStatus _newStatus;

        public DialogStatusChangeEventArgs(DialogStatus oldStatus, DialogStatus newStatus)
        {
            _oldStatus = oldStatus;
            _newStatus = newStatus;
        }

        public DialogStatus OldStatus
        {
            get { return _oldStatus; }
        }

        public DialogStatus NewStatus
        {
            get { return _newStatus; }
        }
    }
}
