/*
 * Two corner menu options: FriendsCornerMenu shows the friend list widget, and InviteCornerButton
 * opens the invite popup without a result callback, so no reward follows from it.
 */
namespace TaldaRio
{
    public class FriendsCornerMenu : CornerMenuButton
    {
        protected override void NotifyTouched()
        {
            base.NotifyTouched();

            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.ShowWidget();
        }
    }

    public class InviteCornerButton : CornerMenuButton
    {
        protected override void NotifyTouched()
        {
            base.NotifyTouched();
            this.OpenPopup<PopupInviteFriends>(delegate(PopupInviteFriends p) {
				p.Init(null, null, null, null);
            });
        }
    }
}
