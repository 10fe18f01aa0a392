// Stand-in of a player's credentials and OAuth services: per service of house.json "credentials" the username and
// password the app hands over (the device then reports itself logged in with the service's data from house.json, or for
// CalmRadio with what the service answered its sign-in for that user; its login signs in to the service as a device does
// and hands out the service's session), and per service of "oauth" the tokens the app sets, reported in the service
// status. A service the device lacks is answered too: each of its actions fails, as a device's action does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;

namespace Devices
{
    internal record PasswordCredentials(string Username, string Data) : IPasswordCredentials
    {
        public ECredentialsType Type => ECredentialsType.Password;
        public bool Active => true;
        public bool Enabled => true;
        public bool Available => true;
        public string Status => string.Empty;
    }

    internal record TokenState(string Id, bool IsLongLived) : ITokenState;
    internal record ServiceState(string Id, bool Visible, uint MaxNumberOfTokens, IEnumerable<ITokenState> Tokens) : IServiceState;
    internal record ServiceStatus(uint UpdateId, IEnumerable<IServiceState> Services) : IServiceStatus;

    internal class ProxyCredentials : Proxy, IProxyCredentials
    {
        private readonly Dictionary<string, CredentialsSubscription> iServices;

        public ProxyCredentials(Player aPlayer, JsonElement aServices) : base(aPlayer)
        {
            iServices = aServices.EnumerateObject().ToDictionary(s => s.Name, s => new CredentialsSubscription(aPlayer, s.Name, s.Value.GetString()));
        }

        public void Create(string aServiceId, Action<ICredentialsSubscription> aCallback) => iPlayer.Network.Schedule(() =>
        {
            aCallback(iServices.TryGetValue(aServiceId, out var subscription) ? subscription : new CredentialsSubscription(iPlayer, aServiceId, null));
        });
    }

    /// <summary>One service's credentials on the device; they outlive the app's subscriptions, so Dispose keeps them.</summary>
    internal class CredentialsSubscription : ICredentialsServiceSubscription
    {
        /// <summary>The sign-in a device makes per service (the request from its data, user name and password) and the reply's session field.</summary>
        private static readonly Dictionary<string, (Func<string, string, string, string> Uri, string Session)> kSignIns = new()
        {
            ["qobuz.com"] = ((data, user, password) => $"https://www.qobuz.com/api.json/0.2/user/login?app_id={data}&username={Uri.EscapeDataString(user)}&password="
                + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant(), "user_auth_token"),
            ["calmradio.com"] = ((data, user, password) => $"https://api.calmradio.com/get_token?username={Uri.EscapeDataString(user)}&password={Uri.EscapeDataString(password)}", "token"),
        };
        /// <summary>The services whose data on the device is their sign-in's answer for the user (CalmRadio's names the membership).</summary>
        private static readonly HashSet<string> kDataFromSignIn = new() { "calmradio.com" };
        private readonly Player iPlayer;
        private readonly string iServiceId;
        private readonly string iData;
        private readonly Watchable<ICredentials> iCredentials;
        private string iUsername = string.Empty;
        private string iPassword = string.Empty;

        public CredentialsSubscription(Player aPlayer, string aServiceId, string aData)
        {
            iPlayer = aPlayer;
            iServiceId = aServiceId;
            iData = aData;
            iCredentials = new Watchable<ICredentials>(aPlayer.Network, aServiceId, new PasswordCredentials(string.Empty, string.Empty));
        }

        public ECredentialsType Type => ECredentialsType.Password;
        public IWatchable<ICredentials> Credentials => iCredentials;

        public async Task Set(string aUsername, string aPassword)
        {
            AssertHasService();
            await Update(aUsername, aPassword, kDataFromSignIn.Contains(iServiceId) ? await SignIn(aUsername, aPassword) : iData);
        }

