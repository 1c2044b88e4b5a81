/*
 * Stops the AnimationPlayer of an AnimationInstance. With UseTarget on, the instance is the target
 * found by the base class; otherwise it is this notify's own AnimInstance.
 */
using UnityEngine;
using System;

namespace TaldaRio
{
    public class AnimNotifyStopAnimation : AnimNotifyGameObjectTarget
    {
        [Serializable]
        public class PlayAnimNotifyData
        {
            public bool UseTarget;
        }

        public PlayAnimNotifyData PlayAnimData = new PlayAnimNotifyData();

        protected override Type GetTargetType()
        {
            return typeof(AnimationInstance);
        }

        protected override void TriggerOnTarget()
        {
            AnimationInstance instance = Target as AnimationInstance;
            StopAnimation(instance);
        }

        protected override void OnTiggerNotify()
        {
            // UseTarget off skips the base target lookup and acts on AnimInstance directly.
            if (PlayAnimData.UseTarget)
            {
                base.OnTiggerNotify();
            }
            else
            {
                StopAnimation(AnimInstance);
            }
        }

        void StopAnimation(AnimationInstance instance)
        {
            // A missing instance is ignored.
            if (instance != null)
            {
                instance.Player.StopAnimation(false);
            }
        }
    }
}
