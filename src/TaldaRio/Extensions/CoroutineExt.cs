using System;
using System.Collections;
using UnityEngine;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Runs an action later, in a coroutine of the given behaviour: the wait ends with the
    /// behaviour (when its object is destroyed or deactivated, the action is dropped). The action
    /// gets the payload given with the call.
    /// </summary>
    public static class CoroutineExt
    {
        /// <summary>
        /// Runs the action after the given seconds of game time.
        /// </summary>
        public static void WaitForSecondAndExec(this MonoBehaviour behaviour, float seconds, Action<object[]> action, params object[] payload)
        {
            behaviour.StartCoroutine(WaitForSecondCoroutine(seconds, action, payload));
        }

        /// <summary>
        /// Runs the action after the given number of frames (0: at once).
        /// </summary>
        public static void WaitForFramesAndExec(this MonoBehaviour behaviour, int frames, Action<object[]> action, params object[] payload)
        {
            if (frames <= 0)
            {
                action(payload);
                return;
            }
            behaviour.StartCoroutine(WaitForFramesCoroutine(frames, action, payload));
        }

        /// <summary>
        /// Runs the action when a clip started now is nearly over: offset seconds before its end.
        /// Without a clip the action runs at once.
        /// </summary>
        public static void WaitForAudioAndExec(this MonoBehaviour behaviour, AudioClip clip, Action action, float offset = 0f)
        {
            float seconds = clip != null ? Mathf.Max(0f, clip.length - offset) : 0f;
            behaviour.StartCoroutine(WaitForSecondCoroutine(seconds, _ => action(), null));
        }

        private static IEnumerator WaitForSecondCoroutine(float seconds, Action<object[]> action, object[] payload)
        {
            if (seconds > 0f)
            {
                yield return new WaitForSeconds(seconds);
            }
            action(payload);
        }

        private static IEnumerator WaitForFramesCoroutine(int frames, Action<object[]> action, object[] payload)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            action(payload);
        }
    }
}
