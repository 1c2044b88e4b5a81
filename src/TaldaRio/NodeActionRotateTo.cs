using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Turns the target in the screen plane to a local z angle in degrees (or by that many degrees
	/// when relative), the short way round unless relative.
	/// </summary>
	public class NodeActionRotateTo : NodeAction
	{
		private readonly float angle;
		private readonly bool relative;
		private float start;
		private float end;

		public NodeActionRotateTo(float duration, float angle, bool relative = false, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.angle = angle;
			this.relative = relative;
		}

		protected override void OnRun()
		{
			start = Target.localEulerAngles.z;
			// The shortest turn: the difference is wrapped into -180 to 180 degrees.
			end = relative ? start + angle : start + (Mathf.Repeat(angle - start + 180f, 360f) - 180f);
		}

		protected override void OnStep(float eased)
		{
			Vector3 euler = Target.localEulerAngles;
			Target.localRotation = Quaternion.Euler(euler.x, euler.y, Lerp(start, end, eased));
		}
	}
}
