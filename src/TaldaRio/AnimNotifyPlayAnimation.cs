/*
 * When triggered, passes the configured AnimationKey unchanged to PlayAnimation on the target
 * AnimationPlayer.
 */
using UnityEngine;
using System;

namespace TaldaRio
{
    public class AnimNotifyPlayAnimation : AnimNotifyGameObjectTarget
    {
        [Serializable]
        public class PlayAnimNotifyData
        {
            public string AnimationKey;
        }

        public PlayAnimNotifyData PlayAnimData = new PlayAnimNotifyData();

        protected override Type GetTargetType()
        {
            return typeof(AnimationPlayer);
        }

        protected override void TriggerOnTarget()
        {
            AnimationPlayer ap = Target as AnimationPlayer;
            ap.PlayAnimation(PlayAnimData.AnimationKey);
        }
    }
}
