using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Moves the target's local position to a point (or by an offset when relative). A 2D point
	/// leaves the target's z as it is; a 3D point moves z too.
	/// </summary>
	public class NodeActionMoveTo : NodeAction
	{
		private readonly Vector3 position;
		private readonly bool relative;
		private readonly bool keepZ;
		private Vector3 start;
		private Vector3 end;

		public NodeActionMoveTo(float duration, Vector2 position, bool relative = false, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.position = new Vector3(position.x, position.y, 0f);
			this.relative = relative;
			keepZ = true;
		}

		public NodeActionMoveTo(float duration, Vector3 position, bool relative = false, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.position = position;
			this.relative = relative;
		}

		protected override void OnRun()
		{
			start = Target.localPosition;
			end = relative ? start + position : position;
			if (keepZ)
			{
				end.z = relative ? start.z + position.z : start.z;
			}
		}

		protected override void OnStep(float eased)
		{
			Target.localPosition = Lerp(start, end, eased);
		}
	}
}
