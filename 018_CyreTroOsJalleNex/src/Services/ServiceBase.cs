/*
 * Gives services the configured HttpClient with a Bearer authorization header taken from the
 * configuration's token, and refuses with an exception when no token is present.
 */
using CyreTro.Os.JalleNex.Authentication;
using System.Net.Http;
using System.Net.Http.Headers;

namespace CyreTro.Os.JalleNex.Services
{
    public class ServiceBase: IService
    {
        public ServiceConfiguration configuration { get; private set; }

        public ServiceBase(ServiceConfiguration configuration)
        {
            this.configuration = configuration;
        }

        protected virtual HttpClient ConfigureHttpClient()
        {
            var httpClient = configuration.HttpClient;
            // Null and empty tokens both throw before the header is touched, so the client keeps
            // whatever authorization header it already had.
            if (string.IsNullOrEmpty(configuration.BearerToken))
            {
                throw new InvalidTokenException();
            }
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", configuration.BearerToken);
            return httpClient;
        }
    }
}
