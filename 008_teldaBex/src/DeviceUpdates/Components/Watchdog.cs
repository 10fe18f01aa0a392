/*
 * Implements a one-shot watchdog on a threading Timer. Start arms the timer for the timeout,
 * NotifyAlive re-arms it only while running, and Stop and Dispose clear the running flag. The
 * timer callback checks that flag, so a tick already queued when Stop runs raises nothing. Elapsed
 * is raised on a thread-pool thread.
 */
using System;
using System.Threading;

namespace teldaBex.DeviceUpdates.Components
{
    /// <summary>
    /// Raises Elapsed once when the timeout passes after Start or the last NotifyAlive; Stop disarms it.
    /// </summary>
    internal interface IWatchdog : IDisposable
    {
        event EventHandler Elapsed;
        void Start();
        void Stop();
        void NotifyAlive();
    }

    internal class Watchdog : IWatchdog
    {
        private readonly TimeSpan timeout;
        private readonly Timer timer;
        private volatile bool running;

        public Watchdog(TimeSpan timeout)
        {
            this.timeout = timeout;
            // This Timer overload starts disarmed, so nothing fires before Start.
            this.timer = new Timer(_ => { if (running) Elapsed?.Invoke(this, EventArgs.Empty); });
        }

        public event EventHandler Elapsed;

        public void Start()
        {
            running = true;
            // An infinite period means a single firing. For example, with a 5 s timeout, a
            // NotifyAlive at 3 s moves the firing to 8 s.
            timer.Change(timeout, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            running = false;
            timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        public void NotifyAlive()
        {
            if (running)
            {
                timer.Change(timeout, Timeout.InfiniteTimeSpan);
            }
        }

        public void Dispose()
        {
            running = false;
            timer.Dispose();
        }
    }
}
