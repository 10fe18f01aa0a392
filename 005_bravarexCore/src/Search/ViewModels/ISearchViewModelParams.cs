/*
 * Navigation parameters for search, adding a flag that requests single-source search.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Search.ViewModels
{
    public interface ISearchViewModelParams : IBravarexViewModelParams
    {
        bool SingleSourceSearch { get; }
    }
}
