namespace TaldaRio
{
	/// <summary>
	/// The game client's animation manager (AnimationManager&lt;T&gt;): finds animations by key in
	/// its banks and keeps shared sprite clips in step.
	/// </summary>
	public interface IAnimationManager
	{
		AnimBundle.AnimationDefinition GetAnimation(string animationKey);

		int GetCachedFrame(tk2dSpriteAnimationClip clip);

		bool UnregisterBank(AnimationBank bank);
	}
}
