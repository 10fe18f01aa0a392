/*
 * Feeds actions to a Redux store from a background task, one queued action at a time and in the
 * order Dispatch received them. Dispatch enqueues under a lock and starts a worker only when none
 * is active. The worker drains the queue, and it clears workerActive under the same lock when the
 * queue runs dry, so a Dispatch racing that moment starts a new task. ClearQueuedActions cancels
 * the current token source, swaps in a fresh one and empties the queue.
 * DispatchWithoutCancellation skips the queue entirely.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Redux;

namespace Core.Common.Support.Store
{
    public class AsyncDispatchWatcher : IDisposable
    {
        protected readonly IStore store;
        private readonly object lockObj;
        private readonly Queue<IAction> actionQueue;
        private Task dispatchTask;
        private bool workerActive;
        private CancellationTokenSource cancellationTokenSource;

        public AsyncDispatchWatcher(IStore store)
        {
            this.store = store;
            this.dispatchTask = null;
            this.lockObj = new object();
            // 10 is only the initial capacity, and the queue grows as needed.
            this.actionQueue = new Queue<IAction>(10);
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Canceling before clearing makes a running worker stop at its next check. Resetting
        /// workerActive lets the next Dispatch start a fresh task.
        /// </summary>
        public void ClearQueuedActions()
        {
            this.cancellationTokenSource.Cancel();
            this.cancellationTokenSource.Dispose();
            this.cancellationTokenSource = new CancellationTokenSource();

            lock (this.lockObj)
            {
                this.workerActive = false;
                this.actionQueue.Clear();
            }
        }

        protected virtual Task Dispatch(IAction action)
        {
            lock (this.lockObj)
            {
                this.actionQueue.Enqueue(action);

                // A running worker drains actions added later, so order holds. A new task starts
                // only when none is draining the queue, and runs after any earlier task.
                if (!this.workerActive || this.dispatchTask.IsCompleted)
                {
                    this.workerActive = true;
                    // Later tasks chain onto the previous one. LazyCancellation keeps a canceled
                    // continuation from completing before its antecedent does.
                    this.dispatchTask = this.dispatchTask == null
                        ? Task.Run(ProcessActionQueue, GetCancellationToken())
                        : this.dispatchTask.ContinueWith(_ => ProcessActionQueue(), GetCancellationToken(), TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
                }

                return this.dispatchTask;
            }
        }

        protected virtual Task DispatchWithoutCancellation(IAction action)
        {
            return Task.Run(() => this.store.Dispatch(action));
        }

        /// <summary>
        /// Once the source is canceled, this hands back an already-canceled token, so a task
        /// started with it does nothing.
        /// </summary>
        private CancellationToken GetCancellationToken() { return this.cancellationTokenSource?.IsCancellationRequested == false ? this.cancellationTokenSource.Token : new CancellationToken(true); }

        private void ProcessActionQueue()
        {
            // The token is read once, so a later ClearQueuedActions stops this loop between
            // actions. The action being dispatched still finishes.
            CancellationToken token = GetCancellationToken();

            while (!token.IsCancellationRequested)
            {
                IAction action = null;

                lock (this.lockObj)
                {
                    if (this.actionQueue.Count > 0)
                    {
                        action = this.actionQueue.Dequeue();
                    }
                    else
                    {
                        this.workerActive = false;
                    }
                }

                if (action == null)
                {
                    break;
                }

                // The store is called outside the lock, so Dispatch callers are not blocked while
                // an action runs.
                this.store.Dispatch(action);
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels pending work without waiting for the current task to finish.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
            }
        }
    }
}
