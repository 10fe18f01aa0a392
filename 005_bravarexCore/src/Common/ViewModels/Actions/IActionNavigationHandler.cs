/*
 * Two try-pattern navigation hooks. Each takes the full route segment, its parsed description and
 * a bundle builder, returns whether it handled the navigation, and outputs the view model to show.
 */
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;

namespace bravarex.Core.Common.ViewModels.Actions
{
    internal interface IActionNavigationHandler
    {
        bool TryHandleRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder, out IMvxViewModel viewModelToShow);

        bool TryHandleMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder, out IMvxViewModel viewModelToShow);
    }
}
