/*
 * Sectioned view model for list endpoints; all of its behaviour comes from the shared sectioned
 * base.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public class ListSectionedViewModel : BrowseListOrMatchSectionedViewModelBase<ListEndpointViewModelParams>
    {
        public ListSectionedViewModel() : base()
        { }
    }
}
