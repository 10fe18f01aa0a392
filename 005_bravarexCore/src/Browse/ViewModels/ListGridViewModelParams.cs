/*
 * Adds a grid style, standard cells by default, to list parameters. The header, track artwork and
 * track numbers are always shown, and hideArtworkIfEmpty keeps its false default.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public class ListGridViewModelParams : ListEndpointViewModelParams, IListGridViewModelParams
    {
        public ListGridViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title, uint tagId, EGridStyle gridStyle = EGridStyle.StandardCells) 
            : base(sourceHandler, routeSegment, mediaEndpointId, title, false, tagId, true, true)
        {
            GridStyle = gridStyle;

        }
        public EGridStyle GridStyle { get; }
    }
}
