using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Scales the target's local x and y to the given values (or multiplies them when relative);
	/// z is left as it is. One value scales x and y alike.
	/// </summary>
	public class NodeActionScaleTo : NodeAction
	{
		private readonly float scaleX;
		private readonly float scaleY;
		private readonly bool relative;
		private Vector3 start;
		private Vector3 end;

		public NodeActionScaleTo(float duration, float scale, bool relative = false, Interpolator interpolator = null)
			: this(duration, scale, scale, relative, interpolator)
		{
		}

		public NodeActionScaleTo(float duration, float scaleX, float scaleY, bool relative = false, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.scaleX = scaleX;
			this.scaleY = scaleY;
			this.relative = relative;
		}

		protected override void OnRun()
		{
			start = Target.localScale;
			end = relative ? new Vector3(start.x * scaleX, start.y * scaleY, start.z) : new Vector3(scaleX, scaleY, start.z);
		}

		protected override void OnStep(float eased)
		{
			Target.localScale = Lerp(start, end, eased);
		}
	}
}
