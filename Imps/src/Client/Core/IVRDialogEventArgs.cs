using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A voice dialog invitation arrived.
    /// </summary>
    public class IVRDialogEventArgs : EventArgs
    {
        private IVRDialog _dialog;

        public IVRDialogEventArgs(IVRDialog dialog)
        {
            _dialog = dialog;
        }

        public IVRDialog Dialog
        {
            get { return _dialog; }
        }
    }
}
