/*
 * Turns the two routes of the Configuration modal into prepared view models: each matching path
 * builds its view model, marks the presentation as modal under this handler's key, and hands the
 * view model the handler key, the full route segment and the device UDN from the route's query.
 * Any other path goes to the base handler.
 */
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;

namespace bravarex.Core.Configuration.DeviceConfiguration
{
    /// <summary>
    /// Handler of the Configuration modal: a device's room details and its source configuration,
    /// both keyed by the device UDN in the query.
    /// </summary>
    internal class ConfigurationNavigationHandler : NavigationHandlerBase
    {
        public ConfigurationNavigationHandler() : base("Configuration", "Configuration")
        {
        }

        public override IMvxViewModel? GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            switch (segmentDescription.Path)
            {
                // The two cases differ only in the view model and its parameter type. SetModal is
                // called before Prepare, and the view model is returned with no further setup.
                case ConfigurationRoutes.kRoomConfiguration:
                {
                    var viewModel = new ConfigurableDeviceDetailsViewModel();
                    bundleBuilder.SetModal(HandlerKey);
                    viewModel.Prepare(new ConfigurableDeviceDetailsViewModelParams(HandlerKey, fullRouteSegment, segmentDescription.Query[ConfigurationRoutes.kDeviceUdn]));
                    return viewModel;
                }
                case ConfigurationRoutes.kSourceConfigurationRoute:
                {
                    var viewModel = new SourceConfigurationViewModel();
                    bundleBuilder.SetModal(HandlerKey);
                    viewModel.Prepare(new SourceConfigurationViewModelParams(HandlerKey, fullRouteSegment, segmentDescription.Query[ConfigurationRoutes.kDeviceUdn]));
                    return viewModel;
                }
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }
    }
}
