/*
 * Calls StopAnim on every AnimNotifyPlayAnim chosen by tag.
 */
using UnityEngine;

namespace TaldaRio
{
    public class AnimNotifyStopAnim : AnimNotifyTarget<AnimNotifyPlayAnim>
    {
        protected override void TriggerOnTarget(AnimNotifyPlayAnim target)
        {
            target.StopAnim();
        }
    }
}
