/// <summary>
/// Notifications button that blocks input once it wakes and reports UnreadNotifications as its
/// count; only this class can set that property, and a touch runs just the base behaviour.
/// </summary>
public class CommunityNotificationsButton : TaldaRio.NotificationsButton
{
    public int UnreadNotifications { get; private set; }

    protected override void OnAwake()
    {
        base.OnAwake();
        this.BlockInput = true;
    }

    protected override int GetNotificationNumber()
    {
        return this.UnreadNotifications;
    }

    protected override void NotifyTouched()
    {
        base.NotifyTouched();
    }
}
