using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core;
using bravarex.Core.Account;
using bravarex.Core.Account.Store;
using CyreTro.Os.JalleNex.Authentication;
using Redux;
using Servers;
using Tests.Clients;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Core2
{
    /// <summary>The app's sign-in: AccountManager, AccountMiddleware and AccountReducer against the account stand-in.</summary>
    public class AccountTests : IAccountSettings, IDisposable
    {
        private readonly AccountServer iServer = new AccountServer();
        private readonly TestThread iThread = new TestThread();
        private readonly AccountManager iAccount;
        private readonly Store<AppState> iStore;

        public AccountTests()
        {
            iAccount = new AccountManager(iThread, new LoopbackClients(iServer), new meldaTo.Log(), null, false);
            var reducer = new AccountReducer(this);
            var middleware = new AccountMiddleware(iAccount, null, () => iStore);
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

        public LinnAccountState LinnAccount { get; set; }
        public AccountState ToState() => new AccountState();

        [Fact]
        public async Task SignedInUserShowsInTheAccountState()
        {
            // The sign-in page the app opens: the stand-in signs the user in and redirects back with a code.
            var page = AccountManager.CreateAuthUrl("csrf") + "&login_hint=listener@mail.example";
            string code;
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var redirect = await browser.GetAsync(new UriBuilder(page) { Scheme = "http", Host = "127.0.0.1", Port = iServer.BaseUri.Port }.Uri);
                code = AuthenticationEndpointHelper.ParseAuthRedirectForAccessCode(redirect.Headers.Location, "csrf", AccountManager.kLinnAccountRedirectUrl, true);
            }

            var tokens = await iAccount.GetRefreshToken(code);
            iStore.Dispatch(new LinnAccountLogin(tokens.AccessToken, tokens.RefreshToken));

            var clock = Stopwatch.StartNew();
            while (iStore.GetState().Account.LinnAccount.Email != "listener@mail.example" && clock.Elapsed < TimeSpan.FromSeconds(5)) Thread.Sleep(10);
            Assert.Equal("listener@mail.example", iStore.GetState().Account.LinnAccount.Email);
            Assert.Equal(tokens.AccessToken, LinnAccount.AccessToken);
            Assert.True(iAccount.JalleNexAuthentication.Status.Value.IsLoggedIn);
        }
    }
}
