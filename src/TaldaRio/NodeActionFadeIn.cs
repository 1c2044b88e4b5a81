namespace TaldaRio
{
	/// <summary>
	/// Fades the target from its current opacity to fully opaque.
	/// </summary>
	public class NodeActionFadeIn : NodeActionAlphaTo
	{
		public NodeActionFadeIn(float duration, Interpolator interpolator = null)
			: base(duration, 1f, interpolator)
		{
		}
	}
}
