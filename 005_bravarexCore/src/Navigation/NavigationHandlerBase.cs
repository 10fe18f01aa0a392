/*
 * Base for navigation handlers. It stores the handler key and base segment, and gives the route,
 * metadata and "more" view-model lookups default bodies that return null. A subclass therefore
 * overrides only the lookups it supports.
 */
using bravarex.Core.House.Store;
using bravarex.Core.Presentation;
using MvvmCross;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Navigation;

internal abstract class NavigationHandlerBase : INavigationHandler
{
    public NavigationHandlerBase(string handlerKey, string baseSegment)
    {
        HandlerKey = handlerKey;
        BaseSegment = baseSegment;
    }

    public string HandlerKey { get; }
    public string BaseSegment { get; }

    /// <summary>
    /// Returns null unless a subclass overrides it; the two lookups below behave the same way for
    /// their own kind of navigation.
    /// </summary>
    public virtual IMvxViewModel? GetViewModelForRouteNavigation(string fullRouteSegment,
        RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder) => null;

    public virtual IMvxViewModel? GetViewModelForMetadataNavigation(string fullRouteSegment,
        RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo,
        PresentationBundleBuilder bundleBuilder) => null;

    public virtual IMvxViewModel? GetViewModelForMoreNavigation(string fullRouteSegment,
        RouteSegmentDescription segmentDescription, NavigateMoreInformation navigationInfo,
        PresentationBundleBuilder bundleBuilder) => null;
}
