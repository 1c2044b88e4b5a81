// Stand-in for the SmartFox 2X client (Sfs2X): the value types an SFSObject/SFSArray holds, and the
// typed value (SFSDataWrapper) kept for each key or index.
using System;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public enum SFSDataType
    {
        NULL,
        BOOL,
        BYTE,
        SHORT,
        INT,
        LONG,
        FLOAT,
        DOUBLE,
        UTF_STRING,
        BYTE_ARRAY,
        SHORT_ARRAY,
        INT_ARRAY,
        LONG_ARRAY,
        FLOAT_ARRAY,
        DOUBLE_ARRAY,
        UTF_STRING_ARRAY,
        SFS_OBJECT,
        SFS_ARRAY
    }

    public class SFSDataWrapper
    {
        public SFSDataWrapper(SFSDataType type, object data)
        {
            Type = type;
            Data = data;
        }

        public SFSDataType Type { get; private set; }

        public object Data { get; private set; }

        /// <summary>
        /// The value as type T when it was stored as the expected type; the default of T when it
        /// is null; InvalidCastException otherwise.
        /// </summary>
        internal T Get<T>(SFSDataType expected, string where)
        {
            if (Type == SFSDataType.NULL || Data == null)
                return default(T);
            if (Type != expected)
                throw new InvalidCastException(string.Format("SFS value {0} is {1}, not {2}", where, Type, expected));
            return (T)Data;
        }

        /// <summary>The wrapper for a value, typed after its .NET type (null gives NULL).</summary>
        internal static SFSDataWrapper FromObject(object value)
        {
            if (value == null) return new SFSDataWrapper(SFSDataType.NULL, null);
            if (value is bool) return new SFSDataWrapper(SFSDataType.BOOL, value);
            if (value is byte) return new SFSDataWrapper(SFSDataType.BYTE, value);
            if (value is short) return new SFSDataWrapper(SFSDataType.SHORT, value);
            if (value is int) return new SFSDataWrapper(SFSDataType.INT, value);
            if (value is long) return new SFSDataWrapper(SFSDataType.LONG, value);
            if (value is float) return new SFSDataWrapper(SFSDataType.FLOAT, value);
            if (value is double) return new SFSDataWrapper(SFSDataType.DOUBLE, value);
            if (value is string) return new SFSDataWrapper(SFSDataType.UTF_STRING, value);
            if (value is ByteArray) return new SFSDataWrapper(SFSDataType.BYTE_ARRAY, value);
            if (value is short[]) return new SFSDataWrapper(SFSDataType.SHORT_ARRAY, value);
            if (value is int[]) return new SFSDataWrapper(SFSDataType.INT_ARRAY, value);
            if (value is long[]) return new SFSDataWrapper(SFSDataType.LONG_ARRAY, value);
            if (value is float[]) return new SFSDataWrapper(SFSDataType.FLOAT_ARRAY, value);
            if (value is double[]) return new SFSDataWrapper(SFSDataType.DOUBLE_ARRAY, value);
            if (value is string[]) return new SFSDataWrapper(SFSDataType.UTF_STRING_ARRAY, value);
            if (value is ISFSObject) return new SFSDataWrapper(SFSDataType.SFS_OBJECT, value);
            if (value is ISFSArray) return new SFSDataWrapper(SFSDataType.SFS_ARRAY, value);
            throw new ArgumentException("SFS can not hold a value of type " + value.GetType());
        }
    }
}
