/*
 * Horizontal slider widget that holds a progress in [0, 1] and a value equal to progress times
 * Max, rounded to Decimals. Progress changes through the left and right buttons, through dragging
 * the SliderButton knob (which calls OnKnobMoved and OnKnobReleased), or through a touch on the
 * bar. All of these go through SetProgress, which fires OnValueChanged, updates the label and
 * moves the knob unless the user is sliding. Each frame the progress is also pushed to an _Alpha
 * shader parameter.
 */
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio;
using System;

namespace TaldaRio
{
    public class Slider : Widget
    {
		public delegate void OnValueChangedDelegate(float oldValue, float newValue, float sanitizedValue);

		public float DefaultValue = 0;
		public float KnobOffset = 0;
		public float Step = 0.1f;
		public int Decimals = 0;
		public bool Continous = true;
		public bool UnitIncrementButtons = true;
		public float Max = 1;

		public OnValueChangedDelegate OnValueChanged;

		/// <summary>
		/// -1 means "not yet set". OnStart and Resfresh rely on it to push the first SetProgress
		/// through its change check.
		/// </summary>
		private float prog = -1;
		private float val = -1;

		private Bounds knobBounds;
		private CustomShader customShader;
		private CustomShader.CustomParam alphaParam;

		public Button ButtonLeft
		{ get; private set; }

		public Button ButtonRight
		{ get; private set; }

		public SliderButton ButtonKnob
		{ get; private set; }

		public tk2dTextMesh LabelValue
		{ get; private set; }

		public bool IsSliding
		{ get; private set; }

		public float Progress
		{
			get { return prog; }
			set { prog = value; }
		}

		public float SliderValue
		{
			get { return val; }
			set { val = value; }
		}


		protected override void OnAwake()
		{
			base.OnAwake();
			customShader = GetComponentInChildren<CustomShader>();
			if (customShader)
			{
				alphaParam = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0.0f));
			}
			if (!customShader)
			{
				Debug.Log("Slider needs a custom shader to be working, use the ProgressSpin shader.");
			}
			UseMaxBounds = false;

			// A zero Step would make SnapPosition divide by zero, so non-positive values fall back
			// to 0.1.
			if (Step <= 0)
			{
				Step = 0.1f;
			}

			ButtonKnob = this.GetChildWidget<SliderButton>("ButtonKnob")
				.NullChain(b =>
				{
					b.Init(this);
					return b;
				});

			if (ButtonKnob != null)
			{
				// Captured once here; GetMovementRegion uses this half-width later, so later
				// changes to the knob's size are not picked up.
				knobBounds = ButtonKnob.GetBounds();
			}

			ButtonLeft = GetChildButton("ButtonLeft")
				.NullChain(b =>
				{
					b.OnTouched = _ => OnLeftButtonClicked();
					return b;
				});

			ButtonRight = GetChildButton("ButtonRight")
				.NullChain(b =>
				{
					b.OnTouched = _ => OnRightButtonClicked();
					return b;
				});

