using System;

namespace TaldaRio
{
	/// <summary>
	/// Calls a function once, on the action's first update, and ends.
	/// </summary>
	public class NodeActionInvoke : NodeAction
	{
		private readonly Action function;

		public NodeActionInvoke(Action function)
			: base(0f)
		{
			this.function = function;
		}

		protected override void OnStep(float eased)
		{
			if (function != null)
			{
				function();
			}
		}
	}
}
