// Stand-in for the SmartFox 2X client (Sfs2X): the ISFSArray interface, with the members the game calls.
// GetString, GetArray and GetObject are not part of the SmartFox API (see ISFSObject).
using System.Collections;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    /// <summary>
    /// A list of typed values. A getter on an index out of range throws ArgumentOutOfRangeException;
    /// a null value gives the type's default; a value stored with another type throws
    /// InvalidCastException. Enumerating gives the values themselves (SFSObject, SFSArray, int, ...).
    /// </summary>
    public interface ISFSArray : IEnumerable
    {
        int Count { get; }
        int Size();

        bool GetBool(int index);
        byte GetByte(int index);
        short GetShort(int index);
        int GetInt(int index);
        long GetLong(int index);
        float GetFloat(int index);
        double GetDouble(int index);
        string GetUtfString(int index);
        ByteArray GetByteArray(int index);
        short[] GetShortArray(int index);
        int[] GetIntArray(int index);
        long[] GetLongArray(int index);
        float[] GetFloatArray(int index);
        double[] GetDoubleArray(int index);
        string[] GetUtfStringArray(int index);
        ISFSObject GetSFSObject(int index);
        ISFSArray GetSFSArray(int index);

        string GetString(int index);
        ISFSObject GetObject(int index);
        ISFSArray GetArray(int index);

        void AddNull();
        void AddBool(bool val);
        void AddByte(byte val);
        void AddShort(short val);
        void AddInt(int val);
        void AddLong(long val);
        void AddFloat(float val);
        void AddDouble(double val);
        void AddUtfString(string val);
        void AddByteArray(ByteArray val);
        void AddShortArray(short[] val);
        void AddIntArray(int[] val);
        void AddLongArray(long[] val);
        void AddFloatArray(float[] val);
        void AddDoubleArray(double[] val);
        void AddUtfStringArray(string[] val);
        void AddSFSObject(ISFSObject val);
        void AddSFSArray(ISFSArray val);

        string GetDump(bool format = true);
        string ToJson();
    }
}
