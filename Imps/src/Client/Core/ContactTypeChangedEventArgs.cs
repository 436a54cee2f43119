using System;
using System.Threading;

namespace Imps.Client.Core
{
    /// <summary>
    /// A contact changed its type (a stranger became a buddy): the new instance replaces the old
    /// one. The raiser may wait on AutoResetEvent until the handlers are done.
    /// </summary>
    public class ContactTypeChangedEventArgs : EventArgs
    {
        private Contact _newContactInstance;
        private Contact _oldContactInstance;
        private AutoResetEvent _autoResetEvent;

        public ContactTypeChangedEventArgs(Contact newContactInstance, Contact oldContactInstance)
        {
            _newContactInstance = newContactInstance;
            _oldContactInstance = oldContactInstance;
        }

        public Contact NewContactInstance
        {
            get { return _newContactInstance; }
        }

        public Contact OldContactInstance
        {
            get { return _oldContactInstance; }
        }

        public AutoResetEvent AutoResetEvent
        {
            get { return _autoResetEvent; }
            set { _autoResetEvent = value; }
        }
    }
}
