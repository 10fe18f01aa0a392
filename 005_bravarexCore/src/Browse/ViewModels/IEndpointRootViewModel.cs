/*
 * Exposes the search view model of an endpoint root.
 */
using bravarex.Core.Search.ViewModels;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IEndpointRootViewModel
    {
        ISearchViewModel SearchViewModel { get; }
    }
}
