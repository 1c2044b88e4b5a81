/*
 * Holds the behaviour shared by end-of-game popups: asking for the double-or-nothing status on
 * start, closing when a room join arrives, and sending repeat and exit requests. It also plays the
 * result sound, sets up the share button and follow-up popups, and provides helpers for counting
 * players, loser points and pair ordering. RepeatGame shows a loading popup and requests a repeat,
 * and the ROOM_JOIN subscription then closes this popup when the next room is joined. PopupEndGame
 * calls InitCommon at the end of its Init.
 */
using System.Collections.Generic;
using TaldaRio;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;

public abstract class PopupEndGameBase : Popup
{
    #region implemented abstract members of Popup

    protected override void OnAwake()
    {
        base.OnAwake();

        // Not closable and not stackable. PopupEndGameRound sets isStackable back to true after
        // this runs.
        Closable = false;
        isStackable = false;
    }

    protected override void OnStart()
    {
        base.OnStart();

        gameClient.RequestDoubleOrNothingStatus();
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        SubscribeToServerEvent(SFSEvent.ROOM_JOIN, OnReceivedRoomJoin);
    }

    #endregion

    #region network

    protected void RepeatGame()
    {
        // The loading popup is named PopupCreatingGame and stays up while the repeat request is
        // pending.
        OpenPopup<PopupLoading>(delegate(PopupLoading p)
            { p.SetText(Locales.Instance.Get("PopupLoading.creatingGame"), string.Empty); }, null, "PopupCreatingGame");
        gameClient.RequestRepeat();
    }

    protected void ExitGame()
    {
        gameClient.RequestExitRoom(false);
    }

    /// <summary>
    /// Any room join closes the popup, which covers the join that follows RepeatGame.
    /// </summary>
    protected void OnReceivedRoomJoin(ServerCommand command)
    {
        Close();
    }
    #endregion

    #region Methods

    protected virtual void InitCommon(bool imWinner, long bet, long bag, bool isTie = false)
    {
        AudioManager.Instance.PlaySound(
            imWinner ? "Common/Audio/endgame-win" : "Common/Audio/endgame-lose", -1);

        // "Compartir en facebook" Share with facebook button.
        Button buttonShareFacebook = GetChildButton("ButtonShare");
        buttonShareFacebook.gameObject.SetActive(true);
        // The handler captures imWinner, bet and bag, and posts only after the Facebook login
        // check passes. The title gets the bag on a win or the bet on a loss, plus the game name
        // twice.
        buttonShareFacebook.OnTouched += delegate
            { // Share on facebook title and description depend on game and win/lose.
                if (CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder"))
                {
                    string gameName = Locales.Instance.Get("game.presentationName");
                    string title = Locales.Instance.Get((imWinner ? "PopupEndGame.Win" : "PopupEndGame.Lose") +
                        ".ShareTitle", imWinner ? bag : bet, gameName, gameName);
                    string description =
                        Locales.Instance.Get((imWinner ? "PopupEndGame.Win" : "PopupEndGame.Lose") + ".ShareDescription");

                    FacebookController.PostFeed(title, description);
                }
            };

        if (imWinner)
            gameClient.ShowRatePopup = true;

        ShowEndgamePopups(imWinner);
    }

    protected virtual void ShowEndgamePopups(bool imWinner)
    {
        ISFSObject roomVars = gameClient.GetRoomVariables("r");
        // Reads the rookie flag from the room variable object "r"; only rookie rooms show the
        // extra message.
        bool rookie = roomVars.GetBool("rookie");
        if (rookie)
            ShowMessage(Locales.Instance.Get("RookieMessage.endGame"));

        // Campaign 3 is requested at every game end, then 5 for a win or 6 for a loss, each in its
        // own coroutine.
        StartCoroutine(GameController.GetCurrentScene().ShowCampaigns(3));        
        StartCoroutine(imWinner ? GameController.GetCurrentScene().ShowCampaigns(5) : GameController.GetCurrentScene().ShowCampaigns(6));
    }

    protected int GetNumPlayers(List<GameObject> playerBoxes)
    {
        int numPlayers = 0;
        for (int i = 0; i < playerBoxes.Count; ++i)
        {
            if (playerBoxes[i].activeSelf)
                ++numPlayers;
        }

        return numPlayers;
    }

    /// <summary>
    /// Winners get the given points. Losers get bet times players divided by 100, floored at a
    /// tenth of MinCoinsGame. For example, bet 500 with 4 players gives 20; with MinCoinsGame 300
    /// the floor of 30 applies instead.
    /// </summary>
    protected static long GetPoints(bool imWinner, long points, long bet, int numPlayers)
    {
        if (imWinner)
            return points;

        int minTotalPointsLost = GameClient.Instance.MinCoinsGame / 10;
        long totalPointsLost = (bet * numPlayers) / 100;

        return totalPointsLost >= minTotalPointsLost ? totalPointsLost : minTotalPointsLost;
    }

    protected List<Pair<PlayerPoints, PlayerPoints>> GetOrderedPairPlayerList(List<PlayerPoints> players, bool inverseSort = false)
    {
        // Pairs need four players. Fewer returns an empty list, and players past the fourth are
        // ignored.
        if (players.Count < 4)
            return new List<Pair<PlayerPoints, PlayerPoints>>(0);

        // Opposite seats form each pair: 0 with 2, and 1 with 3.
        List<Pair<PlayerPoints, PlayerPoints>> orderedPlayers = new List<Pair<PlayerPoints, PlayerPoints>>(2)
        {
            new Pair<PlayerPoints, PlayerPoints>(players[0], players[2]),
            new Pair<PlayerPoints, PlayerPoints>(players[1], players[3])
        };

        // Ordena los pares en función de la puntuiación.
        if (inverseSort)
        {
            // The arguments are swapped compared with the other branch, so the two pairs end in
            // the opposite order.
            orderedPlayers.Sort(delegate (Pair<PlayerPoints, PlayerPoints> x, Pair<PlayerPoints, PlayerPoints> y) {
                return  y.First.CompareTo(y.Second, x.First, x.Second);
            });
        }
        else
        {
            orderedPlayers.Sort(delegate (Pair<PlayerPoints, PlayerPoints> x, Pair<PlayerPoints, PlayerPoints> y) {
                return  x.First.CompareTo(x.Second, y.First, y.Second);
            });
        }

        return orderedPlayers;
    }

    #endregion
}
