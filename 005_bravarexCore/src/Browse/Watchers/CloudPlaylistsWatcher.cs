/*
 * Keeps a cloud playlist media endpoint in step with the account's bearer token. The constructor
 * registers a playlist checker with the playlist manager and subscribes to authentication status.
 * Each relevant token update schedules RefreshEndpoint on the watchable thread. RefreshEndpoint
 * disposes any current endpoint and builds a new MediaEndpointCloudPlaylist only when a changed,
 * non-empty token arrived. The new endpoint's added and removed callbacks forward to the caller's
 * actions, and the same access-token object is passed to each endpoint built. Dispose ends the
 * subscription, disposes the endpoint and unregisters the checker.
 */
using System;
using System.Reactive.Linq;

using MvvmCross;

using CyreTro.CloudPlaylist.MediaEndpoint;
using CyreTro.CloudPlaylist.Sessions;

using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.JalleNex.Authentication;

using bravarex.Core.Account;

using StreamingService;
using bravarex.Core.Browse.CloudPlaylist;
using CyreTro.MediaEndpoint.Support;

namespace bravarex.Core.Browse.Watchers
{
    public class CloudPlaylistsWatcher : IDisposable
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly IDisposable accessTokenSubscription;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly Action<IProxyMediaEndpoint> onEndpointAdded;
        private readonly Action<IProxyMediaEndpoint> onEndpointRemoved;

        private readonly IMediaEndpointPlaylistManager playlistManager;

        private readonly IMediaEndpointPlaylistsChecker playlistChecker;

        /// <summary>
        /// Read inside scheduled refreshes, so a refresh that runs after Dispose does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Created once and reused for the watcher's lifetime; the subscription overwrites its
        /// AccessToken on each status update.
        /// </summary>
        private CloudPlaylistAccessToken cloudPlaylistAccessToken;
        /// <summary>
        /// Null until a non-empty token has been handled, and null again after an empty token or
        /// disposal.
        /// </summary>
        private MediaEndpointCloudPlaylist? mediaEndpointCloudPlaylist;

        public CloudPlaylistsWatcher(
            ILog log,
            IWatchableThread thread,
            IHttpClientFactory httpClientFactory,
            IMediaEndpointPlaylistManager playlistManager,
            Action<IProxyMediaEndpoint> onEndpointAdded,
            Action<IProxyMediaEndpoint> onEndpointRemoved
            )
        {
            this.log = log;
            this.thread = thread;

            this.onEndpointAdded = onEndpointAdded;
            this.playlistManager = playlistManager;
            this.onEndpointRemoved = onEndpointRemoved;
            this.httpClientFactory = httpClientFactory;

            // Resolves the account manager each time a renewal is requested, instead of capturing
            // the instance resolved below.
            Action renewAccessToken = () =>
            {
                var accountManager = Mvx.IoCProvider.Resolve<IAccountManager>();
                accountManager.TryRenewToken();
            };
            cloudPlaylistAccessToken = new CloudPlaylistAccessToken(renewAccessToken);

            var tagManager = new TagManager();
            playlistChecker = new CloudPlaylistPlaylistChecker(tagManager);
            playlistManager.RegisterChecker(playlistChecker);

            var accountManager = Mvx.IoCProvider.Resolve<IAccountManager>();

            // Example: previous "a" to new "b" rebuilds the endpoint, while "a" to "a" does
            // nothing. Null or empty tears down any endpoint without building one, even when the
            // previous token was also empty. Null to "x" builds one.
            accessTokenSubscription = accountManager.JalleNexAuthentication.Status.ToObservable().Select(s => s.BearerToken).Subscribe(bearerToken =>
            {
                // The catch logs failures so that no exception escapes the subscriber callback.
                try
                {
                    var previousAccessToken = cloudPlaylistAccessToken.AccessToken;
                    cloudPlaylistAccessToken.AccessToken = bearerToken;
                    var isChanged = previousAccessToken != cloudPlaylistAccessToken.AccessToken;
                    var isNotEmpty = !string.IsNullOrEmpty(bearerToken);
                    if (isChanged || !isNotEmpty)
                    {
                        RefreshEndpoint(isNotEmpty && isChanged);
                    }
                }
                catch (Exception ex)
                {
                    this.log.With("CloudPlaylistWatcher", "AccessTokenSubscription").Write("Failed.", ex);
                }
            });
        }

        /// <summary>
        /// Returns null while no endpoint exists; after a refresh it may return a different
        /// instance.
        /// </summary>
        public MediaEndpointCloudPlaylist? GetMediaEndpoint()
        {
            return mediaEndpointCloudPlaylist;
        }

        private void RefreshEndpoint(bool shouldConstruct)
        {
            // Teardown and construction run in one scheduled action, so at most one endpoint is
            // held at a time.
            thread.Schedule(() =>
            {
                if (!disposed)
                {
                    if (mediaEndpointCloudPlaylist != null)
                    {
                        mediaEndpointCloudPlaylist.Dispose();
                        mediaEndpointCloudPlaylist = null;
                    }

                    if (shouldConstruct)
                    {
                        InitCloudPlaylist();
                    }
                }
            });
        }

        private void InitCloudPlaylist()
        {
            // This local shadows the field: the endpoint runs on the thread resolved here, not on
            // the one given to the constructor.
            var thread = Mvx.IoCProvider.Resolve<IWatchableThread>();

            var mediaEndpointCloudPlaylist = new MediaEndpointCloudPlaylist(
                thread,
                httpClientFactory,
                log,
                cloudPlaylistAccessToken,
                (endpoint) =>
                {
                    onEndpointAdded(endpoint);
                },
                (endpoint) =>
                {
                    onEndpointRemoved(endpoint);
                }
            );
            // The field is assigned only after construction returns.
            this.mediaEndpointCloudPlaylist = mediaEndpointCloudPlaylist;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls and calls with disposing false do nothing.
            if (disposing && !disposed)
            {
                // Disposing the subscription first stops new refreshes from being queued;
                // refreshes already queued are stopped by the disposed flag.
                accessTokenSubscription.Dispose();

                {
                    if (mediaEndpointCloudPlaylist != null)
                    {
                        mediaEndpointCloudPlaylist.Dispose();
                        mediaEndpointCloudPlaylist = null;
                    }
                }

                playlistManager.UnRegisterChecker(playlistChecker);
                disposed = true;
            }
        }

        #endregion
    }
}
