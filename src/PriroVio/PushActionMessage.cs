/*
 * Push action that shows the message's title and text either as a toast or, by default, as a
 * system popup.
 */
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionMessage : PushAction
    {
        public PushActionMessage(PushMessage message) : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
	        var msg = message.GetMessage();
			var title = message.GetTitle();
            // A missing toast flag counts as false, so the popup is the default path.
            var toast = message.Data.GetBool("toast", false);
            if (toast)
            {
                var toastMsg = new MessageToastData(MessageToastData.MessageType.Info, title, msg);
                ToastManager.Instance.AddNewToastData(toastMsg);
            }
            else
            {
	            GameController.Instance.CurrentScene.OpenPopup<PopupSystem>(p =>
	            {
		            // The popup reports back through OnAccepted rather than the action finishing
		            // by itself.
		            p.Init(msg, PopupSystem.CustomType.SimpleMessage, title, false, OnAccepted);
	            });
            }

            return PushMessage.PushActionResult.Success;
        }

        private void OnAccepted(bool accepted, bool remember)
        {
            // Declining leaves the message unconsumed and skips its callback. On accept, the
            // callback runs before Consume.
            if (accepted)
            {
                if (message.ShouldCallBack)
                {
                    message.ExecuteCallback();
                }
                message.Consume();
            }
        }

        public override bool IsAutoCallback()
        {
            // The base returns true, so both this and ConsumeOnProcess reduce to the toast flag:
            // toasts finish at once, while popups wait for OnAccepted.
            return base.IsAutoCallback() && message.Data.GetBool("toast", false);
        }

        public override bool ConsumeOnProcess()
        {
            return base.IsAutoCallback() && message.Data.GetBool("toast", false);
        }
    }
}
