/*
 * Parameters carrying the media datum to browse.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IBrowseEndpointViewModelParams
    {
        IMediaDatum Datum { get; }
    }
}
