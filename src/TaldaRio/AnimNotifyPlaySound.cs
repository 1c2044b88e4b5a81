/*
 * One-shot sound notify that loads a non-looping source and plays it through the base class. Each
 * played source that does not loop is scheduled for destruction once its clip has had time to
 * finish.
 */
using UnityEngine;

namespace TaldaRio
{
    public class AnimNotifyPlaySound : AnimNotifySound
    {
        protected override AudioSource LoadSound()
        {
            return PersistentSingleton<AudioManager, ShowInHierarchy>.Instance.LoadSound(GetSoundPath(), false);
        }

        protected override AudioSource PlaySound(AudioSource newSource)
        {
            AudioSource source = base.PlaySound(newSource);
            if (source != null && !source.loop)
            {
                // The delay equals the clip length, so a 1.5 second clip's source is removed 1.5
                // seconds after play starts; looping sources are kept.
                GameObject.Destroy(source, source.clip.length);
            }

            return source;
        }
    }
}
