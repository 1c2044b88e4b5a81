namespace TaldaRio
{
    /// <summary>
    /// Where an inventory item can be used. Item.ToInt and Item.ScopeFromInt give the numbers the
    /// server uses (Global 0, Lobby 1, Game 2).
    /// </summary>
    public enum ItemScope
    {
        Global,
        Lobby,
        Game,
    }
}
