/*
 * Drives a shader's _Alpha float as the fill amount of a bar drawn between a fill colour and a
 * back colour. SetProgress either writes the value at once or, after a delay, enables the
 * component so that Update eases _Alpha from the previous target to the new one over Duration
 * seconds and then disables itself. OnAwake must find a CustomShader in the children before any of
 * this can work.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class ProgressBar : Widget
	{
		/// <summary>
		/// The whole seconds waited before the animation that OnStart starts.
		/// </summary>
		public int StartDelay = 1;

		public float Duration = 1f;

		public bool PlayOnStart = true;

		public Color FillColor = new Color(0f, 1f, 0f, 1f);

		public Color BackColor = new Color(1f, 0f, 0f, 1f);

		public float DefaultProgress;

		public Tweener.EasingFunction EasingFunction = Tweener.EasingFunction.Cubic;

		private CustomShader customShader;

		private float initialProgress;

		private float startTime;

		private CustomShader.CustomParam alphaParam;

		private CustomShader.CustomParam fillColor;

		private CustomShader.CustomParam backColor;

		public float Progress
		{
			get;
			private set;
		}

		public bool Playing
		{
			get;
			private set;
		}

		protected override void OnStart()
		{
			base.OnStart();
			SetProgress(DefaultProgress, PlayOnStart, StartDelay);
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			customShader = GetComponentInChildren<CustomShader>();
			// The params are kept so that later colour and progress changes write to the same
			// shader values.
			alphaParam = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0f));
			fillColor = customShader.SetParam(new CustomShader.CustomParam("_FirstColor", CustomShader.ParamType.Color, FillColor));
			backColor = customShader.SetParam(new CustomShader.CustomParam("_SecondColor", CustomShader.ParamType.Color, BackColor));
			if (!customShader)
			{
				Debug.Log("Controller requires a GameObject with a CustomShader");
			}
		}

		public void SetFillColor(Color color)
		{
			fillColor.SetColorVal(color, true);
		}

		public void SetBackColor(Color color)
		{
			backColor.SetColorVal(color, true);
		}

		public void StartAnimation(int delay)
		{
			// Schedules the payload overload after the delay. _Alpha is reset to 0 at once, so the
			// bar shows empty while it waits.
			this.WaitForSecondAndExec(delay, StartAnimation);
			alphaParam = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0f));
		}

		public void StartAnimation(params object[] payload)
		{
			// Nothing starts when Duration is 0 or less or when there is no shader; Playing and
			// enabled keep their previous values.
			if (Duration > 0f && (bool)customShader)
			{
				Playing = true;
				base.enabled = true;
				startTime = Time.time;
			}
		}

		public void StopAnimation(int delay)
		{
			this.WaitForSecondAndExec(delay, StopAnimation);
		}

		public void StopAnimation(params object[] payload)
		{
			Playing = false;
			base.enabled = false;
		}

		public virtual void SetProgress(float progress, bool start = false, int startDelay = 0)
		{
			// The previous target becomes the tween's start. For example, calling SetProgress(0.5)
			// and then SetProgress(0.8) animates from 0.5 even if the first tween has not
			// finished.
			initialProgress = Progress;
			Progress = progress;
			if (start && Duration > 0f)
			{
				StartAnimation(startDelay);
			}
			else
			{
				// Without animation, the value is written to the shader directly.
				alphaParam.FloatVal = Progress;
			}
		}

		protected virtual float UpdateAlpha()
		{
			// Elapsed fraction is clamped to 0..1, eased, then used to move from the old to the new
			// progress: going from 0.2 to 0.8 over 1 second, at 0.5 seconds the eased input is 0.5.
			return Mathf.Lerp(initialProgress, Progress, Tweener.EaseOut(EasingFunction, Mathf.Clamp01((Time.time - startTime) / Duration)));
		}

		private void Update()
		{
			if (!Playing)
			{
				return;
			}
			alphaParam.FloatVal = UpdateAlpha();
			// Playback stops only once the full Duration has elapsed.
			if (Time.time - startTime >= Duration)
			{
				StopAnimation();
			}
		}
	}
}
