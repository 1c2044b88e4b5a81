using TaldaRio;

/// <summary>
/// Popup that invites a rival to play.
/// Writes the text and sets up touch confirmation.
/// </summary>
public class PopupLobbyTouch : Popup
{
	protected override void OnStart()
	{
		base.OnStart();

		GetChildButton("ButtonClose").OnTouched = _ => {
			Close();
		};
	}

	/// <summary>
	/// Initializes popup text and confirm handler.
	/// </summary>
	/// <param name="rival">Target user player id.</param>
	/// <param name="rivalName">Target user display name.</param>
	public void Init(long rival, string rivalName)
	{
		// rivalName fills the placeholder in the localized text.
		GetChildLabel ("LabelText").text = Locales.GetInstance ().Get ("PopupLobbyTouch.Text", rivalName);

		GetChildButton("ButtonTouch").OnTouched = _ => {
			SendTouch(rival);
		};
	}

	/// <summary>
	/// Sends a Facebook invitation to the target user and closes the popup.
	/// </summary>
	/// <param name="rival">Target user player id.</param>
	private void SendTouch(long rival)
	{
        // Localize the invitation text before sending.
		PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().FBController.SendInvitation(Locales.GetInstance().Get("Facebook.Invitation"), new[] { rival.ToString() }, _ => { });

		Close();
	}
}
