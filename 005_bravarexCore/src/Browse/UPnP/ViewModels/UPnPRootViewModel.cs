/*
 * Root view for UPnP browsing. It is an adaptive grid/list whose layout preference is read from
 * the store's settings. OnInitialized creates a single-source search view model, and its State
 * changes are passed on as HideLayoutButton changes, so the layout button is hidden whenever
 * search is not Inactive. Dispose unhooks and disposes that search view model.
 */
using Core.Common.Support.Store;

using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Search.ViewModels;
using bravarex.Core.Settings;

using CyreTro.Os.App;
using ESearchState = bravarex.Core.Search.ViewModels.SearchViewModel.ESearchVMState;

namespace bravarex.Core.Browse.UPnP.ViewModels
{
    public class UPnPRootViewModel : AdaptiveGridListViewModel, IUPnPRootViewModel, ISnapshotViewModel<IMediaDatum>
    {
        /// <summary>
        /// The layout choice is read from the store on every access, so a change to the setting
        /// takes effect the next time this is read.
        /// </summary>
        public override EAdaptiveLayoutPreference LayoutSettingsPreference => store.GetState().Settings.UpnpLayoutPreference;
        public ISearchViewModel SearchViewModel { get; private set; }
        public bool ShowSearchHeader => true;

        public bool HideLayoutButton =>
            SearchViewModel.State != ESearchState.Inactive || base.HideLayoutButton;

        public UPnPRootViewModel() : base(null)
        {
        }

        public override void OnInitialized()
        {
            base.OnInitialized();

            // Parameters are set by the base before OnInitialized runs, so the search view model
            // uses the same source handler, route segment and endpoint as this view.
            var searchParams = new SingleSourceSearchViewModelParams(Parameters.SourceHandler, Parameters.RouteSegment, MediaEndpointId);
            var searchViewModel = new SearchViewModel(1000u);
            searchViewModel.Prepare(searchParams);
            SearchViewModel = searchViewModel;
            SearchViewModel.PropertyChanged += OnSearchViewModelPropertyChanged; ;
        }

        private void OnSearchViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An empty property name means all properties changed, so it has to be handled as well
            // as an explicit State change.
            if(e.PropertyName == string.Empty || e.PropertyName == nameof(SearchViewModel.State))
            {
                this.RaisePropertyChanged(nameof(this.HideLayoutButton));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // SearchViewModel is set to null after disposal, so a second Dispose call skips this
            // block.
            if (disposing && SearchViewModel != null)
            {
                SearchViewModel.PropertyChanged -= OnSearchViewModelPropertyChanged;
                SearchViewModel.Dispose();
                SearchViewModel = null;
            }
            base.Dispose(disposing);
        }
    }
}
