using bravarex.Core.Browse.ViewModels;

namespace bravarex.Core.Search.ViewModels
{
    /// <summary>
    /// One section of search results for one endpoint, shown like a browse section.
    /// </summary>
    public interface ISearchSectionMatchesViewModel : ISectionViewModel
    {
    }

    public interface ISearchSectionMatchesParams : IEndpointViewModelParams
    {
        ESectionContentType ContentType { get; }
    }
}
