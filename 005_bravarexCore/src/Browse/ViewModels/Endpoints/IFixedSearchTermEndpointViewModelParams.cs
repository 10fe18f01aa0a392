/*
 * Inputs for the fixed-search screen: the search type, the term and the endpoint id, added to the
 * base route values.
 */
using bravarex.Core.Common.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels.Endpoints
{
    public interface IFixedSearchTermEndpointViewModelParams : IBravarexViewModelParams
    {
        ITag SearchType { get; }

        string SearchTerm { get; }

        string EndpointId { get; }
    }
}
