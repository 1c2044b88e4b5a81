/*
 * Stores a bundle's sound-bank data as serialized Unity fields: a table that maps keys to
 * semicolon-separated entries, and a flag table. GetKeys merges the CommonShouterKeys enum names
 * with the keys a subclass supplies. GetBank splits one stored entry into its parts. When the
 * component is destroyed, it tells its assigned owner through OnBundleDestroyed.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public abstract class ShouterBankBundle : MonoBehaviour
    {
        [SerializeField] public BundleDescriptor Bundle;

        /// <summary>
        /// The owner is not serialized, so it must be assigned at runtime to receive the destroy
        /// notification.
        /// </summary>
        [NonSerialized] public IShouterBankFromBundle Owner;

        [SerializeField] private ShouterBankDictionary shouterBank = new ShouterBankDictionary();

        [SerializeField] private SerializableHashtable shouterBankHash = new SerializableHashtable();

        [SerializeField] private FlagsDictionary flags = new FlagsDictionary();

        public ShouterBankDictionary ShouterBankLegacy
        {
            get { return shouterBank; }
        }

        public SerializableHashtable ShouterBank
        {
            get { return shouterBankHash; }
        }

        public FlagsDictionary Flags
        {
            get { return flags; }
        }

        public string[] GetKeys()
        {
            var keyList = new List<string>();
            keyList.AddRange(typeof(CommonShouterKeys).EnumNames());
            keyList.AddRange(GetBankKeys());
            return keyList.ToArray().ToLower();
        }

        protected abstract string[] GetBankKeys();

        public string[] GetBank(string key)
        {
            // Empty parts are dropped, so "a;b;;c" gives three entries, and a missing key gives an
            // empty array.
            return ShouterBank.ContainsKey(key)
                ? (ShouterBank[key] as string).Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries)
                : new string[0];
        }

        private void OnDestroy()
        {
            // No notification is sent when no owner has been assigned.
            if (Owner != null)
                Owner.OnBundleDestroyed();
        }

        [Serializable]
        public class ShouterBankDictionary : SerializableDictionary<string, string>
        {
        }

        [Serializable]
        public class FlagsDictionary : SerializableDictionary<string, bool>
        {
        }
    }
}
