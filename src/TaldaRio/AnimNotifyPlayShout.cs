/*
 * Sends a named shout to the Shouter of the GameClient singleton when triggered. With Loop off the
 * shout is played once; with Loop on a shout loop is started and a tag is required, so
 * AnimNotifyStopShout can find this notify and call StopShout. Both calls do nothing when no
 * GameClient instance or shouter exists.
 */
using UnityEngine;
using System;

namespace TaldaRio
{
    public class AnimNotifyPlayShout : AnimNotify
    {
        [Serializable]
        public class PlayShoutNotifyData
        {
            public string Shout;
            public bool Loop = false;
        }

        public PlayShoutNotifyData PlayShoutData = new PlayShoutNotifyData();

        protected override void OnTiggerNotify()
        {
            IShouter shouter = (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null ? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter : null);
            if (shouter != null)
            {
                if (this.PlayShoutData.Loop)
                {
                    // With Loop set, triggering starts the named loop; StopShout ends it.
                    shouter.ShoutLoop(this.PlayShoutData.Shout);
                }
                else
                {
                    shouter.Shout(this.PlayShoutData.Shout);
                }
            }
        }

        protected override bool RequiresTag()
        {
            // A looping shout needs a tag because the stop notify reaches it only by tag.
            return this.PlayShoutData.Loop || base.RequiresTag();
        }

        public void StopShout()
        {
            IShouter shouter = (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null ? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter : null);
            // Only loop mode has anything to stop, so one-shot shouts are not stopped here.
            if ((shouter != null) && this.PlayShoutData.Loop)
            {
                shouter.StopShoutLoop(this.PlayShoutData.Shout, true, 0.25f);
            }
        }
    }
}
