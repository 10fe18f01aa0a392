/*
 * Navigation parameters for an endpoint view.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;

namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// Merges the browse, list, match, track and base parameter contracts, and also extends
    /// ITrackViewModel. A single parameter object therefore carries the action, title, header flag,
    /// endpoint id and sort option.
    /// </summary>
    public interface IEndpointViewModelParams : IBrowseEndpointViewModelParams, IListEndpointViewModelParams, IMatchEndpointViewModelParams, ITrackViewModelParams, ITrackViewModel, IBravarexViewModelParams
    {
        EEndpointAction EndpointAction { get; }

        string Title { get; }

        bool HideHeader { get; }

        string MediaEndpointId { get; }

        EContentSortingOption ContentSortingOption { get; }
    }
}
