/*
 * Lets the player pick a game mode and ask the server for a quick game in it. Init takes the mode
 * list, starts at the last mode stored under "game.creategame.lastmode", and wires the buttons.
 * The previous and next buttons step through the list and update the title. The create button can
 * remember the chosen mode and then starts the request.
 */
using UnityEngine;
using TaldaRio;

public class PopupPlayNow : Popup
{
	public const string PLAYNOW_KEY = "lobby.playnow.remember";
	
	private PopupCreateGame.GameMode[] gameModes;
	private int currentGameModeIndex;
	private PopupCreateGame.GameMode currentGameMode { get { return gameModes[currentGameModeIndex]; } }
	
	public void Init(PopupCreateGame.GameMode[] _gameModes)
	{
		gameModes = _gameModes;
		// The stored index is clamped to the list, so with three modes a stored 5 becomes 2 and a
		// stored -1 becomes 0.
		currentGameModeIndex = gameModes != null ? Mathf.Clamp(PlayerPrefs.GetInt("game.creategame.lastmode", 0), 0, gameModes.Length - 1) : 0;
		
		Button buttonClose = GetChildButton("ButtonClose");
		buttonClose.OnTouched = delegate(Button _) { Close(); };

		Button buttonCreate = GetChildButton("ButtonCreate");
		buttonCreate.OnTouched = delegate(Button _)
		{
			var cBtn = GetChildCheckBox("checkbox");
			if (cBtn.IsChecked())
			{
				// Only a checked box stores the mode's ServerKey under PLAYNOW_KEY. An unchecked
				// box leaves any earlier stored value as it was.
				PlayerPrefs.SetString(PLAYNOW_KEY, currentGameMode.ServerKey);
			}
			
			// The loading popup is opened under the name "PopupCreatingGame" before the request is
			// sent.
			OpenPopup<PopupLoading>((PopupLoading p) =>
		    {
		        p.SetText(Locales.Instance.Get("PopupLoading.creatingGame"), string.Empty);
		    }, null, "PopupCreatingGame");
			gameClient.RequestPlayNow(currentGameMode.ServerKey);
		};
		
		Button prevModeBtn = GetChildButton("ButtonGameModePrev");
		Button nextModeBtn = GetChildButton("ButtonGameModeNext");
		tk2dTextMesh labelMode = GetChildLabel("LabelTitle");
        labelMode.text = Locales.Instance.Get(currentGameMode.LocaleKey);

		prevModeBtn.OnTouched = delegate(Button _)
		{
			// With index 0 and three modes, Utils.Mod gets -1 and 3. The step goes round to the
			// last mode only if Mod returns a non-negative remainder.
			currentGameModeIndex = Utils.Mod(currentGameModeIndex - 1, gameModes.Length);
			labelMode.text = Locales.Instance.Get(currentGameMode.LocaleKey);
		};
		
		nextModeBtn.OnTouched = delegate(Button _)
		{
			currentGameModeIndex = Utils.Mod(currentGameModeIndex + 1, gameModes.Length);
			labelMode.text = Locales.Instance.Get(currentGameMode.LocaleKey);
		};
	}
}
