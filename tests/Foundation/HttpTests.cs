/*
 * Exercises the CyreTro HTTP stack over loopback. HttpFramework with HttpRouter covers routing,
 * address binding, and suspend and resume. ServerFactory is used directly for not-found replies,
 * request bodies, and pipelining over a raw socket. HttpWatchdog is checked for its counting page
 * and for failing after repeated errors. Reply writes a UTF-8 body with its length. Serve starts a
 * server on a free port and returns the base URI. GetWhenListening retries while the framework is
 * still coming up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Http;
using CyreTro.Http.Owin;
using Xunit;

namespace Tests.Foundation
{
    public class HttpTests
    {
        /// <summary>
        /// Sets Content-Length before writing the body, so the client knows where the response
        /// ends. For example, "hello a/b x=1" is 13 bytes, giving "13". The write is synchronous,
        /// so a completed task is returned.
        /// </summary>
        static Task Reply(IHttpEnvironment aEnvironment, string aText)
        {
            var body = Encoding.UTF8.GetBytes(aText);
            aEnvironment.ResponseHeaders()["Content-Length"] = new[] { body.Length.ToString() };
            aEnvironment.ResponseBody().Write(body, 0, body.Length);
            return Task.CompletedTask;
        }

        // The framework's own server factory, bound to 127.0.0.1 on a free port.
        static IDisposable Serve(Func<IDictionary<string, object>, Task> aApp, out string aBaseUri)
        {
            // Port "0" asks for any free port. The base URI is built from this same dictionary
            // after Create, relying on the factory to write the chosen port back into it.
            var address = new Dictionary<string, object> { { "host", "127.0.0.1" }, { "port", "0" } };
            var server = ServerFactory.Create(aApp, new Dictionary<string, object>
            {
                { "host.Addresses", new List<IDictionary<string, object>> { address } },
                { "cyretro.MaxConnections", 4u }
            });
            aBaseUri = "http://127.0.0.1:" + address["port"] + "/";
            return server;
        }

        // Start() brings the server up on the framework's restart chain, so the first request may
        // come before it listens.
        static async Task<HttpResponseMessage> GetWhenListening(HttpClient aClient, string aUri)
        {
            // A failed request is retried after 100 ms while i is below 50. The 51st failure, at i
            // = 50, fails the filter and propagates, so startup gets about five seconds.
            for (var i = 0; ; i++)
            {
                try
                {
                    return await aClient.GetAsync(aUri);
                }
                catch (HttpRequestException) when (i < 50)
                {
                    await Task.Delay(100);
                }
            }
        }

        [Fact]
        public async Task FrameworkAnswersARequestThroughItsSessionHandling()
        {
            var router = new HttpRouter();
            // The route's reply joins the remaining path segments with / and appends the query. A
            // request to hello/a/b?x=1 is expected to give "hello a/b x=1".
            router.Add("hello", e => Task.Run(() => Reply(e, "hello " + string.Join("/", e.Path) + " " + e.Query())));
            using (var framework = new HttpFramework(router.HandleRequest, 4, 0, "127.0.0.1"))
            using (var client = new HttpClient())
            {
                framework.Start();
                var response = await GetWhenListening(client, framework.GetUri(new[] { "hello", "a", "b" }) + "?x=1");

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("hello a/b x=1", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task FrameworkListensOnlyOnItsGivenAddress()
        {
            var router = new HttpRouter(e => Reply(e, "up"));
            using (var framework = new HttpFramework(router.HandleRequest, 2, 0, "127.0.0.1"))
            using (var client = new HttpClient())
            {
                framework.Start();
                // Waiting until the framework answers first ensures that the refused connection
                // below is due to the address and not to startup.
                await GetWhenListening(client, framework.GetUri(new string[0]));

                using (var other = new TcpClient())
                {
                    await Assert.ThrowsAsync<SocketException>(() => other.ConnectAsync("127.0.0.2", (int)framework.Port));
                }
            }
        }

        [Fact]
        public async Task SuspendedFrameworkAnswersAgainAfterResume()
        {
            var router = new HttpRouter(e => Reply(e, "up"));
            using (var framework = new HttpFramework(router.HandleRequest, 2, 0, "127.0.0.1"))
            using (var client = new HttpClient(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.Zero }))
            {
                framework.Start();
                var uri = framework.GetUri(new string[0]);
                await GetWhenListening(client, uri);

                framework.Suspend();
                // A separate client makes the request while the framework is suspended. It is
                // expected to fail at the HTTP level.
                await Assert.ThrowsAsync<HttpRequestException>(() => new HttpClient().GetAsync(uri));
                framework.Resume();
                Assert.Equal("up", await client.GetStringAsync(framework.GetUri(new string[0])));
            }
        }

        [Fact]
        public async Task UnhandledRequestGetsNotFound()
        {
            string uri;
            // The app returns a null task for every request. The server is expected to answer 404
            // with the reason phrase "Not Found".
            using (Serve(e => null, out uri))
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri + "missing");
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Equal("Not Found", response.ReasonPhrase);
            }
        }

        [Fact]
        public async Task RequestBodyIsReadUpToItsLengthAndEchoed()
        {
            // Echoes the method and the whole request body, read to its end from the request
            // stream.
            var router = new HttpRouter(e => Task.Run(() => Reply(e, e.Method() + " " + new StreamReader(e.RequestBody()).ReadToEnd())));
            string uri;
            using (Serve(router.HandleRequest, out uri))
            using (var client = new HttpClient())
            {
                // The body is 13 bytes. The echo must contain exactly those bytes, read up to the
                // Content-Length the client sent.
                var response = await client.PostAsync(uri + "echo", new StringContent("{\"volume\":30}"));
                Assert.Equal("POST {\"volume\":30}", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public void PipelinedRequestsAreAnsweredInRequestOrder()
        {
            var router = new HttpRouter();
            // slow replies only after 300 ms, while fast replies at once. Any reordering would put
            // the fast reply first.
            router.Add("slow", e => Task.Delay(300).ContinueWith(t => Reply(e, "slow-reply")));
            router.Add("fast", e => Reply(e, "fast-reply"));
            string uri;
            using (Serve(router.HandleRequest, out uri))
            using (var client = new TcpClient())
            {
                client.Connect(new Uri(uri).Host, new Uri(uri).Port);
                var stream = client.GetStream();
                // Both requests go out on one connection without waiting. Connection: close on the
                // second makes the server close afterwards, so ReadToEnd can finish.
                var requests = Encoding.ASCII.GetBytes("GET /slow HTTP/1.1\r\nHost: a\r\n\r\nGET /fast HTTP/1.1\r\nHost: a\r\nConnection: close\r\n\r\n");
                stream.Write(requests, 0, requests.Length);
                // Bounds a hang to ten seconds instead of blocking the test run.
                stream.ReadTimeout = 10000;

                var text = new StreamReader(stream, Encoding.ASCII).ReadToEnd();
                Assert.StartsWith("HTTP/1.1 200 OK\r\n", text);
                // The slow reply must come first even though it finishes later, because responses
                // follow request order.
                Assert.True(text.IndexOf("slow-reply") > 0 && text.IndexOf("slow-reply") < text.IndexOf("fast-reply"), text);
            }
        }

        [Fact]
        public void ARequestBehindAnUnreadBodyIsStillAnswered()
        {
            var router = new HttpRouter();
            router.Add("ignore", e => Reply(e, "ignored"));
            router.Add("fast", e => Reply(e, "fast-reply"));
            string uri;
            using (Serve(router.HandleRequest, out uri))
            using (var client = new TcpClient())
            {
                client.Connect(new Uri(uri).Host, new Uri(uri).Port);
                var stream = client.GetStream();
                // The 5-byte body "hello" is never read by its handler. The server must still skip
                // those bytes to find the GET that follows.
                var requests = Encoding.ASCII.GetBytes("POST /ignore HTTP/1.1\r\nHost: a\r\nContent-Length: 5\r\n\r\nhello" +
                    "GET /fast HTTP/1.1\r\nHost: a\r\nConnection: close\r\n\r\n");
                stream.Write(requests, 0, requests.Length);
                stream.ReadTimeout = 10000;

                var text = new StreamReader(stream, Encoding.ASCII).ReadToEnd();
                Assert.True(text.IndexOf("ignored") > 0 && text.IndexOf("ignored") < text.IndexOf("fast-reply"), text);
            }
        }

        [Fact]
        public async Task WatchdogPageCountsUpAndAWatchdogThatCannotReachItFailsOnTheThirdError()
        {
            using (var served = new HttpWatchdog(p => null, () => { }, 1000, new string[0]))
            {
                var router = new HttpRouter(served.HandleRequest);
                string uri;
                using (Serve(router.HandleRequest, out uri))
                using (var client = new HttpClient())
                {
                    // The page count starts at 0 and rises by one with each request.
                    Assert.Contains("<body>0</body>", await client.GetStringAsync(uri + "watchdog.html"));
                    Assert.Contains("<body>1</body>", await client.GetStringAsync(uri + "watchdog.html"));
                }
            }

            // Binding to port 0 and then stopping leaves a port that nothing listens on, so every
            // watchdog request is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var attempts = 0;
            using (var failed = new ManualResetEventSlim())
            using (var watchdog = new HttpWatchdogFactory().Create(p =>
                {
                    // Interlocked guards the count in case the callback runs on a thread other
                    // than the test's.
                    Interlocked.Increment(ref attempts);
                    return "http://127.0.0.1:" + port + "/" + string.Join("/", p);
                }, () => { }, 10, new string[0]))
            {
                watchdog.Attach(failed.Set);
                watchdog.Start();
                // The failure must be signalled within ten seconds. After a short pause for any
                // late attempt, exactly three attempts show that the watchdog stopped at the third
                // error.
                Assert.True(failed.Wait(10000));
                Thread.Sleep(100);
                Assert.Equal(3, attempts);
            }
        }
    }
}
