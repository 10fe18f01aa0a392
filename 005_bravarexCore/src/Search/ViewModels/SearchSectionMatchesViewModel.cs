/*
 * Drives one section of search matches on top of the shared endpoint view model. Selecting an item
 * runs the base browse and then an optional caller callback. "View more" first records an
 * analytics event, then navigates into a search "more" page built from the current search text,
 * match tag and search tab. Failures there are logged and not rethrown. Pinning is exposed but can
 * never execute.
 */
using System;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Support.Analytics;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Search.ViewModels
{
    public class SearchSectionMatchesViewModel : EndpointViewModel<SearchSectionMatchesParams>, ISearchSectionMatchesViewModel
    {
        readonly Action<IMediaDatum> onSelectedAction;

        public SearchSectionMatchesViewModel(Action<IMediaDatum> onSelectedAction = null)
        {
            SetMaxSnapshotSize(50);

            this.onSelectedAction = onSelectedAction;
            CommandViewMore = new MvxCommand(PerformViewMore);
            // The can-execute function always returns false, so bound pin controls stay disabled
            // and the empty action never runs.
            CommandPin = new MvxCommand(() => { }, () => false);
        }

        public IMvxCommand CommandPin { get; }
        public IMvxCommand CommandViewMore { get; }

        public ESectionContentType ContentType => Parameters.ContentType;
        public string ViewMoreTitle => textProvider.Text("Search.Section.ViewMore.Title", "More");

        protected override void Browse(IMediaDatum datum)
        {
            // The base browse always runs. The callback runs after it, and only when a callback
            // was given and the datum is non-null.
            base.Browse(datum);

            if (datum != null)
            {
                onSelectedAction?.Invoke(datum);
            }
        }

        void PerformViewMore()
        {
            try
            {
                // The tracking event is dispatched before navigation data is built, so it is
                // recorded even if the later steps throw.
                var eventArgs = this.GetMoreEventArgs(store, MediaEndpointId, ENavigateMoreType.Search);
                store.Dispatch(new TrackEvent("Browse", eventArgs));

                string searchText = CurrentSearchText;
                // The current search text fills two arguments of the navigation information. Tag
                // and tab ids come from this section's parameters.
                var navigateInformation = new NavigateMoreInformation(ENavigateMoreType.Search, MediaEndpointId, searchText, null, MatchTag.Id, searchText, AssociatedSearchTab.Id);
                NavigationService.NavigateInto(SourceHandler, navigateInformation);
            }
            catch (ArgumentException ate)
            {
                log.With(nameof(SearchSectionMatchesViewModel), nameof(PerformViewMore)).Write("Failed to create 'more' information", ate);
            }
            catch (Exception e)
            {
                log.With(nameof(SearchSectionMatchesViewModel), nameof(PerformViewMore)).Write("Failed:", e);
            }
        }
    }
}
