/*
 * Calls StopShout on every AnimNotifyPlayShout chosen by tag.
 */
using UnityEngine;

namespace TaldaRio
{
    public class AnimNotifyStopShout : AnimNotifyTarget<AnimNotifyPlayShout>
    {
        protected override void TriggerOnTarget(AnimNotifyPlayShout target)
        {
            target.StopShout();
        }
    }
}
