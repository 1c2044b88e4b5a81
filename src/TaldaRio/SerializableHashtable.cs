using System;
using System.Collections;

namespace TaldaRio
{
    /// <summary>
    /// A hashtable that components keep as a field (a sound bank's lists by key).
    /// </summary>
    [Serializable]
    public class SerializableHashtable : Hashtable
    {
    }
}
