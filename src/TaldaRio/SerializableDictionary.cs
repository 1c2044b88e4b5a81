using System;
using System.Collections.Generic;

namespace TaldaRio
{
    /// <summary>
    /// A dictionary that components keep as a field (banks' key maps); subclass it with the key
    /// and value types fixed, as ShouterBankBundle.FlagsDictionary does.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
