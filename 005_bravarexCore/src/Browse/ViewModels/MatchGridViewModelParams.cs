/*
 * Adds a grid style to match parameters. Unlike the browse and list grid variants, the style here
 * has no default, and the header, artwork and track numbers are always shown.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public class MatchGridViewModelParams : MatchEndpointViewModelParams, IMatchGridViewModelParams
    {
        public MatchGridViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title, uint matchTagId, uint searchTabId,
                                  EGridStyle gridStyle) : base(sourceHandler, routeSegment, mediaEndpointId, title, false, matchTagId, searchTabId, true, true)
        {
            GridStyle = gridStyle;
        }

        public EGridStyle GridStyle { get; }
    }
}
