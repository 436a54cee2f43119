/*
 * Serializable exception with the four standard constructors, each forwarding to Exception; it
 * adds no data beyond the message and the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Imps.Client.Core
{
    [Serializable()]
    public class SSIAuthException : Exception
    {
        public SSIAuthException() :base(){}

        public SSIAuthException(string message) : base(message) { }

        public SSIAuthException(string message, Exception inner): base(message, inner) { }

        protected SSIAuthException(
            SerializationInfo info, 
            StreamingContext context) : base(info, context) { }	 
    }
}
