/*
 * Looping variant of AnimNotifySound that loads its source with the loop flag set. It always
 * requires a tag and refuses to trigger without one, so AnimNotifyStopSound can reach it by tag. A
 * source already held is reused instead of loading another.
 */
using UnityEngine;
using System;
using TaldaRio;

namespace TaldaRio
{
    public class AnimNotifyPlayLoop : AnimNotifySound
    {
        [Serializable]
        public class LoopSoundNotifyData
        {
            public bool StopOnPlay = true;
        }

        public LoopSoundNotifyData LoopSoundData = new LoopSoundNotifyData();

        protected override bool RequiresTag()
        {
            return true;
        }

        protected override bool CanTrigger(string triggerName)
        {
            return (!String.IsNullOrEmpty(Tag) && base.CanTrigger(triggerName));
        }

        protected override AudioSource LoadSound()
        {
            // Loads a new looping source only when no source is held yet.
            return audioSource ?? PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.LoadSound(GetSoundPath(), true);
        }

        protected override AudioSource PlaySound(AudioSource newSource)
        {
            // StopOnPlay stops the current sound, which clears audioSource, and then loads a fresh
            // source to replace it.
            if (LoopSoundData.StopOnPlay)
            {
                StopSound();
                newSource = LoadSound();
            }
            // With Fade on, or with no current source, the sound is played. With Fade off and a
            // loop already running, the running source is returned as is and nothing restarts.
            return (SoundData.Fade || audioSource == null) ? base.PlaySound(audioSource ?? newSource) : audioSource;
        }
    }
}
