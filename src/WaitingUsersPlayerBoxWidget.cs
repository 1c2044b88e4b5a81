/*
 * One seat box in the waiting room, showing a player's level, nickname, win rate, achievements,
 * coins and avatar. Awake hides the select box, installs an empty user and marks the box awake.
 * SetPlayerData always stores the user but draws labels only after awake, and data passed before
 * awake is replaced there by the empty user. OnStart clears the host marker.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WaitingUsersPlayerBoxWidget : Node
{
	private UserVariables user;

	private bool hasAwoken;

	protected override void OnAwake()
	{
		base.OnAwake();
		this.ShowSelect(false);
		this.user = new UserVariables(0);
		this.SetEmptyUser();
		this.hasAwoken = true;
	}

	protected override void OnStart()
	{
		base.OnStart();
		this.SetHost(false);
	}

	public void SetEmptyUser()
	{
		this.user.EmptyUser(0);
		this.SetPlayerData(this.user);
	}

	public void SetPlayerData(UserVariables user)
	{
		this.user = user;
		if (this.hasAwoken)
		{
			base.GetChildLabel("LabelLevel").text = user.Level.ToString();
			base.GetChildLabel("LabelNickname").text = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetNickname(user.PlayerId);
			// Integer division, so 2 wins in 3 games shows 66%. With no games played it shows 0%
			// instead of dividing by zero.
			base.GetChildLabel("LabelWinValue").text = ((user.GamesPlayed != 0) ? (user.GamesWon * 100 / user.GamesPlayed).ToString() : "0") + "%";
			base.GetChildLabel("LabelAchievementsValue").text = user.AchievementsWon.ToString() + "/" + user.AchievementsTotal.ToString();
			base.GetChildLabel("LabelCoins").text = user.Coins.ToStringLocale();
			this.SetAvatar(user.TalsavikId);
		}
	}

	public void SetHost(bool isHost)
	{
		base.GetChildSprite("SpriteHost").gameObject.SetActive(isHost);
	}

	public void ShowSelect(bool canSelect)
	{
		base.GetChildSprite("CheckboxSelect").gameObject.SetActive(canSelect);
	}

	public int GetPlayerId()
	{
		return this.user.PlayerId;
	}

	public bool IsUser()
	{
		// A PlayerId of zero or more counts as a seated player; the seat container counts players
		// with this.
		return this.user.PlayerId >= 0;
	}

	public void SetAvatar(long talsavikId)
	{
		tk2dSprite childSprite = base.GetChildSprite("PlayerAvatar");
		float x = childSprite.renderer.bounds.size.x;
		// The avatar sits 3% of the frame width to the right and is drawn one sort step above the
		// frame.
		Vector2 localPosition = new Vector2(x * 0.03f, 0f);
		childSprite.GetComponent<Avatar>().InitImage(talsavikId, 0.82f, 0.82f, 0f, localPosition, "Game popups", childSprite.SortingOrder + 1, null);
	}
}
