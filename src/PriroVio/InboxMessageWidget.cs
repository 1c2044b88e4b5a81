using TaldaRio;

namespace PriroVio
{
    /// <summary>
    /// Base of the widget that shows one inbox message; InboxController.InboxMessage.MsgWidget
    /// points back at it.
    /// </summary>
    public class InboxMessageWidget : Widget
    {
    }
}
