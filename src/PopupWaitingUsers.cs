/*
 * Waiting-room popup shown while a game room fills with players. Init picks the two-, three- or
 * four-player layout prefab, fills the game type, player count and bet labels, and starts in
 * waiting mode. RegisterDelegates follows the current GameScene's player list, and each list
 * update refreshes the widget, closes pending start popups and decides whether Start is shown.
 * Start sends a start request. The server's "game.start" event opens a confirmation PopupGeneric,
 * and "game.startcancel" closes those popups. SetLoadingGame(true) switches to a countdown that
 * OnUpdate ticks once per second.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupWaitingUsers : Popup {
	
	public GameObject WidgetWaitingUsersVs2;
	public GameObject WidgetWaitingUsersVs3;
	public GameObject WidgetWaitingUsersVs4;
	
	/// <summary>
	/// Countdown length in seconds, restored by Init and SetLoadingGame.
	/// </summary>
	private readonly int LOADING_TIME = 10;

	//controls
	private tk2dTextMesh labelWaitingUsersTitle;
	private tk2dTextMesh labelLoadingGameTitle;
	private tk2dTextMesh labelCountDown;
	
	private WaitingUsersPlayerWidget widget;
	
	Button buttonExit; 
	
	Button buttonStart;
	
	// loading timer
    private int currentSeconds;
    private float counterTime;
	
	/// <summary>
	/// Compared against the widget's integer player count in UpdateNumPlayers.
	/// </summary>
	private float maxPlayers;
	
	private bool pairsGame = false;
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		Closable = false;
		
		GetChildButton( "ButtonClose" ).OnTouched += ( Button ) =>
		{
			Exit();
		};
		buttonExit = GetChildButton( "ButtonExit" );
		buttonExit.OnTouched += ( Button Button ) => 
		{
			Exit();
		};
		buttonStart = GetChildButton( "ButtonStart" );
		buttonStart.OnTouched += ( Button ) =>
		{
			StartGame();
		};
		
		labelLoadingGameTitle = GetChildLabel( "LabelLoadingGameTitle" );
		labelWaitingUsersTitle = GetChildLabel( "LabelWaitingUsersTitle" );
		labelCountDown = GetChildLabel( "LabelCountDown" );
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
		
		// The counter only runs while the loading title is visible, that is, after
		// SetLoadingGame(true).
		if( labelLoadingGameTitle.gameObject.activeSelf )
		{
			counterTime += Time.deltaTime;
			if( counterTime >= 1.0f )
			{
				// Subtracting one keeps the leftover fraction, so a frame reaching 1.03 s carries
				// 0.03 s into the next second. currentSeconds keeps falling below zero, but
				// UpdateLoadingCounter stops writing the label there.
				counterTime--;
				currentSeconds--;
				UpdateLoadingCounter();
			}
		}
	}
	
	#region Server Commands
	
	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		
		// Se recibe cuando alguien va a que comience el juego
		SubscribeToServerEvent( "game.start", OnReceivedGameStartRequest );
		
		// Se recibe cuando se cancela o rechaza el comienzo del juego
		SubscribeToServerEvent( "game.startcancel", OnReceivedGameStartCancelRequest );
		
	}
	
	#endregion
	
	public void Init( int maxNumPlayers, bool pairs, bool fast, int numRounds, int maxPoints, long bet )
	{
		currentSeconds = LOADING_TIME;
		counterTime = 0.0f;
		maxPlayers = maxNumPlayers;
		pairsGame = pairs;
		
		GameObject widgetWaitingUsers;
		
		// Any count other than 2 or 3, including values above 4, uses the four-player layout.
		if( maxNumPlayers == 2 ){
			widgetWaitingUsers = InstantiateObject( WidgetWaitingUsersVs2 );
		}else if( maxNumPlayers == 3 ){
			widgetWaitingUsers = InstantiateObject( WidgetWaitingUsersVs3 );
		}else{
			widgetWaitingUsers = InstantiateObject( WidgetWaitingUsersVs4 );
		}
		
		// Pairs games start with Start hidden, and UpdateNumPlayers keeps it hidden for them.
		buttonStart.gameObject.SetActive( !pairsGame );
			
		// In four-player pairs games, the WidgetPlayer1 and WidgetPlayer2 slots swap world
		// positions, and SpriteVs1 and SpriteVs3 are destroyed.
		if( pairsGame && maxNumPlayers == 4 ){
			Vector3 temp = widgetWaitingUsers.transform.FindChild("WidgetPlayer1").position;
			widgetWaitingUsers.transform.FindChild("WidgetPlayer1").position = widgetWaitingUsers.transform.FindChild("WidgetPlayer2").position;
			widgetWaitingUsers.transform.FindChild("WidgetPlayer2").position = temp;
			Destroy( widgetWaitingUsers.transform.FindChild("SpriteVs1").gameObject );
			Destroy( widgetWaitingUsers.transform.FindChild("SpriteVs3").gameObject );
		}
		
		widget = widgetWaitingUsers.GetComponent<WaitingUsersPlayerWidget>();
		widget.InitWidget( maxNumPlayers );
		
		tk2dTextMesh gameTypeLabel = GetChildLabel("LabelTypeValue");
		// Example: pairs, fast, 3 rounds and 0 points give the pairs text, a space and the fast
		// text, then a space and the rounds text with 3. Rounds of 1 or less and points of 0 or
		// less add nothing.
		gameTypeLabel.text = (pairs ? Locales.GetInstance().Get("PopupWaitingUsers.pairs") : Locales.GetInstance().Get("PopupWaitingUsers.individual")) +
			(fast ? " " + Locales.GetInstance().Get("PopupWaitingUsers.fast") : string.Empty) +
			(numRounds <= 1 ? string.Empty : " " + Locales.GetInstance().Get("PopupWaitingUsers.rounds", numRounds)) +
			(maxPoints <= 0 ? string.Empty : " " + Locales.GetInstance().Get("PopupWaitingUsers.points", maxPoints));
		
		gameTypeLabel.text = gameClient.InitGameModeText(gameTypeLabel.text);

		tk2dTextMesh labelPlayersValue = GetChildLabel("LabelPlayersValue");
		labelPlayersValue.text = maxNumPlayers.ToString();
		
		tk2dTextMesh labelBetValue = GetChildLabel("LabelBetValue");
		labelBetValue.text = bet.ToStringLocale();
		
		// Starts in waiting mode: the waiting title is shown and the countdown is reset.
		SetLoadingGame( false );
	}
	
	protected override void OnStart()
	{
		base.OnStart();
	}
	
	protected override void RegisterDelegates()
	{
		base.RegisterDelegates();
		
		GameScene currentScene = GameController.GetCurrentScene() as GameScene;
		if(currentScene != null)
		{
			// Fills the widget with the current list right away instead of waiting for the next
			// update.
			UpdatePlayers( currentScene.PlayerList );
			// Removing before adding keeps a single subscription when RegisterDelegates runs more
			// than once.
			currentScene.OnPlayerListUpdated -= UpdatePlayers;
			currentScene.OnPlayerListUpdated += UpdatePlayers;
		}
	}
	
	#region Delegate methods
	
	protected override void UnregisterDelegates()
	{
		base.UnregisterDelegates();
		
		GameScene currentScene = GameController.GetCurrentScene() as GameScene;
		if( currentScene != null ){
			currentScene.OnPlayerListUpdated -= UpdatePlayers;
		}
	}
	
	public void UpdatePlayers( List<UserVariables> playerList )
	{
		widget.UpdatePlayers( playerList );
		widget.UpdateHost( gameClient.GetRoomOwner() );
		// Any player list change dismisses an open start-request or confirmation popup.
		CloseGameStartPopups();
		UpdateNumPlayers();
	}
	
	#endregion
	
	private void UpdateNumPlayers()
	{
		int numPlayers = widget.GetNumPlayers();
		// Start appears only for the room owner, in non-pairs games, with at least two players and
		// fewer than the maximum. With maxPlayers 4, two or three players show it and four hide
		// it. Exit then moves to the x of VirtualButtonExitPosition; otherwise it returns to local
		// x 0.
		if( gameClient.IsPlayerRoomOwner() && numPlayers > 1 && numPlayers < maxPlayers && !pairsGame )
		{
			buttonStart.gameObject.SetActive( true );
			GameObject buttonPosition = GameObject.Find("VirtualButtonExitPosition");
			
			buttonExit.gameObject.transform.localPosition = new Vector3( buttonPosition.transform.localPosition.x, buttonExit.gameObject.transform.localPosition.y, buttonExit.gameObject.transform.localPosition.z );
		}
		else
		{
			buttonStart.gameObject.SetActive( false );
			buttonExit.gameObject.transform.localPosition = new Vector3( 0f , buttonExit.gameObject.transform.localPosition.y, buttonExit.gameObject.transform.localPosition.z ); 
		}
	}
	
	/// <summary>
	/// Leaves the room and detaches the player list handler. This popup is not closed here.
	/// </summary>
	private void Exit()
	{
		// exit from room
		gameClient.RequestExitRoom( true );
		// remove delegates
		UnregisterDelegates();
	}
	
	private void StartGame()
	{
		// begin game request
		gameClient.RequestGameStart();
		
		// CloseGameStartPopups dismisses this loading popup on a player list change, a start
		// cancel or when this popup closes.
		ShowBeginGameRequestPopup();
	}
	
	public void SetLoadingGame( bool load )
	{
		// Each switch between waiting and loading restarts the countdown from LOADING_TIME.
		currentSeconds = LOADING_TIME;
		counterTime = 0.0f;
		labelWaitingUsersTitle.gameObject.SetActive( !load );
		labelLoadingGameTitle.gameObject.SetActive( load );
	}
	
	private void UpdateLoadingCounter()
	{
		// Only values from 0 to LOADING_TIME are written, so the label stays at 0 once the count
		// drops below it.
		if( currentSeconds >= 0 && currentSeconds <= LOADING_TIME )
			labelCountDown.text = currentSeconds.ToString();
	}
	
	#region Events
	
	public void OnReceivedGameStartRequest( ServerCommand command )
	{
		ShowBeginGameResponsePopup();
	}
	
	#endregion
	
	#region Show popups
	
	private void ShowBeginGameRequestPopup()
	{
		OpenPopup<PopupLoading>( ( PopupLoading p ) =>
		{
			// If this popup is already closing when the child opens, the child is closed at once
			// instead of being shown.
			if( IsClosing )
			{
				p.Close();
			}
			else
			{
				p.SetText( Locales.GetInstance().Get("PopupGeneric.BeginGameRequest"), string.Empty );	
			}
		} );
	}
	
	public void ShowBeginGameResponsePopup()
	{
		OpenPopup<PopupGeneric>( ( PopupGeneric p ) =>
		{
			if( IsClosing )
			{
				p.Close();
			}
			else
			{
				p.Init( Locales.GetInstance().Get("PopupGeneric.BeginGameResponseTitle"), Locales.GetInstance().Get("PopupGeneric.BeginGameResponseDesc"), 2 );
				p.buttonAccept.OnTouched = ( Button _) =>
				{
					// envía la confirmación de inicio de partida
					ShowBeginGameRequestPopup();
					gameClient.RequestGameConfirm( true );
					p.Close();
				};
				p.buttonCancel.OnTouched = ( Button _) =>
				{
					// envía la cancelación de inicio de partida
					gameClient.RequestGameConfirm( false );
					p.Close();
				};
				// Closing the dialog sends the same refusal as Cancel.
				p.buttonClose.OnTouched = ( Button _ ) =>
				{
					gameClient.RequestGameConfirm( false );
					p.Close();
				};
			}
		} );
	}

	#endregion
	
	private void CloseGameStartPopups()
	{
		ClosePopup<PopupLoading>();
		ClosePopup<PopupGeneric>();
	}
	
	#region Server Events
	/// <summary>
	/// Se activa cuando el usuario cancela la solicitud de inicio de juego, activado cuando un usuario cancela o rechaza
	/// la partida
	/// </summary>
	/// <param name="command">Information about command</param>
	public void OnReceivedGameStartCancelRequest( ServerCommand command )
	{
		CloseGameStartPopups();
	}
	
	#endregion
	
	public override void Close ()
	{
		base.Close ();
		
		// Start popups and the player list handler are cleared together with the popup itself.
		CloseGameStartPopups();
		UnregisterDelegates();
	}
}
