/*
 * Shows a pending game offer from another player, with their avatar and the offered coins. Yes
 * asks to join the offered room by its id, while No cancels the offer on the server and closes the
 * popup.
 */
using TaldaRio;

public class PopupLobbyInvite: Popup
{
	private Avatar avatar;
	private long coins;
	tk2dTextMesh message;
	NumbiesGameClient numbiesGameClient;
	
	protected override void OnStart()
	{
		base.OnStart();

		numbiesGameClient = gameClient as NumbiesGameClient;

		GetChildButton("ButtonClose").OnTouched = _ => {
			Close();
		};

		// Scheduled in OnStart, so the popup closes 30 seconds after it starts unless it has
		// already been closed.
		Invoke ("Close", 30.0f);
	}

	/// <summary>
	/// Initializes the popup data for a pending game offer.
	/// </summary>
	public void Init(GameData gameData)
	{
		coins = gameData.Coins;
		message = GetChildLabel ("LabelText");
		avatar = GetChildAvatar ("Avatar");

		message.text = Locales.GetInstance ().Get ("PopupLobbyInvite.Text", gameData.Player1.Nickname, coins);

		avatar.InitImage(gameData.Player1.Id, 1.09f, 1.09f, 0f, new UnityEngine.Vector2(5.9f, 4.5f), "Game popups", avatar.gameObject.GetComponent<tk2dSprite>().SortingOrder - 1);

		GetChildButton("ButtonYes").OnTouched = _ => {
			PlayGame(gameData.Id);
		};

		GetChildButton("ButtonNo").OnTouched = _ => {
			RemoveGame(gameData.Id);
		};
	}
	
	private void PlayGame(string id)
	{
		numbiesGameClient.RequestRoomJoin(id);
	}

	private void RemoveGame(string id)
	{
		numbiesGameClient.RequestRoomCancel(id);
		Close();
	}
}
