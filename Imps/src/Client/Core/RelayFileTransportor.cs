/*
 * Supporting types for file transfers. They are an exception that carries only a message, event
 * data for block progress (the current position, the total and the time used, held as read-only
 * longs), and event data for a failed transfer that wraps the causing exception.
 */
using System;
using Imps.Client.Utils;
using System.Net.Sockets;

namespace Imps.Client.Core
{
    /// <summary>
    /// 文件传输异常类
    /// </summary>
    public class FileTransportException : Exception
    {
        public FileTransportException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// 块文件传输事件类
    /// </summary>
    public class BlockTranEventArgs : EventArgs
    {
        private readonly long current;
        private readonly long total;
        private readonly long timeUsed;

        public long TimeUsed
        {
            get { return timeUsed; }
        }

        public long Total
        {
            get { return total; }
        }

        public long Current
        {
            get { return current; }
        }

        /// <summary>
        /// Arguments are taken in the order current, total, time used, and are fixed for the life
        /// of the object.
        /// </summary>
        public BlockTranEventArgs(long current, long total, long timeUsed)
        {
            this.current = current;
            this.total = total;
            this.timeUsed = timeUsed;
        }
    }

    /// <summary>
    /// 传输失败事件类
    /// </summary>
    public class TranFailedEventArgs : EventArgs
    {
        /// <summary>
        /// The exception that ended the transfer, exactly as passed to the constructor.
        /// </summary>
        private readonly Exception cause;
        public Exception Cause
        {
            get { return cause; }
        }

        public TranFailedEventArgs(Exception e)
        {
            cause = e;
        }
    }
}
