/*
 * Two string constants named for App Center and Sentry Android configuration.
 */
namespace bravarex
{
    public static class Secrets
    {
        public const string kAppCenterSecret = "<app-center-secret>";
        public const string kSentryAndroidDsn = "<sentry-android-dsn>";
    }
}
