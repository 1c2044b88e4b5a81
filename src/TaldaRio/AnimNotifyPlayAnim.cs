/*
 * Plays a tk2d sprite animation clip on the target animator when the notify fires. GetClip
 * resolves the clip and caches it. It uses the animator's default clip when UseDefaultClip is set
 * or ClipName is empty, and otherwise looks the clip up by name. The cache is dropped whenever the
 * target animator changes. Triggering is refused until a clip resolves, and a looping clip makes a
 * tag required, since AnimNotifyStopAnim reaches play notifies only through tags. TriggerOnTarget
 * starts the clip by Play, PlayFrom or PlayFromFrame according to Type, and StopAnim, also run by
 * Reset, stops the animator and resets its frame.
 */
using UnityEngine;
using System;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class AnimNotifyPlayAnim : AnimNotifyGameObjectTarget
    {
        /// <summary>
        /// The animator the cached clip was resolved for; GetClip compares it with the current
        /// Target to notice that the target changed.
        /// </summary>
        [NonSerialized]
        private tk2dSpriteAnimator _oldSpriteAnimator;

        [NonSerialized]
        private tk2dSpriteAnimationClip _clip;

        /// <summary>
        /// The UseDefaultClip value in effect when _clip was cached, so toggling the setting forces
        /// a new lookup.
        /// </summary>
        [NonSerialized]
        private bool _useDefaultClip;

        public enum PlayType
        {
            Play,
            PlayFrom,
            PlayFromFrame,
        }

        [Serializable]
        public class PlayAnimNotifyData
        {
            public string ClipName;
            public float StartTime;
            public int StartFrame;
            public PlayType Type;
            public bool UseDefaultClip = true;
            public bool SyncFrames = true;
        }

        public PlayAnimNotifyData PlayAnimData = new PlayAnimNotifyData();

        protected override Type GetTargetType()
        {
            return typeof(tk2dSpriteAnimator);
        }

        protected override bool RequiresTag()
        {
            return (IsLooping() || base.RequiresTag());
        }

        /// <summary>
        /// Loop, LoopSection and RandomLoop count as looping; a clip that does not resolve counts
        /// as not looping.
        /// </summary>
        bool IsLooping()
        {
            tk2dSpriteAnimationClip clip = GetClip();
            return ((clip != null) && ((clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop) || (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.LoopSection) || (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.RandomLoop)));
        }

        /// <summary>
        /// StopAnim runs before the cache is cleared because it resolves the clip through GetClip
        /// to decide whether to stop.
        /// </summary>
        public override void Reset()
        {
            StopAnim();
            this._oldSpriteAnimator = null;
            this._clip = null;
            base.Reset();
        }

        protected override bool CanTrigger(string triggerName)
        {
            return (this.GetClip() != null && base.CanTrigger(triggerName));
        }

        public tk2dSpriteAnimationClip GetClip()
        {
            tk2dSpriteAnimator targetAs = Target as tk2dSpriteAnimator;
            // A new or missing target invalidates the cached clip, so a clip from an old animator
            // is never returned.
            if (this._oldSpriteAnimator != targetAs)
            {
                this._oldSpriteAnimator = targetAs;
                this._clip = null;
            }
            if (Target != null)
            {
                // Looks the clip up again when nothing is cached, when the cached clip's name
                // differs from ClipName, or when UseDefaultClip changed since caching.
                if ((this._clip == null) || !this._clip.name.Equals(this.PlayAnimData.ClipName) || (this._useDefaultClip != this.PlayAnimData.UseDefaultClip))
                {
                    // For example, UseDefaultClip false and ClipName "Run" give
                    // GetClipByName("Run"), while UseDefaultClip true gives DefaultClip whatever
                    // the name is.
                    this._clip = ((this.PlayAnimData.UseDefaultClip || string.IsNullOrEmpty(this.PlayAnimData.ClipName)) ? targetAs.DefaultClip : targetAs.GetClipByName(this.PlayAnimData.ClipName));
                    this._useDefaultClip = this.PlayAnimData.UseDefaultClip;
                }
            }
            return this._clip;
        }

        protected override void TriggerOnTarget()
        {
            tk2dSpriteAnimator targetAs = Target as tk2dSpriteAnimator;
            tk2dSpriteAnimationClip clip = GetClip();

            // If an AnimationInstance on the target is limited to UnityAnimation, it is widened to
            // All before the sprite clip starts.
            AnimationInstance anim = Target.GetComponent<AnimationInstance>();
            if (anim != null && anim.Type == AnimationInstance.PlayType.UnityAnimation)
            {
                anim.Type = AnimationInstance.PlayType.All;
            }

            switch (PlayAnimData.Type)
            {
                case PlayType.Play:
                    // With SyncFrames on and an AnimManager present, the clip starts at the frame
                    // AnimManager has cached for it instead of at its beginning.
                    if (PlayAnimData.SyncFrames && AnimManager != null)
                        targetAs.PlayFromFrame(clip, AnimManager.GetCachedFrame(clip));
                    else
                        targetAs.Play(clip);
                    break;
                case PlayType.PlayFrom:
                    targetAs.PlayFrom(clip, PlayAnimData.StartTime);
                    break;
                case PlayType.PlayFromFrame:
                    targetAs.PlayFromFrame(clip, PlayAnimData.StartFrame);
                    break;
            }
        }

        public void StopAnim()
        {
            tk2dSpriteAnimator targetAs = Target as tk2dSpriteAnimator;
            tk2dSpriteAnimationClip clip = GetClip();
            // The animator is stopped only when a clip resolves, which also means a Target is set.
            if (clip != null)
            {
                targetAs.StopAndResetFrame();
            }
        }
    }
}
