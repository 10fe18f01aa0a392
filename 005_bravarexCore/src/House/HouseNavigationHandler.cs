/*
 * Turns route segments for the "Rooms" area into prepared view models, and says how each one is
 * shown through the presentation bundle. The route method matches only the segment path. Each case
 * builds a parameter object from this handler's key, the full route segment and any needed query
 * values. It then creates the view model and calls Prepare before returning it. Most cases also
 * mark the bundle as a modal with a "CoverVertical" transition, and paths not listed here go to
 * the base handler. Metadata navigation goes to an action handler first and falls back to the base
 * handler.
 */
using bravarex.Core.Presentation;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.Actions;
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels;
using bravarex.Core.Configuration.DeviceUpdates.ViewModels;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Core.Navigation;
using bravarex.Core.House.ViewModels;
using bravarex.Core.House.ViewModels.RoomInfo;
using MvvmCross.ViewModels;

using CyreTro.Os.App;


namespace bravarex.Core.House;

class HouseNavigationHandler : NavigationHandlerBase
{
    /// <summary>
    /// Route path constants are compared with segmentDescription.Path in the switch below; kRoot
    /// marks the starting segment of this area.
    /// </summary>
    internal const string kRoot = "root";
    internal const string kViewAllSystemsRoute = "view-all-systems";
    internal const string kViewAllPinsRoute = "view-all-pins";
    internal const string kRoomActionsRoute = "room-actions";
    internal const string kRoomGroupingRoute = "room-grouping";
    internal const string kConfigurePinsRoute = "configure-pins";
    internal const string kConfigureSourcesRoute = "configure-sources";
    internal const string kRenameRoomRoute = "rename-room";
    internal const string kAdvancedInfoRoute = "advanced-info";

    internal const string kDeviceUpdateRoute = "device-updates";
    internal const string kSystemUpdatePrivacyRoute = "devices-updates-privacy";
    /// <summary>
    /// Query key the privacy route must carry; its value is passed as-is into the acceptance view
    /// model's parameters.
    /// </summary>
    internal const string kSystemUpdatePrivacyDevicesToUpdateKey = "devicesToUpdate";

    internal const string kAdvancedConfigurationRoute = "advanced-configuration";
    /// <summary>
    /// Query key that holds the room identifier for the room-grouping, room-actions and
    /// configure-pins routes.
    /// </summary>
    internal const string kRoomID = "room-id";

    /// <summary>
    /// Handles metadata navigation before this class falls back to the base behaviour.
    /// </summary>
    private readonly IActionNavigationHandler actionNavigationHandler;

    public HouseNavigationHandler() : base("Rooms", "Rooms")
    {
        // Built with this handler's key and the same "Rooms" string given to the base constructor.
        this.actionNavigationHandler = new ActionNavigationHandler(this.HandlerKey, "Rooms");
    }

