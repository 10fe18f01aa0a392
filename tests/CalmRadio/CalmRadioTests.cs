/*
 * Exercises the CalmRadio endpoint and credentials verifier against a local CalmRadio server.
 * SignIn builds the endpoint through its factory with a Subscription stub, then opens a session.
 * List and Browse read a session result into a list through SessionReads, and Toggle changes a
 * favourite and waits for its callback. xUnit creates a fresh instance per test, so each test gets
 * its own server, thread and tags. Dispose tears down the endpoint and thread on that thread, then
 * the server. Every wait is bounded by kTimeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.CalmRadio;
using CyreTro.CalmRadio.MediaEndpoint;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;
using Servers;
using Tests.Clients;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.CalmRadio
{
    /// <summary>The CalmRadio endpoint as the app creates it, signed in through the device's credentials, against the CalmRadio stand-in.</summary>
    public class CalmRadioTests : IDisposable
    {
        /// <summary>
        /// The bound on every Wait, so a callback that never comes fails the test instead of
        /// hanging it.
        /// </summary>
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);
        private readonly CalmRadioServer server = new CalmRadioServer();
        private readonly TestThread thread = new TestThread();
        private readonly TagManager tags = new TagManager();
        /// <summary>
        /// Both are set only by SignIn and stay null in tests that never sign in, which is why
        /// Dispose uses ?. on the endpoint.
        /// </summary>
        private CalmRadioMediaEndpoint endpoint;
        private IMediaEndpointSession session;

        [Fact]
        public void VerifierRefusesAWrongPassword()
        {
            // The using block disposes the verifier. The same user is refused with a wrong
            // password and accepted with the right one.
            using (var verifier = new CalmRadioCredentialsVerifier(new LoopbackClients(server), "https://api.calmradio.com/", new Log()))
            {
                Assert.False(Wait(verifier.Verify("sleeper", "wrong")));
                Assert.True(Wait(verifier.Verify("sleeper", "calm-pass")));
            }
        }

        [Fact]
        public void BrowsingACategoryReachesAChannelAndItsStreams()
        {
            // The token and membership reach the endpoint only through the Subscription stub, not
            // through a password.
            SignIn("sleeper", "tok-sleeper-51c2", "active");

            var category = Named(List(tags.Browse.Featured), "Classical Calm");
            var channel = Named(Browse(category), "Gentle Piano");

            Assert.Contains(tags.Radio.Station, channel.Type);
            Assert.Equal(new[] { "calmradio://stream?" + System.Net.WebUtility.UrlEncode("http://streams.calmradio.example/vip/gentle-piano-320.mp3"),
                                 "calmradio://stream?" + System.Net.WebUtility.UrlEncode("http://streams.calmradio.example/free/gentle-piano.mp3") }, channel[tags.Audio.Uri].Values);
            Assert.Equal("https://arts.calmradio.com/channels/gentle-piano.jpg", channel[tags.Audio.Artwork].Value);
        }

        [Fact]
        public void AnUnpaidMemberGetsOnlyFreeStreams()
        {
            // With an "expired" membership, two channels are expected to be marked Unavailable and
            // Gentle Piano to keep one stream instead of two.
            SignIn("drifter", "tok-drifter-93e0", "expired");

            var channels = Browse(Named(List(tags.Browse.Featured), "Classical Calm"));

            Assert.Equal("Unavailable", Named(channels, "String Quartets")[tags.Audio.Availability].Value);
            Assert.Equal("Unavailable", Named(channels, "Baroque Evenings")[tags.Audio.Availability].Value);
            Assert.Single(Named(channels, "Gentle Piano")[tags.Audio.Uri].Values);
        }

        [Fact]
        public void AFavouriteChannelIsAddedAndRemoved()
        {
            SignIn("sleeper", "tok-sleeper-51c2", "active");
            var channel = Named(Browse(Named(List(tags.Browse.Featured), "Nature Sounds")), "Ocean Waves");
            Assert.True(endpoint.CanFavourite(channel));

            Toggle(channel, true);
            // The account already lists Rainfall, and the added channel is expected after it.
            Assert.Equal(new[] { "Rainfall", "Ocean Waves" }, List(tags.Browse.Favourites).Select(d => d[tags.Audio.Title].Value));

            Toggle(channel, false);
            Assert.Equal(new[] { "Rainfall" }, List(tags.Browse.Favourites).Select(d => d[tags.Audio.Title].Value));
        }

        [Fact]
        public void AStaleSessionCannotFavouriteAndItsFavouritesFailToList()
        {
            // Toggle still has to get its callback here, or Wait would time out.
            SignIn("sleeper", "tok-stale", "active");
            var channel = Named(Browse(Named(List(tags.Browse.Featured), "Nature Sounds")), "Ocean Waves");

            Toggle(channel, true);

            // Wait's task.Result wraps the failure in an AggregateException, so GetBaseException
            // reaches the RestAuthenticationError underneath.
            Assert.IsType<RestAuthenticationError>(Assert.ThrowsAny<Exception>(() => List(tags.Browse.Favourites)).GetBaseException());
        }

        /// <summary>Creates the endpoint and a session as the app does, for the device's login of the given account.</summary>
        private void SignIn(string username, string token, string membership)
        {
            // Two clients on the same server: one at its root, and one under "player/" that the
            // factory takes for favourites.
            var restApi = new RestApi(server.BaseUri.ToString(), new Log(), "CalmRadio", new HttpClient());
            var restApiFavourites = new RestApi(server.BaseUri + "player/", new Log(), "CalmRadio", new HttpClient());
            var created = new TaskCompletionSource<IStreamingServiceMediaEndpoint>();
            // The factory runs on the test thread. Its success or failure completes the
            // TaskCompletionSource, so Wait returns the endpoint or rethrows the error.
            thread.Execute(() => new CalmRadioMediaEndpointFactory(new CalmRadioCredentialsServiceAuthenticator(thread, new Subscription(thread, username, token, membership), username),
                                                                   tags, thread, locale => new Localisation(), new Log(), restApi, restApiFavourites, "https://arts.calmradio.com")
                .Create(CancellationToken.None, created.SetResult, created.SetException));
            endpoint = (CalmRadioMediaEndpoint)Wait(created.Task);
            var opened = new TaskCompletionSource<IMediaEndpointSession>();
            // The session arrives through the callback rather than as a return value.
            endpoint.CreateSession("calmradio", opened.SetResult, new[] { "en" });
            session = Wait(opened.Task);
        }

        private void Toggle(IMediaDatum datum, bool state)
        {
            var done = new TaskCompletionSource<bool>();
            endpoint.ToggleFavourited(datum, state, () => done.SetResult(true));
            Wait(done.Task);
        }

        private List<IMediaDatum> List(ITag tag) => Read(read => session.List(tag, read));

        private List<IMediaDatum> Browse(IMediaDatum datum) => Read(read => session.Browse(datum, read));

        /// <summary>
        /// request receives the callback to pass to the session call. SessionReads.Read turns the
        /// resulting read into a task of the list.
        /// </summary>
        private List<IMediaDatum> Read(Action<Action> request) => Wait(SessionReads.Read(thread, session, request));

        private IMediaDatum Named(IEnumerable<IMediaDatum> data, string title)
        {
            // Single fails when no entry or more than one entry has the title, so a duplicate
            // title fails the test too.
            return data.Single(d => d[tags.Audio.Title].Value == title);
        }

        private static T Wait<T>(Task<T> task)
        {
            // The timeout is asserted first. Result then rethrows any fault wrapped in an
            // AggregateException.
            Assert.True(task.Wait(kTimeout), "timed out");
            return task.Result;
        }

        public void Dispose()
        {
            // The endpoint and the thread go together, so no work queued for the endpoint runs after it.
            thread.Execute(() => { endpoint?.Dispose(); thread.Dispose(); });
            server.Dispose();
        }

        /// <summary>The device's CalmRadio credentials: its login gives the session token, its data the membership.</summary>
        private class Subscription : ICredentialsServiceSubscription, IPasswordCredentials
        {
            private readonly string token;

            public Subscription(IWatchableThread thread, string username, string token, string membership)
            {
                this.token = token;
                Username = username;
                // The membership is stored as a small JSON object in Data.
                Data = "{\"membership\": \"" + membership + "\"}";
                // Created with this subscription as its value, so the credentials seen by the
                // authenticator carry this object's Username and Login.
                Credentials = new Watchable<ICredentials>(thread, "calmradio.com", this);
            }

            public ECredentialsType Type => ECredentialsType.Password;
            public IWatchable<ICredentials> Credentials { get; }
            public bool Active => true;
            public bool Enabled => true;
            public bool Available => true;
            public string Username { get; }
            public string Data { get; }
            public string Status => string.Empty;
            public Task Set(string aUsername, string aPassword) => Task.CompletedTask;
            public Task Clear() => Task.CompletedTask;
            /// <summary>
            /// ReLogin returns the same fixed token, so a stale token stays stale after a retry.
            /// </summary>
            public Task<string> Login() => Task.FromResult(token);
            public Task<string> ReLogin() => Login();
            public void Dispose() { }
        }
    }
}
