/*
 * Builds AirableHttpClient instances for two API generations. Each of the four public methods
 * fixes a base URL and a credential constant from Secrets, then hands off to CreateV1 or CreateV2.
 * Both helpers ask the supplied IHttpClientFactory for an HttpClient on every call, wrap the
 * endpoint details in a version-specific context object, and give a deserializer to the client.
 * The V1 path builds its own AirableObjectDeserializerV1, while the V2 path takes its deserializer
 * from the caller, so both V2 entry points choose DeezerObjectDeserializer.
 */
using Airable;
using Airable.V1;
using Airable.V2;
using Airable.V2.Deezer;
using CyreTro.Os.App.HttpClients;
using AirableDeviceDescriptionV1 = Airable.V1.AirableDeviceDescription;
using AirableDeviceDescriptionV2 = Airable.V2.AirableDeviceDescription;


namespace StreamingService.Airable
{
    public static class AirableRestApiFactory
    {
        //Deezer staging endpoint
        public static AirableHttpClient CreateDeezerStagingApiV2(meldaTo.ILog log, IHttpClientFactory httpClientFactory, AirableDeviceDescriptionV2 deviceDescription)
        {
            return CreateV2(log, httpClientFactory, deviceDescription, new DeezerObjectDeserializer(), "https://0000000000.airable.io", Secrets.kAirableStagingSecret);
        }

        //Deezer Production endpoint
        public static AirableHttpClient CreateDeezerProductionApiV2(meldaTo.ILog log, IHttpClientFactory httpClientFactory, AirableDeviceDescriptionV2 deviceDescription)
        {
            return CreateV2(log, httpClientFactory, deviceDescription, new DeezerObjectDeserializer(), "https://YOUR_AIRABLE_PRODUCTION_ID.airable.io", Secrets.kAirableProductionSecret);
        }

        /// <summary>
        /// Uses the V1 device description type, so the deserializer is fixed by CreateV1 and cannot
        /// be chosen by the caller.
        /// </summary>
        public static AirableHttpClient CreateProductionApi(meldaTo.ILog log, IHttpClientFactory httpClientFactory, AirableDeviceDescriptionV1 deviceDescription)
        {
            return CreateV1(log, httpClientFactory, deviceDescription, "https://YOUR_AIRABLE_DEV_ID.airable.io", Secrets.kAirableClientId);
        }

        public static AirableHttpClient CreateStagingApi(meldaTo.ILog log, IHttpClientFactory httpClientFactory, AirableDeviceDescriptionV1 deviceDescription)
        {
            return CreateV1(log, httpClientFactory, deviceDescription, "https://meta.airable.io", Secrets.kAirableStagingClientId);
        }

        /// <summary>
        /// The string in secretToUse is stored only in the V1 context, together with the log and
        /// device description.
        /// </summary>
        private static AirableHttpClient CreateV1(meldaTo.ILog log, IHttpClientFactory httpClientFactory, AirableDeviceDescriptionV1 deviceDescription, string baseUrl, string secretToUse)
        {
            var client = httpClientFactory.CreateClient();
            var deserializer = new AirableObjectDeserializerV1();
            // The context and the client share one deserializer instance, so the request side and
            // the response side decode with the same object.
            var context = new AirableHttpClientContextV1(baseUrl, secretToUse, log, deviceDescription, deserializer);
            return new AirableHttpClient(client, context, deserializer);
        }

        /// <summary>
        /// The caller owns the choice of deserializer. The V2 context receives only the URL, the
        /// credential string and the device description, so decoding is left entirely to
        /// objectDeserializer.
        /// </summary>
        private static AirableHttpClient CreateV2(meldaTo.ILog log, IHttpClientFactory httpClientFactory, AirableDeviceDescriptionV2 deviceDescription, IAirableObjectDeserializer objectDeserializer, string baseUrl, string secretToUse)
        {
            var client = httpClientFactory.CreateClient();
            var context = new AirableHttpClientContextV2(baseUrl, secretToUse, deviceDescription);
            return new AirableHttpClient(client, context, objectDeserializer);
        }
    }
}
