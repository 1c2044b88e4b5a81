using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Moves the target along a spline from its start to its end (world positions), turning it to
	/// face along the path when lookForward is set.
	/// </summary>
	public class NodeActionFollowSpline : NodeAction
	{
		private readonly BSpline spline;
		private readonly bool lookForward;

		public NodeActionFollowSpline(float duration, BSpline spline, bool lookForward = false, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.spline = spline;
			this.lookForward = lookForward;
		}

		protected override void OnStep(float eased)
		{
			if (spline == null)
			{
				return;
			}

			float t = Mathf.Clamp01(eased);
			Vector3 point = spline.GetPoint(t);
			Target.position = point;
			if (lookForward)
			{
				Target.LookAt(point + spline.GetDirection(t));
			}
		}
	}
}
