/*
 * Wraps an HTTP client and a client context into one browsable, searchable media service
 * identified by a service id, and publishes its state and current username as observables.
 * Construction gives the instance to the context as ClientInstance and immediately starts a
 * Refresh. Refresh fetches the service endpoint and passes the completed task to the context's
 * OnTaskComplete. UpdateEndpoints replaces the endpoints, username and root browse tree together
 * under lockObj, and UpdateClientState pushes state changes; both are internal. Requests that are
 * not given a caller token use the instance's own CancellationTokenSource, which Dispose cancels.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint;
using CyreTro.Os.App;
using Environment = System.Environment;
using EMethod = CyreTro.MediaEndpoint.Support.EMethod;

namespace Airable
{
    internal class AirableClient : IAirableClient, IDisposable
    {
        private readonly ILog log;
        /// <summary>
        /// Guards the three endpoint properties, the username push and rootBrowseTree, so readers
        /// that take the lock see them replaced as one step.
        /// </summary>
        private readonly object lockObj;
        private readonly IAirableClientContext context;
        private readonly AirableHttpClient airableClient;
        /// <summary>
        /// Filled only by UpdateEndpoints and empty until it first runs.
        /// </summary>
        private readonly List<IAirableObject> rootBrowseTree;
        /// <summary>
        /// Owned here and cancelled on Dispose. It cancels Refresh, Logout and MakeRequest calls
        /// still in flight, but not GetObject or the search calls, which take the caller's token.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Both subjects start with a value (empty string and Refreshing), so every subscriber gets
        /// a current value at once.
        /// </summary>
        private readonly BehaviorSubject<string> observableCurrentUsername;
        private readonly BehaviorSubject<EAirableServiceState> observableState;

        /// <summary>
        /// Passes the service id as the endpoint too, so Refresh fetches the URL given as
        /// serviceId.
        /// </summary>
        public AirableClient(ILog log, string serviceId, AirableHttpClient airableClient, IAirableClientContext context)
            : this(log, serviceId, serviceId, airableClient, context)
        { }

        public AirableClient(
            ILog log,
            string serviceId,
            string serviceEndpoint,
            AirableHttpClient airableClient,
            IAirableClientContext context)
        {
            this.log = log;
            this.ServiceId = serviceId;
            this.ServiceEndpoint = serviceEndpoint;
            this.airableClient = airableClient;
            this.context = context;
            this.LoginEndpoint = null;
            this.LogoutEndpoint = null;
            this.SearchEndpoint = null;

            // The context receives this instance before the remaining fields below exist, so it
            // must not call back into the instance during this assignment.
            context.ClientInstance = this;

            this.lockObj = new object();
            this.rootBrowseTree = new List<IAirableObject>();
            this.cancellationTokenSource = new CancellationTokenSource();
            this.observableCurrentUsername = new BehaviorSubject<string>(string.Empty);
            this.observableState = new BehaviorSubject<EAirableServiceState>(EAirableServiceState.Refreshing);

            // Needs observableState and the token source created above. The returned task is not
            // awaited, so the constructor returns while the first fetch is still running.
            this.Refresh();
        }

        public string ServiceId { get; }
        public string ServiceEndpoint { get; }

        public string DeviceId => this.airableClient.DeviceId;

        public IObservable<string> CurrentUsername => observableCurrentUsername;

        public IObservable<EAirableServiceState> State => observableState;

        /// <summary>
        /// The actual endpoint (if any) which should be used to login.
        /// </summary>
        internal string LoginEndpoint { get; private set; }

        /// <summary>
        /// The actual endpoint (if any) which should be used to logout.
        /// </summary>
        internal string LogoutEndpoint { get; private set; }

        /// <summary>
        /// The actual endpoint (if any) which should be used to search.
        /// </summary>
        internal string SearchEndpoint { get; private set; }

        /// <summary>
        /// The latest value pushed to observableState; Logout reads it after the logout reply has
        /// been handled.
        /// </summary>
        internal EAirableServiceState CurrentState => observableState.Value;

        internal CancellationToken CancellationToken => this.cancellationTokenSource.Token;

        /// <summary>
        /// Returns an already completed task holding the same list instance that UpdateEndpoints
        /// clears and refills; the token is not used.
        /// </summary>
        public Task<IReadOnlyList<IAirableObject>> GetRootBrowseTree(CancellationToken cancellationToken)
        {
            lock (lockObj)
            {
                return Task.FromResult<IReadOnlyList<IAirableObject>>(this.rootBrowseTree);
            }
        }

        public Task<IAirableObject> GetObject(string itemUrl, CancellationToken cancellationToken)
        {
            return this.airableClient.Get(itemUrl, cancellationToken);
        }

        /// <summary>
        /// SearchEndpoint stays null until UpdateEndpoints sets it. The search methods differ only
        /// in the category passed to the context's query builder.
        /// </summary>
        public Task<IAirableObject> SearchAlbums(string query, CancellationToken cancellationToken)
        {
            string url = this.context.BuildSearchQuery(this.SearchEndpoint, query, EAirableSearchCategory.Album);
            return this.GetObject(url, cancellationToken);
        }

        public Task<IAirableObject> SearchArtists(string query, CancellationToken cancellationToken)
        {
            string url = this.context.BuildSearchQuery(this.SearchEndpoint, query, EAirableSearchCategory.Artist);
            return this.GetObject(url, cancellationToken);
        }

        public Task<IAirableObject> SearchPlaylists(string query, CancellationToken cancellationToken)
        {
            string url = this.context.BuildSearchQuery(this.SearchEndpoint, query, EAirableSearchCategory.Playlist);
            return this.GetObject(url, cancellationToken);
        }

        public Task<IAirableObject> SearchTracks(string query, CancellationToken cancellationToken)
        {
            string url = this.context.BuildSearchQuery(this.SearchEndpoint, query, EAirableSearchCategory.Track);
            return this.GetObject(url, cancellationToken);
        }

        public Task<IAirableObject> SearchRadio(string query, CancellationToken cancellationToken)
        {
            string url = this.context.BuildSearchQuery(this.SearchEndpoint, query, EAirableSearchCategory.Radio);
            return this.GetObject(url, cancellationToken);
        }

        public Task<IAirableObject> SearchPodcasts(string query, CancellationToken cancellationToken)
        {
            string url = this.context.BuildSearchQuery(this.SearchEndpoint, query, EAirableSearchCategory.Podcast);
            return this.GetObject(url, cancellationToken);
        }

        public Task<IAirableObject> SearchMixes(string query, CancellationToken cancellationToken)
        {
            string url = this.context.BuildSearchQuery(this.SearchEndpoint, query, EAirableSearchCategory.Mix);
            return this.GetObject(url, cancellationToken);
        }

        public Task<bool> MakeFavouriteRequest(string favouriteUrl, CancellationToken cancellationToken)
        {
            // The reply object is discarded and only whether the request succeeded is reported. A cancelled request
            // cancels the returned task instead of yielding a value.
            return this.airableClient.Get(favouriteUrl, cancellationToken)
                .ContinueWith(t => t.Exception == null, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IAirableObject> MakePlaylistRequest(string playlistUrl, CancellationToken cancellationToken)
        {
            return this.GetObject(playlistUrl, cancellationToken);
        }

        /// <summary>
        /// Resets the HTTP client's context first, then refreshes exactly as Refresh does.
        /// </summary>
        public Task FullRefresh()
        {
            this.airableClient.Reset();
            return this.Refresh();
        }

        /// <summary>
        /// Publishes Refreshing before the request, so observers see the transition even if the
        /// fetch fails. The continuation runs on the completing thread and is skipped once the
        /// token source is cancelled, which leaves the returned task cancelled.
        /// </summary>
        public Task Refresh()
        {
            this.observableState.OnNext(EAirableServiceState.Refreshing);
            return this.airableClient.Get(this.ServiceEndpoint, this.cancellationTokenSource.Token)
                .ContinueWith(this.context.OnTaskComplete, this.cancellationTokenSource.Token, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public Task<bool> Login(string username, string password)
        {
            return this.context.Login(username, password);
        }

        /// <summary>
        /// Expects UpdateEndpoints to have supplied a logout endpoint. The logout reply goes
        /// through the same OnTaskComplete handling as Refresh. The final task's result is whether
        /// the state then reads RequiredLogin, but the declared return type exposes it only as
        /// Task.
        /// </summary>
        public Task Logout()
        {
            Do.Assert(!string.IsNullOrEmpty(this.LogoutEndpoint), "No logout endpoint.");
            return this.airableClient.Get(this.LogoutEndpoint, this.CancellationToken)
                .ContinueWith(this.context.OnTaskComplete, this.CancellationToken, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default)
                .ContinueWith(
                    t => t.IsCompleted && this.CurrentState == EAirableServiceState.RequiredLogin,
                    TaskContinuationOptions.ExecuteSynchronously);
        }

        public Task<string> GetOAuthLoginUrl()
        {
            return this.context.GetOAuthLoginUrl();
        }

        public bool TryParseRedirectUrl(Uri uri)
        {
            return this.context.TryParseRedirectUrl(uri);
        }

        /// <summary>
        /// Sends a prebuilt request through AirableHttpClient with this instance's own token rather
        /// than a caller's.
        /// </summary>
        internal Task<IAirableObject> MakeRequest(HttpRequestMessage request)
        {
            return this.airableClient.MakeRequest(request, this.CancellationToken);
        }

        /// <summary>
        /// BehaviorSubject delivers the value to every State subscriber synchronously on the
        /// calling thread.
        /// </summary>
        internal void UpdateClientState(EAirableServiceState newState)
        {
            this.observableState.OnNext(newState);
        }

        internal void UpdateEndpoints(
            string loginEndpoint,
            string logoutEndpoint,
            string searchEndpoint,
            string currentUsername,
            IReadOnlyList<IAirableObject> rootBrowseTree)
        {
            // The username is pushed inside the lock, so its subscribers run while the lock is
            // held.
            lock (lockObj)
            {
                this.LoginEndpoint = loginEndpoint;
                this.LogoutEndpoint = logoutEndpoint;
                this.SearchEndpoint = searchEndpoint;
                this.observableCurrentUsername.OnNext(currentUsername);

                // Clear followed by AddRange keeps the same list object that GetRootBrowseTree has
                // already handed out.
                this.rootBrowseTree.Clear();
                this.rootBrowseTree.AddRange(rootBrowseTree);
            }
        }

        /// <summary>
        /// Scopes the shared log with the class name and the given tag, and passes the exception
        /// only when one is supplied.
        /// </summary>
        internal void Log(string tag, string message, Exception ex = null)
        {
            ILog log = this.log.With("AirableClient", tag);
            if (ex != null)
            {
                log.Write(message, ex);
            }
            else
            {
                log.Write(message);
            }
        }

        internal void OnNotificationRecieved(AirableNotification notification)
        {
            // A reference comparison, so the instance does not react to notifications it raised
            // itself.
            if (notification.Sender == this)
            {
                // Ignore.
                return;
            }

            // Only notifications keyed to this service id count. Of those, LoginRequired and
            // LogoutRequired start a Refresh whose task is not awaited, and other types are
            // ignored.
            if (notification.Key == this.ServiceId)
            {
                switch (notification.Type)
                {
                    case EAirableNotificationType.LoginRequired:
                    case EAirableNotificationType.LogoutRequired:
                    {
                        this.Refresh();
                        break;
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The subjects are disposed before the token is cancelled. The AirableHttpClient passed to
        /// the constructor is not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.observableState.Dispose();
                this.observableCurrentUsername.Dispose();
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
            }
        }
    }
}
