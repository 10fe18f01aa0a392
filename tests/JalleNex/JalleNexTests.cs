/*
 * Exercises the cloud account client end to end against a local account server. It covers sign-in
 * through the authorize page, token login and renewal, scope checks, forged tokens, account
 * deletion and the listing of associated devices. Every test gets a new server, TestThread, log
 * and crash-report collector. Authentication does its work on the thread and reports token
 * problems to the collector instead of throwing to the test. Dispose stops authentication before
 * the thread it schedules on, and then the server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.Authentication;
using CyreTro.Os.JalleNex.DeviceAssociation;
using CyreTro.Os.JalleNex.Endpoint;
using CyreTro.Os.JalleNex.Socket;
using meldaTo;
using Servers;
using Tests.Clients;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.JalleNex
{
    /// <summary>The cloud account client as AccountManager and App join it, against the account stand-in.</summary>
    public partial class JalleNexTests : IDisposable
    {
        private const string kRedirect = "https://www.vendor.example/signin-oidc";
        /// <summary>
        /// The scopes asked for at sign-in are the same ones the validator checks tokens for.
        /// </summary>
        private static readonly string[] kScopes = { JwtScope.kAssociationManagement, JwtScope.kListPlaylists, JwtScope.kReadPlaylists, JwtScope.kModifyPlaylists, JwtScope.kModifySessions };
        private readonly AccountServer server = new AccountServer();
        private readonly TestThread thread = new TestThread();
        private readonly Log log = new Log();
        private readonly CrashReports crashReports = new CrashReports();
        private readonly LoopbackClients clients;
        private readonly TokenEndpoint tokenEndpoint;
        private readonly JalleNexAuthentication authentication;

        public JalleNexTests()
        {
            clients = new LoopbackClients(server);
            tokenEndpoint = new TokenEndpoint(new Uri("https://www.vendor.example/auth/connect/token"), clients, "YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET", kRedirect, log);
            authentication = new JalleNexAuthentication(thread, tokenEndpoint,
                new UserInfoEndpoint(new Uri("https://www.vendor.example/auth/connect/userinfo"), clients, log), new BearerTokenValidator(kScopes, log), log, crashReports);
        }

        public void Dispose()
        {
            authentication.Dispose();
            thread.Dispose();
            server.Dispose();
        }

        // The sign-in page in the browser: the user's email and password sign in, and the stand-in redirects back with a code.
        private async Task<RefreshTokenResponse> SignIn(string email, string password = "listen-2-music")
        {
            // The state value "csrf" goes into the authorize URL and is checked again when the
            // redirect is parsed.
            var page = AuthenticationEndpointHelper.CreateAuthEndpointUrl("https://www.vendor.example/auth/connect/authorize", "csrf", "YOUR_CLIENT_ID", kRedirect, true, Guid.NewGuid(), kScopes);
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                // Only the scheme, host and port are rewritten, so the page's path and query reach
                // the local server; redirects are not followed so the Location header that carries
                // the code can be read.
                var redirect = await browser.PostAsync(new UriBuilder(page) { Scheme = "http", Host = "127.0.0.1", Port = server.BaseUri.Port }.Uri,
                    new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["password"] = password }));
                var code = AuthenticationEndpointHelper.ParseAuthRedirectForAccessCode(redirect.Headers.Location, "csrf", kRedirect, true);
                // The code is exchanged for the access and refresh tokens.
                return await tokenEndpoint.GetRefreshToken(code, CancellationToken.None);
            }
        }

        private static async Task Until(Func<bool> condition)
        {
            // Polls every 20 ms for up to 500 rounds, about 10 seconds, then asserts once more so
            // a condition that never holds fails the test.
            for (var i = 0; i < 500 && !condition(); i++) await Task.Delay(20);
            Assert.True(condition());
        }

        [Fact]
        public async Task SignedInUserIsLoggedIn()
        {
            var tokens = await SignIn("listener@mail.example");
            authentication.Login(tokens.AccessToken, tokens.RefreshToken);

            await Until(() => authentication.Status.Value.IsLoggedIn);
            Assert.Equal("listener@mail.example", authentication.Status.Value.Email);
            Assert.Equal("users/6a1f0c2e-5b7d-4c1a-9e3f-2d8b7a4c9e10", authentication.Status.Value.UserId);
            Assert.False(authentication.Status.Value.IsStaffAccount);
        }

        [Fact]
        public async Task ExpiredTokenIsRenewedAtLogin()
        {
            // A negative lifetime issues a token that expired a minute before it was made; the
            // lifetime is put back before login so the renewed token is valid.
            server.AccessTokenLifetime = TimeSpan.FromSeconds(-60);
            var expired = await SignIn("listener@mail.example");
            server.AccessTokenLifetime = TimeSpan.FromHours(1);

            authentication.Login(expired.AccessToken, expired.RefreshToken);

            await Until(() => authentication.Status.Value.IsLoggedIn);
            Assert.NotEqual(expired.AccessToken, authentication.Status.Value.BearerToken);
            Assert.NotEqual(expired.RefreshToken, authentication.Status.Value.RefreshToken);
            // The expired token is reported exactly once while login renews it.
            Assert.IsType<InvalidTokenException>(crashReports.Reported.Single());
        }

        [Fact]
        public async Task TokenWithoutNeededScopesIsRefused()
        {
            // This account's tokens lack the scopes the validator needs.
            var tokens = await SignIn("staff@vendor.example", "staff-only");
            authentication.Login(tokens.AccessToken, tokens.RefreshToken);

            await Until(() => crashReports.Reported.Count > 0);
            Assert.IsType<InvalidTokenScopesException>(crashReports.Reported.Single());
            // The status is read on the authentication thread, after the report shows that the
            // check has run.
            thread.Execute(() => Assert.False(authentication.Status.Value.IsLoggedIn));
        }

        [Fact]
        public async Task ForgedTokenIsRefused()
        {
            // One extra character makes the token fail validation at both the user-info and the
            // socket endpoints.
            var forged = (await SignIn("listener@mail.example")).AccessToken + "x";
            var userInfo = new UserInfoEndpoint(new Uri("https://www.vendor.example/auth/connect/userinfo"), clients, log);

            await Assert.ThrowsAsync<InvalidTokenException>(() => userInfo.GetUserInfo(forged, CancellationToken.None));
            await Assert.ThrowsAsync<InvalidTokenException>(() => new SocketSessionsEndpoint(log, clients).Connect(new Uri("https://api.vendor.example/sockets/sessions"), forged, CancellationToken.None));
        }

        [Fact]
        public async Task AccountIsDeleted()
        {
            var token = (await SignIn("listener@mail.example")).AccessToken;
            var deletion = new lorbeTor.JalleNex.Authentication.AccountDeletionEndpoint(clients, log);

            // After deletion, the same access token is refused.
            Assert.True(await deletion.DeleteAccount(token, "6a1f0c2e-5b7d-4c1a-9e3f-2d8b7a4c9e10", CancellationToken.None));
            await Assert.ThrowsAsync<InvalidTokenException>(() => new UserInfoEndpoint(new Uri("https://www.vendor.example/auth/connect/userinfo"), clients, log).GetUserInfo(token, CancellationToken.None));
        }

        [Fact]
        public async Task AssociatedDevicesAreListed()
        {
            using (var listener = new AssociatedDevicesSocketListener(thread, clients, authentication, new SocketMessageFactory(), new Subject<WebSocketMessage>(), log))
            {
                var tokens = await SignIn("listener@mail.example");
                authentication.Login(tokens.AccessToken, tokens.RefreshToken);

                await Until(() => listener.Devices.Value.Count() == 2);
                var kitchen = listener.Devices.Value.Single(d => d.Name == "Kitchen");
                Assert.Equal(("1000-0002", "Selekt DSM", "User"), (kitchen.SerialNumber, kitchen.ModelName, kitchen.DeviceType));

                await kitchen.Disassociate();
                // CheckNow triggers a fresh fetch, so the removal shows in the listener's devices.
                listener.CheckNow();

                Assert.False(server.HasDevice("1000-0002"));
                await Until(() => listener.Devices.Value.Select(d => d.Name).SequenceEqual(new[] { "Living Room" }));
            }
        }

        private class CrashReports : linnCrashReport.Interfaces.ICrashReport
        {
            /// <summary>
            /// A concurrent queue is used because reports are added on the authentication thread
            /// while the test polls the count.
            /// </summary>
            public ConcurrentQueue<Exception> Reported { get; } = new ConcurrentQueue<Exception>();
            public Func<IDictionary<string, string>> AdditionalLogs { get; set; }
            public void AddSentryService() { }
            public void ReportException(Exception aException) => Reported.Enqueue(aException);
            public Task<string> TryGetLastCrashReportData() => Task.FromResult<string>(null);
        }
    }
}
