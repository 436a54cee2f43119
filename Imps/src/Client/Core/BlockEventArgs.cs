using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A contact became blocked or unblocked.
    /// </summary>
    public class BlockEventArgs : EventArgs
    {
        private bool _isBlocked;

        public BlockEventArgs(bool isBlocked)
        {
            _isBlocked = isBlocked;
        }

        public bool IsBlocked
        {
            get { return _isBlocked; }
        }
    }
}
