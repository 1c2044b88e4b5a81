/*
 * Data records for toasts: a base with a display delay and an optional dismiss handler, plus
 * achievement, message and friend variants. WidgetToast chooses its layout from which of these
 * exact types it receives. The message variant derives its icon sprite name and scale from its
 * message type in the constructor.
 */
using UnityEngine;
using System;

public class WidgetToastData
{
	public WidgetToast.OnManualDismissDelegate OnManualDismiss;
	/// <summary>
	/// The field defaults to 3, and the constructor overwrites it with its delay argument, which
	/// defaults to the same value.
	/// </summary>
	public float Delay = 3.0f;
    
    public WidgetToastData(float delay = 3.0f, WidgetToast.OnManualDismissDelegate onManualDismiss = null)
	{
		Delay = delay;
		OnManualDismiss = onManualDismiss;
	}
}

public class AchievementToastData : WidgetToastData
{
    public TaldaRio.Achievement Achievement;

    public AchievementToastData(TaldaRio.Achievement achievement, float delay = 3.0f, WidgetToast.OnManualDismissDelegate onManualDismiss = null) : base(delay, onManualDismiss)
    {
        Achievement = achievement;
    }
}

public class MessageToastData : WidgetToastData
{
    public enum MessageType { Chat, Info, Warning, Error, Gift }

    public MessageType Type;
    public string Title;
    public string Message;
    /// <summary>
    /// This is a prefix; the constructor appends a per-type suffix, so Info gives "ico-info".
    /// </summary>
    public string IconName = "ico-";
    public Vector2 IconScale = Vector2.one;

    public MessageToastData(MessageType messageType, string title, string message, float delay = 3.0f, WidgetToast.OnManualDismissDelegate onManualDismiss = null) : base(delay, onManualDismiss)
    {
        Type       = messageType;
		Title      = title;
        Message    = message;

		// Warning and Error also double IconScale to (2,2), while other types keep Vector2.one. A
		// value outside the listed cases leaves IconName as the bare prefix.
		switch (Type)
		{
			case MessageType.Chat: IconName += "chat";         
				break;
			case MessageType.Info: IconName += "info";         
                break;
			case MessageType.Warning: IconName += "cuidado"; 
                IconScale = new Vector2(2,2);
                break;
			case MessageType.Error: IconName += "peligro";   
                IconScale = new Vector2(2, 2);
                break;
			case MessageType.Gift: IconName += "regalo";
				break;
		}
	}
}

public class FriendToastData : WidgetToastData 
{
	public long friendId;
	public string friendNickname;

	public FriendToastData(long id, string name, float delay = 3, WidgetToast.OnManualDismissDelegate onManualDismiss = null) : base(delay, onManualDismiss)
	{
		friendId = id;
		friendNickname = name;
		OnManualDismiss = onManualDismiss;
	}
}
