/*
 * Artist page view model combining sections, problem solutions and the browsed datum.
 */
using CyreTro.Os.App;
using MvvmCross.Commands;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IArtistViewModel : IProblemSolutionsSupportingViewModel, ISectionedViewModel, IEndpointBrowseViewModel
    {
        /// <summary>
        /// The commands without a parameter act on the artist itself, while Discover and
        /// ShowActions take the item they act on.
        /// </summary>
        IMvxCommand CommandFavourite { get; }
        IMvxCommand CommandShufflePlay { get; }
        IMvxCommand<IMediaDatum> CommandDiscover { get; }
        IMvxCommand<IMediaDatum> CommandShowActions { get; }
        IMvxCommand CommandShowArtworkView { get; }

        /// <summary>
        /// Read-only flags the view binds to for the biography and the favourite state.
        /// </summary>
        bool HasBiography { get; }

        bool IsFavourited { get; }
    }
}
