/*
 * Runs the Airable client and media endpoint against a local AirableServer in two ways, a V1 radio
 * client and a V2 Deezer client, and checks browsing, search, offline stations, error objects,
 * token renewal, sign-in, sign-out and playlist edits. Each test class builds its client in its
 * constructor and waits for the client state that client should reach. Open then creates a
 * session, and Browse and Match read through that session on the test thread. Every wait is
 * bounded by kTimeout, so a reply that never comes fails the test instead of hanging it. Dispose
 * releases session, endpoint and client on the test thread, then stops the thread and the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Airable;
using Airable.MediaEndpoint;
using Airable.MediaEndpoint.V1;
using Airable.MediaEndpoint.V2.Deezer;
using Airable.V1;
using Airable.V2;
using Airable.V2.Deezer;
using CyreTro.Os.App;
using meldaTo;
using Servers;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Airable
{
    /// <summary>An Airable client and endpoint as the streaming services build them, against the Airable stand-in.</summary>
    public abstract class AirableEndpointTests : IDisposable
    {
        /// <summary>
        /// Wait asserts that the task finished within this time, so a missing reply fails with
        /// "timed out" instead of blocking the test run.
        /// </summary>
        protected static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server, thread and
        /// tag manager.
        /// </summary>
        protected readonly AirableServer server = new AirableServer();
        protected readonly TestThread thread = new TestThread();
        protected readonly TagManager tags = new TagManager();
        /// <summary>
        /// Each subclass constructor assigns this, and Dispose calls client.Dispose() without a
        /// null check, so a subclass must set it.
        /// </summary>
        protected IAirableClient client;
        protected AirableMediaEndpoint endpoint;
        /// <summary>
        /// Stays null until Open runs; Deezer tests open only inside SignIn, and Dispose skips a
        /// null session.
        /// </summary>
        private IMediaEndpointSession session;

        /// <summary>
        /// CreateSession hands the session to a callback; the TaskCompletionSource turns that
        /// callback into a task that Wait can bound. Both callers call this only after
        /// WaitFor(LoggedIn).
        /// </summary>
        protected void Open(AirableMediaEndpoint airableEndpoint)
        {
            endpoint = airableEndpoint;
            var opened = new TaskCompletionSource<IMediaEndpointSession>();
            endpoint.CreateSession(endpoint.Id, opened.SetResult, new[] { "en" });
            session = Wait(opened.Task);
        }

        /// <summary>
        /// FirstAsync with a predicate passes over other states, so this returns once the client
        /// reports the wanted state, or fails after kTimeout.
        /// </summary>
        protected void WaitFor(EAirableServiceState state) => Wait(client.State.FirstAsync(s => s == state).ToTask());

        /// <summary>
        /// A null datum browses the root, as the Browse(null) calls below show.
        /// </summary>
        protected List<IMediaDatum> Browse(IMediaDatum datum) => Read(read => session.Browse(datum, read));

        protected List<IMediaDatum> Match(ITag tag, string value) => Read(read => session.Match(tag, value, read));

        /// <summary>
        /// Both Browse and Match come here: the request goes to SessionReads with the test thread
        /// and the session, and the gathered list is awaited.
        /// </summary>
        private List<IMediaDatum> Read(Action<Action> request) => Wait(SessionReads.Read(thread, session, request));

        /// <summary>
        /// Checks container title, then album title, then track title, so one helper finds folders,
        /// stations, albums and tracks; Single throws if no datum or more than one datum has that
        /// title.
        /// </summary>
        protected IMediaDatum Named(IEnumerable<IMediaDatum> data, string title)
        {
            return data.Single(d => (d[tags.Container.Title] ?? d[tags.Audio.AlbumTitle] ?? d[tags.Audio.Title])?.Value == title);
        }

        /// <summary>
        /// If the task faulted, task.Wait throws AggregateException, which is why the error tests
        /// unwrap it with InnerException or GetBaseException.
        /// </summary>
        protected static T Wait<T>(Task<T> task)
        {
            Assert.True(task.Wait(kTimeout), "timed out");
            return task.Result;
        }

        public void Dispose()
        {
            // Session, endpoint and client are disposed on the test thread before that thread
            // itself is disposed; the server stops last, after the client that talks to it.
            thread.Execute(() => { session?.Dispose(); endpoint?.Dispose(); client.Dispose(); });
            thread.Dispose();
            server.Dispose();
        }
    }

    /// <summary>
    /// The V1 radio client reaches LoggedIn with no user step. Its endpoint is radio-only, and its
    /// playlist-manager factory returns null.
    /// </summary>
    public class AirableRadioTests : AirableEndpointTests
    {
        public AirableRadioTests()
        {
            var deserializer = new AirableObjectDeserializerV1();
            var description = new global::Airable.V1.AirableDeviceDescription("device-1", "bravarex", "1.0", new[] { "en" });
            var context = new AirableHttpClientContextV1(server.BaseUri.ToString(), "client-id", new Log(), description, deserializer);
            client = AirableClientV1Factory.CreateClient(new Log(), "airable.radios", "airable/radios", new AirableHttpClient(new HttpClient(), context, deserializer));
            WaitFor(EAirableServiceState.LoggedIn);
            Open(new AirableMediaEndpoint(new Log(), "airable.radio", "airable Radio", client, thread,
                (tm, di, bts, dcp) => new AirableMediaDatumFactoryV1(tm, di, bts, dcp), (c, tm) => null, EAirableEndpointOptions.RadioOnly));
        }

        [Fact]
        public void BrowsingFromTheRootReachesAStationAndItsStream()
        {
            var root = Browse(null);
            Assert.Equal(new[] { "Genres", "Places" }, root.Select(d => d[tags.Container.Title].Value));

            // Root → Genres → Jazz → Harbour Jazz FM, each step picked by Named from the previous
            // browse.
            var station = Named(Browse(Named(Browse(Named(root, "Genres")), "Jazz")), "Harbour Jazz FM");

            // The uri carries version 1, the station id and the device id "device-1" from the
            // device description.
            Assert.Equal("airable.radios://radio?version=1&radioId=r1001&deviceId=device-1", station[tags.Audio.Uri].Value);
            Assert.Equal("Harbourtown", station[tags.Audio.Location].Value);
            // The station's Browse.Link fetches the full Radio object, whose single stream gives
            // the URL.
            var radio = (global::Airable.V1.Objects.Radio)Wait(client.GetObject(station[tags.Browse.Link].Value, CancellationToken.None));
            Assert.Equal("http://streams.airable.example/harbour-jazz.mp3", radio.Streams.Single().Url);
        }

        [Fact]
        public void SearchingFindsStationsByTitle()
        {
            // The lower-case query "swing" finds "Late Night Swing".
            var found = Match(tags.Radio.Station, "swing");

            Assert.Equal("Late Night Swing", Assert.Single(found)[tags.Container.Title].Value);
        }

        [Fact]
        public void AStationWithoutStreamsIsOffline()
        {
            var talk = Named(Browse(Named(Browse(Named(Browse(null), "Genres")), "News")), "City Talk");

            Assert.Equal("Offline", talk[tags.Audio.Availability].Value);
        }

        [Fact]
        public void AnErrorObjectBecomesTheRequestException()
        {
            var gone = Named(Browse(Named(Browse(Named(Browse(null), "Genres")), "News")), "Gone FM");

            var fetch = client.GetObject(gone[tags.Browse.Link].Value, CancellationToken.None);

            // Fetching Gone FM faults the task; Wait surfaces this as an AggregateException whose
            // inner exception carries the server's error text.
            var error = Assert.IsType<AirableRequestException>(Assert.Throws<AggregateException>(() => Wait(fetch)).InnerException);
            Assert.Equal("No such entry: airable/radios/r1009", error.Message);
        }

        [Fact]
        public void BrowsingAnEntryThatIsGoneReportsTheError()
        {
            var gone = Named(Browse(Named(Browse(Named(Browse(null), "Genres")), "News")), "Gone FM");

            // Through the session the error may be wrapped more than once, so the test takes
            // GetBaseException after ThrowsAny.
            Assert.IsType<AirableRequestException>(Assert.ThrowsAny<Exception>(() => Browse(gone)).GetBaseException());
        }

        [Fact]
        public void AnExpiredAccessTokenIsRenewedAndTheRequestRepeated()
        {
            // After the tokens expire, the next root browse still gives both entries, which
            // requires the client to renew its token and repeat the request.
            server.ExpireAccessTokens();

            Assert.Equal(2, Browse(null).Count);
        }
    }

    /// <summary>
    /// The V2 Deezer client starts in RequiredLogin; each test calls SignIn, which also opens the
    /// endpoint.
    /// </summary>
    public class DeezerTests : AirableEndpointTests
    {
        /// <summary>
        /// This is handed to the client as its return URL; SignIn passes the login page's redirect
        /// target back to the client to parse.
        /// </summary>
        private const string kReturnUrl = "https://www.vendor.example/signin-oidc";

        public DeezerTests()
        {
            var description = new global::Airable.V2.AirableDeviceDescription("device-1", "Android", "14", "Pixel", "1.0");
            var context = new AirableHttpClientContextV2(server.BaseUri.ToString(), "secret", description);
            client = Deezer.CreateClient(new Log(), kReturnUrl, new AirableHttpClient(new HttpClient(), context, new DeezerObjectDeserializer()));
            WaitFor(EAirableServiceState.RequiredLogin);
        }

        private void SignIn()
        {
            var page = Wait(client.GetOAuthLoginUrl());
            // Acts as the browser: with auto-redirect off, the login page's Location header is
            // read instead of being followed, and TryParseRedirectUrl must accept it.
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var landing = Wait(browser.GetAsync(page)).Headers.Location;
                Assert.True(client.TryParseRedirectUrl(landing));
            }
            WaitFor(EAirableServiceState.LoggedIn);
            // The endpoint is opened only after LoggedIn, with the Deezer datum factory and
            // playlist manager.
            Open(new AirableMediaEndpoint(new Log(), "deezer.com", "Deezer", client, thread,
                (tm, di, bts, dcp) => new DeezerMediaDatumFactory(di, tm, bts, dcp), (c, tm) => new DeezerPlaylistManager(c, tm), EAirableEndpointOptions.RssFeedBrowseSectionAsPageable));
        }

        [Fact]
        public void SigningInNamesTheAccount()
        {
            SignIn();

            Assert.Equal("listener (Family)", Wait(client.CurrentUsername.FirstAsync().ToTask()));
        }

        [Fact]
        public void ATrackOfAnAlbumIsAddedToAPlaylist()
        {
            SignIn();
            var root = Browse(null);
            var tracks = Browse(Named(Browse(Named(root, "My Albums")), "Harbour Lights"));
            Assert.Equal(new[] { "Blue Tide", "Low Water" }, tracks.Select(t => t[tags.Audio.Title].Value));
            // The track uri carries version 2, the track id and device-1.
            Assert.Equal("deezer://track?version=2&trackId=t501&deviceId=device-1", tracks[0][tags.Audio.Uri].Value);

            var playlists = Wait(endpoint.PlaylistManager.GetAvailablePlaylists(tracks[0], CancellationToken.None));
            // Adds the first track to Road Trip; the browse below finds it as that playlist's only
            // item, showing that the add reached the server.
            Assert.True(Wait(endpoint.PlaylistManager.AddItemsToPlaylist(Named(playlists, "Road Trip"), new[] { tracks[0] })).Success);

            var roadTrip = Named(Browse(Named(root, "My Playlists")), "Road Trip");
            Assert.Equal("Blue Tide", Assert.Single(Browse(roadTrip))[tags.Audio.Title].Value);
        }

        [Fact]
        public void SigningOutAsksForSignInAgain()
        {
            SignIn();

            // Logout is bounded by kTimeout, after which the client must report RequiredLogin
            // again.
            Assert.True(client.Logout().Wait(kTimeout));

            WaitFor(EAirableServiceState.RequiredLogin);
        }
    }
}
