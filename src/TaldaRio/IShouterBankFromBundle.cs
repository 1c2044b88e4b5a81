namespace TaldaRio
{
    /// <summary>
    /// A sound bank whose sounds come from an asset bundle; the bundle's ShouterBankBundle calls
    /// OnBundleDestroyed when it goes away.
    /// </summary>
    public interface IShouterBankFromBundle
    {
        void OnBundleDestroyed();
    }
}
