using System.Diagnostics;
using System.Text;

namespace Imps.Utils
{
    /// <summary>
    /// Helper class for debuggging
    /// </summary>
    public static class DebugHelper
    {
        /// <summary>
        /// Get call stack string
        /// </summary>
        /// <param name="skipFrames">level limit to skip</param>
        /// <returns>call stack string</returns>
        public static string GetCallStackString(int skipFrames)
        {
            StringBuilder builder = new StringBuilder();
            // Adding 1 skips this method's own frame, so skipFrames counts from the caller.
            BuildCallStackString(builder, skipFrames + 1);
            return builder.ToString();
        }

        /// <summary>
        /// Build call stack string to string builder
        /// </summary>
        /// <param name="sb">string builder to be appended to</param>
        /// <param name="skipFrames">limit of stack frames to skip</param>
        public static void BuildCallStackString(StringBuilder sb,
                                                int skipFrames)
        {
            // Adding 1 skips this method, so skipFrames 0 starts at the direct caller. Passing
            // true requests file and line details, which exist only when symbols are available.
            StackTrace trace = new StackTrace(skipFrames + 1, true);
            for (int i = 0; i < trace.FrameCount; i++)
            {
                StackFrame frame = trace.GetFrame(i);
                if (i != 0)
                {
                    // Every frame after the first is indented by two spaces.
                    sb.Append("  ");
                }
                sb.Append(frame.GetMethod());
                string filename = frame.GetFileName();
                // Without symbol information the file name is null, and only the method signature
                // is written.
                if (!string.IsNullOrEmpty(filename))
                {
                    sb.Append("; ");
                    sb.Append(filename);
                    sb.Append(": ");
                    sb.Append(frame.GetFileLineNumber());
                }
                sb.AppendLine();
            }
        }
    }
}
