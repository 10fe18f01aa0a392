/*
 * Turns metadata navigations marked as show-artwork into a fullscreen artwork view model shown as
 * an inline fullscreen modal, and hands every other navigation to the base handler. The view model
 * is created and prepared here, with parameters taken from the navigation info.
 */
using bravarex.Core.Artwork;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Artwork
{
    class FullscreenArtworkNavigationHandler : NavigationHandlerBase
    {
        public FullscreenArtworkNavigationHandler() : base("FullscreenArtwork", "FullscreenArtwork")
        { }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment,
            RouteSegmentDescription segmentDescription,
            NavigateMetadataInformation navigationInfo,
            PresentationBundleBuilder bundleBuilder)
        {
            // Set before the branch, so the base-handler path also gets a root segment.
            bundleBuilder.SetIsRootSegment();

            if (navigationInfo.SpecialNavigationType.IsShowArtwork())
            {
                // The modal presentation is recorded on the bundle builder before the view model
                // is built.
                bundleBuilder.SetModal("FullscreenArtwork", "InlineFullscreen", "");
                var viewModelParams = ConfigureArtworkViewModelParams(fullRouteSegment, navigationInfo);
                Do.Assert(viewModelParams != null, "FullscreenArtworkViewModelParams are null. Has the navigationInfo been correctly constructed?");
                
                var vm = new FullscreenArtworkViewModel();
                vm.Prepare(viewModelParams);
                return vm;                
            }
            else
            {
                return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
            }
        }

        protected FullscreenArtworkViewModelParams ConfigureArtworkViewModelParams(string segment,
            NavigateMetadataInformation navigationInfo)
        {
            // The datum wins when present, and the preset is used only when there is no datum, so
            // the metadata comes from one of the two and is never merged.
            var hasDatum = navigationInfo.Datum != null;

            return new FullscreenArtworkViewModelParams("FullscreenArtwork", segment)
            {
                Metadata = !hasDatum ? navigationInfo.Preset : navigationInfo.Datum!
            };
        }
    }
}
