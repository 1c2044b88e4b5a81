namespace TaldaRio
{
	/// <summary>
	/// Runs its actions one after another on its own target; an action that ends at once lets the
	/// next one start in the same update. It ends when the last one ends.
	/// </summary>
	public class NodeActionSequence : NodeAction
	{
		private readonly NodeAction[] actions;
		private int index;

		public NodeActionSequence(params NodeAction[] actions)
			: base(0f)
		{
			this.actions = actions ?? new NodeAction[0];
		}

		public override void Run()
		{
			base.Run();
			index = 0;
			StartCurrent();
		}

		public override void Update(float deltaSeconds)
		{
			if (HasFinished)
			{
				return;
			}

			if (index < actions.Length)
			{
				actions[index].Update(deltaSeconds);
			}

			while (index < actions.Length && actions[index].HasFinished)
			{
				index++;
				if (index < actions.Length)
				{
					StartCurrent();
					actions[index].Update(0f);
				}
			}

			if (index >= actions.Length && !HasFinished)
			{
				if (IsRepeating)
				{
					index = 0;
					StartCurrent();
				}
				else
				{
					Finish();
				}
			}
		}

		protected override void OnStopped()
		{
			if (index < actions.Length)
			{
				actions[index].Stop(true);
			}
		}

		private void StartCurrent()
		{
			while (index < actions.Length && actions[index] == null)
			{
				index++;
			}

			if (index < actions.Length)
			{
				actions[index].GameObject = GameObject;
				actions[index].Run();
			}
		}
	}
}
