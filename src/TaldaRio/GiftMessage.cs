/*
 * Wraps one Gift so the inbox can list it as a message. Title and text come from the gift's
 * localized strings. Every action checks IsUsed first, so a gift that was already accepted or
 * rejected is never acted on twice.
 */
namespace TaldaRio
{
    /// <summary>
    /// A pending gift shown in the inbox, under the id "GIFT:&lt;gift id&gt;" that GiftController
    /// removes once the gift is accepted or rejected. Viewing asks to accept it, deleting rejects
    /// it.
    /// </summary>
    public class GiftMessage : InboxController.IInboxMessageData
    {
        private readonly Gift gift;
        /// <summary>
        /// Kept from Init. Nothing else in this class reads it.
        /// </summary>
        private InboxController.InboxMessage ownerMessage;

        public GiftMessage(Gift gift)
        {
            this.gift = gift;
        }

        public void Init(InboxController.InboxMessage message)
        {
            ownerMessage = message;
        }

        public string GetMessage()
        {
            return gift.GetLocalDescription();
        }

        public string GetTitle()
        {
            return gift.GetLocalTitle();
        }

        /// <summary>
        /// Unlike IsValid, this ignores the id and looks only at whether the gift is used.
        /// </summary>
        public bool CanBeProcessed()
        {
            return !gift.IsUsed;
        }

        public bool IsValid()
        {
            // A negative id marks the gift invalid even while it is still unused.
            return gift.GetId() >= 0 && !gift.IsUsed;
        }

        public bool IsPersistent()
        {
            return true;
        }

        public InboxController.MessageType GetMessageType()
        {
            return InboxController.MessageType.Gift;
        }

        public string GetId()
        {
            return string.Format("GIFT:{0}", gift.GetId());
        }

        public void OnNotify()
        {
        }

        public void OnDelete()
        {
            // The guard means deleting an already used gift removes only the inbox entry and sends
            // no second rejection.
            if (!gift.IsUsed)
                gift.Reject();
        }

        public bool CanBeDeleted()
        {
            return true;
        }

        public bool ViewMessage()
        {
            if (gift.IsUsed)
                return false;
            // Viewing goes through the dialog, while ProcessMessage accepts directly. Both return
            // false once the gift is used.
            gift.AcceptWithDialog();
            return true;
        }

        public bool ProcessMessage()
        {
            if (gift.IsUsed)
                return false;
            gift.Accept();
            return true;
        }
    }
}
