/*
 * Works out whether the current room's device can use Airable radio and which account id to use,
 * publishing both through BehaviorSubjects. It subscribes to an inner support watcher on the
 * watchable thread. Each support change cancels the previous token and drops any existing proxy,
 * then either republishes a non-Available state or starts one of two lookups. Devices with the
 * cloud attribute get a cloud proxy, whose account id and association status are watched together.
 * Devices with ConfigApp get a config proxy that is polled for a fallback key, and a device with
 * neither is reported as lacking firmware support.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;
using meldaTo;


namespace StreamingService
{
    internal class AirableRadioDeviceCapabilityWatcher : IAirableRadioDeviceCapabilityWatcher
    {
        /// <summary>
        /// Config key read by the polling path; a non-empty value becomes the published account id.
        /// </summary>
        internal const string kFallbackConfigAppKey = "airableRadioDeviceId";
        /// <summary>
        /// Default poll limit; at the default one-second interval, ten empty reads take roughly ten
        /// seconds before giving up.
        /// </summary>
        private const int kNumberOfPollAttempts = 10;

        private static readonly TimeSpan kDefaultPollInterval = TimeSpan.FromSeconds(1);

        private readonly TimeSpan pollInterval;
        private readonly int numberOfFallbackPollAttempts;

        private readonly ILog log;
        private readonly IWatchableThread thread;

        private readonly BehaviorSubject<string> observableAccountId;
        private readonly BehaviorSubject<EDeviceSupportState> observableState;

        /// <summary>
        /// Reset on every support change, so proxy callbacks and polls started for an earlier room
        /// see cancellation and stop publishing.
        /// </summary>
        private readonly ResetableCancellationTokenSource cancellationTokenSource;

        private readonly StreamingService.Airable.AirableDeviceCapabilityWatcher airableRadioSupportWatcher;

        /// <summary>
        /// Proxies and their subscriptions for the two lookup paths; DisposeExistingProxy clears
        /// all four before each new lookup.
        /// </summary>
        private IDisposable associationStateWatcher;
        private IProxyCloud proxyCloud;

        private IDisposable configAppKeyPoller;
        private IProxyConfigApp proxyConfigApp;

        private IDisposable airableSupportWatcherSubscription;

        public AirableRadioDeviceCapabilityWatcher(
            ILog log,
            IWatchableThread thread,
            IObservable<IStandardRoom> observableRoom,
            SourceSelectionPolicyDelegate sourceSelectionPolicy,
            string airableServiceId,
            int numberofFallbackPollAttempts = kNumberOfPollAttempts,
            TimeSpan? pollInterval = null) 
        {
            this.log = log;
            this.thread = thread;

            this.pollInterval = pollInterval ?? kDefaultPollInterval;
            numberOfFallbackPollAttempts = numberofFallbackPollAttempts;

            cancellationTokenSource = new ResetableCancellationTokenSource();

            airableRadioSupportWatcher = new StreamingService.Airable.AirableDeviceCapabilityWatcher(
                log,
                observableRoom,
                sourceSelectionPolicy,
                airableServiceId);

            // Initial values of an empty id and NoRoom hold until the support watcher first
            // reports.
            observableAccountId = new BehaviorSubject<string>(string.Empty);
            observableState = new BehaviorSubject<EDeviceSupportState>(EDeviceSupportState.NoRoom);

            // The subscription is set up on the watchable thread, which is where
            // DisposeExistingProxy asserts it runs.
            thread.Schedule(() =>
            {
                airableSupportWatcherSubscription = airableRadioSupportWatcher.State.Subscribe(this.OnAirableSupportStateChanged);
            });
        }

        public IObservable<string> AccountId => observableAccountId;

        public IObservable<EDeviceSupportState> State => observableState;

        public ITopologyGroup CurrentDevice => airableRadioSupportWatcher.CurrentDevice;

        private void OnAirableSupportStateChanged(EDeviceSupportState state)
        {
            try
            {
                // Resetting cancels the token held by any earlier lookup before this lookup takes
                // a fresh token.
                cancellationTokenSource.Reset();
                var token = cancellationTokenSource.Token;

                // Dropped before any branch, so a non-Available state leaves no proxy from the
                // previous room alive.
                DisposeExistingProxy();

                // Lots of state can cause these. If we're not available then don't try and figure out a device Id.
                if (state != EDeviceSupportState.Available)
                {
                    observableState.OnNext(state);
                    observableAccountId.OnNext(string.Empty);
                    return;
                }

                // The cloud attribute is checked first, so a device that has both attributes takes
                // the cloud path.
                var room = airableRadioSupportWatcher.CurrentDevice;
                if (room.Attributes.Contains("peldevio.co.uk:Cloud"))
                {
                    StartWatchingCloudService(currentRoom: room, token: token);
                    return;
                }
                else if (room.Attributes.Contains("ConfigApp"))
                {
                    TryGetDeviceIdFromConfigApp(currentRoom: room, token: token);
                    return;
                }
                else
                {
                    // There is no ConfigApp / Streamer on it. We can't do any of the one-time setup that is required to
                    // get the device Id.

                    observableState.OnNext(EDeviceSupportState.NoFirmwareSupport);
                    observableAccountId.OnNext(string.Empty);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, and the published state and id keep their previous
                // values.
                log.With("AirableRadioDeviceCapabilityWatcher", nameof(OnAirableSupportStateChanged)).Write("Failed to calculate changes", e);
            }
        }

        private void DisposeExistingProxy()
        {
            // The proxy fields are written here and in callbacks scheduled on the watchable
            // thread, so this asserts the caller is on that thread too.
            thread.Assert();

            associationStateWatcher?.Dispose();
            associationStateWatcher = null;

            proxyCloud?.Dispose();
            proxyCloud = null;

            configAppKeyPoller?.Dispose();
            configAppKeyPoller = null;

            proxyConfigApp?.Dispose();
            proxyConfigApp = null;
        }

        private void StartWatchingCloudService(ITopologyGroup currentRoom, CancellationToken token)
        {
            // The token is rechecked after scheduling because the room may change between
            // scheduling and running; the ConfigApp path does the same.
            thread.Schedule(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // The proxy arrives in a callback, whose asserts require that no proxy is stored
                // yet and that the token was not cancelled before it arrived.
                currentRoom.Device.Create<IProxyCloud>(p =>
                {
                    Do.Assert(proxyCloud == null, "Proxy not null in callback");
                    Do.Assert(!token.IsCancellationRequested, "Cancelled in callback");

                    proxyCloud = p;

                    StartWatchingAssociationState(token);

                }, token);
            });
        }

        private void TryGetDeviceIdFromConfigApp(ITopologyGroup currentRoom, CancellationToken token)
        {
            thread.Schedule(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                //create ConfigApp proxy and attach to this device
                currentRoom.Device.Create<IProxyConfigApp>(p =>
                {
                    Do.Assert(proxyConfigApp == null, "Proxy not null in callback");
                    Do.Assert(!token.IsCancellationRequested, "Cancelled in callback");

                    proxyConfigApp = p;

                    PollForDeviceIdToBePresent(token);

                }, token);
            });
        }

        /// <summary>
        /// Called from the proxy callback; if the token was cancelled in the meantime, the new
        /// proxy is disposed here instead of being kept.
        /// </summary>
        private void StartWatchingAssociationState(CancellationToken token)
        {
            // this can occur if the room changes while we are getting the proxy
            if (token.IsCancellationRequested)
            {
                proxyCloud?.Dispose();
                proxyCloud = null;
                return;
            }

            var accountIdObservable = proxyCloud.AccountId.ToObservable();
            var observableStatus = proxyCloud.AssociationStatus.ToObservable();
            // Publishes only once both account id and association status have a value, and again
            // on each change of either.
            associationStateWatcher = Observable.CombineLatest(accountIdObservable, observableStatus, (id, state) => new { id, state })
                .Subscribe(x =>
                {
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // Not associated gives NotAssociated, associated without an id gives
                        // NoFirmwareSupport, and associated with an id gives Available plus that
                        // id. For example, status Associated with an empty id yields
                        // NoFirmwareSupport.
                        var isAssociated = x.state == "Associated";
                        var hasAccountId = !string.IsNullOrEmpty(x.id);

                        if (!isAssociated)
                        {
                            observableState.OnNext(EDeviceSupportState.NotAssociated);
                            observableAccountId.OnNext(string.Empty);
                            return;
                        }

                        if (!hasAccountId)
                        {
                            // We're associated but there is no account on the device.
                            observableState.OnNext(EDeviceSupportState.NoFirmwareSupport);
                            observableAccountId.OnNext(string.Empty);
                            return;
                        }

                        // happy path, account id is valid
                        observableState.OnNext(EDeviceSupportState.Available);
                        observableAccountId.OnNext(x.id);
                    }
                    catch (Exception e)
                    {
                        log.With("AirableRadioDeviceCapabilityWatcher", "AssociationStateChanged").Write("Failed to react to state changes.", e);
                    }
                });
        }

        private void PollForDeviceIdToBePresent(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // The poll runs as a separate long-running task, so the subjects may be updated from a
            // thread other than the watchable one.
            var task = new Task(async () =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var attempt = 0;
                var cancelled = false;
                // Each attempt reads the key once. A missing key ends with NoFirmwareSupport, a
                // non-empty value ends with Available, and an empty value waits pollInterval and
                // retries.
                while (attempt < numberOfFallbackPollAttempts)
                {
                    try
                    {
                        (bool exists, string value) = await proxyConfigApp.TryGetValue(kFallbackConfigAppKey);
                        // Checked after the await because the room may have changed while the read
                        // was in flight.
                        if (token.IsCancellationRequested)
                        {
                            cancelled = true;
                            break;
                        }
                        if (exists == false)
                        {
                            // We've established the device doesn't support this protocol for pre-peldevio-cap
                            // firmware.
                            log.With("AirableRadioDeviceCapabilityWatcher", nameof(PollForDeviceIdToBePresent))
                               .Write("Room doesn't have fallback key present. No firmware support for AirableRadio.");
                            observableState.OnNext(EDeviceSupportState.NoFirmwareSupport);
                            observableAccountId.OnNext(string.Empty);
                            return;
                        }

                        if (string.IsNullOrEmpty(value) == false)
                        {
                            observableState.OnNext(EDeviceSupportState.Available);
                            observableAccountId.OnNext(value);
                            return;
                        }

                        // Passing the token lets a room change end the wait early through
                        // TaskCanceledException.
                        await Task.Delay(this.pollInterval, token);
                    }
                    catch (TaskCanceledException)
                    {
                        cancelled = true;
                        break;
                    }
                    catch (Exception e)
                    {
                        // Any other error stops polling and falls through to the NotAssociated
                        // result below, unless the token is already cancelled.
                        log.With("AirableRadioDeviceCapabilityWatcher", nameof(PollForDeviceIdToBePresent))
                           .Write("Failed to poll for value.", e);
                        break;
                    }
                    attempt++;
                }

                // A cancelled poll leaves publishing to the newer lookup; only exhausting the
                // attempts publishes NotAssociated, for example after ten empty reads at the
                // defaults.
                if (cancelled == true || token.IsCancellationRequested)
                {
                    return;
                }

                this.observableState.OnNext(EDeviceSupportState.NotAssociated);
                this.observableAccountId.OnNext(string.Empty);
            }, TaskCreationOptions.LongRunning);
            task.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                cancellationTokenSource.Dispose();

                // The subscription to the inner watcher ends before the watcher itself is
                // disposed, so no further support change is handled during teardown.
                airableSupportWatcherSubscription?.Dispose();
                airableRadioSupportWatcher.Dispose();

                // Proxy teardown is run through the watchable thread because DisposeExistingProxy
                // asserts that it runs there.
                thread.Execute(() =>
                {
                    DisposeExistingProxy();
                });

                // The subjects are disposed last, after every path that publishes to them has been
                // torn down.
                this.observableState.Dispose();
                this.observableAccountId.Dispose();
            }
        }

    }
}
