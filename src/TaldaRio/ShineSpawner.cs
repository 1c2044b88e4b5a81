/*
 * Keeps a fixed pool of Shine instances cloned from a template. Every SpawnInterval seconds, with
 * probability SpawnPercentage, it shows one at a random registered spawn point whose transform is
 * active. With UniqueSpawnPoints, a chosen point moves from SpawnPoints into takenSpawnPoints
 * until its shine returns. Shines come back through ReturnToPool, which re-queues them and
 * restores their point. OnDie destroys the pooled objects and empties both pool collections.
 */
using TaldaRio.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace TaldaRio
{

	public class ShineSpawner : Node
	{
		public GameObject ShineTemplate;
		public int baseOrderInLayer;
		public int PoolSize = 5;
		public float SpawnInterval = 2.0f;
		public float SpawnPercentage = 0.3f;
		public bool UniqueSpawnPoints = true;
		public List<SpawnPoint> SpawnPoints = new List<SpawnPoint>();

		Queue<Shine> pool = new Queue<Shine>();
		[NonSerialized]
		List<GameObject> objectPool = new List<GameObject>();
		
		// The intention of this list is to allow for dynamic spawn points, i.e. spawn points attached to rotating gear
		List<SpawnPoint> activeSpawnPoints = new List<SpawnPoint>();

		// Points taken out of SpawnPoints while a shine is showing at them
		HashSet<SpawnPoint> takenSpawnPoints = new HashSet<SpawnPoint>();

		protected override void OnAwake()
		{
			base.OnAwake();

			// The pool stays empty when the template is missing or has no Shine. The spawn loop
			// then never shows anything, because it requires pool.Count > 0.
			if (ShineTemplate != null &&
				ShineTemplate.GetComponent<Shine>() != null)
			{
				// Fills up to PoolSize; a PoolSize of zero or less creates nothing.
				while (pool.Count < PoolSize)
				{
					GameObject go = (GameObject)Instantiate(ShineTemplate);
					go.SetActive(false);
					objectPool.Add(go);
					pool.Enqueue(go.GetComponent<Shine>());
				}
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			StartCoroutine(Spawn());
		}

		protected override void OnDie()
		{
			StopCoroutine(Spawn());

			for (int i = 0 ; i < objectPool.Count ; ++i )
			{
				if (objectPool[i] != null)
				{
					Utils.Destroy(objectPool[i]);
				}
			}

			pool.Clear();
			objectPool.Clear();

			base.OnDie();
		}

		public void RegisterSpawnPoint(SpawnPoint spawnPoint)
		{
			if (!SpawnPoints.Contains(spawnPoint))
			{
				SpawnPoints.Add(spawnPoint);
				UpdateActiveSpawnPoints();
			}
		}

		public void UnregisterSpawnPoint(SpawnPoint spawnPoint)
		{
			// Removed from takenSpawnPoints first, so a shine still showing at this point won't
			// put it back into SpawnPoints when it returns.
			takenSpawnPoints.Remove(spawnPoint);
			if (SpawnPoints.Contains(spawnPoint))
			{
				SpawnPoints.Remove(spawnPoint);
				UpdateActiveSpawnPoints();
			}
		}

		/// <summary>
		/// Rebuilt from scratch on each call and keeps only non-null points whose Location is
		/// active, because a point's transform can be toggled after registration.
		/// </summary>
		private void UpdateActiveSpawnPoints()
		{
			activeSpawnPoints.Clear();

			// Gather active spawn points
			for (int i = 0; i < SpawnPoints.Count; ++i)
			{
				SpawnPoint sp = SpawnPoints[i];
				if (sp != null &&
					sp.Location != null &&
					sp.Location.IsActive())
				{
					activeSpawnPoints.Add(sp);
				}
			}
		}

		private IEnumerator Spawn()
		{
			while (true)
			{
				yield return new WaitForSeconds(SpawnInterval);

				// Example: with SpawnPercentage 0.3 the check passes when Random.value is at most
				// 0.3, so about three ticks in ten spawn. A value of 1 or more spawns on every
				// tick while a shine is free.
				if (SpawnPercentage > 0 && SpawnPercentage >= UnityEngine.Random.value &&
					SpawnPoints != null && SpawnPoints.Count > 0 &&
					pool.Count > 0)
				{
					// Refreshed just before picking, so points whose transforms became inactive
					// since the last tick are skipped.
					UpdateActiveSpawnPoints();

					// Check active spawn points
					if (activeSpawnPoints.Count > 0)
					{
						// Pick point
						SpawnPoint spawnPoint = activeSpawnPoints.PickRandom();
						if (UniqueSpawnPoints)
						{
							SpawnPoints.Remove(spawnPoint);
							takenSpawnPoints.Add(spawnPoint);
						}

						// Get instance
						Shine shine = GetShine();
 						shine.SetActive(true);
						// Clears any leftover actions before Show starts a new animation.
						shine.StopAllActions();

 						// Show!
						shine.Show(this, spawnPoint);
					}
				}
			}
		}

		private Shine GetShine()
		{
			if (pool.Count == 0)
			{
				return null;
			}

			return pool.Dequeue();
		}

		/// <summary>
		/// The shine goes to the back of the queue, so the instance that has been idle longest is
		/// used next.
		/// </summary>
		public void ReturnToPool(Shine shine)
		{
			shine.SetActive(false);
			shine.StopAllActions();
			// Puts the point back for reuse if it was removed on spawn and is still registered.
			if (takenSpawnPoints.Remove(shine.SpawnPoint) && !SpawnPoints.Contains(shine.SpawnPoint))
			{
				SpawnPoints.Add(shine.SpawnPoint);
			}
			pool.Enqueue(shine);
		}

		/// <summary>
		/// Per-point settings. Each Vector2 is a (min, max) range that Shine samples, and
		/// SortingInc is added on top of baseOrderInLayer. No equality override is declared, so
		/// lists and the set compare points by reference.
		/// </summary>
		[Serializable]
		public class SpawnPoint
		{
			public Transform Location;
			public string SortingLayer;
			public int SortingInc;
			public Vector2 RandLifeTime = new Vector2(2, 3);
			public Vector2 RandScale = new Vector2(0.5f, 1.5f);
			public Vector2 RandRotation = new Vector2(0, 360);
			public float Opacity = 0.5f;
		}
	}

}
