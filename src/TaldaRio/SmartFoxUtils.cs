/*
 * Reads typed values from SmartFox ISFSObject entries by key and ISFSArray entries by index,
 * turning an exception thrown by a getter into a logged Unity warning plus a false result or a
 * default. TryGet wraps one getter call. Each TryGetX method chains several such calls, so a
 * number stored under a neighbouring width or type is still accepted. Each GetX overload wraps a
 * TryGetX and substitutes the caller's default on failure. The string, byte-array,
 * primitive-array, object and array getters skip the TryGetX layer and hand their default to
 * TryGet by reference. Object lookups check for null and ContainsKey first; array lookups check
 * only for null.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using System;
using UnityEngine;

namespace TaldaRio
{
    public static class SmartFoxUtils
    {
        /// <summary>
        /// Calls f with key and writes res only if f returns normally. If f throws any exception,
        /// it is swallowed, a Unity warning naming T and the key is logged, res keeps its previous
        /// value and false is returned. The fallback chains below go through this, so a chain that
        /// succeeds on its second or third getter still logs one warning for each earlier getter
        /// that threw.
        /// </summary>
        public static bool TryGet<K, T>(K key, Func<K, T> f, ref T res)
        {
            try
            {
                res = f(key);
                return true;
            }
            catch
            {
                var error = string.Format("Error getting {0} value: {1}", typeof(T).Name, key);
                Debug.LogWarning(error);
                return false;
            }
        }
        /// <summary>
        /// Returns false without touching res when obj is null or lacks the key. Otherwise it tries
        /// GetLong, then GetInt, then GetByte. The int and byte results widen to long without loss,
        /// so a stored byte 200 gives res = 200.
        /// </summary>
        public static bool TryGetLong(ISFSObject obj, string key, ref long res)
        {
            if(obj == null || !obj.ContainsKey(key))
                return false;
            var @bool = new byte();
            var @int = new int();
            var @long = new long();
            if(TryGet<string, long>(key, obj.GetLong, ref @long))
                res = @long;
            else if(TryGet<string, int>(key, obj.GetInt, ref @int))
                res = @int;
            else if(TryGet<string, byte>(key, obj.GetByte, ref @bool))
                res = @bool;
            else
                return false;
            return true;
        }
        /// <summary>
        /// Uses the same guard as TryGetLong, but tries int first, then byte, then long.
        /// </summary>
        public static bool TryGetInt(ISFSObject obj, string key, ref int res)
        {
            if(obj == null || !obj.ContainsKey(key))
                return false;
            var @bool = new byte();
            var @int = new int();
            var @long = new long();
            // The long fallback goes through Convert.ToInt32, which throws OverflowException for a
            // value outside the int range, such as 3000000000. That throw happens outside TryGet,
            // so it reaches the caller instead of producing false.
            if(TryGet<string, int>(key, obj.GetInt, ref @int))
                res = @int;
            else if(TryGet<string, byte>(key, obj.GetByte, ref @bool))
                res = @bool;
            else if(TryGet<string, long>(key, obj.GetLong, ref @long))
                res = Convert.ToInt32(@long);
            else
                return false;
            return true;
        }
        /// <summary>
        /// Accepts only a value GetShort can read; there is no fallback to another width, so
        /// anything else gives false.
        /// </summary>
        public static bool TryGetShort(ISFSObject obj, string key, ref short res)
        {
            if(obj == null || !obj.ContainsKey(key))
                return false;
            var @short = new short();
            if(TryGet<string, short>(key, obj.GetShort, ref @short))
                res = @short;
            else
                return false;
            return true;
        }
        /// <summary>
        /// Tries byte, then long, then int. The last two convert with Convert.ToByte, which throws
        /// OverflowException for anything outside 0 to 255, such as -1 or 256, and that exception
        /// is not caught by TryGet.
        /// </summary>
        public static bool TryGetByte(ISFSObject obj, string key, ref byte res)
        {
            if(obj == null || !obj.ContainsKey(key))
                return false;
            var @bool = new byte();
            var @int = new int();
            var @long = new long();
            if(TryGet<string, byte>(key, obj.GetByte, ref @bool))
                res = @bool;
            else if(TryGet<string, long>(key, obj.GetLong, ref @long))
                res = Convert.ToByte(@long);
            else if(TryGet<string, int>(key, obj.GetInt, ref @int))
                res = Convert.ToByte(@int);
            else
                return false;
            return true;
        }
        /// <summary>
        /// Tries GetBool first. If that throws, the value is read through TryGetInt, so any
        /// readable int, byte or long counts and nonzero maps to true: a stored 2 gives true and 0
        /// gives false. The ContainsKey check inside TryGetInt repeats the one here.
        /// </summary>
        public static bool TryGetBoolean(ISFSObject obj, string key, ref bool res)
        {
            if(obj == null || !obj.ContainsKey(key))
                return false;
            var @bool = false;
            var @int = new int();
            if(TryGet<string, bool>(key, obj.GetBool, ref @bool))
                res = @bool;
            else if(TryGetInt(obj, key, ref @int))
                res = @int != 0;
            else
                return false;
            return true;
        }      
        /// <summary>
        /// Tries double first; a float fallback widens to double without changing its value.
        /// </summary>
        public static bool TryGetDouble(ISFSObject obj, string key, ref double res)
        {
            if(obj == null || !obj.ContainsKey(key))
                return false;
            var @float = new float();
            var @double = new double();
            if(TryGet<string, double>(key, obj.GetDouble, ref @double))
                res = @double;
            else if(TryGet<string, float>(key, obj.GetFloat, ref @float))
                res = @float;
            else
                return false;
            return true;
        }
        /// <summary>
        /// Tries float first. A double fallback is narrowed with Convert.ToSingle, so precision
        /// beyond float is lost; a stored double 0.1 comes back as the nearest float.
        /// </summary>
        public static bool TryGetFloat(ISFSObject obj, string key, ref float res)
        {
            if(obj == null || !obj.ContainsKey(key))
                return false;
            var @float = new float();
            var @double = new double();
            if(TryGet<string, float>(key, obj.GetFloat, ref @float))
                res = @float;
            else if(TryGet<string, double>(key, obj.GetDouble, ref @double))
                res = Convert.ToSingle(@double);
            else
                return false;
            return true;
        }
        /// <summary>
        /// Returns the read bool, or defaultValue when the object is null, the key is absent or no
        /// getter succeeds. The initial value of res is never returned on failure.
        /// </summary>
        public static bool GetBool(ISFSObject obj, string key, bool defaultValue)
        {
            var res = new bool();
            return TryGetBoolean(obj, key, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Passing null as defaultValue lets a caller tell an absent or unreadable entry apart from
        /// a stored false. A literal null argument selects this overload because null cannot
        /// convert to bool.
        /// </summary>
        public static bool? GetBool(ISFSObject obj, string key, bool? defaultValue)
        {
            var res = new bool();
            return TryGetBoolean(obj, key, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Array counterpart of the object version. Only a null array is rejected up front; the
        /// index is not range-checked here. Any exception the getter throws for that index is
        /// caught in TryGet and ends as false after a warning. The other ISFSArray overloads below
        /// handle the index the same way.
        /// </summary>
        public static bool TryGetBoolean(ISFSArray arr, int index, ref bool res)
        {
            if(arr == null)
                return false;
            var @bool = false;
            var @int = new int();
            if(TryGet<int, bool>(index, arr.GetBool, ref @bool))
                res = @bool;
            else if(TryGetInt(arr, index, ref @int))
                res = @int != 0;
            else
                return false;
            return true;
        }
        public static bool GetBool(ISFSArray arr, int index, bool defaultValue)
        {
            var res = new bool();
            return TryGetBoolean(arr, index, ref res) ? res : defaultValue;
        }
        public static bool? GetBool(ISFSArray arr, int index, bool? defaultValue)
        {
            var res = new bool();
            return TryGetBoolean(arr, index, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Returns defaultValue whenever TryGetByte returns false. An OverflowException from
        /// TryGetByte's conversions still propagates out of this method.
        /// </summary>
        public static byte GetByte(ISFSObject obj, string key, byte defaultValue)
        {
            var res = new byte();
            return TryGetByte(obj, key, ref res) ? res : defaultValue;
        }
        public static byte? GetByte(ISFSObject obj, string key, byte? defaultValue)
        {
            var res = new byte();
            return TryGetByte(obj, key, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Mirrors the object TryGetByte: byte, then long, then int. Converted values outside 0 to
        /// 255 throw the same uncaught OverflowException.
        /// </summary>
        public static bool TryGetByte(ISFSArray arr, int index, ref byte res)
        {
            if(arr == null)
                return false;
            var @bool = new byte();
            var @int = new int();
            var @long = new long();
            if(TryGet<int, byte>(index, arr.GetByte, ref @bool))
                res = @bool;
            else if(TryGet<int, long>(index, arr.GetLong, ref @long))
                res = Convert.ToByte(@long);
            else if(TryGet<int, int>(index, arr.GetInt, ref @int))
                res = Convert.ToByte(@int);
            else
                return false;
            return true;
        }
        public static byte GetByte(ISFSArray arr, int index, byte defaultValue)
        {
            var res = new byte();
            return TryGetByte(arr, index, ref res) ? res : defaultValue;
        }
        public static byte? GetByte(ISFSArray arr, int index, byte? defaultValue)
        {
            var res = new byte();
            return TryGetByte(arr, index, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Wraps TryGetInt; a stored long outside the int range throws instead of yielding
        /// defaultValue.
        /// </summary>
        public static int GetInt(ISFSObject obj, string key, int defaultValue)
        {
            var res = new int();
            return TryGetInt(obj, key, ref res) ? res : defaultValue;
        }
        public static int? GetInt(ISFSObject obj, string key, int? defaultValue)
        {
            var res = new int();
            return TryGetInt(obj, key, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Mirrors the object TryGetInt order: int, then byte, then long via Convert.ToInt32.
        /// </summary>
        public static bool TryGetInt(ISFSArray arr, int index, ref int res)
        {
            if(arr == null)
                return false;
            var @bool = new byte();
            var @int = new int();
            var @long = new long();
            if(TryGet<int, int>(index, arr.GetInt, ref @int))
                res = @int;
            else if(TryGet<int, byte>(index, arr.GetByte, ref @bool))
                res = @bool;
            else if(TryGet<int, long>(index, arr.GetLong, ref @long))
                res = Convert.ToInt32(@long);
            else
                return false;
            return true;
        }
        public static int GetInt(ISFSArray arr, int index, int defaultValue)
        {
            var res = new int();
            return TryGetInt(arr, index, ref res) ? res : defaultValue;
        }
        public static int? GetInt(ISFSArray arr, int index, int? defaultValue)
        {
            var res = new int();
            return TryGetInt(arr, index, ref res) ? res : defaultValue;
        }
        public static short GetShort(ISFSObject obj, string key, short defaultValue)
        {
            var res = new short();
            return TryGetShort(obj, key, ref res) ? res : defaultValue;
        }
        public static short? GetShort(ISFSObject obj, string key, short? defaultValue)
        {
            var res = new short();
            return TryGetShort(obj, key, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Like the object version, only GetShort is attempted.
        /// </summary>
        public static bool TryGetShort(ISFSArray arr, int index, ref short res)
        {
            if(arr == null)
                return false;
            var @short = new short();
            if(TryGet<int, short>(index, arr.GetShort, ref @short))
                res = @short;
            else
                return false;
            return true;
        }
        public static short GetShort(ISFSArray arr, int index, short defaultValue)
        {
            var res = new short();
            return TryGetShort(arr, index, ref res) ? res : defaultValue;
        }
        public static short? GetShort(ISFSArray arr, int index, short? defaultValue)
        {
            var res = new short();
            return TryGetShort(arr, index, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Wraps TryGetLong, which cannot overflow because each of its fallbacks widens to long.
        /// </summary>
        public static long GetLong(ISFSObject obj, string key, long defaultValue)
        {
            var res = new long();
            return TryGetLong(obj, key, ref res) ? res : defaultValue;
        }
        public static long? GetLong(ISFSObject obj, string key, long? defaultValue)
        {
            var res = new long();
            return TryGetLong(obj, key, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Uses the same long, int, byte order as the object version; all three widen without loss.
        /// </summary>
        public static bool TryGetLong(ISFSArray arr, int index, ref long res)
        {
            if(arr == null)
                return false;
            var @bool = new byte();
            var @int = new int();
            var @long = new long();
            if(TryGet<int, long>(index, arr.GetLong, ref @long))
                res = @long;
            else if(TryGet<int, int>(index, arr.GetInt, ref @int))
                res = @int;
            else if(TryGet<int, byte>(index, arr.GetByte, ref @bool))
                res = @bool;
            else
                return false;
            return true;
        }
        public static long GetLong(ISFSArray arr, int index, long defaultValue)
        {
            var res = new long();
            return TryGetLong(arr, index, ref res) ? res : defaultValue;
        }
        public static long? GetLong(ISFSArray arr, int index, long? defaultValue)
        {
            var res = new long();
            return TryGetLong(arr, index, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Wraps TryGetFloat, so a value stored as double may come back with reduced precision.
        /// </summary>
        public static float GetFloat(ISFSObject obj, string key, float defaultValue)
        {
            var res = new float();
            return TryGetFloat(obj, key, ref res) ? res : defaultValue;
        }
        public static float? GetFloat(ISFSObject obj, string key, float? defaultValue)
        {
            var res = new float();
            return TryGetFloat(obj, key, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Mirrors the object TryGetFloat: float first, then a double narrowed with
        /// Convert.ToSingle.
        /// </summary>
        public static bool TryGetFloat(ISFSArray arr, int index, ref float res)
        {
            if(arr == null)
                return false;
            var @float = new float();
            var @double = new double();
            if(TryGet<int, float>(index, arr.GetFloat, ref @float))
                res = @float;
            else if(TryGet<int, double>(index, arr.GetDouble, ref @double))
                res = Convert.ToSingle(@double);
            else
                return false;
            return true;
        }
        public static float GetFloat(ISFSArray arr, int index, float defaultValue)
        {
            var res = new float();
            return TryGetFloat(arr, index, ref res) ? res : defaultValue;
        }
        public static float? GetFloat(ISFSArray arr, int index, float? defaultValue)
        {
            var res = new float();
            return TryGetFloat(arr, index, ref res) ? res : defaultValue;
        }
        public static double GetDouble(ISFSObject obj, string key, double defaultValue)
        {
            var res = new double();
            return TryGetDouble(obj, key, ref res) ? res : defaultValue;
        }
        public static double? GetDouble(ISFSObject obj, string key, double? defaultValue)
        {
            var res = new double();
            return TryGetDouble(obj, key, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// Mirrors the object TryGetDouble: double first, then a float widened to double.
        /// </summary>
        public static bool TryGetDouble(ISFSArray arr, int index, ref double res)
        {
            if(arr == null)
                return false;
            var @float = new float();
            var @double = new double();
            if(TryGet<int, double>(index, arr.GetDouble, ref @double))
                res = @double;
            else if(TryGet<int, float>(index, arr.GetFloat, ref @float))
                res = @float;
            else
                return false;
            return true;
        }
        public static double GetDouble(ISFSArray arr, int index, double defaultValue)
        {
            var res = new double();
            return TryGetDouble(arr, index, ref res) ? res : defaultValue;
        }
        public static double? GetDouble(ISFSArray arr, int index, double? defaultValue)
        {
            var res = new double();
            return TryGetDouble(arr, index, ref res) ? res : defaultValue;
        }
        /// <summary>
        /// The default is passed to TryGet by reference and doubles as the result. A successful
        /// read overwrites it with whatever GetUtfString returns, while a throw leaves it as given.
        /// The getters from here to the end of the class follow this pattern, with no TryGetX layer
        /// and no type fallback.
        /// </summary>
        public static string GetString(ISFSObject obj, string key, string defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, string>(key, obj.GetUtfString, ref defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// Only a null array short-circuits to the default; the index is handed to the getter
        /// unchecked.
        /// </summary>
        public static string GetString(ISFSArray arr, int index, string defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, string>(index, arr.GetUtfString, ref defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// Uses the same overwrite-on-success pattern for a ByteArray; no other type is tried.
        /// </summary>
        public static ByteArray GetByteArray(ISFSObject obj, string key, ByteArray defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, ByteArray>(key, obj.GetByteArray, ref defaultValue);
            return defaultValue;
        }
        public static ByteArray GetByteArray(ISFSArray arr, int index, ByteArray defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, ByteArray>(index, arr.GetByteArray, ref defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// Reads an int[] only through GetIntArray. Unlike TryGetInt, it does not fall back to
        /// arrays of other element widths.
        /// </summary>
        public static int[] GetIntArray(ISFSObject obj, string key, int[] defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, int[]>(key, obj.GetIntArray, ref defaultValue);
            return defaultValue;
        }
        public static int[] GetIntArray(ISFSArray arr, int index, int[] defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, int[]>(index, arr.GetIntArray, ref defaultValue);
            return defaultValue;
        }
        public static short[] GetShortArray(ISFSObject obj, string key, short[] defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, short[]>(key, obj.GetShortArray, ref defaultValue);
            return defaultValue;
        }
        public static long[] GetLongArray(ISFSObject obj, string key, long[] defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, long[]>(key, obj.GetLongArray, ref defaultValue);
            return defaultValue;
        }
        public static long[] GetLongArray(ISFSArray arr, int index, long[] defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, long[]>(index, arr.GetLongArray, ref defaultValue);
            return defaultValue;
        }
        public static float[] GetFloatArray(ISFSObject obj, string key, float[] defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, float[]>(key, obj.GetFloatArray, ref defaultValue);
            return defaultValue;
        }
        public static float[] GetFloatArray(ISFSArray arr, int index, float[] defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, float[]>(index, arr.GetFloatArray, ref defaultValue);
            return defaultValue;
        }
        public static double[] GetDoubleArray(ISFSObject obj, string key, double[] defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, double[]>(key, obj.GetDoubleArray, ref defaultValue);
            return defaultValue;
        }
        public static double[] GetDoubleArray(ISFSArray arr, int index, double[] defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, double[]>(index, arr.GetDoubleArray, ref defaultValue);
            return defaultValue;
        }
        public static string[] GetStringArray(ISFSObject obj, string key, string[] defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, string[]>(key, obj.GetUtfStringArray, ref defaultValue);
            return defaultValue;
        }
        public static string[] GetStringArray(ISFSArray arr, int index, string[] defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, string[]>(index, arr.GetUtfStringArray, ref defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// On success the default is replaced by the nested object that GetSFSObject returns. On a
        /// thrown exception the caller's default comes back, which may be null.
        /// </summary>
        public static ISFSObject GetObject(ISFSObject obj, string key, ISFSObject defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, ISFSObject>(key, obj.GetSFSObject, ref defaultValue);
            return defaultValue;
        }
        public static ISFSObject GetObject(ISFSArray arr, int index, ISFSObject defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, ISFSObject>(index, arr.GetSFSObject, ref defaultValue);
            return defaultValue;
        }
        /// <summary>
        /// Uses the same pattern for a nested ISFSArray, whose entries can then be read with the
        /// ISFSArray overloads above.
        /// </summary>
        public static ISFSArray GetArray(ISFSObject obj, string key, ISFSArray defaultValue)
        {
            if(obj == null || !obj.ContainsKey(key))
                return defaultValue;
            TryGet<string, ISFSArray>(key, obj.GetSFSArray, ref defaultValue);
            return defaultValue;
        }
        public static ISFSArray GetArray(ISFSArray arr, int index, ISFSArray defaultValue)
        {
            if(arr == null)
                return defaultValue;
            TryGet<int, ISFSArray>(index, arr.GetSFSArray, ref defaultValue);
            return defaultValue;
        }
    }
}
