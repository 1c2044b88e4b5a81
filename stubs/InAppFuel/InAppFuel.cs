// Stand-in for the InAppFuel SDK (InAppFuel): the plugin is not active and no game is available.
public static class InAppFuel
{
    public enum GameType
    {
        Slots,
        Scratch
    }

    public static bool PluginActive
    {
        get { return false; }
    }

    public static int GetGameAvailables(GameType gameType)
    {
        return 0;
    }
}
