/*
 * Counts open scopes that must finish before an object is disposed. Lock() returns a DisposeLock
 * whose constructor enters the handler and whose Dispose leaves it. Dispose on the handler marks
 * it disposed and asserts that no scope is still open. Every change to the counter and the flag
 * happens under a monitor on the handler instance.
 */
using System;
using System.Threading;

namespace CyreTro.Os.App
{
    class DisposeLock : IDisposable
    {
        private readonly DisposeHandler iHandler;

        public DisposeLock(DisposeHandler aHandler)
        {
            iHandler = aHandler;
            // Because Enter runs in the constructor, a failing Enter throws out of Lock() and no
            // scope object is returned.
            iHandler.Enter();
        }

        public void Dispose()
        {
            iHandler.Leave();
        }
    }

    public class DisposeHandler : IDisposable
    {
        private int iCount;
        private Boolean iDisposed;

        public DisposeHandler()
        {
            iCount = 0;
            iDisposed = false;
        }

        /// <summary>
        /// Use this to guarantee Disposal will not occur within the IDisposable object until the execution within the scope
        /// of the lock is complete.
        /// </summary>
        /// <example>
        /// using(disposeHandler.Lock())
        /// {
        ///     // do stuff
        /// }
        /// </example>
        public IDisposable Lock()
        {
            return new DisposeLock(this);
        }

        public Boolean WhenNotDisposed(Action aAction)
        {
            // The action runs while the monitor is held, so Dispose and Enter wait until it
            // returns.
            lock (this)
            {
                if (!iDisposed)
                {
                    aAction();
                    return true;
                }
            }
            return false;
        }

        internal void Enter()
        {
            lock (this)
            {
                // Do.Assert throws InvalidOperationException, so calling Lock() after disposal
                // fails.
                Do.Assert(!iDisposed, "Handler is already disposed");
                iCount++;
            }
        }

        internal void Leave()
        {
            lock (this)
            {
                iCount--;
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                Do.Assert(!iDisposed);
                // The flag is set before the count check, so a Dispose that throws because scopes
                // are still open leaves the handler disposed anyway.
                iDisposed = true;
                Do.Assert(iCount == 0);
            }
        }
    }
}
