using System.Globalization;
using System.Text.RegularExpressions;

namespace TaldaRio
{
    /// <summary>
    /// Turns text as the server and the native side send it into plain strings.
    /// </summary>
    public static class UnicodeUtils
    {
        private static readonly Regex UnicodeEscape = new Regex(@"\\u([0-9a-fA-F]{4})");

        /// <summary>
        /// Decodes HTML entities ("&amp;amp;", "&amp;ntilde;", "&amp;#241;"). Null gives null.
        /// </summary>
        public static string FromHtmlEncodeToString(string s)
        {
            return HttpUtility.HtmlDecode(s);
        }

        /// <summary>
        /// Replaces each "\uXXXX" escape with its character; the rest is left as it is. Null
        /// gives null.
        /// </summary>
        public static string FromUnicodeToStringByteLevel(string s)
        {
            if (string.IsNullOrEmpty(s) || s.IndexOf("\\u") < 0)
            {
                return s;
            }
            return UnicodeEscape.Replace(s, m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToString());
        }
    }
}
