using System;
using System.IO;
using Host;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// One run of the program as the host starts it, on a fresh copy of the sample data folder
    /// (stubs/Servers/data) and a fresh player folder.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        readonly string root;
        readonly StringWriter log = new StringWriter();

        public readonly string Data;
        public readonly string Player;
        public readonly GameHost Host;

        public GameRun(Action<GameRun> prepare = null, string player = null)
        {
            root = Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"));
            Data = Path.Combine(root, "data");
            Player = player ?? Path.Combine(root, ".player");
            CopyFolder(FindRepoFolder(Path.Combine("stubs", "Servers", "data")), Data);
            prepare?.Invoke(this);
            Host = new GameHost(TextWriter.Synchronized(log)) { RealTime = true };
            Host.Start(Data, Player);
        }

        public string Log
        {
            get { return log.ToString(); }
        }

        /// <summary>Writes a file of the data folder (before the start, from prepare).</summary>
        public void WriteData(string relative, string text)
        {
            string path = Path.Combine(Data, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>Runs host commands, one a line.</summary>
        public void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Host.Run(command);
            }
        }

        /// <summary>Runs frames until the condition holds; false when it still doesn't after that much game time.</summary>
        public bool WaitFor(Func<bool> condition, double seconds = 20)
        {
            for (double t = 0; t < seconds; t += StandInEngine.FrameStep)
            {
                if (condition())
                {
                    return true;
                }
                Host.RunFrames(1);
            }
            return condition();
        }

        public void Dispose()
        {
            Host.Stop();
            StandInEngine.Reset();
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }

        static string FindRepoFolder(string relative)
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
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to), true);
            }
        }
    }
}
