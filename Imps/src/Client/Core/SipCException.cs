/*
 * Serializable exception that carries an integer status code alongside the message. The
 * two-argument constructor chains to the three-argument one with a null inner exception, which
 * stores the code; the public setter lets callers replace it later.
 */
using System;
using System.Runtime.Serialization;

namespace Imps.Client.Core
{
    [Serializable()]
    public class SipCException : Exception
    {
        public SipCException(int statusCode, string message)
            : this(statusCode, message, null)
        {
        }

        public SipCException(int statusCode, string message, Exception inner)
            : base(message, inner)
        {
            this.sipCStatusCode = statusCode;
        }

        private int sipCStatusCode;

        public int SipCStatusCode
        {
            get { return sipCStatusCode; }
            set { sipCStatusCode = value; }
        }

        protected SipCException(
            SerializationInfo info, 
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
