/*
 * Routes navigation for calmradio.com. A path equal to the base segment opens the endpoint's
 * sectioned root view, and every other path goes to the generic media endpoint handler.
 */
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;

using MvvmCross.ViewModels;

namespace bravarex.Core.Browse.CalmRadio
{
    class CalmRadioNavigationHandler : MediaEndpointNavigationHandler
    {
        private const string kBaseSegment = "calmradio.com";

        public CalmRadioNavigationHandler()
            : this("Browse")
        {
        }

        public CalmRadioNavigationHandler(string handlerKey)
            : base(kBaseSegment, handlerKey)
        {
        }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            // Only the exact root path matches, so a deeper path such as calmradio.com/x goes to
            // the base handler.
            if (segmentDescription.Path == kBaseSegment)
            {
                bundleBuilder.SetMediaEndpoint(kBaseSegment);
                // The base segment also serves as the media endpoint id, for both the bundle and
                // the view model.
                SectionedViewModelParams viewModelParams = new SectionedViewModelParams(HandlerKey, fullRouteSegment) { MediaEndpointId = kBaseSegment };
                EndpointRootSectionedViewModel viewModel = new EndpointRootSectionedViewModel();
                viewModel.Prepare(viewModelParams);

                return viewModel;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }
    }
}
