/*
 * Keeps a live ranking panel for a mini game in one of two layouts: one band per seated player in
 * a solo race, or two bands for fixed seat pairs in a pairs game. Init builds the player list from
 * the seat boxes and spawns the bands, and UpdatePlayerBoxesData adds players who sit down later.
 * UpdateData writes a points array into the PlayerPoints objects that the players share, sorts
 * copies, and hands them to the bands in rank order. The players, playerBoxes and band lists are
 * shared state that Clear resets, and ToggleWidget slides the panel in and out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using System.Linq;

public class MiniGameRanking : Node
{
    #region Attributes
    /// <summary>
    /// Prefabs cloned once per band. Clones go under child pivots named RVirtualBand{n} or
    /// RVirtualBandPair{n}, where n is the current band count.
    /// </summary>
    public GameObject RankingBandWidget;
    public GameObject RankingPairBandWidget;

    GameObject versusIcon;
    /// <summary>
    /// In solo mode this holds only occupied seats, in seat order. In pairs mode it holds exactly
    /// four entries indexed by seat, empty seats included.
    /// </summary>
    List<RankingPlayer> players;
    List<GameObject> playerBoxes;
    List<MiniGameRankingBand> rankingBands;
    List<MiniGameRankingPairBand> rankingPairBands;

    bool visible = false;
    /// <summary>
    /// Chooses whether sorting uses PlayerPoints.CompareTo or ReverseCompareTo.
    /// </summary>
    bool descendent = false;
    bool pairsGame = false;
    /// <summary>
    /// On a community board only the first member of each pair gets points written, and sorting and
    /// display use that member alone.
    /// </summary>
    bool communityBoard = false;
    Vector3 originalPosition;
    #endregion

    #region Classes
    /// <summary>
    /// Pairs a seat's user data with its points and the band index it held after the last update.
    /// Position starts as the seat index.
    /// </summary>
    public class RankingPlayer
    {
        public UserVariables UserVars; //Need it for avatar
        public PlayerPoints Points; //Has userId and points
        public int Position;

        public RankingPlayer(UserVariables vars, PlayerPoints pps, int pos)
        {
            UserVars = vars;
            Points = pps;
            Position = pos;
        }
    }
    #endregion

    #region Node Methods
    protected override void OnAwake()
    {

        // The versus sprite is fetched once here and later shown only for pairs games.
        versusIcon = GetChildSprite("VersusSprite").gameObject;

        players = new List<RankingPlayer>();
        playerBoxes = new List<GameObject>();
        rankingBands = new List<MiniGameRankingBand>();
        rankingPairBands = new List<MiniGameRankingPairBand>();

        base.OnAwake();
    }

    protected override void OnStart()
    {
        originalPosition = transform.localPosition;

        GetButton("ButtonMiniGameRanking").OnTouched = _ => ToggleWidget();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Drops empty seats (TalsavikId 0) while keeping seat order, so the index here matches the
    /// order of the points array.
    /// </summary>
    private List<RankingPlayer> CollapsePlayers()
    {
        var res = new List<RankingPlayer>();

        for (var k = 0; k < players.Count; k++)
        {
            var player = players[k];

            if (player.UserVars.TalsavikId == 0)
                continue;

            res.Add(player);
        }

        return res;
    }

    private static RankingPlayer CreatePlayerFromUserVars(UserVariables userVars, int i)
    {
        // Starts with an empty per-round array and zero final points. The nickname is resolved
        // from PlayerId, while the points are keyed by TalsavikId.
        var pp = new PlayerPoints(userVars.TalsavikId, PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetNickname(userVars.PlayerId), new int[] { }, 0);
        return new RankingPlayer(userVars, pp, i);
    }

    void AddBand(RankingPlayer player)
    {
        // If the scene has no pivot for the next index, the player stays in players without a
        // band. UpdateData only walks rankingBands.
        var virtualPivot = GetChildTransform("RVirtualBand" + rankingBands.Count);

        if (virtualPivot == null)
            return;

        var band = Instantiate(RankingBandWidget) as GameObject;
        band.transform.parent = virtualPivot;

        UpdateSortingOrder();
       
        // The local position is zeroed after reparenting so the band sits exactly on its pivot.
        // The scale is copied from the pivot.
        band.transform.localPosition = Vector2.zero;
        band.transform.localScale = virtualPivot.localScale;

        var script = band.GetComponent<MiniGameRankingBand>();
        // The band's starting rank is the count before it is added, so the first band gets rank 0.
        script.Init(player, rankingBands.Count);

        rankingBands.Add(script);

    }

    void AddPairBand(Pair<RankingPlayer, RankingPlayer> bandPlayers)
    {
        var virtualPivot = GetChildTransform("RVirtualBandPair" + rankingPairBands.Count);

        var band = Instantiate(RankingPairBandWidget) as GameObject;
        band.transform.parent = virtualPivot;

        UpdateSortingOrder();

        band.transform.localPosition = Vector2.zero;
        band.transform.localScale = virtualPivot.localScale;

        var script = band.GetComponent<MiniGameRankingPairBand>();
        script.Init(bandPlayers, communityBoard, rankingPairBands.Count);

        rankingPairBands.Add(script);
    }
    #endregion

    #region External
    public void Init(List<GameObject> boxes, bool descendentSort, bool isCommunityBoard, bool isPairsGame)
    {
        // Clear destroys old bands and swaps in new lists. The caller's boxes list is then kept by
        // reference, not copied.
        Clear();
        playerBoxes = boxes;
        descendent = descendentSort;
        communityBoard = isCommunityBoard;
        pairsGame = isPairsGame;

        versusIcon.SetActive(pairsGame);

        if(pairsGame)
        {
            //We use 4 because it may happen one of the players finishes the game first and that at this moment the whole board hasn't said hi yet
            for (var i = 0; i < 4; i++)
            {
                // Requires at least four boxes. Empty seats still get a RankingPlayer, which
                // UpdatePlayerBoxesData can later replace at the same index.
                var vars = playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().UserVars;
                var player = CreatePlayerFromUserVars(vars, i);
                players.Add(player);
            }

            //Ok, this is made assuming people entered in order.
            //For this game sits are relevant, being:
            // 0 1
            // 2 3
            var pair1 = new Pair<RankingPlayer, RankingPlayer>(players[0], players[2]);
            var pair2 = new Pair<RankingPlayer, RankingPlayer>(players[1], players[3]);

            //Prior to showing the widget we need to set its data.
            AddPairBand(pair1);
            AddPairBand(pair2);
        }
        else
        {
            //Generate data properly for normal race
            for (var i = 0; i < playerBoxes.Count; ++i)
            {
                var vars = playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().UserVars;
                // Empty seats are skipped, so players stays collapsed. Position keeps the seat
                // index i, not the list index.
                if (vars.TalsavikId == 0)
                    continue;

                var player = CreatePlayerFromUserVars(vars, i);
                players.Add(player);

                //Prior to showing the widget we need to set its data.
                AddBand(player);
            }
        }
    }

    public void UpdateData(int[] playerPoints)
    {
        if (pairsGame)
        {
            UpdatePairsGameData(playerPoints);
            return;
        }

        // Points are matched to occupied seats in seat order. For example, seats [A, empty, B, C]
        // with points [5,9,2] give A=5, B=9 and C=2.
        var cpls = CollapsePlayers();

        for (var i = 0; i < cpls.Count; i++)
        {
            // Players beyond the end of the points array keep their previous FinalPoints.
            if (i >= players.Count || i >= playerPoints.Count())
                continue;

            cpls[i].Points.FinalPoints = playerPoints[i];
        }

        var ordered = new List<RankingPlayer>();

        for (var i = 0; i < cpls.Count; i++)
        {
            var player = cpls[i];

            if (player == null)
            {
                Debug.LogError("UpdateData MiniGameRanking, null player!");
                break;
            }

            // Each copy shares the PlayerPoints object but carries its own Position. The copies
            // handed to bands keep the old rank, while the entries in players receive the new one
            // below.
            var aux = new RankingPlayer(player.UserVars, player.Points, player.Position);
            ordered.Add(aux);
        }

        if (descendent)
            ordered.Sort((x, y) => x.Points.CompareTo(y.Points));
        else
            ordered.Sort((x, y) => x.Points.ReverseCompareTo(y.Points));

        for (var i = 0; i < rankingBands.Count; i++)
        {
            // The arrow points up when the new index is below the previous one. A player at
            // Position 2 who is now at i=0 gets true.
            rankingBands[i].UpdateWidget(ordered[i], i, i < ordered[i].Position);
            // Stores the new index for the next update's comparison; matches by TalsavikId because
            // the order of ordered differs from players.
            players.Find(player => player.UserVars.TalsavikId == ordered[i].UserVars.TalsavikId).Position = i;
        }
    }

    void UpdatePairsGameData(int[] playerPoints)
    {
        // Pairs are rebuilt from table positions rather than list order: table seats 0 and 2 form
        // the first pair, and 1 and 3 the second.
        var pairs = new List<Pair<RankingPlayer, RankingPlayer>>(2);
        pairs.Add(new Pair<RankingPlayer, RankingPlayer>(GetPlayerAtTablePosition(0), GetPlayerAtTablePosition(2)));
        pairs.Add(new Pair<RankingPlayer, RankingPlayer>(GetPlayerAtTablePosition(1), GetPlayerAtTablePosition(3)));

        // The array layout is [first of pair 1, first of pair 2, second of pair 1, second of pair
        // 2]. Only the first two entries are read on a community board.
        pairs[0].First.Points.FinalPoints = playerPoints[0];
        pairs[1].First.Points.FinalPoints = playerPoints[1];

        if(!communityBoard)
        {
            pairs[0].Second.Points.FinalPoints = playerPoints[2];
            pairs[1].Second.Points.FinalPoints = playerPoints[3];
        }

        // As in solo mode, copies share the PlayerPoints objects, so sorting leaves players
        // untouched.
        var orderedPairs = pairs.Select(pair => new Pair<RankingPlayer, RankingPlayer>(new RankingPlayer(pair.First.UserVars, pair.First.Points, pair.First.Position), 
                                                                                        new RankingPlayer(pair.Second.UserVars, pair.Second.Points, pair.Second.Position))).ToList();

        if (!communityBoard)
        {
            if (descendent)
                orderedPairs.Sort((x, y) => x.First.Points.CompareTo(x.Second.Points, y.First.Points, y.Second.Points));
            else
                orderedPairs.Sort((x, y) => x.First.Points.ReverseCompareTo(x.Second.Points, y.First.Points, y.Second.Points));
        }
        else
        {
            if (descendent)
                orderedPairs.Sort((x, y) => x.First.Points.CompareTo(y.First.Points));
            else
                orderedPairs.Sort((x, y) => x.First.Points.ReverseCompareTo(y.First.Points));
        }

        for (var i = 0; i < rankingPairBands.Count; i++)
        {
            // Only the top band gets the up arrow. Every other band shows down.
            rankingPairBands[i].UpdateWidget(orderedPairs[i], i, i == 0);
        }
    }

    /// <summary>
    /// Returns the player whose seat box reports the given table position, using the box's list
    /// index. If no box matches, it falls back to players[index].
    /// </summary>
    RankingPlayer GetPlayerAtTablePosition(int index)
    {
        var i = 0;
        foreach (var box in playerBoxes)
        {
            if (box.GetComponent<WidgetSmallPlayerBox>().TablePosition == index)
                return players[i];

            i++;
        }

        return players[index];
    }

    private void ToggleWidget()
    {
        var position = visible ? originalPosition : GameObject.Find("MiniGameRankingPosition").transform.localPosition;
        RunAction(new NodeActionMoveTo(0.3f, position) { Interpolator = new Interpolator.Fade() });
        visible = !visible;
    }

    /// <summary>
    /// Counts occupied seats across every box passed to Init.
    /// </summary>
    int NumValidPlayers()
    {
        var res = 0;
        for (var i = 0; i < playerBoxes.Count; i++)
        {
            var vars = playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().UserVars;

            if (vars.TalsavikId == 0)
                continue;

            res++;
        }

        return res;
    }

    public void UpdatePlayerBoxesData(WidgetSmallPlayerBox playerBox, int pos)
    {
        // In pairs mode, seats beyond the four created in Init are ignored. Empty seats are
        // ignored in both modes.
        if (pairsGame && pos >= players.Count)
            return;

        if (playerBox.UserVars.TalsavikId == 0)
            return;

        if (!pairsGame)
        {
            // Solo list is collapsed: insert after the listed players seated before pos.
            if (players.Exists(p => p.UserVars.TalsavikId == playerBox.UserVars.TalsavikId))
                return;

            // The insert index counts listed players seated before pos. With [A(seat 0), C(seat
            // 3)], a new player at seat 2 gets index 1, giving [A, B, C], which is the seat order
            // the points array follows.
            var index = 0;
            for (var k = 0; k < pos && k < playerBoxes.Count; k++)
            {
                var seatId = playerBoxes[k].GetComponent<WidgetSmallPlayerBox>().UserVars.TalsavikId;
                if (seatId != 0 && players.Exists(p => p.UserVars.TalsavikId == seatId))
                    index++;
            }

            var newPlayer = CreatePlayerFromUserVars(playerBox.UserVars, pos);
            players.Insert(Math.Min(index, players.Count), newPlayer);
            // The band is appended at the end regardless of seat. UpdateData reassigns players to
            // bands by rank anyway.
            AddBand(newPlayer);
            return;
        }

        // In pairs mode the seat's entry is replaced in place, with Position set to the seat
        // index.
        players[pos] = CreatePlayerFromUserVars(playerBox.UserVars, pos);

        // Once exactly four seats are occupied, both pair bands are destroyed and rebuilt with the
        // new entries.
        if(NumValidPlayers() == 4)
        {
            ClearPairRankings();

            var pair1 = new Pair<RankingPlayer, RankingPlayer>(players[0], players[2]);
            var pair2 = new Pair<RankingPlayer, RankingPlayer>(players[1], players[3]);

            AddPairBand(pair1);
            AddPairBand(pair2);
        }
    }

    public void ClearGameState()
    {
        Clear();
    }

    private void ClearPairRankings()
    {
        if (rankingPairBands != null && rankingPairBands.Count > 0)
        {
            // Bands are destroyed last to first before the list is emptied.
            for (var i = rankingPairBands.Count - 1; i >= 0; i--) {
                Utils.Destroy(rankingPairBands[i].gameObject);
            }
            rankingPairBands.Clear();
        }
    }

    void Clear()
    {
        if (rankingBands != null && rankingBands.Count > 0)
        {
            for (var i = rankingBands.Count - 1; i >= 0; i--) {
                Utils.Destroy(rankingBands[i].gameObject);
            }
            rankingBands.Clear();
        }
        ClearPairRankings();

        // Fresh lists are assigned rather than cleared, so the boxes list a caller passed to Init
        // is not emptied.
        players = new List<RankingPlayer>();
        playerBoxes = new List<GameObject>();
    }
    #endregion
}
