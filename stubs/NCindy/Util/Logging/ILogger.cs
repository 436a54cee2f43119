// Stand-in for NCindy.Util.Logging.ILogger of the NCindy network library (not available from any
// package registry): the logging calls that Listener, Receiver and StunClient make.
using System;

namespace NCindy.Util.Logging
{
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        void Debug(object message);
        void Info(object message);
        void Error(object message, Exception exception);
    }
}
