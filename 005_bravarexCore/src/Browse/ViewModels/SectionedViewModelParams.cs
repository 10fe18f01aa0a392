/*
 * Parameters for a sectioned view, which pass the handler and route segment to the base and carry
 * two settable ids.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Browse.ViewModels
{
    public class SectionedViewModelParams: BravarexViewModelParams, ISectionedViewModelParams
    {
        public SectionedViewModelParams(string sourceHandler, string routeSegment) : base(sourceHandler, routeSegment)
        {
        }

        /// <summary>
        /// The constructor sets neither id, so callers assign them after construction.
        /// </summary>
        public string SourceId { get; set; }
        public string MediaEndpointId { get; set; }
    }
}
