/*
 * Asks the player to confirm leaving a game and shows the world's numbie. Init must run first,
 * because it sets the client that SetNumbie reads. No just closes the popup. Yes requests the room
 * exit and a cancel of the game by its Id, without closing the popup.
 */
using UnityEngine;
using TaldaRio;

public class PopupNumbiesExitGame : Popup
{
	private NumbiesGameClient numbiesGameClient;
	
	public GameObject NumbieWater;
	public GameObject NumbieAir;
	public GameObject NumbieGround;
	public GameObject NumbieFire;

	public void Init(bool gameStopped, GameData gameData)
	{
		numbiesGameClient = gameClient as NumbiesGameClient;
		
		GetChildButton("ButtonNo").OnTouched = (x) => { Close(); };
		GetChildButton("ButtonYes").OnTouched = (x) => { 
			gameClient.RequestExitRoom(gameStopped);
			numbiesGameClient.RequestRoomCancel(gameData.Id);
		};

		SetNumbie();
	}

	private void SetNumbie()
	{
		GameObject numbieSprite;
		// Wind uses the air prefab and Earth the ground prefab. Fire, None and any other world
		// fall through to the fire prefab.
		switch(numbiesGameClient.WorldType)
		{
			case NumbiesGameClient.WorldTypes.Water:
				numbieSprite = InstantiateObject(NumbieWater, transform);
				break;
			case NumbiesGameClient.WorldTypes.Wind:
				numbieSprite = InstantiateObject(NumbieAir, transform);
				break;
			case NumbiesGameClient.WorldTypes.Earth:
				numbieSprite = InstantiateObject(NumbieGround, transform);
				break;
			default:
				numbieSprite = InstantiateObject(NumbieFire, transform);
				break;
		}
		
		numbieSprite.transform.localPosition = new Vector2(0, 141);
		numbieSprite.transform.localScale = new Vector3(2,2,1);
	}
}
