/*
 * Calls StopSound on every AnimNotifySound chosen by tag.
 */
using UnityEngine;

namespace TaldaRio
{
    public class AnimNotifyStopSound : AnimNotifyTarget<AnimNotifySound>
    {
        protected override void TriggerOnTarget(AnimNotifySound target)
        {
            target.StopSound();
        }
    }
}
