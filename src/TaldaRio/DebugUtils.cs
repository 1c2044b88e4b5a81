using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Debug logging that the console level can silence.
    /// </summary>
    public static class DebugUtils
    {
        /// <summary>
        /// How much goes to the console, from nothing to everything.
        /// </summary>
        public enum ConsoleLogLevel
        {
            None,
            Error,
            Warning,
            Info,
            Verbose,
        }

        public static ConsoleLogLevel LogLevel = ConsoleLogLevel.Info;

        /// <summary>
        /// A debug line, written only when the level is Verbose.
        /// </summary>
        public static void Log(string message)
        {
            if (LogLevel >= ConsoleLogLevel.Verbose)
            {
                Debug.Log(message);
            }
        }
    }
}
