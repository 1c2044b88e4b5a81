/*
 * Pairs a looping AudioSource with the ShouterBank that produced it.
 */
using UnityEngine;

namespace TaldaRio
{
    public class LoopSource
    {
        public readonly ShouterBank Owner;
        public readonly AudioSource Audio;

        public LoopSource(ShouterBank owner, AudioSource audio)
        {
            this.Owner = owner;
            this.Audio = audio;
        }
    }
}
