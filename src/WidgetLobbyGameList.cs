/**
 * WidgetLobbyGameList
 */

using UnityEngine;
using System;
using TaldaRio;
using TaldaRio.Extensions;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Core;

public class WidgetLobbyGameList : WidgetContainer
{

	/// <summary>
	/// Each value other than None is one section of the list. DrawGamesListByType picks its title
	/// label at index value minus one.
	/// </summary>
	public enum TitleType
	{
		None = 0,

		MYTURN = 1,

		RIVALTURN = 2,

		ENDED = 3

	}

	private NumbiesGameClient numbiesGameClient;
	
	/// <summary>
	/// Prefab instantiated once per game row; it must carry a WidgetLobbyGame component.
	/// </summary>
	public GameObject WidgetLobbyGame;
		
	/// <summary>
	/// Row objects currently on screen, destroyed and rebuilt on every redraw.
	/// </summary>
	private List<GameObject> listGameWidgets;
	
	private List<tk2dTextMesh> listGameTitles;
	
	private List<GameData> listMyTurn;
	
	private List<GameData> listRivalTurn;
	
	private List<GameData> listFinished;
	
	private ScrollZone gameListScrollZone;

	/// <summary>
	/// Parent of all rows; its local y is driven by the scroll zone.
	/// </summary>
	private GameObject fullGameListHolder;
	
	/// <summary>
	/// Start position of the first section: the y of the first title label, with x forced to 0.
	/// </summary>
	private Vector2 posIni;

	/// <summary>
	/// Signed vertical distance between the two placeholder rows, used as the row step. Section
	/// gaps and title heights are fractions of it.
	/// </summary>
	private float difY;
	
	private bool openInvitePopup = true;
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		numbiesGameClient = gameClient as NumbiesGameClient;


		gameListScrollZone = GetChildWidget<ScrollZone>("GameListScrollZone");
		gameListScrollZone.OnScrolled += OnScrollGameList;
		gameListScrollZone.ScrollMovementMinimum = 400;
		gameListScrollZone.ShouldLimitScroll = true;
		gameListScrollZone.ScrollLimitsX = Vector2.zero;
		gameListScrollZone.ScrollLimitsY = Vector2.zero;
		
		fullGameListHolder = GetChildWidget<Node>("GameListFullHolder").gameObject;
		
		listGameWidgets = new List<GameObject>();
		
		listGameTitles = new List<tk2dTextMesh>(3);
		listGameTitles.Add (GetChildLabel ("LabelTitleType0"));
		listGameTitles.Add (GetChildLabel ("LabelTitleType1"));
		listGameTitles.Add (GetChildLabel ("LabelTitleType2"));
		
		listMyTurn = new List<GameData>();
		listRivalTurn = new List<GameData>();
		listFinished = new List<GameData>();
		
		// Must run before any redraw, since DrawGamesList starts every layout from posIni.
		posIni = new Vector2(listGameTitles [0].transform.localPosition.x, listGameTitles [0].transform.localPosition.y);
		posIni.x = 0f;

