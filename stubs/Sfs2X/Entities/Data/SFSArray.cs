// Stand-in for the SmartFox 2X client (Sfs2X): SFSArray, a list of typed values (see ISFSArray).
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public class SFSArray : ISFSArray
    {
        private readonly List<SFSDataWrapper> items = new List<SFSDataWrapper>();

        public static SFSArray NewInstance()
        {
            return new SFSArray();
        }

        internal List<SFSDataWrapper> Items
        {
            get { return items; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public int Size()
        {
            return items.Count;
        }

        internal void AddWrapper(SFSDataWrapper value)
        {
            items.Add(value);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (SFSDataWrapper item in items)
                yield return item.Data;
        }

        private T Get<T>(int index, SFSDataType type)
        {
            return items[index].Get<T>(type, "at " + index);
        }

        private void Add(SFSDataType type, object val)
        {
            items.Add(new SFSDataWrapper(val == null ? SFSDataType.NULL : type, val));
        }

        public bool GetBool(int index) { return Get<bool>(index, SFSDataType.BOOL); }
        public byte GetByte(int index) { return Get<byte>(index, SFSDataType.BYTE); }
        public short GetShort(int index) { return Get<short>(index, SFSDataType.SHORT); }
        public int GetInt(int index) { return Get<int>(index, SFSDataType.INT); }
        public long GetLong(int index) { return Get<long>(index, SFSDataType.LONG); }
        public float GetFloat(int index) { return Get<float>(index, SFSDataType.FLOAT); }
        public double GetDouble(int index) { return Get<double>(index, SFSDataType.DOUBLE); }
        public string GetUtfString(int index) { return Get<string>(index, SFSDataType.UTF_STRING); }
        public ByteArray GetByteArray(int index) { return Get<ByteArray>(index, SFSDataType.BYTE_ARRAY); }
        public short[] GetShortArray(int index) { return Get<short[]>(index, SFSDataType.SHORT_ARRAY); }
        public int[] GetIntArray(int index) { return Get<int[]>(index, SFSDataType.INT_ARRAY); }
        public long[] GetLongArray(int index) { return Get<long[]>(index, SFSDataType.LONG_ARRAY); }
        public float[] GetFloatArray(int index) { return Get<float[]>(index, SFSDataType.FLOAT_ARRAY); }
        public double[] GetDoubleArray(int index) { return Get<double[]>(index, SFSDataType.DOUBLE_ARRAY); }
        public string[] GetUtfStringArray(int index) { return Get<string[]>(index, SFSDataType.UTF_STRING_ARRAY); }
        public ISFSObject GetSFSObject(int index) { return Get<ISFSObject>(index, SFSDataType.SFS_OBJECT); }
        public ISFSArray GetSFSArray(int index) { return Get<ISFSArray>(index, SFSDataType.SFS_ARRAY); }

        public string GetString(int index) { return GetUtfString(index); }
        public ISFSObject GetObject(int index) { return GetSFSObject(index); }
        public ISFSArray GetArray(int index) { return GetSFSArray(index); }

        public void AddNull() { Add(SFSDataType.NULL, null); }
        public void AddBool(bool val) { Add(SFSDataType.BOOL, val); }
        public void AddByte(byte val) { Add(SFSDataType.BYTE, val); }
        public void AddShort(short val) { Add(SFSDataType.SHORT, val); }
        public void AddInt(int val) { Add(SFSDataType.INT, val); }
        public void AddLong(long val) { Add(SFSDataType.LONG, val); }
        public void AddFloat(float val) { Add(SFSDataType.FLOAT, val); }
        public void AddDouble(double val) { Add(SFSDataType.DOUBLE, val); }
        public void AddUtfString(string val) { Add(SFSDataType.UTF_STRING, val); }
        public void AddByteArray(ByteArray val) { Add(SFSDataType.BYTE_ARRAY, val); }
        public void AddShortArray(short[] val) { Add(SFSDataType.SHORT_ARRAY, val); }
        public void AddIntArray(int[] val) { Add(SFSDataType.INT_ARRAY, val); }
        public void AddLongArray(long[] val) { Add(SFSDataType.LONG_ARRAY, val); }
        public void AddFloatArray(float[] val) { Add(SFSDataType.FLOAT_ARRAY, val); }
        public void AddDoubleArray(double[] val) { Add(SFSDataType.DOUBLE_ARRAY, val); }
        public void AddUtfStringArray(string[] val) { Add(SFSDataType.UTF_STRING_ARRAY, val); }
        public void AddSFSObject(ISFSObject val) { Add(SFSDataType.SFS_OBJECT, val); }
        public void AddSFSArray(ISFSArray val) { Add(SFSDataType.SFS_ARRAY, val); }

        public string GetDump(bool format = true)
        {
            StringBuilder sb = new StringBuilder();
            SFSJson.DumpArray(sb, this, format, 0);
            return sb.ToString();
        }

        /// <summary>Plain JSON: the values without their types (see SFSJson).</summary>
        public string ToJson()
        {
            return SFSJson.ToJson(new SFSDataWrapper(SFSDataType.SFS_ARRAY, this), false);
        }

        public override string ToString()
        {
            return GetDump(false);
        }
    }
}
