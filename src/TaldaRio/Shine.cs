/*
 * Pooled visual effect that, once given a spawner and a spawn point, parents itself to the point's
 * transform, takes on its sorting layer and order, and runs a random scale, fade and rotation
 * animation built from the point's ranges. When the animation finishes, or the object is
 * deactivated while awake, it removes its added sorting order and hands itself back to the
 * spawner's pool. It then clears its spawner reference, so a second return does nothing.
 */
using TaldaRio.Extensions;
using UnityEngine;
using System;

namespace TaldaRio
{

	public class Shine : Node
	{
		public ShineState State;
		public ShineSpawner Spawner{ get; private set; }
		public ShineSpawner.SpawnPoint SpawnPoint{ get; private set; }

		/// <summary>
		/// Both arguments are required; otherwise only a warning is logged and the state stays
		/// unchanged. Scale starts at zero so the scale action grows the shine from nothing.
		/// </summary>
		public void Show(ShineSpawner spawner, ShineSpawner.SpawnPoint spawnPoint)
		{
			if (spawnPoint != null && spawner != null)
			{
				SpawnPoint = spawnPoint;
				Spawner = spawner;

				// Node
				transform.parent = SpawnPoint.Location;
				transform.localPosition = Vector2.zero;
				transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
				transform.localScale = Vector2.zero;

				// Sprite
				gameObject.SetSortingLayerRecursively(SpawnPoint.SortingLayer);
				// ReturnToPool subtracts this same amount, so the two adjustments must stay in
				// step.
				this.IncSortingOrderRecursively(Spawner.baseOrderInLayer + SpawnPoint.SortingInc);

				// Animation
				this.RunAction(CreateShineAnimation().OnFinish((a) =>
				{
					ReturnToPool();
				}));

				State = ShineState.Awake;
			}
			else
			{
				Debug.LogWarning(string.Format("Shine {0} can not show beacuse no spawner nor spawnpoint has been provided!", name));
			}
		}

		protected virtual NodeAction CreateShineAnimation()
		{
			// Each value is drawn from the point's (min, max) range. Example: with the default
			// RandLifeTime (2, 3), a lifetime of 2.4 gives a 1.2 s fade up to Opacity and a 1.2 s
			// fade to zero, while scale and rotation run the full 2.4 s.
			float lifetime = UnityEngine.Random.Range(SpawnPoint.RandLifeTime.x, SpawnPoint.RandLifeTime.y);
			var move = new NodeActionScaleTo(lifetime, UnityEngine.Random.Range(SpawnPoint.RandScale.x, SpawnPoint.RandScale.y));
			SetOpacity(0.0f);
			var fade = new NodeActionSequence(
				new NodeActionAlphaTo(lifetime * 0.5f, SpawnPoint.Opacity),
				new NodeActionAlphaTo(lifetime * 0.5f, 0.0f)
			);
			var rot = new NodeActionRotateToQuat(lifetime, Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(SpawnPoint.RandRotation.x, SpawnPoint.RandRotation.y)), true, true);
			return new NodeActionParallel(move, fade, rot);
		}

		/// <summary>
		/// Covers a parent being disabled mid-animation, so the shine still gets back into the
		/// pool.
		/// </summary>
		protected override void OnActiveChanged(bool bEnable)
		{
			base.OnActiveChanged(bEnable);

			// Return to pool if we're disabled while awake
			if (!bEnable && State == ShineState.Awake)
			{
				ReturnToPool();
			}
		}

		public void ReturnToPool()
		{
			if (Spawner != null)
			{
				// Asleep is set first, so the guard in OnActiveChanged does not call this again
				// when the spawner deactivates the object.
				State = ShineState.Asleep;
				StopAllActions();
				this.IncSortingOrderRecursively(-Spawner.baseOrderInLayer - SpawnPoint.SortingInc);
				Spawner.ReturnToPool(this);
				Spawner = null;
			}
		}

		public enum ShineState
		{
			Asleep,
			Awake
		};
	}

}
