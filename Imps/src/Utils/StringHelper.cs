using System;
using System.Text;

namespace Imps.Utils
{
    /// <summary>
    /// Small text helpers.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Orders strings by the values of their characters (ordinal), as used to sort shortcut
        /// keys.
        /// </summary>
        public static int ComparsionByCharValue(string x, string y)
        {
            return string.CompareOrdinal(x, y);
        }

        /// <summary>
        /// Escapes &amp;, &lt;, &gt; and " so plain text can be shown as HTML.
        /// </summary>
        public static string EncodString(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(s.Length + 16);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A byte count for display: "512B", "20KB", "1.5MB", "2GB".
        /// </summary>
        public static string GetFileSize(long size)
        {
            const double KB = 1024, MB = KB * 1024, GB = MB * 1024;
            if (size >= GB)
            {
                return (size / GB).ToString("0.#") + "GB";
            }
            if (size >= MB)
            {
                return (size / MB).ToString("0.#") + "MB";
            }
            if (size >= KB)
            {
                return (size / KB).ToString("0.#") + "KB";
            }
            return size.ToString() + "B";
        }

        /// <summary>
        /// Every CRLF, CR or LF becomes one space.
        /// </summary>
        public static string ReplaceCrLfToSpace(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            return s.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
