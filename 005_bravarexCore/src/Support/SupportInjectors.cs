/*
 * Runs device discovery through one InjectorAll with mDNS enabled, using two watcher services. The
 * Product service counts the devices it sees before passing them to callbacks, and the
 * ContentDirectory service passes its devices straight to its callbacks. Start attaches each
 * watcher only when its feature toggle is on, and for products it also sends the known room
 * locations. From construction, a three-second interval refreshes discovery until a product is
 * found or the tick count passes ten. It then publishes false on ObservableStartupSearchActive,
 * which starts as true. Dispose stops the interval, disposes the subject, detaches the watchers
 * under the same toggles and disposes InjectorAll.
 */
namespace bravarex.Core.Support
{
    using CyreTro.Net.ControlPoint;
    using CyreTro.Os.App;
    using CyreTro.Os.Support;

    using meldaTo;


    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;

    /// <summary>
    /// Finds CyreTro Product and UPnP ContentDirectory services through one InjectorAll with mDNS
    /// enabled. It also retries discovery while starting up.
    /// </summary>
    internal class SupportInjectors : ISupportInjectors
    {
        private readonly InjectorAll injectorAll;
        private readonly Action<ICpDevice> onDeviceAdded;
        private readonly Action<ICpDevice> onDeviceRemoved;

        private readonly InjectorAllWatcherService productInjector;
        private readonly Func<IEnumerable<string>> getRoomLocations;

        private readonly InjectorAllWatcherService contentDirectoryInjector;

        private readonly BehaviorSubject<bool> observableStartupSearchActive;

        /// <summary>
        /// Goes up on each product added and down on each product removed. The reattempt logic only
        /// checks whether it is above zero.
        /// </summary>
        private int numberOfProductsFound;
        private IDisposable? reattemptSubscription;

        public SupportInjectors(ILog log, Action<ICpDevice> onDeviceAdded, Action<ICpDevice> onDeviceRemoved, Action<ICpDevice> onContentDirectoryAdded, Action<ICpDevice> onContentDirectoryRemoved, Func<IEnumerable<string>> getRoomLocations)
        {
            this.onDeviceAdded = onDeviceAdded;
            this.onDeviceRemoved = onDeviceRemoved;
            this.getRoomLocations = getRoomLocations;

            numberOfProductsFound = 0;

            // A BehaviorSubject gives every new subscriber the current value at once, so early
            // subscribers see true until the startup search ends.
            observableStartupSearchActive = new BehaviorSubject<bool>(true);

            // The interval starts here in the constructor, not in Start. It emits 0, 1, 2 and so
            // on, with the first tick three seconds after subscribing.
            reattemptSubscription = Observable.Interval(TimeSpan.FromSeconds(3)).Subscribe(OnReattemptSubscriptionFired);

            injectorAll = new InjectorAll(log, enableMDns: true);
            productInjector = new InjectorAllWatcherService("av.cyretro.org", "Product", 1, log, OnProductAdded, OnProductRemoved);
            contentDirectoryInjector = new InjectorAllWatcherService("upnp.org", "ContentDirectory", 1, log, onContentDirectoryAdded, onContentDirectoryRemoved);
        }

        public void Start()
        {
            if (FeatureToggles.Current.ProductInjectorEnabled)
            {
                injectorAll.AddWatcher(productInjector);

                // Sends known device.xml locations straight to InjectorAll, so rooms already known
                // can be found again without waiting for a search.
                RefreshWithDeviceLocations();
            }

            if (FeatureToggles.Current.ContentDirectoryInjectorEnabled)
            {
                injectorAll.AddWatcher(contentDirectoryInjector);
            }
        }

        public void AddInjectorAllWatcher(IInjectorAllWatcher watcher)
        {
            injectorAll.AddWatcher(watcher);
        }

        public void RemoveInjectorAllWatcher(IInjectorAllWatcher watcher)
        {
            injectorAll.RemoveWatcher(watcher);
        }

        public void Refresh(bool mdnsOnly, bool refreshWithDeviceLocations)
        {
            injectorAll.Refresh(mdnsOnly);

            if (refreshWithDeviceLocations)
            {
                RefreshWithDeviceLocations();
            }
        }

        public IObservable<bool> ObservableStartupSearchActive => observableStartupSearchActive;

        private void OnProductAdded(ICpDevice device)
        {
            numberOfProductsFound++;
            onDeviceAdded(device);
        }

        private void OnProductRemoved(ICpDevice device)
        {
            onDeviceRemoved(device);
            // The count is lowered only after the removal callback has run.
            numberOfProductsFound--;
        }

        private void OnReattemptSubscriptionFired(long attemptCount)
        {
            // Ticks are numbered from 0, so ticks 0 to 10 each trigger a refresh, giving at most
            // 11 refreshes. Tick 11, about 36 seconds after construction, ends the search.
            bool maximumDeviceDiscoveryAttemptsReached = attemptCount > 10;
            bool devicesDiscovered = numberOfProductsFound > 0;

            // A product found earlier ends the search sooner. For example, a device added before
            // tick 2 means tick 2 disposes the interval and publishes false.
            if (maximumDeviceDiscoveryAttemptsReached || devicesDiscovered)
            {
                reattemptSubscription?.Dispose();
                reattemptSubscription = null;

                observableStartupSearchActive.OnNext(false);
            }
            else
            {
                // Does a full refresh, not mDNS-only, and does not resend room locations.
                Refresh(false, false);
            }
        }

        private void RefreshWithDeviceLocations()
        {
            foreach (string deviceLocation in getRoomLocations())
            {
                // Checks that each location is an absolute URI. The location is then passed to
                // NotifyOfDeviceLocation whatever the check's outcome.
                Do.Assert(Uri.IsWellFormedUriString(deviceLocation, UriKind.Absolute), "Attempted to pass malformed device.xml URI to ohNet for rediscovery");

                injectorAll.NotifyOfDeviceLocation(deviceLocation);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The interval is disposed before the subject, so no later tick publishes into a
                // disposed subject.
                reattemptSubscription?.Dispose();
                reattemptSubscription = null;

                observableStartupSearchActive.Dispose();

                // Uses the same toggle checks as Start, so each removal matches a watcher that
                // Start would have added.
                if (FeatureToggles.Current.ContentDirectoryInjectorEnabled)
                {
                    injectorAll.RemoveWatcher(contentDirectoryInjector);
                }

                if (FeatureToggles.Current.ProductInjectorEnabled)
                {
                    injectorAll.RemoveWatcher(productInjector);
                }

                injectorAll.Dispose();
            }
        }
    }
}
