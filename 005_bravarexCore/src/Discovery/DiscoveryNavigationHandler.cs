/*
 * Handles metadata navigation for the Discovery route. Every such route is first marked as
 * root-level. Info-type navigations get a full-screen modal information view model built from
 * either the datum or the preset. Anything else is passed on to the base handler.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;

using MvvmCross.ViewModels;

using CyreTro.Os.App;

namespace bravarex.Core.Discovery
{
    internal class DiscoveryNavigationHandler : NavigationHandlerBase
    {
        /// <inheritdoc />
        public DiscoveryNavigationHandler()
            : base("Discovery", "Discovery")
        {
        }

        /// <inheritdoc />
        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment,
                                                                        RouteSegmentDescription segmentDescription,
                                                                        NavigateMetadataInformation navigationInfo,
                                                                        PresentationBundleBuilder bundleBuilder)
        {
            // Make sure we register this route as being root-level, even if we don't or can't handle it
            bundleBuilder.SetIsRootSegment();

            // Manage Information VM
            if (navigationInfo.SpecialNavigationType.IsInfo())
            {
                // Shows the information screen as an inline full-screen modal inside Discovery.
                bundleBuilder.SetModal("Discovery", "InlineFullscreen", "");

                InformationViewModelParams childParams =
                    ConfigureInformationViewModelParams(fullRouteSegment, navigationInfo);
                Do.Assert(childParams is not null,
                          $"{nameof(InformationViewModelParams)} are null. Has the {nameof(navigationInfo)} been correctly constructed?");

                InformationViewModel infoViewModel = new InformationViewModel();
                // Prepare receives the media endpoint id and the metadata chosen by
                // ConfigureInformationViewModelParams.
                infoViewModel.Prepare(childParams);

                return infoViewModel;
            }

            // Non-info navigations fall through to the base handler, with the root-segment flag
            // already set on the bundle.
            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }

        protected InformationViewModelParams ConfigureInformationViewModelParams(string segment, NavigateMetadataInformation navigationInfo)
        {
            // A non-null datum takes precedence over the preset for both the endpoint id and the
            // metadata.
            bool isNavigatingFromDatum = navigationInfo.Datum is not null;

            // With a datum, the endpoint id comes straight from navigationInfo; otherwise it is
            // read out of the preset through TrySniffMediaEndpointId.
            string mediaEndpointId = isNavigatingFromDatum
                                         ? navigationInfo.MediaEndpointId
                                         : navigationInfo.Preset.TrySniffMediaEndpointId();

            // The segment passed here is the full route segment that
            // GetViewModelForMetadataNavigation received.
            return new InformationViewModelParams("Discovery", segment)
                       {
                           MediaEndpointId =  mediaEndpointId,
                           Metadata = isNavigatingFromDatum ? navigationInfo.Datum : navigationInfo.Preset
                       };
        }
    }
}
