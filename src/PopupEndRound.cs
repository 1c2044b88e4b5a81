/*
 * Shows the score table at the end of a round, either one row per player or two partner teams, and
 * closes itself when a countdown runs out. Init turns the active player boxes and the server's
 * per-round score array into PlayerPoints through SetPlayers. It then hides whichever of the
 * "Normal" or "Pair" layouts is not used and fills the other through InitWidgets. The
 * remainingTime field links Init, which sets it, to OnUpdate, which counts it down each frame and
 * closes the popup at zero. Between rounds the continue button is hidden; at game end the
 * countdown label is hidden instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TaldaRio;
using UnityEngine;
using System.Diagnostics.CodeAnalysis;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule",
    Justification = "FxCop equivalent warning")]
[SuppressMessage("Gendarme.Rules.Correctness", "EnsureLocalDisposalRule", Justification = "FxCop equivalent warning")]
public class PopupEndRound : Popup
{
    /// <summary>
    /// Seconds left before the popup closes itself. The 20 is used only if neither Init overload
    /// runs, since both overwrite it.
    /// </summary>
    private float remainingTime = 20f;

    public PopupEndRound()
    {
    }

    /// <summary>
    /// Wires the close button, if the layout has one, to Close; the null check lets a layout
    /// without a ButtonClose still load.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        Button btnClose = this.GetChildButton("ButtonClose");
        if (btnClose != null)
        {
            btnClose.OnTouched += delegate { this.Close(); };
        }
        
        this.Closable = false;
        this.isStackable = false;
    }

    /// <summary>
    /// In pairs mode, numRound must not exceed the number of rounds in finalPointsPerRound, because
    /// InitPairLabels reads each player's RoundPoints up to numRound.
    /// </summary>
    public void Init(List<GameObject> playerBoxes, int numRound, bool endGame, Sfs2X.Entities.Data.ISFSArray finalPointsPerRound, int[] finalPoints, int inBetweenRoundsTime, bool pairs)
    {
        this.GetChildLabel("LabelNumRounds").text = numRound.ToString(CultureInfo.InvariantCulture);

        // Without pairs the players are sorted ascending by final points. With pairs they keep
        // seat order, so GetOrderedPairPlayerList can team seat 0 with seat 2 and seat 1 with seat
        // 3.
        List<PlayerPoints> players = this.SetPlayers(playerBoxes, finalPointsPerRound, finalPoints, !pairs);
        // Deactivates the layout not in use before InitWidgets activates the chosen one.
        this.transform.FindChild(pairs ? "Normal" : "Pair").gameObject.SetActive(false);
        this.InitWidgets(this.transform.FindChild(pairs ? "Pair" : "Normal").gameObject.GetComponent<Node>(), players, numRound, pairs);
        if (!endGame)
        {
            // hide continue button & set time to remove
            this.GetChildButton("ButtonClose").gameObject.SetActive(false);
            // The countdown reaches zero after about inBetweenRoundsTime seconds, and OnUpdate
            // then closes the popup.
            this.remainingTime = inBetweenRoundsTime;
        }
        else
        {
            this.GetChildLabel("LabelRemainingTime").gameObject.SetActive(false);
            // At game end the player leaves through ButtonClose, which OnAwake wires to Close; the
            // 1000 s countdown still runs and closes the popup if it ever reaches zero.
            this.remainingTime = 1000f;
        }
    }

    /// <summary>
    /// Same flow as the overload above; only the direction in which the players are sorted differs.
    /// </summary>
    public void Init(List<GameObject> playerBoxes, int numRound, bool endGame, Sfs2X.Entities.Data.ISFSArray finalPointsPerRound, int[] finalPoints, int inBetweenRoundsTime, bool pairs, bool inverseSort)
    {
        this.GetChildLabel("LabelNumRounds").text = numRound.ToString(CultureInfo.InvariantCulture);

        // This overload sorts highest first, except for pairs. inverseSort is not read by the
        // callee.
        List<PlayerPoints> players = this.SetPlayers(playerBoxes, finalPointsPerRound, finalPoints, inverseSort, !pairs);
        this.transform.FindChild(pairs ? "Normal" : "Pair").gameObject.SetActive(false);
        this.InitWidgets(this.transform.FindChild(pairs ? "Pair" : "Normal").gameObject.GetComponent<Node>(), players, numRound, pairs);
        if (!endGame)
        {
            // hide continue button & set time to remove
            this.GetChildButton("ButtonClose").gameObject.SetActive(false);
            this.remainingTime = inBetweenRoundsTime;
        }
        else
        {
            this.GetChildLabel("LabelRemainingTime").gameObject.SetActive(false);
            this.remainingTime = 1000f;
        }
    }

    [SuppressMessage("Microsoft.Design", "CheckForNullBeforeCasting", Justification = "False positive")]
    private void InitWidgets(Node node, List<PlayerPoints> players, int numRound, bool pairs)
    {
        // init player widgets
        node.gameObject.SetActive(true);

        if (pairs)
        {
            // Needs four players in seat order, because GetOrderedPairPlayerList indexes players 0
            // to 3.
            List<Pair<PlayerPoints, PlayerPoints>> pairPlayers = this.GetOrderedPairPlayerList(players);
            InitPairLabels(node, pairPlayers, numRound);

            // Two teams, each with two player widgets under "Pair0" and "Pair1".
            for (int numPair = 0; numPair < 2; numPair++)
            {
                node.GetChildWidget<EndRoundPlayerWidget>("Pair" + numPair + "/WidgetPlayer0").Init(pairPlayers[numPair].First, numRound, 0.37f, this.defaultZ, true);
                node.GetChildWidget<EndRoundPlayerWidget>("Pair" + numPair + "/WidgetPlayer1").Init(pairPlayers[numPair].Second, numRound, 0.37f, this.defaultZ, true);
            }
        }
        else
        {
            // Four fixed slots, WidgetPlayer1 to WidgetPlayer4; slots beyond players.Count are
            // hidden. With three active players, for example, WidgetPlayer4 is switched off.
            for (int i = 0; i < 4; i++)
            {
                EndRoundPlayerWidget widget = node.GetChildWidget<EndRoundPlayerWidget>("WidgetPlayer" + (i + 1));
                if (i < players.Count)
                {
                    widget.Init(players[i], numRound, 0.37f, this.defaultZ, false);
                }
                else
                {
                    widget.gameObject.SetActive(false);
                }
            }
        }

        // left of screen
        for (int i = 0; i < 3; i++) // max 3 rounds of points
        {
            // The round widgets are looked up on the popup itself, not on the layout node, so both
            // layouts share them.
            EndRoundRoundWidget widget = this.GetChildWidget<EndRoundRoundWidget>("WidgetRound" + (i + 1));
            // The first argument is the slot's offset from the current round: with numRound 2 the
            // three widgets get -1, 0 and 1.
            widget.Init(i + 1 - numRound, players.Count, pairs);
        }
    }

    /// <summary>
    /// Writes each team's summed score for every round played, then the team's summed final total.
    /// </summary>
    private static void InitPairLabels(Node node, List<Pair<PlayerPoints, PlayerPoints>> players, int numRound)
    {
        for (int numRoundLabel = 0; numRoundLabel < numRound; numRoundLabel++)
        {
            for (int numPair = 0; numPair < 2; numPair++)
            {
                // Adding string.Empty turns the int sum into text: partners with 12 and 7 in round
                // 1 show "19".
                node.GetChildLabel("Pair" + numPair + "/LabelPointsRound" + (numRoundLabel + 1)).text = (players[numPair].First.RoundPoints[numRoundLabel] + players[numPair].Second.RoundPoints[numRoundLabel]) + string.Empty;
            }
        }

        for (int numPair = 0; numPair < 2; numPair++)
        {
            node.GetChildLabel("Pair" + numPair + "/LabelTotalPointsValue").text = (players[numPair].First.FinalPoints + players[numPair].Second.FinalPoints) + string.Empty;
        }
    }

    /// <summary>
    /// Builds the two teams from seat order, seat 0 with seat 2 and seat 1 with seat 3, so the list
    /// must hold at least four players in unsorted order.
    /// </summary>
    private List<Pair<PlayerPoints, PlayerPoints>> GetOrderedPairPlayerList(List<PlayerPoints> players)
    {
        List<Pair<PlayerPoints, PlayerPoints>> pairPlayers = new List<Pair<PlayerPoints, PlayerPoints>>(2)
                                                             {
                                                                 new Pair<PlayerPoints, PlayerPoints>(players[0], players[2]),
                                                                 new Pair<PlayerPoints, PlayerPoints>(players[1], players[3]),
                                                             };

        // sorting using pair maximum value
        if (this.gameClient.IdVideoGame == 2)
        {
            // For game id 2 this comparer swaps the roles of x and y compared with the other
            // branch.
            pairPlayers.Sort((x, y) => y.First.CompareTo(y.Second, x.First, x.Second));
        }
        else
        {
            pairPlayers.Sort((x, y) => x.First.CompareTo(x.Second, y.First, y.Second));
        }

        return pairPlayers;
    }

    /// <summary>
    /// Converts player boxes into PlayerPoints classes. Comparer sorts players acording to final points.
    /// </summary>
    /// <param name="playerBoxes">Player boxes list.</param>
    /// <param name="finalPointsPerRound">Final points per round list.</param>
    /// <param name="finalPoints">Final points.</param>
    /// <returns>A player points list.</returns>
    public List<PlayerPoints> SetPlayers(List<GameObject> playerBoxes, Sfs2X.Entities.Data.ISFSArray finalPointsPerRound, int[] finalPoints, bool sort)
    {
        List<PlayerPoints> players = new List<PlayerPoints>(4);
        // Only active boxes are counted. posPlayer counts them, so finalPoints[posPlayer] and the
        // per-round column belong to the nth active box, not to that box's index in playerBoxes.
        int posPlayer = 0;
        foreach (WidgetPlayerBox playerBox in playerBoxes.Where((t) => t.gameObject.activeSelf).Select(t => t.GetComponent<WidgetPlayerBox>()))
        {
            players.Add(new PlayerPoints(playerBox.UserVars.TalsavikId, this.gameClient.GetNickname(playerBox.UserVars.PlayerId), GetPlayerPointsPerRound(posPlayer, finalPointsPerRound), finalPoints[posPlayer]));
            posPlayer++;
        }

        // sorting using final points
        if (sort)
        {
            // Ascending, lowest final points first, e.g. 30, 55, 80.
            players.Sort((x, y) => x.FinalPoints.CompareTo(y.FinalPoints));
        }

        return players;
    }

    public List<PlayerPoints> SetPlayers(List<GameObject> playerBoxes, Sfs2X.Entities.Data.ISFSArray finalPointsPerRound, int[] finalPoints, bool inverseSort, bool sort)
    {
        // Calls the four-argument overload with sort false, so any ordering happens only once,
        // below.
        List<PlayerPoints> players = this.SetPlayers(playerBoxes, finalPointsPerRound, finalPoints, false);
        // When sort is set, the list is re-sorted descending, so the highest final points come first.
        if (sort)
        {
            players.Sort((x, y) => y.FinalPoints.CompareTo(x.FinalPoints));
        }
        return players;
    }

    /// <summary>
    /// Pulls one player's column out of the round-by-seat table. With rounds [10,5,0,3] and
    /// [2,8,1,4] and posPlayer 1, the result is [5,8]; an empty table gives an empty array.
    /// </summary>
    private static int[] GetPlayerPointsPerRound(int posPlayer, Sfs2X.Entities.Data.ISFSArray finalPointsPerRound)
    {
        // [rounds * 4(players)]
        int[] playerPoints = new int[finalPointsPerRound.Size()];
        for (int round = 0; round < finalPointsPerRound.Size(); round++)
        {
            // [4] - points per round
            playerPoints[round] = finalPointsPerRound.GetIntArray(round)[posPlayer];
        }
        return playerPoints;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // Once remainingTime drops to zero or below this block is skipped, so Close runs only
        // once.
        if (remainingTime > 0)
        {
            this.remainingTime -= Time.deltaTime;
            // Whole seconds are truncated and padded to two digits: 7.6 s shows " 00:07". Values
            // of 100 or more show three digits.
            this.GetChildLabel("LabelRemainingTime").text = " 00:" + ((int)this.remainingTime).ToString("D2");
            if (this.remainingTime <= 0)
            {
                // close end round popup
                this.Close();
            }
        }
    }
}
