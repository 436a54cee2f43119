// Stand-in for the session and packet contracts of the NCindy network library (ISession, IPacket,
// IPacketEncoder, IPacketDecoder, SessionEventArgs, SessionState) as StunClient uses them.
using System;
using NCindy.Buffer;

namespace NCindy.Session.AIO
{
    public enum SessionState
    {
        Closed,
        Opened
    }

    public interface ISession
    {
        SessionState State { get; }
    }

    public interface IPacket
    {
        ByteBuffer Content { get; }
    }

    /// <summary>
    /// Turns an object handed to ISession.Send into the packet that goes out.
    /// </summary>
    public interface IPacketEncoder
    {
        IPacket Encode(ISession session, object obj);
    }

    /// <summary>
    /// Turns a received packet into the object that ObjectReceived hands out.
    /// </summary>
    public interface IPacketDecoder
    {
        object Decode(ISession session, IPacket packet);
    }

    public class SessionEventArgs : EventArgs
    {
        private readonly ISession session;
        private readonly object obj;

        public SessionEventArgs(ISession session, object obj)
        {
            this.session = session;
            this.obj = obj;
        }

        public ISession Session
        {
            get { return session; }
        }

        /// <summary>
        /// The decoded object (ObjectReceived), or null.
        /// </summary>
        public object Obj
        {
            get { return obj; }
        }
    }
}
