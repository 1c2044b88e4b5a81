/*
 * Notify that sets a target notify's enabled flag; a disabled notify fails CanTrigger, so this
 * switches other notifies on or off.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
	public class AnimNotifyEnableNotify : AnimNotifyTarget<AnimNotify>
	{
		#region Types
		[Serializable]
		public class EnableNotifyData
		{
			public bool Enable;
		}

		#endregion
		#region Variables
		public EnableNotifyData EnableData = new EnableNotifyData();

		#endregion
		#region Callbacks
		protected override void TriggerOnTarget(AnimNotify target)
		{
			target.enabled = EnableData.Enable;
		}

		#endregion
	}
}
