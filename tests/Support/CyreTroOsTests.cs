using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Http;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Diagnostics;
using CyreTro.Os.Support;
using meldaTo;
using Xunit;

namespace Tests.Support
{
    public class CyreTroOsTests
    {
        [Fact]
        public async Task HttpServerRoutesANodeAndLeavesOtherPathsToTheDefault()
        {
            var properties = new PropertyManager(new EventManager());
            properties.Add("name", () => new JsonString("Kitchen"));
            using var support = new LoopbackHttpServer();
            // Any request that no added node claims reaches this fallback, which answers Not
            // Found.
            var server = new MediaHttpServer(support, env => Task.Run(() => new HttpRequest(env.Environment()).SendNotFound()));
            // Add mounts the property handler under ps and returns a function that builds URIs
            // below that node.
            var uri = server.Add("ps", (request, lri) => properties.HandleRequest(new HttpAdapter(request), lri));
            server.Start();
            using var http = new HttpClient();
            Assert.Equal("\"Kitchen\"", await GetWhenListening(http, uri(new[] { "name" })));
            // An unknown property under ps reaches the node but gets Not Found from the property
            // manager, while "other" matches no node and falls through to the default handler.
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(uri(new[] { "colour" }))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(support.GetUri(new[] { "other" }))).StatusCode);
        }

        [Fact]
        public async Task PropertyServerServesTheLatestValueAnnouncesItAndRefusesAWriteToAReadOnlyProperty()
        {
            var events = new EventManager();
            var properties = new PropertyManager(events);
            var volume = new PropertyJson(properties.Add("room"), "volume", new JsonInteger(10));
            using var server = new PropertyServer(new HttpFrameworkFactory(), properties);
            // The value changes from 10 to 12 after the server exists, so the GET must return the
            // latest value; the change is recorded as sequence 1 of ps.room.volume.
            volume.Value = new JsonInteger(12);
            using var http = new HttpClient();
            var uri = $"http://127.0.0.1:{server.Port}/room/volume";
            Assert.Equal("12", await GetWhenListening(http, uri));
            // A POST to this property is refused with Not Found.
            Assert.Equal(HttpStatusCode.NotFound, (await http.PostAsync(uri, new StringContent("20"))).StatusCode);
            Assert.Contains(("ps.room.volume", 1u), events.Sets);
        }

        [Fact]
        public async Task EnabledEndpointIsPublishedAndGetsTheRequestsUnderItsId()
        {
            var thread = new QueueThread();
            var events = new EventManager();
            var properties = new PropertyManager(events);
            var endpoints = new MediaEndpointManager(events, events, properties, new Log());
            var enabled = new Watchable<bool>(thread, "enabled", true);
            // The endpoint answers its id, name, enabled flag and attributes through their getter
            // names; every other member returns null.
            var endpoint = Fake.Of<IMediaEndpoint>(("get_Id", "radio"), ("get_Name", new Watchable<string>(thread, "name", "Radio")),
                ("get_Enabled", enabled), ("get_Attributes", new[] { "Browse" }));
            endpoints.RegisterMediaEndpoint(Fake.Of<IMediaEndpointInfo>(), endpoint);
            // An empty Execute returns only after everything the registration queued ahead of it
            // has run, since the queue is processed in order.
            thread.Execute(() => { });
            var published = (JsonObject)properties.Read("me.radio");
            Assert.Equal("\"Radio\"", published["Name"].Serialise());
            Assert.Equal("\"/me/radio\"", published["Path"].Serialise());
            // The id segment is consumed by the manager, so the endpoint's HandleRequest receives
            // only the remaining "tracks" path.
            await endpoints.HandleRequest(null, new Lri(new[] { "radio", "tracks" }, null));
            Assert.Equal(new[] { "tracks" }, (ILri)Fake.Calls(endpoint).Single(c => c.Name == "HandleRequest").Args[1]);
            // An id with no registered endpoint yields null instead of a task.
            Assert.Null(endpoints.HandleRequest(null, new Lri(new[] { "tv" }, null)));
            // Turning Enabled off on the queue thread withdraws the published me.radio property.
            thread.Execute(() => enabled.Update(false));
            Assert.Null(properties.Read("me.radio"));
        }

        [Fact]
        public async Task TestManagerAnswersAnIntegerPathAndLeavesAnUnparsableOne()
        {
            var tests = new TestManager();
            var response = new MemoryStream();
            // This OWIN environment holds only a path, a body stream and a header dictionary,
            // which is enough for the response body to be written and read back.
            var request = new HttpRequest(new Dictionary<string, object> { ["owin.RequestPath"] = "/", ["owin.ResponseBody"] = response, ["owin.ResponseHeaders"] = new Dictionary<string, string[]>() });
            await tests.HandleRequest(request, new Lri(new[] { "integer", "123" }, null));
            Assert.Equal("123", Encoding.UTF8.GetString(response.ToArray()));
            // "12x" does not parse as an integer, so the manager declines the request with null.
            Assert.Null(tests.HandleRequest(request, new Lri(new[] { "integer", "12x" }, null)));
        }

        [Fact]
        public void SystemUpdatePropertyReadsTheInfoAndAWriteStartsTheUpdate()
        {
            var properties = new PropertyManager(new EventManager());
            // The manager is reachable only through the properties it registers; reading um.system
            // returns SystemUpdateInfo's answer and any write returns SystemUpdate's, whatever
            // value is written.
            new UpdateManager(Fake.Of<ISupport>(("SystemUpdateInfo", new JsonString("up to date")), ("SystemUpdate", new JsonString("started"))), properties);
            Assert.Equal("\"up to date\"", properties.Read("um.system").Serialise());
            Assert.Equal("\"started\"", properties.Write("um.system", JsonValue.Null).Serialise());
        }

        [Fact]
        public async Task ThreadDiagnosticsReportsOkWhenTheThreadRunsScheduledWork()
        {
            // Single also asserts that the diagnostics produce exactly one output.
            var output = (await new WatchableThreadDiagnostics(new QueueThread()).Run(CancellationToken.None)).Single();
            Assert.Equal(EDiagnosticsStatus.eOk, output.Status);
            Assert.StartsWith("Invocation succeeded", output.Summary);
        }

        // A watchable thread: runs scheduled work in order on its own thread; Execute waits for it.
        class QueueThread : IWatchableThread
        {
            /// <summary>
            /// Filled by Schedule and Execute, and drained by iThread in insertion order.
            /// </summary>
            readonly BlockingCollection<Action> iQueue = new BlockingCollection<Action>();
            readonly Thread iThread;

            public QueueThread()
            {
                // GetConsumingEnumerable blocks while the queue is empty; as a background thread
                // it does not keep the process alive.
                iThread = new Thread(() => { foreach (var action in iQueue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
                iThread.Start();
            }

            public void Assert() { }
            public void Schedule(Action aAction) => iQueue.Add(aAction);

            public void Execute(Action aAction)
            {
                // Running inline on the worker matters: queueing the work and then waiting from
                // iThread would make the thread wait on itself.
                if (Thread.CurrentThread == iThread) { aAction(); return; }
                using var done = new ManualResetEventSlim();
                // done is set after the action runs, so Execute returns only once that action has
                // finished.
                iQueue.Add(() => { aAction(); done.Set(); });
                done.Wait();
            }
        }

        // Runs work at once and records what its sessions publish.
        class EventManager : IEventManager, IEventMonitor, IEventSession
        {
            /// <summary>
            /// Both Schedule and Execute run the action at once on the caller's thread.
            /// </summary>
            public void Schedule(Action aAction) => aAction();
            public void Execute(Action aAction) => aAction();
            public List<(string, uint)> Sets { get; } = new List<(string, uint)>();
            public IPEndPointPortable Endpoint => null;
            /// <summary>
            /// Every session is this same object, so Sets from all sessions land in one list.
            /// </summary>
            public IEventSession Create() => this;
            /// <summary>
            /// Records each id and sequence pair under a lock on the list.
            /// </summary>
            public void Set(string aId, uint aSequence) { lock (Sets) Sets.Add((aId, aSequence)); }
            public void Add(string aId, Action<string, int> aHandler) { }
            public void Remove(string aId) { }
            public void Dispose() { }
        }

        // The host's HTTP server, on 127.0.0.1 and a free port.
        // Start returns before the server listens: the first request waits for it.
        static async Task<string> GetWhenListening(HttpClient aHttp, string aUri)
        {
            // Attempts 0 to 99 that throw are retried 20 ms apart, about 2 s in all; the exception
            // from attempt 100 passes the filter and fails the test.
            for (var i = 0; ; i++)
            {
                try { return await aHttp.GetStringAsync(aUri); }
                catch (HttpRequestException) when (i < 100) { await Task.Delay(20); }
            }
        }

        class LoopbackHttpServer : ISupportHttpServer, IDisposable
        {
            IHttpFramework iFramework;
            public void Start(Func<IHttpEnvironment, Task> aHandler)
            {
                // Wraps each raw environment in HttpEnvironment before handing it to the handler.
                iFramework = new HttpFrameworkFactory().Create(env => aHandler(new HttpEnvironment(env)), 4);
                iFramework.Address = "127.0.0.1";
                iFramework.Start();
            }
            /// <summary>
            /// Usable only after Start, since iFramework is created there.
            /// </summary>
            public string GetUri(IEnumerable<string> aPath) => iFramework.GetUri(aPath);
            public void Dispose() => iFramework.Dispose();
        }

        // Answers each member by name from the given values (null otherwise) and records the calls.
        public class Fake : DispatchProxy
        {
            Dictionary<string, object> iAnswers;
            readonly List<(string Name, object[] Args)> iCalls = new List<(string, object[])>();

            public static T Of<T>(params (string, object)[] aAnswers)
            {
                // The cast through object reaches the Fake behind the T interface to set its
                // answers; ToDictionary throws if a member name appears twice.
                var fake = Create<T, Fake>();
                ((Fake)(object)fake).iAnswers = aAnswers.ToDictionary(a => a.Item1, a => a.Item2);
                return fake;
            }

            public static List<(string Name, object[] Args)> Calls(object aFake) => ((Fake)aFake).iCalls;

            protected override object Invoke(MethodInfo aMethod, object[] aArgs)
            {
                // Every call is logged before it is answered; property getters are looked up by
                // their get_ name, as the tests' tables spell them.
                iCalls.Add((aMethod.Name, aArgs));
                return iAnswers.TryGetValue(aMethod.Name, out var answer) ? answer : null;
            }
        }
    }
}
