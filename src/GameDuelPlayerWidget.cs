/*
 * Shows one duel player's nickname, level and avatar.
 */
using TaldaRio;
using UnityEngine;

public class GameDuelPlayerWidget : Node
{
	protected override void OnAwake()
	{
		base.OnAwake();
	}

	public void Init(long talsavikId, string nickName, long level)
	{
		base.GetChildLabel("LabelNickname").text = nickName;
		base.GetChildLabel("LabelLevel").text = level.ToString();
		this.SetAvatar(talsavikId);
	}

	public void SetAvatar(long talsavikId)
	{
		tk2dSprite component = base.GetComponent<tk2dSprite>();
		// Dividing by the local scale gives the sprite's unscaled size, and the avatar offset is
		// taken from that size. The avatar is drawn one sort step below the sprite.
		float x = component.renderer.bounds.size.x * (1f / component.gameObject.transform.localScale.x);
		float y = component.renderer.bounds.size.y * (1f / component.gameObject.transform.localScale.y);
		float num = 1.7f;
		Vector2 localPosition = new Vector2(x * 0.01f, y * 0.092f);
		component.GetComponent<Avatar>().InitImage(talsavikId, num, num, 0f, localPosition, "Game popups", component.SortingOrder - 1, null);
	}
}
