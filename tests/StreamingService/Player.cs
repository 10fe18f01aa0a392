using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace Tests.StreamingService
{
    /// <summary>
    /// Test device: a room whose one source sits on a device offering the credentials service (with the TuneIn login
    /// data it keeps once given a username and password) and the OAuth service (listing the tokens the app sets).
    /// </summary>
    public class Player : IProxyCredentials, IProxyOAuth, ITopologyGroup, ITopologySource
    {
        private readonly IWatchableThread thread;

        public Player(IWatchableThread thread, string sourceType)
        {
            this.thread = thread;
            Type = sourceType;
            Credentials = new Subscription(thread);
            CredentialsService = new Watchable<INeverNull<IProxyCredentials>>(thread, "credentials", new NeverNull<IProxyCredentials>(this));
            OAuthService = new Watchable<INeverNull<IProxyOAuth>>(thread, "oauth", new NeverNull<IProxyOAuth>(this));
            ServiceStatus = new Watchable<IServiceStatus>(thread, "status", new Status(Enumerable.Empty<ITokenState>()));
            Room = DispatchProxy.Create<IStandardRoom, RoomProxy>();
            ((RoomProxy)(object)Room).Sources = new Watchable<IEnumerable<ITopologySource>>(thread, "sources", new ITopologySource[] { this });
        }

        public IStandardRoom Room { get; }
        public Subscription Credentials { get; }
        public List<string> Tokens { get; } = new List<string>();

        public IDevice Device => null;
        public string Udn => "sim";
        public uint Index => 0;
        public string Name => Type;
        public string Type { get; }
        public string SystemName => Type;
        public bool Visible => true;
        public ITopologyGroup Group => this;
        public void Select() { }
        public IEnumerable<string> Attributes => Enumerable.Empty<string>();
        public IWatchable<ITopologySource> GroupSource => null;
        public bool HasTransport => true;
        public bool HasOAuthService => true;
        public bool HasCredentialsService => true;
        public IWatchable<INeverNull<IProxyOAuth>> OAuthService { get; }
        public IWatchable<INeverNull<IProxyCredentials>> CredentialsService { get; }
        public IEnumerable<string> SupportedServiceIds => new[] { "tidalhifi.com" };
        public IWatchable<IServiceStatus> ServiceStatus { get; }

        public void Create(string aServiceId, Action<ICredentialsSubscription> aCallback) => aCallback(Credentials);

        public Task SetToken(string aServiceId, string aTokenId, string aToken, bool aIsLongLived)
        {
            Tokens.Add(aTokenId);
            return Task.CompletedTask;
        }

        public Task ClearShortLivedToken(string aServiceId, string aTokenId) => Task.CompletedTask;
        public Task ClearLongLivedToken(string aServiceId, string aTokenId) => Task.CompletedTask;
        public void Dispose() { }

        /// <summary>The device's TuneIn credentials: once set it logs in and keeps the account name and partner id.</summary>
        public class Subscription : ICredentialsServiceSubscription
        {
            private readonly IWatchableThread thread;
            private readonly Watchable<ICredentials> credentials;

            public Subscription(IWatchableThread thread)
            {
                this.thread = thread;
                credentials = new Watchable<ICredentials>(thread, "tunein.com", new Password(string.Empty, string.Empty));
            }

            public ECredentialsType Type => ECredentialsType.Password;
            public IWatchable<ICredentials> Credentials => credentials;
            public Task<string> Login() => Task.FromResult("ok");
            public Task<string> ReLogin() => Login();
            public void Dispose() { }

            public Task Set(string aUsername, string aPassword) => Update(aUsername, "{\"username\": \"" + aUsername + "\", \"partnerId\": \"test-partner\"}");

            public Task Clear() => Update(string.Empty, string.Empty);

            private Task Update(string username, string data)
            {
                thread.Schedule(() => credentials.Update(new Password(username, data)));
                return Task.CompletedTask;
            }
        }

        private class Password : IPasswordCredentials
        {
            public Password(string username, string data) { Username = username; Data = data; }
            public ECredentialsType Type => ECredentialsType.Password;
            public bool Active => true;
            public bool Enabled => true;
            public bool Available => true;
            public string Username { get; }
            public string Data { get; }
            public string Status => string.Empty;
        }

        private class Status : IServiceStatus, IServiceState
        {
            public Status(IEnumerable<ITokenState> tokens) { Tokens = tokens; }
            public uint UpdateId => 1;
            public IEnumerable<IServiceState> Services => new[] { this };
            public string Id => "tidalhifi.com";
            public bool Visible => true;
            public uint MaxNumberOfTokens => 4;
            public IEnumerable<ITokenState> Tokens { get; }
        }

        public class RoomProxy : DispatchProxy
        {
            public IWatchable<IEnumerable<ITopologySource>> Sources { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == "get_Sources" ? Sources : throw new NotSupportedException(targetMethod.Name);
        }
    }
}
