/*
 * Counts down to an end time on the millisecond clock from TimeUtils. Init records start and end,
 * derives Duration, resets Seconds to -1 and sets Running. Update then measures the time left
 * every frame. When the whole number of seconds changes, it calls OnUpdateSec and rewrites
 * LabelTimer; it can also drive a progress shader parameter, and at the end it calls OnEnd and
 * stops. RunOnAwake starts a DefaultTime countdown in OnStart, and IsLooping restarts a stopped
 * timer through Reset.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class TimerWidget : Widget
    {
        public delegate void OnEndDelegate();

        public delegate void OnUpdateSecDelegate(long secs);

        public enum TimerMode
        {
            CountDown,
        }

        public enum ProgressDirection
        {
            Left,
            Right,
        }

        public bool Running;
        public bool RunOnAwake;
        public bool IsLooping;
        public bool UseProgressShader;
        public TimerMode Mode;
        /// <summary>
        /// Milliseconds, because it is added directly to CurrentTimeMillis.
        /// </summary>
        public long DefaultTime;
        public ProgressDirection Direction;
        public TimeUtils.DisplayType DisplayMode = TimeUtils.DisplayType.MinutesSeconds;

        public OnEndDelegate OnEnd;
        public OnUpdateSecDelegate OnUpdateSec;

        private CustomShader customShader;
        private CustomShader.CustomParam alphaParam;
        public tk2dTextMesh LabelTimer { get; private set; }

        public long StartTime { get; private set; }

        public long EndTime { get; private set; }

        public long Duration { get; private set; }

        public long Seconds { get; private set; }

        public double SecondsFloat { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            // The shader parameter exists only if these flags hold at awake; Update checks
            // alphaParam before using it.
            if (UseProgressShader && Mode == TimerMode.CountDown)
            {
                customShader = this.GetOrAddComponent<CustomShader>();
                alphaParam = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0.0f));
            }

            LabelTimer = GetChildLabel("LabelTimer");
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (RunOnAwake)
            {
                var curTime = TimeUtils.CurrentTimeMillis();
                Init(Mode, curTime, curTime + DefaultTime, Direction);
            }
        }

        void Update()
        {
            if (!Running)
            {
                if (IsLooping)
                {
                    // A looping timer restarts with the full DefaultTime here, even one that was
                    // never started.
                    Reset();
                }
                return;
            }

            var curTime = TimeUtils.CurrentTimeMillis();
            var end = (curTime >= EndTime);
            var time = end ? 0 : (EndTime - curTime);
            // Integer division truncates, so 2999 ms remaining shows 2 and the final second reads
            // 0.
            var t = time / 1000;

            // Seconds is -1 right after Init, so the first frame always reports, even at 0.
            if (Seconds != t)
            {
                if (OnUpdateSec != null)
                {
                    OnUpdateSec(t);
                }

                if (LabelTimer != null)
                {
                    LabelTimer.text = TimeUtils.ParseTime(t, DisplayMode);
                }

                Seconds = t;
            }

            // Duration > 0 keeps the progress division from dividing by zero.
            if (UseProgressShader && Mode == TimerMode.CountDown && alphaParam != null && Duration > 0)
            {
                // With a Duration of 10000 and 2500 ms left, Right gives 0.25 and Left gives 0.75;
                // at the end Right is 0 and Left is 1.
                var progress = !end ?
                    (Direction == ProgressDirection.Right ? time / (float)Duration : 1 - time / (float)Duration) :
                    (Direction == ProgressDirection.Right ? 0 : 1);
                alphaParam.FloatVal = Mathf.Clamp01(progress);
            }

            if (end)
            {
                if (OnEnd != null)
                {
                    OnEnd();
                }
                Running = false;
            }
        }

        public void Init(TimerMode mode, long startTime, long endTime, ProgressDirection dir = ProgressDirection.Right)
        {
            Mode = mode;
            StartTime = startTime;
            EndTime = endTime;
            Duration = EndTime - StartTime;
            Direction = dir;

            // -1 never equals a computed second count, forcing the next Update to refresh.
            Seconds = -1;

            Running = true;
        }

        public void Reset()
        {
            var curTime = TimeUtils.CurrentTimeMillis();
            Init(Mode, curTime, curTime + DefaultTime, Direction);
        }
    } 
}
