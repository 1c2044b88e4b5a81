// Stand-in for the SmartFox 2X client (Sfs2X): JSON reading and writing of SFSObject/SFSArray values.
//
// Two JSON forms:
// - plain (ToJson): values as plain JSON, as the game reads them back into a Hashtable; the
//   types are lost. NewFromJsonData of plain JSON types the values after their JSON form: a
//   whole number is int (long when it does not fit), another number double, text string,
//   true/false bool, an object SFSObject, an array SFSArray.
// - typed (SFSObject.ToTypedJson, and the wire between SmartFox and the stand-in game server):
//   each value is {"t": TYPE, "v": VALUE}, TYPE one of null, bool, byte, short, int, long, float,
//   double, string, bytes (base64 text), short[], int[], long[], float[], double[], string[],
//   object (VALUE an object of typed values), array (VALUE an array of typed values). A round
//   trip keeps every type.
// The reader takes both forms, also mixed: an object with exactly the two keys "t" (one of the
// TYPE names) and "v" is a typed value, any other value is typed after its JSON form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    internal static class SFSJson
    {
        private static readonly Dictionary<SFSDataType, string> names = new Dictionary<SFSDataType, string>()
        {
            { SFSDataType.NULL, "null" },
            { SFSDataType.BOOL, "bool" },
            { SFSDataType.BYTE, "byte" },
            { SFSDataType.SHORT, "short" },
            { SFSDataType.INT, "int" },
            { SFSDataType.LONG, "long" },
            { SFSDataType.FLOAT, "float" },
            { SFSDataType.DOUBLE, "double" },
            { SFSDataType.UTF_STRING, "string" },
            { SFSDataType.BYTE_ARRAY, "bytes" },
            { SFSDataType.SHORT_ARRAY, "short[]" },
            { SFSDataType.INT_ARRAY, "int[]" },
            { SFSDataType.LONG_ARRAY, "long[]" },
            { SFSDataType.FLOAT_ARRAY, "float[]" },
            { SFSDataType.DOUBLE_ARRAY, "double[]" },
            { SFSDataType.UTF_STRING_ARRAY, "string[]" },
            { SFSDataType.SFS_OBJECT, "object" },
            { SFSDataType.SFS_ARRAY, "array" },
        };

        private static readonly Dictionary<string, SFSDataType> types = Invert(names);

        private static Dictionary<string, SFSDataType> Invert(Dictionary<SFSDataType, string> map)
        {
            Dictionary<string, SFSDataType> result = new Dictionary<string, SFSDataType>();
            foreach (KeyValuePair<SFSDataType, string> pair in map)
                result[pair.Value] = pair.Key;
            return result;
        }

        // ### Reading

        public static SFSObject ParseObject(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new FormatException("SFSObject JSON must be an object");
                return ReadObject(doc.RootElement);
            }
        }

        public static SFSObject ReadObject(JsonElement element)
        {
            SFSObject obj = new SFSObject();
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty property in element.EnumerateObject())
                    obj.PutWrapper(property.Name, ReadValue(property.Value));
            }
            return obj;
        }

        public static SFSArray ReadArray(JsonElement element)
        {
            SFSArray array = new SFSArray();
            if (element.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in element.EnumerateArray())
                    array.AddWrapper(ReadValue(item));
            }
            return array;
        }

        public static SFSDataWrapper ReadValue(JsonElement element)
        {
            SFSDataType type;
            JsonElement value;
            if (IsTyped(element, out type, out value))
                return ReadTyped(type, value);

            switch (element.ValueKind)
            {
            case JsonValueKind.True:
            case JsonValueKind.False:
                return new SFSDataWrapper(SFSDataType.BOOL, element.GetBoolean());
            case JsonValueKind.Number:
                int i;
                long l;
                if (element.TryGetInt32(out i))
                    return new SFSDataWrapper(SFSDataType.INT, i);
                if (element.TryGetInt64(out l))
                    return new SFSDataWrapper(SFSDataType.LONG, l);
                return new SFSDataWrapper(SFSDataType.DOUBLE, element.GetDouble());
            case JsonValueKind.String:
                return new SFSDataWrapper(SFSDataType.UTF_STRING, element.GetString());
            case JsonValueKind.Object:
                return new SFSDataWrapper(SFSDataType.SFS_OBJECT, ReadObject(element));
            case JsonValueKind.Array:
                return new SFSDataWrapper(SFSDataType.SFS_ARRAY, ReadArray(element));
            default:
                return new SFSDataWrapper(SFSDataType.NULL, null);
            }
        }

        private static bool IsTyped(JsonElement element, out SFSDataType type, out JsonElement value)
        {
            type = SFSDataType.NULL;
            value = default(JsonElement);
            if (element.ValueKind != JsonValueKind.Object)
                return false;
            int count = 0;
            bool hasType = false;
            bool hasValue = false;
            foreach (JsonProperty property in element.EnumerateObject())
            {
                count++;
                if (property.Name == "t" && property.Value.ValueKind == JsonValueKind.String && types.TryGetValue(property.Value.GetString(), out type))
                    hasType = true;
                else if (property.Name == "v")
                {
                    hasValue = true;
                    value = property.Value;
                }
            }
            return count == 2 && hasType && hasValue;
        }

        private static SFSDataWrapper ReadTyped(SFSDataType type, JsonElement v)
        {
            if (v.ValueKind == JsonValueKind.Null || type == SFSDataType.NULL)
                return new SFSDataWrapper(SFSDataType.NULL, null);
            switch (type)
            {
            case SFSDataType.BOOL: return new SFSDataWrapper(type, v.GetBoolean());
            case SFSDataType.BYTE: return new SFSDataWrapper(type, (byte)v.GetInt32());
            case SFSDataType.SHORT: return new SFSDataWrapper(type, v.GetInt16());
            case SFSDataType.INT: return new SFSDataWrapper(type, v.GetInt32());
            case SFSDataType.LONG: return new SFSDataWrapper(type, v.GetInt64());
            case SFSDataType.FLOAT: return new SFSDataWrapper(type, v.GetSingle());
            case SFSDataType.DOUBLE: return new SFSDataWrapper(type, v.GetDouble());
            case SFSDataType.UTF_STRING: return new SFSDataWrapper(type, v.GetString());
            case SFSDataType.BYTE_ARRAY: return new SFSDataWrapper(type, new ByteArray(Convert.FromBase64String(v.GetString())));
            case SFSDataType.SHORT_ARRAY: return new SFSDataWrapper(type, ReadList(v, e => e.GetInt16()));
            case SFSDataType.INT_ARRAY: return new SFSDataWrapper(type, ReadList(v, e => e.GetInt32()));
            case SFSDataType.LONG_ARRAY: return new SFSDataWrapper(type, ReadList(v, e => e.GetInt64()));
            case SFSDataType.FLOAT_ARRAY: return new SFSDataWrapper(type, ReadList(v, e => e.GetSingle()));
            case SFSDataType.DOUBLE_ARRAY: return new SFSDataWrapper(type, ReadList(v, e => e.GetDouble()));
            case SFSDataType.UTF_STRING_ARRAY: return new SFSDataWrapper(type, ReadList(v, e => e.GetString()));
            case SFSDataType.SFS_OBJECT: return new SFSDataWrapper(type, ReadObject(v));
            case SFSDataType.SFS_ARRAY: return new SFSDataWrapper(type, ReadArray(v));
            }
            return new SFSDataWrapper(SFSDataType.NULL, null);
        }

        private static T[] ReadList<T>(JsonElement v, Func<JsonElement, T> read)
        {
            List<T> list = new List<T>();
            foreach (JsonElement item in v.EnumerateArray())
                list.Add(read(item));
            return list.ToArray();
        }

        // ### Writing

        public static string ToJson(SFSDataWrapper value, bool typed)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    if (typed && value.Type == SFSDataType.SFS_OBJECT)
                        WriteTypedMembers(writer, (SFSObject)value.Data);
                    else
                        Write(writer, value, typed);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static void Write(Utf8JsonWriter writer, SFSDataWrapper value, bool typed)
        {
            if (typed)
            {
                writer.WriteStartObject();
                writer.WriteString("t", names[value.Data == null ? SFSDataType.NULL : value.Type]);
                writer.WritePropertyName("v");
            }
            WriteData(writer, value, typed);
            if (typed)
                writer.WriteEndObject();
        }

        /// <summary>An SFSObject's typed members, {key: {"t":..,"v":..}, ...}.</summary>
        public static void WriteTypedMembers(Utf8JsonWriter writer, SFSObject obj)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, SFSDataWrapper> pair in obj.Entries)
            {
                writer.WritePropertyName(pair.Key);
                Write(writer, pair.Value, true);
            }
            writer.WriteEndObject();
        }

        private static void WriteData(Utf8JsonWriter writer, SFSDataWrapper value, bool typed)
        {
            object data = value.Data;
            if (data == null)
            {
                writer.WriteNullValue();
                return;
            }
            switch (value.Type)
            {
            case SFSDataType.BOOL: writer.WriteBooleanValue((bool)data); break;
            case SFSDataType.BYTE: writer.WriteNumberValue((byte)data); break;
            case SFSDataType.SHORT: writer.WriteNumberValue((short)data); break;
            case SFSDataType.INT: writer.WriteNumberValue((int)data); break;
            case SFSDataType.LONG: writer.WriteNumberValue((long)data); break;
            case SFSDataType.FLOAT: writer.WriteNumberValue((float)data); break;
            case SFSDataType.DOUBLE: writer.WriteNumberValue((double)data); break;
            case SFSDataType.UTF_STRING: writer.WriteStringValue((string)data); break;
            case SFSDataType.BYTE_ARRAY: writer.WriteStringValue(Convert.ToBase64String(((ByteArray)data).Bytes)); break;
            case SFSDataType.SHORT_ARRAY: WriteList(writer, (short[])data, (w, x) => w.WriteNumberValue(x)); break;
            case SFSDataType.INT_ARRAY: WriteList(writer, (int[])data, (w, x) => w.WriteNumberValue(x)); break;
            case SFSDataType.LONG_ARRAY: WriteList(writer, (long[])data, (w, x) => w.WriteNumberValue(x)); break;
            case SFSDataType.FLOAT_ARRAY: WriteList(writer, (float[])data, (w, x) => w.WriteNumberValue(x)); break;
            case SFSDataType.DOUBLE_ARRAY: WriteList(writer, (double[])data, (w, x) => w.WriteNumberValue(x)); break;
            case SFSDataType.UTF_STRING_ARRAY: WriteList(writer, (string[])data, (w, x) => w.WriteStringValue(x)); break;
            case SFSDataType.SFS_OBJECT:
                if (typed)
                {
                    WriteTypedMembers(writer, (SFSObject)data);
                }
                else
                {
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, SFSDataWrapper> pair in ((SFSObject)data).Entries)
                    {
                        writer.WritePropertyName(pair.Key);
                        Write(writer, pair.Value, false);
                    }
                    writer.WriteEndObject();
                }
                break;
            case SFSDataType.SFS_ARRAY:
                writer.WriteStartArray();
                foreach (SFSDataWrapper item in ((SFSArray)data).Items)
                    Write(writer, item, typed);
                writer.WriteEndArray();
                break;
            }
        }

        private static void WriteList<T>(Utf8JsonWriter writer, T[] list, Action<Utf8JsonWriter, T> write)
        {
            writer.WriteStartArray();
            foreach (T item in list)
                write(writer, item);
            writer.WriteEndArray();
        }

        // ### Dump

        public static void Dump(StringBuilder sb, SFSDataWrapper value, bool format, int depth)
        {
            object data = value.Data;
            switch (value.Type)
            {
            case SFSDataType.SFS_OBJECT:
                DumpObject(sb, (SFSObject)data, format, depth + 1);
                break;
            case SFSDataType.SFS_ARRAY:
                DumpArray(sb, (SFSArray)data, format, depth + 1);
                break;
            case SFSDataType.BYTE_ARRAY:
                sb.Append("[").Append(((ByteArray)data).Length).Append(" bytes]");
                break;
            default:
                if (data is Array)
                {
                    List<string> parts = new List<string>();
                    foreach (object item in (Array)data)
                        parts.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
                    sb.Append("[").Append(string.Join(", ", parts.ToArray())).Append("]");
                }
                else
                {
                    sb.Append(data == null ? "null" : Convert.ToString(data, CultureInfo.InvariantCulture));
                }
                break;
            }
        }

        public static void DumpObject(StringBuilder sb, SFSObject obj, bool format, int depth)
        {
            sb.Append("{");
            bool first = true;
            foreach (KeyValuePair<string, SFSDataWrapper> pair in obj.Entries)
            {
                Separate(sb, format, depth, ref first);
                sb.Append("(").Append(names[pair.Value.Type]).Append(") ").Append(pair.Key).Append(": ");
                Dump(sb, pair.Value, format, depth);
            }
            Close(sb, format, depth, first, "}");
        }

        public static void DumpArray(StringBuilder sb, SFSArray array, bool format, int depth)
        {
            sb.Append("[");
            bool first = true;
            foreach (SFSDataWrapper item in array.Items)
            {
                Separate(sb, format, depth, ref first);
                sb.Append("(").Append(names[item.Type]).Append(") ");
                Dump(sb, item, format, depth);
            }
            Close(sb, format, depth, first, "]");
        }

        private static void Separate(StringBuilder sb, bool format, int depth, ref bool first)
        {
            if (!first && !format)
                sb.Append(",");
            if (format)
                sb.Append("\n").Append(new string('\t', depth + 1));
            else
                sb.Append(" ");
            first = false;
        }

        private static void Close(StringBuilder sb, bool format, int depth, bool empty, string end)
        {
            if (!empty)
            {
                if (format)
                    sb.Append("\n").Append(new string('\t', depth));
                else
                    sb.Append(" ");
            }
            sb.Append(end);
        }
    }
}
