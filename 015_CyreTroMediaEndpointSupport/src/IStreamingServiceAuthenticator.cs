using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// T fixes the concrete credential type returned by Login, while Logout accepts any
    /// credentials.
    /// </summary>
    public interface IStreamingServiceAuthenticator<T> where T: IStreamingServiceCredentials
    {
        /// <summary>
        /// Login as a user to the streaming service.
        /// </summary>
        /// <returns>Credentials for login.</returns>
        Task<T> Login(CancellationToken aCancellationToken);

        /// <summary>
        /// Logout of the streaming service.
        /// </summary>
        Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken);
    }
}
