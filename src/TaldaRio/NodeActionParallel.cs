namespace TaldaRio
{
	/// <summary>
	/// Runs its actions at the same time on its own target and ends when all of them have ended;
	/// with Repeat, it starts them all over again instead.
	/// </summary>
	public class NodeActionParallel : NodeAction
	{
		private readonly NodeAction[] actions;

		public NodeActionParallel(params NodeAction[] actions)
			: base(0f)
		{
			this.actions = actions ?? new NodeAction[0];
		}

		public override void Run()
		{
			base.Run();
			for (int i = 0; i < actions.Length; i++)
			{
				if (actions[i] != null)
				{
					actions[i].GameObject = GameObject;
					actions[i].Run();
				}
			}
		}

		public override void Update(float deltaSeconds)
		{
			if (HasFinished)
			{
				return;
			}

			bool allFinished = true;
			for (int i = 0; i < actions.Length; i++)
			{
				if (actions[i] != null && !actions[i].HasFinished)
				{
					actions[i].Update(deltaSeconds);
					allFinished &= actions[i].HasFinished;
				}
			}

			if (allFinished && !HasFinished)
			{
				if (IsRepeating)
				{
					Run();
				}
				else
				{
					Finish();
				}
			}
		}

		protected override void OnStopped()
		{
			for (int i = 0; i < actions.Length; i++)
			{
				if (actions[i] != null)
				{
					actions[i].Stop(true);
				}
			}
		}
	}
}
