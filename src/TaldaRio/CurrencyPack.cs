namespace TaldaRio
{
    /// <summary>
    /// The currency-pack lists of the coins and credits buttons, as sent in "ct" by
    /// GameClient.RequestCurrencyPacks.
    /// </summary>
    public class CurrencyPack
    {
        public const int COINS__ = (int)CurrencyType.Coins;
        public const int CREDITS_ = (int)CurrencyType.Credits;
    }
}