			LabelValue = GetChildLabel("LabelValue");
		}

		protected override void OnStart()
		{
			base.OnStart();

			// A value still at -1 means nothing has set it yet, so the default is applied;
			// otherwise Resfresh reapplies the existing value.
			if ( SliderValue == -1 )
			{
				SetValue( DefaultValue );
			}
			else
			{
				Resfresh();
			}
		}

		/// <summary>
		/// Clearing both cached values makes SetValue and SetProgress treat the stored value as
		/// new, so the label, the knob and OnValueChanged all update again.
		/// </summary>
		public void Resfresh()
		{
			float temp = SliderValue;
			SliderValue = -1;
			Progress = -1;
			SetValue( temp );
		}

		public void SetValue( float value )
		{
			// Example: with Max 10, a value of 12 clamps to 10 and becomes progress 1.
			value = Mathf.Clamp( value, 0, Max );
			if ( value != SliderValue )
			{
				SetProgress( value / Max );
			}
		}

		public virtual void SetProgress( float progress )
		{
			this.enabled = true;
			progress = Mathf.Clamp01( progress );
			if ( progress != Progress )
			{
				// Example: Max 10, Decimals 0 and progress 0.46 give 4.6, rounded to 5.
				// OnValueChanged then receives the old progress, the new progress and this rounded
				// value, before Progress is updated.
				SliderValue = (float)Math.Round( Mathf.Lerp( 0, Max, progress ), Decimals );
				if ( OnValueChanged != null )
				{
					OnValueChanged( Progress, progress, SliderValue );
				}

				Progress = progress;

				if ( LabelValue != null )
				{
					LabelValue.text = SliderValue.ToString();
				}

				// Skipped while sliding, because OnKnobMoved has already placed the knob under the
				// pointer.
				if ( !IsSliding && ButtonKnob != null )
				{
					UpdateKnobPosition( Progress );
				}
			}
		}

		/// <summary>
		/// Without an _Alpha parameter the component switches itself off; every SetProgress call
		/// re-enables it.
		/// </summary>
		void Update()
		{
			if ( alphaParam != null )
			{
				alphaParam.FloatVal = Progress;
			}
			else
			{
				this.enabled = false;
			}
		}

		/// <summary>
		/// When Continous is off, positions snap to multiples of Step times the range width,
		/// measured from range.First. Example: range 0..200 and Step 0.1 give a delta of 20, so 47
		/// becomes round(2.35) * 20 = 40.
		/// </summary>
		private float SnapPosition(float PosX, Pair<float,float> range)
		{
			if(Continous)
				return PosX;

			float delta = Mathf.Abs(range.Second - range.First) * Step;
			return range.First + (int)Math.Round( (PosX - range.First) / delta ) * delta;
		}

		private void ApplyFixedStep(bool left)
		{
			// With UnitIncrementButtons, one press moves progress by 1/Max, which is one whole
			// value unit; otherwise it moves by Step. Example: Max 10 gives 0.1 per press, and
			// SetProgress clamps the result to [0, 1].
			float temp = Progress + (left ? -1 : 1) * (UnitIncrementButtons ? 1.0f / Max : Step);
			if(temp != Progress)
			{
				SetProgress(temp);
			}
		}

		private void OnLeftButtonClicked()
		{
			ApplyFixedStep(true);
		}

		private void OnRightButtonClicked()
		{
			ApplyFixedStep(false);
		}

		/// <summary>
		/// The knob centre can travel from the bar's left edge plus half the knob width to the
		/// right edge minus half the knob width, widened by KnobOffset on each side. Without a
		/// knob, the full bar width is used.
		/// </summary>
		public Pair<float,float> GetMovementRegion()
		{
			Bounds bounds = this.GetBounds();
			if(ButtonKnob == null)
				return new Pair<float, float>(bounds.min.x, bounds.max.x);

			return new Pair<float, float>(bounds.min.x + knobBounds.extents.x - KnobOffset, bounds.max.x - knobBounds.extents.x + KnobOffset);
		}

		public void OnKnobMoved(Vector2 point)
		{
			if(ButtonKnob == null)
				return;

			IsSliding = true;

			// Move knob
			Pair<float, float> range = GetMovementRegion();
			// The pointer x is clamped into the region and snapped, and the knob keeps the
			// slider's own y.
			float PosX = SnapPosition(Mathf.Clamp(point.x, range.First, range.Second), range);
			ButtonKnob.gameObject.transform.position = new Vector2(PosX, this.gameObject.transform.position.y);

			// Example: range 100..300 and PosX 250 give progress 0.75.
			float delta = (PosX - range.First) / Mathf.Abs(range.Second - range.First);
			SetProgress(delta);
		}

		public void OnKnobReleased()
		{
			IsSliding = false;
		}

		private void UpdateKnobPosition(float alpha)
		{
			if(ButtonKnob == null)
				return;

			Pair<float,float> range = GetMovementRegion();
			float newPos = SnapPosition( Mathf.Lerp(range.First, range.Second, alpha), range );

			var newPosition = new Vector2(newPos, ButtonKnob.gameObject.transform.position.y);
			ButtonKnob.gameObject.transform.position = newPosition;
		}

		public override void OnTouchBegan(Vector2 point)
		{
			base.OnTouchBegan(point);

			// Also allow sliding by pressing on the slider graphic
			Pair<float, float> range = GetMovementRegion();
			// Touches outside the travel region only get the base handling.
			if (point.x >= range.First && point.x <= range.Second)
			{
				SetProgress((SnapPosition(point.x, range) - range.First)/Mathf.Abs(range.Second - range.First));
			}
		}

		public override bool ContainsPoint(Vector2 point)
		{
			// Presses on the knob itself are excluded so they reach the knob. Nothing is accepted
			// while sliding or when there is no knob.
			return ButtonKnob != null && base.ContainsPoint(point) && !ButtonKnob.ContainsPoint(point) && !IsSliding;
		}
	}
}
