/*
 * Platform hook for Spotify links: opening URLs, the app, its install page and the Connect help
 * page.
 */
namespace bravarex.Core.Browse.Spotify
{
    public interface ISpotifyLinkHandler
    {
        void OpenSpotifyUrl(string url);

        bool IsSpotifyInstalled();

        void OpenSpotifyApp();

        void OpenSpotifyInstallPage();

        void OpenConnectHelpPage();
    }
}
