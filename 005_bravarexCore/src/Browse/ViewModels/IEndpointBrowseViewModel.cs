/*
 * Exposes the media datum a browse view shows.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IEndpointBrowseViewModel
    {
        IMediaDatum Datum { get; }
    }
}
