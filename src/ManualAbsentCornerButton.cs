using TaldaRio;

public class ManualAbsentCornerButton : CornerMenuButton
{
    protected override void NotifyTouched()
    {
        base.NotifyTouched();

        // The player steps away from the table; the popup's ButtonReady tells the server the player is back.
        gameClient.RequestManualAbsent(true);

        OpenPopup<PopupManualAbsent>();
    }
}
