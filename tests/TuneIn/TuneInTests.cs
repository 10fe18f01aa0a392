/*
 * Drives a TuneInMediaEndpoint built by the app's factory against a local TuneIn server, through
 * one session opened in the constructor. Browse and Match send session requests through
 * SessionReads.Read on the TestThread and wait up to ten seconds; Named picks a datum by its exact
 * title. The tests walk the browse tree, search, check the credentials verifier, toggle favourites
 * with and without the stored password, and read a station's schedule and further info.
 * Subscription supplies fixed credentials for the account "listener".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.TuneIn;
using CyreTro.TuneIn.MediaEndpoint;
using meldaTo;
using Servers;
using Tests.Clients;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.TuneIn
{
    /// <summary>The TuneIn endpoint as the app creates it, signed in as "listener", against the TuneIn stand-in.</summary>
    public class TuneInTests : IDisposable
    {
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);
        private readonly TuneInServer server = new TuneInServer();
        private readonly TestThread thread = new TestThread();
        private readonly TagManager tags = new TagManager();
        private readonly TuneInMediaEndpoint endpoint;
        private readonly IMediaEndpointSession session;

        public TuneInTests()
        {
            // Both the session options and RestApi point at the local server's base URI.
            var options = new TuneInSessionOptions(server.BaseUri.ToString());
            var restApi = new RestApi(options.BaseUri, new Log(), "TuneIn", new HttpClient());
            var created = new TaskCompletionSource<IStreamingServiceMediaEndpoint>();
            // Create reports through callbacks, so the TaskCompletionSource turns success or
            // failure into a task the constructor can wait on; the factory is built and run on the
            // test thread.
            thread.Execute(() => new TuneInMediaEndpointFactory(new TuneInCredentialsServiceAuthenticator(thread, new Subscription(thread)), tags, thread, new Log(), restApi, options)
                .Create(CancellationToken.None, created.SetResult, created.SetException));
            endpoint = (TuneInMediaEndpoint)Wait(created.Task);
            var opened = new TaskCompletionSource<IMediaEndpointSession>();
            // Opens the session with id "tunein" and language "en"; its callback likewise
            // completes a task.
            endpoint.CreateSession("tunein", opened.SetResult, new[] { "en" });
            session = Wait(opened.Task);
        }

        [Fact]
        public void BrowsingFromTheRootReachesAStationAndItsStream()
        {
            var music = Named(Browse(null), "Music");
            var stations = Named(Browse(music), "Stations");
            var station = Named(Browse(stations), "Harbour Jazz FM");

            Assert.Contains(tags.Radio.Station, station.Type);
            Assert.Equal("http://opml.radiotime.com/Tune.ashx?id=s1001&formats=mp3,aac,ogg,hls", station[tags.Audio.Uri].Value);
        }

        [Fact]
        public void AShowOpensToItsEpisodes()
        {
            var show = Named(Browse(Named(Browse(Named(Browse(null), "Music")), "Shows")), "Morning Jazz Talk");

            // Assert.Single fails on zero or several episodes and otherwise returns the only one.
            var episode = Assert.Single(Browse(show));

            Assert.Equal("Episode 1: Swing", episode[tags.Audio.Title].Value);
            Assert.Equal("Ada Reed", episode[tags.Radio.Host].Value);
            Assert.StartsWith("2016-06-17", episode[tags.Audio.Published].Value);
        }

        [Fact]
        public void SearchFindsAStationByName()
        {
            var found = Assert.Single(Match(tags.Radio.Station, "hilltop"));

            Assert.Equal("Hilltop Classical", found[tags.Audio.Title].Value);
        }

        [Fact]
        public void AnEmptySearchTermFindsNothing()
        {
            Assert.Empty(Match(tags.Radio.Station, ""));
        }

        [Fact]
        public void VerifierRefusesAWrongPassword()
        {
            using (var verifier = new TuneInCredentialsVerifier(new LoopbackClients(server), "test-partner", new Log()))
            {
                Assert.False(Wait(verifier.Verify("listener", "wrong")));
                Assert.True(Wait(verifier.Verify("listener", "radio-pass")));
            }
        }

        [Fact]
        public void SignedInUserAddsAndRemovesAFavourite()
        {
            var station = Assert.Single(Match(tags.Radio.Station, "harbour"));
            // Verify only checks a password; favouriting also needs it stored on Password, which
            // the next test leaves unset.
            Assert.False(Wait(endpoint.Verify("wrong")));
            Assert.True(Wait(endpoint.Verify("radio-pass")));
            endpoint.Password = "radio-pass";

            Assert.True(endpoint.CanFavourite(station));
            Toggle(station, true);
            Assert.True(endpoint.IsFavourited(station));
            Toggle(station, false);
            Assert.False(endpoint.IsFavourited(station));
        }

        [Fact]
        public void FavouritingWithoutThePasswordChangesNothing()
        {
            var station = Assert.Single(Match(tags.Radio.Station, "harbour"));

            // Toggle still waits for the completion callback, so the endpoint calls back even when
            // the change is not made.
            Toggle(station, true);

            Assert.False(endpoint.IsFavourited(station));
        }

        [Fact]
        public void StationScheduleListsItsShows()
        {
            // The schedule arrives as one HTML string.
            Assert.Equal("07:00AM UTC - Morning Jazz Talk<br>", Wait(endpoint.GetRadioSchedule("s1001", CancellationToken.None)));
        }

        [Fact]
        public void FurtherInfoDescribesAStation()
        {
            var station = Assert.Single(Match(tags.Radio.Station, "city talk"));

            var info = Wait(endpoint.GetFurtherInfo(station, CancellationToken.None));

            Assert.Equal("News and phone-ins.", info[tags.Audio.Description].Value);
            Assert.Equal("Midcity  909AM", info[tags.Audio.Channels].Value);
        }

        /// <summary>
        /// Requests the new favourite state and blocks until the endpoint's callback fires, failing
        /// after kTimeout.
        /// </summary>
        private void Toggle(IMediaDatum datum, bool state)
        {
            var done = new TaskCompletionSource<bool>();
            endpoint.ToggleFavourited(datum, state, () => done.SetResult(true));
            Wait(done.Task);
        }

        /// <summary>
        /// Browse and Match each pass a request that takes the read-completion action, and Read
        /// waits for SessionReads to collect the data.
        /// </summary>
        private List<IMediaDatum> Browse(IMediaDatum datum) => Read(read => session.Browse(datum, read));

        private List<IMediaDatum> Match(ITag tag, string value) => Read(read => session.Match(tag, value, read));

        private List<IMediaDatum> Read(Action<Action> request) => Wait(SessionReads.Read(thread, session, request));

        private IMediaDatum Named(IEnumerable<IMediaDatum> data, string title)
        {
            // Single throws if no datum, or more than one, carries exactly this title.
            return data.Single(d => d[tags.Audio.Title].Value == title);
        }

        private static T Wait<T>(Task<T> task)
        {
            Assert.True(task.Wait(kTimeout), "timed out");
            return task.Result;
        }

        public void Dispose()
        {
            // The endpoint is disposed on its own thread before that thread stops; the server goes
            // last.
            thread.Execute(() => endpoint.Dispose());
            thread.Dispose();
            server.Dispose();
        }

        /// <summary>The device's TuneIn credentials: the account name and the partner id, as the app stores them.</summary>
        private class Subscription : ICredentialsServiceSubscription, IPasswordCredentials
        {
            /// <summary>
            /// Credentials publishes this object itself, so watchers of it see this Subscription's
            /// Username and Data.
            /// </summary>
            public Subscription(IWatchableThread thread) { Credentials = new Watchable<ICredentials>(thread, "tunein.com", this); }
            public ECredentialsType Type => ECredentialsType.Password;
            public IWatchable<ICredentials> Credentials { get; }
            public bool Active => true;
            public bool Enabled => true;
            public bool Available => true;
            public string Username => "listener";
            public string Data => "{\"username\": \"listener\", \"partnerId\": \"test-partner\"}";
            public string Status => string.Empty;
            /// <summary>
            /// Set, Clear and Login succeed at once without contacting anything, and ReLogin simply
            /// repeats Login.
            /// </summary>
            public Task Set(string aUsername, string aPassword) => Task.CompletedTask;
            public Task Clear() => Task.CompletedTask;
            public Task<string> Login() => Task.FromResult("ok");
            public Task<string> ReLogin() => Login();
            public void Dispose() { }
        }
    }
}
