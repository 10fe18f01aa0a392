using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Watchers made from actions. Each is attached by a job scheduled on the watchable's thread and
    /// detached the same way on Dispose; after Dispose its action is not called again.
    /// </summary>
    public static class WatcherExtensions
    {
        /// <summary>The name only labels the caller.</summary>
        public static IDisposable CreateWatcher<T>(this IWatchable<T> aWatchable, Action<T> aAction, string aName = null)
        {
            return new ActionWatcher<T>(aWatchable, (v, initial) => aAction(v));
        }

        /// <summary>The action's second argument is true for the value the watcher opens with.</summary>
        public static IDisposable CreateWatcher<T>(this IWatchable<T> aWatchable, Action<T, bool> aAction)
        {
            return new ActionWatcher<T>(aWatchable, aAction);
        }

        /// <summary>The action gets all values once the watcher is initialised and again after each add, move or remove.</summary>
        public static IDisposable CreateWatcher<T>(this IWatchableOrdered<T> aWatchable, Action<IEnumerable<T>> aAction)
        {
            return new OrderedActionWatcher<T>(aWatchable, aAction);
        }

        /// <summary>The name only labels the caller; each subscription makes its own watcher.</summary>
        public static IObservable<T> ToObservable<T>(this IWatchable<T> aWatchable, string aName = null)
        {
            return Observable.Create<T>(observer => aWatchable.CreateWatcher(v => observer.OnNext(v)));
        }

        /// <summary>The values once initialised and again after each change.</summary>
        public static IObservable<IEnumerable<T>> ToObservable<T>(this IWatchableOrdered<T> aWatchable, string aName = null)
        {
            return Observable.Create<IEnumerable<T>>(observer => aWatchable.CreateWatcher(v => observer.OnNext(v)));
        }

        /// <summary>Reads without a cancellation token.</summary>
        public static void Read<T>(this IWatchableSnapshot<T> aSnapshot, uint aIndex, uint aCount, Action<IWatchableFragment<T>> aCallback)
        {
            aSnapshot.Read(aIndex, aCount, CancellationToken.None, aCallback);
        }

        private abstract class ScheduledWatcher : IDisposable
        {
            private readonly IWatchableThread iThread;
            private volatile bool iDisposed;
            private bool iAdded;

            protected ScheduledWatcher(IWatchableThread aThread)
            {
                iThread = aThread;
            }

            // Called last by the derived constructor, so the job never sees a half-built watcher.
            protected void Attach()
            {
                iThread.Schedule(() =>
                {
                    if (!iDisposed)
                    {
                        iAdded = true;
                        Add();
                    }
                });
            }

            protected bool Disposed => iDisposed;
            protected abstract void Add();
            protected abstract void Remove();

            public void Dispose()
            {
                iDisposed = true;
                iThread.Schedule(() =>
                {
                    if (iAdded)
                    {
                        iAdded = false;
                        Remove();
                    }
                });
            }
        }

        private class ActionWatcher<T> : ScheduledWatcher, IWatcher<T>
        {
            private readonly IWatchable<T> iWatchable;
            private readonly Action<T, bool> iAction;

            public ActionWatcher(IWatchable<T> aWatchable, Action<T, bool> aAction)
                : base(aWatchable)
            {
                iWatchable = aWatchable;
                iAction = aAction;
                Attach();
            }

            protected override void Add() => iWatchable.AddWatcher(this);
            protected override void Remove() => iWatchable.RemoveWatcher(this);

            public void ItemOpen(string aId, T aValue)
            {
                if (!Disposed) iAction(aValue, true);
            }

            public void ItemUpdate(string aId, T aValue, T aPrevious)
            {
                if (!Disposed) iAction(aValue, false);
            }

            public void ItemClose(string aId, T aValue)
            {
            }
        }

        private class OrderedActionWatcher<T> : ScheduledWatcher, IOrderedWatcher<T>
        {
            private readonly IWatchableOrdered<T> iWatchable;
            private readonly Action<IEnumerable<T>> iAction;
            private bool iInitialised;

            public OrderedActionWatcher(IWatchableOrdered<T> aWatchable, Action<IEnumerable<T>> aAction)
                : base(aWatchable)
            {
                iWatchable = aWatchable;
                iAction = aAction;
                Attach();
            }

            protected override void Add() => iWatchable.AddWatcher(this);
            protected override void Remove() => iWatchable.RemoveWatcher(this);

            private void Changed()
            {
                if (iInitialised && !Disposed) iAction(iWatchable.Values);
            }

            public void OrderedOpen()
            {
            }

            public void OrderedInitialised()
            {
                iInitialised = true;
                Changed();
            }

            public void OrderedClose()
            {
            }

            public void OrderedAdd(T aItem, uint aIndex) => Changed();
            public void OrderedMove(T aItem, uint aFrom, uint aTo) => Changed();
            public void OrderedRemove(T aItem, uint aIndex) => Changed();
        }
    }

    public static class WatchableThreadExtensions
    {
        /// <summary>Runs the action on the thread only while the dispose handler is not disposed.</summary>
        public static void ScheduleWhenNotDisposed(this IWatchableThread aThread, DisposeHandler aDisposeHandler, Action aAction)
        {
            aThread.Schedule(() => aDisposeHandler.WhenNotDisposed(aAction));
        }

        /// <summary>Starts the task on the thread; the result completes with it, or fails if starting it throws.</summary>
        public static System.Threading.Tasks.Task<T> ScheduleTask<T>(this IWatchableThread aThread, Func<System.Threading.Tasks.Task<T>> aFunction)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<System.Threading.Tasks.Task<T>>();
            aThread.Schedule(() =>
            {
                try
                {
                    tcs.SetResult(aFunction());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return System.Threading.Tasks.TaskExtensions.Unwrap(tcs.Task);
        }

        public static System.Threading.Tasks.Task ScheduleTask(this IWatchableThread aThread, Func<System.Threading.Tasks.Task> aFunction)
        {
            return aThread.ScheduleTask(async () => { await aFunction(); return true; });
        }
    }
}
