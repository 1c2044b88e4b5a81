namespace TaldaRio
{
    /// <summary>
    /// Marketing campaigns of "campaign.list". A campaign's action carries in "ts" the zone where
    /// it is shown; Scene.ShowCampaigns(zone) opens the campaigns of one zone. The game's own
    /// zones are numbers in the callers (2 game start, 3 end of game, 5 won, 6 lost, 8 and 9 the
    /// coins and credits popups); the lobby's are named here.
    /// </summary>
    public class Campaign
    {
        public static class ShowPosition
        {
            /// <summary> The lobby's main popup; these campaigns are offered once per list. </summary>
            public const int Center = 0;
            public const int LeftTop = 1;
            /// <summary> Shown in the lobby after the player left a game that was running. </summary>
            public const int RetentionGame = 4;
        }
    }
}
