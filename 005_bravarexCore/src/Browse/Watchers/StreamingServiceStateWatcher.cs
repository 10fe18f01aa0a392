/*
 * Copies one streaming service's state into the app store. Four observables are combined, bursts
 * of changes are throttled, and each result is sent as a SetStreamingServiceStatus for serviceId.
 * Disposing the watcher stops the subscription and then dispatches a Disabled status with empty
 * username and message.
 */
using System;
using System.Reactive.Linq;

using bravarex.Core.Browse.Store;

using StreamingService;
using Core.Common.Support.Store;
using Redux;

namespace bravarex.Core.Browse.Watchers
{
    internal class StreamingServiceStateWatcher : AsyncDispatchWatcher, IDisposable
    {
        private readonly string serviceId;
        private readonly IDisposable watcher;
        public StreamingServiceStateWatcher(string serviceId, IStore<AppState> store, IObservable<StreamingServiceStateCollection> observableState, IObservable<EPreferredLoginMethod> observablePreferredLogin, IObservable<string> observableDefaultUsername, IObservable<string> observableCurrentUsername) : base(store)
        {
            this.serviceId = serviceId;
            // CombineLatest produces nothing until all four sources have emitted at least once.
            // After that it emits on every change, using the latest value from each source. The 50
            // ms throttle collapses a burst, for example state and username changing 10 ms apart,
            // into one dispatch that carries the final values.
            this.watcher = observableState
                .CombineLatest(observablePreferredLogin, observableDefaultUsername, observableCurrentUsername, (status, preferredLoginMethod, defaultUsername, currentUsername) => new
                {
                    Status = status,
                    PreferredLoginMethod = preferredLoginMethod,
                    DefaultUsername = defaultUsername,
                    CurrentUsername = currentUsername
                })
                .Throttle(TimeSpan.FromMilliseconds(50))
                .Subscribe(obj =>
                {
                    var statusString = GenerateStatusMessage(obj.Status.State, obj.Status.StatusMessage, obj.CurrentUsername);
                    // The username field is filled with DefaultUsername, while the status text may
                    // instead carry the current username (see GenerateStatusMessage).
                    Dispatch(new SetStreamingServiceStatus(this.serviceId, obj.Status.State, obj.DefaultUsername, statusString, obj.PreferredLoginMethod));
                });
        }

        /// <summary>
        /// When the state is Available the status text is the signed-in username. In every other
        /// state it is the message reported by the service.
        /// </summary>
        private string GenerateStatusMessage(EStreamingServiceState serviceState, string reportedStatus, string currentUsername)
        {
            if (serviceState == EStreamingServiceState.Available)
            {
                return currentUsername;
            }
            return reportedStatus;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscription is disposed first, which cancels any pending throttled
                // emission, so nothing can overwrite the Disabled status dispatched next.
                this.watcher.Dispose();
                this.DispatchWithoutCancellation(new SetStreamingServiceStatus(this.serviceId, EStreamingServiceState.Disabled, string.Empty, string.Empty, EPreferredLoginMethod.OAuth));
            }

            base.Dispose(disposing);
        }
    }
}
