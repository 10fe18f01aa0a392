/*
 * Holds an authenticated flag and a user auth token as plain settable properties.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    public class QobuzCredentials : IStreamingServiceCredentials
    {
        public bool IsAuthenticated { get; set; }

        public string UserAuthToken { get; set; }
    }
}
