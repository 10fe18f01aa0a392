/*
 * A streaming service that supports login and exposes watchable state, status, default username
 * and credentials.
 */
using CyreTro.Os.App;
using StreamingService;
using System.Threading.Tasks;

namespace bravarex.Core.Browse
{
    public interface IServiceWithAuthentication : IService
    {
        /// <summary>
        /// Separate from the inherited ServiceId, so implementers provide both values.
        /// </summary>
        string Id { get; }

        IWatchable<EStreamingServiceState> State { get; }

        IWatchable<string> Status { get; }

        IWatchable<string> DefaultUsername { get; }

        /// <summary>
        /// Wrapped in INeverNull, so watchers always get a wrapper even when no credentials are
        /// set.
        /// </summary>
        IWatchable<INeverNull<ICredentials>> CurrentCredentials { get; }
        
        Task Relogin();
        
        Task Login(string username, string password);

        /// <summary>
        /// Returns a bool verdict on the credentials, while Login returns only a Task.
        /// </summary>
        Task<bool> Verify(string username, string password);

        Task Logout();
    }
}
