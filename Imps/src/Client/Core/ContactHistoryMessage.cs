/*
 * Records contact-relationship events (add-buddy requests, add-buddy responses and deletions) as
 * history messages with the same sender, receivers, body, type, time and extend fields as other
 * IMessage types. Each static factory builds a fresh instance through the constructor, which
 * stamps an ID and the current server time. The factory then assigns sender and receiver from the
 * User and Contact, choosing which side is which for each event. Requests put an identifying
 * number in the body, responses put the relation status in Extend, and deletions set neither.
 */
using System;
using System.Security.Cryptography;
using Imps.Utils;
namespace Imps.Client.Core
{
    public class ContactHistoryMessage : IMessage
    {
        #region IMessage 成员
        string _id;
      
        Player _sender;
        PlayerCollection _receiver;

        string _body;

        MessageType _type;
        DateTime _receiveTime;
        string _extend;

        /// <summary>
        /// Every instance starts with an empty receiver list, the time from User.ServerTime and a
        /// new GUID in "N" form (32 hex digits, no hyphens), so the factories only fill in the
        /// event fields.
        /// </summary>
        public ContactHistoryMessage()
        {
            _receiver = new PlayerCollection();
            _receiveTime = User.ServerTime;
            _id = Guid.NewGuid().ToString("N");
        }

        
        /// <summary>
        /// For an outgoing request the user sends and the contact receives. With isByMobileNo, the
        /// body is the contact URI's mobile number if it is non-empty, otherwise the user-set
        /// mobile number. If neither gives text, or isByMobileNo is false, the body falls back to
        /// the contact's Sid.
        /// </summary>
        internal static ContactHistoryMessage RecordSendAddBuddyApplication(User user, Contact contact,bool isByMobileNo)
        {
            ContactHistoryMessage r = new ContactHistoryMessage();
            r._type = MessageType.AddBuddyRequest;
            r._sender = new Player(user.Uri.ToString(), (string)user.PersonalInfo.Nickname, PlayerType.User);
            r._receiver.Add(new Player(contact.Uri.ToString(), contact.PersonalInfo.DisplayName, PlayerType.Contact));
            if (isByMobileNo)
            {
                if (contact.Uri.MobileNo.Length != 0)
                {
                    r._body = contact.Uri.MobileNo;
                }
                else if (!string.IsNullOrEmpty(contact.PersonalInfo.MobileNoUserSet))
                {
                    r._body = contact.PersonalInfo.MobileNoUserSet;
                }
               
            }
            if (string.IsNullOrEmpty(r._body))
            {
                r._body = contact.Uri.Sid.ToString();
            }
            return r;
        }

        /// <summary>
        /// An incoming request mirrors the outgoing one: the contact is the sender and the user the
        /// receiver. The body is always the contact's Sid, with no mobile-number choice.
        /// </summary>
        internal static ContactHistoryMessage RecordReceiveAddBuddyApplication(User user, Contact contact)
        {
            ContactHistoryMessage r = new ContactHistoryMessage();
            r._type = MessageType.AddBuddyRequest;
            r._sender = new Player(contact.Uri.ToString(), contact.PersonalInfo.DisplayName, PlayerType.Contact);
            r._receiver.Add(new Player(user.Uri.ToString(), (string)user.PersonalInfo.Nickname, PlayerType.User));
            r._body = contact.Uri.Sid.ToString();
            return r;
        }

        /// <summary>
        /// Stores the response as AddBuddyResponse with the contact as sender and the user as
        /// receiver. Extend holds the status's underlying integer as text, so a status whose value
        /// is 2 becomes "2".
        /// </summary>
        internal static ContactHistoryMessage RecordSendAddBuddyResponse(User user, Contact contact,ContactRelationStatus result)
        {
            ContactHistoryMessage r = new ContactHistoryMessage();
            r._type = MessageType.AddBuddyResponse;
            r._sender = new Player(contact.Uri.ToString(), contact.PersonalInfo.DisplayName, PlayerType.Contact);
            r._receiver.Add(new Player(user.Uri.ToString(), (string)user.PersonalInfo.Nickname, PlayerType.User));
            r._extend = ((int)result).ToString();
            return r;
        }

        /// <summary>
        /// 手动添加
        /// </summary>
        /// <param name="user"></param>
        /// <param name="uri"></param>
        /// <param name="displayName"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        internal static ContactHistoryMessage RecordSendAddBuddyResponse(User user, string uri, string displayName,ContactRelationStatus result)
        {
            // Works the same as the Contact overload but takes the peer's URI and display name
            // directly, so no Contact object is needed.
            ContactHistoryMessage r = new ContactHistoryMessage();
            r._type = MessageType.AddBuddyResponse;
            r._sender = new Player(uri, displayName, PlayerType.Contact);
            r._receiver.Add(new Player(user.Uri.ToString(), (string)user.PersonalInfo.Nickname, PlayerType.User));
            r._extend = ((int)result).ToString();
            return r;
        }

        /// <summary>
        /// Here the roles are the reverse of RecordSendAddBuddyResponse: the user is sender and the
        /// contact receiver, with the same integer-text status in Extend.
        /// </summary>
        internal static ContactHistoryMessage RecordReceiveAddBuddyResponse(User user, Contact contact, ContactRelationStatus result)
        {
            ContactHistoryMessage r = new ContactHistoryMessage();
            r._type = MessageType.AddBuddyResponse;
            r._sender = new Player(user.Uri.ToString(), (string)user.PersonalInfo.Nickname, PlayerType.User);
            r._receiver.Add(new Player(contact.Uri.ToString(), contact.PersonalInfo.DisplayName, PlayerType.Contact));
            r._extend = ((int)result).ToString();
            return r;
        }
        /// <summary>
        /// A deletion records only the two parties, so Body and Extend stay null.
        /// </summary>
        internal static ContactHistoryMessage RecordDeleteContact(User user, Contact contact)
        {
            ContactHistoryMessage r = new ContactHistoryMessage();
            r._type = MessageType.DeleteBuddy;
            r._sender = new Player(user.Uri.ToString(), (string)user.PersonalInfo.Nickname, PlayerType.User);
            r._receiver.Add(new Player(contact.Uri.ToString(), contact.PersonalInfo.DisplayName, PlayerType.Contact));
            return r;
        }

        #region IMessage 成员


        public string Body
        {
            get { return this._body; }
            set { this._body = value; }
        }

        public string ID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public PlayerCollection Receivers
        {
            get { return this._receiver; }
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


        /// <summary>
        /// Code outside the assembly sees Extend as read-only on this class. The internal setter,
        /// and any caller holding an IMessage reference, write the same _extend field through the
        /// explicit interface member.
        /// </summary>
        public string Extend
        {
            get
            {
                return this._extend;
            }
            internal set
            {
                ((IMessage)this).Extend = value;
            }
        }

        string IMessage.Extend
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

      
        #endregion
    }
}
