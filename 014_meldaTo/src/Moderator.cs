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
            iTimer = new Timer(Elapsed);
        }

        public void Signal()
        {
            lock (iLock)
            {
                if (!iDisposed)
                {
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
            iCallback();
        }

        readonly uint iTimeoutMs;
        readonly Action iCallback;
        readonly object iLock;
        readonly Timer iTimer;
        bool iDisposed;
    }
}
