namespace PriroVio
{
    /// <summary>
    /// Base for push message handlers. Each subclass reads its parameters from message.Data and
    /// reports Success or Error.
    /// </summary>
    public abstract class PushAction
    {
        protected PushMessage message;

        public PushAction(PushMessage message)
        {
            this.message = message;
        }

        /// <summary>
        /// Executes the message envolved by the push action
        /// </summary>
        /// <returns>PushActionResult</returns>
        public abstract PushMessage.PushActionResult Execute();

        /// <summary>
        /// Checks the message location.
        /// </summary>
        /// <returns><c>true</c>, if location was checked, <c>false</c> otherwise.</returns>
        /// <param name="flags">Flags.</param>
        public bool CheckLocation(int flags)
        {
            // Every bit in flags must be set in message.Location. With Location 6,
            // CheckLocation(2), CheckLocation(4) and CheckLocation(6) are true, and
            // CheckLocation(1) is false. Flags 0 always passes.
            return (message.Location & flags) == flags;
        }

        /// <summary>
        /// Determines whether or not this action supports automatic callbacks. e.g.: a server action must callback
        /// when the task was actually finished.
        /// </summary>
        /// <returns><c>true</c> if this instance is automatic callback; otherwise, <c>false</c>.</returns>
        public virtual bool IsAutoCallback()
        {
            return true;
        }

        /// <summary>
        /// Indicates if a message should be consumed right after the action wasVALIDATED.
        /// It is intended to indicate that the action execution does not need confirmation.
        /// </summary>
        /// <returns><c>true</c>, if message is consumed on process <c>false</c> otherwise.</returns>
        public virtual bool ConsumeOnProcess()
        {
            return true;
        }

        /// <summary>
        /// Indicates if a message should be scheduled to be processed.
        /// It is intended to indicate that the action can be procesed at a given time.
        /// </summary>
        /// <returns><c>true</c>, if message should be scheduled <c>false</c> otherwise.</returns>
        public virtual bool CanBeProcessed()
        {
            return true;
        }

        /// <summary>
        /// Checks if the action can be processed, i.e. has all the necessary data to be executed.
        /// It is intended to double check if the action can actually be executed when a validation
        /// has passed.
        /// </summary>
        /// <returns><c>true</c>, if message is valid, <c>false</c> otherwise.</returns>
        public virtual bool IsValid()
        {
            return true;
        }
    }
}
