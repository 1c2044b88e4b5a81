using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Debugging
{
    /// <summary>
    /// Catches every line the engine logs, keeps the last lines for the reporter and tells the
    /// OnLog listeners (the admin server's remote log). A disabled logger ignores the lines.
    /// </summary>
    public class Logger : PersistentSingleton<Logger, HideInHierarchy>
    {
        public delegate void OnLogDelegate(string message, string stackTrace, LogType logType);

        public event OnLogDelegate OnLog;

        public const int DefaultLogLines = 100;

        public bool IsEnabled = true;

        private FixedSizedQueue<string> lines = new FixedSizedQueue<string>(DefaultLogLines);

        /// <summary>
        /// The last lines logged, oldest first.
        /// </summary>
        public IEnumerable<string> Lines
        {
            get { return lines; }
        }

        /// <summary>
        /// Sets how many lines are kept; the lines kept so far go on.
        /// </summary>
        public void SetLogLines(int count)
        {
            var kept = new FixedSizedQueue<string>(Mathf.Max(0, count));
            foreach (string line in lines)
            {
                kept.Enqueue(line);
            }
            lines = kept;
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            Application.logMessageReceived += HandleLog;
        }

        protected override void OnShutdown()
        {
            Application.logMessageReceived -= HandleLog;
            base.OnShutdown();
        }

        private void HandleLog(string message, string stackTrace, LogType logType)
        {
            if (!IsEnabled)
            {
                return;
            }

            lines.Enqueue("[" + logType + "] " + message);

            if (OnLog != null)
            {
                OnLog(message, stackTrace, logType);
            }
        }
    }
}
