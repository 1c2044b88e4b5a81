/*
 * Shows a tutorial message. Closing it during the bot's turn opens a hand popup that travels from
 * the bot avatar to numbieToGo, and the bot's explode is scheduled at 1.9 s, 0.2 s before the
 * hand's 2.1 s run ends.
 */
using TaldaRio;
using UnityEngine;

public class PopupNumbiesTutorial : Popup
{
	private NumbiesTutorialScene sceneScript;
	private float handDuration = 2.1f;

	public void InitPopup (string message, bool isPlayerTurn = true, WidgetBoardTileTutorial numbieToGo = null)
	{
		sceneScript = GameObject.Find("GameScene").GetComponent<NumbiesTutorialScene>();
		
		tk2dTextMesh label = GetChildLabel("LabelText");
		label.text = message;
		
		GetChildButton ("ButtonClose").OnTouched = delegate (Button _) {
			Close();
			//bot will destroy the numbie
			if(!isPlayerTurn)
			{
				// numbieToGo must be set whenever isPlayerTurn is false, because its position is
				// read here.
				OpenPopup<PopupNumbiesHand>("Numbies/Prefabs/Popups", (Vector2)sceneScript.avatarBot.transform.position, 
				                            ph => ph.Init((Vector2)numbieToGo.transform.position, handDuration));
				sceneScript.BotExplodeNumbie(handDuration - 0.2f);
			}
		};
	}
}
