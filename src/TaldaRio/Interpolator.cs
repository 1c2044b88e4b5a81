using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Easing curve of a NodeAction: maps the elapsed fraction of an action (0 to 1) to the
	/// fraction of the change applied. Elastic, bounce and back curves may leave the 0-1 range on
	/// the way. A plain function converts to an Interpolator, so Exp10In / Exp10Out can be assigned
	/// wherever an Interpolator is taken.
	/// </summary>
	public class Interpolator
	{
		public delegate float BaseInterpolatorFunc(float t);

		/// <summary>
		/// Exponential ease in: starts very slowly and rushes to the end.
		/// </summary>
		public static readonly BaseInterpolatorFunc Exp10In = t => t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));

		/// <summary>
		/// Exponential ease out: rushes from the start and settles slowly.
		/// </summary>
		public static readonly BaseInterpolatorFunc Exp10Out = t => t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);

		private readonly BaseInterpolatorFunc func;

		public Interpolator()
		{
		}

		public Interpolator(BaseInterpolatorFunc func)
		{
			this.func = func;
		}

		/// <summary>
		/// With no function, the curve is linear.
		/// </summary>
		public virtual float Interpolate(float t)
		{
			return func != null ? func(t) : t;
		}

		public static implicit operator Interpolator(BaseInterpolatorFunc func)
		{
			return func != null ? new Interpolator(func) : null;
		}

		public class Linear : Interpolator
		{
			public override float Interpolate(float t)
			{
				return t;
			}
		}

		/// <summary>
		/// Smooth start and end (the 6t^5 - 15t^4 + 10t^3 fade curve).
		/// </summary>
		public class Fade : Interpolator
		{
			public override float Interpolate(float t)
			{
				return t * t * t * (t * (t * 6f - 15f) + 10f);
			}
		}

		/// <summary>
		/// Overshoots the end by an amount set by overshoot, then comes back.
		/// </summary>
		public class BackOut : Interpolator
		{
			private readonly float overshoot;

			public BackOut(float overshoot = 1.70158f)
			{
				this.overshoot = overshoot;
			}

			public override float Interpolate(float t)
			{
				t -= 1f;
				return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
			}
		}

		/// <summary>
		/// Bounces on the end value a few times before resting on it.
		/// </summary>
		public class BounceOut : Interpolator
		{
			public override float Interpolate(float t)
			{
				if (t < 1f / 2.75f)
				{
					return 7.5625f * t * t;
				}
				if (t < 2f / 2.75f)
				{
					t -= 1.5f / 2.75f;
					return 7.5625f * t * t + 0.75f;
				}
				if (t < 2.5f / 2.75f)
				{
					t -= 2.25f / 2.75f;
					return 7.5625f * t * t + 0.9375f;
				}
				t -= 2.625f / 2.75f;
				return 7.5625f * t * t + 0.984375f;
			}
		}

		/// <summary>
		/// Swings around the start with growing amplitude before leaving for the end. The period is
		/// the length of one swing as a fraction of the action: a larger period swings fewer times.
		/// </summary>
		public class ElasticIn : Interpolator
		{
			private readonly float period;

			public ElasticIn(float period = 0.3f)
			{
				this.period = period > 0f ? period : 0.3f;
			}

			public override float Interpolate(float t)
			{
				if (t <= 0f || t >= 1f)
				{
					return t <= 0f ? 0f : 1f;
				}
				float s = period / 4f;
				t -= 1f;
				return -Mathf.Pow(2f, 10f * t) * Mathf.Sin((t - s) * (Mathf.PI * 2f) / period);
			}
		}

		/// <summary>
		/// Overshoots the end and swings around it with shrinking amplitude; see ElasticIn for the
		/// period.
		/// </summary>
		public class ElasticOut : Interpolator
		{
			private readonly float period;

			public ElasticOut(float period = 0.3f)
			{
				this.period = period > 0f ? period : 0.3f;
			}

			public override float Interpolate(float t)
			{
				if (t <= 0f || t >= 1f)
				{
					return t <= 0f ? 0f : 1f;
				}
				float s = period / 4f;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * (Mathf.PI * 2f) / period) + 1f;
			}
		}
	}
}
