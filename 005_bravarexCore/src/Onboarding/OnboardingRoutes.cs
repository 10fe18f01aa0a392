namespace bravarex.Core.Onboarding
{
    /// <summary>
    /// kAllSteps is the onboarding step order, and its names differ from the route segments (for
    /// example "peldevio-account-login" and "login"). It is a mutable static array that
    /// OnboardingRouter copies when the type is first used.
    /// </summary>
    internal static class OnboardingRoutes
    {
        public const string kSourceId = "source";
        public const string kSkippedId = "skipped";
        public const string kLoginFromPlaylistsId = "loginFromPlaylists";

        public const string kStepWelcome = "welcome";
        public const string kStepPeldevioAccountLogin = "peldevio-account-login";
        public const string kStepAssociateProducts = "associate-products";
        public const string kStepFinished = "finished";

        public const string kAppWelcomeRoute = "welcome";
        public const string kAppPrivacyOptionsRoute = "privacy-options";
        public const string kPeldevioAccountLoginRoute = "login";
        public const string kAssociateProductsRoute = "associate-products";
        public const string kFinishedRoute = "finished";

        public static string[] kAllSteps = {
            kStepWelcome,
            kStepPeldevioAccountLogin,
            kStepAssociateProducts,
            kStepFinished
        };
    }
}
