// Stand-in for the Windows Phone 7 host: a timer of the UI thread, which ticks only while the host
// pumps it on the calling thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> Started = new List<DispatcherTimer>();

        private DateTime _due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            _due = DateTime.UtcNow + Interval;
            if (!Started.Contains(this))
            {
                Started.Add(this);
            }
        }

        public void Stop()
        {
            Started.Remove(this);
        }

        /// <summary>
        /// Runs the started timers for the given time, sleeping between ticks; with no time, runs
        /// those that are due once.
        /// </summary>
        internal static void Pump(TimeSpan duration)
        {
            DateTime end = DateTime.UtcNow + duration;
            while (true)
            {
                foreach (DispatcherTimer timer in Started.ToArray())
                {
                    if (timer._due <= DateTime.UtcNow)
                    {
                        timer._due = DateTime.UtcNow + timer.Interval;
                        timer.Tick(timer, EventArgs.Empty);
                    }
                }
                if (DateTime.UtcNow >= end)
                {
                    return;
                }
                DateTime next = Started.Select(t => t._due).Concat(new[] { end }).Min();
                if (next > DateTime.UtcNow)
                {
                    Thread.Sleep(next - DateTime.UtcNow);
                }
            }
        }
    }
}
