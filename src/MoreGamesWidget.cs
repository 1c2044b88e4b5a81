/*
 * A store-link button for another game. Its label and logo are looked up by the game name, and a
 * touch opens the store page for storeId.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class MoreGamesWidget : TaldaRio.Button
{
	private tk2dTextMesh labelName;
	private tk2dSprite gameLogo;
	private tk2dSprite popup;

	public void Init(string gameName, string storeId)
	{
		this.labelName = base.GetChildLabel("LabelName");
		if (this.labelName)
		{
			this.labelName.text = PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("PopupMoreGames." + gameName, new object[0]);
		}
		this.gameLogo = base.GetChildSprite("Logo");
		if (this.gameLogo)
		{
			this.gameLogo.SetSprite(gameName);
		}
		this.OnTouched = delegate (TaldaRio.Button x)
		{
			Utils.OpenAppStore(storeId);
		};
		// ContainsPoint reads this sprite, so Init must run before any touch is tested.
		this.popup = this.GetSprite("PopupMoreGames");
	}

	public override bool ContainsPoint(Vector2 point)
	{
		// A touch counts only if it hits the button and the button's center lies inside the
		// popup's bounds. Entries whose center lies outside the popup ignore touches.
		bool result = this.CheckContainsPoint(point);
		Vector3 center = base.gameObject.GetBounds().center;
		return result && this.popup.GetBounds().Contains2D(center);
	}
}
