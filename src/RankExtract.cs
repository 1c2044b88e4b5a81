/*
 * Copies the fields of one ranking row out of a positional SmartFox array into properties that
 * only this constructor sets, with a default for each index.
 */
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using UnityEngine;

public class RankExtract
{
    public RankExtract(ISFSArray data)
    {
        GlobalId = data.GetLong(6, -1L);
        // ServerId is not read from the array; it is always -1 here.
        ServerId = -1;
        Nickname = data.GetString(1, "Player");
        Level = data.GetInt(4, 0);
        WeekPoints = data.GetInt(3, 0);
        TotalPoints = data.GetInt(5, 0);
    }

    public long GlobalId { get; private set; }

    public int ServerId { get; private set; }

    public string Nickname { get; private set; }

    public int Level { get; private set; }

    public int WeekPoints { get; private set; }

    public int TotalPoints { get; private set; }
}
