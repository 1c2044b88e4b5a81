/*
 * Shows the end-of-game result popup: a win or lose background and title, the winner's avatar with
 * coins and points, and either one widget per player or, in pair games, two pair rows with summed
 * points. Init stores the final points first, builds the player list from the active player boxes
 * through SetPlayers and AddPlayer, then fills the per-player or the pair layout, and ends with
 * InitCommon from the base class. OnStart wires the close and continue buttons to ExitGame and
 * RepeatGame. It hides continue in fast, pair, multi-round or private rooms and shows the share
 * button in its place. Subclasses change how each player's points are built by overriding
 * AddPlayer.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Core;
using UnityEngine;

public class PopupEndGame : PopupEndGameBase
{
    // Internal.
    protected int[] finalPoints;
    /// <summary>
    /// Filled by AddPlayer, which appends here. Both Init overloads then reassign it to the list
    /// SetPlayers returns, which is this same instance.
    /// </summary>
    protected List<PlayerPoints> players = new List<PlayerPoints>(4);

    // UI.
    protected Button buttonContinue;

    #region implemented abstract members of Popup

    protected override void OnStart()
    {
        base.OnStart();

        // Close absent popup.
        if (GameController.Instance.CurrentScene.IsPopupOpen<PopupManualAbsent>())
        {
            PopupManualAbsent popup = GameController.Instance.CurrentScene.FindPopup<PopupManualAbsent>();
            popup.Dismiss();
        }

        // Buttons.
        Button buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched += delegate { ExitGame(); };

        buttonContinue = GetChildButton("ButtonContinue");
        buttonContinue.OnTouched += delegate { RepeatGame(); };

        // Continue is kept only for a single-round, non-fast, non-pair, public room; any one of
        // these conditions hides it.
        if (gameClient.GetRoomFast() || gameClient.GetRoomPairs() ||
            gameClient.GetRoomRounds() > 1 || gameClient.GetRoomPrivate())
            HideButtonContinue();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Hides continue and moves the share button to x = 0 in its parent, keeping its y, so it takes
    /// the place continue leaves.
    /// </summary>
    protected void HideButtonContinue()
    {
        buttonContinue.gameObject.SetActive(false);

        GameObject buttonShare = GetChildButton("ButtonShare").gameObject;
        buttonShare.SetActive(true);
        buttonShare.transform.localPosition =
            new Vector2(0, buttonShare.transform.localPosition.y);
    }

    public void Init(bool imWinner, long winnerId, int points, List<GameObject> playerBoxes,
        int[] finalPoints, long bet, long bag, bool pairs)
    {
        GetChildLabel("LabelContinue").text =
            Locales.Instance.Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".ContinueLabel");
        GetChildLabel("LabelShare").text =
            Locales.Instance.Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".ShareLabel");

        // Must be set before SetPlayers runs, because AddPlayer reads finalPoints by player
        // position.
        this.finalPoints = finalPoints;

        InitBackground(imWinner, winnerId, points, bet, bag, GetNumPlayers(playerBoxes), pairs);
        // Non-pair games sort by FinalPoints ascending, lowest first. Pair games keep seat order
        // so GetOrderedPairPlayerList can pair seat 0 with 2 and seat 1 with 3.
        players = SetPlayers(playerBoxes, finalPoints, !pairs);

        if (pairs)
            InitAsPairGame();
        else
            InitAsNonPairGame();

        InitCommon(imWinner, bet, bag);

        if (imWinner)
            gameClient.ShowRatePopup = true;
    }

    /// <summary>
    /// Same as the other Init, but individual players are sorted by points descending, and pair results
    /// are ordered by inverseSort.
    /// </summary>
    public void Init(bool imWinner, long winnerId, int points, List<GameObject> playerBoxes, int[] finalPoints,
                     long bet, long bag, bool pairs, bool inverseSort)
    {
        GetChildLabel("LabelContinue").text =
            Locales.Instance.Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".ContinueLabel");
        GetChildLabel("LabelShare").text =
            Locales.Instance.Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".ShareLabel");

        // Set before SetPlayers for the same reason as in the other overload: AddPlayer reads it.
        this.finalPoints = finalPoints;

        InitBackground(imWinner, winnerId, points, bet, bag, GetNumPlayers(playerBoxes), pairs);
        // Individual games sort by points descending; pair games keep seat order so that
        // GetOrderedPairPlayerList can pair seats.
        players = SetPlayers(playerBoxes, finalPoints, inverseSort, !pairs);

        if (pairs)
            InitAsPairGame(inverseSort);
        else
            InitAsNonPairGame();

        InitCommon(imWinner, bet, bag);

        if (imWinner)
            gameClient.ShowRatePopup = true;
    }

    private void InitAsNonPairGame()
    {
        GetChildGameObject("PairsResult").SetActive(false);
        // There are four fixed widget slots, and slots past the player count are hidden; for
        // example, three players fill WidgetPlayer1 to 3 and hide WidgetPlayer4. The round count
        // is the player's RoundPoints length, which is zero with the base AddPlayer.
        for (int i = 0; i < 4; ++i)
        {
            EndRoundPlayerWidget widget = GetChildWidget<EndRoundPlayerWidget>(
                "WidgetPlayer" + (i + 1));
            if (i < players.Count)
                widget.Init(players[i], players[i].RoundPoints.Length, 0.35f, defaultZ, false);
            else
                widget.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the single-result background and fills the PairsResult node with the pairs from
    /// GetOrderedPairPlayerList. With fewer than four players that list is empty, so no pair row is
    /// filled.
    /// </summary>
    protected virtual void InitAsPairGame()
    {
        transform.FindChild("SpriteBgResults").gameObject.SetActive(false);

        Node pairsResultNode = transform.FindChild("PairsResult").gameObject.GetComponent<Node>();
        pairsResultNode.gameObject.SetActive(true);

        List<Pair<PlayerPoints, PlayerPoints>> orderedPlayers = GetOrderedPairPlayerList(players);
        const float scale = 0.37f;
        for (int i = 0; i < orderedPlayers.Count; ++i)
        {
            // Both partner widgets use the first partner's round count, so the two rows of a pair
            // show the same number of columns.
            pairsResultNode.GetChildWidget<EndRoundPlayerWidget>("Pair" + i +
                "/WidgetPlayer0").Init(orderedPlayers[i].First,
                    orderedPlayers[i].First.RoundPoints.Length, scale, defaultZ, true);
            pairsResultNode.GetChildWidget<EndRoundPlayerWidget>("Pair" + i +
                "/WidgetPlayer1").Init(orderedPlayers[i].Second,
                    orderedPlayers[i].First.RoundPoints.Length, scale, defaultZ, true);

            // With rounds, each round label is the sum of both partners for that round, and the
            // total label is the sum of their final points (120 and 80 show 200). The second
            // partner's array is indexed by the first's length; this is sound because every
            // AddPlayer shown builds all players' arrays with the same length.
            if (orderedPlayers[i].First.RoundPoints.Length > 0)
            { // Finish round results.
                for (int j = 0; j < orderedPlayers[i].First.RoundPoints.Length; ++j)
                {
                    pairsResultNode.GetChildLabel("Pair" + i + "/Labels/LabelPointsRound" + (j + 1)).text =
                        (orderedPlayers[i].First.RoundPoints[j] + orderedPlayers[i].Second.RoundPoints[j]) + string.Empty;
                }

                pairsResultNode.GetChildLabel("Pair" + i + "/Labels/LabelTotalPointsValue").text =
                    (orderedPlayers[i].First.FinalPoints + orderedPlayers[i].Second.FinalPoints) + string.Empty;
            }
            else
            { // finish pairs results
                // Without rounds, only the combined final points are shown, in a separate label.
                pairsResultNode.GetChildLabel("Pair" + i + "/LabelPairPoints").text =
                    (orderedPlayers[i].First.FinalPoints + orderedPlayers[i].Second.FinalPoints) + string.Empty;
            }
        }
    }

    /// <summary>
    /// Same layout as InitAsPairGame, but inverseSort reverses how the two pair rows are ordered.
    /// </summary>
    protected virtual void InitAsPairGame(bool inverseSort)
    {
        transform.FindChild("SpriteBgResults").gameObject.SetActive(false);

        Node pairsResultNode = transform.FindChild("PairsResult").gameObject.GetComponent<Node>();
        pairsResultNode.gameObject.SetActive(true);

        List<Pair<PlayerPoints, PlayerPoints>> orderedPlayers = GetOrderedPairPlayerList(players, inverseSort);
        const float scale = 0.37f;
        for (int i = 0; i < orderedPlayers.Count; ++i)
        {
            pairsResultNode.GetChildWidget<EndRoundPlayerWidget>("Pair" + i +
                "/WidgetPlayer0").Init(orderedPlayers[i].First,
                    orderedPlayers[i].First.RoundPoints.Length, scale, defaultZ, true);
            pairsResultNode.GetChildWidget<EndRoundPlayerWidget>("Pair" + i +
                "/WidgetPlayer1").Init(orderedPlayers[i].Second,
                    orderedPlayers[i].First.RoundPoints.Length, scale, defaultZ, true);

            if (orderedPlayers[i].First.RoundPoints.Length > 0)
            { // Finish round results.
                for (int j = 0; j < orderedPlayers[i].First.RoundPoints.Length; ++j)
                {
                    pairsResultNode.GetChildLabel("Pair" + i + "/Labels/LabelPointsRound" + (j + 1)).text =
                        (orderedPlayers[i].First.RoundPoints[j] + orderedPlayers[i].Second.RoundPoints[j]) + string.Empty;
                }

                pairsResultNode.GetChildLabel("Pair" + i + "/Labels/LabelTotalPointsValue").text =
                    (orderedPlayers[i].First.FinalPoints + orderedPlayers[i].Second.FinalPoints) + string.Empty;
            }
            else
            { // finish pairs results
                pairsResultNode.GetChildLabel("Pair" + i + "/LabelPairPoints").text =
                    (orderedPlayers[i].First.FinalPoints + orderedPlayers[i].Second.FinalPoints) + string.Empty;
            }
        }
    }

    /// <summary>
    /// Switches the background, stars, prize sprite and title to the win or lose variant.
    /// SpriteGirlBoy is optional and is skipped when absent.
    /// </summary>
    private void InitBackground(bool imWinner, long winnerId, int points, long bet,
        long bag, int numPlayers, bool pairs)
    {
        GetComponent<tk2dSprite>().SetSprite(imWinner ? "Caja_fondo_win" : "Caja_fondo_loser");
        GetChildSprite("SpriteBgStars").gameObject.SetActive(imWinner);
        GetChildSprite("SpriteWinnerPrice").gameObject.SetActive(imWinner);

        GetChildLabel("LabelTitle").text = Locales.Instance.Get("PopupEndGame." +
            (imWinner ? "Win" : "Lose") + ".TitleLabel");

        tk2dSprite spriteGirlBoySprite = GetChildSprite("SpriteGirlBoy");
        if (spriteGirlBoySprite != null)
            spriteGirlBoySprite.SetSprite(imWinner ? "chica_ganar" : "gordo_perder");

        InitGamePlayerResults(imWinner, winnerId, points, bet, bag, numPlayers, pairs);
    }

    protected void InitGamePlayerResults(bool imWinner, long winnerId, int points,
        long bet, long bag, int numPlayers, bool pairs = false)
    {
        ShowAvatar(winnerId);

        // A loser sees the bet with a minus sign; a winner sees the bag with a plus sign, halved
        // in pair games. For example, a bag of 1000 in pairs shows +500, and integer division
        // drops an odd unit.
        GetChildLabel("LabelCoins").text =
            !imWinner ? "-" + bet.ToStringLocale() : "+" + (bag / (pairs ? 2 : 1)).ToStringLocale();
        // A leading plus is added for both winners and losers; GetPoints supplies the loser's
        // amount.
        GetChildLabel("LabelPoints").text =
            "+" + GetPoints(imWinner, points, bet, numPlayers).ToStringLocale();
    }

    protected virtual void ShowAvatar(long winnerId)
    {
        Avatar avatar = GetChildAvatar("SpriteAvatarWinner");
        // The avatar image offset is a fraction of the avatar's rendered size. The image is drawn
        // one depth unit from the popup's default z.
        float boundsSizeX = avatar.renderer.bounds.size.x;
        float boundsSizeY = avatar.renderer.bounds.size.y;

        avatar.InitImage(winnerId, 0.9f, 0.9f, 2.8f,
            new Vector2(boundsSizeX * 0.010f, boundsSizeY * 0.045f), "Game popups", defaultZ + 1, null);
    }

    /// <summary>
    /// Adds one PlayerPoints per active box, in box order. posPlayer counts only active boxes, so
    /// boxes [active, inactive, active] map to finalPoints positions 0 and 1.
    /// </summary>
    public List<PlayerPoints> SetPlayers(List<GameObject> playerBoxes, int[] finalPoints, bool sort)
    {
        int posPlayer = 0;
        for (int i = 0; i < playerBoxes.Count; ++i)
        {
            if (playerBoxes[i].activeSelf)
            {
                WidgetPlayerBox widgetPlayerBox = playerBoxes[i].GetComponent<WidgetPlayerBox>();
                AddPlayer(widgetPlayerBox.UserVars.TalsavikId,
                    gameClient.GetNickname(widgetPlayerBox.UserVars.PlayerId), posPlayer);
                ++posPlayer;
            }
        }

        // Ascending by FinalPoints: 30, 120, 75 becomes 30, 75, 120.
        if (sort)
            players.Sort(delegate(PlayerPoints x, PlayerPoints y) { return x.FinalPoints.CompareTo(y.FinalPoints); });

        return players;
    }

    /// <summary>
    /// Builds the list unsorted, then, when sort is true, orders it by FinalPoints descending: 30,
    /// 120, 75 becomes 120, 75, 30.
    /// </summary>
    public List<PlayerPoints> SetPlayers(List<GameObject> playerBoxes, int[] finalPoints, bool inverseSort, bool sort)
    {
        players = SetPlayers(playerBoxes, finalPoints, false);

        if (sort)
            players.Sort(delegate(PlayerPoints x, PlayerPoints y) { return y.FinalPoints.CompareTo(x.FinalPoints); });

        return players;
    }

    /// <summary>
    /// A position outside finalPoints gets 0 final points instead of throwing, and the player gets
    /// an empty round array.
    /// </summary>
    protected virtual void AddPlayer(long talsavikId, string nickname, int pos)
    {
        players.Add(new PlayerPoints(talsavikId, nickname, new int[0],
            pos < 0 || pos >= finalPoints.Length ? 0 : finalPoints[pos]));
    }
    #endregion
}
