using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HostStartTests
    {
        static string FindRepoFile(string relative)
        {
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, relative);
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            throw new DirectoryNotFoundException(relative);
        }

        static void CopyFolder(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to), true);
            }
        }

        static GameHost StartOnce(string data, string player, StringWriter log)
        {
            GameHost host = new GameHost(log) { RealTime = false };
            host.Start(data, player);
            host.Run("wait 1");
            host.Stop();
            return host;
        }

        [Fact]
        public void StartRunsEntrySceneAndAsksForLoginScene()
        {
            string root = Path.Combine(Path.GetTempPath(), "hoststart-" + Guid.NewGuid().ToString("N"));
            string data = Path.Combine(root, "data");
            string player = Path.Combine(root, ".player");
            Directory.CreateDirectory(data);
            CopyFolder(FindRepoFile(Path.Combine("stubs", "Servers", "data")), data);
            try
            {
                StringWriter log = new StringWriter();
                GameHost first = StartOnce(data, player, log);
                // EntryScene.Awake: frame cap and screen kept on; LoginSceneLoader.Awake: counted the session, asked for LoginScene.
                Assert.Equal(30, Application.targetFrameRate);
                Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
                Assert.Equal(1, PlayerPrefs.GetInt("num_sessions", 0));
                Assert.Contains("LoginScene", first.ScenesAsked);

                StartOnce(data, player, new StringWriter());
                Assert.Equal(2, PlayerPrefs.GetInt("num_sessions", 0));
            }
            finally
            {
                StandInEngine.Reset();
                Directory.Delete(root, true);
            }
        }
    }
}
