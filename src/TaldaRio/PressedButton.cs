/*
 * A button variant without touch scaling. Its selection is cleared through UnTouch when it is
 * deactivated or when CheckInputs fails. A selected button still accepts touches while disabled,
 * and a touch end is handled only while selected.
 */
using UnityEngine;

namespace TaldaRio
{
	public class PressedButton : Button
	{
		protected override void OnAwake()
		{
			base.OnAwake();
			ScaleOnTouch = false;
			if (SelectedPreset == null)
			{
				// Uses the normal preset for the selected look when none is set.
				SelectedPreset = NormalPreset;
			}
		}

		public override bool ContainsPoint(Vector2 point)
		{
			if (!Disabled || Selected)
			{
				return CheckContainsPoint(point);
			}
			return false;
		}

		protected override bool CanTouchEnded()
		{
			return Selected;
		}

		protected override void OnActiveChanged(bool bEnable)
		{
			base.OnActiveChanged(bEnable);
			if (Selected && !bEnable)
			{
				UnTouch();
			}
		}

		public virtual void LateUpdate()
		{
			if (Selected && !CheckInputs())
			{
				UnTouch();
			}
		}
	}
}
