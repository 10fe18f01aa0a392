/*
 * Turns a room's pins properties into a stream of PinsState values. A watcher on Active creates a
 * watcher on Enabled. Once enabled, the supported modes are recorded and the subscribed udn, pin
 * status and account pin status feeds are subscribed, with each handler publishing a new state
 * derived from the current one. Going inactive or disabled resets the token source, drops the feed
 * subscriptions and publishes WaitingForRoom or NotSupported. Pin lists are read asynchronously
 * under a token that each new pin status resets, so a read started for older status publishes
 * nothing.
 */
using bravarex.Core.Pins.Store;
using CyreTro.Os.App;
using Redux;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace bravarex.Core.Pins
{
    internal class PinsWatcher : IDisposable
    {
        private const int kInitialPropertyWatcherCapacity = 3;

        private readonly IWatchableThread thread;
        private readonly IDisposable activeWatcher;
        private readonly IStandardRoomWatcherPins roomPins;
        private readonly CompositeDisposable propertyWatchers;

        /// <summary>
        /// Holds the latest state, starting at WaitingForRoom. Each handler builds on Value, and
        /// new subscribers to State receive the current value at once.
        /// </summary>
        private readonly BehaviorSubject<PinsState> observableState;

        private readonly ResetableCancellationTokenSource tokenSource;

        private IDisposable? enabledWatcher;

        public PinsWatcher(IStandardRoomWatcherPins roomPins, IWatchableThread thread)
        {
            this.thread = thread;
            this.thread.Assert();

            this.roomPins = roomPins;

            this.tokenSource = new ResetableCancellationTokenSource();

            this.observableState = new BehaviorSubject<PinsState>(PinsState.WaitingForRoom());

            // The capacity matches the three subscriptions added in OnEnabledChanged. Clear
            // disposes them but keeps the container usable for the next enable.
            this.propertyWatchers = new CompositeDisposable(capacity: kInitialPropertyWatcherCapacity);

            this.activeWatcher = this.roomPins.Active.CreateWatcher(OnActiveChanged);
        }
        public IObservable<PinsState> State => this.observableState;

        private void OnActiveChanged(bool isActive)
        {
            if (isActive)
            {
                this.enabledWatcher = this.roomPins.Enabled.CreateWatcher(OnEnabledChanged);
            }
            else
            {
                // Reset comes first so that a pin read still in flight sees its token cancelled
                // before the watchers are torn down.
                this.tokenSource.Reset();
                this.enabledWatcher?.Dispose();
                this.enabledWatcher = null;
                this.propertyWatchers.Clear();
                this.observableState.OnNext(PinsState.WaitingForRoom());
            }
        }

        private void OnEnabledChanged(bool isEnabled)
        {
            if (isEnabled)
            {
                var modes = this.roomPins.SupportedModes;
                // The supported modes are read once per enable and merged into the current state
                // before the feeds start.
                var newState = this.observableState.Value.SetSupportedModes(modes);
                this.observableState.OnNext(newState);

                this.propertyWatchers.Add(this.roomPins.SubscribedUdn.CreateWatcher(OnSubscribedUdnChanged));
                this.propertyWatchers.Add(this.roomPins.PinStatus.Subscribe(OnPinStatusChanged));
                this.propertyWatchers.Add(this.roomPins.AccountPinsStatus.Subscribe(OnAccountPinStatusChanged));
            }
            else
            {
                this.tokenSource.Reset();
                this.propertyWatchers.Clear();
                this.observableState.OnNext(PinsState.NotSupported());
            }
        }

        private void OnPinStatusChanged(PinStatus pinStatus)
        {
            // Resetting first means only the read started below can publish.
            this.tokenSource.Reset();

            // With no pins, the state becomes Empty with zero counts and an empty list, and no
            // read is started.
            if (pinStatus.ThePins.Total == 0)
            {
                PinsState newState = this.observableState.Value.UpdateWithPinStatus(
                    pinStatus,
                    0,
                    0,
                    Array.Empty<IMediaPreset>(),
                    EPinsStatus.Empty
                );

                this.observableState.OnNext(newState);

                return;
            }

            var devicePinMax = pinStatus.DevicePinMax;
            var accountPinMax = pinStatus.AccountPinMax;

            var total = pinStatus.ThePins.Total;

            var token = this.tokenSource.Token;

            pinStatus.ThePins.Read(0, total, token, pinsFragment =>
            {
                if (!token.IsCancellationRequested)
                {
                    uint devicePinCurrent = 0;
                    uint accountPinCurrent = 0;

                    var index = 0;
                    foreach (var pin in pinsFragment.Data)
                    {
                        if (pin != null)
                        {
                            // Slots are bucketed by position, not by count. With devicePinMax 3
                            // and slots [pin, null, pin, pin, null], indexes 0 and 2 give two
                            // device pins and index 3 gives one account pin.
                            if (index < devicePinMax)
                            {
                                devicePinCurrent++;
                            }
                            else
                            {
                                accountPinCurrent++;
                            }
                        }

                        index++;
                    }

                    var pinsStatus = devicePinCurrent + accountPinCurrent > 0
                        ? EPinsStatus.HasPins
                        : EPinsStatus.Empty;

                    PinsState newState = this.observableState.Value.UpdateWithPinStatus(
                        pinStatus,
                        devicePinCurrent,
                        accountPinCurrent,
                        pinsFragment.Data.ToList(),
                        pinsStatus
                    );

                    this.observableState.OnNext(newState);
                }
            });
        }

        private void OnAccountPinStatusChanged(AccountPinStatus accountPinStatus)
        {
            var newState = this.observableState.Value.UpdateWithAccountStatus(accountPinStatus);
            this.observableState.OnNext(newState);
        }

        private void OnSubscribedUdnChanged(string subscribedUdn)
        {
            var newState = this.observableState.Value.SetSubscribedUdn(subscribedUdn);
            this.observableState.OnNext(newState);
        }

        public void Dispose()
        {
            // The token is reset before teardown so pending reads stop publishing. Watcher
            // disposal then runs through thread.Execute, and the token source and subject are
            // disposed afterwards.
            this.tokenSource.Reset();
            this.thread.Execute(() =>
            {
                this.activeWatcher.Dispose();
                this.enabledWatcher?.Dispose();
                this.enabledWatcher = null;
                this.propertyWatchers.Clear();
                this.propertyWatchers.Dispose();
            });
            this.tokenSource.Dispose();
            this.observableState.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
