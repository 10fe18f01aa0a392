/*
 * Root browse view for TuneIn: a TableViewModel that also implements IEndpointRootViewModel and
 * exposes SearchViewModel.
 */
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Search.ViewModels;

namespace bravarex.Core.Browse.TuneIn.ViewModels
{
    public class TuneInRootViewModel : TableViewModel, IEndpointRootViewModel
    {
        public ISearchViewModel SearchViewModel { get; }
    }
}
