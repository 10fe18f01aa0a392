/*
 * Builds the Deezer Airable client by pairing the shared AirableClient with the "deezer" service
 * id and a Deezer context that holds the OAuth return URL.
 */
using meldaTo;

namespace Airable.V2.Deezer
{
    public static class Deezer
    {
        public const string kServiceId = "deezer";

        public static IAirableClient CreateClient(
            ILog log,
            string oauthLoginReturnUrl,
            AirableHttpClient airableClient)
        {
            return new AirableClient(
                log,
                kServiceId,
                airableClient,
                new DeezerClientContext(oauthLoginReturnUrl));
        }
    }
}
