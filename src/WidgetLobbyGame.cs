/**
 * WidgetLobbyGame
 */

using UnityEngine;
using System;
using TaldaRio;

public class WidgetLobbyGame : WidgetContainer
{

	private NumbiesGameClient numbiesGameClient;

	private GameData gameData;

	//Botones
	private Button buttonPlayGame;

	private Button buttonDelete;

	private Button buttonChallenge;

	private Button buttonTouch;


	//Labels
	private tk2dTextMesh labelPlayer1Points;

	private tk2dTextMesh labelPlayer1Name;

	private tk2dSprite spriteLeavePlayer1;

	private tk2dTextMesh labelPlayer2Points;

	private tk2dTextMesh labelPlayer2Name;

	private tk2dSprite spriteLeavePlayer2;

	private tk2dSprite spriteVs;

	private tk2dSprite spriteGameEnded;

	private tk2dTextMesh labelEndGame;

	private tk2dTextMesh labelEndGamePrice;

	private tk2dTextMesh labelGameBet;

	private tk2dTextMesh labelRemainingTime;

	private tk2dSprite spriteAvatarWaiting;

	private tk2dSprite spriteAvatarRobot;

	private bool counterRunning;

	private tk2dSprite bg;
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		numbiesGameClient = gameClient as NumbiesGameClient;
		
		buttonPlayGame = GetChildButton("ButtonPlayGame");
		buttonPlayGame.OnTouched = (_) => {
			PlayGame();
		};

		buttonDelete = GetChildButton("ButtonDelete");
		buttonDelete.OnTouched = (_) => {
			DeleteGame();
		};
		
		buttonChallenge = GetChildButton("ButtonChallenge");
		buttonTouch = GetChildButton("ButtonTouch");
		
		labelPlayer1Points = GetChildLabel ("LabelPlayer1Points");
		labelPlayer1Name = GetChildLabel ("LabelPlayer1Name");
		spriteLeavePlayer1 = GetChildSprite ("SpriteLeavePlayer1");
		labelPlayer2Points = GetChildLabel ("LabelPlayer2Points");
		labelPlayer2Name = GetChildLabel ("LabelPlayer2Name");
		spriteLeavePlayer2 = GetChildSprite ("SpriteLeavePlayer2");
		spriteVs = GetChildSprite ("SpriteVs");
		spriteGameEnded = GetChildSprite ("SpriteGameEnded");
		labelEndGame = GetChildLabel ("LabelEndGame");
		labelEndGamePrice = GetChildLabel ("LabelEndGamePrice");
		labelGameBet = GetChildLabel ("LabelGameBet");
		labelRemainingTime = GetChildLabel ("LabelRemainingTime");
		
		spriteAvatarWaiting = GetChildSprite ("SpriteAvatarWaiting");
		spriteAvatarWaiting.gameObject.SetActive (false);
		spriteAvatarRobot = GetChildSprite("SpriteAvatarRobot");
		spriteAvatarRobot.gameObject.SetActive (false);

		counterRunning = false;
		
		bg = gameObject.GetComponent<tk2dSprite>();
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate ();
		
