using System.Diagnostics;
using System.Web;

namespace JoyLib
{
    public class Util
    {
        // Goes to the trace listeners (under Mono: MONO_TRACE_LISTENER=Console.Error shows it)
        public static void sendDebugMsg(string msg)
        {
            Trace.WriteLine(msg, "Debug");
        }

        // Form encoding of one value, UTF-8
        public static string UrlEncode(string str)
        {
            return HttpUtility.UrlEncode(str);
        }
    }
}
