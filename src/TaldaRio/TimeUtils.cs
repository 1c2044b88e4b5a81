using System;

namespace TaldaRio
{
    /// <summary>
    /// Time helpers. Timestamps count from the Unix epoch (1970-01-01 UTC).
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// How ParseTime writes a number of seconds.
        /// </summary>
        public enum DisplayType
        {
            /// <summary>Minutes and seconds, both with two digits: 75 s is "01:15".</summary>
            MinutesSeconds,
            /// <summary>Minutes and seconds, leaving out a part that is zero: 75 s is "1m 15s", 60 s is "1m".</summary>
            MinutesSecondsNoZeros,
            /// <summary>Days, hours, minutes and seconds, leaving out the parts that are zero: 90000 s is "1d 1h".</summary>
            DaysNoZeros,
        }

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long CurrentTimeMillis()
        {
            return GetUnixTimestampMilliseconds(DateTime.UtcNow);
        }

        public static long GetUnixTimestampMilliseconds(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        public static double GetUnixTimestampSeconds(DateTime time)
        {
            return (time.ToUniversalTime() - Epoch).TotalSeconds;
        }

        /// <summary>
        /// The UTC time of a timestamp in milliseconds.
        /// </summary>
        public static DateTime DateTimeFromUnixTimestampMilliseconds(long millis)
        {
            return Epoch.AddMilliseconds(millis);
        }

        /// <summary>
        /// Writes a number of seconds as the display type says. Negative values count as 0.
        /// </summary>
        public static string ParseTime(long seconds, DisplayType type)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }

            long days = seconds / 86400;
            long hours = (seconds / 3600) % 24;
            long minutes = (seconds / 60) % 60;
            long secs = seconds % 60;

            switch (type)
            {
                case DisplayType.MinutesSecondsNoZeros:
                    return NoZeros(0, 0, seconds / 60, secs);
                case DisplayType.DaysNoZeros:
                    return NoZeros(days, hours, minutes, secs);
                default:
                    return string.Format("{0:00}:{1:00}", seconds / 60, secs);
            }
        }

        private static string NoZeros(long days, long hours, long minutes, long seconds)
        {
            var parts = new System.Collections.Generic.List<string>();
            if (days > 0)
            {
                parts.Add(days + "d");
            }
            if (hours > 0)
            {
                parts.Add(hours + "h");
            }
            if (minutes > 0)
            {
                parts.Add(minutes + "m");
            }
            if (seconds > 0 || parts.Count == 0)
            {
                parts.Add(seconds + "s");
            }
            return string.Join(" ", parts.ToArray());
        }
    }
}
