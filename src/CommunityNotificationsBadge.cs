/// <summary>
/// Shows an unread-notification count on a badge made of a background sprite and a text label.
/// Setting Value stores the raw count but displays at most 99, so 150 shows "99". Both renderers
/// are hidden while the count is zero or less, or while the node is disabled. Re-activating the
/// node reapplies the stored count, so the badge comes back correct.
/// </summary>
public class CommunityNotificationsBadge : TaldaRio.Node
{
    private const int MaxDisplayedUnreadNotifications = 99;

    public tk2dSprite backgroundSprite;

    public tk2dTextMesh valueLabel;

    private int badgeValue;

    public int Value
    {
        get
        {
            return this.badgeValue;
        }
        set
        {
            this.UpdateBadgeValue(value);
        }
    }

    protected override void OnActiveChanged(bool bEnable)
    {
        this.SetEnabled(bEnable);
        if (bEnable)
        {
            this.UpdateBadgeValue(this.badgeValue);
        }
    }

    private void SetEnabled(bool value)
    {
        this.backgroundSprite.renderer.enabled = value;
        this.valueLabel.renderer.enabled = value;
    }

    private void UpdateBadgeValue(int value)
    {
        this.valueLabel.text = System.Math.Min(value, MaxDisplayedUnreadNotifications).ToString();
        this.SetEnabled(this.enabled && value > 0);
        this.badgeValue = value;
    }
}
