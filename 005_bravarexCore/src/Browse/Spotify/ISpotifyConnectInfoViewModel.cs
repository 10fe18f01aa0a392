/*
 * Screen explaining Spotify Connect: whether the app is installed, and commands to open it or its
 * install page.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.Spotify
{
    public interface ISpotifyConnectInfoViewModel : IBravarexViewModel
    {
        bool IsSpotifyInstalled { get; }

        IMvxCommand CommandOpenSpotifyApp { get; }

        IMvxCommand CommandOpenSpotifyInstallPage { get; }
    }
}
