/*
 * Serves as the Deezer root browse screen and also owns an embedded search view model. The search
 * model is created in the constructor and prepared in OnInitialized with this screen's handler,
 * route segment and endpoint id. The search bar placeholder changes when endpoint availability
 * changes. The search model is disposed together with the screen.
 */
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Search.ViewModels;

namespace bravarex.Core.Browse.Deezer
{
    public class DeezerV2RootViewModel : BrowseSectionedViewModel, IEndpointRootViewModel
    {
        readonly SearchViewModel searchViewModel;

        public DeezerV2RootViewModel()
        {
            // Created here and owned by this view model, which disposes it in Dispose.
            searchViewModel = new SearchViewModel(1000);
            SearchBarMode = ESearchBarMode.Search;
        }

        public override void OnInitialized()
        {
            base.OnInitialized();

            // Search gets this root's own source handler, route segment and endpoint id, so it
            // queries the same endpoint the root browses.
            SingleSourceSearchViewModelParams searchViewModelParams = new SingleSourceSearchViewModelParams(this.SourceHandler, this.RouteSegment, MediaEndpointId);
            searchViewModel.Prepare(searchViewModelParams);
        }

        protected override void OnEndpointAvailabilityChanged(bool isAvailable)
        {
            base.OnEndpointAvailabilityChanged(isAvailable);

            // With an available endpoint named "Deezer", the placeholder becomes the localized
            // "Search" plus a space and that name, giving "Search Deezer". Otherwise it is just
            // the localized word.
            if (isAvailable && endpoint != null)
            {
                SearchBarText = textProvider.Text("Search.SearchBar.Placeholder", "Search") + " " + endpoint.Name;
            }
            else
            {
                SearchBarText = textProvider.Text("Search.SearchBar.Placeholder", "Search");
            }

            // The property is set directly, so bindings are notified here by hand.
            this.RaisePropertyChanged("SearchBarText");
        }

        public ISearchViewModel SearchViewModel { get { return searchViewModel; } }

        protected override void Dispose(bool disposing)
        {
            // The owned search model is released only on an explicit dispose, not on the finalizer
            // path.
            if (disposing)
            {
                searchViewModel.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
