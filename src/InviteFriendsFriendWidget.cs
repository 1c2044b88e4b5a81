/*
 * One selectable row in the friend-invite list, bound to a FacebookFriend. Touching the row flips
 * the friend's own selected flag, and Init restores the check box from that flag, so the selection
 * is stored on the friend and not on the row.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class InviteFriendsFriendWidget : Node
{
	private FacebookFriend friend;
	private CheckBox checkBoxSelect;
	private Avatar avatar;
	private float heightAvatar;

	protected override void OnAwake()
	{
		base.OnAwake();
		this.checkBoxSelect = base.GetComponent<CheckBox>();
		this.avatar = base.GetChildAvatar("Avatar");
		this.checkBoxSelect.OnTouched += delegate (TaldaRio.Button CheckBox)
		{
			this.friend.ToggleSelected();
		};
		// Measured once here; Init places the avatar at 15% of this height.
		this.heightAvatar = this.avatar.GetBounds().size.y;
	}

	public void Init(FacebookFriend friend, int defaultZ, int pos)
	{
		this.friend = friend;
		this.avatar.InitImage(friend.urlImage, 0.77f, 0.77f, 0f, new Vector2(0f, this.heightAvatar * 0.15f), "Game popups", defaultZ + 1, 100f, (long)pos, null);
		base.GetChildLabel("LabelName").text = friend.name;
		this.Select(friend.selected);
	}

	public bool IsSelected()
	{
		return this.checkBoxSelect.IsChecked();
	}

	public void Select(bool select)
	{
		if (select)
		{
			this.checkBoxSelect.Check(true);
			return;
		}
		this.checkBoxSelect.Uncheck(true);
	}
}
