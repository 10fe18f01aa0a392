namespace bravarex.Core.Browse.Spotify
{
    /// <summary>
    /// Hands Spotify actions to the platform's link handler; with no handler set, Spotify counts
    /// as not installed and the actions do nothing.
    /// </summary>
    public static class SpotifyManager
    {
        private static ISpotifyLinkHandler linkHandler;

        public static void SetSpotifyLinkHandler(ISpotifyLinkHandler handler)
        {
            linkHandler = handler;
        }

        public static bool IsSpotifyInstalled() => linkHandler?.IsSpotifyInstalled() ?? false;

        public static void OpenSpotifyApp() => linkHandler?.OpenSpotifyApp();

        public static void InstallSpotifyApp() => linkHandler?.OpenSpotifyInstallPage();

        public static void OpenConnectHelpPage() => linkHandler?.OpenConnectHelpPage();
    }
}