    /// <summary>
    /// Picks a view model by path alone; query values are read only inside the cases that need
    /// them, so the same path with a different query yields the same view model type with different
    /// parameters.
    /// </summary>
    public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
    {
        string path = segmentDescription.Path;

        // Only the root case uses this shared instance; the other cases build their own parameters
        // from the same two values.
        var defaultViewModelArgs = new DefaultViewModelParams(this.HandlerKey, fullRouteSegment);

        switch (path)
        {
            case kRoot:
                // The root segment is the only case that calls SetIsRootSegment, and it is shown
                // without any modal settings.
                bundleBuilder.SetIsRootSegment();
                var houseViewModel = new HouseViewModel();
                houseViewModel.Prepare(defaultViewModelArgs);
                return houseViewModel;
            
            case kDeviceUpdateRoute:
                var deviceUpdateViewModelParams = new DefaultViewModelParams(this.HandlerKey, fullRouteSegment);
                var deviceUpdateViewModel = new DeviceUpdateViewModel();
            
                // Device updates are shown as a modal in the "Rooms" context, sliding up with the
                // vertical cover transition; most routes below repeat this pair of calls.
                bundleBuilder.SetModal("Rooms");
                bundleBuilder.SetModalTransition("CoverVertical");
                deviceUpdateViewModel.Prepare(deviceUpdateViewModelParams);
                return deviceUpdateViewModel;
            
            case kSystemUpdatePrivacyRoute:
                // The assertion states the precondition that the devicesToUpdate key is present
                // before the indexer reads it on the next line.
                Do.Assert(segmentDescription.Query.ContainsKey(kSystemUpdatePrivacyDevicesToUpdateKey));
                var systemUpdateViewModelParams = new UpdateDevicePolicyAcceptanceViewModelParams(this.HandlerKey, fullRouteSegment,
                    segmentDescription.Query[kSystemUpdatePrivacyDevicesToUpdateKey]);
                var systemUpdateViewModel = new UpdateDevicePolicyAcceptanceViewModel();
            
                bundleBuilder.SetModal("Rooms");
                bundleBuilder.SetModalTransition("CoverVertical");
                systemUpdateViewModel.Prepare(systemUpdateViewModelParams);
                return systemUpdateViewModel;
            
            case kViewAllSystemsRoute:
                var roomsViewModelParams = new DefaultViewModelParams(this.HandlerKey, fullRouteSegment);
                var roomsViewModel = new AllRoomsViewModel();
                roomsViewModel.Prepare(roomsViewModelParams);
                return roomsViewModel;
            
            case kRoomGroupingRoute:
                // Unlike the other parameter types here, this one takes the room id as its first
                // argument, ahead of the handler key and route segment.
                var newGroupParams = new ConfigurationViewModelParams(segmentDescription.Query[kRoomID], this.HandlerKey, fullRouteSegment);

                var groupConfigurationViewModel = new GroupConfigurationViewModel();
  
                bundleBuilder.SetModal("Rooms");
                bundleBuilder.SetModalTransition("CoverVertical");
                groupConfigurationViewModel.Prepare(newGroupParams);
                return groupConfigurationViewModel;
                
            case kViewAllPinsRoute:
                var allPinsViewModelParams = new DefaultViewModelParams(this.HandlerKey, fullRouteSegment);
                var allPinsViewModel = new AllPinsViewModel();
                allPinsViewModel.Prepare(allPinsViewModelParams);
                return allPinsViewModel;

            case kRoomActionsRoute:
                var roomActionsId = segmentDescription.Query[kRoomID];

                var roomActionsParams = new RoomActionsViewModelParams(this.HandlerKey, fullRouteSegment, roomActionsId);
                var roomActionsViewModel = new RoomActionsViewModel();
     
                // Room actions are the only route that passes "HalfHeight" and an empty third
                // argument to SetModal, which gives a different modal style from the full modals
                // used elsewhere.
                bundleBuilder.SetModal("Rooms", "HalfHeight", "");
                bundleBuilder.SetModalTransition("CoverVertical");
                roomActionsViewModel.Prepare(roomActionsParams);
                return roomActionsViewModel;
                
                case kConfigurePinsRoute:
                    // The pin configuration is scoped to one room, so the room-id query value is
                    // required here just as it is for room grouping and room actions.
                    var configurePinsRoomID = segmentDescription.Query[kRoomID];

                    var configurePinsParams = new PinConfigurationViewModelParams(this.HandlerKey, fullRouteSegment, configurePinsRoomID);
                    var configurePinsViewModel = new PinConfigurationViewModel();
            
                    bundleBuilder.SetModal("Rooms");
                    bundleBuilder.SetModalTransition("CoverVertical");
                    configurePinsViewModel.Prepare(configurePinsParams);
                    return configurePinsViewModel;
                    
                case kConfigureSourcesRoute:
                    // This route, rename-room and advanced-info are keyed by the literal
                    // "device-udn" query value rather than by the room-id constant, so their
                    // parameters identify a device.
                    var deviceUdn = segmentDescription.Query["device-udn"];
            
                    var sourceListParams = new SourceConfigurationViewModelParams(this.HandlerKey, fullRouteSegment, deviceUdn);
                    var sourceListViewModel = new SourceConfigurationViewModel();
            
                    bundleBuilder.SetModal("Rooms");
                    bundleBuilder.SetModalTransition("CoverVertical");
                    sourceListViewModel.Prepare(sourceListParams);
                    return sourceListViewModel;
 
                case kRenameRoomRoute:
                    // Renaming a room opens the configurable device details view for the device
                    // given by device-udn.
                    var renameRoomUdn = segmentDescription.Query["device-udn"];
                    var renameRoomParams = new ConfigurableDeviceDetailsViewModelParams(this.HandlerKey, fullRouteSegment, renameRoomUdn);
                    var renameRoomViewModel = new ConfigurableDeviceDetailsViewModel();
                    bundleBuilder.SetModal("Rooms");
                    bundleBuilder.SetModalTransition("CoverVertical");
                    renameRoomViewModel.Prepare(renameRoomParams);
                    return renameRoomViewModel;

                case kAdvancedInfoRoute:
                    // Advanced info shows system details for the device named by device-udn, again
                    // as a vertical-cover modal.
                    var advancedInfoUdn = segmentDescription.Query["device-udn"];
                    var advancedInfoParams = new RoomSystemInfoViewModelParams(this.HandlerKey, fullRouteSegment, advancedInfoUdn);
                    var advancedInfoViewModel = new RoomSystemInfoViewModel();
                    bundleBuilder.SetModal("Rooms");
                    bundleBuilder.SetModalTransition("CoverVertical");
                    advancedInfoViewModel.Prepare(advancedInfoParams);
                    return advancedInfoViewModel;

            default:
                // Any path not matched above, including kAdvancedConfigurationRoute, is resolved
                // by the base handler.
                return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }
    }

    public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription,
        NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
    {
        // If the action handler reports success, its result is returned at once and the base class
        // is never consulted; otherwise the base class decides.
        if (this.actionNavigationHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out var result))
            return result;

        return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
    }
}
