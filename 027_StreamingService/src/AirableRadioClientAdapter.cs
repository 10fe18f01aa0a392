/*
 * Wraps a per-account Airable radio client behind IAirableClient and rebuilds that inner client
 * whenever the device capability watcher reports a new support state or account id. Each combined
 * watcher value first publishes StreamerUnavailable and tears down the previous HTTP client, inner
 * client and state subscription. It then either publishes Uninitialized or builds a new client for
 * the account id. The inner client's distinct states are forwarded through a BehaviorSubject,
 * except LoggedOut. Browse, search and request calls go straight to the current inner client,
 * while login-related calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;
using System.Reactive.Linq;
using Airable;
using Airable.V1;

using meldaTo;
using StreamingService.Airable;

namespace StreamingService
{
    internal class AirableRadioClientAdapter : IAirableClient
    {
        /// <summary>
        /// Pairs one support state with one account id, so CombineLatest can hand both to the
        /// subscriber as a single value.
        /// </summary>
        private class DeviceState
        {
            public DeviceState(EDeviceSupportState deviceState, string accountId)
            {

                DeviceSupportState = deviceState;
                AccountId = accountId;
            }

            public string AccountId { get; }
            public EDeviceSupportState DeviceSupportState { get; }
        }

        /// <summary>
        /// Service id and endpoint passed unchanged to every inner client that ConstructNewClient
        /// builds.
        /// </summary>
        private const string kServiceId = "airable.radios";
        private const string kServiceEndpoint = "airable/radios";

        private readonly ILog log;
        private readonly IWatchableThread thread;

        private readonly IDisposable capabilityStateWatcher;

        /// <summary>
        /// Published state; as a BehaviorSubject it replays its latest value to each new
        /// subscriber, starting with StreamerUnavailable before any capability value has arrived.
        /// </summary>
        private readonly BehaviorSubject<EAirableServiceState> observableAirableStateWrapper;

        private readonly AirableApiFactory airableApiFactory;

        /// <summary>
        /// These three fields form the current client chain; all are null after ClearExistingClient
        /// until the next ConstructNewClient, and they stay null while Uninitialized is published.
        /// </summary>
        private AirableHttpClient airableApi;
        private IAirableClient clientInternal;
        private IDisposable clientStateWatcher;

        public AirableRadioClientAdapter(
            ILog log,
            IWatchableThread thread,
            AirableApiFactory airableApiFactory,
            IAirableRadioDeviceCapabilityWatcher deviceCapabilityWatcher)
        {
            this.log = log;
            this.thread = thread;
            this.airableApiFactory = airableApiFactory;

            observableAirableStateWrapper = new BehaviorSubject<EAirableServiceState>(EAirableServiceState.StreamerUnavailable);

            // CombineLatest emits only once both watcher streams have produced a value, and then
            // again on every change of either, so a new account id alone also rebuilds the client.
            capabilityStateWatcher = Observable.CombineLatest(deviceCapabilityWatcher.State, deviceCapabilityWatcher.AccountId, (state, accountId) => new DeviceState(state, accountId))
                .Subscribe(x =>
                {
                    // Subscribers see StreamerUnavailable for the whole time the old client is
                    // being torn down and replaced.
                    observableAirableStateWrapper.OnNext(EAirableServiceState.StreamerUnavailable);

                    var accountId = x.AccountId;
                    // A client is built only for an Available device with a non-empty id; for
                    // example, Available with an empty id ends in Uninitialized, and NotAssociated
                    // with an id does too.
                    var shouldUseDeviceId = x.DeviceSupportState == EDeviceSupportState.Available && string.IsNullOrEmpty(accountId) == false;

                    // The old chain is cleared even when the account id is unchanged, so two inner
                    // clients never exist at once.
                    ClearExistingClient();

                    if (shouldUseDeviceId == false)
                    {
                        observableAirableStateWrapper.OnNext(EAirableServiceState.Uninitialized);
                        return;
                    }

                    this.ConstructNewClient(accountId);
                });
        }

        private void ConstructNewClient(string deviceIdToUse)
        {
            // The HTTP client comes first because the inner client is built on it, and the state
            // subscription comes last so it observes the new client.
            airableApi = airableApiFactory(deviceIdToUse);
            clientInternal = AirableClientV1Factory.CreateClient(log, kServiceId, kServiceEndpoint, airableApi);
            clientStateWatcher = clientInternal.State.DistinctUntilChanged().Subscribe(MoveToState);
        }

        /// <summary>
        /// Tears down in reverse of construction order, so any state the inner client emits while
        /// disposing no longer reaches MoveToState. The null-conditional calls make this a no-op
        /// for fields that are already null.
        /// </summary>
        private void ClearExistingClient()
        {
            clientStateWatcher?.Dispose();
            clientStateWatcher = null;
            clientInternal?.Dispose();
            clientInternal = null;
            airableApi?.Dispose();
            airableApi = null;
        }

        private void MoveToState(EAirableServiceState newState)
        {
            // LoggedOut is dropped, and the wrapper keeps whatever value it last published.
            if (newState == EAirableServiceState.LoggedOut)
            {
                return;
            }

            observableAirableStateWrapper.OnNext(newState);
        }

        /// <summary>
        /// These return null while no inner client exists, for example after an Uninitialized
        /// state.
        /// </summary>
        public string DeviceId => clientInternal?.DeviceId;
        public string ServiceId => clientInternal?.ServiceId;
        public string ServiceEndpoint => clientInternal?.ServiceEndpoint;

        /// <summary>
        /// Always yields the same fixed name, whichever account the inner client uses.
        /// </summary>
        public IObservable<string> CurrentUsername => Observable.Return("Peldevio");
        public IObservable<EAirableServiceState> State => observableAirableStateWrapper;


        /// <summary>
        /// Every browse, search and request method asserts that an inner client exists and then
        /// delegates with the caller's token, so the assert fires if it is called while State is
        /// Uninitialized or during a rebuild.
        /// </summary>
        public Task<IReadOnlyList<IAirableObject>> GetRootBrowseTree(CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.GetRootBrowseTree(cancellationToken);
        }

        public Task<IAirableObject> GetObject(string objectUrl, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.GetObject(objectUrl, cancellationToken);
        }

        public Task<IAirableObject> SearchAlbums(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.SearchAlbums(query, cancellationToken);
        }

        public Task<IAirableObject> SearchArtists(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.SearchArtists(query, cancellationToken);
        }

        public Task<IAirableObject> SearchPlaylists(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.SearchPlaylists(query, cancellationToken);
        }

        public Task<IAirableObject> SearchTracks(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.SearchTracks(query, cancellationToken);
        }

        public Task<IAirableObject> SearchRadio(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.SearchRadio(query, cancellationToken);
        }

        public Task<IAirableObject> SearchPodcasts(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.SearchPodcasts(query, cancellationToken);
        }

        public Task<IAirableObject> SearchMixes(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.SearchMixes(query, cancellationToken);
        }

        public Task<bool> MakeFavouriteRequest(string favouriteUrl, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.MakeFavouriteRequest(favouriteUrl, cancellationToken);
        }

        public Task<IAirableObject> MakePlaylistRequest(string playlistUrl, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");
            return clientInternal.MakePlaylistRequest(playlistUrl, cancellationToken);
        }

        /// <summary>
        /// Login, logout, OAuth URL and redirect parsing all throw, so none of them may be reached
        /// for this service.
        /// </summary>
        public Task<bool> Login(string username, string password)
        {
            throw new NotSupportedException("AirableRadio does not support logging in.");
        }

        public Task Logout()
        {
            throw new NotSupportedException("AirableRadio does not support logging out.");
        }

        public Task Refresh()
        {
            // With no inner client this returns an already-faulted task instead of throwing
            // synchronously, so the error surfaces when the caller awaits.
            return clientInternal?.Refresh() ?? Task.FromException(new InvalidOperationException("Internal client was null"));
        }

        public Task<string> GetOAuthLoginUrl()
        {
            throw new NotSupportedException("AirableRadio does not support logging in.");
        }

        public bool TryParseRedirectUrl(Uri uri)
        {
            throw new NotSupportedException("AirableRadio does not support logging in.");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ends the capability subscription first so no rebuild can start mid-teardown, then
        /// disposes the client chain, and disposes the subject last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                capabilityStateWatcher.Dispose();
                ClearExistingClient();
                observableAirableStateWrapper.Dispose();
            }
        }
    }
}
