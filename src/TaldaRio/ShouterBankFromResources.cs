/*
 * Sound bank whose shouts are lists of Resources names added through AddToBank rather than loaded
 * at Init. A lookup picks a stored name and builds the path {prefix}/Audio/{name}, using the
 * game's name or Common as the prefix. AudioManager then loads and plays that path from Resources.
 * Subclasses choose which prefix applies through IsGameBank.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public abstract class ShouterBankFromResources : ShouterBank
    {
        /// <summary>
        /// Maps each lower-cased shout name to resource names relative to the Audio folder.
        /// </summary>
        private Dictionary<string, List<string>> soundBank = new Dictionary<string, List<string>>();


        /// <summary>
        /// Nothing is loaded here; the bank is filled through AddToBank.
        /// </summary>
        protected override void InitBank() { }

        protected override void CleanupBank()
        {
            soundBank.Clear();
        }

        protected override void CleanupShout(string shout)
        {
            soundBank.Remove(shout);
        }

        //---------------------------------------------------------
        public void AddToBank(Enum shout, List<string> resources, string prefix = null)
        {
            AddToBank(shout.Name(true), resources, prefix);
        }

        public void AddToBank(string shout, List<string> resources, string prefix = null)
        {
            shout = shout.ToLowerInvariant();

            // Repeated calls for the same shout append, so duplicates are kept and raise that
            // name's chance in random picks.
            if (!soundBank.ContainsKey(shout))
                soundBank[shout] = new List<string>();

            if (!string.IsNullOrEmpty(prefix))
            {
                // The AppendPrefix extension applies the prefix before the names are stored.
                resources.AppendPrefix(prefix);
            }

            soundBank[shout].AddRange(resources);
        }

        //---------------------------------------------------------
        protected override string[] GetBankKeys()
        {
            // Keys are already lower-case from AddToBank.
            return new List<string>(soundBank.Keys).ToArray();
        }

        //---------------------------------------------------------
        protected override bool HasBankShout(string shout)
        {
            return soundBank.ContainsKey(shout) && soundBank[shout].Count > 0;
        }

        protected override AudioSource BankShout(string shout)
        {
            var resourcePath = GetSoundResourcePathRandom(shout);
            // An unknown shout gives an empty path, and PlaySound returns null for it without
            // loading.
            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlaySound(resourcePath);
        }

        protected override AudioSource BankShout(string shout, int index)
        {
            var resourcePath = GetSoundResourcePath(shout, index);
            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlaySound(resourcePath);
        }

        protected override AudioSource BankShoutLoop(string shout)
        {
            var resourcePath = GetSoundResourcePathRandom(shout);
            if (string.IsNullOrEmpty(resourcePath))
                return null;

            var audio = PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.LoadSound(resourcePath, true);
            // The looping source is returned even if PlaySound declines to play it, for example
            // while SFX are off.
            PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlaySound(audio);

            return audio;
        }

        protected override AudioSource BankLoadShout(string shout, bool loop)
        {
            var resourcePath = this.GetSoundResourcePathRandom(shout);
            if (string.IsNullOrEmpty(resourcePath))
                return null;

            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.LoadSound(resourcePath, loop);
        }

        //---------------------------------------------------------
        protected abstract bool IsGameBank();

        protected virtual string GetSoundResourcePathRandom(string shout)
        {
            if (!soundBank.ContainsKey(shout) || soundBank[shout] == null)
                return string.Empty;

            var sounds = soundBank[shout];
            if (sounds.Count == 0)
                return string.Empty;

            return GetSoundResourcePath(shout, UnityEngine.Random.Range(0, sounds.Count));
        }

        protected virtual string GetSoundResourcePath(string shout, int index)
        {
            if (!soundBank.ContainsKey(shout) || soundBank[shout] == null
                || soundBank[shout].Count <= 0 ||
                !soundBank[shout].InRange(index))
            {
                return string.Empty;
            }

            // Example: for a non-game bank and the name click, the path is Common/Audio/click.
            var prefix = IsGameBank() ? PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName : "Common";

            return string.Format("{0}/Audio/{1}", prefix, soundBank[shout][index]);
        }
    }
}
