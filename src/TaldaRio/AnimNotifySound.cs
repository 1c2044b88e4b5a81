/*
 * Base for sound notifies. On trigger a subclass's LoadSound supplies an AudioSource, and
 * PlaySound starts it through AudioManager, either directly at the target volume or faded in. The
 * returned source is kept in audioSource. StopSound fades that source out or destroys it and then
 * clears the field; Reset and OnDie both call it. The sound path is one entry of ResourcePaths,
 * picked at random and placed under the game's or the Common Audio folder.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TaldaRio
{
    public abstract class AnimNotifySound : AnimNotify
    {
        [Serializable]
        public class SoundNotifyData
        {
            public List<string> ResourcePaths = new List<string>();
            /// <summary>
            /// A negative Volume means AudioManager's DefaultSFXVolume is used instead.
            /// </summary>
            public float Volume = -1f;
            public bool IsGame = true;
            public bool Fade = true;
            public float FadeInTime = 1f;
            public float FadeOutTime = 0.25f;
        }

        protected AudioSource audioSource = null;
        protected bool fadeOut = false;

        public SoundNotifyData SoundData = new SoundNotifyData();

        protected override void OnAwake()
        {
            base.OnAwake();

            // Negative fade times are clamped to zero when the notify wakes.
            SoundData.FadeInTime = Mathf.Max(0f, SoundData.FadeInTime);
            SoundData.FadeOutTime = Mathf.Max(0f, SoundData.FadeOutTime);
        }

        protected string GetSoundPath()
        {
            if (SoundData.ResourcePaths == null || SoundData.ResourcePaths.Count == 0)
                return String.Empty;

            int index = UnityEngine.Random.Range(0, SoundData.ResourcePaths.Count);
            return GeneratePath(SoundData.ResourcePaths[index]);
        }

        protected string GeneratePath(string path)
        {
            // For example, IsGame false and "Hit" give "Common/Audio/Hit"; IsGame true puts the
            // game name in place of "Common".
            return String.Format("{0}/Audio/{1}", SoundData.IsGame ? ProjectSettings.GetGameName() : "Common", path);
        }

        public float GetVolume()
        {
            return (SoundData.Volume < 0f) ? PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.DefaultSFXVolume : SoundData.Volume;
        }

        protected virtual AudioSource PlaySound(AudioSource newSource)
        {
            // Without Fade the source plays at GetVolume(). With Fade it ramps from the source's
            // current volume to GetVolume() over FadeInTime.
            return (!SoundData.Fade) ? PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlaySound(newSource, GetVolume(), true) 
                : PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlayFade(newSource, newSource.volume, GetVolume(), Mathf.Max(0f, SoundData.FadeInTime));
        }

        protected virtual void StopActiveSound()
        {
            // Stopping goes ahead only while a source is held and the AudioManager instance still
            // exists.
            if (audioSource != null && PersistentSingleton<AudioManager, ShowInHierarchy>.Instance)
            {
                if (SoundData.Fade)
                {
                    PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.PlayFade(audioSource, audioSource.volume, 0f, Mathf.Max(0f, SoundData.FadeOutTime), true, true);
                }
                else
                {
                    Utils.Destroy(audioSource);
                }
            }
            // The field is cleared even when nothing was stopped, so the next play starts from no
            // source.
            this.audioSource = null;
        }

        public void StopSound()
        {
            StopActiveSound();
        }

        public override void Reset()
        {
            base.Reset();
            StopSound();
        }

        protected abstract AudioSource LoadSound();

        protected override void OnTiggerNotify()
        {
            AudioSource newSource = LoadSound();
            // When LoadSound returns null, the previously held source is kept.
            if (newSource != null)
            {
                audioSource = PlaySound(newSource);
            }
        }

        protected override void OnDie()
        {
            base.OnDie();

            if (audioSource != null)
                StopSound();
        }
    }
}
