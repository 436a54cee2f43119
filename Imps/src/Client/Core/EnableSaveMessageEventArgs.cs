using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// The other side of a dialog asks that the messages be saved in history.
    /// </summary>
    public class EnableSaveMessageEventArgs : EventArgs
    {
        private Contact _contact;

        public EnableSaveMessageEventArgs(Contact contact)
        {
            _contact = contact;
        }

        public Contact Contact
        {
            get { return _contact; }
        }
    }
}
