/*
 * Notifications button tied to the scene's chat widget: it captures CurrentScene.ChatWidget on
 * start, and a touch asks that chat to toggle its full view.
 */
namespace TaldaRio
{
    public class ChatNotificationButton : NotificationsButton
    {
        public WidgetChat OwnerChat { get; private set; }

        protected override void OnStart()
        {
            base.OnStart();
            this.OwnerChat = base.CurrentScene.ChatWidget;
        }

        protected override void NotifyTouched()
        {
            base.NotifyTouched();
            if ((UnityEngine.Object)this.OwnerChat != (UnityEngine.Object)null)
            {
                this.OwnerChat.RequestToggleFullChat();
            }
        }

        protected override int GetNotificationNumber()
        {
            // Shows 0 when no chat widget was captured or this button is inactive, and otherwise
            // the chat's UnreadMessages.
            return (!(UnityEngine.Object)this.OwnerChat || !base.IsActive) ? 0 : this.OwnerChat.UnreadMessages;
        }
    }
}
