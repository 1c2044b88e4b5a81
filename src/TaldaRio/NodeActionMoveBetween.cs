using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Moves the target from one anchor to another, reading the anchors every update so it
	/// follows them if they move. World positions are used unless local is set. Percent tells
	/// where the target is between the two (0 at from, 1 at to), e.g. for a power meter.
	/// </summary>
	public class NodeActionMoveBetween : NodeAction
	{
		private readonly Transform from;
		private readonly Transform to;
		private readonly bool local;

		public NodeActionMoveBetween(float duration, Transform from, Transform to, bool local = false, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.from = from;
			this.to = to;
			this.local = local;
		}

		public float Percent
		{
			get { return Mathf.Clamp01(Ease(Progress)); }
		}

		protected override void OnStep(float eased)
		{
			if (from == null || to == null)
			{
				return;
			}

			if (local)
			{
				Target.localPosition = Lerp(from.localPosition, to.localPosition, eased);
			}
			else
			{
				Target.position = Lerp(from.position, to.position, eased);
			}
		}
	}
}
