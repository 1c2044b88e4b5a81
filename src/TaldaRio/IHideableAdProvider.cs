namespace TaldaRio
{
	/// <summary>
	/// An ad provider that can take its ad off the screen.
	/// </summary>
	public interface IHideableAdProvider
	{
		void HideAd();
	}
}
