/*
 * Starts the host twice on one shared player folder and checks the effects of the entry scene: the
 * frame cap of 30, a screen that never sleeps, a session counter and a request for LoginScene. The
 * second run sees num_sessions at 2 only because it reuses the first run's player folder.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HostStartTests
    {
        [Fact]
        public void StartRunsEntrySceneAndAsksForLoginScene()
        {
            string player = Path.Combine(Path.GetTempPath(), "hoststart-" + System.Guid.NewGuid().ToString("N"));
            try
            {
                using (GameRun first = new GameRun(player: player))
                {
                    // EntryScene.Awake: frame cap and screen kept on; LoginSceneLoader.Awake: counted the session, asked for LoginScene.
                    Assert.Equal(30, Application.targetFrameRate);
                    Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
                    Assert.Equal(1, PlayerPrefs.GetInt("num_sessions", 0));
                    Assert.Contains("LoginScene", first.Host.ScenesAsked);
                }
                using (new GameRun(player: player))
                {
                    Assert.Equal(2, PlayerPrefs.GetInt("num_sessions", 0));
                }
            }
            finally
            {
                // The shared player folder is outside both runs' temporary roots, so it is deleted
                // here.
                Directory.Delete(player, true);
            }
        }
    }
}
