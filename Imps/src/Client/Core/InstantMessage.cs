/*
 * Holds a chat message's ID, sender, receivers, body, SIPC URI, type, time and extend data as
 * plain settable fields. Every constructor overload funnels into the six-argument one. Missing
 * pieces get defaults: type IM, an empty SIPC URI and no receivers.
 */
using System;
using Imps.Utils;
namespace Imps.Client.Core
{
    public class InstantMessage : IMessage 
    {
        #region IMessage 成员

        string _id;
        Player _sender;
        PlayerCollection _receiver;

        string _sipcUri;
        string _body;
        MessageType _type;
        DateTime _receiveTime;
        string _extend;

        public InstantMessage()
        {
            this._receiver = new PlayerCollection();
        }

        /// <summary>
        /// A null or empty id is replaced by a new GUID in "N" form. A null receiver array is
        /// allowed and leaves the list empty; otherwise receivers are added in order without any
        /// duplicate check. Time is not assigned here, so it stays DateTime.MinValue until it is
        /// set.
        /// </summary>
        public InstantMessage(string id, Player sender, string body, string sipcUri, MessageType type, params Player[] receiver)
            : this()
        {
            this._id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString("N") : id;
            this._sender = sender;
            this._body = body;
            this._type = type;
            this._sipcUri = sipcUri;
            if (receiver != null)
                foreach (var r in receiver)
                {
                    this._receiver.Add(r);
                }
        }

        public InstantMessage(string id, Player sender, string body, string sipcUri, params Player[] receiver)
            : this(id, sender, body, sipcUri, MessageType.IM, receiver)
        { }

        /// <summary>
        /// The null argument binds to the params array of the five-argument overload, which gives a
        /// message of type IM with no receivers.
        /// </summary>
        public InstantMessage(string id, Player sender, string body, string sipcUri)
            : this(id, sender, body, sipcUri, null)
        { }

        public InstantMessage(string id, Player sender, string body, params Player[] receiver)
            : this(id, sender, body, string.Empty, receiver)
        { }

        /// <summary>
        /// Resolves to the overload that takes a string sipcUri, so this yields an IM with an empty
        /// SIPC URI and no receivers.
        /// </summary>
        public InstantMessage(string id, Player sender, string body)
            : this(id, sender, body, string.Empty, null)
        { }

        public InstantMessage(string id, Player sender, string body, MessageType type, params Player[] receiver)
            : this(id, sender, body, string.Empty, type, receiver)
        {
        }

        /// <summary>
        /// Passes null as the receiver array, so the message keeps the given type but has no
        /// receivers.
        /// </summary>
        public InstantMessage(string id, Player sender, string body, MessageType type)
            : this(id, sender, body, type, null)
        {
        }
        #endregion

        #region IMessage 成员


        public string ID
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        public Player Sender
        {
            get
            {
                return this._sender;
            }
            set
            {
                this._sender = value;
            }
        }

        /// <summary>
        /// Receivers is get-only, so callers change the list in place rather than replacing it.
        /// </summary>
        public PlayerCollection Receivers
        {
            get { return this._receiver; }
        }

        public MessageType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        public DateTime Time
        {
            get
            {
                return this._receiveTime;
            }
            set
            {
                this._receiveTime = value;
            }
        }

        public string Body
        {
            get
            {
                return this._body;
            }
            set
            {
                this._body = value;
            }
        }


        public string Extend
        {
            get
            {
                return this._extend;
            }
            set
            {
                this._extend = value;
            }
        }

        #endregion
    }
}
