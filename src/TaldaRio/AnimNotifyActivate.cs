/*
 * Notify that sets the active state of the assigned GameObject when triggered; it resolves the
 * target as a Transform, which every GameObject has, so any assigned object qualifies.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
	public class AnimNotifyActivate : AnimNotifyGameObjectTarget 
	{
		#region Types
		[Serializable]
		public class ActivateNotifyData
		{
			public bool Activate = true;
		}

		#endregion

		#region Variables
		public ActivateNotifyData ActivateData = new ActivateNotifyData();

		#endregion
		#region Callbacks
		protected override System.Type GetTargetType()
		{
			return typeof(Transform);
		}

		protected override void TriggerOnTarget()
		{
			Transform target = Target as Transform;
			target.gameObject.SetActive(ActivateData.Activate);
		}

		#endregion
	}
}
