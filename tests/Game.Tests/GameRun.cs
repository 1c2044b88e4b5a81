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
            StaticState.SaveOnce();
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

        /// <summary>
        /// Logs in with e-mail and password as a user does (ButtonLogin, PopupLogin) once the login scene
        /// has asked the backend for the token's status, and waits for PreLobbyScene.
        /// </summary>
        public void LogIn(string email = "test@example.com", string password = "secret1")
        {
            if (!WaitFor(() => Log.Contains(":CONN: TalsaVik status"), 30))
            {
                throw new InvalidOperationException("the login scene never checked the login status:\n" + Log);
            }
            Run("touch ButtonLogin", "wait 0.5", "type TextFieldMail " + email, "type TextFieldPassword " + password, "touch ButtonLogin");
            if (!WaitFor(() => Application.loadedLevelName == "PreLobbyScene", 30))
            {
                throw new InvalidOperationException("the login never reached PreLobbyScene:\n" + Log);
            }
        }

        public void Dispose()
        {
            // A scene change still fading keeps the game's static Transition.IsTransitioning set for the next run.
            WaitFor(() => !TaldaRio.Transition.IsTransitioning, 5);
            Host.Stop();
            StandInEngine.Reset();
            StaticState.Restore();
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
