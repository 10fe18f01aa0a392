/*
 * Compile-time string constants for app, client and service identifiers, read by code such as
 * AirableRestApiFactory. Because they are const, referencing assemblies copy the values in at
 * build time, so changing one requires rebuilding every consumer.
 */
namespace StreamingService
{
    public static class Secrets
    {
        public const string kAppId = "YOUR_APP_ID";
        public const string kTidalClientId = "YOUR_TIDAL_CLIENT_ID";
        public const string kTidalClientSecret = "";
        public const string kAirableClientId = "YOUR_AIRABLE_CLIENT_ID";
        public const string kAirableStagingClientId = "YOUR_AIRABLE_STAGING_CLIENT_ID";

        public const string kPeldevioOAuthClientSecret = "YOUR_OAUTH_CLIENT_SECRET";
        public const string kPeldevioOAuthBetaClientSecret = "YOUR_OAUTH_CLIENT_SECRET";

        public const string kAirableStagingSecret = "YOUR_AIRABLE_STAGING_SECRET";
        public const string kAirableProductionSecret = "YOUR_AIRABLE_PRODUCTION_SECRET";
    }
}
