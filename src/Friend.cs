/*
 * Holds one friend or ranking entry for the game's social lists and orders such entries for
 * display. Each constructor reads a different source: a keyed SFS object through UpdateFriend, a
 * positional ranking array, a positional online-list array, or a FriendExtract. Fields that a
 * source lacks get fixed defaults. CompareWeekPoints puts online friends ahead of offline ones and
 * falls back to CompareRankingWeekPoints, which orders by points.
 */
using System;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;

public class Friend
{
    /// <summary>
    /// Rank stays 0 here; Online and Room get placeholders that UpdateFriend then overwrites from
    /// the object.
    /// </summary>
    public Friend(ISFSObject parameters)
    {
        Rank = 0;
        Online = false;
        Room = null;
        UpdateFriend(parameters);
    }

    /// <summary>
    /// Ranking row: pos becomes Rank, index 0 is the platform id, 1 the name used for both names, 3
    /// week points, 4 level, 5 total points and 6 the Talsavik id; index 2 is not read. Ids and
    /// total points are read as long first and retried as int, so either stored type is accepted.
    /// Online stays false, so such a friend sorts as offline.
    /// </summary>
    public Friend(ISFSArray parameters, int pos)
    {
        Rank = pos;
        try
        {
            PlatformId = parameters.GetLong(0);
        }
        catch
        {
            try
            {
                PlatformId = parameters.GetInt(0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        var name = parameters.GetUtfString(1);
        Nickname = name;
        Realname = name;
        WeekPoints = parameters.GetInt(3);
        Level = parameters.GetInt(4);
        try
        {
            TotalPoints = parameters.GetLong(5);
        }
        catch
        {
            try
            {
                TotalPoints = parameters.GetInt(5);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        try
        {
            TalsavikId = parameters.GetLong(6);
        }
        catch
        {
            try
            {
                TalsavikId = parameters.GetInt(6);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        return;
    }

	/// <summary>
	/// Online-list row: index 6 is the Talsavik id, 3 the platform id, 1 the nickname with a fixed
	/// fallback, and 8 the level. The friend is marked online with an empty Room object, so
	/// CompareWeekPoints treats it as having a room and reads its "g" flag.
	/// </summary>
	public Friend(ISFSArray friend)
	{
		TalsavikId = friend.GetLong(6);
		PlatformId = friend.GetLong(3);
		Nickname = friend.GetString(1, "Nick_not_found");
		Realname = Nickname;
		Online = true;
		Level = friend.GetInt(8);
        WeekPoints = 0;
        TotalPoints = 0;
		Coins = 0;
		Achievements = 0;
		Room = new SFSObject();
        Server = 0;
	}
    public Friend(FriendExtract friend)
    {
        var user = friend.Relationship.User;
        TalsavikId = user.Id;
        PlatformId = -1;
        Nickname = user.Nickname ?? user.RealName ?? "A JohnDoe";
        Realname = user.RealName;
        // Online is true only when the friend has a server and its video game id equals the
        // running client's IdVideoGame. A friend on another game or without a server is offline.
        var same_app = friend.VideoGame != null && friend.VideoGame.Id == PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.IdVideoGame;
        Online = friend.Server == null ? false : same_app;
        Level = 0;
        WeekPoints = 0;
        TotalPoints = 0;
        Coins = 0;
        Achievements = 0;
        Room = new SFSObject();
        Server = friend.Server == null ? (short)0 : friend.Server.Id;
    }
    public int Rank { get; private set; }
    public long TalsavikId { get; private set; }
    public long PlatformId { get; private set; }
    public string Nickname { get; private set; }
    public string Realname { get; private set; }
    public bool Online { get; set; }
    public int Level { get; private set; }
    public long WeekPoints { get; private set; }
    public long TotalPoints { get; private set; }
    public long Coins { get; private set; }
    public int Achievements { get; private set; }
    public ISFSObject Room { get; private set; }
    public short Server { get; private set; }

    /// <summary>
    /// Array "p" holds week points at 0, level at 1 and total points at 2. A
    /// missing "server" value gives -1.
    /// </summary>
    public void UpdateFriend(ISFSObject parameters)
    {
        TalsavikId = parameters.GetLong("id");
        PlatformId = parameters.GetLong("f");
        Nickname = parameters.GetString("nickname", TalsavikId + string.Empty);
        Realname = parameters.GetString("realName", Nickname);
        Online = parameters.GetBool("online");
        Level = Convert.ToInt32(parameters.GetLongArray("p").GetValue(1));
        WeekPoints = Convert.ToInt64(parameters.GetLongArray("p").GetValue(0));
        TotalPoints = (long) parameters.GetLongArray("p").GetValue(2);
        Coins = parameters.GetLong("coinsl");
        Achievements = parameters.GetInt("achievement");
        Room = parameters.GetSFSObject("r");
        Server = parameters.GetShort("server", -1);
        return;
    }

    /// <summary>
    /// Sets exactly the same fields as the FriendExtract constructor, so a refreshed instance ends
    /// in the state a new one would have; edits to one should be mirrored in the other.
    /// </summary>
    public void UpdateFriend(FriendExtract friend)
    {
        var user = friend.Relationship.User;
        TalsavikId = user.Id;
        PlatformId = -1;
        Nickname = user.Nickname ?? user.RealName ?? "A JohnDoe";
        Realname = user.RealName;
        var same_app = friend.VideoGame != null && friend.VideoGame.Id == PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.IdVideoGame;
        Online = friend.Server == null ? false : same_app;
        Level = 0;
        WeekPoints = 0;
        TotalPoints = 0;
        Coins = 0;
        Achievements = 0;
        Room = new SFSObject();
        Server = friend.Server == null ? (short)0 : friend.Server.Id;
    }

    /// <summary>
    /// Orders by week points, then total points, both descending. Ties are broken by Realname
    /// ascending, a missing one first.
    /// </summary>
    public int CompareRankingWeekPoints(Friend otherObject)
    {
        // Example: A with 10 week points and B with 5 gives 5.CompareTo(10), a negative value, so
        // A sorts first. Comparing the other object against this one is what makes both point
        // levels descending.
        if (WeekPoints == otherObject.WeekPoints)
        {
            if (TotalPoints == otherObject.TotalPoints)
            {
                return string.Compare(Realname, otherObject.Realname);
            }
            return otherObject.TotalPoints.CompareTo(TotalPoints);
        }
        return otherObject.WeekPoints.CompareTo(WeekPoints);
    }

    /// <summary>
    /// Online friends come before offline ones, and offline pairs go straight to points. Among
    /// online friends, one with a Room precedes one without. Among those with rooms, one whose "g"
    /// flag is false precedes one whose flag is true, and then points decide.
    /// </summary>
    public int CompareWeekPoints(Friend otherObject)
    {
        if (Online && !otherObject.Online)
            return -1;
        if (!Online && otherObject.Online)
            return 1;
        if (!Online)
            return CompareRankingWeekPoints(otherObject);
        if (Room != null && otherObject.Room == null)
            return -1;
        if (Room == null && otherObject.Room != null)
            return 1;
        if (Room != null)
        {
            var isPlaying = Room.GetBool("g");
            var otherIsPlaying = otherObject.Room.GetBool("g");
            if (!isPlaying && otherIsPlaying)
                return -1;
            if (isPlaying && !otherIsPlaying)
                return 1;
            return CompareRankingWeekPoints(otherObject);
        }
        return CompareRankingWeekPoints(otherObject);
    }
}
