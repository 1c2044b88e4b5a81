/*
 * Keeps the player-name label and the avatar thumbnail in step with the client's current player
 * name, checking every frame but redrawing only when the name differs from the last one seen.
 */
using UnityEngine;
using TaldaRio;

public class UserAvatarWidget : WidgetContainer
{
	private Avatar AvatarThumb;
	private tk2dTextMesh AvatarName;
    private string prevName = string.Empty;
	protected override void OnStart()
	{
		AvatarThumb = GetAvatar("ImagePlayerAvatar");
		AvatarName = GetLabel("LabelPlayerName");
	}
	
	/// <summary>
	/// prevName starts empty, so the first frame with a non-empty name fills both widgets; the
	/// thumbnail is offset by 5% and 5.5% of its current drawn size and sits one sorting step below
	/// itself.
	/// </summary>
	protected override void OnUpdate()
	{
        if (prevName != GameController.GetInstance().Client.GetPlayerName())
        {
            if (AvatarName)
            {
                AvatarName.text = GameController.GetInstance().Client.GetPlayerName();
            }

            if (AvatarThumb)
            {
                float AvatarThumbX = AvatarThumb.renderer.bounds.size.x;
                float AvatarThumbY = AvatarThumb.renderer.bounds.size.y;

                AvatarThumb.InitImage(GameController.GetInstance().Client.GetPlayerTalsavikId(), 0.56f, 0.56f, 0f,
                    new Vector3(AvatarThumbX * .05f, AvatarThumbY * .055f, 0), "UI", AvatarThumb.renderer.sortingOrder-1);

            }
            prevName = GameController.GetInstance().Client.GetPlayerName();
        }
	}
}
