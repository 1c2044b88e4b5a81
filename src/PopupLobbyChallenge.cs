using TaldaRio;

/// <summary>
/// Challenge popup for a selected player, showing game parameters and triggering a new room invite.
/// </summary>
public class PopupLobbyChallenge : Popup
{
	protected NumbiesGameClient numbiesGameClient;

	protected override void OnStart()
	{
		base.OnStart();

		numbiesGameClient = gameClient as NumbiesGameClient;

		GetChildButton("ButtonClose").OnTouched = _ => {
			Close();
		};
	}

	/// <summary>
	/// Initializes the popup with rival info and the challenge parameters.
	/// </summary>
	public void Init(long rival, string rivalName, long betCoins, int world, int boardDeep, long duration)
	{
		GetChildLabel ("LabelText").text = Locales.GetInstance ().Get ("PopupLobbyChallenge.Text", rivalName);

		bool fast = false;

		// Durations under 600000 (ten minutes, if measured in milliseconds) count as a fast game.
		if (duration < 600000.0f)
			fast = true;
		
		GetChildButton("ButtonTouch").OnTouched = _ => {
			SendChallenge(rival, betCoins, world, boardDeep, fast, rivalName);
		};
	}

	private void SendChallenge(long rival, long betCoins, int world, int boardDeep, bool fast, string rivalName)
	{
		// The invite by name goes out before the room request; both use the same rival.
		PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.RequestInvite(rivalName);
		// The world is sent as "M" and its number, e.g. world 1 becomes "M1".
		numbiesGameClient.RequestRoomNew(betCoins, boardDeep, "M" + world, rival, fast, false);		
		Close();
	}
}
