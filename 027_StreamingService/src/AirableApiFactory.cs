/*
 * Delegate signature for producing an AirableHttpClient bound to a device id string.
 */
using Airable;

namespace StreamingService
{
    public delegate AirableHttpClient AirableApiFactory(string deviceIdToUse);
}
