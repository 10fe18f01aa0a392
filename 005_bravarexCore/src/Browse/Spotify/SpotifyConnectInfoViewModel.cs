/*
 * Backs the Spotify Connect info page by routing both commands and the installed flag through
 * SpotifyManager's static handler, so until a handler is set they do nothing and report not
 * installed.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.Spotify
{
    /// <summary>
    /// Explains Spotify Connect and opens Spotify, or its install page when it is not installed.
    /// </summary>
    public class SpotifyConnectInfoViewModel : BravarexViewModelBase<DefaultViewModelParams>, ISpotifyConnectInfoViewModel
    {
        public SpotifyConnectInfoViewModel()
        {
            CommandOpenSpotifyApp = new MvxCommand(SpotifyManager.OpenSpotifyApp);
            CommandOpenSpotifyInstallPage = new MvxCommand(SpotifyManager.InstallSpotifyApp);
        }

        /// <summary>
        /// Asked of the handler on each read rather than stored, so it reflects whichever handler
        /// is currently set.
        /// </summary>
        public bool IsSpotifyInstalled => SpotifyManager.IsSpotifyInstalled();

        public IMvxCommand CommandOpenSpotifyApp { get; }

        public IMvxCommand CommandOpenSpotifyInstallPage { get; }

        public override void OnInitialized()
        {
            PageTitle = textProvider.Text("Spotify", "Spotify");
        }
    }
}
