using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TaldaRio
{
    /// <summary>
    /// Reads the text of a Java .properties file (the locale files) into a dictionary.
    /// </summary>
    public static class JavaPropertiesParser
    {
        /// <summary>
        /// One entry a logical line: "key=value", "key: value" or "key value". Lines starting with
        /// '#' or '!' are comments; a line ending in an odd number of backslashes goes on in the
        /// next line, whose leading blanks are dropped. The escapes \t \n \r \f \uXXXX stand for
        /// their characters and a backslash before any other character for that character. A key
        /// given twice keeps its last value. Null text gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ToDiccionary(string text)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            var logical = new StringBuilder();

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].TrimStart(' ', '\t', '\f');
                if (logical.Length == 0 && (line.Length == 0 || line[0] == '#' || line[0] == '!'))
                {
                    continue;
                }

                if (EndsWithContinuation(line))
                {
                    logical.Append(line, 0, line.Length - 1);
                    if (i < lines.Length - 1)
                    {
                        continue;
                    }
                }
                else
                {
                    logical.Append(line);
                }

                AddEntry(result, logical.ToString());
                logical.Length = 0;
            }

            return result;
        }

        private static bool EndsWithContinuation(string line)
        {
            int backslashes = 0;
            for (int i = line.Length - 1; i >= 0 && line[i] == '\\'; i--)
            {
                backslashes++;
            }
            return backslashes % 2 == 1;
        }

        private static void AddEntry(Dictionary<string, string> result, string line)
        {
            // The key ends at the first unescaped '=', ':' or blank; blanks around the separator
            // are not part of the key or the value.
            int keyEnd = 0;
            while (keyEnd < line.Length)
            {
                char c = line[keyEnd];
                if (c == '\\')
                {
                    keyEnd += 2;
                    continue;
                }
                if (c == '=' || c == ':' || c == ' ' || c == '\t' || c == '\f')
                {
                    break;
                }
                keyEnd++;
            }
            keyEnd = System.Math.Min(keyEnd, line.Length);

            int valueStart = keyEnd;
            while (valueStart < line.Length && (line[valueStart] == ' ' || line[valueStart] == '\t' || line[valueStart] == '\f'))
            {
                valueStart++;
            }
            if (valueStart < line.Length && (line[valueStart] == '=' || line[valueStart] == ':'))
            {
                valueStart++;
                while (valueStart < line.Length && (line[valueStart] == ' ' || line[valueStart] == '\t' || line[valueStart] == '\f'))
                {
                    valueStart++;
                }
            }

            string key = Unescape(line.Substring(0, keyEnd));
            string value = Unescape(line.Substring(valueStart));
            result[key] = value;
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0)
            {
                return s;
            }

            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i == s.Length - 1)
                {
                    sb.Append(c);
                    continue;
                }

                char e = s[++i];
                switch (e)
                {
                    case 't': sb.Append('\t'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        int code;
                        if (i + 4 < s.Length && int.TryParse(s.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            sb.Append((char)code);
                            i += 4;
                        }
                        else
                        {
                            sb.Append(e);
                        }
                        break;
                    default: sb.Append(e); break;
                }
            }
            return sb.ToString();
        }
    }
}
