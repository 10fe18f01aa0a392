/*
 * Exercises the Tidal media endpoint end to end against a TidalServer. The constructor signs in
 * through the device flow, hands the token to a Subscription, builds the endpoint through
 * TidalMediaEndpointFactory and opens a session, waiting on each step with a ten second limit.
 * Tests read the catalogue through List, Browse and Match, which route session calls through
 * SessionReads on the shared TestThread, and pick items by title with Named. Dispose tears down
 * the session and endpoint on that thread before stopping the thread and the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Tidal;
using CyreTro.Tidal.MediaEndpoint;
using meldaTo;
using Servers;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Tidal
{
    /// <summary>The Tidal endpoint as the app creates it, signed in through the device flow, against the Tidal stand-in.</summary>
    public class TidalTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every blocking wait in these tests, so a task that never finishes fails
        /// its test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);
        private readonly TidalServer server = new TidalServer();
        private readonly TestThread thread = new TestThread();
        private readonly TagManager tags = new TagManager();
        private readonly TidalOAuthHandler handler;
        private readonly Subscription subscription;
        private readonly TidalMediaEndpoint endpoint;
        private readonly IMediaEndpointSession session;

        public TidalTests()
        {
            var api = server.BaseUri + "v1/";
            // The handler and the endpoint's session options both use the v1 path under the
            // server's base address, so sign-in, token refresh and catalogue calls all reach the
            // same server.
            handler = new TidalOAuthHandler(new RestApi(api, new Log(), "TIDAL", new HttpClient()), new TidalOAuthHandler.Options("client", "", "r_usr+w_usr", "https://signin.example/signin-oidc"));
            // SignIn must run after the handler is assigned because it uses it, and the token it
            // returns seeds the subscription before the authenticator is built on top of it.
            subscription = new Subscription(handler, SignIn());
            var options = new TidalSessionOptions(ETidalApi.V1, Guid.NewGuid().ToString(), "token-1", false) { BaseUri = api };
            var restApi = new RestApi(options.BaseUri, new Log(), "TIDAL", new HttpClient());
            var created = new TaskCompletionSource<IStreamingServiceMediaEndpoint>();
            // The factory reports its outcome through callbacks; feeding them into a
            // TaskCompletionSource lets Wait bound it, and a failure resurfaces when the result is
            // read.
            new TidalMediaEndpointFactory(new TidalOAuthAuthenticator(restApi, subscription), tags, thread, locale => DispatchProxy.Create<ILocalisation, Names>(), new Log(), restApi, options)
                .Create(CancellationToken.None, created.SetResult, created.SetException);
            endpoint = (TidalMediaEndpoint)Wait(created.Task);
            var opened = new TaskCompletionSource<IMediaEndpointSession>();
            endpoint.CreateSession("tidal", opened.SetResult, new[] { "en" });
            session = Wait(opened.Task);
        }

        /// <summary>
        /// Starts the device flow, approves its user code on the server, and only then polls the
        /// device code, so polling can end with a token.
        /// </summary>
        private OAuthToken SignIn()
        {
            var flow = Wait(handler.BeginLimitedInputFlow(CancellationToken.None));
            server.SignIn(flow.UserAuthCode);
            return Wait(new LifPoller(handler, 10).Poll(flow.DeviceCode));
        }

        [Fact]
        public void DeviceSignInWaitsForTheUserAndNamesTheAccount()
        {
            var flow = Wait(handler.BeginLimitedInputFlow(CancellationToken.None));
            Assert.Equal("https://link.tidal.example/" + flow.UserAuthCode, flow.VerificationUrl);
            // Before the user signs in, polling the device code must answer PollAgain rather than
            // fail; after server.SignIn the same device code completes with a token.
            Assert.Equal(OAuth.EPollingInstruction.PollAgain, Wait(handler.PollForToken(flow.DeviceCode, CancellationToken.None)).Item1);

            server.SignIn(flow.UserAuthCode);
            var (instruction, token) = Wait(handler.PollForToken(flow.DeviceCode, CancellationToken.None));

            Assert.Equal(OAuth.EPollingInstruction.Complete, instruction);
            Assert.Equal("listener@example.org", Wait(handler.GetUsernameForToken(token.AccessToken, CancellationToken.None)));
        }

        [Fact]
        public void BrowsingAGenreReachesAnAlbumsPlayableTracks()
        {
            // Each step picks one entry by title from the previous listing. AlbumTab is a label
            // produced by the Names proxy, which returns the label's own name.
            var indie = Named(List(tags.Browse.Genres), "Indie");
            var albums = Named(Browse(indie), "AlbumTab");
            var album = Named(Browse(albums), "Low Tide");

            var tracks = Browse(album);

            Assert.Equal(new[] { "Salt on the Window", "Harbour Lights", "Slipway" }, tracks.Select(t => t[tags.Audio.Title].Value));
            // The token in the URI is the one given in the session options, not the signed-in
            // access token.
            Assert.Equal("tidal://track?version=2&trackId=301&token=token-1", tracks[0][tags.Audio.Uri].Value);
            Assert.Equal("LOSSLESS", tracks[0][tags.Audio.Weight].Value);
        }

        [Fact]
        public void ATrackThatIsNotReadyHasNoStream()
        {
            // A track that is not ready yet is listed, but it has no Uri tag at all, and its
            // availability text carries both the date wording and the marker.
            var track = Assert.Single(Match(tags.Audio.Track, "not yet"));

            Assert.Null(track[tags.Audio.Uri]);
            Assert.StartsWith("Available from", track[tags.Audio.Availability].Value);
            Assert.EndsWith("[Not Ready]", track[tags.Audio.Availability].Value);
        }

        [Fact]
        public void TopHitsFindATrackByName()
        {
            var hits = Match(tags.Audio.Top, "breakwater");

            var track = hits.Single(h => h[tags.Audio.Title]?.Value == "Breakwater");
            Assert.Equal("tidal://track?version=2&trackId=304&token=token-1", track[tags.Audio.Uri].Value);
            Assert.Contains(hits, h => h[tags.Container.Title]?.Value == "Breakwater EP");
        }

        [Fact]
        public void AnArtistsEPsListOnlyItsEPs()
        {
            var artist = Named(Match(tags.Audio.Artist, "harbour"), "The Harbour Lights");
            var eps = Named(Browse(artist), "EPsAndSingles");

            Assert.Equal("Breakwater EP", Assert.Single(Browse(eps))[tags.Container.Title].Value);
        }

        [Fact]
        public void FavouritingATrackAddsItToTheFavouriteTracks()
        {
            var track = Named(Match(tags.Audio.Track, "slipway"), "Slipway");
            // Checks the starting state so the later assertion shows that the toggle added the
            // track.
            Assert.True(endpoint.CanFavourite(track));
            Assert.False(endpoint.IsFavourited(track));

            var done = new TaskCompletionSource<bool>();
            endpoint.ToggleFavourited(track, true, () => done.SetResult(true));
            Wait(done.Task);

            // The favourite tracks page has one section, which holds the tracks.
            var favourites = Browse(Assert.Single(Browse(Named(List(tags.Browse.Favourites), "FavouriteTracks"))));
            Assert.Contains("Slipway", favourites.Select(t => t[tags.Audio.Title].Value));
        }

        [Fact]
        public void AddingATrackToTheUsersPlaylistAppendsIt()
        {
            var track = Named(Match(tags.Audio.Track, "starboard"), "Starboard");
            var playlist = Named(Wait(endpoint.PlaylistManager.GetAvailablePlaylists(track, CancellationToken.None)), "My Mix Tape", tags.Container.Title);

            // The user's playlist already holds Harbour Lights, so the expected order below shows
            // that Starboard was appended after it.
            Assert.True(Wait(endpoint.PlaylistManager.AddItemsToPlaylist(playlist, new[] { track })).Success);

            var mine = Named(Browse(Named(List(tags.Browse.UserContent), "UserPlaylists")), "My Mix Tape", tags.Playlist.Title);
            Assert.Equal(new[] { "Harbour Lights", "Starboard" }, Browse(mine).Select(t => t[tags.Audio.Title].Value));
        }

        /// <summary>The user's playlists, and an add to one, with the service out of reach, fail with the error rather than as if cancelled.</summary>
        [Fact]
        public void TheUsersPlaylistsFailWithTheErrorWhenTheServiceIsOutOfReach()
        {
            var track = Named(Match(tags.Audio.Track, "starboard"), "Starboard");
            var playlist = Named(Wait(endpoint.PlaylistManager.GetAvailablePlaylists(track, CancellationToken.None)), "My Mix Tape", tags.Container.Title);
            // The server is stopped only after a playlist has been picked, so the following calls
            // can only fail on the network.
            server.Dispose();

            var playlists = endpoint.PlaylistManager.GetAvailablePlaylists(null, CancellationToken.None);
            var add = endpoint.PlaylistManager.AddItemsToPlaylist(playlist, new[] { track });

            // Wait(kTimeout) throws only if the task ended faulted or cancelled within the limit;
            // the IsFaulted check then rules out cancellation.
            Assert.ThrowsAny<Exception>(() => playlists.Wait(kTimeout));
            Assert.True(playlists.IsFaulted);
            Assert.ThrowsAny<Exception>(() => add.Wait(kTimeout));
            Assert.True(add.IsFaulted);
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndTheRequestRepeated()
        {
            // The next request meets a rejected token, so the endpoint must ask the subscription
            // for a forced refresh and repeat the request; one refresh is expected.
            server.ExpireAccessTokens();

            Assert.Single(Match(tags.Audio.Track, "slipway"));
            Assert.Equal(1, subscription.Refreshes);
        }

        /// <summary>The service refuses an empty term; the session reports the failed search through its Error action.</summary>
        [Fact]
        public void AnEmptySearchTermIsReportedAsAnError()
        {
            // Match goes through Wait, and Task.Result rethrows a faulted task's error wrapped in
            // an AggregateException.
            Assert.Throws<AggregateException>(() => Match(tags.Audio.Track, ""));
        }

        /// <summary>A playlist made from a track is listed at once on the user's playlists, which the session shows.</summary>
        [Fact]
        public void APlaylistMadeFromATrackIsListedAtOnceOnTheUsersPlaylists()
        {
            var track = Named(Match(tags.Audio.Track, "starboard"), "Starboard");
            var shown = SessionReads.AfterMakingAPlaylist(thread, session, endpoint.PlaylistManager, tags, Named(List(tags.Browse.UserContent), "UserPlaylists"), track);
            Named(Wait(shown), "Road Trip", tags.Playlist.Title);
        }

        /// <summary>
        /// List, Browse and Match differ only in the session call. Read hands that call a
        /// completion action and waits for the data that SessionReads gathers.
        /// </summary>
        private List<IMediaDatum> List(ITag tag) => Read(read => session.List(tag, read));

        private List<IMediaDatum> Browse(IMediaDatum datum) => Read(read => session.Browse(datum, read));

        private List<IMediaDatum> Match(ITag tag, string value) => Read(read => session.Match(tag, value, read));

        private List<IMediaDatum> Read(Action<Action> request) => Wait(SessionReads.Read(thread, session, request));

        private IMediaDatum Named(IEnumerable<IMediaDatum> data, string title, ITag tag = null)
        {
            // Compares the given tag, or the container title by default, and falls back to the
            // audio title when the item lacks that tag. Single throws unless exactly one item
            // matches.
            return data.Single(d => (d[tag ?? tags.Container.Title] ?? d[tags.Audio.Title])?.Value == title);
        }

        private static T Wait<T>(Task<T> task)
        {
            // A timeout fails the test here; on a faulted task, Result throws an
            // AggregateException instead.
            Assert.True(task.Wait(kTimeout), "timed out");
            return task.Result;
        }

        public void Dispose()
        {
            // The session goes before the endpoint. Both are disposed through the test thread
            // before that thread itself is disposed, and the server is stopped last.
            thread.Execute(() => { session.Dispose(); endpoint.Dispose(); });
            thread.Dispose();
            server.Dispose();
        }

        /// <summary>Localised labels: each label is its own name.</summary>
        public class Names : DispatchProxy
        {
            /// <summary>
            /// Every interface member is answered by its method name without the getter prefix. For
            /// example, a property AlbumTab is called as get_AlbumTab, which yields "AlbumTab".
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name.Substring("get_".Length);
        }

        /// <summary>The app's OAuth credentials for the service: the signed-in token, refreshed when asked to.</summary>
        private class Subscription : IOAuthCredentialsSubscription
        {
            private readonly TidalOAuthHandler handler;
            private OAuthToken token;

            public Subscription(TidalOAuthHandler handler, OAuthToken token) { this.handler = handler; this.token = token; }
            public int Refreshes { get; private set; }
            public ECredentialsType Type => ECredentialsType.OAuth;
            public IWatchable<ICredentials> Credentials => null;
            public Task Clear() => Task.CompletedTask;
            public void Dispose() { }

            public async Task<string> GetAccessToken(CancellationToken aCancellationToken, bool aForceRefresh = false)
            {
                // A forced refresh swaps in the token fetched with the current refresh token and
                // counts it; otherwise the held access token is returned unchanged.
                if (aForceRefresh)
                {
                    token = await handler.FetchAccessToken(token.RefreshToken, aCancellationToken);
                    Refreshes++;
                }
                return token.AccessToken;
            }
        }
    }
}
