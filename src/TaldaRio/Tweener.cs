using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Easing curves over t from 0 to 1, giving 0 at t = 0 and 1 at t = 1. EaseIn starts slowly
    /// and speeds up; EaseOut starts fast and slows down.
    /// </summary>
    public static class Tweener
    {
        public enum EasingFunction
        {
            Linear,
            Quad,
            Cubic,
            Quart,
            Quint,
            Sine,
            Expo,
            Circ,
        }

        public static float EaseIn(EasingFunction function, float t)
        {
            t = Mathf.Clamp01(t);
            switch (function)
            {
                case EasingFunction.Quad:
                    return t * t;
                case EasingFunction.Cubic:
                    return t * t * t;
                case EasingFunction.Quart:
                    return t * t * t * t;
                case EasingFunction.Quint:
                    return t * t * t * t * t;
                case EasingFunction.Sine:
                    return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                case EasingFunction.Expo:
                    return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case EasingFunction.Circ:
                    return 1f - Mathf.Sqrt(1f - t * t);
                default:
                    return t;
            }
        }

        /// <summary>
        /// The mirror of EaseIn: EaseOut(t) = 1 - EaseIn(1 - t).
        /// </summary>
        public static float EaseOut(EasingFunction function, float t)
        {
            return 1f - EaseIn(function, 1f - Mathf.Clamp01(t));
        }
    }
}
