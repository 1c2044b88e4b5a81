using UnityEngine;

namespace TaldaRio
{
	public class WidgetGroup : Node
	{
		public WidgetGroup.OnGroupOrderInLayerChangedDelegate OnGroupOrderInLayerChanged;
		public WidgetGroup.OnGroupRotationChangedDelegate OnGroupRotationChanged;
		public WidgetGroup.OnChildReleasedDelegate OnChildReleased;

		/// <summary>
		/// This class keeps track of old order in layer values. Used while order in layer notification
		/// </summary>
		private int oldGroupOrderInLayer;

		/// <summary>
		/// This class keeps track of old rotation values. Used while roataion notification (object demands notification while rotation)
		/// </summary>
		private Quaternion oldRotation;

		/// <summary>
		/// This class keeps track of old focus values. Used when a group object release notification (object demands notification)
		/// </summary>
		public GameObject oldFocus;
		
		public delegate void OnGroupOrderInLayerChangedDelegate(int old, int groupsCurrent, int propagationValue, OrderProgationMode mode);
		public delegate void OnGroupRotationChangedDelegate(Quaternion old, Quaternion current);
		public delegate void OnChildReleasedDelegate(GameObject old, GameObject current);
		
		/// <summary>
		/// When a new widget group is instantiated, OnOrderInLayerChanged event is invoken to make change sorting order of fx sprites.
		/// If the object is a widget group and has more groups as a child ... Endless Loop occurs!!
		/// This may happen because the event that was supposed to be registered has been changed.
		/// The solution is creating a different event to register for those group objects and never interfering with WidgetGroup object itself!
		/// This event will prevent the code change sorting order but register it.
		/// When a group object changes order in layer (change sorting order), it'll notify the childs that is registered to OnGroupOrderInLayerChanged.
		/// </summary>
		/// <param name="groupsCurrent">Groups current.</param>
		/// <param name="mode">group change order in layer mode (Increment or Set).</param>
		public void OnGroupOrderInLayerChangedNotification (int groupsCurrent, int propagationValue = 1, OrderProgationMode mode = OrderProgationMode.Increment)
		{
			if (OnGroupOrderInLayerChanged != null) {
				OnGroupOrderInLayerChanged (oldGroupOrderInLayer, groupsCurrent, propagationValue, mode);
			}

			// The old value is updated after handlers run, so handlers see the previous and new
			// values together.
			oldGroupOrderInLayer = groupsCurrent;
		}

		/// <summary>
		/// When Group object RefreshRotation method is executed, it'll notify objects registered to OnGroupRotationChanged
		/// (such an object know when object in a roataion state).
		/// </summary>
		/// <param name="current">Group object current rotation.</param>
		public void OnGroupRotationChangedNotification (Quaternion current)
		{
			if (OnGroupRotationChanged != null) {
				OnGroupRotationChanged (oldRotation, current);
			}

			oldRotation = current;
		}
		
		/// <summary>
		/// Possibly hack.
		/// When SetFocusTo method is executed (and at least for this group object a focus object was set),
		/// a notification is sent to objects registered to OnChildReleased.
		/// </summary>
		/// <param name="current">current focus object.</param>
		public void OnChildReleasedNotification (GameObject current)
		{
			if (OnChildReleased != null) {
				OnChildReleased (oldFocus, current);
			}
			
			oldFocus = current;
		}

		public void RegisterDelegate (OnChildReleasedDelegate onGroupChildReleased)
		{
			// Removing first keeps a repeated registration from subscribing the same handler
			// twice.
			OnChildReleased -= onGroupChildReleased;
			OnChildReleased += onGroupChildReleased;
		}

		public enum OrderProgationMode
		{
			Increment,
			Set
		}
	}
}
