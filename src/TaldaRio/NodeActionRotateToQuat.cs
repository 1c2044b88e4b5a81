using System;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Turns the target to a rotation (or by it, when relative), in local space when local is set
	/// and in world space otherwise.
	/// </summary>
	public class NodeActionRotateToQuat : NodeAction
	{
		private readonly Quaternion rotation;
		private readonly bool relative;
		private readonly bool local;
		private Quaternion start;
		private Quaternion end;

		public NodeActionRotateToQuat(float duration, Quaternion rotation, bool relative = false, bool local = true, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.rotation = rotation;
			this.relative = relative;
			this.local = local;
		}

		protected override void OnRun()
		{
			start = local ? Target.localRotation : Target.rotation;
			end = relative ? start * rotation : rotation;
		}

		protected override void OnStep(float eased)
		{
			Quaternion current = Slerp(start, end, eased);
			if (local)
			{
				Target.localRotation = current;
			}
			else
			{
				Target.rotation = current;
			}
		}

		/// <summary>
		/// Turns from a to b along the shorter arc; t outside 0-1 goes past the ends.
		/// </summary>
		private static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (dot < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				dot = -dot;
			}

			float wa;
			float wb;
			if (dot > 0.9995f)
			{
				// Nearly the same rotation: a straight blend is exact enough.
				wa = 1f - t;
				wb = t;
			}
			else
			{
				double theta = Math.Acos(dot);
				double sinTheta = Math.Sin(theta);
				wa = (float)(Math.Sin((1f - t) * theta) / sinTheta);
				wb = (float)(Math.Sin(t * theta) / sinTheta);
			}

			var q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
			float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return length > 0f ? new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length) : b;
		}
	}
}
