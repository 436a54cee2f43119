using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A participant of a dialog was added, removed or changed.
    /// </summary>
    public class ParticipantEventArgs : EventArgs
    {
        private ConversationParticipant _participant;

        public ParticipantEventArgs(ConversationParticipant participant)
        {
            _participant = participant;
        }

        public ConversationParticipant Participant
        {
            get { return _participant; }
        }
    }
}
