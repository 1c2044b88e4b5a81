using System;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// An action a Node runs on a target object over time (Node.RunAction sets GameObject, calls
	/// Run, then Update every frame with the node's scaled delta until HasFinished).
	/// A timed action advances Elapsed over Duration, eases the fraction with its Interpolator and
	/// hands the result to OnStep. Ping-pong plays the change forward, then back over a second
	/// Duration; Repeat starts the action over each time it ends instead of finishing.
	/// </summary>
	public abstract class NodeAction
	{
		private Action<NodeAction> onFinish;
		private bool backward;

		/// <summary>
		/// The object the action changes; set by Node.RunAction, or by the sequence or parallel
		/// action that holds this one.
		/// </summary>
		public GameObject GameObject { get; set; }

		/// <summary>
		/// Lets Node.StopAction pick actions of one kind by tag.
		/// </summary>
		public string Tag { get; set; }

		/// <summary>
		/// The easing curve; null is linear.
		/// </summary>
		public Interpolator Interpolator { get; set; }

		public float Duration { get; protected set; }
		public float Elapsed { get; protected set; }
		public bool HasFinished { get; private set; }
		public bool IsRepeating { get; private set; }
		public bool IsPingPong { get; private set; }

		/// <summary>
		/// How far along the change is, before easing: 0 at the start value, 1 at the end value
		/// (on the way back of a ping-pong it goes from 1 down to 0).
		/// </summary>
		public float Progress { get; private set; }

		protected NodeAction(float duration, Interpolator interpolator = null)
		{
			Duration = Mathf.Max(0f, duration);
			Interpolator = interpolator;
		}

		/// <summary>
		/// Adds a callback run when the action ends on its own or by Stop(false); callbacks add
		/// up, in the order given.
		/// </summary>
		public NodeAction OnFinish(Action<NodeAction> onFinished)
		{
			onFinish += onFinished;
			return this;
		}

		public NodeAction Repeat(bool repeat)
		{
			IsRepeating = repeat;
			return this;
		}

		public NodeAction SetPingPong(bool pingPong)
		{
			IsPingPong = pingPong;
			return this;
		}

		public virtual void Run()
		{
			Elapsed = 0f;
			Progress = 0f;
			backward = false;
			HasFinished = false;
			OnRun();
		}

		public virtual void Update(float deltaSeconds)
		{
			if (HasFinished)
			{
				return;
			}

			// A target destroyed while the action runs ends it without its callbacks.
			if (GameObject == null)
			{
				Stop(true);
				return;
			}

			Elapsed += deltaSeconds;
			bool segmentDone = Elapsed >= Duration;
			float t = Duration > 0f ? Mathf.Clamp01(Elapsed / Duration) : 1f;
			Progress = backward ? 1f - t : t;
			OnStep(Ease(Progress));

			if (!segmentDone || HasFinished)
			{
				return;
			}

			// The overshoot carries into the next half or loop, so the rhythm stays even.
			float rest = Duration > 0f ? Mathf.Min(Elapsed - Duration, Duration) : 0f;
			if (IsPingPong && !backward)
			{
				backward = true;
				Elapsed = rest;
			}
			else if (IsRepeating)
			{
				// A new loop keeps the start values read by Run.
				backward = false;
				Elapsed = rest;
			}
			else
			{
				Finish();
			}
		}

		/// <summary>
		/// Ends the action where it is. With silent, the finish callbacks do not run (Node stops
		/// its actions this way when it is destroyed).
		/// </summary>
		public virtual void Stop(bool silent = false)
		{
			if (HasFinished)
			{
				return;
			}

			HasFinished = true;
			OnStopped();
			if (!silent && onFinish != null)
			{
				onFinish(this);
			}
		}

		protected void Finish()
		{
			Stop(false);
		}

		protected float Ease(float t)
		{
			return Interpolator != null ? Interpolator.Interpolate(t) : t;
		}

		/// <summary>
		/// Reads the start values from the target.
		/// </summary>
		protected virtual void OnRun()
		{
		}

		/// <summary>
		/// Applies the eased fraction of the change (0 start, 1 end; may leave 0-1 when eased).
		/// </summary>
		protected virtual void OnStep(float eased)
		{
		}

		protected virtual void OnStopped()
		{
		}

		protected Transform Target
		{
			get { return GameObject != null ? GameObject.transform : null; }
		}

		protected static float Lerp(float from, float to, float t)
		{
			return from + (to - from) * t;
		}

		protected static Vector3 Lerp(Vector3 from, Vector3 to, float t)
		{
			return new Vector3(Lerp(from.x, to.x, t), Lerp(from.y, to.y, t), Lerp(from.z, to.z, t));
		}
	}
}
