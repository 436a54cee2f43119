using System;
using System.Runtime.InteropServices;

namespace Imps.Client.Utils
{
    /// <summary>
    /// Windows shell calls.
    /// </summary>
    public static class ShellHelper
    {
        /// <summary>
        /// Runs an operation ("open", ...) on a file or program (shell32 ShellExecute); a result
        /// above 32 means success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile,
            string lpParameters, string lpDirectory, int nShowCmd);
    }
}
