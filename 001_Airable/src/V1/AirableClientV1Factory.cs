
/*
 * Builds V1 Airable clients by pairing a new AirableClient with a fresh AirableClientContextV1, so
 * every call gets its own context. The shorter overload passes the service id as the service
 * endpoint too, so id "x" also yields endpoint "x".
 */
namespace Airable.V1
{
    public static class AirableClientV1Factory
    {
        public static IAirableClient CreateClient(meldaTo.ILog log, string serviceId, AirableHttpClient airableClient)
        {
            return DoCreateClient(log, serviceId, serviceId, airableClient);
        }

        public static IAirableClient CreateClient(meldaTo.ILog log, string serviceId, string serviceEndpoint, AirableHttpClient airableClient)
        {
            return DoCreateClient(log, serviceId, serviceEndpoint, airableClient);
        }

        private static IAirableClient DoCreateClient(meldaTo.ILog log, string serviceId, string serviceEndpoint, AirableHttpClient airableClient)
        {
            return new AirableClient(log, serviceId, serviceEndpoint, airableClient, new AirableClientContextV1());
        }
    }
}
