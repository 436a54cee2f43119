using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// Sharing a content failed.
    /// </summary>
    public class ShareContentFailedEventArgs : EventArgs
    {
        private string _error;

        public ShareContentFailedEventArgs(string error)
        {
            _error = error;
        }

        public string Error
        {
            get { return _error; }
        }
    }
}
