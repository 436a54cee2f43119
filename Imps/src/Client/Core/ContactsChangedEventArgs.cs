using System;
using System.Collections.Generic;

namespace Imps.Client.Core
{
    /// <summary>
    /// The contact changes collected while the contact list was suspended, raised together.
    /// </summary>
    public class ContactsChangedEventArgs : EventArgs
    {
        private List<ContactChangedEventArgs> _contactChangedEventArgsCollection = new List<ContactChangedEventArgs>();

        public List<ContactChangedEventArgs> ContactChangedEventArgsCollection
        {
            get { return _contactChangedEventArgsCollection; }
        }
    }
}
