/*
 * Shows one pairs ranking row: two avatars, names and levels, plus one shared points label. Init
 * finds these children by name and draws the pair at its starting rank, and UpdateWidget redraws
 * with a new pair and rank. Unlike the solo band, the arrow and rank sprite are redrawn on every
 * call.
 */
using UnityEngine;
using TaldaRio;
public class MiniGameRankingPairBand : Node
{
    #region Attributes
    public Pair<MiniGameRanking.RankingPlayer, MiniGameRanking.RankingPlayer> Players;

    tk2dSprite spriteArrow;
    tk2dSprite spriteRank;
    tk2dTextMesh labelPoints;

    Avatar avatar0;
    Avatar avatar1;

    tk2dTextMesh labelUserName0;
    tk2dTextMesh labelUserName1;
    tk2dTextMesh labelLevel0;
    tk2dTextMesh labelLevel1;

    /// <summary>
    /// When true, only the first member's points are shown, because the ranking writes points only
    /// to first members on a community board.
    /// </summary>
    bool communityBoard;
    #endregion

    #region External
    public void Init(Pair<MiniGameRanking.RankingPlayer, MiniGameRanking.RankingPlayer> players, bool isCommunityBoard, int rank)
    {
        communityBoard = isCommunityBoard;
        spriteArrow = GetChildSprite("SpriteArrow");
        spriteRank = GetChildSprite("SpriteRank");
        labelPoints = GetChildLabel("LabelPoints");

        avatar0 = GetChildAvatar("Avatar0");
        avatar1 = GetChildAvatar("Avatar1");

        labelUserName0 = GetChildLabel("LabelUserName0");
        labelUserName1 = GetChildLabel("LabelUserName1");
        labelLevel0 = GetChildLabel("LabelLevel0");
        labelLevel1 = GetChildLabel("LabelLevel1");

        // The row at rank 0 starts with the up arrow, and every other row starts with the down
        // arrow.
        UpdateWidget(players, rank, rank == 0);
    }

    public void UpdateWidget(Pair<MiniGameRanking.RankingPlayer, MiniGameRanking.RankingPlayer> players, int rank, bool rankingUp)
    {
        Players = players;

        SetInfo(rank, rankingUp);
    }

    private void SetInfo(int rank, bool rankingUp)
    {
        spriteArrow.SetSprite(!rankingUp ? "arrow-down" : "arrow-up");
        // Rank 1 maps to the sprite "rank-02".
        spriteRank.SetSprite("rank-" + (rank + 1).ToString("00"));

        UpdateLabelsAndAvatar();
    }

    public void UpdateLabelsAndAvatar()
    {
        // The pair's points are summed unless this is a community board. For example, 12 and 8
        // show "20", while a community board shows only the first member's 12. A total of zero
        // shows an empty label.
        var points = !communityBoard ? (Players.First.Points.FinalPoints + Players.Second.Points.FinalPoints): Players.First.Points.FinalPoints;
        labelPoints.text = points != 0 ? "" + points : "";

        labelUserName0.text = Players.First.Points.Nickname;
        labelUserName1.text = Players.Second.Points.Nickname;

        labelLevel0.text = "" + Players.First.UserVars.Level;
        labelLevel1.text = "" + Players.Second.UserVars.Level;

        // Both avatars reload on every update, each on its own renderer's sorting layer.
        avatar0.InitImage(Players.First.UserVars.TalsavikId, 0.33f, 1f, 0.0f, Vector3.zero, avatar0.renderer.sortingLayerName, -4);
        avatar1.InitImage(Players.Second.UserVars.TalsavikId, 0.33f, 1f, 0.0f, Vector3.zero, avatar1.renderer.sortingLayerName, -4);
    }
    #endregion
}
