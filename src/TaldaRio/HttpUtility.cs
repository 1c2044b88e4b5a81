/*
 * Decodes HTML character references in a string: numeric references become the char with that
 * code, named ones are resolved through HtmlEntities.Lookup, and all other text is copied
 * unchanged. The string overload wraps a StringBuilder in a StringWriter and passes it to the
 * TextWriter overload, which scans the input once from left to right and writes each output char
 * as it goes.
 */
using System;

namespace TaldaRio
{
    /// <summary>
    /// http://referencesource.microsoft.com/#System/net/System/Web/HttpUtility.cs
    /// </summary>
    public sealed class HttpUtility
    {
        // corrsponding ending chars for each entity start char

        private static char[] s_entityEndingChars = new char[] { ';', '&' };

        //
        // Decode
        //

        public static string HtmlDecode(string s)
        {
            if (s == null)
                return null;

            // With no '&' there is nothing to decode, so the same instance is returned without
            // building a copy.
            if (s.IndexOf('&') < 0)
                return s;

            var sb = new System.Text.StringBuilder();
            var sw = new System.IO.StringWriter(sb);
            HtmlDecode(s, sw);
            return sb.ToString();
        }

        public static void HtmlDecode(string s, System.IO.TextWriter output)
        {
            if (s == null)
                return;

            if (s.IndexOf('&') < 0)
            {
                output.Write(s);
                return;
            }

            int l = s.Length;

            for (int i = 0; i < l; i++)
            {
                char ch = s[i];

                if (ch == '&')
                {
                    // The search starts after the '&'. When it finds nothing (-1) or finds '&'
                    // first, ch stays '&' and is written as a plain char.
                    int pos = s.IndexOfAny(s_entityEndingChars, i + 1);

                    if (pos > 0 && s[pos] == ';')
                    {
                        string entity = s.Substring(i + 1, pos - i - 1);

                        // Numeric form is '#' then decimal digits, or '#x'/'#X' then hex, so
                        // "&#65;" and "&#x41;" give the same char.
                        if (entity.Length > 1 && entity[0] == '#')
                        {
                            try
                            {
                                if (entity[1] == 'x' || entity[1] == 'X')
                                    ch = (char)int.Parse(entity.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                                else
                                    ch = (char)int.Parse(entity.Substring(1));
                                // Moving i to the ';' lets the loop's i++ resume just after the
                                // reference.
                                i = pos;
                            }
                            catch (FormatException)
                            {
                                i++;
                            } //ivalid semicolon placement, like "blah;blah" - just ignore
                            catch (ArgumentException)
                            {
                                i++;
                            } // ditto
                            catch (OverflowException)
                            {
                                i++;
                            } // ditto
                        }
                        else
                        { // named entity
                            // i is set to the ';' before the lookup, so both branches resume after
                            // the reference. A zero char from Lookup marks a name with no mapping.
                            i = pos;
                            char entityChar = HtmlEntities.Lookup(entity);
                            if (entityChar != (char)0)
                            {
                                ch = entityChar;
                            }
                            else
                            {
                                output.Write('&');
                                output.Write(entity);
                                output.Write(';');
                                // Without continue, the final write would add the '&' still held
                                // in ch, so "&foo;" would come out as "&foo;&".
                                continue;
                            }
                        }
                    }
                }

                // ch here is a plain char, a decoded reference, or a literal '&' that has no ';'
                // after it.
                output.Write(ch);
            }
        }
    }
}
