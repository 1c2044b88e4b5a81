/*
 * Starts one particle system, chosen at random from a list, when triggered. OnAwake turns off
 * playOnAwake and stops every listed system, so none of them is running before the notify fires. A
 * trigger applies Loop, PlaybackSpeed, GravityModifier and RandomSeed to the chosen system, then
 * either plays it or emits a random burst. The pick is kept in currentSystem so that
 * StopParticles, called by Reset and AnimNotifyStopParticles, can stop it. Looping requires a tag
 * and blocks triggering while Tag is empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TaldaRio
{
    public class AnimNotifyPlayParticles : AnimNotify
    {
        public enum PlayType
        {
            Play,
            Emit
        }

        [System.Serializable]
        public class ParticleNotifyData
        {
            public List<ParticleSystem> Particles = new List<ParticleSystem>();
            public bool Loop = false;
            public float PlaybackSpeed = 1f;
            public float GravityModifier = 1f;
            public int RandomSeed = 0;
            public bool StopOnPlay = false;
            public PlayType Type = PlayType.Play;
            public int BurstMin = 0;
            public int BurstMax = 0;
        }
        public ParticleNotifyData ParticleData = new ParticleNotifyData();

        /// <summary>
        /// The system most recently picked; StopParticles stops only this system and not the rest
        /// of the list.
        /// </summary>
        private ParticleSystem currentSystem = null;
        protected override void OnAwake()
        {
            base.OnAwake();

            if (ParticleData.Particles != null)
            {
                foreach(ParticleSystem ps in ParticleData.Particles)
                {
                    // Null or destroyed entries in the list are skipped.
                    if (ps)
                    {
                        ps.playOnAwake = false;
                        ps.Stop();
                    }
                }
            }
        }

        protected ParticleSystem GetParticleSystem()
        {
            if (ParticleData.Particles == null || ParticleData.Particles.Count == 0)
                return null;

            // The integer Random.Range excludes its upper bound, so Count 3 yields index 0, 1 or
            // 2.
            return ParticleData.Particles[Random.Range(0, ParticleData.Particles.Count)];
        }

        protected override bool RequiresTag()
        {
            return ParticleData.Loop || base.RequiresTag();
        }

        public override void Reset()
        {
            base.Reset();
            StopParticles();
            currentSystem = null;
        }

        protected override bool CanTrigger(string triggerName)
        {
            // The list must exist, and a looping setup needs a tag. An empty list still passes
            // this check, and GetParticleSystem then returns null, so nothing plays.
            return (ParticleData.Particles != null && !(ParticleData.Loop && string.IsNullOrEmpty(Tag)) && base.CanTrigger(triggerName));
        }

        protected override void OnTiggerNotify()
        {
            // StopOnPlay stops the previous pick before a new system is chosen.
            if (ParticleData.StopOnPlay)
                StopParticles();

            currentSystem = GetParticleSystem();
            // A system that is already playing is left alone, and its settings are not reapplied.
            if (currentSystem != null && !currentSystem.isPlaying)
            {
                currentSystem.loop = ParticleData.Loop;
                currentSystem.playbackSpeed = ParticleData.PlaybackSpeed;
                currentSystem.gravityModifier = ParticleData.GravityModifier;
                // The int seed is cast to uint, so a negative value wraps around; -1 becomes
                // 4294967295.
                currentSystem.randomSeed = (uint)ParticleData.RandomSeed;
                if (ParticleData.Type == PlayType.Play)
                    currentSystem.Play();
                else
                    currentSystem.Emit(Random.Range(ParticleData.BurstMin, ParticleData.BurstMax));                
            }
        }

        public void StopParticles()
        {
            if (currentSystem != null)
            {
                currentSystem.Stop();
            }
        }
    }
}
