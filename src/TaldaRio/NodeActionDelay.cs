namespace TaldaRio
{
	/// <summary>
	/// Changes nothing and ends after its duration; used to wait inside a sequence.
	/// </summary>
	public class NodeActionDelay : NodeAction
	{
		public NodeActionDelay(float duration)
			: base(duration)
		{
		}
	}
}
