/*
 * The world-selection screen. Each of the four world widgets stores its WorldType on the client
 * and opens LobbyScene. The first time the water world is touched, a popup offers the tutorial,
 * which is tracked in PlayerPrefs and reported as analytics events. The tutorial button is hidden
 * above a level set in global settings. The more-games button fetches a list over HTTP and shows
 * it in a popup.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio;
using System.Collections;

public class NumbiesPreLobbyScene : NumbiesBaseLobbyScene {

	private WidgetPreLobbyWorld[] worlds;
	private Button spriteAppleWatch;

	protected override void OnAwake() {
		base.OnAwake();
		spriteAppleWatch = GetChildButton("AppleWatch");

		Button buttonTutorial = GetButton ("ButtonTutorialLobby");
		buttonTutorial.OnTouched = (b) => {
			TravelToScene("TutorialScene");
		};

		// Hidden only when the level is strictly above "game.tutorial.min_level". At or below it,
		// the button moves to the placeholder when one exists.
		if (gameClient.Player.UserVariables.Level > GameController.GetGlobalInt("game.tutorial.min_level")){
			buttonTutorial.gameObject.SetActive(false);
		}
		else{
			Transform placeholder = GetTransform("TutorialAndroidPlaceholder");
			if (placeholder){
				buttonTutorial.transform.position = placeholder.position;
			}
		}
	}

	protected override void OnStart() {
		base.OnStart();

		AudioManager.GetInstance().PlayBackgroundMusic("Numbies/Audio/Music/background");

		if (LeftCornerMenu) {
			LeftCornerMenu.HasTutorialButton = true;
			Button tutButton = GetButton("ButtonTutorial");
			tutButton.OnTouched = (b) => {
				TravelToScene("TutorialScene");
			};
		}

		Button buttonMoreGames = GetChildButton("ButtonMoreGames");
		if (buttonMoreGames) {
			buttonMoreGames.OnTouched = (b) => {
				Dictionary<string, string> requestParams = new Dictionary<string, string>();
				requestParams.Add("environment", GameController.GetInstance().Platform);
				string url = GameController.GetInstance().GameHost + "/home/game/otherGames";

				HTTPClient httpClient = HTTPClient.GetInstance();
				// A GET request to the game host with the platform as "environment" and a timeout
				// of 30. The reply is parsed as a JSON array; a failure is only logged.
				httpClient.Get(url, requestParams, (string text) => {
					ArrayList games = XUPorterJSON.MiniJsonExtensions.arrayListFromJson (text);
					OpenPopup<PopupMoreGames>((p) => {
						p.Init(games);
					});
				},(string error) => {
				  Debug.LogError("Error requesting other games. Url: " + url);
				}, 30);
			};
		}
	}

	protected override void InitLobbyButtons() {
		base.InitLobbyButtons();

		spriteAppleWatch.gameObject.SetActive(false);

		worlds = new WidgetPreLobbyWorld[4];

		worlds[0] = GetChildWidget<WidgetPreLobbyWorld>("WorldWater");
		worlds[0].OnTouched = (b) => {
		  // The tutorial offer appears only while this key is 0. It is set to 1 when the popup's
		  // init callback runs, so the offer is shown once per device whichever button closes it.
		  if (PlayerPrefs.GetInt("ps.game.tutorialShowed", 0) == 0) {
			OpenPopup<PopupGeneric>((p) => {
			   PSDeltaDNA.Instance.SendEvent ("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialPopup", "FirstLogin", "OpenTutorialPopup", parms));
			  p.Init(string.Empty, Locales.GetInstance().Get("NumbiesTutorial.showTutorial"), 2);
			  p.buttonAccept.OnTouched = (Button f) => {
				PSDeltaDNA.Instance.SendEvent ("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialPopup", "YesButton", "Button", parms));
				TravelToScene("TutorialScene");
				p.Close();
			  };
			  p.buttonCancel.OnTouched = (Button f) => {
				PSDeltaDNA.Instance.SendEvent ("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialPopup", "NoButton", "Button", parms));
				TravelToLobby(NumbiesGameClient.WorldTypes.Water);
				p.Close();
			  };
			  p.buttonClose.OnTouched = (Button f) => {
				PSDeltaDNA.Instance.SendEvent ("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialPopup", "XButton", "Button", parms));
				TravelToLobby(NumbiesGameClient.WorldTypes.Water);
				p.Close();
			  };
			  PlayerPrefs.SetInt("ps.game.tutorialShowed", 1);
			});
		  } else {
			TravelToLobby(NumbiesGameClient.WorldTypes.Water);
		  }
		};
		worlds[1] = GetChildWidget<WidgetPreLobbyWorld>("WorldWind");
		worlds[1].OnTouched = (b) => {
			TravelToLobby(NumbiesGameClient.WorldTypes.Wind);
		};
		worlds[2] = GetChildWidget<WidgetPreLobbyWorld>("WorldEarth");
		worlds[2].OnTouched = (b) => {
			TravelToLobby (NumbiesGameClient.WorldTypes.Earth);
		};
		worlds[3] = GetChildWidget<WidgetPreLobbyWorld>("WorldFire");
		worlds[3].OnTouched = (b) => {
			TravelToLobby(NumbiesGameClient.WorldTypes.Fire);
		};

		// Each world spans two neighbouring range entries, and the last world spans its start plus
		// 3. For example, ranges {1,5,10,20} give Water 1-5, Wind 5-10, Earth 10-20 and Fire
		// 20-23. With fewer than four entries, or none, every world gets 0-0.
		if (gameClient.LevelRanges != null && gameClient.LevelRanges.Length >= 4) {
			worlds[0].Init(gameClient.LevelRanges[0], gameClient.LevelRanges[1], gameClient.Player.UserVariables.Level);
			worlds[1].Init(gameClient.LevelRanges[1], gameClient.LevelRanges[2], gameClient.Player.UserVariables.Level);
			worlds[2].Init(gameClient.LevelRanges[2], gameClient.LevelRanges[3], gameClient.Player.UserVariables.Level);
			worlds[3].Init(gameClient.LevelRanges[3], gameClient.LevelRanges[3] + 3, gameClient.Player.UserVariables.Level);
		} else {
			for (int i = 0; i < 4; i++) {
			worlds[i].Init(0, 0, gameClient.Player.UserVariables.Level);
			}
		}
	}

	/// <summary>
	/// Adds the UI fields, the player's coins and credits, the A/B test group and the global string
	/// "testAB.tutorial.&lt;group&gt;" to the given builder, and returns it for chaining.
	/// </summary>
	private DeltaDNA.EventBuilder GetDictionaryUIInterface(string UIName, string UIAction, string UIType, DeltaDNA.EventBuilder dictionary){
		return dictionary.AddParam("UIName", UIName)
		  .AddParam("UIAction", UIAction)
		  .AddParam("UIType", UIType)
		  .AddParam("userCoins", gameClient.Player.UserVariables.Coins)
		  .AddParam("userCredits", gameClient.Player.UserVariables.Credits)
		  .AddParam("userType", gameClient.Player.UserVariables.GetTestABCValue())
		  .AddParam("userTypeValue", GameController.GetGlobalString("testAB.tutorial." + gameClient.Player.UserVariables.GetTestABCValue()));
	}

	private void TravelToLobby(NumbiesGameClient.WorldTypes worldType) {
		// Must be set before the scene change, because LobbyScene reads WorldType for its music
		// and background.
		numbiesGameClient.WorldType = worldType;
		TravelToScene("LobbyScene");
	}

	private void OpenAppleWatchUrl() {
		// The link comes from the localized "AppleWatch.URL" string.
		Application.OpenURL(Locales.GetInstance().Get("AppleWatch.URL"));
	}
}
