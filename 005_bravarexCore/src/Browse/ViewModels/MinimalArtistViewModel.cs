/*
 * Browse parameters with an empty title, a visible header, artwork and numbers on, and default
 * sorting, paired with a view model that adds nothing to the generic endpoint behaviour.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public class MinimalArtistViewModelParams : BrowseEndpointViewModelParams, IMinimalArtistViewModelParams
    {
        public MinimalArtistViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, IMediaDatum datum) : base(sourceHandler, routeSegment, mediaEndpointId, string.Empty, false, datum, true, true)
        {

        }
    }

    public class MinimalArtistViewModel : EndpointViewModel<IMinimalArtistViewModelParams>, IMinimalArtistViewModel
    {
    }
}
