/*
 * A corner-menu button that owns a notification icon cloned from the scene's template and keeps it
 * in step with the scene's notification events. OnStart subscribes to the scene's unread-count and
 * update events, places the icon, then asks the scene to refresh. Subclasses supply the number
 * through GetNotificationNumber, which returns 0 here.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class NotificationsButton : CornerMenuButton
	{
		public NotificationIcon NotifyIcon
		{
			get;
			private set;
		}

		protected override void OnAwake()
		{
			base.OnAwake();
		}

		protected override void OnStart()
		{
			base.OnStart();
			// Each handler is removed before it is added, so a repeated OnStart does not subscribe
			// the same handler twice.
			CurrentScene.OnGatherUnreadCount -= GetUnreadCount;
			CurrentScene.OnGatherUnreadCount += GetUnreadCount;
			CurrentScene.OnNoticicationsUpdated -= UpdateNotificationCount;
			CurrentScene.OnNoticicationsUpdated += UpdateNotificationCount;
			if (CurrentScene.NotifyIconTemplate != null)
			{
				GameObject gameObject = (GameObject)Object.Instantiate(CurrentScene.NotifyIconTemplate);
				gameObject.name = base.name + "_NotifiationIconPosition";
				gameObject.transform.parent = base.transform;
				if (CurrentSprite != null)
				{
					Bounds bounds = CurrentSprite.GetBounds();
					// Places the icon 10 units in from the top-right corner of the sprite's
					// bounds.
					gameObject.transform.localPosition = new Vector3(bounds.max.x - 10f, bounds.max.y - 10f, 0f);
				}
				gameObject.SetSortingLayerRecursively(this.GetSortingLayer());
				// Raises the icon's sorting order 5 above the button's.
				gameObject.IncSortingOrderRecursively(this.GetSortingOrder() + 5);
				NotifyIcon = gameObject.GetComponent<NotificationIcon>();
			}
			CurrentScene.UpdateNotifications();
		}

		public override void OnCornerMenuExpand(bool expand)
		{
			base.OnCornerMenuExpand(expand);
			UpdateNotificationCount(CurrentScene.NotificationsCount);
		}

		public void UpdateNotificationCount(int newNotifications)
		{
			if (IsActive)
			{
				// The count passed in is not used; the number comes from GetNotificationNumber,
				// and the icon is hidden when that number is 0 or less.
				int notificationNumber = GetNotificationNumber();
				if (NotifyIcon != null)
				{
					NotifyIcon.SetActive(notificationNumber > 0);
					NotifyIcon.SetCount(notificationNumber);
				}
			}
		}

		public int GetUnreadCount()
		{
			// An inactive button contributes 0 to the scene's unread total.
			if (IsActive)
			{
				return GetNotificationNumber();
			}
			return 0;
		}

		protected virtual int GetNotificationNumber()
		{
			return 0;
		}
	}
}
