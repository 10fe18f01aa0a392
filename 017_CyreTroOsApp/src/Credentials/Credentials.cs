using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public enum ECredentialsType
    {
        Password,
        OAuth
    }

    /// <summary>A service's login state as the device reports it.</summary>
    public interface ICredentials
    {
        ECredentialsType Type { get; }
        bool Active { get; }
        bool Enabled { get; }
        bool Available { get; }
        string Username { get; }
    }

    /// <summary>Data is the service's login data (empty when not logged in); Status is the device's text about the login.</summary>
    public interface IPasswordCredentials : ICredentials
    {
        string Data { get; }
        string Status { get; }
    }

    public interface ICredentialsSubscription : IDisposable
    {
        ECredentialsType Type { get; }
        IWatchable<ICredentials> Credentials { get; }
        Task Clear();
    }

    /// <summary>Set hands the device a username and password; Login and ReLogin give the service's login result.</summary>
    public interface ICredentialsServiceSubscription : ICredentialsSubscription
    {
        Task Set(string aUsername, string aPassword);
        Task<string> Login();
        Task<string> ReLogin();
    }

    public interface IOAuthCredentialsSubscription : ICredentialsSubscription
    {
        Task<string> GetAccessToken(CancellationToken aCancellationToken, bool aForceRefresh = false);
    }

    public interface ITokenState
    {
        string Id { get; }
        bool IsLongLived { get; }
    }

    public interface ICookie
    {
        string Name { get; }
        string Domain { get; }
        string Path { get; }
        bool Secure { get; }
        bool HttpOnly { get; }
    }
}

namespace CyreTro.Os.App.WebSockets
{
    public enum EWebSocketMessageType
    {
        Text,
        Binary,
        Close
    }
}
