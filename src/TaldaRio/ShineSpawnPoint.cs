/*
 * Scene component that ties a configured spawn point to its own transform and adds it to, or
 * removes it from, a ShineSpawner. On start, if no spawner is assigned, it looks one up by name in
 * the current scene and then registers. Nothing registers when there is no current scene.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class ShineSpawnPoint : Node
    {
		public ShineSpawner Spawner;
		public ShineSpawner.SpawnPoint SpawnPoint;
		public string ShineSpawnerName;

		protected override void OnStart()
		{
			base.OnStart();
			if (CurrentScene != null)
			{
				if (Spawner == null && !string.IsNullOrEmpty(ShineSpawnerName))
				{
					Spawner = CurrentScene.GetChildWidget<ShineSpawner>(ShineSpawnerName);
				}

				Register();
			}
		}

		public void Register()
		{
			if ((bool)Spawner)
			{
				// Location is overwritten with this transform, so shines are parented here
				// whatever was serialized.
				SpawnPoint.Location = transform;
				Spawner.RegisterSpawnPoint(SpawnPoint);
			}
			else
			{
				Debug.LogWarning(string.Format(":SHINE: Failed to register SpawnPoint {0} does not have a spawner set!", name));
			}
		}

		public void Unregister()
		{
			if ((bool)Spawner)
			{
				Spawner.UnregisterSpawnPoint(SpawnPoint);
			}
			else
			{
				Debug.LogWarning(string.Format(":SHINE: Failed to unregister SpawnPoint {0} does not have a spawner set!", name));
			}
		}
    }
}
