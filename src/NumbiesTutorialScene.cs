/*
 * Runs a scripted tutorial match on a 4 by 4 board between the local player and a bot that is
 * passed around as id -1. Turns alternate through NextStep, which flips isPlayerTurn, raises the
 * step counter and calls StartStepSquence. That queues a change-turn popup, a pause, the outward
 * tile reveal of EnableTiles and then the step's hint or automatic press. SetHighestTile picks the
 * tile the hints point at and ends the game when the scanned line has no unselected numbie left.
 * UpdatePlayerPoints adds a move's points to the side on turn and schedules NextStep 1.4 seconds
 * later.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using TaldaRio;
using DeltaDNA;

/// <summary>
/// Tutorial scene version of the Numbies game scene.
/// Manages the board, turns, popups, bot behavior, and player/bot avatar states
/// for the tutorial flow. Extends TaldaRio.Scene and integrates NumbiesGameClient
/// for network messages and DeltaDNA analytics events.
/// </summary>
public class NumbiesTutorialScene : TaldaRio.Scene
{
	/// <summary>
	/// A move type minus one is the board dimension that gets scanned: bot moves (1) run along x in
	/// row fromY, and player moves (2) run along y in column fromX.
	/// </summary>
	private const int playerMoveType = 2;
	private const int botMoveType = 1;
	/// <summary>
	/// Seconds EnableTiles waits between each outward pair of revealed tiles.
	/// </summary>
	private const float BLOCK_TILE_SPEED = 0.1f;
	private NumbiesGameClient numbiesGameClient;
	private long playerId;
	private tk2dSprite defaultAvatar;
	private int width = 4;
	private int height = 4;
	private GameObject sleepParticlesPlayer1;
	private GameObject sleepParticlesPlayer2;
	private tk2dTextMesh LabelPlayer1Points;
	private tk2dTextMesh LabelPlayer2Points;
	/// <summary>
	/// Indexed [x, y]; InitBoard fills it from scene objects named Tile0 to Tile15, row by row.
	/// </summary>
	private WidgetBoardTileTutorial[,] boardTiles;
	[HideInInspector]
	public WidgetBoardTileTutorial highestTile;
	[HideInInspector]
	public int fromY;
	[HideInInspector]
	public int fromX = 2;
	/// <summary>
	/// NextStep keeps this equal to the move type of isPlayerTurn; it starts as the player's type
	/// because OnAwake sets isPlayerTurn to true.
	/// </summary>
	private int nextMove = playerMoveType;
    public Avatar avatarPlayer { get; private set; }
    public Avatar avatarBot { get; private set; }
    public bool isPlayerTurn { get; private set; }
	private int player1CurrentPoints;
	private int player2CurrentPoints;
	/// <summary>
	/// Cleared whenever the player's turn starts and, on the player's turns, overwritten by
	/// SetHighestTile with StartChainReaction.
	/// </summary>
	[HideInInspector]
	public bool blockTouch;
	private float delayBetweenPopups = 1.65f;
	private TaldaRio.Node node;
	private bool gameFinished = false;
	private WidgetGameBoard gameBoard;
	/// <summary>
	/// When true, from step 4 on the player's turns also get the hand hint and the automatic press
	/// that bot turns get.
	/// </summary>
	public bool StartChainReaction;
	TaldaRio.Button buttonStartRealGame;
	/// <summary>
	/// Seconds accumulated by OnUpdate from scaled delta time; GetDictionaryTutorialStep reports it
	/// as timeResponse and then resets it.
	/// </summary>
	float elapsedTime = 0;
	/// <summary>
	/// Starts at 1 on the player's first turn and rises by one per NextStep, so odd steps are the
	/// player's and even ones the bot's; the popups and the step-4 tile rule depend on it.
	/// </summary>
	int step = 1;
	/// <summary>
	/// True only until OnStart's first StartStepSquence call returns; while it is set,
	/// BlockAllBoard leaves the numbie overlays alone.
	/// </summary>
	bool firstStep = true;

	public override TaldaRio.Scene.SceneType GetSceneType()
	{
		return TaldaRio.Scene.SceneType.Game;
	}

	/// <summary>
	/// Initializes references, board, avatars, and tutorial UI for the scene.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		// The scene needs gameClient to be a NumbiesGameClient; with any other client the cast
		// yields null and the next line throws.
		numbiesGameClient = gameClient as NumbiesGameClient;
		numbiesGameClient.WorldType = NumbiesGameClient.WorldTypes.Water;
		InitBoard();
		isPlayerTurn = true;
		playerId = gameClient.GetPlayerTalsavikId();
		node = gameObject.GetComponent<TaldaRio.Node>();

		GetButton("ButtonExitGame").OnTouched = _ => {

			//Analytics             
			PersistentSingleton<PSDeltaDNA, HideInHierarchy>.Instance.SendEvent(
				"uiTutorialInteraction",
				parms => GetDictionaryUIInterface("TopButton", "BackButton", "Button", parms)
			);

			TravelToScene("LobbyScene");
        };

		defaultAvatar = GetChildSprite ("SpriteAvatarWaiting");
		avatarBot = GetChildAvatar("Player2");
        avatarPlayer = GetChildAvatar("Player1");
        avatarPlayer.InitImage(playerId, 0.55f, 1f, 0, defaultAvatar.transform.localPosition, "UI", 2);

		sleepParticlesPlayer1 = avatarPlayer.GetChildGameObject ("SleepPlayer");
		sleepParticlesPlayer2 = avatarBot.GetChildGameObject ("SleepPlayer");

		LabelPlayer1Points = avatarPlayer.GetChildLabel ("LabelPoints");
		LabelPlayer2Points = avatarBot.GetChildLabel ("LabelPoints");

		LabelPlayer1Points.text = string.Empty + player1CurrentPoints;
		LabelPlayer2Points.text = string.Empty + player2CurrentPoints;

		gameBoard = GetChildWidget<WidgetGameBoard>("GameBoard");

		// On 3:4 screens the board shrinks to 78% in x and y, so a scale of 1.0 becomes 0.78, and
		// z is set to 1.
		if(AspectRatio == ScreenAspectRatio.Ratio3X4)
		{
			var original = gameBoard.transform.localScale;
			var newX = original.x - (original.x *0.22f);
			var newY = original.y -  (original.y *0.22f);
			gameBoard.transform.localScale = new Vector3(newX, newY, 1);
		}

		buttonStartRealGame = GetChildButton("ButtonStartRealGame");
	}

	/// <summary>
	/// Finalizes initialization after all objects are awake.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();
		UpdateEnableAvatar(isPlayerTurn);
		// The opening turn is the player's, so the change-turn popup gets the player's id first
		// and -1, which it shows as the robot, second.
		StartStepSquence(playerId, -1);
		// Cleared only after the sequence is queued; the reveal action that calls BlockAllBoard
		// runs after the popup delay, when the flag is already false.
		firstStep = false;
		
		if (LeftCornerMenu) {
			LeftCornerMenu.HasExitGameButton = false;
		}

		buttonStartRealGame.OnTouched = _ => {

			//Analytics 
			PersistentSingleton<PSDeltaDNA, HideInHierarchy>.Instance.SendEvent(
				"uiTutorialInteraction",
				parms => GetDictionaryUIInterface("BottomButton", "ButtonStartRealGame", "Button", parms)
			);

			numbiesGameClient.RequestRoomPlay();
		};
		// The bottom button stays active only when the global string for this user's test value
		// equals BOTTOM_BUTTON; an unset key falls back to an empty string and hides the button.
		if(GameController.GetGlobalString("testAB.tutorial." + gameClient.Player.UserVariables.GetTestABCValue().ToString(), string.Empty) != "BOTTOM_BUTTON") {
			buttonStartRealGame.gameObject.SetActive(false);
		}
	}

    protected override void OnUpdate()
    {
        base.OnUpdate();
		elapsedTime += Time.deltaTime;
    }

	/// <summary>
	/// Creates and initializes the board tiles.
	/// </summary>
	private void InitBoard()
	{
		boardTiles = new WidgetBoardTileTutorial[width, height];
		int count = 0;

		for(int i = 0; i < width; i++)
		{
			for (int j = 0; j < width; j++)
			{
                // Tile names run row by row, so count = y * 4 + x; for example, Tile6 becomes x 2,
                // y 1.
                var tile = GameObject.Find("Tile" + count).GetComponent<WidgetBoardTileTutorial>();
				tile.InitTile(j,i);
				boardTiles[j,i] = tile;
				count ++;
			}
		}
		BlockAllBoard();
		elapsedTime = 0;
	}

	/// <summary>
	/// Blocks all board tiles and shuts down their numbie overlays.
	/// </summary>
	private void BlockAllBoard()
	{
		for (int v = 0; v < width; v++) {
			for (int h = 0; h < width; h++) {
				
				boardTiles [h, v].tileSprite.color = new Color (0.5f, 0.5f, 0.5f);
				// While firstStep is set, only the tiles are greyed and the overlays are left
				// untouched.
				if (!firstStep) {
					boardTiles [h, v].numbie.Enable (false, isPlayerTurn);
				}
			}
		}
	}

	/// <summary>
	/// Highlights the active player's avatar and mutes the other.
	/// </summary>
	private void UpdateEnableAvatar(bool _isPlayerTurn)
	{
		// Only the player's branch clears blockTouch; the bot branch leaves it as it was.
		if(_isPlayerTurn)
		{
			blockTouch = false;
            avatarPlayer.SetColor(Color.white);
            avatarBot.SetColor(new Color(0.4f, 0.4f, 0.4f));
            sleepParticlesPlayer1.SetActive(false);
            sleepParticlesPlayer2.SetActive(true);
		}
		else
		{
			avatarPlayer.SetColor(new Color(0.4f, 0.4f, 0.4f));
            avatarBot.SetColor(Color.white);
            sleepParticlesPlayer1.SetActive(true);
            sleepParticlesPlayer2.SetActive(false);
		}
	}

	/// <summary>
	/// Adds points to the current player and schedules the next step.
	/// </summary>
	public void UpdatePlayerPoints(int _points)
	{
		if(isPlayerTurn)
		{
			player1CurrentPoints += _points;
			LabelPlayer1Points.text = player1CurrentPoints.ToString();
		}
		else
		{
			player2CurrentPoints += _points;
			LabelPlayer2Points.text = player2CurrentPoints.ToString();
		}

		// NextStep is invoked by name, so renaming it silently breaks the turn loop; once the game
		// is finished, no further step is scheduled.
		if(!gameFinished)
			Invoke("NextStep", 1.4f);
	}

	/// <summary>
	/// Coroutine that reveals playable tiles progressively.
	/// </summary>
	private IEnumerator EnableTiles(int _fromX, int _fromY, int _nextMove)
	{
		highestTile = null;
		BlockAllBoard();
		// Bot moves scan dimension 0 (x, along row _fromY) and player moves scan dimension 1 (y,
		// along column _fromX); both dimensions have length 4.
		int currentSize = boardTiles.GetLength(_nextMove - 1);
		int pos;
		if(_nextMove == botMoveType)
			pos = _fromX;
		else 
			pos = _fromY;

		SetHighestTile();

		if(!gameFinished)
		{
			// Tiles light up outward from pos, one pair per wait. With pos 2 the waves reveal
			// index 2, then 1 and 3, then 0, and the last wave reveals nothing but still waits.
			for(int i = 0; i < currentSize; i++)
			{
				if(pos - i >= 0) {
					var tile = _nextMove == botMoveType ? boardTiles[pos - i, _fromY] : boardTiles[_fromX, pos - i];
					tile.tileSprite.color = Color.white;
                    tile.numbie.Enable(true, isPlayerTurn);
                }
				if(pos + i < currentSize) {
					var tile = _nextMove == botMoveType ? boardTiles[pos + i, _fromY] : boardTiles [_fromX, pos + i];
					tile.tileSprite.color = Color.white;
                    tile.numbie.Enable(true, isPlayerTurn);
                }
				yield return new WaitForSeconds(BLOCK_TILE_SPEED);
			}
		}
	}

	/// <summary>
	/// Advances to the next step and triggers popups/animations.
	/// </summary>
	public void NextStep()
	{
		// nextMove must be updated before SetHighestTile scans, and SetHighestTile may set
		// gameFinished, which then stops the next sequence from starting.
		isPlayerTurn = !isPlayerTurn;
		nextMove = isPlayerTurn ? playerMoveType : botMoveType;
		BlockAllBoard();
		UpdateEnableAvatar(isPlayerTurn);
		step ++;
		SetHighestTile();
		long playerTurnId = isPlayerTurn ? playerId : -1;
		long secondPlayerId = isPlayerTurn ? -1 : playerId;

		if(!gameFinished)
			StartStepSquence(playerTurnId, secondPlayerId);
	}

	/// <summary>
	/// Determines the highest playable tile for the current turn.
	/// </summary>
	public void SetHighestTile()
	{
		int count = 0;
		highestTile = null;
		int currentSize = boardTiles.GetLength(nextMove - 1);
		int pos;
		if(nextMove == botMoveType)
			pos = fromX;
		else 
			pos = fromY;

		// Scans the same line as EnableTiles, outward from pos. The first active unselected numbie
		// seeds highestTile, and any later one with more points replaces it.
		for(int i = 0; i < currentSize; i++)      
		{
			if(pos - i >= 0) {
				var tile = nextMove == botMoveType ? boardTiles[pos - i ,fromY] : boardTiles[fromX, pos - i];
				if(highestTile == null && tile.numbie.gameObject.activeSelf && !tile.selected)	
					highestTile = tile;
				// On step 4 the points rule gives way to position: the last active tile scanned
				// with posX 1 wins, whether or not it is selected.
				if(step == 4) {
					if(highestTile != null && tile.numbie.gameObject.activeSelf && tile.posX == 1)
					highestTile = tile;
				} else if(highestTile != null && tile.numbie.gameObject.activeSelf && tile.numbie.points > highestTile.numbie.points && !tile.selected)
					highestTile = tile;
				// The centre tile is visited twice at i = 0, so it can add 2 to count; only zero
				// matters, and it means no active unselected numbie is left in the line.
				if(tile.numbie.gameObject.activeSelf && !tile.selected)
					count ++;
			}
			if(pos + i < currentSize) {
				var tile = nextMove == botMoveType ? boardTiles[pos + i ,fromY] : boardTiles[fromX, pos + i];
				if(highestTile == null && tile.numbie.gameObject.activeSelf && !tile.selected)	
					highestTile = tile;
				if(step == 4) {
					if(highestTile != null && tile.numbie.gameObject.activeSelf && tile.posX == 1)
					highestTile = tile;
				} else if(highestTile != null && tile.numbie.gameObject.activeSelf && tile.numbie.points > highestTile.numbie.points && !tile.selected)
					highestTile = tile;
				if(tile.numbie.gameObject.activeSelf && !tile.selected)
					count ++;
			}
		}
		// On the player's turns, touch is blocked exactly when StartChainReaction is on.
		if(isPlayerTurn)
			blockTouch = StartChainReaction;

		if(count <= 0)
		{
			//Cheking ending
			Time.timeScale = 1f;
			gameFinished = true;

			// A tie counts as a loss for the player, because the player's points must be strictly
			// greater.
			bool imWinner = player1CurrentPoints > player2CurrentPoints ? true : false;

			OpenPopup<PopupNumbiesEndGameTutorial>("Numbies/Prefabs/Popups", p => {
				p.Init(imWinner, playerId, -1, player1CurrentPoints, player2CurrentPoints);
			});
		} 
	}

    /// <summary>
    /// Starts the step sequence: shows turn popup, computes next highest tile, reveals tiles.
    /// </summary>
    public void StartStepSquence(long playerTurnId, long secondPlayerId)
    {
		Vector3 playerPos = !isPlayerTurn ? avatarBot.transform.position : avatarPlayer.transform.position;
		var localeToShow = step.ToString();
		
		// The actions run in order: change-turn popup, a 1.65-second pause, the reveal coroutine,
		// then the step's hint. The change-turn popup gets duration 1 and closes itself after 0.9
		// seconds.
		var showPopupAB = new NodeActionInvoke(() => {
			OpenPopup<PopupNumbiesChangeTurn>("Numbies/Prefabs/Popups", p => { p.InitPopup(playerTurnId, secondPlayerId, nextMove, 1); });
		});
		var delay = new NodeActionDelay(delayBetweenPopups);
		var showPopupSetHighest = new NodeActionInvoke(() => {
			SetHighestTile();

			// Steps 1 to 3 show localized text whose key ends in the step number, for example
			// PopupNumbiesTutorial.move2 on step 2.
			if(step < 4)
			OpenPopup<PopupNumbiesTutorial>("Numbies/Prefabs/Popups", p => { p.InitPopup(Locales.GetInstance().Get("PopupNumbiesTutorial.move" + (localeToShow)), isPlayerTurn, highestTile); });
			else {
				if(step == 5) {
					localeToShow = "Negativo";
					OpenPopup<PopupNumbiesTutorial>("Numbies/Prefabs/Popups", p => { p.InitPopup(Locales.GetInstance().Get("PopupNumbiesTutorial.move" + (localeToShow)), isPlayerTurn, highestTile); });
				}
				// From step 4, bot turns, and player turns with StartChainReaction, show a hand
				// moving from the avatar on turn to highestTile and press that tile after 2
				// seconds; highestTile must be non-null here.
				if(!isPlayerTurn || StartChainReaction) { 
					OpenPopup<PopupNumbiesHand>("Numbies/Prefabs/Popups", (Vector2)playerPos, p => {
						p.Init((Vector2)highestTile.transform.position, 2.1f);					
					});
					BotExplodeNumbie(2f);
				}
				// On step 7, a player turn, users whose test value maps to INTERMEDIATE_POPUP are
				// offered the real game. Accepting requests a room play; the other two buttons
				// only log and close.
				if(step == 7 && GameController.GetGlobalString("testAB.tutorial." + gameClient.Player.UserVariables.GetTestABCValue().ToString(), string.Empty) == "INTERMEDIATE_POPUP") {
					OpenPopup<PopupGeneric>(p => { p.Init(Locales.GetInstance().Get("PopupGeneric.EndTutorial.Title"), Locales.GetInstance().Get("PopupGeneric.EndTutorial.Desc"), 2);
						p.buttonAccept.OnTouched = _ => {
							//Analytics 
							PersistentSingleton<PSDeltaDNA, HideInHierarchy>.Instance.SendEvent(
								"uiTutorialInteraction",
								parms => GetDictionaryUIInterface("IntermediatePopup", "ButtonAcceptPlayNow", "Button", parms)
							);

							numbiesGameClient.RequestRoomPlay();
						};
						p.buttonCancel.OnTouched = _ => {
							//Analytics 
							PersistentSingleton<PSDeltaDNA, HideInHierarchy>.Instance.SendEvent(
								"uiTutorialInteraction",
								parms => GetDictionaryUIInterface("IntermediatePopup", "ButtonRejectPlayNow", "Button", parms)
							);
							p.Close();
						};
						p.buttonClose.OnTouched = _ => {
							//Analytics 
							PersistentSingleton<PSDeltaDNA, HideInHierarchy>.Instance.SendEvent(
								"uiTutorialInteraction",
								parms => GetDictionaryUIInterface("IntermediatePopup", "ButtonClose", "Button", parms)
							);
							p.Close();
						};
					});
				}
			}
		});
		var steapChainReaction = new NodeActionInvoke(() => {
			// The coroutine is started, not awaited, so the hint action that follows runs while
			// tiles are still being revealed.
			StartCoroutine(EnableTiles(fromX, fromY, nextMove));
		});
		
		var currentStep = new NodeActionSequence(showPopupAB, delay, steapChainReaction, showPopupSetHighest);
        node.RunAction(currentStep);
    }

	/// <summary>
	/// Performs bot explosion after a delay.
	/// </summary>
	public void BotExplodeNumbie(float delay)
	{
		Vector3 playerPos = !isPlayerTurn ? avatarBot.transform.position : avatarPlayer.transform.position;
		StartCoroutine(highestTile.numbie.PressNumbie((Vector2)playerPos, delay));
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerEvent("room.play", OnReceivedRoomPlay);
	}

	/// <summary>
	/// The server picks the match for the room.play sent from here, and the client joins it by its
	/// id, as the lobby scenes do.
	/// </summary>
	private void OnReceivedRoomPlay(ServerCommand command)
	{
		Sfs2X.Entities.Data.SFSObject data = (Sfs2X.Entities.Data.SFSObject) command.SmartFoxEvent.Params["params"];
		// Reads params, then its gameData object, and joins the room with that game's id;
		// OnRoomJoin then travels to GameScene.
		numbiesGameClient.RequestRoomJoin(new GameData(data.GetSFSObject("gameData")).Id);
	}

	/// <summary>
	/// Handles room join by travelling to the main game scene.
	/// </summary>
	protected override void OnRoomJoin()
	{
		base.OnRoomJoin();
		TravelToScene("GameScene");
	}

	/// <summary>
	/// Creates an analytics dictionary for UI interactions during the tutorial.
	/// </summary>
	private EventBuilder GetDictionaryUIInterface(string UIName, string UIAction, string UIType, EventBuilder dictionary) 
	{
		// Every tutorial UI event carries the user's coins, credits, step, turn and test value,
		// plus the global string that value maps to.
		return dictionary.AddParam("UIName", UIName)
						 .AddParam("UIAction", UIAction)
						 .AddParam("UIType", UIType)
						 .AddParam("userCoins", gameClient.Player.UserVariables.Coins)
						 .AddParam("userCredits", gameClient.Player.UserVariables.Credits)
						 .AddParam("stepID", step)
						 .AddParam("isPlayerTurn", isPlayerTurn)
						 .AddParam("userType", gameClient.Player.UserVariables.GetTestABCValue())
						 .AddParam("userTypeValue", GameController.GetGlobalString("testAB.tutorial." + gameClient.Player.UserVariables.GetTestABCValue().ToString(), string.Empty));
	}

	/// <summary>
	/// Creates an analytics dictionary when a tutorial step is selected.
	/// </summary>
	public EventBuilder GetDictionaryTutorialStep(string UIName, string UIAction, int posX, int posY, int numbieValue, EventBuilder dictionary) 
	{
		EventBuilder eventBuilder = GetDictionaryUIInterface(UIName, UIAction, "numbie", dictionary)
						 .AddParam("coordX", posX)
						 .AddParam("coordY", posY)
						 .AddParam("timeResponse", elapsedTime)
						 .AddParam("numbieValue", numbieValue)
						 .AddParam("worldID", "M1");
		// Resetting here makes the next timeResponse the seconds since this event, or since
		// InitBoard for the first event.
		elapsedTime = 0;

		return eventBuilder;
	}
}
