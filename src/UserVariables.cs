using System;
using System.Collections;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
/// A player's values as the game server keeps them. They come from two places:
/// - the SmartFox user variable "uc" of every user (UpdateUser(User)), an array read by position:
///   0 level, 1 coins, 2 credits, 3 Talsavik id, 4 games played, 5 games won, 6 achievements
///   won, 7 achievements total, 8 experience points, 9 points of the next level, 10 percent of
///   the way to the next level, 11 seat; coins, credits, id and points are longs (the id must be,
///   as GameClient.GetTalsavikId reads it), the others ints;
/// - the reply of "lobby.userVariables" (UpdateUser(ServerCommand)): "id" the Talsavik id, "uc"
///   the same array, and optionally "nickname" and "elt", the economic log type of the change
///   that made the server send it (for example LEAVE_EMPTY_GAME).
/// Missing values keep what was there before. An empty seat has PlayerId -1 and TalsavikId 0.
/// </summary>
public class UserVariables
{
    public const string CORE_VARIABLE = "uc";

    private long accumCoins;
    private long accumCredits;

    /// <summary> An empty user in seat z. </summary>
    public UserVariables(int z)
    {
        EmptyUser(z);
    }

    /// <summary> The SmartFox id of the user in the room, -1 for an empty seat. </summary>
    public int PlayerId { get; private set; }
    public long TalsavikId { get; private set; }
    public string NickName { get; private set; }
    /// <summary> The seat in the room. </summary>
    public int Z { get; private set; }
    public int Level { get; private set; }
    public long Coins { get; private set; }
    public long Credits { get; private set; }
    public int GamesPlayed { get; private set; }
    public int GamesWon { get; private set; }
    public int AchievementsWon { get; private set; }
    public int AchievementsTotal { get; private set; }
    /// <summary> Experience points. </summary>
    public long UserPoints { get; private set; }
    /// <summary> The experience points the next level starts at. </summary>
    public long LevelPointsMax { get; private set; }
    /// <summary> From 0 to 100. </summary>
    public int NextLevelPct { get; private set; }
    public string EconomicLogType { get; private set; }

    /// <summary> Resets every value to the empty seat z. </summary>
    public void EmptyUser(int z)
    {
        PlayerId = -1;
        TalsavikId = 0;
        NickName = string.Empty;
        Z = z;
        Level = 0;
        Coins = 0;
        Credits = 0;
        GamesPlayed = 0;
        GamesWon = 0;
        AchievementsWon = 0;
        AchievementsTotal = 0;
        UserPoints = 0;
        LevelPointsMax = 0;
        NextLevelPct = 0;
        EconomicLogType = string.Empty;
        ClearAccumValues();
    }

    /// <summary> Reads the user's name, id and "uc" variable. </summary>
    public void UpdateUser(Sfs2X.Entities.User user)
    {
        if (user == null)
            return;

        PlayerId = user.Id;
        if (!string.IsNullOrEmpty(user.Name))
            NickName = user.Name;

        UserVariable core = user.GetVariable(CORE_VARIABLE);
        if (core != null && !core.IsNull())
            UpdateCore(core.GetSFSArrayValue());
    }

    /// <summary> Reads the reply of "lobby.userVariables". </summary>
    public void UpdateUser(ServerCommand command)
    {
        if (command == null || command.SmartFoxEvent == null || command.SmartFoxEvent.Params == null)
            return;

        ISFSObject parameters = command.SmartFoxEvent.Params["params"] as ISFSObject;
        if (parameters == null)
            return;

        TalsavikId = parameters.GetLong("id", TalsavikId);
        NickName = parameters.GetString("nickname", NickName);
        EconomicLogType = parameters.GetString("elt", string.Empty);
        UpdateCore(parameters.GetArray(CORE_VARIABLE, null));
    }

    private void UpdateCore(ISFSArray core)
    {
        if (core == null)
            return;

        long coins = core.GetLong(1, Coins);
        long credits = core.GetLong(2, Credits);
        // What was won since ClearAccumValues, for example while a purchase was being verified.
        accumCoins += Math.Max(0, coins - Coins);
        accumCredits += Math.Max(0, credits - Credits);

        Level = core.GetInt(0, Level);
        Coins = coins;
        Credits = credits;
        TalsavikId = core.GetLong(3, TalsavikId);
        GamesPlayed = core.GetInt(4, GamesPlayed);
        GamesWon = core.GetInt(5, GamesWon);
        AchievementsWon = core.GetInt(6, AchievementsWon);
        AchievementsTotal = core.GetInt(7, AchievementsTotal);
        UserPoints = core.GetLong(8, UserPoints);
        LevelPointsMax = core.GetLong(9, LevelPointsMax);
        NextLevelPct = Math.Min(100, Math.Max(0, core.GetInt(10, NextLevelPct)));
        Z = core.GetInt(11, Z);
    }

    /// <summary> Forgets the coins and credits counted as won so far. </summary>
    public void ClearAccumValues()
    {
        accumCoins = 0;
        accumCredits = 0;
    }

    /// <summary> Coins, credits and experience are counted; any other currency is never enough. </summary>
    public bool HasEnoughCurrency(CurrencyType currency, long amount)
    {
        switch (currency)
        {
            case CurrencyType.Coins:
                return Coins >= amount;
            case CurrencyType.Credits:
                return Credits >= amount;
            case CurrencyType.Exp:
                return UserPoints >= amount;
        }
        return false;
    }

    /// <summary>
    /// The player's group of the A/B/C tests ("A", "B" or "C"), fixed by the Talsavik id, as the
    /// "testAB.*" global properties are keyed.
    /// </summary>
    public string GetTestABCValue()
    {
        return ((char)('A' + GetTestANIndex(3))).ToString();
    }

    /// <summary>
    /// The player's group of a test with count variants, from 0 to count - 1, fixed by the
    /// Talsavik id. A count below 1 gives 0.
    /// </summary>
    public int GetTestANIndex(int count)
    {
        if (count <= 1)
            return 0;
        return (int)(Math.Abs(TalsavikId) % count);
    }

    public override string ToString()
    {
        return string.Format("UserVariables [playerId={0}, talsavikId={1}, nick={2}, z={3}, level={4}, coins={5}, credits={6}, points={7}]",
            PlayerId, TalsavikId, NickName, Z, Level, Coins, Credits, UserPoints);
    }
}
