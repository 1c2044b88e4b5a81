// Stand-in for the SmartFox 2X client (Sfs2X): the lag monitor, pinging the server every few seconds
// (each answer raises PING_PONG with the average lag).
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Sfs2X.Util
{
    public class LagMonitor
    {
        private readonly System.Action sendPing;
        private readonly Queue<int> values = new Queue<int>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private Timer timer;
        private long lastPingSent = -1;

        internal LagMonitor(System.Action sendPing, int interval, int queueSize)
        {
            this.sendPing = sendPing;
            Interval = interval < 1 ? 1 : interval;
            QueueSize = queueSize < 1 ? 1 : queueSize;
        }

        public int Interval { get; private set; }

        public int QueueSize { get; private set; }

        public bool IsRunning
        {
            get { return timer != null; }
        }

        public int LastPingTime { get; private set; }

        public int AveragePingTime { get; private set; }

        public void Start()
        {
            if (timer == null)
                timer = new Timer(_ => Ping(), null, Interval * 1000, Interval * 1000);
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void Ping()
        {
            Interlocked.Exchange(ref lastPingSent, clock.ElapsedMilliseconds);
            sendPing();
        }

        /// <summary>Takes a pong; gives the average lag of the last QueueSize pings in milliseconds.</summary>
        internal int OnPong()
        {
            long sent = Interlocked.Read(ref lastPingSent);
            LastPingTime = sent < 0 ? 0 : (int)(clock.ElapsedMilliseconds - sent);
            if (values.Count >= QueueSize)
                values.Dequeue();
            values.Enqueue(LastPingTime);
            int sum = 0;
            foreach (int value in values)
                sum += value;
            AveragePingTime = sum / values.Count;
            return AveragePingTime;
        }
    }
}
