/*
 * Shows the end-of-tutorial result and sends the player onward. OnAwake caches the four swappable
 * buttons, and Init relies on that cache. Init styles the popup for a win or a loss, wires each
 * button to log a DeltaDNA interaction before changing scene or requesting a match, and shows one
 * button pair chosen by an A/B test value. AddDim replaces the base dim with a full-screen fade,
 * and GetDictionaryUIInterface builds the analytics payload that every handler shares.
 */
using UnityEngine;
using TaldaRio;

public class PopupNumbiesEndGameTutorial : Popup
{
	private NumbiesGameClient numbiesGameClient;
	
	//New ABC
	private Button buttonRepeat;
	private Button buttonPlay;
	private Button buttonGoToLobby;
	private Button buttonStartGame;
	
	#region Events

	protected override void OnAwake ()
	{
		base.OnAwake ();
		
		// Stays null if the client is not a NumbiesGameClient; only the start-game handler reads
		// it.
		numbiesGameClient = gameClient as NumbiesGameClient;

		//New ABC
		buttonRepeat = GetChildButton("ButtonRepeat"); 
		buttonPlay = GetChildButton("ButtonPlay");
		buttonGoToLobby = GetChildButton("ButtonGoToLobby"); 
		buttonStartGame = GetChildButton("ButtonStartGame");
	}

	protected override void OnStart ()
	{
		base.OnStart ();
	}
	#endregion

	#region Init
	public void Init (bool imWinner, long player1, long player2, long points1, long points2)
	{
		//No change text for tutorial
		if(!imWinner)
		{			
			// Runs only on a loss: it greys the backdrop, swaps in the lose icon and replaces the
			// star effect with rain, while a win keeps the prefab's look.
			GetChildSprite("Bg").color = new Color32(130, 134, 135, 255);
			GetChildSprite("SpriteNumbieBgColor").color = Color.gray;
			GetChildSprite("SpriteNumbie").SetSprite("circle-ico-lose");
			GetChildGameObject("rainStar2").SetActive(false);
			GetChildGameObject("rain").SetActive(true);
		}
		// The key becomes PopupEndGame.Win.TitleLabel or PopupEndGame.Lose.TitleLabel.
		GetChildLabel("LabelTitle").text = Locales.GetInstance().Get("PopupEndGame." + ((imWinner) ? "Win" : "Lose") + ".TitleLabel");
		GetChildLabel("LabelRepeat").text = Locales.GetInstance().Get("PopupEndGameTutorial.RepeatLabel");
		GetChildLabel("LabelPlay").text = Locales.GetInstance().Get("PopupEndGameTutorial.PlayLabel");

		Avatar avatarPlayer1 = GetChildWidget<Avatar>("AvatarPlayer1");
		// Draws the image on the Game popups layer, one sorting step below the avatar's own
		// renderer.
		avatarPlayer1.InitImage(player1, 1.1f, 1.1f, 0f, Vector2.zero, "Game popups", avatarPlayer1.GetComponent<Renderer>().sortingOrder - 1, null);

		// Looked up once and captured by every handler below, so a GameScene object carrying a
		// NumbiesTutorialScene must exist when Init runs.
		NumbiesTutorialScene sceneScript = GameObject.Find("GameScene").GetComponent<NumbiesTutorialScene>();
		// The close, repeat, play and go-to-lobby handlers all log the event first, then travel,
		// then close the popup.
		GetChildButton("ButtonClose").OnTouched = delegate(Button _) 
		{
			PSDeltaDNA.Instance.SendEvent("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialEndPopup", "ButtonClose", "Button", parms));

			sceneScript.TravelToScene ("LobbyScene");			
			Close(); 
		};


