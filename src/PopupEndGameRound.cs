/*
 * A variant of the end-game popup for games played in rounds. It keeps the per-round score array
 * and gives every player its points for each round, which the player and pair widgets show as
 * round columns. It reuses PopupEndGame's Init and only changes how each player is built.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupEndGameRound : PopupEndGame
{
    ISFSArray finalPointsPerRound;

    #region implemented abstract members of Popup

    protected override void OnAwake()
    {
        base.OnAwake();

        Closable = false;
        // Stackable, overriding the false set by PopupEndGameBase.OnAwake.
        isStackable = true;
    }

    #endregion

    #region Methods

    public void Init(bool imWinner, long winnerId, int points, List<GameObject> playerBoxes,
        ISFSArray finalPointsPerRound, int[] finalPoints, long bet, long bag, bool pairs)
    {
        // Must be stored before Init, since AddPlayer reads it while SetPlayers builds the
        // players.
        this.finalPointsPerRound = finalPointsPerRound;

        Init(imWinner, winnerId, points, playerBoxes, finalPoints, bet, bag, pairs);
    }

    public void Init(bool imWinner, long winnerId, int points, List<GameObject> playerBoxes,
        ISFSArray finalPointsPerRound, int[] finalPoints, long bet, long bag, bool pairs, bool inverseSort)
    {
        this.finalPointsPerRound = finalPointsPerRound;

        base.Init(imWinner, winnerId, points, playerBoxes, finalPoints, bet, bag, pairs, inverseSort);
    }

    protected override void AddPlayer(long talsavikId, string nickname, int pos)
    {
        players.Add(new PlayerPoints(talsavikId, nickname, GetPlayerPointsPerRound(pos), finalPoints[pos]));
    }

    /// <summary>
    /// Returns one entry per round, read from that round's int array at the player's position. The
    /// index is clamped to the array, so position 3 in a round array of length 2 reads index 1.
    /// </summary>
    protected int[] GetPlayerPointsPerRound(int posPlayer)
    {
        int[] pointsPerRound = new int[finalPointsPerRound.Size()];
        for (int i = 0; i < finalPointsPerRound.Size(); ++i)
        {
            int[] finalPointsArray = finalPointsPerRound.GetIntArray(i);
            pointsPerRound[i] = finalPointsArray[Mathf.Clamp(posPlayer, 0, finalPointsArray.Length - 1)];
        }

        return pointsPerRound;
    }
    #endregion
}
