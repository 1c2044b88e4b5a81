/*
 * Tells the player the game is empty and lets them leave, showing the current world's numbie. Ok
 * requests a room exit with true and leaves the popup open.
 */
using UnityEngine;
using TaldaRio;

public class PopupNumbiesLeaveEmptyGame : Popup
{
	private NumbiesGameClient numbiesGameClient;
	
	public GameObject NumbieWater;
	public GameObject NumbieAir;
	public GameObject NumbieGround;
	public GameObject NumbieFire;
	
	public void Init(GameData gameData)
	{
		numbiesGameClient = gameClient as NumbiesGameClient;
		
		GetChildButton("ButtonOk").OnTouched = (x) => { 
			gameClient.RequestExitRoom(true);
		};
		
		SetNumbie();
	}
	
	private void SetNumbie()
	{
		GameObject numbieSprite;
		// Uses the same prefab choice as the exit popup, with fire covering every world not
		// listed. The numbie sits 161 units up at double scale.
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
		
		numbieSprite.transform.localPosition = new Vector2(0, 161);
		numbieSprite.transform.localScale = new Vector3(2,2,1);
	}
}
