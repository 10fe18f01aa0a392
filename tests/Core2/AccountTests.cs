/*
 * Tests sign-in and cloud device associations against a local AccountServer reached through
 * LoopbackClients. The constructor wires AccountManager and CloudAssociationsManager into
 * AccountMiddleware. It builds a store whose reducer runs only the Account part of AppState
 * through AccountReducer and copies every other part unchanged. The test class itself is the
 * account settings the reducer writes to. SignIn does what a browser would: it posts the
 * credentials to the auth page, reads the code from the redirect, and exchanges it for tokens
 * before dispatching the login.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core;
using bravarex.Core.Account;
using bravarex.Core.Account.Store;
using bravarex.Core.Account.Watchers;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.DeviceAssociation;
using CyreTro.Os.JalleNex.Endpoint;
using CyreTro.Os.JalleNex.Socket;
using CyreTro.Os.Support;
using MvvmCross;
using CyreTro.Os.JalleNex.Authentication;
using Redux;
using Servers;
using Tests.Clients;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Core2
{
    /// <summary>The app's sign-in (AccountManager, AccountMiddleware, AccountReducer) and cloud associations, against the account stand-in and the simulated house.</summary>
    [Collection("Mvx")]
    public class AccountTests : IAccountSettings, IDisposable
    {
        private readonly AccountServer iServer = new AccountServer();
        private readonly TestThread iThread = new TestThread();
        private readonly LoopbackClients iClients;
        private readonly AccountManager iAccount;
        private readonly CloudAssociationsManager iAssociations;
        private readonly Store<AppState> iStore;

        public AccountTests()
        {
            iClients = new LoopbackClients(iServer);
            iAccount = new AccountManager(iThread, iClients, new meldaTo.Log(), null, false);
            var reducer = new AccountReducer(this);
            iAssociations = new CloudAssociationsManager(iClients, new meldaTo.Log(), false);
            // The middleware reaches the store through a lambda because iStore is assigned only on
            // the next line.
            var middleware = new AccountMiddleware(iAccount, iAssociations, () => iStore);
            // Each slice of AppState except Account is passed through as it is, so only the
            // Account part changes on each action.
            iStore = new Store<AppState>((s, a) => new AppState(s.House, s.SelectedRoom, s.Browse, s.Search, s.Queue, s.Settings, s.Navigation,
                reducer.Reduce(s.Account, a), s.Onboarding, s.NCSI, s.DeviceUpdates, s.ReviewPrompt), new AppState(), middleware.Dispatch);
            iAccount.Subscribe(iStore);
        }

        public void Dispose()
        {
            iAccount.Dispose();
            iThread.Dispose();
            iServer.Dispose();
        }

        /// <summary>
        /// Written by AccountReducer through IAccountSettings; the first test compares its access
        /// token with the one held in the store.
        /// </summary>
        public LinnAccountState LinnAccount { get; set; }
        public AccountState ToState() => new AccountState();

        /// <summary>
        /// Supplies plain client web sockets to the SocketManager.
        /// </summary>
        private class WebSockets : IClientWebSocketFactory { public ClientWebSocket Create() => new ClientWebSocket(); }

        /// <summary>
        /// Unlike the house helpers, this polls for up to 10 seconds and then asserts the condition
        /// once more, so a condition met at the very end still passes.
        /// </summary>
        private static void WaitFor(Func<bool> aCondition)
        {
            var clock = Stopwatch.StartNew();
            while (!aCondition() && clock.Elapsed < TimeSpan.FromSeconds(10)) Thread.Sleep(10);
            Assert.True(aCondition(), "timed out");
        }

        /// <summary>
        /// Returns null when the store has no association entry for this id.
        /// </summary>
        private ECloudAssociationState? Association(string aId) => iStore.GetState().Account.CloudAssociations.TryGetValue(aId, out var a) ? a.DeviceState : null;

        private async Task SignIn()
        {
            // The sign-in page the app opens: the user's email and password sign in, and the stand-in redirects back with a code.
            var page = AccountManager.CreateAuthUrl("csrf");
            string code;
            // Redirects are not followed, so the code can be read from the Location header of the
            // first response.
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                // The auth URL keeps its path and query, but its scheme, host and port are
                // replaced with the local server's.
                var redirect = await browser.PostAsync(new UriBuilder(page) { Scheme = "http", Host = "127.0.0.1", Port = iServer.BaseUri.Port }.Uri,
                    new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "listener@mail.example", ["password"] = "listen-2-music" }));
                // The same csrf value given to CreateAuthUrl is passed here, together with the
                // app's redirect URL.
                code = AuthenticationEndpointHelper.ParseAuthRedirectForAccessCode(redirect.Headers.Location, "csrf", AccountManager.kLinnAccountRedirectUrl, true);
            }

            // As AuthViewModel's redirect command: the code is exchanged and the login dispatched.
            var tokens = await iAccount.GetRefreshToken(code);
            iStore.Dispatch(new LinnAccountLogin(tokens.AccessToken, tokens.RefreshToken));
        }

        [Fact]
        public async Task SignedInUserShowsInTheAccountState()
        {
            await SignIn();

            WaitFor(() => iStore.GetState().Account.LinnAccount.Email == "listener@mail.example");
            Assert.Equal(iStore.GetState().Account.LinnAccount.AccessToken, LinnAccount.AccessToken);
            Assert.True(iAccount.JalleNexAuthentication.Status.Value.IsLoggedIn);
        }

        [Fact]
        public async Task HouseProductsAreJoinedWithTheAccountsDevices()
        {
            // CloudAssociationsManager and its watchers dispatch to the store in MvvmCross' container: this one for the test.
            var log = new meldaTo.Log();
            // Whatever store and log the container holds now are saved, so they can be put back at
            // the end.
            Mvx.IoCProvider.TryResolve(out IStore<AppState> appStore);
            Mvx.IoCProvider.TryResolve(out meldaTo.ILog appLog);
            Mvx.IoCProvider.RegisterSingleton<IStore<AppState>>(iStore);
            Mvx.IoCProvider.RegisterSingleton<meldaTo.ILog>(log);
            using (var network = new TopologyNetwork(iThread, 100, log))
            using (var topology = new Topology1(network, log))
            using (var injector = new InjectorAll(log, false))
            using (var sockets = new SocketManager(iAccount.JalleNexAuthentication, new SocketSessionsEndpoint(log, iClients), new WebSockets(), "https://api.vendor.example", "wss://api.vendor.example", log))
            {
                var watcher = new CloudAssociationListWatcher(topology, iClients, iAccount.JalleNexAuthentication, log, iAssociations, sockets);
                var products = new InjectorAllWatcherService("av.cyretro.org", "Product", 1, log, network.Add, network.Remove);
                injector.AddWatcher(products);
                await SignIn();

                // Each of the three ids should settle in a different state: associated to the
                // current user, not associated, and device not present.
                WaitFor(() => Association("MDSM-0002") == ECloudAssociationState.AssociatedToCurrentUser && Association("KDSM-0001") == ECloudAssociationState.NotAssociated
                    && Association("1000-0002") == ECloudAssociationState.DeviceNotPresent);
                injector.RemoveWatcher(products);
                watcher.Dispose();
            }
            // Puts back the saved registrations wherever there were any.
            if (appStore != null) Mvx.IoCProvider.RegisterSingleton(appStore);
            if (appLog != null) Mvx.IoCProvider.RegisterSingleton(appLog);
        }
    }
}
