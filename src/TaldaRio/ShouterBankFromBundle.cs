/*
 * Sound bank backed by a ShouterBankBundle from an asset bundle. InitBank reads the bundle's keys,
 * resolves each key's sound names to AudioClips and caches them per key. Every shout then picks a
 * clip, has AudioManager wrap it in a new AudioSource, and plays it. The static factories load the
 * bundle component through AssetBundleManager and construct T around it, and the bank unregisters
 * from its owning shouter when the bundle is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class ShouterBankFromBundle<T> : ShouterBank, IShouterBankFromBundle where T : class
    {
        public ShouterBankFromBundle(ShouterBankBundle bundle)
        {
            this.Bundle = bundle;
            // Links the bundle back to this bank so it can call OnBundleDestroyed.
            this.Bundle.Owner = this;
        }

        public ShouterBankBundle Bundle { get; private set; }

        /// <summary>
        /// Maps each lower-cased key to the clips found for it; only InitBank fills it.
        /// </summary>
        private Dictionary<string, List<AudioClip>> audioCache = new Dictionary<string, List<AudioClip>>();

        protected override void InitBank()
        {
            if (this.Bundle == null)
            {
                Debug.LogError(":Shouter: Can not init bank from bundle if no bundle has been provided!");
                return;
            }

            // Both checks log and leave the cache empty, so every shout then returns null.
            if (this.Bundle.Bundle == null || this.Bundle.Bundle.Audios == null || this.Bundle.Bundle.Audios.Count == 0)
            {
                Debug.LogError(":Shouter: Can not init bank from bundle that has no audios!");
                return;
            }

            // Keys come lower-cased through the base GetKeys, and Init clears the cache this
            // builds once InitBank returns.
            var keys = GetKeys();

            for (int i = 0; i < keys.Length; i++)
            {
                string [] soundNames = this.Bundle.GetBank(keys[i]);
                if (soundNames != null && soundNames.Length > 0)
                {
                    // A key listed more than once appends to the same list instead of replacing
                    // it.
                    if (!audioCache.ContainsKey(keys[i]))
                        audioCache[keys[i]] = new List<AudioClip>();

                    for (int j = 0; j < soundNames.Length; j++)
                    {
                        var loadedAudio = this.Bundle.Bundle.FindAudio(soundNames[j]);
                        // Names the bundle can't resolve are skipped. A key whose names all fail
                        // keeps an empty list, which HasBankShout reports as absent.
                        if (loadedAudio != null)
                            audioCache[keys[i]].Add(loadedAudio);
                    }
                }
            }
        }

        protected override void CleanupBank()
        {
            if (this.Bundle != null)
            {
                this.audioCache.Clear();
                AssetBundleManager.UnLoadAssetBundleStatic(this.Bundle.Bundle, false);
            }
        }

        protected override void CleanupShout(string shout)
        {
            this.audioCache.Remove(shout);
        }

        public virtual void OnBundleDestroyed()
        {
            if (this.Owner != null)
                this.Owner.UnregisterBank(this);
        }

        protected override string[] GetBankKeys()
        {
            return (this.Bundle == null) ? new string[0] : this.Bundle.GetKeys();
        }

        protected override bool HasBankShout(string key)
        {
            return audioCache.ContainsKey(key) && audioCache[key].Count > 0;
        }

        protected override AudioSource BankShout(string shout)
        {
            var audio = this.GetSoundRandom(shout);
            // PlaySound on an AudioSource plays at the default SFX volume and destroys the source
            // after the clip's length; a null from a missing shout makes it return null.
            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlaySound(audio);
        }

        protected override AudioSource BankShout(string shout, int index)
        {
            var audio = this.GetSound(shout, index);
            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlaySound(audio);
        }

        protected override AudioSource BankShoutLoop(string shout)
        {
            var audio = this.GetSoundRandom(shout);
            if (audio == null)
                return null;

            // Set before PlaySound so the looping source is not scheduled for destruction.
            audio.loop = true;

            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlaySound(audio);
        }

        protected virtual AudioSource GetSoundRandom(string shout)
        {
            var audioList = !audioCache.ContainsKey(shout) ? null : audioCache[shout];
            if (audioList == null || audioList.Count == 0)
                return null;

            // Random.Range with ints excludes the upper bound, so with 3 clips the index is 0, 1
            // or 2.
            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.LoadSound(audioList[UnityEngine.Random.Range(0, audioList.Count)]);
        }

        protected virtual AudioSource GetSound(string shout, int index)
        {
            var audioList = !audioCache.ContainsKey(shout) ? null : audioCache[shout];
            if (audioList == null || audioList.Count == 0 || !audioList.InRange(index))
                return null;

            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.LoadSound(audioList[index]);
        }

        protected override AudioSource BankLoadShout(string shout, bool loop)
        {
            var audio = this.GetSoundRandom(shout);
            if (audio == null)
                return null;

            // Only loaded, not played; the caller owns the returned source.
            audio.loop = loop;
            return audio;
        }

        public static T CreateOrNull(string BankName, bool loadAll = true)
        {
            var component = PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance
                .LoadComponentFromMainAsset(typeof(ShouterBankBundle), BankName, loadAll);

            if (component != null)
            {
                try
                {
                    // T must have a constructor that takes the loaded component; any failure is
                    // logged and null is returned.
                    return (T)Activator.CreateInstance(typeof(T), component);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return null;
        }

        public static T CreateOrNull(AssetBundleManager.BundleConfig bundle, bool loadAll = true)
        {
            return CreateOrNull(bundle.GetName(), loadAll);
        }

        public static List<T> CreateBanksFromMasterBundle(AssetBundleManager.MasterBundleConfig masterBundle, string collectionId)
        {
            List<T> result = new List<T>();

            List<AssetBundleManager.BundleConfig>bundles = masterBundle.GetBundlesFromCollection(collectionId);
            if (bundles != null)
            {
                for (int i = 0; i < bundles.Count; i++)
                {
                    // Bundles whose bank can't be created are left out, so the list may be shorter
                    // than the collection, or empty.
                    T bank = CreateOrNull(bundles[i], true);
                    if (bank != null)
                        result.Add(bank);
                }
            }

            return result;
        }

    }
}
