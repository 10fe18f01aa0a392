/*
 * Coalesces bursts of signals into one callback. ModeratorWaitUntilQuiet restarts a one-shot timer
 * on every Signal, so its callback fires only after a full timeout passes with no signal.
 * ModeratorWaitUntilQuietUnless wraps one of these and counts signals. It runs the callback
 * directly once the count reaches the cutoff, and resets the count on every run, whether that run
 * came from the count or from the quiet timer.
 */
using System;
using System.Threading;

namespace CyreTro.Os.App
{
    public interface IModerator : IDisposable
    {
        void Signal();
    }

    /// <summary>
    /// Runs the callback once, on a pool thread, when no Signal has come for the given time.
    /// </summary>
    public class ModeratorWaitUntilQuiet : IModerator
    {
        public ModeratorWaitUntilQuiet(uint aTimeoutMs, Action aCallback)
        {
            iTimeoutMs = aTimeoutMs;
            iCallback = aCallback;
            iLock = new object();
            // The timer is created unstarted; only Signal arms it.
            iTimer = new Timer(Elapsed);
        }

        public void Signal()
        {
            lock (iLock)
            {
                if (!iDisposed)
                {
                    // Each signal pushes the due time forward: with 500 ms, signals at 0, 300 and
                    // 600 ms fire once at 1100 ms.
                    iTimer.Change(iTimeoutMs, Timeout.Infinite);
                }
            }
        }

        public void Dispose()
        {
            lock (iLock)
            {
                iDisposed = true;
                iTimer.Dispose();
            }
        }

        void Elapsed(object aState)
        {
            lock (iLock)
            {
                if (iDisposed)
                {
                    return;
                }
            }
            // The callback runs outside the lock, so a slow callback does not hold up Signal or
            // Dispose.
            iCallback();
        }

        readonly uint iTimeoutMs;
        readonly Action iCallback;
        readonly object iLock;
        readonly Timer iTimer;
        bool iDisposed;
    }

    /// <summary>
    /// As ModeratorWaitUntilQuiet, unless the signals keep coming: the callback runs at once on the
    /// signal that reaches the cutoff count since the last run.
    /// </summary>
    public class ModeratorWaitUntilQuietUnless : IModerator
    {
        public ModeratorWaitUntilQuietUnless(uint aTimeoutMs, uint aSignalCutoff, Action aCallback)
        {
            iSignalCutoff = aSignalCutoff;
            iCallback = aCallback;
            iQuiet = new ModeratorWaitUntilQuiet(aTimeoutMs, Run);
        }

        public void Signal()
        {
            // With a cutoff of 3, the third signal since the last run calls Run on the signalling
            // thread. A cutoff of 0 runs on every signal.
            if (Interlocked.Increment(ref iSignals) >= iSignalCutoff)
            {
                Run();
            }
            else
            {
                iQuiet.Signal();
            }
        }

        public void Dispose()
        {
            iQuiet.Dispose();
        }

        void Run()
        {
            // The count is reset before the callback, so signals arriving during it count toward
            // the next run.
            Interlocked.Exchange(ref iSignals, 0);
            iCallback();
        }

        readonly uint iSignalCutoff;
        readonly Action iCallback;
        readonly ModeratorWaitUntilQuiet iQuiet;
        int iSignals;
    }
}
