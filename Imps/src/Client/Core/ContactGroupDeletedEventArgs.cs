using System;
using System.Collections.Generic;

namespace Imps.Client.Core
{
    /// <summary>
    /// Contact groups were deleted.
    /// </summary>
    public class ContactGroupDeletedEventArgs : EventArgs
    {
        private List<ContactGroupBase> _contactGroups = new List<ContactGroupBase>();

        public List<ContactGroupBase> ContactGroups
        {
            get { return _contactGroups; }
        }
    }
}
