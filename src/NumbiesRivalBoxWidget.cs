/*
 * Fills one rival entry in a list with an avatar, name, level and online marker. Its invite button
 * sends the invitation, shows a loading popup and, after a short delay, asks the create-game popup
 * to start a match against that rival.
 */
using System.Collections;
using TaldaRio;
using UnityEngine;

public class NumbiesRivalBoxWidget : Node {

	public bool IsOnline;

    private Avatar avatar;
    private PopupNumbiesCreateGame popupCreateGame;

	protected override void OnAwake ()
	{
		base.OnAwake();

		avatar = GetComponentInChildren<Avatar>();

		// Found by object name in the scene, so a GameObject called "PopupNumbiesCreateGame" must
		// exist when this widget wakes.
		popupCreateGame = GameObject.Find("PopupNumbiesCreateGame").GetComponent<PopupNumbiesCreateGame>();

	}

	public void Init(long rivalId, string rivalName, int rivalLevel, bool isOnline)
	{

		var avatarSprite = GetChildSprite("Avatar");
		IsOnline = isOnline;
		// The avatar image is drawn one sorting step below the "Avatar" sprite.
		avatar.InitImage(rivalId, 0.61f, 0.61f, 0, new Vector2(3f, 2.7f), "Game popups", avatarSprite.SortingOrder - 1);

		GetChildLabel("LabelName").text = rivalName;

		GetChildLabel("LabelLevelNumber").text = rivalLevel.ToString();

        GetChildSprite("SpriteOnline").SetSprite(isOnline ? "conectado_on" : "conectado_off");

		var button = GetChildButton("ButtonInvite");
		// Each call to Init adds another handler to the button.
		button.OnTouched += _ =>
		{
			StartCoroutine(RequestChallenge(rivalName, rivalId));
		};
	}

    private IEnumerator RequestChallenge(string rivalName, long rivalId)
	{
        // The id is turned into a string by concatenation, because the invitation takes an array
        // of string ids.
        GameController.Instance.FBController.SendInvitation("TRANSLATEME, quieres invitar a " + rivalName + "?", new[] { rivalId + string.Empty }, _ => { });
        GameController.Instance.Client.RequestInvite(rivalName);

        OpenPopup<PopupLoading>(p =>
        {
            p.SetText(Locales.Instance.Get("PopupLoading.creatingGame"), string.Empty);

        }, null, "popupLoading");

		// The game is created 1.5 seconds after the loading popup opens.
		yield return new WaitForSeconds(1.5f);
        popupCreateGame.CreateGame(rivalId);

	}

}
