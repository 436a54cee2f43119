using System;
using System.Text;

namespace Imps.Utils.TagParser
{
    /// <summary>
    /// Reads message text that may hold markup tags (&lt;font ...&gt;, &lt;br/&gt;, ...) and keeps
    /// only the text between them. With decodeEntities, the character references &amp;lt;,
    /// &amp;gt;, &amp;amp;, &amp;quot;, &amp;apos;, &amp;nbsp; and &amp;#N; / &amp;#xN; become the
    /// characters they stand for; otherwise they stay as written. A '&lt;' that never closes is
    /// kept as text.
    /// </summary>
    public class TagParser
    {
        private readonly string _text;

        private TagParser(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The content without its tags.
        /// </summary>
        public string Text
        {
            get { return _text; }
        }

        public static TagParser Create(string content, bool decodeEntities)
        {
            if (string.IsNullOrEmpty(content))
            {
                return new TagParser(string.Empty);
            }
            StringBuilder sb = new StringBuilder(content.Length);
            int i = 0;
            while (i < content.Length)
            {
                char c = content[i];
                if (c == '<')
                {
                    int end = content.IndexOf('>', i + 1);
                    if (end > i + 1 && IsTagStart(content[i + 1]))
                    {
                        string tag = content.Substring(i + 1, end - i - 1).Trim().ToLower();
                        if (tag == "br" || tag == "br/" || tag.StartsWith("br "))
                        {
                            sb.Append("\r\n");
                        }
                        i = end + 1;
                        continue;
                    }
                }
                else if (c == '&' && decodeEntities)
                {
                    int end = content.IndexOf(';', i + 1);
                    if (end > i + 1 && end - i <= 10)
                    {
                        string decoded = DecodeEntity(content.Substring(i + 1, end - i - 1));
                        if (decoded != null)
                        {
                            sb.Append(decoded);
                            i = end + 1;
                            continue;
                        }
                    }
                }
                sb.Append(c);
                i++;
            }
            return new TagParser(sb.ToString());
        }

        private static bool IsTagStart(char c)
        {
            return char.IsLetter(c) || c == '/' || c == '!' || c == '?';
        }

        private static string DecodeEntity(string name)
        {
            switch (name)
            {
                case "lt": return "<";
                case "gt": return ">";
                case "amp": return "&";
                case "quot": return "\"";
                case "apos": return "'";
                case "nbsp": return " ";
            }
            if (name.Length > 1 && name[0] == '#')
            {
                int code;
                bool ok = (name[1] == 'x' || name[1] == 'X')
                    ? int.TryParse(name.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code)
                    : int.TryParse(name.Substring(1), out code);
                if (ok && code >= 0 && code <= 0x10FFFF && (code < 0xD800 || code > 0xDFFF))
                {
                    return char.ConvertFromUtf32(code);
                }
            }
            return null;
        }
    }
}
