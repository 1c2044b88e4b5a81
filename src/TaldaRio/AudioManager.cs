/*
 * Plays and manages sound from one persistent object. Every sound is an AudioSource component
 * added to this manager's GameObject: either the looped background music held in bgSource, or
 * effects loaded from Resources or from clips. Volume fades are queued as FadingAudioSource
 * entries and advanced each LateUpdate, and they can stop or destroy their source when they end.
 * The music and SFX on/off flags live in PlayerPrefs and are checked on each play call. When the
 * GameClient's shouter is playing music, the music toggle and stop calls go to it instead of
 * bgSource.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class AudioManager : PersistentSingleton<AudioManager, ShowInHierarchy>
    {
        /// <summary>
        /// The current background source. PlayBackgroundMusic replaces it when the key changes, and
        /// the SFX toggle and scene cleanup both skip it, so music survives them.
        /// </summary>
        public AudioSource bgSource;

        public float DefaultSFXVolume;
        public float DefaultBackgroundVolume;

        /// <summary>
        /// Volume the music was last set to, from 0 to 1. It is the fade-up target when music is
        /// re-enabled and the start volume of the next background fade.
        /// </summary>
        private float backgroundVolume;
        /// <summary>
        /// Key of the clip in bgSource. It starts empty, so the first PlayBackgroundMusic call with
        /// any non-empty key loads a new source.
        /// </summary>
        private string backgroundKey = string.Empty;

        protected override void OnAwake()
        {
            base.OnAwake();

            // Settings are read once here, while the PlaySound overloads re-read DefaultSFXVolume
            // from settings on every call instead of using this field.
            DefaultSFXVolume = BaseSettings<ProjectSettings>.GetInstance().MusicSettings.DefaultSFXVolume;
            DefaultBackgroundVolume = BaseSettings<ProjectSettings>.GetInstance().MusicSettings.DefaultBackgroundVolume;
        }

        // Properties
        //---------------------------------------------------
        public void SetMusicEnabled(bool value)
        {
            // Outside play mode, or when no GameClient instance exists, only the preference below
            // changes.
            if (Application.isPlaying && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance)
            {
                IShouter shouter = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter;
                // The shouter's music takes priority; bgSource is faded only when the shouter
                // isn't playing music.
                if (shouter != null && shouter.IsMusicPlaying())
                {
                    shouter.MuteMusic(!value);
                }
                else
                {
                    if (bgSource != null && bgSource.isPlaying)
                    {
                        // Fades over 1s from the current volume to backgroundVolume or to 0.
                        // PlayFade returns null while SFX are disabled, and in that case the
                        // volume jumps straight to the target.
                        if (PlayFade(bgSource, bgSource.volume, value ? backgroundVolume : 0f, 1f, false, false) == null)
                            bgSource.volume = value ? backgroundVolume : 0f;
                    }
                }
            }

            // Stored even when nothing was playing, so the next PlayBackgroundMusic call follows
            // it.
            PlayerPrefs.SetInt("musicEnabled", (value ? 1 : 0));
        }

        public void SetSfxEnabled(bool value)
        {
            PlayerPrefs.SetInt("sfxEnabled", (value ? 1 : 0));
            // Enabling only records the preference; sources already muted or stopped here are not
            // restored.
            if (value)
                return;

            var allSources = GetComponents<AudioSource>();
            foreach (var source in allSources)
            {
                if (source == bgSource)
                    continue;

                // Looping effects are silenced rather than stopped, so they keep running while
                // muted.
                if (source.loop)
                {
                    // set volume to 0, so it still plays, but can not be heard
                    source.volume = 0;
                }
                else
                {
                    source.Stop();
                }
            }
        }

        public bool IsMusicEnabled()
        {
            // Defaults to enabled (1) when the key has never been written; IsSfxEnabled behaves
            // the same way.
            return PlayerPrefs.GetInt("musicEnabled", 1) == 1;
        }

        public bool IsSfxEnabled()
        {
            return PlayerPrefs.GetInt("sfxEnabled", 1) == 1;
        }

        //---------------------------------------------------------------
        private List<FadingAudioSource> audioFadeList = new List<FadingAudioSource>();



        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            UpdateAudioFading();
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);

            var sources = GetComponents<AudioSource>();

            foreach (var source in sources)
            {
                if (source == null)
                    continue;

                if (source == bgSource)
                    continue;

                // After a scene change, any non-music source that has no clip or isn't playing is
                // destroyed; playing effects are kept.
                if (source.clip == null || !source.isPlayingSafe())
                {
                    source.DestroySafe();
                }
            }
        }


        private void UpdateAudioFading()
        {
            //Fade all audios that are in the list
            for (int i = audioFadeList.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt(i) doesn't shift entries that haven't been visited
                // yet.
                FadingAudioSource fadingAudio = audioFadeList[i];

                // A source that stopped playing mid-fade is dropped without its final volume being
                // applied; it is still destroyed if that was requested.
                if (!fadingAudio.Audio.isPlayingSafe())
                {
                    audioFadeList.RemoveAt(i);

                    if (fadingAudio.DestroyOnFinish)
                        fadingAudio.Audio.DestroySafe();
                    continue;
                }

                //Update
                bool isFadeFinished = fadingAudio.ProcessFade();

                //Check if fading finished and we can destroy the audio source
                if (isFadeFinished)
                {
                    //Remove from the list
                    audioFadeList.RemoveAt(i);

                    if (fadingAudio.DestroyOnFinish)
                        fadingAudio.Audio.DestroySafe();
                }
            }
        }
        //-------------------------------------------------------------------
        public bool StopFade(AudioSource targetAudio, bool destroy = false)
        {
            // Removes every queued fade for this source, so after PlayFade re-adds one, a source
            // has a single fade in the list.
            var hasBeenRemoved = audioFadeList.RemoveAll((source) => source.Audio == targetAudio) > 0; // remove any audio source that is targeted for fading

            if (destroy)
                Utils.Destroy(targetAudio);

            return hasBeenRemoved;
        }
        //-------------------------------------------------------------------
        public AudioSource PlayFade(AudioSource targetAudio, float initialVolume = 0, float targteVolume = 1, float fadeTime = 1,
            bool stopOnFinished = false, bool destroyOnFinished = false)
        {

            // Returns null whenever SFX are disabled, even when called for music. SetMusicEnabled,
            // PlayBackgroundMusic and StopBackgroundMusic then set the volume or stop the source
            // directly.
            if (IsSfxEnabled() == false)
                return null;

            try
            {
                // Cancels any running fade first, so two fades never drive the same source.
                StopFade(targetAudio);

                // Without a clip nothing is queued or played, but the source is still returned
                // rather than null.
                if (targetAudio.clip)
                {
                    targetAudio.volume = initialVolume;

                    var fadingSource = new FadingAudioSource(targetAudio, initialVolume, targteVolume, fadeTime, stopOnFinished, destroyOnFinished);
                    fadingSource.Play();
                    audioFadeList.Add(fadingSource);
                }

                return targetAudio;
            }
            catch
            {
                // Any exception is swallowed and reported as null, the same result as SFX being
                // disabled.
                return null;
            }
        }

        public void FadeOutTail(AudioSource targetAudio, float offset = 0.25f, System.Action onFadeStarted = null,
            bool stopOnFinished = true, bool destroyOnFinished = true)
        {

            if (IsSfxEnabled() == false)
                return;

            const float FADE_TIME = 0.25f;
            // The callback is scheduled through the WaitForAudioAndExec extension using the clip
            // and FADE_TIME. If the source is still playing when it runs, it fades from its
            // current volume to silence over 0.25s and is, by default, stopped and destroyed.
            // onFadeStarted fires only when that fade begins.
            this.WaitForAudioAndExec(targetAudio.clip, () => {

                if (targetAudio.isPlayingSafe())
                {
                    PlayFade(targetAudio, targetAudio.volume, 0f, FADE_TIME, stopOnFinished, destroyOnFinished);

                    if (onFadeStarted != null)
                        onFadeStarted();
                }
            }, FADE_TIME);
        }


        /// <summary>
        /// One queued fade: a linear ramp from InitialVolume to TargetVolume over FadeTime seconds,
        /// measured from the Time.time recorded by Play.
        /// </summary>
        private class FadingAudioSource
        {
            public readonly AudioSource Audio;
            public readonly float InitialVolume;
            public readonly float TargetVolume;
            public readonly float FadeTime;

            public bool DestroyOnFinish { get; private set; }

            private bool stopOnFinish = false;
            /// <summary>
            /// Negative until Play runs, and ProcessFade leaves the volume untouched while it is.
            /// </summary>
            private float fadeStartTime = -1f;


            public FadingAudioSource(AudioSource audio, float initialVolume, float targetVolume,
                                    float fadeTime = 1f, bool stopOnFinish = false, bool destroyOnFinished = false)
            {

                this.Audio = audio;
                this.InitialVolume = initialVolume;
                this.TargetVolume = targetVolume;
                this.FadeTime = fadeTime;

                this.stopOnFinish = stopOnFinish;
                this.DestroyOnFinish = destroyOnFinished;
            }

            public void Play()
            {
                fadeStartTime = Time.time;

                // An already playing source is not restarted, so fading a running track changes
                // only its volume.
                if (!this.Audio.isPlaying)
                    this.Audio.Play();
            }

            /// <summary>Processes the fade effect</summary>
            /// <returns>False if audio fading should be updated, True if fade has finished or is canceled and can be removed from the list</returns>
            public bool ProcessFade()
            {
                if (fadeStartTime < 0f)
                    return false; //Waiting for start

                //Check if time is above
                if (FadeTime <= 0f)
                {
                    // A zero or negative fade time jumps to the target at once; stopOnFinish is
                    // not applied on this path.
                    Audio.volume = TargetVolume; //Immediately finish fading
                    return true;
                }

                //Calculate ratio
                float tTime = Mathf.Clamp(Time.time - fadeStartTime, 0f, FadeTime) / FadeTime;
                // Elapsed time is clamped to FadeTime, so the ratio reaches exactly 1 and the
                // finish test below can use ==. Example: InitialVolume 0, TargetVolume 1, FadeTime
                // 1 and 0.25s elapsed give ratio 0.25 and volume 0.25; at 1.3s the ratio is 1 and
                // the fade finishes.
                float tRatio = Mathf.Clamp01(tTime);

                //Something changed, update
                Audio.volume = Mathf.Lerp(InitialVolume, TargetVolume, tRatio);

                //Check finished
                bool tIsFinished = (tRatio == 1f);
                if (tIsFinished && stopOnFinish)
                    Audio.Stop(); //Stop sound

                return tIsFinished;
            }
        }

        /// <summary>
        /// Returns whether a source exists for the key. It is false for an empty key or a clip that
        /// can't be loaded, and in that case bgSource stays as it was.
        /// </summary>
        public bool PlayBackgroundMusic(string key, float volume = -1f)
        {
            Debug.Log(string.Format(":AudioManager: PlayBackgroundMusic {0}", key));
            if (string.IsNullOrEmpty(key)) {
                Debug.LogWarning(":AudioManager: Can not play a BG music with a null key!");
                return false;
            }

            bool doUpdate = false;

            //Update volume
            float newVolume = Mathf.Clamp01((volume <= 0f) ? DefaultBackgroundVolume : volume);
            float currentVolumeWithFading = Mathf.Clamp01(backgroundVolume);

            // newVolume maps -1 or 0 to DefaultBackgroundVolume and clamps the result to 0..1.
            // Example: volume -1, default 0.8 and backgroundVolume 0.8 leave doUpdate false, so
            // the same key while already playing changes nothing.
            doUpdate = (newVolume != currentVolumeWithFading);

            AudioSource oldSource = null;
            AudioSource newSource = bgSource;

            // A different key always loads a new looping source, and the old one is kept in
            // oldSource to be faded out or destroyed below.
            if (!key.Equals(backgroundKey))
            {
                //Create a new audio source
                oldSource = bgSource;
                newSource = LoadSound(key, true); //Load bg sound
                doUpdate = true;
            }


            //Update the bg sound if needed
            if (((newSource) && (!newSource.isPlaying)) || (doUpdate))
            {
                // If loading failed, newSource is null and none of the state below changes.
                if (newSource && newSource.clip)
                {
                    // With music on, the new source fades over 1s from the previous background
                    // volume to newVolume; when no fade is queued, it is set and played directly.
                    if (IsMusicEnabled())
                    {
                        //Play
                        if (PlayFade(newSource, currentVolumeWithFading, newVolume, 1f, false) == null)
                        {
                            newSource.volume = newVolume;
                            newSource.Play();
                        }

                        //If old audio needs to be fade out, do so
                        if (oldSource)
                        {
                            // The old track fades to 0 over 0.25s and is then stopped and
                            // destroyed by the fade queue; if no fade could be queued, it is
                            // destroyed at once.
                            if (oldSource.clip)
                            {
                                if (PlayFade(oldSource, currentVolumeWithFading, 0f, 0.25f, true, true) == null)
                                    Utils.Destroy(oldSource);
                            }
                            else
                            {
                                //if old was mute, remove it earlier without fade
                                Utils.Destroy(oldSource);
                            }
                        }
                    }
                    else
                    {
                        //Only update volume
                        newSource.volume = 0f;
                        // With music off the track still plays silently, so SetMusicEnabled(true)
                        // can later find it playing and fade it up.
                        newSource.Play();

                        if (oldSource)
                            Utils.Destroy(oldSource);
                    }

                    // State is committed only once a source with a clip has been set up.
                    backgroundVolume = newVolume;
                    backgroundKey = key;
                    bgSource = newSource; //Update bg source
                }
            }

            return (newSource != null);
        }

        public void StopBackgroundMusic()
        {
            if (Application.isPlaying && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance)
            {
                IShouter shouter = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter;
                if (shouter != null)
                {
                    // When a shouter exists, only its music is disabled and bgSource is left as it
                    // is.
                    shouter.EnableMusic(false);
                }
                else
                {
                    if (bgSource)
                    {
                        // Fades out over 0.25s and stops the source but keeps it; the source is
                        // stopped at once when no fade can be queued.
                        if (PlayFade(bgSource, bgSource.volume, 0f, 0.25f, true) == null)
                            bgSource.Stop();
                        // Zeroing this makes the next PlayBackgroundMusic call with the same key
                        // see a volume change and restart playback.
                        backgroundVolume = 0f;
                    }
                }
            }
        }

        public bool IsBackgroundPlaying()
        {
            return (bgSource != null && bgSource.isPlaying);
        }

        public AudioSource PlaySound(string key, float volume = -1f, bool destroy = true)
        {
            if (IsSfxEnabled() == false || string.IsNullOrEmpty(key))
                return null;

            // The new source is returned even if the overload below declines to play it, for
            // example at volume 0; it then stays on the object unplayed.
            var source = LoadSound(key);
            PlaySound(source, volume, destroy);
            return source;
        }

        public AudioSource PlaySound(AudioSource audioSource, float volume = -1f, bool destroy = true)
        {
            // A volume of exactly 0 plays nothing, and -1 means the default SFX volume from
            // project settings.
            if (IsSfxEnabled() == false || volume == 0 || audioSource.IsNull() || audioSource.clip.IsNull())
                return null;

            var defaultSfxVolume = BaseSettings<ProjectSettings>.GetInstance().MusicSettings.DefaultSFXVolume;
            audioSource.Stop();
            audioSource.volume = volume != -1 ? volume : defaultSfxVolume;
            audioSource.Play();
            // Non-looping sources are removed once the clip length has elapsed; looping ones stay
            // until someone destroys them.
            if (destroy && !audioSource.loop)
                Destroy(audioSource, audioSource.clip.length);

            return audioSource;
        }

        public AudioSource LoadSound(string key, bool loop = false)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            // The key is a Resources path. Each successful call adds a new AudioSource component
            // to this object, and the caller owns it.
            var clip = Resources.Load<AudioClip>(key);
            if (clip.IsNull())
            {
                Debug.LogWarning("No sound found with key: " + key);
                return null;
            }

            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = loop;
            return source;
        }

        public AudioSource LoadSound(AudioClip clip, bool loop = false)
        {
            if (clip.IsNull())
                return null;

            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = loop;
            return source;
        }

        public AudioSource PlaySound(AudioClip clip, float volume = -1f, bool loop = false, bool destroy = true)
        {
            if (IsSfxEnabled() == false || volume == 0 || clip.IsNull())
                return null;

            // Unlike PlaySound(AudioSource), this always creates a fresh source for the clip.
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.loop = loop;

            var defaultSfxVolume = BaseSettings<ProjectSettings>.GetInstance().MusicSettings.DefaultSFXVolume;
            audioSource.Stop();
            audioSource.volume = volume != -1 ? volume : defaultSfxVolume;
            audioSource.Play();
            if (destroy && !audioSource.loop)
                Destroy(audioSource, audioSource.clip.length);

            return audioSource;
        }
    }
}
