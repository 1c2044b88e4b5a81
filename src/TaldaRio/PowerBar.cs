/*
 * Runs a power meter: a knob sweeps back and forth between a start transform and an end transform,
 * and pressing the action button picks the power. If no sweep is running, the press starts one. If
 * a sweep is running, the press reports the knob's current percent through OnPowerChoosen, stops
 * the sweep, disables the action button and shrinks the unlock button away. Subclasses can change
 * the end point through GetKnobEnd and hook UnlockSuperForce, DoAction and NotifyPowerChoosen.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class PowerBar : Node
	{
		public delegate void OnPowerChoosenDelegate(float power);

		protected Button buttonUnlockSuperPower;
		protected Button buttonAction;
		protected tk2dSprite spriteKnob;

		public float AnimationTime = 1f; 

		public bool PlayOnAwake;

		protected NodeAction powerButtonAction;
		protected NodeActionMoveBetween knobAction;
		protected Transform knobStart;
		protected Transform knobEnd;

		public event OnPowerChoosenDelegate OnPowerChoosen;

		protected override void OnAwake()
		{
			base.OnAwake();
			buttonUnlockSuperPower = GetChildButton("ButtonUnlockSuperPower");
			// The unlock button reacts when a touch begins, while the action button reacts on a
			// completed touch.
			buttonUnlockSuperPower.Map(button => button.OnBeginTouch = _ => UnlockSuperForce());

			buttonAction = GetChildButton("ButtonAction");
			buttonAction.Map(button => button.OnTouched = _ => DoAction());
			spriteKnob = GetChildSprite("SpriteKnob");
			knobStart = GetChildTransform("KnobStart");
			// The default end is the "KnobEndLow" child, which Play reaches through GetKnobEnd.
			knobEnd = GetChildTransform("KnobEndLow");
			ResetKnob();
		}

		protected override void OnStart()
		{
			base.OnStart();
			// The flag is checked in OnStart, not in OnAwake.
			if (PlayOnAwake)
			{
				Play();
			}

			BSpline unlockSpline = GetChildWidget<BSpline>("UnlockSpline");
			// Only when both the spline and the button exist: the button follows the spline while
			// rocking between -5 and 5 degrees, repeating without end. It starts disabled at half
			// scale with touch scaling off, then ShowUnlockForceButton(true) enables it once its
			// scale tween finishes.
			if (unlockSpline && buttonUnlockSuperPower)
			{
				buttonUnlockSuperPower.transform.localRotation = Quaternion.Euler(0, 0, -5f);
				buttonUnlockSuperPower.RunAction(new NodeActionParallel(
					new NodeActionFollowSpline(1f, unlockSpline, false),
					new NodeActionRotateToQuat(1f, Quaternion.Euler(0, 0, 5f), false, true).SetPingPong(true)
				).Repeat(true));
				buttonUnlockSuperPower.Disable();

				buttonUnlockSuperPower.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
				buttonUnlockSuperPower.ScaleOnTouch = false;

				ShowUnlockForceButton(true);
			}
		}

		protected virtual void UnlockSuperForce()
		{

		}

		public void ShowUnlockForceButton(bool show)
		{
			if (buttonUnlockSuperPower)
			{
				// A pending scale tween is stopped so two do not run at once. The button stays
				// disabled for the 0.5-second tween and gets Enable(show) when it ends.
				if (powerButtonAction != null)
				{
					buttonUnlockSuperPower.StopAction(powerButtonAction);	
				}
				buttonUnlockSuperPower.Disable();
				powerButtonAction = new NodeActionScaleTo(0.5f, show ? 0.5f : 0f).OnFinish(a =>
					{
						buttonUnlockSuperPower.Enable(show);
					});
				buttonUnlockSuperPower.RunAction(powerButtonAction);		
			}		
		}

		public virtual void DoAction()
		{
			if (spriteKnob != null && knobStart != null && knobEnd != null)
			{
				// A non-null knobAction means a sweep is running.
				if( knobAction != null)
				{
					NotifyPowerChoosen(knobAction.Percent);
					Stop();
					buttonAction.Map(b=>b.Disable());

					ShowUnlockForceButton(false);
				}
				else 
				{
					Play();
				}
			}
			else
			{
				Debug.LogWarning("Failed to find knob or start/end transforms.");
			}
		}

		protected virtual void NotifyPowerChoosen(float power)
		{
			if (OnPowerChoosen != null)
				OnPowerChoosen(power);
		}

		protected void Play()
		{
			// Stopping first keeps a single sweep on the knob.
			Stop();
			if (spriteKnob != null && knobStart != null && GetKnobEnd() != null)
			{
				// The knob moves between the start and GetKnobEnd() over AnimationTime, repeating
				// in ping-pong.
				knobAction = new NodeActionMoveBetween(AnimationTime, knobStart, GetKnobEnd(), false).Repeat(true).SetPingPong(true) as NodeActionMoveBetween;
				RunAction(knobAction, spriteKnob.gameObject);
			}
			else
			{
				Debug.LogWarning("Failed to find knob or start/end transforms.");
			}
		}

		protected virtual Transform GetKnobEnd()
		{
			return knobEnd;
		}

		public void Stop()
		{
			if( knobAction != null)
			{
				StopAction(knobAction);
				// Clearing the field is how DoAction tells a stopped meter from a running one.
				knobAction = null;
			}
		}

		public void ResetKnob()
		{
			if (knobStart != null && spriteKnob != null)
			{
				// Uses world position, not local position.
				spriteKnob.transform.position = knobStart.position;
			}
		}
	}
}
