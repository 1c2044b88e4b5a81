using System.Collections;

namespace TaldaRio
{
    /// <summary>
    /// Helpers on JSON read into Hashtables and ArrayLists.
    /// </summary>
    public static class JsonUtils
    {
        /// <summary>
        /// Merges patch into target, in place. A table in the patch merges into the table at the
        /// same key, a null removes the key, and any other value replaces what was there.
        /// </summary>
        public static void Patch(Hashtable target, Hashtable patch)
        {
            if (target == null || patch == null)
            {
                return;
            }

            foreach (DictionaryEntry entry in patch)
            {
                Hashtable patchTable = entry.Value as Hashtable;
                Hashtable targetTable = target[entry.Key] as Hashtable;

                if (entry.Value == null)
                {
                    target.Remove(entry.Key);
                }
                else if (patchTable != null && targetTable != null)
                {
                    Patch(targetTable, patchTable);
                }
                else
                {
                    target[entry.Key] = entry.Value;
                }
            }
        }
    }
}
