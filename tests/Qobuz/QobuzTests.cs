/*
 * Drives the Qobuz media endpoint through the same factory path the app uses, against a local
 * QobuzServer reached through LoopbackClients. A TestThread serves as the watchable thread. The
 * constructor signs in through Subscription and blocks until both the endpoint and a session
 * exist. Dispose tears them down on that thread before stopping it and the server. Tests read
 * results through SessionReads.Read: List, Browse and Match wrap it, Named picks one datum by
 * title, and Wait bounds every task. Subscription counts logins and gets each token from the
 * server, so expiry and re-login can be observed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Qobuz;
using CyreTro.Qobuz.MediaEndpoint;
using meldaTo;
using Servers;
using Tests.Clients;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Qobuz
{
    /// <summary>The Qobuz endpoint as the app creates it, signed in through the device's credentials, against the Qobuz stand-in.</summary>
    public class QobuzTests : IDisposable
    {
        /// <summary>
        /// The ten-second bound on every wait, so a stalled call fails instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);
        private readonly QobuzServer server = new QobuzServer();
        private readonly TestThread thread = new TestThread();
        private readonly TagManager tags = new TagManager();
        private readonly LoopbackClients clients;
        private readonly Subscription subscription;
        private readonly QobuzMediaEndpoint endpoint;
        private readonly IFetchByIdSupportingMediaEndpointSession session;

        public QobuzTests()
        {
            // The clients and Subscription are both built on the same server, so sign-in and
            // requests reach one service.
            clients = new LoopbackClients(server);
            subscription = new Subscription(thread, server);
            var options = new QobuzSessionOptions("app-1");
            var restApi = new RestApi(options.BaseUri, new Log(), "Qobuz", clients.CreateClient());
            var created = new TaskCompletionSource<IStreamingServiceMediaEndpoint>();
            // The localisation proxy returns each label's own name. Create reports success or
            // failure through the two completion callbacks.
            new QobuzMediaEndpointFactory(new QobuzCredentialsServiceAuthenticator(thread, restApi, subscription), tags, thread,
                locale => DispatchProxy.Create<ILocalisation, Names>(), new Log(), restApi, options).Create(CancellationToken.None, created.SetResult, created.SetException);
            // Blocks the constructor until the endpoint exists. The cast exposes the favourite and
            // playlist members the tests use.
            endpoint = (QobuzMediaEndpoint)Wait(created.Task);
            var opened = new TaskCompletionSource<IMediaEndpointSession>();
            endpoint.CreateSession("qobuz", opened.SetResult, new[] { "en" });
            // The cast to the fetch-by-id session type is what AnAlbumIsFetchedById needs.
            session = (IFetchByIdSupportingMediaEndpointSession)Wait(opened.Task);
        }

        [Fact]
        public void SignInChecksThePassword()
        {
            using (var verifier = new QobuzCredentialsVerifier(clients, "app-1", new Log()))
            {
                // The verifier is expected to accept the right password and reject a wrong one for
                // the same account.
                Assert.True(Wait(verifier.Verify("listener@example.org", "harbour-lights")));
                Assert.False(Wait(verifier.Verify("listener@example.org", "wrong")));
            }
        }

        [Fact]
        public void BrowsingAGenreReachesAnAlbumsPlayableTracks()
        {
            // Walks the path Genres, Jazz, NewReleases and then an album. Each Named call fails
            // unless exactly one datum has that title.
            var jazz = Named(List(tags.Browse.Genres), "Jazz");
            var newReleases = Named(Browse(jazz), "NewReleases");
            var album = Named(Browse(newReleases), "Night Shift");

            var tracks = Browse(album);

            Assert.Equal(new[] { "Night Shift", "Last Tram" }, tracks.Select(t => t[tags.Audio.Title].Value));
            Assert.Equal("qobuz://track?version=2&trackId=30004", tracks[0][tags.Audio.Uri].Value);
        }

        [Fact]
        public void AnAlbumIsFetchedById()
        {
            var album = Wait(session.FetchById(EFetchByIdType.EFetchByIdAlbum, "0880001"));

            Assert.Equal("Blue Hours", album[tags.Container.Title].Value);
            Assert.Equal("Hi-Res", album[tags.Audio.Weight].Value);
            // The album fetched by id must browse to its tracks just as one reached through lists
            // does.
            Assert.Equal(new[] { "Slow Dawn", "Blue Hours (Radio Edit)", "Coda" }, Browse(album).Select(t => t[tags.Audio.Title].Value));
        }

        [Fact]
        public void SearchFindsATrackThatOnlyPreviews()
        {
            // Assert.Single requires exactly one matching track. The Preview tag marks it as
            // preview-only.
            var track = Assert.Single(Match(tags.Audio.Track, "undertow"));

            Assert.Equal("Elsa Marrow", track[tags.Audio.Artist].Value);
            Assert.NotNull(track[tags.Audio.Preview]);
        }

        [Fact]
        public void TopHitsFindArtistsAlbumsAndTracksByName()
        {
            var hits = Match(tags.Audio.Top, "night");

            // Top hits mix kinds, so each hit is matched by title together with the type tag it
            // carries.
            Assert.Contains(hits, h => h[tags.Container.Title]?.Value == "Nightjar Quartet" && h.Type.Contains(tags.Audio.Artist));
            Assert.Contains(hits, h => h[tags.Container.Title]?.Value == "Night Shift" && h.Type.Contains(tags.Audio.Album));
            // The Night Shift track among the top hits must carry the same URI it has when
            // browsed.
            Assert.Equal("qobuz://track?version=2&trackId=30004", hits.Single(h => h[tags.Audio.Title]?.Value == "Night Shift")[tags.Audio.Uri].Value);
        }

        [Fact]
        public void TopHitsOfferATrackThatOnlyPreviews()
        {
            var track = Match(tags.Audio.Top, "undertow").Single(h => h[tags.Audio.Title]?.Value == "Undertow");

            Assert.NotNull(track[tags.Audio.Uri]);
            Assert.NotNull(track[tags.Audio.Preview]);
        }

        [Fact]
        public void FavouritingAnAlbumAddsItToTheFavouriteAlbums()
        {
            var album = Named(Match(tags.Audio.Album, "lanterns"), "Paper Lanterns");
            // Checked first, so the favourites listed later reflect the toggle and not a state
            // that was already there.
            Assert.False(endpoint.IsFavourited(album));

            var done = new TaskCompletionSource<bool>();
            endpoint.ToggleFavourited(album, true, () => done.SetResult(true));
            Wait(done.Task);

            var favourites = Named(Browse(Named(List(tags.Browse.UserContent), "Favourites")), "AlbumTab");
            // The album already favourited comes first, then the new one.
            Assert.Equal(new[] { "Blue Hours", "Paper Lanterns" }, Browse(favourites).Select(a => a[tags.Container.Title].Value));
        }

        [Fact]
        public void AddingATrackToTheUsersPlaylistAppendsIt()
        {
            var track = Named(Match(tags.Audio.Track, "kite"), "Kite Season");
            // The playlists offered for the track include the user's own My Mix Tape.
            var playlist = Named(Wait(endpoint.PlaylistManager.GetAvailablePlaylists(track, CancellationToken.None)), "My Mix Tape");

            Assert.True(Wait(endpoint.PlaylistManager.AddItemsToPlaylist(playlist, new[] { track })).Success);

            // User playlists are titled through the playlist title tag, so Named is told to match
            // that tag.
            var mine = Named(Browse(Named(List(tags.Browse.UserContent), "UserPlaylists")), "My Mix Tape", tags.Playlist.Title);
            // The track is appended after the existing Coda.
            Assert.Equal(new[] { "Coda", "Kite Season" }, Browse(mine).Select(t => t[tags.Audio.Title].Value));
        }

        /// <summary>Adding to a playlist deleted meanwhile (from another phone) fails with the service's error.</summary>
        [Fact]
        public void AddingToAPlaylistDeletedMeanwhileFailsWithTheServicesError()
        {
            var track = Named(Match(tags.Audio.Track, "kite"), "Kite Season");
            var playlist = Named(Wait(endpoint.PlaylistManager.GetAvailablePlaylists(track, CancellationToken.None)), "My Mix Tape");
            // The playlist is deleted before the add, so the add targets a playlist that no longer
            // exists.
            Assert.True(Wait(endpoint.PlaylistManager.DeletePlaylist(playlist)));

            var add = endpoint.PlaylistManager.AddItemsToPlaylist(playlist, new[] { track });

            // ThrowsAny accepts the AggregateException that Wait throws. IsFaulted then confirms
            // that the add failed rather than timed out.
            Assert.ThrowsAny<Exception>(() => add.Wait(kTimeout));
            Assert.True(add.IsFaulted);
        }

        /// <summary>A playlist made from a track is listed at once on the user's playlists, which the session shows.</summary>
        [Fact]
        public void APlaylistMadeFromATrackIsListedAtOnceOnTheUsersPlaylists()
        {
            var track = Named(Match(tags.Audio.Track, "kite"), "Kite Season");
            // Named throws unless Road Trip appears exactly once among the playlists read after it
            // was made.
            var shown = SessionReads.AfterMakingAPlaylist(thread, session, endpoint.PlaylistManager, tags, Named(List(tags.Browse.UserContent), "UserPlaylists"), track);
            Named(Wait(shown), "Road Trip", tags.Playlist.Title);
        }

        /// <summary>A refused token makes the session log in again through the device and repeat the request.</summary>
        [Fact]
        public void AnExpiredTokenIsRenewedAndTheRequestRepeated()
        {
            // The count is taken before the tokens are expired, so any increase comes from the
            // browse below.
            var logins = subscription.Logins;
            server.ExpireTokens();

            // This browse starts with a refused token. It must still return the one purchased
            // track.
            var purchased = Named(Browse(Named(List(tags.Browse.UserContent), "Purchased")), "TrackTab");

            Assert.Equal("Last Tram", Assert.Single(Browse(purchased))[tags.Audio.Title].Value);
            Assert.True(subscription.Logins > logins);
        }

        /// <summary>
        /// A refused token while the worker thread asks whether the session is signed in: the re-login, which the device's
        /// credentials do on that thread, still goes through and the request is repeated.
        /// </summary>
        [Fact]
        public void AReLoginGoesThroughWhileTheWorkerThreadAsksWhetherTheSessionIsSignedIn()
        {
            // A separate RestApi and QobuzSession are built by hand, so the device authenticator
            // can be wrapped in Asking.
            var restApi = new RestApi(new QobuzSessionOptions("app-1").BaseUri, new Log(), "Qobuz", clients.CreateClient());
            QobuzSession qobuz = null;
            var device = new QobuzCredentialsServiceAuthenticator(thread, restApi, subscription);
            // The lambda captures the variable, so ask reads the session once it has been
            // assigned. The token "refused" forces a login on the first request.
            qobuz = new QobuzSession(restApi, "app-1", new QobuzCredentials { IsAuthenticated = true, UserAuthToken = "refused" }, new Asking(thread, device, () => qobuz.IsAuthenticated));
            using (var cancel = new CancellationTokenSource())
            {
                // A request that needs a valid token. Its result is expected to list the first
                // favourite album id.
                var ids = qobuz.Execute<Newtonsoft.Json.Linq.JObject>(RestRequest.Get().WithUrl("favorite/getUserFavoriteIds"), cancel.Token);
                var done = ids.Wait(kTimeout);
                // A stuck login is cancelled, so that the worker thread is free again.
                cancel.Cancel();
                Assert.True(done, "timed out");
                Assert.Equal("0880001", (string)ids.Result.Data["albums"][0]);
            }
        }

        /// <summary>The service refuses an empty search; the session reports it through its Error action.</summary>
        [Fact]
        public void ARefusedSearchIsReportedAsAnError()
        {
            // Match waits on the read task, which the session's Error action faults. Wait then
            // rethrows that as an AggregateException.
            Assert.Throws<AggregateException>(() => Match(tags.Audio.Album, ""));
        }

        /// <summary>
        /// List, Browse and Match each pass the read callback as the request's completion, so the
        /// snapshot is read once the session has answered.
        /// </summary>
        private List<IMediaDatum> List(ITag tag) => Read(read => session.List(tag, read));

        private List<IMediaDatum> Browse(IMediaDatum datum) => Read(read => session.Browse(datum, read));

        private List<IMediaDatum> Match(ITag tag, string value) => Read(read => session.Match(tag, value, read));

        private List<IMediaDatum> Read(Action<Action> request) => Wait(SessionReads.Read(thread, session, request));

        private IMediaDatum Named(IEnumerable<IMediaDatum> data, string title, ITag tag = null)
        {
            // Matches on the given tag or the container title, falling back to the audio title
            // when the datum lacks that tag. Tracks therefore match by song title. Single fails on
            // no match or on several.
            return data.Single(d => (d[tag ?? tags.Container.Title] ?? d[tags.Audio.Title])?.Value == title);
        }

        private static T Wait<T>(Task<T> task)
        {
            // A timeout fails with "timed out" instead of hanging. Result rethrows a failure as an
            // AggregateException.
            Assert.True(task.Wait(kTimeout), "timed out");
            return task.Result;
        }

        public void Dispose()
        {
            // The session and endpoint are disposed on the worker thread before it stops, because
            // TestThread drops work that is still queued once it has been disposed.
            thread.Execute(() => { session.Dispose(); endpoint.Dispose(); });
            thread.Dispose();
            server.Dispose();
        }

        /// <summary>Localised labels: each label is its own name.</summary>
        public class Names : DispatchProxy
        {
            /// <summary>
            /// Strips the getter prefix, so the property Foo, read through get_Foo, yields "Foo".
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name.Substring("get_".Length);
        }

        /// <summary>The device's sign-in, with the worker thread asking whether the session is signed in as each login starts.</summary>
        private class Asking : IStreamingServiceAuthenticator<QobuzCredentials>
        {
            private readonly IWatchableThread thread;
            private readonly IStreamingServiceAuthenticator<QobuzCredentials> device;
            private readonly Func<bool> ask;

            public Asking(IWatchableThread thread, IStreamingServiceAuthenticator<QobuzCredentials> device, Func<bool> ask) { this.thread = thread; this.device = device; this.ask = ask; }

            public Task<QobuzCredentials> Login(CancellationToken cancellationToken)
            {
                // Queues the check on the worker thread just as the device login starts, so the
                // login has to proceed while that thread is busy with the check.
                thread.Schedule(() => ask());
                return device.Login(cancellationToken);
            }

            /// <summary>
            /// Logout goes straight to the device authenticator.
            /// </summary>
            public Task Logout(IStreamingServiceCredentials credentials, CancellationToken cancellationToken) => device.Logout(credentials, cancellationToken);
        }

        /// <summary>The device's Qobuz credentials: each login gives a fresh user auth token from the service.</summary>
        private class Subscription : ICredentialsServiceSubscription, IPasswordCredentials
        {
            private readonly QobuzServer server;

            /// <summary>
            /// Credentials is a watchable on the given thread, keyed qobuz.com and holding this
            /// object.
            /// </summary>
            public Subscription(IWatchableThread thread, QobuzServer server) { this.server = server; Credentials = new Watchable<ICredentials>(thread, "qobuz.com", this); }
            public int Logins { get; private set; }
            public ECredentialsType Type => ECredentialsType.Password;
            public IWatchable<ICredentials> Credentials { get; }
            public bool Active => true;
            public bool Enabled => true;
            public bool Available => true;
            public string Username => "listener@example.org";
            public string Data => "app-1";
            public string Status => string.Empty;
            public Task Set(string aUsername, string aPassword) => Task.CompletedTask;
            public Task Clear() => Task.CompletedTask;
            /// <summary>
            /// Each Login and ReLogin counts once and takes a fresh token from the server, so a
            /// later login sees a token issued after any expiry.
            /// </summary>
            public Task<string> Login() { Logins++; return Task.FromResult(server.IssueToken()); }
            public Task<string> ReLogin() => Login();
            public void Dispose() { }
        }
    }
}
