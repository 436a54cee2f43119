using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// Scheduled SMSes were added or changed; holds their ids.
    /// </summary>
    public class ScheduleSmsesUpdateEventArgs : EventArgs
    {
        private string[] _ids;

        public ScheduleSmsesUpdateEventArgs(string[] ids)
        {
            _ids = ids;
        }

        public string[] Ids
        {
            get { return _ids; }
        }
    }
}
