/*
 * Exercises the app's streaming services against local servers and watches their state through
 * CombinedState. Each test creates a service on the TestThread via On, drives login or logout, and
 * blocks with Wait or WaitFor, which fail the test after 15 seconds. The StreamingServiceTuneIn
 * tests check username/password login, the endpoint appearing and disappearing, and the login and
 * logout callbacks. The StreamingServiceTidal test runs the limited-input OAuth flow. It then
 * reopens the same settings file with the same RSA keys, showing that the stored token logs the
 * service in again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Xen;
using CyreTro.Xen.Storage;
using evtaFen;
using meldaTo;
using Servers;
using StreamingService;
using StreamingService.OAuth;
using Tests.Clients;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.StreamingService
{
    /// <summary>The app's streaming services on the simulated house's lounge player, logging in against the TuneIn and Tidal stand-ins.</summary>
    public class StreamingServiceTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every Wait and WaitFor, so a stuck task fails with "timed out" instead
        /// of hanging the run.
        /// </summary>
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(15);
        private readonly TestThread thread = new TestThread();
        private readonly Log log = new Log();
        /// <summary>
        /// Filled by Logged with "in user" and "out user" entries in call order; the TuneIn login
        /// test expects exactly one of each, login first.
        /// </summary>
        private readonly List<string> logins = new List<string>();
        private readonly TopologyNetwork network;
        private readonly IStandardRoom room;

        public StreamingServiceTests()
        {
            network = new TopologyNetwork(thread, 100, log);
            // Wraps each topology layer in the next, from Topology1 up to Topology6, and keeps the
            // top layer's Rooms; a room appears there only once the device is added to the
            // network.
            var rooms = new Topology6(new Topology5(new Topology4(new Topology3(new Topology2(new Topology1(network, log), log), log), log), log), log).Rooms;
            network.Add(SimulatedHouse.Devices[0]);
            // Single throws unless exactly one room exists, so the one simulated-house device must
            // produce exactly one room.
            room = On(() => rooms.Values.Single());
        }

        [Fact]
        public void TuneInLoginCreatesTheEndpointAndLogoutRemovesIt()
        {
            using (var server = new TuneInServer())
            {
                // The two callbacks record each login and logout with its username; the room
                // stream offers the single room built in the constructor.
                var service = On(() => StreamingServiceTuneIn.Create(log, thread, null, new LoopbackClients(server), false,
                    u => Logged("in " + u), u => Logged("out " + u), Observable.Return(room)));
                // A new service without stored credentials must reach UPLogin before Login is
                // attempted.
                WaitFor(service, EStreamingServiceState.UPLogin);

                Assert.True(Wait(On(() => service.UsernamePasswordHandler.Login("listener", "radio-pass"))));
                WaitFor(service, EStreamingServiceState.Available);
                // FirstAsync on Endpoint yields the current endpoint: non-null once Available, and
                // null again after the logout below.
                Assert.NotNull(Wait(service.Endpoint.FirstAsync().ToTask()));

                Wait(On(() => service.UsernamePasswordHandler.Logout()));
                WaitFor(service, EStreamingServiceState.UPLogin);
                Assert.Null(Wait(service.Endpoint.FirstAsync().ToTask()));
                Assert.Equal(new[] { "in listener", "out listener" }, logins);
                On(() => { service.Dispose(); return 0; });
            }
        }

        [Fact]
        public void AWrongPasswordIsAnInvalidLogin()
        {
            using (var server = new TuneInServer())
            {
                var service = On(() => StreamingServiceTuneIn.Create(log, thread, null, new LoopbackClients(server), false,
                    u => Logged("in " + u), u => Logged("out " + u), Observable.Return(room)));
                WaitFor(service, EStreamingServiceState.UPLogin);

                // A rejected password resolves Login to false and fires neither callback, which
                // the empty logins list confirms.
                Assert.False(Wait(On(() => service.UsernamePasswordHandler.Login("listener", "wrong"))));

                Assert.Equal(EUsernamePasswordLoginState.InvalidDetails, Wait(service.UsernamePasswordLoginState.FirstAsync().ToTask()));
                Assert.Equal("Invalid username and password combination", WaitFor(service, EStreamingServiceState.UPLogin).StatusMessage);
                Assert.Empty(logins);
                On(() => { service.Dispose(); return 0; });
            }
        }

        [Fact]
        public void ATidalLoginIsStoredAndRestoredOnTheNextStart()
        {
            // A unique temporary folder lets the second block reopen the same settings.json,
            // testing persistence across two service lifetimes.
            var folder = Path.Combine(Path.GetTempPath(), "streaming-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var rsa = RSA.Create(2048);
            // Both SecureSettings instances share this key pair, exported as SubjectPublicKeyInfo
            // and PKCS#8 bytes, so the second block reads with the same keys the first one wrote
            // with.
            var keys = Task.FromResult<IKeyPair>(new KeyPair { PublicKey = rsa.ExportSubjectPublicKeyInfo(), PrivateKey = rsa.ExportPkcs8PrivateKey() });
            using (var server = new TidalServer())
            {
                var playlists = new MediaEndpointPlaylistManager();
                using (var settings = OpenSettings(folder))
                {
                    var registry = new OAuthTokenRegistry(new OAuthTokenSecureStorage(new SecureSettings(settings, keys)), log);
                    var service = StartTidal(server, registry, playlists);
                    WaitFor(service, EStreamingServiceState.OAuthLogin);

                    // The limited-input flow yields a user code; signing that code in on the
                    // server completes CompletionCallback with the account's username.
                    var flow = Wait(service.OAuthHandler.BeginLimitedInputFlow());
                    server.SignIn(flow.UserAuthCode);
                    Assert.Equal("listener@example.org", Wait(flow.CompletionCallback).Username);

                    WaitFor(service, EStreamingServiceState.Available);
                    // Registering the endpoint with the playlist manager also registers a checker
                    // under the Tidal service id.
                    Assert.True(playlists.Register(Wait(service.Endpoint.FirstAsync().ToTask())));
                    Assert.True(playlists.IsCheckerRegistered(StreamingServiceTidal.kServiceId));
                    // Disposal runs on the test thread; the using block then closes the settings
                    // before they are reopened.
                    On(() => { service.Dispose(); registry.Dispose(); return 0; });
                }

                using (var settings = OpenSettings(folder))
                {
                    var registry = new OAuthTokenRegistry(new OAuthTokenSecureStorage(new SecureSettings(settings, keys)), log);
                    var service = StartTidal(server, registry, new MediaEndpointPlaylistManager());

                    // No new sign-in happens here: the registry reports the service logged in from
                    // the reopened settings alone, and the service reaches Available on its own.
                    Assert.True(registry.IsServiceLoggedIn(StreamingServiceTidal.kServiceId));
                    WaitFor(service, EStreamingServiceState.Available);
                    On(() => { service.Dispose(); registry.Dispose(); return 0; });
                }
            }
        }

        /// <summary>
        /// Builds a fresh OAuthFactory over the given registry and the server's loopback clients,
        /// then creates the Tidal service on the test thread with a Names proxy for localisation.
        /// </summary>
        private IOwnedStreamingService StartTidal(TidalServer server, OAuthTokenRegistry registry, MediaEndpointPlaylistManager playlists)
        {
            var clients = new LoopbackClients(server);
            var factory = new OAuthFactory(log, thread, registry, false);
            factory.PopulateWithServices(clients, log);
            return On(() => StreamingServiceTidal.Create(log, thread, playlists, factory, clients, false,
                locale => DispatchProxy.Create<CyreTro.Tidal.MediaEndpoint.ILocalisation, Names>(), Observable.Return(room)));
        }

        /// <summary>
        /// Blocks on the file-system tasks through Result; OpenIfExists makes the second call load
        /// the file written during the first.
        /// </summary>
        private Settings OpenSettings(string folder)
        {
            var fileSystem = new FileSystem(new CyreTro.Xen.Environment(new AssemblyInfo(typeof(StreamingServiceTests).Assembly), EPlatform.Android));
            var file = fileSystem.GetFolderFromPathAsync(folder).Result.CreateFileAsync("settings.json", EFileSystemCollisionOption.OpenIfExists).Result;
            return new Settings(fileSystem, log, file);
        }

        private Task Logged(string what)
        {
            // Adds under a lock on the list and returns an already completed task.
            lock (logins) { logins.Add(what); }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the whole state collection for the first state that matches, so callers can also
        /// read its StatusMessage.
        /// </summary>
        private static StreamingServiceStateCollection WaitFor(IStreamingService service, EStreamingServiceState state)
        {
            return Wait(service.CombinedState.FirstAsync(s => s.State == state).ToTask());
        }

        /// <summary>
        /// The result is read after Execute returns, so this relies on Execute having run the
        /// function by then.
        /// </summary>
        private T On<T>(Func<T> function)
        {
            T result = default;
            thread.Execute(() => result = function());
            return result;
        }

        private static T Wait<T>(Task<T> task)
        {
            // A task that faults makes Wait throw; one that never finishes within kTimeout fails
            // the assertion.
            Assert.True(task.Wait(kTimeout), "timed out");
            return task.Result;
        }

        private static void Wait(Task task)
        {
            Assert.True(task.Wait(kTimeout), "timed out");
        }

        public void Dispose()
        {
            // The network is disposed before the thread it was built on.
            network.Dispose();
            thread.Dispose();
        }

        /// <summary>
        /// Holds the exported key bytes that SecureSettings receives.
        /// </summary>
        private class KeyPair : IKeyPair
        {
            public byte[] PublicKey { get; set; }
            public byte[] PrivateKey { get; set; }
        }

        public class Names : DispatchProxy
        {
            /// <summary>
            /// Answers every localisation member with its method name minus the first four
            /// characters: get_Title yields Title.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name.Substring(4);
        }
    }
}
