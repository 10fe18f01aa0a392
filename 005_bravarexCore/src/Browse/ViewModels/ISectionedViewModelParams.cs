/*
 * Parameters for a sectioned page: source id and endpoint id.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Browse.ViewModels
{
    public interface ISectionedViewModelParams : IBravarexViewModelParams
    {
        string SourceId { get; }
        string MediaEndpointId { get; }
    }
}
