/*
 * Fills one player's row in the end-of-round table: name, avatar, total points and up to three
 * round scores. In pairs mode only the name and avatar are set.
 */
using TaldaRio;
using System.Globalization;
using UnityEngine;

public class EndRoundPlayerWidget : Node
{
	public PlayerPoints Player
	{
		get;
		private set;
	}

	public void Init(PlayerPoints player, int numRound, float avatarSize, int popupZ, bool pairs)
	{
		this.Player = player;
		if (string.IsNullOrEmpty(player.Nickname))
		{
			// An empty nickname triggers a request for the player's basic variables. The label
			// still gets the empty name now, and SetNick can replace it later.
			base.gameClient.RequestBasicVariables(player.TalsavikId, string.Empty);
		}
		base.GetChildLabel("LabelName").text = player.Nickname;
		base.GetChildAvatar("SpriteAvatar").InitImage(player.TalsavikId, avatarSize, avatarSize, 0f, new Vector2(0f, 0f), "Game popups", 2 + popupZ, null);
		if (pairs)
		{
			return;
		}
		base.GetChildLabel("LabelTotalPointsValue").text = player.FinalPoints.ToString();
		if (numRound <= 0)
		{
			return;
		}
		// A round label gets its score only when RoundPoints has an entry for it. Labels past
		// numRound are hidden, so numRound 2 hides LabelPointsRound3.
		for (int i = 0; i < 3; i++)
		{
			if (player.RoundPoints.Length > i)
			{
				base.GetChildLabel("LabelPointsRound" + (i + 1)).text = player.RoundPoints[i].ToString(CultureInfo.InvariantCulture);
			}
			if (numRound < i + 1)
			{
				base.GetChildLabel("LabelPointsRound" + (i + 1)).gameObject.SetActive(false);
			}
		}
	}

	public void SetNick(string nick)
	{
		base.GetChildLabel("LabelName").text = nick;
	}
}
