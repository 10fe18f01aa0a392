/*
 * One try-pattern metadata navigation hook for content sorting. It returns whether it handled the
 * route and outputs the view model to show.
 */
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;

namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    public interface IContentSortingNavigationHandler
    {
        bool TryHandleMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder, out IMvxViewModel viewModelToShow);
    }
}