        public async Task Clear()
        {
            AssertHasService();
            await Update(string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// The session of the login: the one the service issues for the user name and password, or one of the device's own
        /// for a service it signs in to no further; without a password there is none.
        /// </summary>
        public async Task<string> Login()
        {
            AssertHasService();
            var (username, password) = await iPlayer.Run(() => iPassword == string.Empty ? throw new ProxyError(800, "Not logged in") : (iUsername, iPassword));
            if (!kSignIns.TryGetValue(iServiceId, out var signIn))
            {
                return "session-" + Guid.NewGuid().ToString("N");
            }
            return JsonDocument.Parse(await SignIn(username, password)).RootElement.GetProperty(signIn.Session).GetString();
        }

        public Task<string> ReLogin() => Login();
        public void Dispose() { }

        private Task Update(string aUsername, string aPassword, string aData) => iPlayer.Run(() =>
        {
            (iUsername, iPassword) = (aUsername, aPassword);
            iCredentials.Update(new PasswordCredentials(aUsername, aData));
        });

        /// <summary>The service's answer to the device's sign-in with the user name and password.</summary>
        private async Task<string> SignIn(string aUsername, string aPassword)
        {
            using (var client = new HttpClient(Cloud.Create()))
            using (var response = await client.GetAsync(kSignIns[iServiceId].Uri(iData, aUsername, aPassword)))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new ProxyError(802, "Login refused by " + iServiceId);
                }
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>An action on a service the device lacks (it has no data for it) fails.</summary>
        private void AssertHasService()
        {
            if (iData == null)
            {
                throw new ProxyError(801, "Unknown service " + iServiceId);
            }
        }
    }

    internal class ProxyOAuth : Proxy, IProxyOAuth
    {
        private const uint kMaxNumberOfTokens = 4;
        private readonly Dictionary<string, Dictionary<string, (string Token, bool IsLongLived)>> iTokens;
        private readonly Watchable<IServiceStatus> iServiceStatus;

        public ProxyOAuth(Player aPlayer, JsonElement aServiceIds) : base(aPlayer)
        {
            iTokens = aServiceIds.EnumerateArray().ToDictionary(s => s.GetString(), s => new Dictionary<string, (string, bool)>());
            iServiceStatus = new Watchable<IServiceStatus>(aPlayer.Network, "ServiceStatus", Status(0));
        }

        public IEnumerable<string> SupportedServiceIds => iTokens.Keys;
        public IWatchable<IServiceStatus> ServiceStatus => iServiceStatus;

        /// <summary>The status changes only when a token is new or other than the one held.</summary>
        public Task SetToken(string aServiceId, string aTokenId, string aToken, bool aIsLongLived) => Change(aServiceId, tokens =>
        {
            var changed = !tokens.TryGetValue(aTokenId, out var held) || held != (aToken, aIsLongLived);
            tokens[aTokenId] = (aToken, aIsLongLived);
            return changed;
        });

        public Task ClearShortLivedToken(string aServiceId, string aTokenId) => Change(aServiceId, tokens => tokens.Remove(aTokenId));
        public Task ClearLongLivedToken(string aServiceId, string aTokenId) => Change(aServiceId, tokens => tokens.Remove(aTokenId));

        private Task Change(string aServiceId, Func<Dictionary<string, (string, bool)>, bool> aChange) => iPlayer.Run(() =>
        {
            if (!iTokens.TryGetValue(aServiceId, out var tokens))
            {
                throw new ProxyError(801, "Unknown service " + aServiceId);
            }
            if (aChange(tokens))
            {
                iServiceStatus.Update(Status(iServiceStatus.Value.UpdateId + 1));
            }
        });

        private IServiceStatus Status(uint aUpdateId) => new ServiceStatus(aUpdateId, iTokens.Select(s =>
            new ServiceState(s.Key, true, kMaxNumberOfTokens, s.Value.Select(t => new TokenState(t.Key, t.Value.IsLongLived)).ToArray())).ToArray());
    }
}
