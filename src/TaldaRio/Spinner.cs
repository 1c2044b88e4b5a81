/*
 * Rotates its transform about Axis in local space while playing. A positive TimeStep gives stepped
 * motion, turning StepAngle degrees every TimeStep seconds. A TimeStep of zero or less makes
 * StepAngle a rate in degrees per second for a smooth spin.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class Spinner : MonoBehaviour
	{
		private float time;

		public float StepAngle = 30.0f;
		public float TimeStep = 0.1f;
		public Vector3 Axis = new Vector3(0.0f, 0.0f, 1.0f);
		public bool PlayOnAwake = true;

		public bool IsPlaying
		{ get; private set; }

		void Awake()
		{
			IsPlaying = PlayOnAwake;
		}

		public void Update()
		{
			if (IsPlaying)
			{
				if (TimeStep <= 0)
				{
					transform.Rotate(Axis, StepAngle * Time.deltaTime, Space.Self);
				}
				else
				{
					time += Time.deltaTime;
					if (time >= TimeStep)
					{
						transform.Rotate(Axis, StepAngle, Space.Self);
						// Resetting to zero instead of subtracting drops any overshoot, so at most
						// one step happens per frame.
						time = 0;
					}
				}
			}
		}
		
		public void Play()
		{
			IsPlaying = true;
			this.enabled = true;
		}
		
		public void Stop()
		{
			IsPlaying = false;
			this.enabled = false;
		}
	}

}
