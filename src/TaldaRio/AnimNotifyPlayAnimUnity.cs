/*
 * Plays a clip on a Unity legacy Animation component when triggered. The clip is ClipName or, when
 * ClipName is empty, the component's own default clip. StopAnim and Reset stop all of the
 * component's animations.
 */
using UnityEngine;
using System;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class AnimNotifyPlayAnimUnity : AnimNotifyGameObjectTarget
    {
        [Serializable]
        public class PlayAnimUnityNotifyData
        {
            public string ClipName;
        }

        public PlayAnimUnityNotifyData PlayAnimData = new PlayAnimUnityNotifyData();

        protected override Type GetTargetType()
        {
            return typeof(UnityEngine.Animation);
        }

        string GetClipName()
        {
            // An empty or null ClipName falls back to the name of the Animation's default clip.
            return String.IsNullOrEmpty(PlayAnimData.ClipName) ? (Target as UnityEngine.Animation) .clip.name : PlayAnimData.ClipName;
        }

        protected override void TriggerOnTarget()
        {
            UnityEngine.Animation targetAs = Target as UnityEngine.Animation;
            targetAs.Play(GetClipName());
        }

        public override void Reset()
        {
            // The animation is stopped before the base reset runs.
            StopAnim();
            base.Reset();
        }

        public void StopAnim()
        {
            UnityEngine.Animation targetAs = Target as UnityEngine.Animation;
            // StopAnim does nothing when there is no Animation target.
            if (targetAs != null)
            {
                targetAs.Stop();
            }
        }
    }
}
