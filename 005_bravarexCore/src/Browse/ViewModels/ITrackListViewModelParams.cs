/*
 * Parameters for the track-list screen. They merge the track, match, list and browse endpoint
 * parameters and add the subtitle and description flags.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{

    public interface ITrackListViewModelParams :
        ITrackViewModelParams,
        IMatchEndpointViewModelParams,
        IListEndpointViewModelParams,
        IBrowseEndpointViewModelParams
    {
        bool HasSubTitle { get; }

        bool HasDescription { get; }
    }

}
