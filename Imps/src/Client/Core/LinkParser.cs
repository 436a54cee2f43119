using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Imps.Client.Core
{
    /// <summary>
    /// Splits text into plain strings and rich_string_link pieces for the web addresses in it
    /// (http://, https://, ftp:// or www. up to the next blank or quote).
    /// </summary>
    public static class LinkParser
    {
        private static readonly Regex _linkRegex = new Regex(
            @"(?:(?:https?|ftp)://|www\.)[^\s""'<>]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static List<Object> ParseString(string text)
        {
            List<Object> result = new List<Object>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            int pos = 0;
            foreach (Match m in _linkRegex.Matches(text))
            {
                if (m.Index > pos)
                {
                    result.Add(text.Substring(pos, m.Index - pos));
                }
                result.Add(new rich_string_link(m.Value));
                pos = m.Index + m.Length;
            }
            if (pos < text.Length)
            {
                result.Add(text.Substring(pos));
            }
            return result;
        }
    }
}
