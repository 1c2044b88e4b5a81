/*
 * Fills the end-of-game popup for a Numbies match. It restyles the popup for a loss, sets the
 * title and labels from the result, and shows both players' avatars and points. It then passes the
 * prize to the shared end-game setup. The continue button is hidden on start, and the dim backdrop
 * is built as a screen-sized sprite that fades in.
 */
using TaldaRio;
using UnityEngine;


public class PopupNumbiesEndGame : PopupEndGame
{
	protected override void OnStart()
	{
		base.OnStart();

		HideButtonContinue();
	}
	
	public void Init(bool imWinner, bool tie, long player1, long player2, long points1, long points2, long price, long exp)
	{
		// A tie still gets the lose styling when imWinner is false; a tie changes only the title.
		if (!imWinner)
		{
			GetChildSprite("Bg").color = new Color32(130, 134, 135, 255);
			GetChildSprite("SpriteNumbieBgColor").color = Color.gray;
			GetChildSprite("SpriteNumbie").SetSprite("circle-ico-lose");
			GetChildLabel("LabelBag").color = new Color32(203, 0, 0, 255);

			GetChildGameObject("rainStar2").SetActive(false);
			GetChildGameObject("rain").SetActive(true);
		}

		if (tie)
		{
			GetChildLabel("LabelTitle").text =
				PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupEndGame.Draw.TitleLabel");
		}
		else
		{
			GetChildLabel("LabelTitle").text =
				PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".TitleLabel");
		}
		// These keys follow imWinner only, so a tie shows the Win or Lose text.
		GetChildLabel("LabelContinue").text =
			PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".ContinueLabel");
		GetChildLabel("LabelShare").text =
			PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".ShareLabel");

		GetChildLabel("LabelPoints1").text = points1.ToString();
		GetChildLabel("LabelPoints2").text = points2.ToString();

		// An id above zero loads that player's avatar one sorting order below the avatar's own
		// renderer; otherwise the waiting sprite is hidden.
		if (player1 > 0)
		{
			var avatar = GetChildWidget<Avatar>("AvatarPlayer1");
			avatar.InitImage(player1, 1.1f, 1.1f, 0, Vector2.zero, "Game popups", avatar.renderer.sortingOrder - 1, null);
		}
		else
		{
			GetChildSprite("SpriteAvatarWaiting1").gameObject.SetActive(false);
		}

		if (player2 > 0)
		{
			var avatar = GetChildWidget<Avatar>("AvatarPlayer2");
			avatar.InitImage(player2, 1.1f, 1.1f, 0, Vector2.zero, "Game popups", avatar.renderer.sortingOrder - 1, null);
		}
		else
		{
			GetChildSprite("SpriteAvatarWaiting2").gameObject.SetActive(false);
		}

		GetChildLabel("LabelBag").text = price.ToString();
        GetChildLabel("LabelPoints").text = "+" + GetPoints(imWinner, exp, -price, 2);

		InitCommon(imWinner, price, price, false);
	}
    
    protected override void AddDim()
	{
		// isOpening stays true until the fade-in below finishes.
		isOpening = true;
		Color dimColor = new Color(10f / 255f, 10f / 255f, 10f / 255f, 0.6f);

		// Create texture with dim color
		Texture2D texture = new Texture2D(1, 1);
		texture.SetPixel(0, 0, dimColor);
		texture.Apply();

		GameObject dim = Dim = new GameObject("DimFade");
		dim.transform.parent = transform;
		SpriteRenderer spriteRenderer = dim.AddComponent<SpriteRenderer>();

		Rect rect = new Rect(0, 0, texture.width, texture.height);
		Sprite sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 1.0f);

		// Add to scene
		spriteRenderer.sortingLayerName = gameObject.GetComponent<Renderer>().sortingLayerName;
		// The dim sits on the popup's own sorting layer, three steps below defaultZ.
		spriteRenderer.sortingOrder = defaultZ - 3;
		spriteRenderer.material.mainTexture = texture;
		spriteRenderer.sprite = sprite;
		
		Color spriteColor = spriteRenderer.color;
		// Alpha starts at zero so the fade-in runs from invisible over 0.4 seconds.
		spriteColor.a = 0;
		spriteRenderer.color = spriteColor;

		dim.transform.position = new Vector3(0.0f, 0.0f, -1.0f);
		dim.transform.localScale = new Vector3(Cam.ScreenExtents.width, Cam.ScreenExtents.height, 1.0f);

		Node nodeDim = dim.AddComponent<Node>();
		
		NodeActionFadeIn pop = new NodeActionFadeIn(0.4f);
		nodeDim.RunAction(pop);
		pop.OnFinish(a => {isOpening = false;});
	}
}
