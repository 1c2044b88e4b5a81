/*
 * Asks the player to confirm cancelling a game. Yes sends a room cancel for the stored game's id
 * and closes; No and Close just close.
 */
using UnityEngine;
using TaldaRio;

public class PopupNumbiesDeleteGame : TaldaRio.Popup
{
	private NumbiesGameClient numbiesGameClient;
	private GameData gameData;

	protected override void OnAwake()
	{
		base.OnAwake();
		
		TaldaRio.Button closeButton = GetChildButton("ButtonClose");
		closeButton.OnTouched +=  (Button) =>
		{
			Close();
		};
	}

	public void InitPopup(NumbiesGameClient _numbiesGameClient, GameData _gameData)
	{
		numbiesGameClient = _numbiesGameClient;
		gameData = _gameData;
		
		// Yes Button Callback
		TaldaRio.Button yesButton = GetChildButton("ButtonYes");
		// Each InitPopup call adds another handler, so a second call sends the cancel twice.
		yesButton.OnTouched +=  (Button) =>
		{
			numbiesGameClient.RequestRoomCancel(gameData.Id);
			Close();
		};
		
		// No Button Callback
		TaldaRio.Button noButton = GetChildButton("ButtonNo");
		noButton.OnTouched +=  (Button) =>
		{
			Close();
		};
	}
}
