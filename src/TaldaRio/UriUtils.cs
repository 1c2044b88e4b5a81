using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Utility class for Uris.
    /// </summary>
    public static class UriUtils
    {
        /// <summary>
        /// Tries to parse an Uri from the given string.
        /// </summary>
        public static Uri TryParseUri(string uri)
        {
            // Null or empty gives null quietly; a relative or malformed string logs a warning and
            // also gives null.
            if (string.IsNullOrEmpty(uri)) return null;

            try
            {
                return new Uri(uri);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }

            return null;
        }

        /// <summary>
        /// Tries to parse query arguments of an uri. If some of the arguments don't come in pairs, them won't be
        /// included into the result.
        /// </summary>
        public static Dictionary<string, string> TryParseQueryArgs(Uri uri, bool unescape = true)
        {
            var result = new Dictionary<string, string>();
            var query = uri.Query;
            // Uri.Query is empty when there is no query part, which yields an empty dictionary.
            // The uri must not be null.
            if (!query.StartsWith("?"))
            {
                return result;
            }
            query = query.Substring(1);
            // Empty pieces, such as the gap in "a=1&&b=2", are dropped.
            foreach (var keyValueStr in query.Split(new [] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = keyValueStr.Split(new [] { '=' });
                // "flag" and "a=1=2" do not split into exactly two parts, so they are skipped. A
                // repeated key keeps its last value.
                if (pair.Length == 2)
                {
                    if (unescape)
                    {
                        result[UnescapeUriString(pair[0])] = UnescapeUriString(pair[1]);
                    }
                    else
                    {
                        result[pair[0]] = pair[1];
                    }
                }
                else
                {
                    Debug.Log("UriUtils.TryParseQueryArgs: not a key-value pair: " + keyValueStr);
                }
            }
            return result;
        }

        /// <summary>
        /// Unescapes the uri string. Seems like unity uses .Net 2.0 player, and plusses in URIs are not unescaped
        /// automatically by .Net's uri class. This piece of code is copied from mono source code. It unescapes '+' and
        /// '%' and returns unescaped string. Also see:
        /// http://stackoverflow.com/questions/879157/is-there-a-built-in-way-to-unescape-a-uri-query-string-that-uses-as-space
        /// </summary>
        public static string UnescapeUriString(string str)
        {
            // '+' becomes a space before percent-decoding, so "hello+world%21" gives "hello
            // world!".
            return Uri.UnescapeDataString(string.Join(" ", str.Split('+')));
        }
    }
}
