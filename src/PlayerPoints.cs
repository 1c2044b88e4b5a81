/// <summary>
/// One player's score row of the end-of-round and end-of-game screens: the points of each round
/// and the final points. The comparers order by final points, ascending for CompareTo and
/// descending for ReverseCompareTo; the four-argument forms compare the sum of a pair with the
/// sum of another pair.
/// </summary>
public class PlayerPoints
{
    public PlayerPoints(long talsavikId, string nickname, int[] roundPoints, int finalPoints)
    {
        TalsavikId = talsavikId;
        Nickname = nickname;
        RoundPoints = roundPoints ?? new int[0];
        FinalPoints = finalPoints;
    }

    public long TalsavikId { get; private set; }

    /// <summary> Empty when the name is not known yet; EndRoundPlayerWidget asks for it then. </summary>
    public string Nickname { get; set; }

    public int[] RoundPoints { get; private set; }

    public int FinalPoints { get; set; }

    public int CompareTo(PlayerPoints other)
    {
        return FinalPoints.CompareTo(other.FinalPoints);
    }

    public int ReverseCompareTo(PlayerPoints other)
    {
        return other.FinalPoints.CompareTo(FinalPoints);
    }

    /// <summary> Compares this player and partner, as a pair, with other and otherPartner. </summary>
    public int CompareTo(PlayerPoints partner, PlayerPoints other, PlayerPoints otherPartner)
    {
        return PairPoints(this, partner).CompareTo(PairPoints(other, otherPartner));
    }

    public int ReverseCompareTo(PlayerPoints partner, PlayerPoints other, PlayerPoints otherPartner)
    {
        return PairPoints(other, otherPartner).CompareTo(PairPoints(this, partner));
    }

    private static int PairPoints(PlayerPoints player, PlayerPoints partner)
    {
        return (player == null ? 0 : player.FinalPoints) + (partner == null ? 0 : partner.FinalPoints);
    }

    public override string ToString()
    {
        return string.Format("PlayerPoints [id={0}, nickname={1}, final={2}, rounds={3}]", TalsavikId, Nickname, FinalPoints, string.Join(",", RoundPoints));
    }
}
