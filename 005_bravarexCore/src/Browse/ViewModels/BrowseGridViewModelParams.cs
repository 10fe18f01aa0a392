/*
 * Adds a grid style to browse parameters. The header is always shown, track artwork and numbers
 * are always on and empty artwork is kept, while the caller still chooses the sort option.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public class BrowseGridViewModelParams :  BrowseEndpointViewModelParams, IBrowseGridViewModelParams
    {
        public BrowseGridViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title, IMediaDatum datum, EGridStyle gridStyle = EGridStyle.StandardCells, Common.ViewModels.ContentSorting.EContentSortingOption sortingOption = Common.ViewModels.ContentSorting.EContentSortingOption.Default) 
            : base(sourceHandler, routeSegment, mediaEndpointId, title, false, datum, true, true, false, sortingOption)
        {
            GridStyle = gridStyle;

        }

        /// <summary>
        /// Read-only; set once in the constructor.
        /// </summary>
        public EGridStyle GridStyle { get;}
    }
}
