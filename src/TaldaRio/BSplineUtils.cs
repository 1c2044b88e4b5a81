using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// One cubic curve of a BSpline, from its four control points: p0 and p3 are the ends, p1 and
    /// p2 pull the curve towards them. t runs from 0 (p0) to 1 (p3).
    /// </summary>
    public static class BSplineUtils
    {
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        /// <summary>
        /// The curve's velocity at t (its derivative by t).
        /// </summary>
        public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;
            return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }
    }
}
