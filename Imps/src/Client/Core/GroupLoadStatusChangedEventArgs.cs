using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// Loading the members of a personal group ended.
    /// </summary>
    public class GroupLoadStatusChangedEventArgs : EventArgs
    {
        private PersonalGroupLoadStatus _loadStatus;
        private bool _successed;

        public GroupLoadStatusChangedEventArgs(PersonalGroupLoadStatus loadStatus, bool successed)
        {
            _loadStatus = loadStatus;
            _successed = successed;
        }

        public PersonalGroupLoadStatus LoadStatus
        {
            get { return _loadStatus; }
        }

        public bool Successed
        {
            get { return _successed; }
        }
    }
}
