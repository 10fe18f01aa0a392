/*
 * Combines the endpoint, browse, track, list and match view-model contracts into one track-list
 * screen. It adds subtitle and description flags, an edit permission flag, and two editing
 * commands.
 */
using bravarex.Core.Browse.ViewModels.Endpoints;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using CyreTro.Os.App;
using System.Collections;

namespace bravarex.Core.Browse.ViewModels
{

    public interface ITrackListViewModel : 
        IEndpointViewModel,
        IEndpointBrowseViewModel,
        ITrackViewModel,
        IEndpointListViewModel,
        IEndpointMatchViewModel,
        IProblemSolutionsSupportingViewModel
    {
        bool HasSubTitle { get; }

        bool HasDescription { get; }

        bool CanEditContents { get; }

        IMvxCommand<MoveCommandParameters> CommandMoveTrackItems { get; }

        /// <summary>
        /// Takes a non-generic IEnumerable, so the items to delete arrive untyped and each
        /// implementation must cast them.
        /// </summary>
        IMvxCommand<IEnumerable> CommandDeleteTrackItem { get; }
    }

}
