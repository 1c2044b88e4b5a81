using System;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The game client's sound player (Shouter&lt;T&gt;): plays sounds by key from its banks and
    /// owns the background music.
    /// </summary>
    public interface IShouter
    {
        AudioSource Shout(Enum shout);

        AudioSource Shout(string shout);

        bool ShoutMusic(Enum shout, float volume = -1f);

        AudioSource ShoutLoop(string shout);

        void StopShoutLoop(string shout, bool fade = true, float fateTime = 0.25f);

        bool IsMusicPlaying();

        void MuteMusic(bool mute);

        void EnableMusic(bool enable);

        bool UnregisterBank(ShouterBank bank);
    }
}
