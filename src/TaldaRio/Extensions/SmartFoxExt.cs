/*
 * Gives SmartFox objects and arrays typed reads that take a fallback value, written as extension
 * methods so callers can chain them off received data. Each method passes its arguments unchanged
 * to the SmartFoxUtils overload with the same name and argument types, so all the reading rules
 * live there. Every read type has two forms: one on an ISFSObject with a string key, and one on an
 * ISFSArray with an int index. The nullable int read exists only for objects.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// The Get*(key, default) forms on SmartFox objects and arrays: the default comes back for a
    /// null container, a missing key or index, or a value of another type (SmartFoxUtils reads
    /// them).
    /// </summary>
    public static class SmartFoxExt
    {
        public static bool GetBool(this ISFSObject obj, string key, bool defaultValue)
        {
            // The key and the default go through untouched, so a change to how missing or mistyped
            // values are handled belongs in SmartFoxUtils, not here.
            return SmartFoxUtils.GetBool(obj, key, defaultValue);
        }

        public static bool GetBool(this ISFSArray arr, int index, bool defaultValue)
        {
            // Array reads take a position, not a key. An index past the end is one of the cases
            // where the default comes back.
            return SmartFoxUtils.GetBool(arr, index, defaultValue);
        }

        public static byte GetByte(this ISFSObject obj, string key, byte defaultValue)
        {
            return SmartFoxUtils.GetByte(obj, key, defaultValue);
        }

        public static byte GetByte(this ISFSArray arr, int index, byte defaultValue)
        {
            return SmartFoxUtils.GetByte(arr, index, defaultValue);
        }

        public static short GetShort(this ISFSObject obj, string key, short defaultValue)
        {
            return SmartFoxUtils.GetShort(obj, key, defaultValue);
        }

        public static short GetShort(this ISFSArray arr, int index, short defaultValue)
        {
            return SmartFoxUtils.GetShort(arr, index, defaultValue);
        }

        /// <summary>
        /// C# overload resolution picks this form for an int default. For example, obj.GetInt("k",
        /// 5) binds here, because int to int is an identity conversion and so beats the nullable
        /// overload.
        /// </summary>
        public static int GetInt(this ISFSObject obj, string key, int defaultValue)
        {
            return SmartFoxUtils.GetInt(obj, key, defaultValue);
        }

        public static int GetInt(this ISFSArray arr, int index, int defaultValue)
        {
            return SmartFoxUtils.GetInt(arr, index, defaultValue);
        }

        /// <summary>
        /// With a null default, null tells a missing value from a stored 0.
        /// </summary>
        public static int? GetInt(this ISFSObject obj, string key, int? defaultValue)
        {
            // A literal null default cannot convert to int, so obj.GetInt("k", null) binds to this
            // overload only. That lets a caller tell a missing key (null) from a stored 0 (0).
            return SmartFoxUtils.GetInt(obj, key, defaultValue);
        }

        public static long GetLong(this ISFSObject obj, string key, long defaultValue)
        {
            return SmartFoxUtils.GetLong(obj, key, defaultValue);
        }

        public static long GetLong(this ISFSArray arr, int index, long defaultValue)
        {
            return SmartFoxUtils.GetLong(arr, index, defaultValue);
        }

        public static float GetFloat(this ISFSObject obj, string key, float defaultValue)
        {
            return SmartFoxUtils.GetFloat(obj, key, defaultValue);
        }

        public static float GetFloat(this ISFSArray arr, int index, float defaultValue)
        {
            return SmartFoxUtils.GetFloat(arr, index, defaultValue);
        }

        public static double GetDouble(this ISFSObject obj, string key, double defaultValue)
        {
            return SmartFoxUtils.GetDouble(obj, key, defaultValue);
        }

        public static double GetDouble(this ISFSArray arr, int index, double defaultValue)
        {
            return SmartFoxUtils.GetDouble(arr, index, defaultValue);
        }

        public static string GetString(this ISFSObject obj, string key, string defaultValue)
        {
            return SmartFoxUtils.GetString(obj, key, defaultValue);
        }

        public static string GetString(this ISFSArray arr, int index, string defaultValue)
        {
            return SmartFoxUtils.GetString(arr, index, defaultValue);
        }

        /// <summary>
        /// For the array reads the default may itself be null. The caller must then null-check the
        /// result before using its Length.
        /// </summary>
        public static int[] GetIntArray(this ISFSObject obj, string key, int[] defaultValue)
        {
            return SmartFoxUtils.GetIntArray(obj, key, defaultValue);
        }

        public static int[] GetIntArray(this ISFSArray arr, int index, int[] defaultValue)
        {
            return SmartFoxUtils.GetIntArray(arr, index, defaultValue);
        }

        public static long[] GetLongArray(this ISFSObject obj, string key, long[] defaultValue)
        {
            return SmartFoxUtils.GetLongArray(obj, key, defaultValue);
        }

        public static long[] GetLongArray(this ISFSArray arr, int index, long[] defaultValue)
        {
            return SmartFoxUtils.GetLongArray(arr, index, defaultValue);
        }

        public static string[] GetStringArray(this ISFSObject obj, string key, string[] defaultValue)
        {
            return SmartFoxUtils.GetStringArray(obj, key, defaultValue);
        }

        public static string[] GetStringArray(this ISFSArray arr, int index, string[] defaultValue)
        {
            return SmartFoxUtils.GetStringArray(arr, index, defaultValue);
        }

        /// <summary>
        /// Because these are extension methods, calling them on a null reference does not throw at
        /// the call site. So obj.GetObject("a", null).GetInt("b", 0) hands the null container on to
        /// SmartFoxUtils rather than failing here.
        /// </summary>
        public static ISFSObject GetObject(this ISFSObject obj, string key, ISFSObject defaultValue)
        {
            return SmartFoxUtils.GetObject(obj, key, defaultValue);
        }

        public static ISFSObject GetObject(this ISFSArray arr, int index, ISFSObject defaultValue)
        {
            return SmartFoxUtils.GetObject(arr, index, defaultValue);
        }

        public static ISFSArray GetArray(this ISFSObject obj, string key, ISFSArray defaultValue)
        {
            // A nested array read with a null default can feed the array forms above in a chain,
            // in the same way as GetObject.
            return SmartFoxUtils.GetArray(obj, key, defaultValue);
        }

        public static ISFSArray GetArray(this ISFSArray arr, int index, ISFSArray defaultValue)
        {
            return SmartFoxUtils.GetArray(arr, index, defaultValue);
        }
    }
}
