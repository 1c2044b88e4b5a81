/*
 * Fires each notify chosen by tag, but only when that notify's own CanTriggerNotify passes for its
 * NotifyName.
 */
using UnityEngine;

namespace TaldaRio
{
    public class AnimNotifyTrigger : AnimNotifyTarget<AnimNotify>
    {
        protected override void TriggerOnTarget(AnimNotify target)
        {
            if (target.CanTriggerNotify(target.NotifyName))
                target.TiggerNotify();
        }
    }
}
