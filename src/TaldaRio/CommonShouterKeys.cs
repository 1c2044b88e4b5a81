namespace TaldaRio
{
    /// <summary>
    /// Sound keys every game has; the names are the keys (matched without case).
    /// </summary>
    public enum CommonShouterKeys
    {
        ButtonClick,
        LobbyBgMusic,
        InGameBgMusic,
        BackgroundMusic,
        BackgroundMusicGame,
    }
}
