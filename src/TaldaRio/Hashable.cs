using System;

namespace TaldaRio
{
    /// <summary>
    /// Base of the style configs that map to a table of settings: the class names its table with
    /// [Name], each field its key and default with [HashableField].
    /// </summary>
    [Serializable]
    public abstract class Hashable
    {
    }
}
