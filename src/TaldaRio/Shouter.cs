/*
 * Provides a persistent singleton that routes sound requests by string key to registered banks.
 * Registering or removing a bank rebuilds a lowercase key-to-bank table, and every shout, loop and
 * load call looks its key up there. Looping sounds are tracked per key with their owning bank, so
 * they can be stopped one at a time, per bank or all at once, and a scene change stops them all.
 * Background music keeps a single current source, key and volume, and switching tracks crossfades
 * from the old source to the new one.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public abstract class Shouter<T> : PersistentSingleton<T, HideInHierarchy>, IShouter where T : Shouter<T>
    {
        /// <summary>
        /// Starting empty means the first ShoutMusic call with any non-empty key takes the
        /// load-and-switch path.
        /// </summary>
        private string backgroundKey = string.Empty;
        private float backgroundVolume;
        public AudioSource bgSource;
        public float DefaultBackgroundVolume;
        /// <summary>
        /// Holds one entry per key string exactly as passed, not lowercased. ShoutLoop replaces an
        /// existing entry only after stopping it.
        /// </summary>
        [NonSerialized] private readonly Dictionary<string, LoopSource> loopBank = new Dictionary<string, LoopSource>();
        private bool musicEnabled = true;

        /// <summary>
        /// UpdateBanks rebuilds this table from scratch. When banks share a key, the one registered
        /// last overwrites the earlier entry.
        /// </summary>
        [NonSerialized] private readonly Dictionary<string, ShouterBank> bankLUT = new Dictionary<string, ShouterBank>();

        [NonSerialized] private readonly List<ShouterBank> shouterBanks = new List<ShouterBank>();

        public bool IsMusicEnabled
        {
            get
            {
                // Returns false when no AudioManager instance exists, which blocks music fades and
                // every sound effect.
                return ((PersistentSingleton<AudioManager, ShowInHierarchy>.Instance != null) &&
                        PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.IsMusicEnabled());
            }
        }

        public bool IsSfxEnabled
        {
            get
            {
                return ((PersistentSingleton<AudioManager, ShowInHierarchy>.Instance != null) &&
                        PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.IsSfxEnabled());
            }
        }

        public AudioSource Shout(Enum shout)
        {
            return Shout(shout.Name());
        }

        public AudioSource Shout(Enum shout, int index)
        {
            return Shout(shout.Name(), index);
        }

        public LoopSource GetActiveShoutLoop(Enum shout)
        {
            return GetActiveShoutLoop(shout.Name());
        }

        public AudioSource ShoutLoop(Enum shout)
        {
            return ShoutLoop(shout.Name());
        }

        public void StopShoutLoop(Enum shout, bool fade = true, float fateTime = 0.25f)
        {
            StopShoutLoop(shout.Name(), fade, fateTime);
        }

        public void ClearShoutLoop(Enum shout)
        {
            ClearShoutLoop(shout.Name());
        }

        public bool ShoutMusic(Enum shout, float volume = -1f)
        {
            return ShoutMusic(shout.Name(), volume);
        }

        public AudioSource LoadShout(Enum shout, bool loop)
        {
            return LoadShout(shout.Name(), loop);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            var settings = BaseSettings<ProjectSettings>.GetInstance();
            DefaultBackgroundVolume = settings.MusicSettings.DefaultBackgroundVolume;
            // Banks are registered during Awake, so subclasses must add theirs in InitBanks before
            // any key lookup can succeed.
            InitBanks();
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);

            // Loops from the previous scene are faded out and destroyed, and loopBank is cleared.
            StopAllLoops();
        }

        public abstract List<string> GetKeys();

        protected virtual void InitBanks()
        {
        }

        public bool RegisterBanks(List<ShouterBank> banks)
        {
            // Stops at the first failure and does not roll back. For example, [A, B, A] leaves A
            // and B registered and returns false.
            foreach (var b in banks)
                if (!RegisterBank(b))
                    return false;

            return true;
        }

        public bool RegisterBank(ShouterBank bank)
        {
            // Init and the table rebuild run only when AddUnique reports the bank as added, so
            // registering a bank twice returns false and changes nothing.
            if (shouterBanks.AddUnique(bank))
            {
                bank.Init(this);
                UpdateBanks();
                return true;
            }

            return false;
        }

        public bool UnregisterBanks(List<ShouterBank> banks)
        {
            foreach (var b in banks)
                if (!UnregisterBank(b))
                    return false;

            return true;
        }

        public bool UnregisterBank(ShouterBank bank)
        {
            if (shouterBanks.Remove(bank))
            {
                // Loops are stopped before Cleanup, while the bank can still be matched as their
                // owner.
                StopLoopsFrom(bank);
                bank.Cleanup();
                UpdateBanks();
                return true;
            }

            return false;
        }

        protected virtual void UpdateBanks()
        {
            bankLUT.Clear();
            for (var i = 0; i < shouterBanks.Count; i++)
            {
                var bank = shouterBanks[i];
                var keys = bank.GetKeys();
                // A key is mapped only when the bank reports a shout for it, so listed keys
                // without content stay unmapped.
                for (var k = 0; k < keys.Length; k++)
                    if (bank.HasShout(keys[k]))
                        bankLUT[keys[k]] = bank;
            }

            // The unused-asset pass runs on every rebuild, so registering several banks one at a
            // time triggers it several times.
            Resources.UnloadUnusedAssets();
        }

        public ShouterBank GetShouterBank(string shout)
        {
            // Lowercasing makes lookups case-insensitive, so "ButtonClick" and "buttonclick"
            // resolve to the same bank.
            shout = shout.ToLowerInvariant();
            return bankLUT.ContainsKey(shout) ? bankLUT[shout] : null;
        }

        public bool HasShout(string shout)
        {
            var bank = GetShouterBank(shout);
            return bank != null ? bank.HasShout(shout) : false;
        }

        public static bool HasShoutStatic(string shout)
        {
            return Instance.HasShout(shout);
        }

        public bool IsMusicPlaying()
        {
            return (bgSource != null) && bgSource.isPlaying;
        }

        public void MuteMusic(bool mute)
        {
            // Unmuting fades back to the last target volume. Nothing happens when no music is
            // playing.
            if (bgSource != null && bgSource.isPlaying)
                PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlayFade(bgSource, bgSource.volume, mute ? 0f : backgroundVolume);
        }

        public void EnableMusic(bool enable)
        {
            // Re-enabling only sets the flag and does not restart music. Resetting the stored
            // volume to 0 makes the next ShoutMusic call see a volume change and fade in again.
            musicEnabled = enable;
            if (!enable && bgSource)
            {
                PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlayFade(bgSource, bgSource.volume, 0, 0.25f, true);
                backgroundVolume = 0f;
            }
        }

        public bool ShoutMusic(string shout, float volume = -1f)
        {
            // A disabled-music request reports success, so callers do not treat it as a failure.
            if (!musicEnabled)
            {
                Debug.Log(string.Format(":Shouter: Can not play music {0} because music has been disabled!", shout));
                return true;
            }

            Debug.Log(string.Format(":Shouter: ShoutMusic {0}", shout));

            if (string.IsNullOrEmpty(shout))
            {
                Debug.LogWarning(":Shouter: Can not play a BG music with a null key!");
                return false;
            }

            var needsUpdate = false; // determines if the volume needs an update

            // A volume of zero or less selects the default. For example, -1 with a default of 0.6
            // gives 0.6, and 1.5 is clamped to 1.
            var vol = Mathf.Clamp01(volume <= 0f ? DefaultBackgroundVolume : volume);
            var currVol = Mathf.Clamp01(backgroundVolume);
            needsUpdate = vol != currVol;

            AudioSource source = null, prevSource = bgSource;
            // On a new key, prevSource holds the newly loaded source and source holds the old one,
            // which is faded out or destroyed below.
            if (!shout.Equals(backgroundKey))
            {
                source = bgSource;
                prevSource = LoadShout(shout, true);
                needsUpdate = true;
            }

            // When the same key is requested at the same volume, nothing is faded or reassigned.
            if (needsUpdate && prevSource && prevSource.clip)
            {
                if (IsMusicEnabled)
                {
                    PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlayFade(prevSource, currVol, vol);
                    if (source)
                    {
                        if (source.clip)
                        {
                            // When PlayFade returns false, the old source is destroyed here
                            // instead of by the fade.
                            if (!PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlayFade(source, currVol, 0f, 0.25f, true, true))
                                source.DestroySafe();
                        }
                        else
                        {
                            source.DestroySafe();
                        }
                    }
                }
                else
                {
                    // With music disabled in the AudioManager, the new track still starts at
                    // volume 0, so the stored state stays in step with bgSource.
                    prevSource.volume = 0;
                    prevSource.Play();
                }

                // State changes only inside this branch. If the newly loaded source has no clip,
                // backgroundKey keeps its old value, so the next call tries the load again.
                backgroundVolume = vol;
                backgroundKey = shout;
                bgSource = prevSource;
            }

            // The result is true whenever a source exists, including when nothing changed.
            return prevSource != null;
        }

        public AudioSource Shout(string shout)
        {
            var bank = GetShouterBank(shout);
            // Returns null when no bank holds the key or sound effects are off.
            return bank != null && IsSfxEnabled ? bank.Shout(shout) : null;
        }

        public static AudioSource ShoutStatic(string shout)
        {
            return Instance.Shout(shout);
        }

        public AudioSource Shout(string shout, int index)
        {
            var bank = GetShouterBank(shout);
            return bank != null && IsSfxEnabled ? bank.Shout(shout, index) : null;
        }

        public static AudioSource ShoutStatic(string shout, int index)
        {
            return Instance.Shout(shout, index);
        }

        public AudioSource ShoutLoop(string shout)
        {
            // stop prev loop with same shout
            StopShoutLoop(shout, false);


            var bank = GetShouterBank(shout);

            if (bank != null && IsSfxEnabled)
            {
                // The owning bank is stored so that StopLoopsFrom can find this loop when that
                // bank is unregistered.
                loopBank[shout] = new LoopSource(bank, bank.ShoutLoop(shout));
                return loopBank[shout].Audio;
            }

            return null;
        }

        public static AudioSource ShoutLoopStatic(string shout)
        {
            return Instance.ShoutLoop(shout);
        }

        public LoopSource GetActiveShoutLoop(string shout)
        {
            return !loopBank.ContainsKey(shout) ? null : loopBank[shout];
        }

        public void StopAllLoops(bool fade = true)
        {
            // Without an AudioManager nothing is stopped and loopBank keeps its entries.
            if (PersistentSingleton<AudioManager, ShowInHierarchy>.Instance != null)
            {
                foreach (var kv in loopBank)
                {
                    var source = kv.Value.Audio != null ? kv.Value.Audio : null;
                    if (source != null)
                    {
                        if (fade)
                        {
                            if (!PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlayFade(source, source.volume, 0f, 0.25f, true, true))
                            {
                                source.Stop();
                                source.DestroySafe();
                            }
                        }
                        else
                        {
                            source.Stop();
                            source.DestroySafe();
                        }
                    }
                }

                loopBank.Clear();
            }
        }

        public void StopLoopsFrom(ShouterBank bank)
        {
            var toRemove = new List<string>();

            foreach (var kv in loopBank)
                if (kv.Value.Owner == null || kv.Value.Owner.Equals(bank))
                    toRemove.Add(kv.Key);

            foreach (var key in toRemove)
                StopShoutLoop(key);
        }

        public static void StopLoopsFromSatic(ShouterBank bank)
        {
            Instance.StopLoopsFrom(bank);
        }

        public void StopShoutLoop(string shout, bool fade = true, float fateTime = 0.25f)
        {
            // This also returns without removing the entry when no AudioManager exists.
            if (!loopBank.ContainsKey(shout) || PersistentSingleton<AudioManager, ShowInHierarchy>.Instance == null) return;

            if (loopBank[shout].Audio != null)
            {
                var source = loopBank[shout].Audio != null ? loopBank[shout].Audio : null;

                if (source != null)
                {
                    // A fade happens only when fateTime is positive, so passing 0 stops the source
                    // at once even with fade set to true.
                    if (fade && fateTime > 0f)
                    {
                        // Turning looping off lets the clip end rather than wrap around while it
                        // fades.
                        source.loop = false;

                        if (!PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlayFade(source, source.volume, 0f, fateTime, true, true))
                        {
                            source.Stop();
                            source.DestroySafe();
                        }
                    }
                    else
                    {
                        source.Stop();
                        source.DestroySafe();
                    }
                }
            }

            loopBank.Remove(shout); //remove
        }

        public static void StopShoutLoopStatic(string shout, bool fade = true, float fateTime = 0.25f)
        {
            Instance.StopShoutLoop(shout, fade, fateTime);
        }

        public void ClearShoutLoop(string shout)
        {
            if (!loopBank.ContainsKey(shout)) return;

            if (loopBank[shout].Audio != null)
            {
                var source = loopBank[shout].Audio != null ? loopBank[shout].Audio : null;

                if (source != null)
                {
                    source.loop = false;
                    // Destruction is delayed by the remaining clip time, so the current pass
                    // finishes. For example, a 4 s clip at time 1.5 is destroyed after 2.5 s.
                    UnityEngine.Object.Destroy(source, source.clip.length - source.time);
                }
            }

            loopBank.Remove(shout); //remove
        }

        public static void ClearShoutLoopStatic(string shout)
        {
            Instance.ClearShoutLoop(shout);
        }

        public AudioSource LoadShout(string shout, bool loop)
        {
            var bank = GetShouterBank(shout);
            // Returns null when no bank holds the key.
            return bank != null ? bank.LoadShout(shout, loop) : null;
        }

        public static AudioSource LoadShoutStatic(string shout, bool loop)
        {
            return Instance.LoadShout(shout, loop);
        }
    }
}
