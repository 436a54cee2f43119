using System;

namespace Imps.Client.Utils
{
    /// <summary>
    /// The login status of the user changed.
    /// </summary>
    public class UserSatusChangedEventArgs : EventArgs
    {
        private UserAccountStatus _oldStatus;
        private UserAccountStatus _newStatus;

        public UserSatusChangedEventArgs(UserAccountStatus oldStatus, UserAccountStatus newStatus)
        {
            _oldStatus = oldStatus;
            _newStatus = newStatus;
        }

        public UserAccountStatus OldStatus
        {
            get { return _oldStatus; }
        }

        public UserAccountStatus NewStatus
        {
            get { return _newStatus; }
        }
    }
}
