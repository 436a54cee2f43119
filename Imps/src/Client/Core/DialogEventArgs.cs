using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A dialog was added to a conversation.
    /// </summary>
    public class DialogEventArgs : EventArgs
    {
        private Dialog _dialog;

        public DialogEventArgs(Dialog dialog)
        {
            _dialog = dialog;
        }

        public Dialog Dialog
        {
            get { return _dialog; }
        }
    }
}
