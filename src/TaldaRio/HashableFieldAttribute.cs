using System;

namespace TaldaRio
{
    /// <summary>
    /// The key of a Hashable's field in its table, and the value it takes when the table lacks
    /// the key (colours as RGBA hex, as "FFFFFFFF"; null: the field's own initial value).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HashableFieldAttribute : Attribute
    {
        public string Key { get; private set; }

        public object DefaultValue { get; private set; }

        public HashableFieldAttribute(string key, object defaultValue = null)
        {
            Key = key;
            DefaultValue = defaultValue;
        }
    }
}
