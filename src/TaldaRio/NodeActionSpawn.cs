namespace TaldaRio
{
	/// <summary>
	/// Runs its actions at the same time (the cocos2d name of NodeActionParallel).
	/// </summary>
	public class NodeActionSpawn : NodeActionParallel
	{
		public NodeActionSpawn(params NodeAction[] actions)
			: base(actions)
		{
		}
	}
}
