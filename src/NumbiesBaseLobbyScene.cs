/*
 * Lobby scene that adds four server event subscriptions to those of the base scene and turns the
 * replies into actions. A "room.play" reply joins the game room it names, a "message" event
 * becomes a localized error popup, and a "room.update" event opens an invite popup when the local
 * user is an unpaid player in a game that has not started. The play handler uses the client cast
 * in OnAwake, so it depends on OnAwake having run first.
 */
using TaldaRio;
using Sfs2X.Core;
using Sfs2X.Entities.Data;

public class NumbiesBaseLobbyScene : BaseLobbyScene
{
    /// <summary>
    /// Set in OnAwake with an "as" cast of the base gameClient, so it is null when that client is
    /// not a NumbiesGameClient.
    /// </summary>
    protected NumbiesGameClient numbiesGameClient;

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        SubscribeToServerEvent("room.play", OnReceivedRoomPlay);
        SubscribeToServerEvent("room.bestOpponents", OnReceivedBestOpponents);
        SubscribeToServerEvent("message", OnReceivedMessage);
        SubscribeToServerEvent("room.update", OnReceivedRoomUpdate);
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        numbiesGameClient = gameClient as NumbiesGameClient;
    }

    private void OnReceivedRoomPlay(ServerCommand command)
    {
        BaseEvent evt = command.SmartFoxEvent;
        SFSObject data = (SFSObject) evt.Params["params"];

        GameData gameData = new GameData(data.GetSFSObject("gameData"));

        // Joins the room by the id of the gameData sent with the reply.
        numbiesGameClient.RequestRoomJoin(gameData.Id);
    }

    private void OnReceivedBestOpponents(ServerCommand command)
    {
    }

    private void OnReceivedMessage(ServerCommand command)
    {
        SFSObject data = (SFSObject) command.SmartFoxEvent.Params["params"];

        // Error key is id * 10 plus handError, so id 3 with handError 2 gives
        // "Numbies.Error32.1". Keys stay distinct only while handError is 0 to 9.
        int idError = data.GetInt("id") * 10;

        if(data.ContainsKey("extra")) {
            ISFSObject extra = data.GetSFSObject("extra");

            if(extra.ContainsKey("handError")) {
                idError += extra.GetInt("handError");
            }
        }

        ShowErrorMessage(idError);
    }

    private void ShowErrorMessage(int idError)
    {
        OpenPopup<PopupError>(p =>
        {
            // The text comes from the Locales singleton, keyed by the combined error id.
            p.SetText(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Numbies.Error" + idError + ".1"));
            p.SetFeedback(PopupError.FeedbackType.Error);
        }, null, null);
    }

    private void OnReceivedRoomUpdate(ServerCommand command)
    {
        BaseEvent evt = command.SmartFoxEvent;
        SFSObject data = (SFSObject) evt.Params["params"];

        GameData gameData = new GameData(data.GetSFSObject("gameData"));

        // When delete is true the update is ignored and no popup opens.
        bool delete = data.GetBool("delete");

        if(!delete) {
            // Because && binds tighter than ||, this holds when the user is player 1 and unpaid,
            // or player 2 and unpaid.
            if(gameData.Player1.Id == gameClient.IdUser && !gameData.Player1.Paid ||
               gameData.Player2.Id == gameClient.IdUser && !gameData.Player2.Paid)
            {
                if (!gameData.Started) {
                    OpenPopup<PopupLobbyInvite>("Numbies/Prefabs/Popups", p =>
                    {
                        p.Init(gameData);
                    }, null, null);
                }
            }
        }
    }
}
