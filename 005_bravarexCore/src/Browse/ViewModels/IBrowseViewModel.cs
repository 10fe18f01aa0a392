/*
 * Top browse screen: configured-endpoint state, grouped endpoints, search, and commands to
 * configure and select sources.
 */
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Search.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IBrowseViewModel : IBravarexViewModel
    {
        EBrowseViewModelState ViewModelState { get; }

        IGroupedEndpointCollection MediaEndpoints { get; }

        IMvxCommand CommandOpenConfigureMusicSources { get; }

        IMvxCommand<IMediaEndpointCellViewModel> CommandSelectMediaEndpoint { get; }

        ISearchViewModel SearchViewModel { get; }

        /// <summary>
        /// Takes a bool, so one command both turns search on and turns it off.
        /// </summary>
        IMvxCommand<bool> CommandSetSearchActive { get; }
    }
}
