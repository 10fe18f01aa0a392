/*
 * Information screen inputs: the metadata to show and its endpoint id.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels
{
    public interface IInformationViewModelParams : IBravarexViewModelParams
    {
        IMediaMetadata Metadata { get; }

        string MediaEndpointId { get; }
    }
}
