using System;

namespace TaldaRio
{
    /// <summary>
    /// The name of a Hashable's table, as "font_style".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class NameAttribute : Attribute
    {
        public string Name { get; private set; }

        public NameAttribute(string name)
        {
            Name = name;
        }
    }
}
