// Stand-in for NCindy.Util.Logging.LogFactory of the NCindy network library: hands out loggers
// named after a type. They write through System.Diagnostics.Trace; the "NCindy" trace switch
// (app.config <system.diagnostics><switches>) sets the level, Warning by default.
using System;
using System.Diagnostics;

namespace NCindy.Util.Logging
{
    public static class LogFactory
    {
        private static readonly TraceSwitch level = new TraceSwitch("NCindy", "NCindy logging", "Warning");

        public static ILogger CreateLogger(Type type)
        {
            return new TraceLogger(type == null ? "NCindy" : type.FullName, level);
        }

        private class TraceLogger : ILogger
        {
            private readonly string name;
            private readonly TraceSwitch level;

            public TraceLogger(string name, TraceSwitch level)
            {
                this.name = name;
                this.level = level;
            }

            public bool IsDebugEnabled
            {
                get { return level.TraceVerbose; }
            }

            public bool IsInfoEnabled
            {
                get { return level.TraceInfo; }
            }

            public void Debug(object message)
            {
                if (IsDebugEnabled)
                    Write("DEBUG", message, null);
            }

            public void Info(object message)
            {
                if (IsInfoEnabled)
                    Write("INFO", message, null);
            }

            public void Error(object message, Exception exception)
            {
                if (level.TraceError)
                    Write("ERROR", message, exception);
            }

            private void Write(string kind, object message, Exception exception)
            {
                string text = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} - {3}", DateTime.Now, kind, name, message);
                if (exception != null)
                    text += Environment.NewLine + exception;
                Trace.WriteLine(text);
            }
        }
    }
}
