/*
 * Draws one friend row in the game-creation list: an online dot, the avatar, the nickname, and
 * either a join check box or an action button. Init stores the friend and the draw order,
 * subscribes to the player's friends-updated event and draws the row. Each update swaps in the
 * matching fresh Friend and redraws, and OnDie unsubscribes. The action button's handler is
 * reassigned on every redraw, so it always matches the friend's current state. Callers read the
 * row's choice through IsSelected and GetNickname.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;
using UnityEngine;

public class CreateGameFriendWidget : Node
{
	private Friend friend;
	private CheckBox joinCheckBox;
	private TaldaRio.Button buttonAction;
	private tk2dTextMesh labelAction;
	/// <summary>
	/// Base sort order for the row; the avatar is drawn one step above it.
	/// </summary>
	private int widgetZ;

	protected override void OnAwake()
	{
		base.OnAwake();
		this.joinCheckBox = base.GetChildCheckBox("CheckBoxJoin");
		this.buttonAction = base.GetChildButton("ButtonAction");
		this.labelAction = base.GetChildLabel("LabelAction");
	}

	public void Init(Friend friend, int _widgetZ)
	{
		// Removing before adding leaves a single subscription when Init runs more than once on the
		// same row.
		base.gameClient.Player.OnFriendsUpdated -= new Action(this.OnFriendsUpdated);
		base.gameClient.Player.OnFriendsUpdated += new Action(this.OnFriendsUpdated);
		this.friend = friend;
		this.widgetZ = _widgetZ;
		this.UpdateWidget();
	}

	protected override void OnDie()
	{
		base.OnDie();
		base.gameClient.Player.OnFriendsUpdated -= new Action(this.OnFriendsUpdated);
	}

	private void UpdateWidget()
	{
		base.GetChildSprite("ImageOnline").SetSprite(this.friend.Online ? "create_game-connected" : "create_game-disconnected");
		base.GetChildAvatar("ImageAvatar").InitImage(this.friend.TalsavikId, 0.4f, 0.4f, 0.0f, Vector3.zero, "Game popups", this.widgetZ + 1, null);
		base.GetChildLabel("LabelNickname").text = this.friend.Nickname;
		CustomShader component = this.buttonAction.GetComponent<CustomShader>();
		// There are three states. Online with a room shows only the join check box. Online without
		// a room shows the button as a room change. Offline shows the button as an invite.
		if (this.friend.Online)
		{
			if (this.friend.Room != null)
			{
				this.joinCheckBox.SetActive(true);
				this.buttonAction.SetActive(false);
				// Returning here keeps the button's earlier handler and preset, but the button is
				// hidden.
				return;
			}
			this.joinCheckBox.SetActive(false);
			this.buttonAction.SetActive(true);
			this.labelAction.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupCreateGame.changeRoom", new object[0]);
			ShaderPreset shaderPreset = Resources.LoadAssetAtPath<ShaderPreset>("Assets/TaldaRio/Presets/Buttons/SimpleButtonRoundOrange.asset");
			if (shaderPreset != null)
			{
				component.SetPreset(shaderPreset);
			}
			// Assigning instead of adding replaces the handler from an earlier redraw, so one
			// touch runs one action.
			this.buttonAction.OnTouched = delegate (TaldaRio.Button x)
			{
				this.RequestRoomChange();
				return;
			};
			return;
		}
		else
		{
			this.joinCheckBox.SetActive(false);
			this.buttonAction.SetActive(true);
			this.labelAction.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupCreateGame.invite", new object[0]);
			ShaderPreset shaderPreset2 = Resources.LoadAssetAtPath<ShaderPreset>("Assets/TaldaRio/Presets/Buttons/SimpleButtonRoundBlue.asset");
			if (shaderPreset2 != null)
			{
				component.SetPreset(shaderPreset2);
			}
			this.buttonAction.OnTouched = delegate (TaldaRio.Button x)
			{
				this.RequestInvite();
				return;
			};
			return;
		}
	}

	public bool IsSelected()
	{
		return this.joinCheckBox.IsChecked();
	}

	public string GetNickname()
	{
		return this.friend.Nickname;
	}

	/// <summary>
	/// Stays subscribed from Init until the row dies, so every friends update redraws it.
	/// </summary>
	private void OnFriendsUpdated()
	{
		for (int i = 0; i < base.gameClient.Player.Friends.Count; i++)
		{
			Friend friend = base.gameClient.Player.Friends[i];
			// Friends are matched by TalsavikId. If no entry matches, the old Friend is kept and
			// redrawn unchanged.
			if (friend.TalsavikId == this.friend.TalsavikId)
			{
				this.friend = friend;
				break;
			}
		}
		this.UpdateWidget();
	}

	private void RequestInvite()
	{
		// The friend's PlatformId, as a string, is the only recipient, and the completion callback
		// ignores the result.
		PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().FBController.SendInvitation(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Facebook.Invitation", new object[0]), new string[]
		{
			this.friend.PlatformId.ToString()
		}, delegate (bool res)
		{
		});
	}

	private void RequestRoomChange()
	{
		// Covers a row that was never initialised and a friend who went offline after the last
		// redraw.
		if (this.friend != null && this.friend.Online)
		{
			HostItem hostItem = base.gameClient.FindHostWithId(this.friend.Server);
			if (hostItem != null)
			{
				// If the client already uses that host, a neutral notice is shown instead of a
				// migration.
				if (!hostItem.IsCurrentHost())
				{
					PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.MigrateHost(hostItem, null);
					return;
				}
				this.ShowErrorMessage("RankingPlayerWidget.AlreadyInSameRoom", PopupError.FeedbackType.Neutral, true, null);
				return;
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
	}
}
