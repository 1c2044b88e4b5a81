/*
 * Two inbox UI pieces built on shared widget bases. The corner button shows the inbox controller's
 * unread count and opens the inbox when touched. Each message bar shows one inbox message's title
 * and an unread marker, and has view and delete buttons. SetMessage must run before either button
 * handler or UpdateUnread, because all of them read Message.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
public class InboxCornerMenuButton : NotificationsButton
{
	protected override void NotifyTouched()
	{
		base.NotifyTouched ();
		// The base handling runs first, and only then does the scene open the inbox.
		GameController.Instance.CurrentScene.OpenInbox();
	}

	protected override int GetNotificationNumber()
	{
		// The count is read from the inbox controller on each call, so nothing is cached here.
		return PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.UnreadCount;
	}
}

public class WidgetMessageBar : InboxMessageWidget
{
	/// <summary>
	/// Raised after Message.ViewMessage(), with this bar as the argument.
	/// </summary>
	public System.Action<WidgetMessageBar> OnMessageViewed;

	public InboxController.InboxMessage Message { get; private set; }
	
	Button buttonView;
	Button buttonDelete;

	tk2dTextMesh labelMessage;

	tk2dSprite spriteUnread;

	protected override void OnAwake() {
		base.OnAwake();
		
		buttonView = GetChildButton("ButtonView");
		buttonDelete= GetChildButton("ButtonDelete");

		buttonView.Map(button => button.OnTouched = OnView);
		buttonDelete.Map(button => button.OnTouched = OnDelete);

		labelMessage = GetChildLabel("LabelMessage");
		spriteUnread = GetChildSprite("SpriteUnread");
	}

	void OnView(Button b) 
	{
		Message.ViewMessage();

		// The event fires whatever ViewMessage returned.
		if (OnMessageViewed != null) 
			OnMessageViewed(this);
	}

	void OnDelete(Button b) 
	{
		ShowDialog("Delete message", "Do you really want to delete the following messgae?\n\n" + Message.MessageData.GetTitle(), res => 
		                              {
			// Removal needs both Accept and CanBeDeleted. The message's own OnDelete hook runs before
			// it leaves the inbox.
			if (res == PopupGeneric.ResultCode.Accept && Message.MessageData.CanBeDeleted()) 
			{
				Message.MessageData.OnDelete();
				PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.RemoveMessage(Message.MessageData.GetId());
			}
		}, true, false, "InboxDeleteMsg");
	}

	public void SetMessage(InboxController.InboxMessage message)
	{
		Message				= message;
		labelMessage.text	= Message.MessageData.GetTitle();
		// The message keeps a reference back to this widget as MsgWidget.
		Message.MsgWidget	= this;

		UpdateUnread();
	}

	public void UpdateUnread() {
		// The marker is visible only while the message is unread.
		spriteUnread.SetActive(Message.Unread);
	}
}
}
