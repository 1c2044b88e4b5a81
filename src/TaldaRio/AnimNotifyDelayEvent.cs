/*
 * Notify that triggers another named notify on its AnimationInstance, either immediately or after
 * Delay seconds; a new trigger cancels any pending one, and Reset cancels it too.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
	public class AnimNotifyDelayEvent : AnimNotify 
	{
		#region Types
		[Serializable]
		public class DelayEventNotifyData
		{
			public string DelayedEventName;
			public float Delay;
		}

		#endregion

		#region Variables
		public DelayEventNotifyData DelayEventData = new DelayEventNotifyData();

		private string currentEventName;

		#endregion
		#region Utilities
		public override void Reset()
		{
			base.Reset();
			CancelInvoke("DelayedEvent");
			currentEventName = null;
		}

		#endregion
		#region Callbacks
		protected override bool CanTrigger(string triggerName)
		{
			return !string.IsNullOrEmpty(DelayEventData.DelayedEventName) && base.CanTrigger(triggerName);
		}

		protected override void OnTiggerNotify()
		{
			currentEventName = DelayEventData.DelayedEventName;
			CancelInvoke("DelayedEvent");
			if(DelayEventData.Delay > 0)
			{
				// Invoke finds the method by name, so this string must stay in step with
				// DelayedEvent. A Delay of 0 or less fires synchronously, inside this notify's own
				// TiggerNotify.
				Invoke("DelayedEvent", DelayEventData.Delay);
			} else
			{
				DelayedEvent();
			}
		}

		private void DelayedEvent()
		{
			AnimInstance.TiggerAnimNotify(currentEventName);
		}

		#endregion
	}
}
