using System;
using System.Collections.Generic;
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    /// <summary>
    /// Splits text into plain strings and the Emoticons whose patterns occur in it; at each
    /// position the longest matching pattern wins. When the built-in set cannot be loaded (its
    /// resources are missing), there is nothing to match and the text stays one string.
    /// </summary>
    public static class EmoticonParser
    {
        /// <summary>
        /// emoticons null means the built-in set (ImpsEmoticons.Instance).
        /// </summary>
        public static List<Object> ParseString(ImpsEmoticons emoticons, string text)
        {
            List<Object> result = new List<Object>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            if (emoticons == null)
            {
                try
                {
                    emoticons = ImpsEmoticons.Instance;
                }
                catch (TypeInitializationException)
                {
                    result.Add(text);
                    return result;
                }
            }
            string[] keys = emoticons.SortedKeys;
            int plainStart = 0;
            int i = 0;
            while (i < text.Length)
            {
                string match = null;
                foreach (string key in keys)
                {
                    if (!string.IsNullOrEmpty(key) && (match == null || key.Length > match.Length)
                        && string.CompareOrdinal(text, i, key, 0, key.Length) == 0)
                    {
                        match = key;
                    }
                }
                if (match == null)
                {
                    i++;
                    continue;
                }
                if (i > plainStart)
                {
                    result.Add(text.Substring(plainStart, i - plainStart));
                }
                result.Add(emoticons[match]);
                i += match.Length;
                plainStart = i;
            }
            if (plainStart < text.Length)
            {
                result.Add(text.Substring(plainStart));
            }
            return result;
        }
    }
}
