/*
 * Wraps one sound for a Node. Init loads the clip through the shared AudioManager, whose
 * GameObject holds the AudioSource, and picks the music or SFX flag and the default volume. Play,
 * Mute and UnMute then work on that source, and SwitchToOther swaps in another clip at the
 * remembered volume.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class AudioNode : Node
    {
        private AudioManager manager;

        private bool isSfx = false;
        /// <summary>
        /// Read once in Init, so toggling the preference later doesn't change it.
        /// </summary>
        private bool audioEnabled;

        private float defaultVolume;
        private float currentVolume;

        public AudioSource source { get; private set; }                 // audio component for sound

        // Public
        //-----------------------------------------------------------
        public void Init(string key, bool loop = false, bool sfx = true)
        {
            this.isSfx = sfx;
            manager = PersistentSingleton<AudioManager, ShowInHierarchy>.Instance;
            // Null when the key can't be loaded; Play checks for that, while Stop, Mute and UnMute
            // use the source directly.
            source = manager.LoadSound(key, loop);

            audioEnabled = !isSfx ? PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.IsMusicEnabled()
                : PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.IsSfxEnabled();

            defaultVolume = !isSfx ? PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.DefaultBackgroundVolume
                : PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.DefaultSFXVolume;

            currentVolume = defaultVolume;
        }

        public void Play(float volume = -1f)
        {
            if (audioEnabled && volume != 0 &&
                source.IsNull() == false && source.clip.IsNull() == false)
            {
                source.Stop();
                // -1 selects the default volume and 0 skips playing altogether; the chosen volume
                // is kept for UnMute.
                currentVolume = volume != -1 ? volume : defaultVolume;
                source.volume = currentVolume;
                source.Play();
            }        
        }

        public void Stop()
        {
          source.Stop();
        }

        public void SwitchToOther(string key, string fallbackKey = "", float newVolume = -1f, bool loop = false)
        {
            var newSource = PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.LoadSound(key, loop);
            if (newSource == null)
            {
                // Falls back to fallbackKey. An empty fallback makes LoadSound return null, and
                // the current source is then kept.
                newSource = PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.LoadSound(fallbackKey, loop);
                if (newSource == null)
                    return;
            }

            currentVolume = newVolume == -1 ? currentVolume : newVolume;

            source.Stop();
            Object.Destroy(source);
            source = newSource;
            // Looping follows the music/SFX kind and replaces the loop argument that was passed to
            // LoadSound.
            source.loop = !isSfx;
            source.volume = currentVolume;
            Play(currentVolume);
        }

        public void Mute()
        {
            source.volume = 0f;
        }

        public void UnMute()
        {
            source.volume = currentVolume;
        }
    }
}