		if (counterRunning) {
			labelRemainingTime.text = GetRemainingTime ();
		}
	}
	
	private string GetRemainingTime()
	{
		// Seconds left until gameData.Expires, corrected by the client's server time offset. The
		// result can be negative once the game has expired.
		float ss = (gameData.Expires - TimeUtils.CurrentTimeMillis ()) / 1000f + gameClient.TimeOffsetSeconds;
		// One second is 10,000,000 ticks. For example, 90061.5 s becomes 1 day, 1 hour, 1 minute
		// and 1.5 seconds. A negative span makes every component negative, so none of the branches
		// below match and "0" is returned.
		TimeSpan ts = new TimeSpan ((long) (ss * 10000000));
		// Whole days are folded into hours. For example, 1 day 3 hours shows "27" plus the
		// localized hours word. Only the largest non-zero unit is shown.
		if (ts.Days > 0 || ts.Hours > 0)
			return string.Format ("{0,2:D2} ", ts.Days * 24 + ts.Hours) + PersistentSingleton<Locales, HideInHierarchy>.GetInstance ().Get ("Time.Hours");
		if (ts.Minutes > 0)
			return string.Format ("{0,2:D2} ", ts.Minutes) + PersistentSingleton<Locales, HideInHierarchy>.GetInstance ().Get ("Time.Minutes");
		if (ts.Seconds > 0)
			return string.Format ("{0,2:D2} ", ts.Seconds) + PersistentSingleton<Locales, HideInHierarchy>.GetInstance ().Get ("Time.Seconds");
		return "0";
	}
	
	/// <summary>
	/// Fills the row from one game. The caller must pass MYTURN, RIVALTURN or ENDED; any value
	/// other than ENDED takes the in-progress branch.
	/// </summary>
	public void Init(GameData gameData, WidgetLobbyGameList.TitleType titleType)
	{
		this.gameData = gameData;
		
		// The local player is Player1 when the ids match. Otherwise the local player is assumed to
		// be Player2, including when neither id matches, as for a spectator.
		int p = (gameData.Player1.Id == numbiesGameClient.GetPlayerTalsavikId ())? 0 : 1;
		PlayerData player = (p == 0)? gameData.Player1 : gameData.Player2;
		PlayerData rival = (p == 0)? gameData.Player2 : gameData.Player1;
		
		// The handlers are attached here rather than in OnAwake because they need the rival
		// resolved from gameData.
		buttonTouch.OnTouched = (_) => {
			SendTouch(rival.Id, rival.Nickname);
		};

		buttonChallenge.OnTouched = (_) => {
			SendChallenge();
		};

		//Mostrar si es classic o fast
		GetChildSprite ("GameType").SetSprite ("Game-" + ((gameData.Config.MsPerTurn < 600000) ? "fast" : "classic"));
		
		// Rival id 0 means no opponent yet and shows the waiting sprite. A negative id shows the
		// robot sprite. Only a positive id loads a remote avatar image.
		Avatar avatarRival = GetChildAvatar ("Avatar");
		if (rival.Id == 0) {
			spriteAvatarWaiting.gameObject.SetActive (true);
		} else if (rival.Id < 0) {
			spriteAvatarRobot.gameObject.SetActive (true);
		} else {
			avatarRival.InitImage (rival.Id, 0.63f, 0.63f, 0f, Vector3.zero, "UI", 0);
		}
		
		// The rival always fills the Player1 labels and the local player the Player2 labels,
		// whatever their order in gameData.
		labelPlayer1Points.text = rival.Points.ToString ();
		labelPlayer1Name.text = rival.Nickname;
		spriteLeavePlayer1.gameObject.SetActive (rival.Leave);
		
		labelPlayer2Points.text = player.Points.ToString ();
		labelPlayer2Name.text = player.Nickname;
		spriteLeavePlayer2.gameObject.SetActive (player.Leave);
		
		string shader;
		
		//Estado finalizada
		if (titleType == WidgetLobbyGameList.TitleType.ENDED) {
			// Finished rows get a grey background and grey score text.
			bg.color = new Color32 (203, 203, 203, 255);
			
			labelPlayer1Points.color = new Color32 (119, 119, 119, 255);
			labelPlayer2Points.color = new Color32 (119, 119, 119, 255);
			
			buttonChallenge.gameObject.SetActive (true);
			spriteGameEnded.gameObject.SetActive (true);
			labelEndGame.gameObject.SetActive (true);
			
			// This counts as a win or draw only if the local player did not leave and either there
			// are several winners or the single winner is the local player. Every other case,
			// including null or empty Winners, falls to the lose branch.
			if (!player.Leave && gameData.Winners != null && gameData.Winners.Length > 0 && 
				(gameData.Winners.Length > 1 || gameData.Winners [0] == gameClient.GetPlayerTalsavikId ())) {
				//Gana usuario o empata
				
				if (gameData.Winners.Length > 1) {
					//empate
					spriteGameEnded.SetSprite ("Vs-" + GetModality (gameData.Mode));
					labelEndGame.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance ().Get ("WidgetLobbyGame.EndGame.Draw");
				} else {
					//Gana
					spriteGameEnded.SetSprite ("winner");
					labelEndGame.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance ().Get ("WidgetLobbyGame.EndGame.Win");
				}
				
				// The bag is split across the winners with integer division. For example, a bag of
				// 101 with 2 winners shows "+50".
				labelEndGamePrice.text = "+" + (gameData.Bag / gameData.Winners.Length).ToString ();
				
			} else {
				//Pierde
				
				spriteGameEnded.SetSprite ("Lose-" + GetModality (gameData.Mode));
				labelEndGame.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance ().Get ("WidgetLobbyGame.EndGame.Lose");
				shader = "Assets/Pressets/Fonts/GreyWhiteOutline.asset";
				labelEndGame.GetComponent<CustomShader>().Preset = Resources.LoadAssetAtPath(shader, typeof(ShaderPreset)) as ShaderPreset;
				// A loss shows the stake taken from Coins, not a share of the bag.
				labelEndGamePrice.text = "-" + gameData.Coins.ToString ();
			}
			
		} else {
			//Estado de nuestro turno o especctador
			
			buttonPlayGame.gameObject.SetActive (true);
			spriteVs.gameObject.SetActive (true);
			
			spriteVs.SetSprite ("Vs-" + GetModality (gameData.Mode));
			
			labelGameBet.text = gameData.Coins.ToString ();
			
			// From now on OnUpdate rewrites the remaining-time label every frame. This flag is set
			// only for games that are not ended.
			counterRunning = true;
			
			// Any non-ended type other than MYTURN gets the blue background and the touch button.
			if (titleType == WidgetLobbyGameList.TitleType.MYTURN) {
				bg.color = new Color32 (255, 255, 255, 255);
			} else {
				bg.color = new Color32 (188, 231, 245, 255);
				buttonTouch.gameObject.SetActive (true);
			}
		}
	}
	
	/// <summary>
	/// Maps the world type to the suffix used in sprite names such as "Vs-fire". None and any
	/// unlisted value fall back to "water".
	/// </summary>
	private string GetModality(NumbiesGameClient.WorldTypes type)
	{
		switch (type) {
		case NumbiesGameClient.WorldTypes.Water:
			return "water";
		case NumbiesGameClient.WorldTypes.Wind:
			return "wind";
		case NumbiesGameClient.WorldTypes.Earth:
			return "earth";
		case NumbiesGameClient.WorldTypes.Fire:
			return "fire";
		default:
			return "water";
		}
	}
	
	private void PlayGame()
	{
		// Asks the client to join this game's room; the row itself changes nothing.
		numbiesGameClient.RequestRoomJoin (gameData.Id);
	}
	
	private void DeleteGame()
	{
		//Mostrar popup y al aceptar llamar a numbiesGameClient.RequestRoomDelete (gameData.Id);
		OpenPopup<PopupNumbiesDeleteGame>(
			"Numbies/Prefabs/Popups",
				p => {
				p.InitPopup (numbiesGameClient, gameData);
			});
	}
	
	private void SendChallenge() 
	{
		// Resolves the rival the same way Init does. It is not cached, so the rematch targets
		// whichever player is not the local one in the current gameData.
		int playerIndex = (gameData.Player1.Id == numbiesGameClient.GetPlayerTalsavikId ())? 0 : 1;
		PlayerData rival = (playerIndex == 0)? gameData.Player2 : gameData.Player1;

		OpenPopup<PopupLobbyChallenge>(
			"Numbies/Prefabs/Popups",
				p => {
				// The new challenge reuses this game's stake, mode, depth and time per turn.
				p.Init (rival.Id, rival.Nickname, gameData.Coins, (int)gameData.Mode, gameData.Config.Deep, gameData.Config.MsPerTurn);
			});
	}
	
	void SendTouch(long idRival, string nickRival) 
	{
		//Botón no visible hasta nuevo segundo turno
		buttonTouch.gameObject.SetActive (false);
		
		//Mostrar popup y al aceptar llamar a numbiesGameClient.RequestSendTouch (gameData.Id);
		OpenPopup<PopupLobbyTouch>(
			"Numbies/Prefabs/Popups",
				p => {
				p.Init (idRival, nickRival);
			});
	}
	
}
