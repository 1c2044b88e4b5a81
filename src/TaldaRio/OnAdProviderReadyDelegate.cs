namespace TaldaRio
{
	/// <summary>
	/// Raised by an ad provider when it can show ads.
	/// </summary>
	public delegate void OnAdProviderReadyDelegate();
}
