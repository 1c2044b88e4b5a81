namespace TaldaRio
{
    /// <summary>
    /// Currencies and the other things a price or a reward can be counted in. The numbers are the
    /// ones the server reads as "currencyType" and "ct" (Coins 0, Credits 1); CurrencyTypeConv
    /// maps them for "store.buy", where Points is sent as 254.
    /// </summary>
    public enum CurrencyType
    {
        Coins = 0,
        Credits = 1,
        Exp = 2,
        ItemPack = 3,
        Subscription = 4,
        Points = 5,
    }
}
