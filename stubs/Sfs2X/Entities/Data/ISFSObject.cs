// Stand-in for the SmartFox 2X client (Sfs2X): the ISFSObject interface, with the members the game calls.
// GetString, GetStringArray, GetArray and GetObject are not part of the SmartFox API; the game
// calls them with one argument, so they are plain members here (GetUtfString, GetUtfStringArray,
// GetSFSArray and GetSFSObject under other names).
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    /// <summary>
    /// A map of typed values by key. A getter on a missing key (or a null value) gives the type's
    /// default (0, false, null); a getter on a value stored with another type throws
    /// InvalidCastException.
    /// </summary>
    public interface ISFSObject
    {
        bool ContainsKey(string key);

        bool GetBool(string key);
        byte GetByte(string key);
        short GetShort(string key);
        int GetInt(string key);
        long GetLong(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        ByteArray GetByteArray(string key);
        short[] GetShortArray(string key);
        int[] GetIntArray(string key);
        long[] GetLongArray(string key);
        float[] GetFloatArray(string key);
        double[] GetDoubleArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSObject GetSFSObject(string key);
        ISFSArray GetSFSArray(string key);

        string GetString(string key);
        string[] GetStringArray(string key);
        ISFSObject GetObject(string key);
        ISFSArray GetArray(string key);

        void PutBool(string key, bool val);
        void PutByte(string key, byte val);
        void PutShort(string key, short val);
        void PutInt(string key, int val);
        void PutLong(string key, long val);
        void PutFloat(string key, float val);
        void PutDouble(string key, double val);
        void PutUtfString(string key, string val);
        void PutByteArray(string key, ByteArray val);
        void PutShortArray(string key, short[] val);
        void PutIntArray(string key, int[] val);
        void PutLongArray(string key, long[] val);
        void PutFloatArray(string key, float[] val);
        void PutDoubleArray(string key, double[] val);
        void PutUtfStringArray(string key, string[] val);
        void PutSFSObject(string key, ISFSObject val);
        void PutSFSArray(string key, ISFSArray val);

        string GetDump(bool format = true);
        string ToJson();
    }
}
