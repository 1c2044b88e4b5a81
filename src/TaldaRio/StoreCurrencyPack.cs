namespace TaldaRio
{
    /// <summary>
    /// The currency types a currency-pack list is asked for with GameClient.RequestCurrencyPacks
    /// ("ct"): the same numbers as CurrencyType.Coins and CurrencyType.Credits.
    /// </summary>
    public class StoreCurrencyPack
    {
        public const int TypeMoney = (int)CurrencyType.Coins;
        public const int TypeCredits = (int)CurrencyType.Credits;
    }
}
