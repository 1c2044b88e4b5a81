// Stand-in for the SmartFox 2X client (Sfs2X): SFSObject, a map of typed values by key (see ISFSObject).
using System.Collections.Generic;
using System.Text;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public class SFSObject : ISFSObject
    {
        private readonly OrderedDictionary<string, SFSDataWrapper> data = new OrderedDictionary<string, SFSDataWrapper>();

        public static SFSObject NewInstance()
        {
            return new SFSObject();
        }

        /// <summary>
        /// Reads plain JSON (values typed after their JSON form) or the typed form of ToTypedJson;
        /// see SFSJson.
        /// </summary>
        public static SFSObject NewFromJsonData(string jsonStr)
        {
            return SFSJson.ParseObject(jsonStr);
        }

        internal IEnumerable<KeyValuePair<string, SFSDataWrapper>> Entries
        {
            get { return data; }
        }

        public string[] GetKeys()
        {
            return new List<string>(data.Keys).ToArray();
        }

        public bool ContainsKey(string key)
        {
            return data.ContainsKey(key);
        }

        internal void PutWrapper(string key, SFSDataWrapper value)
        {
            data[key] = value;
        }

        private T Get<T>(string key, SFSDataType type)
        {
            SFSDataWrapper value;
            return data.TryGetValue(key, out value) ? value.Get<T>(type, "'" + key + "'") : default(T);
        }

        private void Put(string key, SFSDataType type, object val)
        {
            data[key] = new SFSDataWrapper(val == null ? SFSDataType.NULL : type, val);
        }

        public bool GetBool(string key) { return Get<bool>(key, SFSDataType.BOOL); }
        public byte GetByte(string key) { return Get<byte>(key, SFSDataType.BYTE); }
        public short GetShort(string key) { return Get<short>(key, SFSDataType.SHORT); }
        public int GetInt(string key) { return Get<int>(key, SFSDataType.INT); }
        public long GetLong(string key) { return Get<long>(key, SFSDataType.LONG); }
        public float GetFloat(string key) { return Get<float>(key, SFSDataType.FLOAT); }
        public double GetDouble(string key) { return Get<double>(key, SFSDataType.DOUBLE); }
        public string GetUtfString(string key) { return Get<string>(key, SFSDataType.UTF_STRING); }
        public ByteArray GetByteArray(string key) { return Get<ByteArray>(key, SFSDataType.BYTE_ARRAY); }
        public short[] GetShortArray(string key) { return Get<short[]>(key, SFSDataType.SHORT_ARRAY); }
        public int[] GetIntArray(string key) { return Get<int[]>(key, SFSDataType.INT_ARRAY); }
        public long[] GetLongArray(string key) { return Get<long[]>(key, SFSDataType.LONG_ARRAY); }
        public float[] GetFloatArray(string key) { return Get<float[]>(key, SFSDataType.FLOAT_ARRAY); }
        public double[] GetDoubleArray(string key) { return Get<double[]>(key, SFSDataType.DOUBLE_ARRAY); }
        public string[] GetUtfStringArray(string key) { return Get<string[]>(key, SFSDataType.UTF_STRING_ARRAY); }
        public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key, SFSDataType.SFS_OBJECT); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key, SFSDataType.SFS_ARRAY); }

        public string GetString(string key) { return GetUtfString(key); }
        public string[] GetStringArray(string key) { return GetUtfStringArray(key); }
        public ISFSObject GetObject(string key) { return GetSFSObject(key); }
        public ISFSArray GetArray(string key) { return GetSFSArray(key); }

        public void PutNull(string key) { Put(key, SFSDataType.NULL, null); }
        public void PutBool(string key, bool val) { Put(key, SFSDataType.BOOL, val); }
        public void PutByte(string key, byte val) { Put(key, SFSDataType.BYTE, val); }
        public void PutShort(string key, short val) { Put(key, SFSDataType.SHORT, val); }
        public void PutInt(string key, int val) { Put(key, SFSDataType.INT, val); }
        public void PutLong(string key, long val) { Put(key, SFSDataType.LONG, val); }
        public void PutFloat(string key, float val) { Put(key, SFSDataType.FLOAT, val); }
        public void PutDouble(string key, double val) { Put(key, SFSDataType.DOUBLE, val); }
        public void PutUtfString(string key, string val) { Put(key, SFSDataType.UTF_STRING, val); }
        public void PutByteArray(string key, ByteArray val) { Put(key, SFSDataType.BYTE_ARRAY, val); }
        public void PutShortArray(string key, short[] val) { Put(key, SFSDataType.SHORT_ARRAY, val); }
        public void PutIntArray(string key, int[] val) { Put(key, SFSDataType.INT_ARRAY, val); }
        public void PutLongArray(string key, long[] val) { Put(key, SFSDataType.LONG_ARRAY, val); }
        public void PutFloatArray(string key, float[] val) { Put(key, SFSDataType.FLOAT_ARRAY, val); }
        public void PutDoubleArray(string key, double[] val) { Put(key, SFSDataType.DOUBLE_ARRAY, val); }
        public void PutUtfStringArray(string key, string[] val) { Put(key, SFSDataType.UTF_STRING_ARRAY, val); }
        public void PutSFSObject(string key, ISFSObject val) { Put(key, SFSDataType.SFS_OBJECT, val); }
        public void PutSFSArray(string key, ISFSArray val) { Put(key, SFSDataType.SFS_ARRAY, val); }

        public string GetDump(bool format = true)
        {
            StringBuilder sb = new StringBuilder();
            SFSJson.DumpObject(sb, this, format, 0);
            return sb.ToString();
        }

        /// <summary>Plain JSON: the values without their types (see SFSJson).</summary>
        public string ToJson()
        {
            return SFSJson.ToJson(new SFSDataWrapper(SFSDataType.SFS_OBJECT, this), false);
        }

        /// <summary>Typed JSON, {key: {"t": TYPE, "v": VALUE}, ...}; NewFromJsonData reads it back with the same types.</summary>
        public string ToTypedJson()
        {
            return SFSJson.ToJson(new SFSDataWrapper(SFSDataType.SFS_OBJECT, this), true);
        }

        public override string ToString()
        {
            return GetDump(false);
        }
    }
}
