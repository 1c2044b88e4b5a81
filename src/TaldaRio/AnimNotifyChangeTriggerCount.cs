/*
 * Notify that gives a target notify a new trigger count when triggered; the default of -1 makes
 * the target unlimited, and 0 stops it from triggering.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
	public class AnimNotifyChangeTriggerCount : AnimNotifyTarget<AnimNotify>
	{
		#region Types
		[Serializable]
		public class ChangeTriggerCountData
		{
			public int NewTriggerCount = -1;
		}

		#endregion
		#region Variables
		public ChangeTriggerCountData TriggerCountData = new ChangeTriggerCountData();

		#endregion
		#region Callbacks
		protected override void TriggerOnTarget(AnimNotify target)
		{
			target.SetTriggerCount(TriggerCountData.NewTriggerCount);
		}

		#endregion
	}
}
