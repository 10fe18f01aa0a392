/*
 * Tracks whether media endpoints are available and pushes each change to per-endpoint subscribers.
 * The manager listens to the store, filtered to changes of the available endpoint set, and on each
 * change looks up every watched endpoint id again through the browse manager. Each id has one
 * watcher, which is created on the first subscription and holds the current endpoint instance. A
 * new subscription is told the current state at once and is told again on each later change.
 * Disposing the last subscription for an id removes and disposes its watcher.
 */
using System;
using CyreTro.Os.App;
using Redux;
using meldaTo;
using bravarex.Core.Browse;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace bravarex.Core.Common
{
    internal class EndpointAvailabilityManager : IOwnedEndpointAvailablityManager
    {
        private readonly ILog log;
        /// <summary>
        /// Guards the watcher map and every watcher's subscription list; watchers take this same
        /// lock when they remove subscriptions.
        /// </summary>
        private readonly object lockObj;
        private readonly IBrowseManager browseManager;
        private readonly IDisposable storeSubscription;
        /// <summary>
        /// Keyed by endpoint id, so there is at most one watcher per id, shared by all subscribers
        /// to that id.
        /// </summary>
        private readonly Dictionary<string, AvailabilityWatcher> activeWatchers;

        public EndpointAvailabilityManager(ILog log, IStore<AppState> store, IBrowseManager browseManager)
        {
            this.log = log;
            this.browseManager = browseManager;
            this.lockObj = new();

            this.activeWatchers = new();

            // Watches for changes in the set of available media endpoints
            this.storeSubscription = store
                .DistinctUntilChanged(state => state.Browse.AvailableMediaEndpoints)
                .Subscribe(this.OnAvailableEndpointsChanged);
        }

        #region IOwnedEndpointAvailablityManager Members

        public IDisposable SubscribeForChangesOn(string endpointId, EndpointAvailabilityChangeHandler handler)
        {
            // A null or empty id only raises a debug assert and returns null, so callers must cope
            // with a null subscription.
            if (String.IsNullOrEmpty(endpointId))
            {
                Do.DebugAssert("Calling Subscribe with a null or empty 'endpointId'. Has your VM been initialised correctly?");
                return null;
            }

            lock (lockObj)
            {
                // The first subscriber for an id creates the watcher and seeds it from a fresh
                // lookup; a null lookup means the endpoint is unavailable.
                if (!activeWatchers.TryGetValue(endpointId, out var watcher))
                {
                    watcher = new AvailabilityWatcher(endpointId, this);
                    activeWatchers.Add(endpointId, watcher); // Watchers are removed when there are no subscribers left

                    var currentEndpoint = browseManager.MediaEndpoint(endpointId);
                    watcher.SetNewEndpoint(currentEndpoint);
                }

                // The handler is called synchronously with the current state before this returns,
                // while the lock is still held.
                var subscription = watcher.CreateSubscription(handler);

                return subscription;
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Runs once per distinct value of AvailableMediaEndpoints and refreshes every watcher, not
        /// just the changed ones. Subscribers can therefore be notified again with unchanged
        /// availability. A lookup exception is logged and ends the loop for that change, so later
        /// watchers keep their old endpoint.
        /// </summary>
        private void OnAvailableEndpointsChanged(AppState state)
        {
            try
            {
                lock (lockObj)
                {
                    foreach (var (endpointId, watcher) in this.activeWatchers)
                    {
                        var currentEndpoint = this.browseManager.MediaEndpoint(endpointId);

                        watcher.SetNewEndpoint(currentEndpoint);
                    }
                }
            }
            catch (Exception err)
            {
                this.log.With(nameof(EndpointAvailabilityManager), nameof(this.OnAvailableEndpointsChanged))
                    .Write("Store subscription failed.", err);
            }
        }

        private void RemoveWatcher(AvailabilityWatcher watcher)
        {
            lock (lockObj)
            {
                var key = watcher.EndpointId;
                // The watcher is removed only if the map still holds this exact instance, so an
                // older watcher cannot evict a newer one registered under the same id.
                if (this.activeWatchers.TryGetValue(key, out var current) && ReferenceEquals(current, watcher) && this.activeWatchers.Remove(key))
                {
                    watcher.Dispose();
                }
            }
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The store subscription is dropped first so no callback arrives during teardown;
        /// outstanding subscriptions are left untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.storeSubscription.Dispose();
                foreach (var watcher in this.activeWatchers.Values)
                {
                    watcher.Dispose();
                }
                this.activeWatchers.Clear();
            }
        }
        #endregion

        private class Subscription : IDisposable
        {
            private readonly ILog log;
            private readonly AvailabilityWatcher owner;
            private readonly EndpointAvailabilityChangeHandler handler;

            public Subscription(ILog log, AvailabilityWatcher owner, EndpointAvailabilityChangeHandler handler)
            {
                this.log = log;
                this.owner = owner;
                this.handler = handler; // This handler is invoked when endpoint availabiliy changes.
            }

            /// <summary>
            /// Handler exceptions are logged, tagged with the endpoint id, and swallowed, so one
            /// failing subscriber does not stop notification of the rest.
            /// </summary>
            public void Notify(bool isEndpointAvailable, IProxyMediaEndpoint endpoint) 
            {
                try
                {
                    this.handler(isEndpointAvailable, endpoint);
                }
                catch(Exception err)
                {
                    this.log.With(nameof(Subscription), $"Notify-{owner.EndpointId}").Write("Subscriber threw exception.", err);
                }
            }

            #region IDisposable Members
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Detaches from the watcher, which may in turn remove the watcher from the manager if
            /// this was its last subscription.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.owner.RemoveSubscription(this);
                }
            }
            #endregion
        }

        private class AvailabilityWatcher : IDisposable
        {
            private readonly List<Subscription> subscriptions;
            private readonly EndpointAvailabilityManager owner;

            private IProxyMediaEndpoint? currentEndpointInstance;

            public AvailabilityWatcher(string endpointId, EndpointAvailabilityManager owner)
            {
                this.owner = owner;
                this.subscriptions = new();
                this.EndpointId = endpointId;
            }

            public string EndpointId { get; }

            /// <summary>
            /// Availability means only that the last lookup returned a non-null endpoint.
            /// </summary>
            private bool IsEndpointAvailable => this.currentEndpointInstance is not null;

            public void SetNewEndpoint(IProxyMediaEndpoint? newEndpointInstance) 
            {
                this.currentEndpointInstance = newEndpointInstance;

                // Loops over a copy so that a handler disposing its own subscription, which
                // removes it from the list, does not break enumeration.
                foreach (var subscription in new List<Subscription>(this.subscriptions))
                {
                    subscription!.Notify(this.IsEndpointAvailable, this.currentEndpointInstance);
                }
            }

            public IDisposable CreateSubscription(EndpointAvailabilityChangeHandler handler)
            {
                var subscription = new Subscription(this.owner.log, this, handler);
                this.subscriptions.Add(subscription);

                
                // Notify subscriber of current state
                subscription.Notify(this.IsEndpointAvailable, this.currentEndpointInstance);                

                return subscription;
            }

            /// <summary>
            /// C# locks are reentrant, so this also works when a handler disposes its subscription
            /// during a notification that already holds the lock.
            /// </summary>
            public void RemoveSubscription(Subscription subscription)
            {
                lock (this.owner.lockObj)
                {
                    this.subscriptions.Remove(subscription);

                    // Dispose this watcher instance if there are no subscribers remaining.
                    if (this.subscriptions.Count == 0) 
                    {
                        this.owner.RemoveWatcher(this);
                    }
                }

            }

            #region IDisposable Members
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Has nothing to release; disposing a watcher does not notify or detach its
            /// subscriptions.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
            }
            #endregion
        }
    }
}
