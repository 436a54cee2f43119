using System;
using System.Diagnostics;
using System.Text;
using Imps.Base.Sipc;

namespace Imps.Client.Utils
{
    /// <summary>
    /// The client's log. Every entry goes to System.Diagnostics.Trace as one block:
    /// "[time] [category] level summary" followed by the detail lines. The level is the caller's
    /// severity (0 information, 10 warning, 20 error, 99 exception, ...); the trailing number some
    /// callers pass is written with the entry. Raw connection traffic (WriteSipc, WriteConnection)
    /// is written only while Logger.IsLogConnection is on.
    /// </summary>
    public static class ClientLogger
    {
        /// <summary>
        /// Switches of the log.
        /// </summary>
        public sealed class LogSwitches
        {
            private volatile bool _isLogConnection;

            /// <summary>
            /// Whether raw connection traffic is logged; off by default.
            /// </summary>
            public bool IsLogConnection
            {
                get { return _isLogConnection; }
                set { _isLogConnection = value; }
            }
        }

        private static readonly LogSwitches _logger = new LogSwitches();

        public static LogSwitches Logger
        {
            get { return _logger; }
        }

        private static void Write(string category, int level, string summary, string detail, string extra)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("[{0:yyyy-MM-dd HH:mm:ss.fff}] [{1}] {2} {3}", DateTime.Now, category, level, summary);
            if (!string.IsNullOrEmpty(extra))
            {
                sb.Append(" (").Append(extra).Append(')');
            }
            if (!string.IsNullOrEmpty(detail))
            {
                sb.Append("\r\n").Append(detail);
            }
            Trace.WriteLine(sb.ToString());
        }

        public static void WriteGeneral(string summary)
        {
            Write("General", 0, summary, null, null);
        }

        public static void WriteGeneral(string summary, string detail)
        {
            Write("General", 0, summary, detail, null);
        }

        public static void WriteGeneral(string summary, string detail, int level)
        {
            Write("General", level, summary, detail, null);
        }

        public static void WriteException(Exception ex)
        {
            Write("Exception", 99, ex == null ? string.Empty : ex.Message, ex == null ? null : ex.ToString(), null);
        }

        public static void WriteException(string summary, Exception ex)
        {
            Write("Exception", 99, summary, ex == null ? null : ex.ToString(), null);
        }

        public static void WriteBizOperation(string summary)
        {
            Write("BizOperation", 0, summary, null, null);
        }

        public static void WriteBizOperation(string summary, string detail)
        {
            Write("BizOperation", 0, summary, detail, null);
        }

        public static void WriteBizOperation(string summary, string detail, int level)
        {
            Write("BizOperation", level, summary, detail, null);
        }

        public static void WriteBizOperation(string summary, string detail, int level, int flag)
        {
            Write("BizOperation", level, summary, detail, flag.ToString());
        }

        public static void WriteLogin(string summary, int level, string detail)
        {
            Write("Login", level, summary, detail, null);
        }

        public static void WriteLogin(string summary, int level, string detail, int flag)
        {
            Write("Login", level, summary, detail, flag.ToString());
        }

        public static void WriteLoginFailed(string summary, string detail)
        {
            Write("LoginFailed", 20, summary, detail, null);
        }

        public static void WriteLoginFailed(string summary, string detail, int flag)
        {
            Write("LoginFailed", 20, summary, detail, flag.ToString());
        }

        public static void WriteLoginSuccessed(string summary, int flag)
        {
            Write("LoginSuccessed", 0, summary, null, flag.ToString());
        }

        public static void WriteConnection(string summary, int level, string detail, int flag)
        {
            if (_logger.IsLogConnection)
            {
                Write("Connection", level, summary, detail, flag.ToString());
            }
        }

        public static void WriteConnection(string summary, int level, string detail, string extra)
        {
            if (_logger.IsLogConnection)
            {
                Write("Connection", level, summary, detail, extra);
            }
        }

        public static void WriteConnectionFailed(string summary, string detail)
        {
            Write("ConnectionFailed", 20, summary, detail, null);
        }

        /// <summary>
        /// One Sip-C message sent or received.
        /// </summary>
        public static void WriteSipc(string direction, SipcMessage msg)
        {
            if (_logger.IsLogConnection && msg != null)
            {
                Write("Sipc", 0, direction, msg.ToString(), null);
            }
        }
    }
}
