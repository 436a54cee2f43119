/*
 * Serves as the Hashtable key that pairs a SIPC message with its reply. It copies the Call-ID,
 * CSeq, To and From headers, and keeps the message only for ToString. Equals always needs the same
 * Call-ID value and mostly the same CSeq number, then applies the To and From checks. GetHashCode
 * combines the same two values.
 */
using System;
using Imps.Base.Sipc;
using Imps.Client.Base;

namespace Imps.Client.CommLayer.Common
{    
    internal class MessageKey
    {
        public MessageKey(SipMessageBase msg)
            : this(msg.Message)
        {
        }
        public MessageKey(SipcMessage msg)
        {
            this.CallId = msg.CallId;
            this.CSeq = msg.CSeq;
            this.To = msg.To;
            this.From = msg.From;
            _Message = msg;
       }
        private SipcMessage _Message;
        private SipcCallIdHeader _callId;

        public SipcCallIdHeader CallId
        {
            get { return _callId; }
            private set { _callId = value; }
        }
        private SipcCSeqHeader _cSeq;
        public SipcCSeqHeader CSeq
        {
            get { return _cSeq; }
            private set { _cSeq = value; }
        }
        private SipcToHeader _to;
        public SipcToHeader To
        {
            get { return _to; }
            private set { _to = value; }
        }
        private SipcFromHeader _from;
        public SipcFromHeader From
        {
            get { return _from; }
            private set { _from = value; }
        }

        /// <summary>
        /// The CSeq rule is chosen by this key's method. With "I", the other key may carry "I" or
        /// "A" under the same number. With "C", the whole CSeq must pass its own Equals. Any other
        /// method needs only the same number.
        /// </summary>
        public override bool Equals(object obj)
        {
            MessageKey otherKey = obj as MessageKey;
            if (otherKey == null)
            {
                return false;
            }
            
            // A key with no Call-ID or CSeq equals no key, itself included, so a lookup by such a
            // key never finds an entry.
            if (this.CallId == null || this.CSeq == null
                || otherKey.CallId == null || otherKey.CSeq == null)
            {
                return false;
            }
            if (this.CallId.CallId != otherKey.CallId.CallId)
            {
                return false;
            }
            if (this.CSeq.Method == "C")
            {
                if (!this.CSeq.Equals(otherKey.CSeq))
                {
                    return false;
                }
            }
            else if (this.CSeq.Method == "I")
            {
                if (this.CSeq.Number != otherKey.CSeq.Number
                    || (otherKey.CSeq.Method != "I" && otherKey.CSeq.Method != "A"))
                {
                    return false;
                }
            }
            else
            {
                if (this.CSeq.Number != otherKey.CSeq.Number)
                {
                    return false;
                }
            }


            //注意这里的方向问题，假设我发送一条From XXX的消息，可对方回复的是From YYY的消息，这里的判断才有意义
            if (!CheckFromHeader(otherKey.From))
            {
                return false;
            }
            if (!CheckToHeader(otherKey.To))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both To headers must be absent, or both present with equal Value.
        /// </summary>
        private bool CheckToHeader(SipcToHeader to)
        {
            if (to == null)
            {
                //如果决定的是空，看To属性是不是也是空
                return To == null;
            }
            //如果 to 不为空

            //如果To属性本身为空的话
            if (To == null)
            {
                return false;
            }
            return to.Value == To.Value;
        }

        /// <summary>
        /// Looser than CheckToHeader: an absent From on the other key passes, while a present one
        /// needs a From here with the same Value.
        /// </summary>
        private bool CheckFromHeader(SipcFromHeader from)
        {
            //如果from为空直接返回，不再进行内部比较
            if (from == null)
            {
                return true;
            }

            //如果from不为空，并且From属性是否为空
            if (From == null)
            {
                return false;
            }

            return from.Value == From.Value;
        }

        /// <summary>
        /// Example: Call-ID 6 and CSeq number 3 give 6 &amp; 3 = 2. Keys missing either header fall
        /// back to the reference hash, in line with Equals never accepting them.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.CallId == null || this.CSeq == null)
            {
                return base.GetHashCode();
            }
            else
            {
                return (int)this.CallId.CallId & this.CSeq.Number;
            }
        }

        public override string ToString()
        {
            if (_Message == null)
            {
                return string.Empty;
            }
            return _Message.ToString();
        }
    }
}
