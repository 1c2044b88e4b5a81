/*
 * Runs one match screen. The room variables "numbiesStatus" and "step", and the server events
 * "room.update", "w" and "message", feed the board, the scores, turn popups and end-of-game
 * popups. Status updates are queued as they arrive, and OnUpdate works through them one at a time
 * in a coroutine; the numbiesStatusProcessing flag stops a second one from starting while one is
 * running. A pending win result, and after it a pending level-up popup, is handled only when the
 * queue is empty and nothing is running. OnStart builds the persistent state and the board, then
 * schedules FirstStep one second later to load the current room variables into the queue.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;

public class NumbiesGameScene : BaseGameScene {

  /// <summary>
  /// Set in OnStart and again in FirstStep from the oldest queued status; later statuses do not
  /// refresh it.
  /// </summary>
  private GameData roomData;

	private NumbiesGameClient numbiesGameClient;
  private tk2dSprite background;
  private tk2dSprite spriteClock;
	private WidgetGameBoard gameBoard;
	private WidgetGamePoints gamePoints;
  private NumbiesPersistent numbiesPersistent;

  /// <summary>
  /// The last player turn handled by ProcessNumbiesStatus. It stays -1 until the first status
  /// arrives, so the first status counts as a turn change unless its PlayerTurn is also -1.
  /// </summary>
  private int turn = -1;
  private int step;

  /// <summary>
  /// Becomes true when the local player's side is flagged as having left; after that,
  /// OnRoomChangedVariable ignores further status and step changes.
  /// </summary>
  private bool gameLeaved;

  // Parameters
  private List<NumbiesStatus> numbiesStatusQueue;
  /// <summary>
  /// Stored by OnReceivedW and held until the status queue is drained; null means no result is
  /// pending.
  /// </summary>
  private ISFSObject numbiesWinParameters;
  /// <summary>
  /// Stored by the OpenPopupLevelUp override and shown only after the queue and any win result have
  /// been handled.
  /// </summary>
  private SFSObject numbiesLevelUpParameters;

  // Parameters process
  private bool numbiesStatusProcessing;

  // Others
  private bool firstStep = true;
	private bool fast;
  protected override void OnAwake() {
    base.OnAwake();
    numbiesGameClient = gameClient as NumbiesGameClient;

    background = GetChildSprite("Background");
    spriteClock = GetChildSprite("SpriteClock");
    gameBoard = GetChildWidget<WidgetGameBoard>("GameBoard");
    gamePoints = GetChildWidget<WidgetGamePoints>("GamePoints");
    numbiesStatusQueue = new List<NumbiesStatus>();
    numbiesWinParameters = null;
    numbiesLevelUpParameters = null;
	
		if (AspectRatio == TaldaRio.ScreenAspectRatio.Ratio3X4) {
			Vector3 boardScale = gameBoard.transform.localScale;
			// Shrinks the board by 10% on 3:4 screens, e.g. scale 1.0 becomes 0.9.
			float boardScaleX = boardScale.x - (boardScale.x * 0.1f);
			float boardScaleY = boardScale.y - (boardScale.y * 0.1f);
			// The Z scale is reset to 1.0 whatever its earlier value was.
			gameBoard.transform.localScale = new Vector3(boardScaleX, boardScaleY, 1.0f);
		}
  }

  protected override void OnStart() {
    base.OnStart();

    // Must be built before ChangeBackground and gameBoard.Init, which both read it.
    numbiesPersistent = new NumbiesPersistent(
      (SFSObject) numbiesGameClient.GetRoomVariableByName("numbiesPersistent").GetSFSObjectValue());
    // The exit and empty-game popups read it before FirstStep runs.
    roomData = numbiesGameClient.GetVariableNumbiesStatus().GameData;

    ChangeBackground();
    gameBoard.Init(numbiesPersistent);
    gamePoints.Init();
    // The board starts fully blocked; moves are enabled only when a status with State 2 is
    // processed.
    gameBoard.BlockAllNumbies();

		if (LeftCornerMenu) {
			LeftCornerMenu.HasExitGameButton = false;
		}
		
		// The room's fast flag picks the assets, giving "ico-game-fast" or "ico-game-classic", and
		// "Numbies.Duration.Fast" or "Numbies.Duration.Classic".
		spriteClock.SetSprite("ico-game-" + (gameClient.GetRoomFast() ? "fast" : "classic"));
		GetChildLabel("LabelTypeGame").text = Locales.GetInstance().Get("Numbies.Duration." + (gameClient.GetRoomFast() ? "Fast" : "Classic"));

    // Send to first step
    firstStep = true;
    // Invoke looks the method up by its string name, so renaming FirstStep would quietly stop this
    // call.
    Invoke("FirstStep", 1.0f);

    if (LeftCornerMenu) LeftCornerMenu.HasExitGameButton = false;
  }

  /// <summary>
  /// Only modes "M2", "M3" and "M4" load a world collection; any other mode keeps the background
  /// sprite set in the scene.
  /// </summary>
  private void ChangeBackground() {
    switch (numbiesPersistent.mode) {
    case "M2":
      tk2dSpriteCollectionData collectionData2 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BackgroundWorld2Collection");
      background.SetSprite(collectionData2, "background");
      break;
    case "M3":
      tk2dSpriteCollectionData collectionData3 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BackgroundWorld3Collection");
      background.SetSprite(collectionData3, "background");
      break;
    case "M4":
      tk2dSpriteCollectionData collectionData4 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BackgroundWorld4Collection");
      background.SetSprite(collectionData4, "background");
      break;
    }
  }

  private void FirstStep() {
    HandleNumbiesStep(numbiesGameClient.GetRoomVariableByName("step"));
    HandleNumbiesStatus(numbiesGameClient.GetRoomVariableByName("numbiesStatus"));
    // Index 0 is the oldest queued status. It is the one just added only if no variable change
    // arrived during the one-second delay.
    roomData = numbiesStatusQueue[0].GameData;
  }

  protected override void OnUpdate() {
    base.OnUpdate();

    if (!numbiesStatusProcessing) {
      if (numbiesStatusQueue != null && numbiesStatusQueue.Count > 0) {
        // StartCoroutine runs synchronously up to the first yield, so the processing flag is
        // already true before the next frame checks it.
        StartCoroutine(ProcessNumbiesStatus());
      } else if (numbiesWinParameters != null) {
        ProcessNumbiesW();
      } else if (numbiesLevelUpParameters != null) {
        ProcessLevelUp();
      }
    }
  }

  protected override void RegisterServerCommands() {
    base.RegisterServerCommands();
    SubscribeToServerEvent("room.update", OnReceivedRoomUpdate);
    SubscribeToServerEvent("w", OnReceivedW);
    SubscribeToServerEvent("message", OnReceivedMessage);
  }

  protected override void OnRoomChangedVariable(RoomVariable var, string varName) {
    base.OnRoomChangedVariable(var, varName);
    if (!gameLeaved) {
      if (varName.Equals("numbiesStatus")) {
        HandleNumbiesStatus(var);
      } else if (varName.Equals("step")) {
        HandleNumbiesStep(var);
      }
    }
  }

  private void HandleNumbiesStatus(RoomVariable var) {
    NumbiesStatus numbiesStatus = new NumbiesStatus((SFSObject)var.GetSFSObjectValue());
    numbiesStatusQueue.Add(numbiesStatus);
  }

  private IEnumerator ProcessNumbiesStatus() {
    numbiesStatusProcessing = true;
    // The status stays in the queue until processing ends, so OnUpdate sees the queue as non-empty
    // the whole time.
    NumbiesStatus numbiesStatus = numbiesStatusQueue[0];
    
    GameData gameData = numbiesStatus.GameData;

    GetChildLabel("LabelPriceValue").text = gameData.Bag.ToString();

    // The local player is 0 when they are Player1 and 1 otherwise, including when they match
    // neither id.
    playerPosition = numbiesStatus.Player1 == gameClient.GetPlayerTalsavikId() ? 0 : 1;
    
    gamePoints.UpdatePlayers(numbiesStatus.Player1, numbiesStatus.Player2);
    
    // The countdown is set from a status only once; after that, OnReceivedRoomUpdate refreshes it.
    if (firstStep) {
      gamePoints.UpdateTimeRemaining(numbiesStatus.Expires, numbiesStatus.LastUpdate, playerPosition == numbiesStatus.PlayerTurn);
      firstStep = false;
    }

    // The box that animates the selections is the last known turn or, before any turn is known,
    // PlayerTurn - 1. For example, a first status with PlayerTurn 1 uses box 0.
    yield return StartCoroutine(gameBoard.UpdateSelections(numbiesStatus.Selections, gamePoints.GetPlayerBoxPosition(turn != -1 ? turn : numbiesStatus.PlayerTurn - 1), playerPosition == numbiesStatus.PlayerTurn));

    yield return StartCoroutine(gamePoints.UpdatePoints(numbiesStatus.Points1, numbiesStatus.Points2));

    if (numbiesStatus.PlayerTurn != turn) {
      // PlayerTurn 0 shows Player1 as the player whose turn it is; any other value shows Player2
      // first. Each popup holds processing for 3.1 seconds.
      if (numbiesStatus.PlayerTurn == 0) {
        yield return StartCoroutine(OpenPopupChangeTurn(3.1f, numbiesStatus.Player1, numbiesStatus.Player2, numbiesStatus.NextMove));  
      } else {
        yield return StartCoroutine(OpenPopupChangeTurn(3.1f, numbiesStatus.Player2, numbiesStatus.Player1, numbiesStatus.NextMove));  
      }
      turn = numbiesStatus.PlayerTurn;
    }

    gamePoints.UpdatePlayerTurn(numbiesStatus.PlayerTurn, numbiesStatus.NextMove);
    // State 2 is the only state that enables moves, starting from the FromX/FromY cell, and only
    // as IsLocalPlayerTurn allows.
    if (numbiesStatus.State == 2) {
      yield return StartCoroutine(gameBoard.UpdateEnabledNumbies(numbiesStatus.FromX, numbiesStatus.FromY, numbiesStatus.NextMove, IsLocalPlayerTurn(numbiesStatus.PlayerTurn)));
    } else {
      gameBoard.BlockAllNumbies();
    }

    if (gameData != null) {
      gameLeaved = (gameData.Player1.Leave && playerPosition == 0) || (gameData.Player2.Leave && playerPosition == 1);
      if (gameData.Player1 != null) {
        gamePoints.MarkPlayerAway(0, gameData.Player1.Leave);
      }
      if (gameData.Player2 != null) {
        gamePoints.MarkPlayerAway(1, gameData.Player2.Leave);
      }
      if (gameLeaved) {
        OpenPopup<PopupNumbiesEndGame>("Numbies/Prefabs/Popups", (p) => {
          // The local player left, so the popup reports a loss with a reward of minus the game's
          // coins and 0 points.
          p.Init(false, false, gameData.Player1.Id, gameData.Player2.Id, gameData.Player1.Points, gameData.Player2.Points, -gameData.Coins, 0);
        });
      }
    }

    numbiesStatusQueue.Remove(numbiesStatus);
    numbiesStatusProcessing = false;
    yield return null;
  }

  /// <summary>
  /// Waits the full delay whatever display time the popup is given, which holds back the next
  /// status.
  /// </summary>
  private IEnumerator OpenPopupChangeTurn(float delay, long playerId1, long playerId2, int nextMove) {
    OpenPopup<PopupNumbiesChangeTurn>("Numbies/Prefabs/Popups", (p) => {
      p.InitPopup(playerId1, playerId2, nextMove, 1.0f);
    });
    yield return new WaitForSeconds(delay);
  }

  private void HandleNumbiesStep(RoomVariable var) {
    step = var.GetIntValue();
    numbiesGameClient.UpdateStep(step);
  }

  private void UpdatePlayerBoxes(long idPlayer1, long idPlayer2) {
    gamePoints.UpdatePlayers(idPlayer1, idPlayer2);
  }

  protected override void OnLobbyJoin() {
		base.OnLobbyJoin();
		TravelToScene("LobbyScene");
  }

  private void OnReceivedRoomUpdate(TaldaRio.ServerCommand command) {
    Sfs2X.Core.BaseEvent evt = command.SmartFoxEvent;
    SFSObject parameters = (SFSObject)evt.Params["params"];

    GameData gameData = new GameData(parameters.GetSFSObject("gameData"));
    // Ignores updates whose game id is missing or names a room other than the last one joined.
    if (gameData.Id == null || !gameData.Id.Equals(gameClient.GetLastJoinedRoom().Name)) return;

    // A game that finished without starting, where neither side is an occupied Boot slot, shows
    // the leave-empty-game popup.
    if (!gameData.Started && gameData.Finished) {
      if (gameData.Player1.Id == 0 || !gameData.Player1.Boot) {
        if (gameData.Player2.Id == 0 || !gameData.Player2.Boot) {
          ShowLeaveEmptyGamePopup();
        }
      }
    }
    
    // Uses the turn from the last processed status; while turn is -1, the comparison is false.
    gamePoints.UpdateTimeRemaining(gameData.Expires, gameData.LastUpdate, playerPosition == turn);
  }

  private void OnReceivedW(TaldaRio.ServerCommand command) {
    // Counters stop at once, but the result popup waits until the status queue is empty.
    StopAllPlayerCounters();
    numbiesWinParameters = (ISFSObject)command.SmartFoxEvent.Params["params"];
  }

  private void ProcessNumbiesW() {
		gameEnded = true;
		gameStopped = true;
    StopAllPlayerCounters();
    int[] winners = numbiesWinParameters.GetIntArray("w");
    long points = numbiesWinParameters.GetLong("pl");
    long coins = (long) numbiesWinParameters.GetLong("cl");
    NumbiesStatus status = new NumbiesStatus((SFSObject)numbiesWinParameters.GetSFSObject("numbiesStatus"));

    bool imWinner = false,
         tie = false;

    // Defaults to a loss of the game's stake; for example, Coins 50 gives a reward of -50.
    long reward = -status.GameData.Coins;

		// Two or more winners count as a tie that pays "cl". One winner pays only if its index (0
		// or 1) matches the local player's slot. No winners leaves the loss.
		if (winners.Length > 1) {
			imWinner = true;
			tie = true;
			reward = coins;
		} else if (winners.Length > 0) {
			if ((winners[0] == 0 && status.Player1 == gameClient.GetPlayerTalsavikId()) ||
			    (winners[0] == 1 && status.Player2 == gameClient.GetPlayerTalsavikId())) {
				imWinner = true;
				reward = coins;
			}
		}

    OpenPopup<PopupNumbiesEndGame>("Numbies/Prefabs/Popups", (p) => {
      p.Init(imWinner, tie, status.Player1, status.Player2, status.Points1, status.Points2, reward, points);
    });

    // Clearing the result makes OnUpdate handle it once.
    numbiesWinParameters = null;
  }

  /// <summary>
  /// Holds the parameters instead of opening the popup now; ProcessLevelUp shows it later through
  /// the base method.
  /// </summary>
  protected override void OpenPopupLevelUp(SFSObject parameters) {
    numbiesLevelUpParameters = parameters;
  }

  private void ProcessLevelUp() {
    base.OpenPopupLevelUp(numbiesLevelUpParameters);
    numbiesLevelUpParameters = null;
  }

  private void OnReceivedMessage(TaldaRio.ServerCommand command) {
    SFSObject parameters = (SFSObject)command.SmartFoxEvent.Params["params"];
    // Error codes combine the message id and the hand error. For example, id 4 with handError 2
    // gives 42, and with no handError gives 40.
    int messageId = parameters.GetInt("id") * 10;

    if (parameters.ContainsKey("extra")) {
      ISFSObject extras = parameters.GetSFSObject("extra");
      if (extras.ContainsKey("handError")) {
        messageId += extras.GetInt("handError");
      }
    }

    ShowErrorMessage(messageId);
  }

  private void ShowErrorMessage(int idError) {
    OpenPopup<PopupNumbiesGameError>("Numbies/Prefabs/Popups", (p) => {
      p.Init(idError);
    });
  }

  protected void StopAllPlayerCounters() {
    gamePoints.StopAllPlayerCounters();
  }

  protected override void OpenPopupExitGame() {
    // Fast rooms ask for confirmation in a popup; classic rooms request the exit straight away.
    if (gameClient.GetRoomFast()) {
      OpenPopup<PopupNumbiesExitGame>("Numbies/Prefabs/Popups", (p) => {
        p.Init(gameStopped, roomData);
      });  
    } else {
      gameClient.RequestExitRoom(gameStopped);
    }
  }

  protected override void ShowLeaveEmptyGamePopup() {
    OpenPopup<PopupNumbiesLeaveEmptyGame>("Numbies/Prefabs/Popups", (p) => {
      p.Init(roomData);
    });
  }
}
