/*
 * Base for notifies that act on one component of an assigned GameObject: subclasses name the
 * component type and act on it, and triggering is refused while that component is not found.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
	public abstract class AnimNotifyGameObjectTarget : AnimNotify
	{
		#region Types
		[Serializable]
		public class AnimNotifyGameObjectTargetData
		{
			public GameObject Target;
		}

		#endregion
		#region Variables
		public AnimNotifyGameObjectTargetData GameObjectTargetData = new AnimNotifyGameObjectTargetData();

		#endregion
		#region Properties
		public Component Target { get { return GameObjectTargetData == null || GameObjectTargetData.Target == null ? null : GameObjectTargetData.Target.GetComponent(GetTargetType()); } }

		#endregion
		#region Utilities
		protected override bool CanTrigger(string triggerName)
		{
			return Target != null && base.CanTrigger(triggerName);
		}

		public override void Reset()
		{
			base.Reset();
			// After Reset no target is assigned, so the notify cannot trigger until one is set
			// again.
			GameObjectTargetData.Target = null;
		}

		#endregion
		#region Callbacks
		protected abstract Type GetTargetType();

		protected override void OnTiggerNotify()
		{
			TriggerOnTarget();
		}

		protected abstract void TriggerOnTarget();

		#endregion
	}
}
