/*
 * A button whose hit test changes while its parent chat is rolled up. In that state it rejects
 * touches between two virtual limit markers or left of the avatar's right edge. Otherwise it
 * stretches its bounds rightward to reach the left corner menu's right edge. When the chat is
 * unrolled, or the chat, menu or message box is missing, it uses the base button hit test. Markers
 * and avatar are looked up once on awake.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WidgetChatRollButton : Button
{
    private WidgetChat parentChat;
    private Transform limitLeft;
    private Transform limitRight;
    private Avatar avatar;
	
	protected override void OnAwake()
	{
	    base.OnAwake();
        parentChat = GetComponentInParent<WidgetChat>();
        limitLeft = GetTransform("VirtualLimitLeft");
        limitRight = GetTransform("VirtualLimitRight");
        avatar = GetAvatar("ChatMessageAvatar");
	}

    public override bool ContainsPoint(Vector2 point)
    {
        if (!this.IsVisible() || Disabled)
        {
            return false;
        }

        // The parent chat is resolved again lazily in case none was found at awake.
        if (parentChat == null)
        {
            parentChat = GetComponentInParent<WidgetChat>();
        }
        var bound = this.GetMaxBounds();

        if (parentChat != null && CurrentScene.LeftCornerMenu != null &&
            parentChat.CurrentMessageBox != null && !parentChat.IsChatUnrolled)
        {
            //si el touch tiene un punto dentro de la estructura de la flecha entonces es false.
            if ((point.x >= limitLeft.position.x && point.x <= limitRight.position.x) ||
                point.x < avatar.renderer.bounds.max.x)
            {
                return false;
            }
            //add to chat box bounds the left corner menu bounds.
            var managerBounds = CurrentScene.LeftCornerMenu.GetBounds();
            var center = managerBounds.center;
            // A zero-size bounds at the menu's right edge and center height makes Encapsulate
            // extend the box exactly to that point.
            bound.Encapsulate(new Bounds(
                new Vector3(center.x + managerBounds.extents.x,
                    managerBounds.center.y, managerBounds.center.z), Vector3.zero));
            // Only x and y are compared, so depth differences between the menu and the chat do not
            // matter.
            return bound.Contains2D(point);
        }
        return base.ContainsPoint(point);
    }
}
