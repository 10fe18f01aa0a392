/*
 * Runs queued actions one at a time, in queue order, on a single thread that the constructor
 * starts. Schedule only enqueues and returns. Execute runs an action synchronously: inline when
 * already on that thread, otherwise by scheduling a wrapper and blocking until it finishes, then
 * rethrowing any exception. Assert checks that the caller is on the worker. Exceptions in
 * scheduled work are logged through IBravarex, and the loop keeps running.
 */
using MvvmCross;
using bravarex.Core;
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using CyreTro.Os.App;

namespace bravarex
{
    public class WatchableThreadAndroid : IWatchableThread
    {
        private readonly object lockObject;
        private readonly Thread workerThread;
        private readonly BlockingCollection<Action> workQueue;

        public WatchableThreadAndroid()
        {
            lockObject = new object();
            workQueue = new BlockingCollection<Action>();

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
            lock(lockObject)
            {
                workQueue.Add(aAction);
            }
        }

        public void Execute(Action action)
        {
            try
            {
                // Running inline here is required, because scheduling from the worker and then
                // waiting would block the only thread that could run the action.
                if(IsOnWatchableThread)
                {
                    action();
                }
                else
                {
                    using(var waitHandle = new ManualResetEventSlim())
                    {
                        // If the action throws on the worker, the exception is captured, Set is still
                        // reached, and the exception is rethrown on the calling thread.
                        Exception? error = null;
                        Action wrapperAction = () =>
                        {
                            try
                            {
                                action();
                            }
                            catch (Exception e)
                            {
                                error = e;
                            }
                            finally
                            {
                                waitHandle.Set();
                            }
                        };

                        Schedule(wrapperAction);
                        // Blocks the caller until the wrapper's finally calls Set, whether the
                        // action returned or threw.
                        waitHandle.Wait();
                        if(error != null)
                        {
                            // Capture keeps the worker-side stack trace when the exception is
                            // rethrown on this thread.
                            ExceptionDispatchInfo.Capture(error).Throw();
                        }
                    }
                }
            } catch (Exception ex)
            {
                // Failures from both the inline and the scheduled path are logged here and then
                // rethrown to the caller.
                Mvx.IoCProvider!.Resolve<IBravarex>().Log(ex.ToString());
                System.Diagnostics.Debugger.Break();
                throw;
            }
        }

        private bool IsOnWatchableThread => Thread.CurrentThread.ManagedThreadId == workerThread.ManagedThreadId;

        private void ThreadDoWork()
        {
            while(true)
            {
                // Take blocks while the queue is empty, so the thread idles without spinning.
                var action = workQueue.Take();
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Mvx.IoCProvider!.Resolve<IBravarex>().Log(ex.ToString());
                    System.Diagnostics.Debugger.Break();
                    // The exception is logged and the loop continues with the next queued action.
                }
            }
        }
    }
}
