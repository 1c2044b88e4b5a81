// Stand-in for XUPorterJSON's MiniJSON (MiniJSON, MiniJsonExtensions): JSON text to Hashtable/ArrayList (numbers as double)
// and back. Parsing goes through System.Text.Json; text that does not parse gives null, as the library does.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace XUPorterJSON
{
    public class MiniJSON
    {
        public static object jsonDecode(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return FromElement(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string jsonEncode(object json)
        {
            StringBuilder builder = new StringBuilder();
            return Encode(json, builder) ? builder.ToString() : null;
        }

        private static object FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        table[property.Name] = FromElement(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    ArrayList list = new ArrayList();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(FromElement(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static bool Encode(object value, StringBuilder builder)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string || value is char)
            {
                EncodeString(value.ToString(), builder);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                IDictionary dictionary = (IDictionary)value;
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    EncodeString(entry.Key.ToString(), builder);
                    builder.Append(':');
                    if (!Encode(entry.Value, builder))
                    {
                        return false;
                    }
                    first = false;
                }
                builder.Append('}');
            }
            else if (value is IList)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IList)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    if (!Encode(item, builder))
                    {
                        return false;
                    }
                    first = false;
                }
                builder.Append(']');
            }
            else if (value is int || value is long || value is short || value is byte || value is sbyte
                     || value is uint || value is ulong || value is ushort || value is decimal)
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is float || value is double)
            {
                builder.Append(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                EncodeString(value.ToString(), builder);
            }
            return true;
        }

        private static void EncodeString(string text, StringBuilder builder)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ' || c > '~')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }

    public static class MiniJsonExtensions
    {
        public static string toJson(this Hashtable obj)
        {
            return MiniJSON.jsonEncode(obj);
        }

        public static string toJson(this ArrayList obj)
        {
            return MiniJSON.jsonEncode(obj);
        }

        public static ArrayList arrayListFromJson(this string json)
        {
            return MiniJSON.jsonDecode(json) as ArrayList;
        }

        public static Hashtable hashtableFromJson(this string json)
        {
            return MiniJSON.jsonDecode(json) as Hashtable;
        }
    }
}
