/*
 * Declares a chained navigation builder and the per-handler hooks that turn routes into view
 * models. IMultiNavigation repeats the INavigationService operations but returns itself from each,
 * so several steps across handlers chain together before Complete. INavigationHandler is keyed by
 * HandlerKey and supplies one view-model factory for each NavigateInto overload: plain route
 * segment, metadata information and more information.
 */
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Navigation
{
    public enum ENavigateMoreType
    {
        Browse = 0,
        List = 1,
        Search = 2,
    }

    public interface IMultiNavigation
    {
        IMultiNavigation ChangeAppTab(string tabId);

        IMultiNavigation NavigateTo(string handler, string newRoute);

        IMultiNavigation NavigateInto(string handler, string routeSegment);

        IMultiNavigation NavigateInto(string handler, NavigateMetadataInformation navigationInformation);

        IMultiNavigation NavigateInto(string handler, NavigateMoreInformation navigationInformation);

        IMultiNavigation NavigateBack(string handler, string vmSegment);

        IMultiNavigation NavigateRoot(string handler);

        IMultiNavigation ClearOpenActions(string handler);

        /// <summary>
        /// The only member that does not return the builder, so it ends a chain.
        /// </summary>
        void Complete();
    }

    public interface INavigationHandler
    {
        string HandlerKey { get; }
        string BaseSegment { get; }

        /// <summary>
        /// Each factory gets the full route segment, its segment description and a bundle builder
        /// for presentation data, and returns the view model to show.
        /// </summary>
        IMvxViewModel GetViewModelForRouteNavigation(
            string fullRouteSegment,
            RouteSegmentDescription segmentDescription,
            PresentationBundleBuilder bundleBuilder);

        IMvxViewModel GetViewModelForMetadataNavigation(
            string fullRouteSegment,
            RouteSegmentDescription segmentDescription,
            NavigateMetadataInformation navigationInfo,
            PresentationBundleBuilder bundleBuilder);

        IMvxViewModel GetViewModelForMoreNavigation(
            string fullRouteSegment,
            RouteSegmentDescription segmentDescription,
            NavigateMoreInformation navigationInfo,
            PresentationBundleBuilder bundleBuilder);
    }
}
