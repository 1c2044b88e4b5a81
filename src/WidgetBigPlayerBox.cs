/*
 * Fills a large player panel with a player's nickname, level, achievement count, coins and avatar
 * image. Init runs the base timer-box setup, then looks up the child labels and sprites by name.
 * UpdateUserVariables stores values through the base and writes them to those children, so Init
 * must run first.
 */
using UnityEngine;
using TaldaRio.Extensions;

/// <summary>
///   Extended variant of WidgetPlayerBox, which fita for the game panel with big info (NardyScene)
///   
/// </summary>
public class WidgetBigPlayerBox : WidgetTimerPlayerBox {
	protected tk2dTextMesh labelName;
	protected tk2dTextMesh labelLevel;
	protected tk2dTextMesh labelAchievements;
	protected tk2dTextMesh labelCoins;
	protected Avatar avatar;
	protected tk2dSprite defaultAvatar;

	public override void Init(TaldaRio.GameScene currentGameScene) {
		base.Init(currentGameScene);
		InitComponents();
	}

	private void InitComponents() {
		labelName 			= GetChildLabel("LabelName");
		labelLevel 			= GetChildLabel("LabelLevel");
		labelAchievements 	= GetChildLabel("LabelAchievements");
		labelCoins  		= GetChildLabel("LabelCoins");

		avatar				= GetChildAvatar("SpriteBox");
		// When no child named SpriteBox yields an avatar, GetAvatar is tried with the same name.
		if (avatar == null) {
			avatar			= GetAvatar("SpriteBox");
		}
		defaultAvatar 		= GetChildSprite("DefaultAvatar") ?? GetChildSprite("Avatar_default");
	}

	public override void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1) {
		base.UpdateUserVariables(userVariables, pairs, order);
		labelName.text = gameClient.GetNickname(userVariables.PlayerId);
		labelLevel.text = userVariables.Level.ToStringLocale();
		labelAchievements.text = userVariables.AchievementsWon.ToStringLocale();
		labelCoins.text = userVariables.Coins.ToStringLocale();
			
		// The avatar uses 89% of the placeholder sprite's scale and its local position, so a scale
		// of 1.0 gives 0.89; with no placeholder, fixed values are passed.
		if (defaultAvatar != null) {
			avatar.InitImage(userVariables.TalsavikId, defaultAvatar.scale.x * 0.89f, defaultAvatar.scale.y * 0.89f, 0.0f, defaultAvatar.transform.localPosition, "UI", -1, null);
		} else {
			avatar.InitImage(userVariables.TalsavikId, 0.72f, 1.0f, 0.0f, new Vector3(2.0f, 5.0f, 0.0f), "UI", -1, null);
		}
	}
}
