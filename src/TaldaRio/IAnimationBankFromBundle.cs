namespace TaldaRio
{
	/// <summary>
	/// An animation bank whose animations come from an asset bundle; the bundle's AnimBundle calls
	/// OnBundleDestroyed when it goes away.
	/// </summary>
	public interface IAnimationBankFromBundle
	{
		void OnBundleDestroyed();
	}
}
