using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// Scheduled SMSes were deleted; holds their ids.
    /// </summary>
    public class ScheduleSmsesDeletedEventArgs : EventArgs
    {
        private string[] _ids;

        public ScheduleSmsesDeletedEventArgs(string[] ids)
        {
            _ids = ids;
        }

        public string[] Ids
        {
            get { return _ids; }
        }
    }
}