		this.buttonRepeat.OnTouched = (_) =>
		{
			PSDeltaDNA.Instance.SendEvent("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialEndPopup", "ButtonRepeat", "Button", parms));
			sceneScript.TravelToScene ("TutorialScene");
			Close ();
		};


		this.buttonPlay.OnTouched = (_) =>
		{
			PSDeltaDNA.Instance.SendEvent("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialEndPopup", "ButtonPlayLobby", "Button", parms));
			sceneScript.TravelToScene ("LobbyScene");
			Close ();
		};
		
		this.buttonGoToLobby.OnTouched = (_) =>
		{
			PSDeltaDNA.Instance.SendEvent("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialEndPopup", "ButtonGoToLobby", "Button", parms));
			sceneScript.TravelToScene ("LobbyScene");
			Close ();
		};
		

		// Unlike the others, this handler keeps the popup open and the scene unchanged, and asks
		// the client for a match instead.
		this.buttonStartGame.OnTouched = (_) =>
		{
			PSDeltaDNA.Instance.SendEvent("uiTutorialInteraction", parms => GetDictionaryUIInterface("TutorialEndPopup", "ButtonStartGame", "Button", parms));
			numbiesGameClient.RequestRoomPlay();
		};
		
		// The player's A/B group keys a global string. The value NEW_ENDGAMEBUTTONS shows the
		// lobby and start-game pair, and any other value shows repeat and play, so exactly one
		// pair is visible.
		if(GameController.GetGlobalString("testAB.tutorial." + gameClient.Player.UserVariables.GetTestABCValue()) == "NEW_ENDGAMEBUTTONS")
		{
			this.buttonGoToLobby.gameObject.SetActive(true);
			this.buttonStartGame.gameObject.SetActive(true);
			this.buttonRepeat.gameObject.SetActive(false);
			this.buttonPlay.gameObject.SetActive(false);
		}
		else
		{
			this.buttonGoToLobby.gameObject.SetActive(false);
			this.buttonStartGame.gameObject.SetActive(false);
			this.buttonRepeat.gameObject.SetActive(true);
			this.buttonPlay.gameObject.SetActive(true);
		}
		
		GetChildLabel("LabelPoints1").text = points1.ToString();
		GetChildLabel("LabelPoints2").text = points2.ToString();
		
		AudioManager.GetInstance().PlaySound (imWinner ? "Common/Audio/endgame-win" : "Common/Audio/endgame-lose", -1f, true);
	}
	#endregion
	#region Dim
	/// <summary>
	/// Builds the dim in code: a 1x1 texture tinted dark at 60% alpha becomes a sprite at one pixel
	/// per unit, so scaling it by the screen extents covers the whole screen.
	/// </summary>
	protected override void AddDim()
	{
		// isOpening stays true until the 0.4 second fade-in finishes, when the OnFinish callback
		// below clears it.
		isOpening = true;
		//Add dark background to prevent long wait, this can be replaced later with nicer tech
		Color color = new Color(10f / 255f, 10f / 255f, 10f / 255f, 0.6f);
		Texture2D blackTexture = new Texture2D(1, 1);
		blackTexture.SetPixel(0, 0, color);
		blackTexture.Apply();
		
		GameObject background = Dim = new GameObject("DimFade");
		background.transform.parent = transform;
		SpriteRenderer spriteRenderer = background.AddComponent<SpriteRenderer>();
		Rect rect = new Rect(0, 0, blackTexture.width, blackTexture.height);
		Sprite blackSprite = Sprite.Create(blackTexture, rect, new Vector2(0.5f, 0.5f), 1);
		
		spriteRenderer.sortingLayerName = gameObject.GetComponent<Renderer>().sortingLayerName;
		// Three orders below the popup's base order, on the popup's own layer, so the dim draws
		// behind the popup content.
		spriteRenderer.sortingOrder = defaultZ - 3;
		spriteRenderer.material.mainTexture = blackTexture;
		spriteRenderer.sprite = blackSprite;
		
		// Starts fully transparent so the fade-in begins from invisible.
		Color clear = spriteRenderer.color;
		clear.a = 0f;
		spriteRenderer.color = clear;
		
		background.transform.position = new Vector3(0, 0, -1);
		background.transform.localScale = new Vector3(Cam.ScreenExtents.width, Cam.ScreenExtents.height, 1f);
		
		Node node = background.AddComponent<Node>();

		NodeActionFadeIn fadeIn = new NodeActionFadeIn(0.4f);
		node.RunAction(fadeIn);
		
		fadeIn.OnFinish((a) => {
			isOpening = false;
		});
	}

	/// <summary>
	/// Adds the UI name, action and type, the player's coins, credits, A/B group and that group's
	/// configured value, plus a fixed stepID. It returns the same builder, so the SendEvent
	/// callbacks can hand it straight back.
	/// </summary>
	private DeltaDNA.EventBuilder GetDictionaryUIInterface(string UIName, string UIAction, string UIType, DeltaDNA.EventBuilder dictionary)
	{
		return dictionary
			.AddParam("UIName", UIName)
			.AddParam("UIAction", UIAction)
			.AddParam("UIType", UIType)
			.AddParam("userCoins", gameClient.Player.UserVariables.Coins)
			.AddParam("userCredits", gameClient.Player.UserVariables.Credits)
			.AddParam("userType", gameClient.Player.UserVariables.GetTestABCValue())
			.AddParam("userTypeValue", GameController.GetGlobalString("testAB.tutorial." + gameClient.Player.UserVariables.GetTestABCValue()))
				.AddParam("stepID", 16);
	}
	#endregion
}
