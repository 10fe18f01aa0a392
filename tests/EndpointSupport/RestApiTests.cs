/*
 * Runs the REST client against a local HttpListener whose routes are set up in the constructor,
 * and checks typed results, the ETag header and how error statuses come back. Each test instance
 * gets its own listener on a free loopback port. Dispose shuts down the client and then the
 * listener.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using meldaTo;
using Xunit;

namespace Tests.EndpointSupport
{
    public class RestApiTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly RestApi api;

        /// <summary>Answers /status/{code} with that status; /albums/{id} with the album as JSON and an ETag.</summary>
        public RestApiTests()
        {
            // Binding to port 0 lets the system pick a free port, and the probe is stopped at once
            // so the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // A path such as /albums/42 splits into "albums" and "42"; only the first
                    // segment chooses the route, so any first segment other than "status" gets the
                    // album answer.
                    var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                    if (segments[0] == "status")
                    {
                        context.Response.StatusCode = int.Parse(segments[1]);
                    }
                    else
                    {
                        context.Response.Headers["ETag"] = "\"v7\"";
                        // The body echoes the id segment and the title query value, so the typed
                        // test can see that both the URL segment and the query string reached the
                        // server.
                        var body = Encoding.UTF8.GetBytes($"{{\"id\":\"{segments[1]}\",\"title\":\"{context.Request.QueryString["title"]}\"}}");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            });
            api = new RestApi(baseUrl, new Log(), "test", new HttpClient());
        }

        private class Album { public string Id { get; set; } public string Title { get; set; } }

        [Fact]
        public async Task TypedRequestGivesDataAndETag()
        {
            var request = RestRequest.Get().WithUrl("albums/{id}").AddUrlSegment("id", 42).AddQueryString("title", "Blue Train");

            var response = await api.Execute<Album>(request, CancellationToken.None);

            // The lower-case JSON keys are expected to fill the Id and Title properties, and the
            // id 42 comes back as the string "42".
            Assert.Equal("Blue Train", response.Data.Title);
            Assert.Equal("42", response.Data.Id);
            Assert.Equal("\"v7\"", response.ETag);
        }

        [Theory]
        [InlineData(401, typeof(RestAuthenticationError))]
        [InlineData(404, typeof(NotFoundError))]
        [InlineData(412, typeof(RestConcurrencyViolationError))]
        [InlineData(500, typeof(RestError))]
        public async Task ErrorStatusesMapToErrors(int status, Type error)
        {
            var ex = await Record.ExceptionAsync(() => api.ExecuteRaw(RestRequest.Get().WithUrl("status/" + status), CancellationToken.None));

            // GetBaseException unwraps any wrapping exceptions, and IsType needs the exact type,
            // so a 500 must give RestError itself and not a subclass.
            Assert.IsType(error, ex.GetBaseException());
        }

        [Fact]
        public async Task AnUntypedRequestsErrorStatusReachesTheCaller()
        {
            var ex = await Record.ExceptionAsync(() => api.Execute(RestRequest.Get().WithUrl("status/404"), CancellationToken.None));

            // Unlike the ExecuteRaw checks, the error from Execute is compared without unwrapping.
            Assert.IsType<NotFoundError>(ex);
        }

        [Fact]
        public async Task UncheckedStatusIsReturned()
        {
            // Passing false asks for the status not to be checked, so a 400 comes back as a
            // response rather than as an error.
            var response = await api.ExecuteRaw(RestRequest.Get().WithUrl("status/400"), CancellationToken.None, false);

            Assert.False(response.WasSuccess);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        public void Dispose()
        {
            api.Dispose();
            listener.Close();
        }
    }
}
