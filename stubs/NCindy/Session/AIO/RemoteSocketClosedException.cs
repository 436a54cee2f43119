// Stand-in for NCindy.Session.AIO.RemoteSocketClosedException of the NCindy network library:
// thrown when the other end has closed the connection.
using System;

namespace NCindy.Session.AIO
{
    public class RemoteSocketClosedException : Exception
    {
        public RemoteSocketClosedException()
            : base("The remote socket has been closed.")
        {
        }
    }
}
