/*
 * Shows one solo ranking row. Init caches its sprites and labels by child path and draws the
 * player at the row's starting rank. Later UpdateWidget calls swap in whichever player now holds
 * this row's rank.
 */
using UnityEngine;
using TaldaRio;
public class MiniGameRankingBand : MonoBehaviour
{
    #region Attributes
    public MiniGameRanking.RankingPlayer Player;

    tk2dSprite spriteArrow;
    tk2dSprite spriteRank;
    tk2dTextMesh labelPoints;

    Avatar avatar;
    tk2dTextMesh labelUserName;
    tk2dTextMesh labelLevel;

    /// <summary>
    /// The rank currently drawn. It holds 4 until Init replaces it.
    /// </summary>
    int rank = 4;

    /// <summary>
    /// True from Init until the first UpdateLabelsAndAvatar finishes. It forces the arrow and rank
    /// sprite to draw even when the rank matches.
    /// </summary>
    bool init = false;
    #endregion

    #region External
    public void Init(MiniGameRanking.RankingPlayer player, int r)
    {
        init = true;

        spriteArrow = transform.Find("SpriteArrow").GetComponent<tk2dSprite>();
        spriteRank = transform.Find("SpriteRank").GetComponent<tk2dSprite>();
        labelPoints = transform.Find("LabelPoints").GetComponent<tk2dTextMesh>();

        avatar = transform.Find("Avatar").GetComponent<Avatar>();
        labelUserName = transform.Find("LabelUserName").GetComponent<tk2dTextMesh>();
        labelLevel = transform.Find("SpriteLevel/LabelLevel").GetComponent<tk2dTextMesh>();

        rank = r;
      
        UpdateWidget(player, rank, rank == 0);
    }

    public void UpdateWidget(MiniGameRanking.RankingPlayer player, int r, bool rankingUp)
    {
        Player = player;

        SetInfo(r, rankingUp);
    }

    private void SetInfo(int r, bool rankingUp)
    {
        // The arrow and rank sprite are redrawn only on a rank change or the first draw. Labels
        // and avatar are refreshed on every call.
        if (r != rank || init)
        {
            spriteArrow.SetSprite(!rankingUp ? "arrow-down" : "arrow-up");
            rank = r;
            // Sprite names are one-based and two-digit, so rank 0 shows "rank-01".
            spriteRank.SetSprite("rank-" + (rank + 1).ToString("00"));
        }

        UpdateLabelsAndAvatar();
    }

    public void UpdateLabelsAndAvatar()
    {
        labelUserName.text = Player.Points.Nickname;
        labelLevel.text = "" + Player.UserVars.Level;
        // Zero points show as an empty label.
        labelPoints.text = Player.Points.FinalPoints != 0 ? "" + Player.Points.FinalPoints : "";

        // The avatar keeps the sorting layer already set on its renderer.
        avatar.InitImage(Player.UserVars.TalsavikId, 0.33f, 1f, 0.0f, Vector3.zero, avatar.renderer.sortingLayerName, -3);

        if (init)
            init = false;
    }
    #endregion
}
