using System.Collections;
using TaldaRio.Extensions;
using XUPorterJSON;

namespace PriroVio
{
    /// <summary>
    /// The data of a message from the native push plugin, kept as the Hashtable it was parsed
    /// into. A subclass reads its typed fields in SerializePayload, which the constructor calls.
    /// Missing or unconvertible values give the default.
    /// </summary>
    public class PSPayLoad
    {
        protected Hashtable rawData;

        public PSPayLoad(Hashtable hash)
        {
            rawData = hash ?? new Hashtable();
            SerializePayload();
        }

        public PSPayLoad(string json)
            : this(string.IsNullOrEmpty(json) ? null : MiniJsonExtensions.hashtableFromJson(json))
        {
        }

        protected virtual void SerializePayload()
        {
        }

        public string GetString(string key, string defaultValue = null)
        {
            return rawData.GetString(key, defaultValue);
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return rawData.GetInt(key, defaultValue);
        }

        public long GetLong(string key, long defaultValue = 0L)
        {
            return rawData.Get(key, defaultValue);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return rawData.GetBool(key, defaultValue);
        }

        public Hashtable GetHash(string key, Hashtable defaultValue = null)
        {
            return rawData.GetHash(key, defaultValue);
        }
    }
}
