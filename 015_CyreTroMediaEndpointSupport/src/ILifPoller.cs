using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// This interface defines a mechanism in which we can request a new token using LiF authentication flow.
    /// This is a long running method, and may often fail.
    /// </summary>
    public interface ILifPoller
    {
        /// <summary>
        /// Polls the service until a new token is delivered. The result of this method is guaranteed to be
        /// non-null.
        /// </summary>
        /// <returns>The job that performs this work.</returns>
        Task<OAuthToken> Poll();
    }
}
