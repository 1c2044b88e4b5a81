/*
 * Shows a compact player panel with a points label, an avatar and a pot sprite. Init runs the base
 * setup, finds those children by name and hides the pot until UpdatePot shows it;
 * UpdateUserVariables stores values through the base, then loads the avatar.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
///   Extended variant of WidgetPlayerBox, which fita for the game panel with small info (DurakScene)
///   
/// </summary>
public class WidgetSmallPlayerBox : WidgetTimerPlayerBox {
	protected Avatar avatar;
	protected tk2dTextMesh labelPoints;
	protected tk2dSprite spritePot;

	public override void Init(TaldaRio.GameScene currentGameScene) {
		base.Init(currentGameScene);

		InitComponents();
	}

	private void InitComponents() {
		labelPoints 		= GetChildLabel("LabelNumPoints");
		avatar 				= GetChildAvatar("Avatar");
		spritePot 			= GetChildSprite("SpritePot");
		spritePot.Map(sprite => sprite.SetActive(false));
	}

	public override void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1) {
		base.UpdateUserVariables(userVariables, pairs, order);
		InitAvatar(userVariables.TalsavikId);
	}

	protected virtual void InitAvatar(long talsavikId) {
			// The avatar goes on its own renderer's sorting layer at the order stored by
			// UpdateUserVariables, which is -1 when no order is passed.
			avatar.InitImage(talsavikId, 0.35f, 1.0f, 0.0f, Vector3.zero, avatar.renderer.sortingLayerName, OrderInLayer, null);
	}

	public void UpdatePoints(int points, int totalPoints) {
		// A zero total shows only the points, so 3 and 0 give "3", while 3 and 10 give "3/10".
		labelPoints.text = points + (totalPoints == 0 ? string.Empty : "/" + totalPoints);
	}

	public void UpdatePot(bool hasPot) {
		spritePot.gameObject.SetActive(hasPot);
	}

	public override void ClearGameState() {
		base.ClearGameState();
		if (labelPoints != null) {
			// Rounds games reset the label to "0"; other games, or no client instance, clear it.
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsRoundsGame()) {
				labelPoints.text = "0";
			} else {
				labelPoints.text = string.Empty;
			}
		}
	}
}
