/*
 * Holds the three parameter shapes a search view model can be opened with. They differ in the
 * fixed SingleSourceSearch flag and in what they carry. Global search carries a grouped endpoint
 * collection and reports false. Single-source search carries one endpoint id and reports true. The
 * fixed-term variant adds a preset search term and search-type tag to the single-source data.
 */
using bravarex.Core.Browse;
using bravarex.Core.Common.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Search.ViewModels
{
    public class GlobalSearchViewModelParams : BravarexViewModelParams, ISearchViewModelParams
    {
        public GlobalSearchViewModelParams(string sourceHandler, string routeSegment, IGroupedEndpointCollection endpointCollection) 
            : base(sourceHandler, routeSegment)
        {
            EndpointCollection = endpointCollection;
            // The flag is set by the class, not by the caller, so code can branch on it without
            // type checks.
            SingleSourceSearch = false;
        }

        public bool SingleSourceSearch { get; }

        public IGroupedEndpointCollection EndpointCollection { get; }
    }

    public class SingleSourceSearchViewModelParams : BravarexViewModelParams, ISearchViewModelParams
    {
        public SingleSourceSearchViewModelParams(string sourceHandler, string routeSegment, string endpointId)
            : base(sourceHandler, routeSegment)
        {
            EndpointId = endpointId;
            // True here, so consumers should read EndpointId rather than expect an endpoint
            // collection.
            SingleSourceSearch = true;
        }

        public bool SingleSourceSearch { get; }

        public string EndpointId { get; }
    }

    public class FixedTermSingleSourceSearchViewModelParams : BravarexViewModelParams, ISearchViewModelParams
    {
        /// <summary>
        /// Same single-source data plus a search term and type tag set at construction, which no
        /// other variant provides.
        /// </summary>
        public FixedTermSingleSourceSearchViewModelParams(string sourceHandler, string routeSegment, string endpointId, string searchTerm, ITag searchType)
            : base(sourceHandler, routeSegment)
        {
            EndpointId = endpointId;
            SingleSourceSearch = true;
            SearchTerm = searchTerm;
            SearchType = searchType;
        }

        public bool SingleSourceSearch { get; }

        public string EndpointId { get; }

        public string SearchTerm { get; }

        public ITag SearchType { get; }
    }
}