		Transform firstGame = transform.FindChild("VirtualGame1");
		Transform secondGame = transform.FindChild("VirtualGame2");
		// The children VirtualGame1 and VirtualGame2 must exist, or FindChild returns null and
		// this line throws.
		difY = secondGame.transform.localPosition.y - firstGame.transform.localPosition.y;
	}
	
	protected override void OnStart() 
	{
		base.OnStart ();

		// Clears the placeholder state first. Rows appear only when the server answers
		// RequestRoomList with a "room.list" event.
		ClearGameList ();
		RequestRoomList ();
	}
	
	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		
		SubscribeToServerEvent ("room.list", OnReceivedRoomList);
		SubscribeToServerEvent ("room.update", OnReceivedRoomUpdate);
	}
	
	/// <summary>
	/// Full refresh: all three lists are rebuilt from the server's "games" array, then the view is
	/// redrawn.
	/// </summary>
	private void OnReceivedRoomList(ServerCommand command)
	{
		BaseEvent ev = command.SmartFoxEvent;
		SFSObject res = (SFSObject) ev.Params ["params"];
		ISFSArray games = res.GetSFSArray ("games");
		
		//Modos configurables
		numbiesGameClient.Modes = res.GetSFSArray ("modes");
		
		listMyTurn = new List<GameData>();
		listRivalTurn = new List<GameData>();
		listFinished = new List<GameData>();
		for (int i = 0; i < games.Count; i++) {
			GameData gameData = new GameData (games.GetSFSObject(i));
			AddGameToList (gameData);
		}

		DrawGamesList ();
	}
	
	/// <summary>
	/// Puts a game into at most one of the three lists. Finished games whose mode is neither None
	/// nor the client's current WorldType are dropped and not shown.
	/// </summary>
	private void AddGameToList(GameData gameData)
	{
		//Separo los mios de los rivales
		
		//status: 1 finalizada, 0 en juego
		if (gameData.Finished) {
			//Partidas finalizadas mezcladas he incluyendo clabicas y relmpago
			if (gameData.Mode == NumbiesGameClient.WorldTypes.None || gameData.Mode == numbiesGameClient.WorldType)
				listFinished.Add (gameData);
			return;
		}
		
		//Si el jugador local se ha rendido la partida cuenta como finalizada
		if ((gameData.Player1.Leave && gameData.Player1.Id == gameClient.GetPlayerTalsavikId()) || 
			(gameData.Player2 != null && gameData.Player2.Leave && gameData.Player2.Id == gameClient.GetPlayerTalsavikId())) {
			//Partidas finalizadas mezcladas he incluyendo clabicas y relmpago
			if (gameData.Mode == NumbiesGameClient.WorldTypes.None || gameData.Mode == numbiesGameClient.WorldType)
				listFinished.Add (gameData);
			return;
		}
		
		// The id stays -1 when it is Player2's turn and there is no Player2, so such a game lands
		// in the rival-turn list.
		long id = -1;
		if (gameData.PlayerTurn == 0) {
			id = gameData.Player1.Id;
		} else if (gameData.Player2 != null) {
			id = gameData.Player2.Id;
		}
		
		if (id == gameClient.GetPlayerTalsavikId ()) {
			listMyTurn.Add(gameData);
		} else {
			listRivalTurn.Add(gameData);
		}
	}

	/// <summary>
	/// Removes the first game with the same Id and returns at once, so the foreach never continues
	/// after the removal. openInvitePopup records whether this particular call found a match.
	/// </summary>
	private bool RemoveGameFromList(List<GameData> list, GameData gameData)
	{
		foreach (GameData i in list) 
		{
			if (i.Id == gameData.Id)
			{
				list.Remove(i);
				openInvitePopup = false;
				return true;
			}
		}

		openInvitePopup = true;
		return false;
	}
	
	/// <summary>
	/// Incremental update: any old copy is removed from whichever list holds it, then the game is
	/// filed again from its new state. A game can therefore move between sections; with "delete"
	/// set it only disappears.
	/// </summary>
	private void OnReceivedRoomUpdate(ServerCommand command)
	{
		BaseEvent ev = command.SmartFoxEvent;
		SFSObject res = (SFSObject) ev.Params ["params"];
		
		GameData gameData = new GameData (res.GetSFSObject ("gameData"));
		bool delete = res.GetBool ("delete");
		
		bool found = false;
		found = RemoveGameFromList(listMyTurn, gameData);
		if (!found) found = RemoveGameFromList(listRivalTurn, gameData);
		if (!found) found = RemoveGameFromList(listFinished, gameData);
		if (!delete) AddGameToList (gameData);

		DrawGamesList ();
	}
	
	/// <summary>
	/// Sections are drawn in the fixed order my turn, rival turn, finished, each continuing from
	/// the position returned by the previous one. Empty sections are skipped and their titles stay
	/// hidden.
	/// </summary>
	private void DrawGamesList()
	{
		ClearGameList ();
		
		Vector2 position = posIni;
		
		//Paridas esperando mi movimiento
		if (listMyTurn.Count > 0) {
			listMyTurn.Sort((GameData x, GameData y) => { return x.OrderGameDataByExpiredDate (y);});
			position = DrawGamesListByType(listMyTurn, position, TitleType.MYTURN);
		}
		
		//Paridas esperando movimiento rival
		if (listRivalTurn.Count > 0) {
			listRivalTurn.Sort((GameData x, GameData y) => { return x.OrderGameDataByExpiredDate (y);});
			position = DrawGamesListByType(listRivalTurn, position, TitleType.RIVALTURN);
		}
		
		//Paridas finalizadas
		if (listFinished.Count > 0) {
			listFinished.Sort((GameData x, GameData y) => { return x.OrderGameDataByLastUpdate (y);});
			position = DrawGamesListByType(listFinished, position, TitleType.ENDED);
		}
		
		//Comprobar si hay es mayor que 80% de la pantalla
		float maxY = GameObject.Find ("GameCamera").GetComponent<tk2dCamera> ().ScreenExtents.height;
		// The y scroll limit is set only when the content is taller than 1.6 screen heights. For
		// example, with a screen height of 1000, content of 1500 gives 700 < 800 and a limit of 0.
		// Content of 2000 gives a limit of 2000 - 800 = 1200.
		if (gameListScrollZone.GetMaxBounds ().size.y - maxY * 0.8f < maxY * 0.8f) {
			gameListScrollZone.ScrollLimitsY.y = 0f;
		} else {
			gameListScrollZone.ScrollLimitsY.y = gameListScrollZone.GetMaxBounds ().size.y - maxY * 0.8f;
		}
	}
	
	private Vector2 DrawGamesListByType(List<GameData> listGameData, Vector2 position, TitleType titleType)
	{
		// Adds a gap of 0.2 row steps, but only when an earlier section already placed rows.
		if (listGameWidgets.Count > 0) {
			position.y += difY * 0.2f;
		}
		
		//Ponemos el titulo correspondiente con el nº de partidas
		tk2dTextMesh title = listGameTitles [(int)titleType - 1];
		title.transform.localPosition = new Vector2 (title.transform.localPosition.x, position.y);
		title.gameObject.SetActive (true);
		// The child "LabelTitleNumGames" must exist under each title label. It shows the section's
		// game count.
		listGameTitles [(int)titleType - 1].transform.FindChild ("LabelTitleNumGames").GetComponent<tk2dTextMesh> ().text = listGameData.Count + " Partidas";
		// With a row step of -100, the title sits at y, the first row at y - 70 and each following
		// row 100 lower. The returned y is one step below the last row.
		position.y += difY * 0.7f;
		
		//Ponemos las partidas
		foreach(GameData gameData in listGameData){
			GameObject obj = InstantiateObject(WidgetLobbyGame, fullGameListHolder.transform);
			obj.transform.localPosition = position;
			WidgetLobbyGame item = obj.GetComponent<WidgetLobbyGame>();
			item.Init (gameData, titleType);
			listGameWidgets.Add(obj);
			
			position.y += difY;
		}
		
		return position;
	}
	
	private void ClearGameList()
	{
		foreach (GameObject obj in listGameWidgets) {
			Destroy(obj);
		}
		listGameWidgets.Clear();
		
		foreach (tk2dTextMesh title in listGameTitles) {
			title.gameObject.SetActive(false);
		}

		// Scroll limits are reset here; DrawGamesList then recomputes only the y limit.
		gameListScrollZone.ScrollLimitsX = Vector2.zero;
		gameListScrollZone.ScrollLimitsY = Vector2.zero;
	}
	
	private void OnScrollGameList(ScrollZone scroll)
	{
		// Unity's null check skips the move once the holder has been destroyed.
		if(fullGameListHolder) {
			Vector3 v = fullGameListHolder.transform.localPosition;
			v.y = scroll.ScrollPosition.y;
			fullGameListHolder.transform.localPosition = v;
		}
	}
	
	private void RequestRoomList()
	{
		numbiesGameClient.RequestRoomList ();
	}
}
