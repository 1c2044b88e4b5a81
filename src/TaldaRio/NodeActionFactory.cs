namespace TaldaRio
{
	/// <summary>
	/// Builds the common actions that Node uses.
	/// </summary>
	public static class NodeActionFactory
	{
		/// <summary>
		/// Showing scales the node up to 1 (Node.ShowNode sets it to 0 first); hiding scales it
		/// down to 0 and then deactivates it. Without an interpolator, showing overshoots a little
		/// (back out) and hiding eases out exponentially.
		/// </summary>
		public static NodeAction CreateShowHideNodeAnim(Node node, bool show, float duration, Interpolator interpolator = null)
		{
			if (interpolator == null)
			{
				interpolator = show ? new Interpolator.BackOut() : (Interpolator)Interpolator.Exp10Out;
			}

			var scale = new NodeActionScaleTo(duration, show ? 1f : 0f, false, interpolator);
			if (show)
			{
				return scale;
			}

			return new NodeActionSequence(scale, new NodeActionInvoke(() =>
			{
				if (node != null)
				{
					node.SetActive(false);
				}
			}));
		}
	}
}
