using MvvmCross;
using bravarex.Core;
using System;
using System.Collections.Concurrent;
using System.Threading;
using CyreTro.Os.App;

namespace bravarex
{
    /// <summary>
    /// One dedicated thread runs queued actions in order; Execute runs work on it synchronously.
    /// </summary>
    public class WatchableThreadAndroid : IWatchableThread
    {
        private readonly object lockObject;
        private readonly Thread workerThread;
        private readonly BlockingCollection<Action> workQueue;

        public WatchableThreadAndroid()
        {
            lockObject = new object();
            workQueue = new BlockingCollection<Action>();

            // A foreground thread, so it never ends and can keep the process alive.
            workerThread = new Thread(ThreadDoWork);
            workerThread.Start();
        }

        public void Assert()
        {
            Do.Assert(IsOnWatchableThread, "Operation executed off the watchable thread");
        }

        /// <summary>
        /// Schedule takes an Action and adds it to a queue that will eventually get picked up by the run thread.
        /// </summary>
        /// <param name="aAction"></param>
        public void Schedule(Action aAction)
        {
            // BlockingCollection already allows concurrent adds; the lock just serialises them.
            lock(lockObject)
            {
                workQueue.Add(aAction);
            }
        }

        public void Execute(Action action)
        {
            try
            {
                // Runs inline when already on the worker thread, because waiting for itself there
                // would deadlock.
                if(IsOnWatchableThread)
                {
                    action();
                }
                else
                {
                    using(var waitHandle = new ManualResetEventSlim())
                    {
                        // If the action throws on the worker, Set is never reached and the caller
                        // waits forever, while the worker loop rethrows and stops.
                        Action wrapperAction = () =>
                        {
                            action();
                            waitHandle.Set();
                        };

                        Schedule(wrapperAction);
                        waitHandle.Wait();
                    }
                }
            } catch (Exception ex)
            {
                Mvx.IoCProvider!.Resolve<IBravarex>().Log(ex.ToString());
                System.Diagnostics.Debugger.Break();
                throw;
            }
        }

        /// <summary>
        /// Compares managed thread ids with the worker thread.
        /// </summary>
        private bool IsOnWatchableThread => Thread.CurrentThread.ManagedThreadId == workerThread.ManagedThreadId;

        private void ThreadDoWork()
        {
            while(true)
            {
                // Blocks until work arrives; the collection is never completed, so the loop never
                // exits normally.
                var action = workQueue.Take();
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Mvx.IoCProvider!.Resolve<IBravarex>().Log(ex.ToString());
                    System.Diagnostics.Debugger.Break();
                    // Rethrowing here ends the worker thread, so no queued work runs after it.
                    throw;
                }
            }
        }
    }
}
