/*
 * Declares the browse-layer entry point. It resolves proxy media endpoints by id, exposes the
 * link-to manager, and handles streaming service login by service id.
 */
using CyreTro.Os.App;
using StreamingService;
using System;
using System.Threading.Tasks;

namespace bravarex.Core.Browse
{
    /// <summary>
    /// Extends IDisposable, so the owner must dispose it when browsing is torn down.
    /// </summary>
    public interface IBrowseManager : IDisposable
    {
        ILinkToManager LinkToManager { get; }

        IProxyMediaEndpoint MediaEndpoint(string mediaEndpointId);

        void OnServerReported();

        /// <summary>
        /// These queries run asynchronously and answer per service id whether any device, or the
        /// current login, meets the named condition.
        /// </summary>
        Task<bool> AnyDeviceCanLoginToService(string serviceId);

        Task<bool> AnyDeviceSupportsOAuth(string serviceId);

        Task<bool> AnyDeviceDoesNotSupportOAuth(string serviceId);

        Task<bool> IsServiceLoggedInWithOAuth(string serviceId);

        Task<bool> VerifyStreamingServiceCredentials(string serviceId, string username, string password);
        
        /// <summary>
        /// The selected-room, full-house and overwrite variants share a signature and differ only
        /// in scope, as their names show.
        /// </summary>
        Task LoginSelectedRoom(string serviceId, string username, string password);
        
        Task ReloginSelectedRoom(string serviceId);
        
        Task LoginFullHouse(string serviceId, string username, string password);

        Task LoginFullHouseOverwrite(string serviceId, string username, string password);

        /// <summary>
        /// Unlike the login calls, logout is synchronous and returns nothing.
        /// </summary>
        void Logout(string serviceId);

        /// <summary>
        /// Fetching the OAuth login URI is asynchronous; checking the redirect is synchronous.
        /// </summary>
        Task<string> GetOAuthLoginUriFor(string serviceId);

        /// <summary>
        /// Follows the Try pattern: the bool result reports whether the URI was accepted for that
        /// service.
        /// </summary>
        bool TryParseRedirectUriFor(string serviceId, Uri uri);
    }
}
