namespace TaldaRio
{
	/// <summary>
	/// Plays a sound through the AudioManager once, on the action's first update, and ends. The
	/// key is the sound's resource path (e.g. "Common/Audio/game-duel").
	/// </summary>
	public class NodeActionPlaySound : NodeAction
	{
		private readonly string soundKey;
		private readonly float volume;

		public NodeActionPlaySound(string soundKey, float volume = -1f)
			: base(0f)
		{
			this.soundKey = soundKey;
			this.volume = volume;
		}

		protected override void OnStep(float eased)
		{
			var audioManager = PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance();
			if (audioManager != null && !string.IsNullOrEmpty(soundKey))
			{
				audioManager.PlaySound(soundKey, volume);
			}
		}
	}
}
