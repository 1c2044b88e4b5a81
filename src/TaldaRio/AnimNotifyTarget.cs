/*
 * Base class for notifies that act on other notifies in the same animation instance, found by tag.
 * CanTrigger splits TargetTags into tags, caches them, and refuses to trigger when there are none.
 * OnTiggerNotify then chooses tags by Election: one at random, the next in sequence, or all of
 * them. Each notify that AnimInstance.FindNotifies returns for a chosen tag is passed to
 * TriggerOnTarget. CanTrigger has to run before OnTiggerNotify because it is what fills
 * targetTags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    [Serializable]
    public class AnimNotifyTargetNotifyData
    {
        public string TargetTags;
        public ElectionType Election;
    }

    public abstract class AnimNotifyTarget<T> : AnimNotify where T : AnimNotify
    {
        private string[] targetTags;
        /// <summary>
        /// Counts Sequence triggers; it is reduced with Utils.Mod by the tag count on every use.
        /// </summary>
        private int index = 0;

        protected abstract void TriggerOnTarget(T target);

        public AnimNotifyTargetNotifyData TargetData = new AnimNotifyTargetNotifyData();

        protected string[] GetTags()
        {
            // Empty entries are dropped, so "a,,b" gives {"a", "b"}. Spaces are kept, so "a, b"
            // gives "a" and " b". An empty or null setting gives null.
            return !String.IsNullOrEmpty(TargetData.TargetTags) ? TargetData.TargetTags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
        }

        protected override bool CanTrigger(string triggerName)
        {
            if (!base.CanTrigger(triggerName)) return false;

            targetTags = GetTags();

            return (targetTags != null && targetTags.Length > 0);
        }

        void TriggerTag(string targetTag)
        {
            if (!string.IsNullOrEmpty(targetTag))
            {
                List<T> targets = AnimInstance.FindNotifies<T>(targetTag);
                // A null result is logged, while an empty list simply triggers nothing.
                if (targets != null)
                {
                    foreach (T target in targets)
                    {
                        TriggerOnTarget(target);
                    }
                }
                else
                {
                    Log(String.Format("No notify was found with tag {0}", targetTag));
                }
            }
        }

        protected override void OnTiggerNotify()
        {
            var n = new List<string>();

            switch (TargetData.Election)
            {
                case ElectionType.Random:
                    n.Add(targetTags.PickRandom());
                    break;
                case ElectionType.Sequence:
                    n.Add(targetTags[Utils.Mod(index, targetTags.Length)]);
                    index++;
                    break;
                default:
                    // Any Election value other than Random and Sequence triggers all tags in
                    // order.
                    n.AddRange(targetTags);
                    break;
            }

            foreach( string tag in n )
            {
                TriggerTag(tag);
            }            
        }
    }
}
