namespace TaldaRio
{
	/// <summary>
	/// Fades the target from its current opacity to fully transparent.
	/// </summary>
	public class NodeActionFadeOut : NodeActionAlphaTo
	{
		public NodeActionFadeOut(float duration, Interpolator interpolator = null)
			: base(duration, 0f, interpolator)
		{
		}
	}
}
