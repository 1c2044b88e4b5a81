/*
 * Calls StopParticles on every AnimNotifyPlayParticles chosen by tag.
 */
using UnityEngine;

namespace TaldaRio
{
    public class AnimNotifyStopParticles : AnimNotifyTarget<AnimNotifyPlayParticles>
    {
        protected override void TriggerOnTarget(AnimNotifyPlayParticles target)
        {
            target.StopParticles();
        }
    }
}
