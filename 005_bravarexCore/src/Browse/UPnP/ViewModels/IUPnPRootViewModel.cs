/*
 * UPnP root endpoint view model, adding a search view model.
 */
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Search.ViewModels;

namespace bravarex.Core.Browse.UPnP.ViewModels
{
    public interface IUPnPRootViewModel : IEndpointViewModel
    {
        ISearchViewModel SearchViewModel { get; }
    }
}
