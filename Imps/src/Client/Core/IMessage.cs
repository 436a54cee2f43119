/*
 * Describes a message's body, ID, time, sender, type, extension string and receivers; Receivers
 * has only a getter.
 */
using System;

namespace Imps.Client.Core
{
    public interface IMessage
    {
        string Body { get; set; }
        string ID { get; set; }
        PlayerCollection Receivers { get; }
        DateTime Time { get; set; }
        Player Sender { get; set; }
        MessageType Type { get; set; }
        string Extend { get; set; }
    }
}
