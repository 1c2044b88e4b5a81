/*
 * Shows one friend either as a ranking row (position, experience, level) or as a friends-list row
 * with online state and one action: challenge, change room or invite. Awake subscribes to the
 * friends-updated event and wires the three buttons once. Init stores the friend, draw order, mode
 * and position, then draws. Each friends update replaces the stored Friend with the entry matching
 * its TalsavikId and redraws, and OnDie unsubscribes. The button handlers read the friend at touch
 * time, so they follow these updates without being rewired.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;
using UnityEngine;

public class RankingPlayerWidget : Node
{
	private Friend friend;

	/// <summary>
	/// True in ranking mode, which hides the actions and the online state and shows the position.
	/// </summary>
	private bool ranking;

	/// <summary>
	/// Zero-based rank; it is shown as pos + 1.
	/// </summary>
	private int pos;

	private float heightAvatar;

	private Avatar avatar;

	protected override void OnAwake()
	{
		base.OnAwake();
		base.gameClient.Player.OnFriendsUpdated -= new Action(this.OnFriendsUpdated);
		base.gameClient.Player.OnFriendsUpdated += new Action(this.OnFriendsUpdated);
		// Height of the row's own renderer; the avatar is placed at 26% of it.
		this.heightAvatar = base.renderer.bounds.size.y;
		base.GetChildButton("ButtonChallenge").OnTouched += delegate (TaldaRio.Button ButtonScrollBar)
		{
			this.RequestChallenge();
		};
		base.GetChildButton("ButtonInvite").OnTouched += delegate (TaldaRio.Button ButtonScrollBar)
		{
			this.RequestInvite();
		};
		TaldaRio.Button childButton = base.GetChildButton("ButtonChangeRoom");
		childButton.OnTouched += delegate (TaldaRio.Button b)
		{
			// A room change needs an online friend whose server id maps to a known host other than
			// the current one. Otherwise the player sees an error, or a neutral notice if already
			// on that host.
			if (this.friend != null && this.friend.Online)
			{
				HostItem hostItem = base.gameClient.FindHostWithId(this.friend.Server);
				if (hostItem != null)
				{
					if (!hostItem.IsCurrentHost())
					{
						PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.MigrateHost(hostItem, null);
					}
					else
					{
						this.ShowErrorMessage("RankingPlayerWidget.AlreadyInSameRoom", PopupError.FeedbackType.Neutral, true, null);
					}
				}
				else
				{
					this.ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error, true, null);
				}
			}
			else
			{
				this.ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error, true, null);
			}
		};
		childButton.BlockInput = true;
		this.avatar = base.GetComponent<Avatar>();
	}

	protected override void OnDie()
	{
		base.OnDie();
		base.gameClient.Player.OnFriendsUpdated -= new Action(this.OnFriendsUpdated);
	}

	public void Init(Friend friend, int defaultZ, bool ranking, int pos)
	{
		this.friend = friend;
		this.defaultZ = defaultZ;
		this.ranking = ranking;
		this.pos = pos;
		this.UpdateWidget();
	}

	private void UpdateWidget()
	{
		this.avatar.InitImage(this.friend.TalsavikId, 0.77f, 0.77f, 0f, new Vector2(0f, this.heightAvatar * 0.26f), "Game popups", this.defaultZ + 1, null);
		// A null real name is shown as a single space.
		base.GetChildLabel("LabelName").text = ((this.friend.Realname != null) ? this.friend.Realname : " ");
		base.GetChildLabel("LabelWeekExp").text = this.friend.WeekPoints.ToStringLocale() + " XP";
		base.GetChildLabel("LabelTotalExp").text = this.friend.TotalPoints.ToStringLocale() + " XP";
		base.GetChildLabel("LabelLevel").text = this.friend.Level.ToString();
		if (this.ranking)
		{
			base.GetChildButton("ButtonChallenge").gameObject.SetActive(false);
			base.GetChildButton("ButtonChangeRoom").gameObject.SetActive(false);
			base.GetChildButton("ButtonInvite").gameObject.SetActive(false);
			base.GetChildLabel("LabelInGame").gameObject.SetActive(false);
			base.GetChildSprite("SpriteOnline").gameObject.SetActive(false);
			// Positions 0 to 2 use the sprites number1 to number3. From 3 on, the number4 sprite
			// is shown with a text label, so pos 5 shows number4 and "6".
			base.GetChildSprite("SpritePosition").SetSprite("number" + ((this.pos < 3) ? (this.pos + 1).ToString() : "4"));
			tk2dTextMesh childLabel = base.GetChildLabel("LabelPosition");
			childLabel.gameObject.SetActive(this.pos >= 3);
			childLabel.text = (this.pos + 1).ToString();
			return;
		}
		base.GetChildSprite("SpritePosition").gameObject.SetActive(false);
		base.GetChildLabel("LabelTitleTotal").gameObject.SetActive(false);
		// List mode turns all actions on first, and the branches below switch off what does not
		// apply, so each redraw starts from the same set whatever the previous state was.
		base.GetChildButton("ButtonChallenge").gameObject.SetActive(true);
		base.GetChildButton("ButtonChangeRoom").gameObject.SetActive(true);
		base.GetChildButton("ButtonInvite").gameObject.SetActive(true);
		base.GetChildLabel("LabelInGame").gameObject.SetActive(true);
		// Online in a room with the "g" flag set shows only the in-game label. Online in a room
		// without it shows only challenge. Online without a room shows only change room. Offline
		// shows only invite.
		if (this.friend.Online)
		{
			base.GetChildSprite("SpriteOnline").SetSprite("conectado_on");
			if (this.friend.Room != null)
			{
				if (this.friend.Room.GetBool("g"))
				{
					base.GetChildButton("ButtonChallenge").gameObject.SetActive(false);
					base.GetChildButton("ButtonChangeRoom").gameObject.SetActive(false);
					base.GetChildButton("ButtonInvite").gameObject.SetActive(false);
				}
				else
				{
					base.GetChildLabel("LabelInGame").gameObject.SetActive(false);
					base.GetChildButton("ButtonChangeRoom").gameObject.SetActive(false);
					base.GetChildButton("ButtonInvite").gameObject.SetActive(false);
				}
			}
			else
			{
				base.GetChildLabel("LabelInGame").gameObject.SetActive(false);
				base.GetChildButton("ButtonChallenge").gameObject.SetActive(false);
				base.GetChildButton("ButtonInvite").gameObject.SetActive(false);
			}
		}
		else
		{
			base.GetChildSprite("SpriteOnline").SetSprite("conectado_off");
			base.GetChildButton("ButtonChallenge").gameObject.SetActive(false);
			base.GetChildButton("ButtonChangeRoom").gameObject.SetActive(false);
			base.GetChildLabel("LabelInGame").gameObject.SetActive(false);
		}
	}

	private void OnFriendsUpdated()
	{
		// Subscribed from awake until the row dies, so every friends update redraws it.
		for (int i = 0; i < base.gameClient.Player.Friends.Count; i++)
		{
			Friend friend = base.gameClient.Player.Friends[i];
			if (friend.TalsavikId == this.friend.TalsavikId)
			{
				this.friend = friend;
				break;
			}
		}
		this.UpdateWidget();
	}

	private void RequestChallenge()
	{
		// The challenge is sent through the game client by nickname, not by id.
		PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.RequestInvite(this.friend.Nickname);
	}

	private void RequestInvite()
	{
		// The friend's PlatformId is the only recipient, and the result is ignored.
		PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().FBController.SendInvitation(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Facebook.Invitation", new object[0]), new string[]
		{
			this.friend.PlatformId.ToString()
		}, delegate (bool res)
		{
		});
	}
}
