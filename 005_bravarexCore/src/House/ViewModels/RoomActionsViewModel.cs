/*
 * Builds the list of actions offered for one room and carries them out. OnInitialized reads the
 * store, the pins manager and the device manager once, looks up the room name, and appends actions
 * in a fixed order, each only when its condition holds. getGroupActions decides the grouping
 * entry. Executing an action either navigates into its route under the source handler or, for the
 * advanced configuration route, hands an account page address to ManageSystemsOpenerDelegate.
 */
using System.Collections.Generic;
using System.Linq;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.Store;
using bravarex.Core.Pins;
using teldaBex.DeviceConfiguration;
using MvvmCross;
using MvvmCross.Commands;

namespace bravarex.Core.House.ViewModels
{

    /// <summary>
    /// Immutable value for one entry in the list: its kind, its localised label and the route it
    /// opens.
    /// </summary>
    public class RoomAction : IRoomAction
    {
        public RoomAction(ERoomActionType type, string text, string route)
        {
            Type = type;
            Text = text;
            Route = route;
        }

        public ERoomActionType Type { get; }

        public string Text { get; }

        public string Route { get; }
    }

    /// <summary>
    /// RoomId is used both as the room cache key and as the device UDN when the device is looked
    /// up.
    /// </summary>
    public class RoomActionsViewModelParams(string routeSegment, string sourceHandler, string roomId) : BravarexViewModelParams(routeSegment, sourceHandler)
    {
        public string RoomId { get; } = roomId;
    }

    public class RoomActionsViewModel : BravarexViewModelBase<RoomActionsViewModelParams>, IRoomActionsViewModel
    {
        public IReadOnlyList<IRoomAction> RoomActions { get; private set; }

        public ERoomActionsViewModelState ViewModelState { get; private set; }

        const string kGroupWithKey = "House.Grouping.GroupWith";
        const string kConfigureGroupKey = "House.Grouping.ConfigureGroup";
        const string kSystemInfoKey = "Rooms.Actions.SystemInfo";
        const string kConfigurePinsKey = "Rooms.Actions.ConfigurePins";
        const string kConfigureSourcesKey = "Rooms.Actions.ConfigureSources";
        const string kRenameRoomKey = "Rooms.Actions.RenameRoom";
        const string kSystemUpdatesKey = "Rooms.Actions.SystemUpdates";
        const string kAdvancedConfigurationKey = "Rooms.Actions.AdvancedConfiguration";

        /// <summary>
        /// The order of the additions below is the order shown: grouping, pins, rename, sources,
        /// then the three entries that every room gets.
        /// </summary>
        public override void OnInitialized()
        {
            var state = store.GetState();

            PageTitle = textProvider.Text("RoomActions.Title", "Room Actions");

            // An id missing from the room cache gives an empty room name rather than a failed
            // lookup.
            if (state.House.RoomCache.ContainsKey(Parameters.RoomId))
            {
                CurrentRoomName = state.House.RoomCache[Parameters.RoomId].Name;
            }
            else
            {
                CurrentRoomName = string.Empty;
            }

            var pinsManager = Mvx.IoCProvider.Resolve<IPinsManager>();
            var device = Mvx.IoCProvider.Resolve<Configuration.DeviceConfiguration.IConfigurableDeviceManager>().GetDeviceByUdn(Parameters.RoomId);
            var hasDevice = device is not null;
            // The && stops before Sources is read when no device was found, so hasSources is false
            // in that case.
            var hasSources = hasDevice && device!.Sources.Values.Any();
            var showPins = pinsManager.DeviceSupportsPins(Parameters.RoomId);

            var actions = new List<IRoomAction>(8);

            // The first value says whether any grouping entry is shown at all. The second says
            // whether existing group members make it read Configure Group instead of Group With.
            var (showGroupConfiguration, showGroup) = getGroupActions();
            if (showGroupConfiguration)
            {
                var groupText = showGroup
                    ? textProvider.Text(kConfigureGroupKey, "Configure Group")
                    : textProvider.Text(kGroupWithKey, "Group With");
                actions.Add(new RoomAction(ERoomActionType.GroupConfiguration,
                    groupText, $"room-grouping?room-id={Parameters.RoomId}"));
            }

            if (showPins)
            {
                actions.Add(
                    new RoomAction(ERoomActionType.PinConfiguration,
                        textProvider.Text("RoomActions.PinConfiguration", "Configure Pins"),
                        $"configure-pins?room-id={Parameters.RoomId}")
                );
            }

            // Rename and source configuration both need a configured device, and sources also need
            // at least one entry.
            if (hasDevice)
            {
                actions.Add(
                    new RoomAction(ERoomActionType.RenameRoom,
                        textProvider.Text("RoomActions.RenameRoom", "Rename Room"),
                        $"rename-room?device-udn={Parameters.RoomId}")
                );
                
                if (hasSources)
                {
                    actions.Add(
                        new RoomAction(ERoomActionType.SourceConfiguration,
                            textProvider.Text("RoomActions.SourceConfiguration", "Configure Sources"),
                            $"configure-sources?device-udn={Parameters.RoomId}")
                        );
                }
            }

            // System info, updates and advanced configuration are added for every room, so the
            // list is never empty.
            actions.Add(
                new RoomAction(ERoomActionType.SystemInfo,
                    textProvider.Text("RoomActions.SystemInfo", "System Info"),
                    $"advanced-info?device-udn={Parameters.RoomId}")
            );

            actions.Add(
                new RoomAction(ERoomActionType.SystemUpdates,
                    textProvider.Text("DeviceUpdates.PageTitle", "System Updates"),
                    "device-updates")
            );

            actions.Add(
                new RoomAction(ERoomActionType.AdvancedConfiguration,
                    textProvider.Text("RoomActions.AdvancedConfiguration", "Advanced Configuration"),
                    "advanced-configuration")
            );

            RoomActions = actions;
            // RoomActions is set before the state becomes ActionsAvailable, so anything reading
            // that state finds the list already filled.
            ViewModelState = ERoomActionsViewModelState.ActionsAvailable;
        }

        /// <summary>
        /// Can only be set from outside. While it is unset, the advanced configuration action does
        /// nothing.
        /// </summary>
        public IManageSystemsOpenerDelegate? ManageSystemsOpenerDelegate { private get; set; }

        public RoomActionsViewModel()
            : base(null, null, null, null, null)
        {
        }

        /// <summary>
        /// Each read of this property creates a new command that wraps executeAction.
        /// </summary>
        public IMvxCommand<IRoomAction> CommandExecuteRoomAction => new MvxCommand<IRoomAction>(executeAction);

        public IMvxCommand CommandCloseRoomActions => new MvxCommand(
            execute: () => NavigationService.NavigateRoot(SourceHandler)
        );

        protected override bool SubscribeToRoomChanges => false;

        void executeAction(IRoomAction ra)
        {
            // This route is never navigated to. It opens an account management page through the
            // delegate instead.
            if (ra.Route == "advanced-configuration")
            {
                var productId = Mvx.IoCProvider.Resolve<Configuration.DeviceConfiguration.IConfigurableDeviceManager>()
                    ?.GetDeviceByUdn(Parameters.RoomId)?.ProductId;
                
                var state = store.GetState();
                var configuredForBetaEndpoints = state.IsConfiguredToUseBetaEndpoints();
                
                // With a product id, the page for that serial is opened; otherwise the general
                // systems list opens. The beta endpoint configuration picks which address variant
                // is used.
                if (!string.IsNullOrEmpty(productId))
                {
                    ManageSystemsOpenerDelegate?.OpenManageSystems(string.Format(configuredForBetaEndpoints
                        ? "https://www-sys.vendor.example/account/music-systems/serial/{0}"
                        : "https://www.vendor.example/account/music-systems/serial/{0}", productId));
                }
                else
                {
                    ManageSystemsOpenerDelegate?.OpenManageSystems(configuredForBetaEndpoints
                        ? "https://www-sys.vendor.example/account/music-systems"
                        : "https://www.vendor.example/account/music-systems");
                }

                return;
            }
            
            // Every other route is pushed under the same source handler the view was opened from.
            NavigationService.NavigateInto(SourceHandler, ra.Route);
        }

        (bool show, bool groupConfiguration) getGroupActions()
        {
            // Example: this room's only listener is a static zone receiver, and RoomsAvailable
            // holds this room and room D. The members are empty and D remains, giving (true,
            // false): a Group With entry.
            var state = store.GetState();
            var listeners = state.House.Listeners.ContainsKey(Parameters.RoomId)
                ? state.House.Listeners[Parameters.RoomId]
                : [];
            var groupMemberIds = listeners
                .Where(l => !l.IsStaticZoneReceiver).Select(l => l.Id);
            // Unavailable rooms count as grouping candidates only if the room cache knows them,
            // and the current room is always excluded.
            var groupWithIds = state.House.RoomsAvailable.Concat(state.House.RoomsUnavailable
                    .Where(id => state.House.RoomCache.ContainsKey(id)))
                .Where(r => r != Parameters.RoomId);
                
            var canShowGroupWith = groupWithIds.Any();
            var showConfigureGroup = groupMemberIds.Any();
            return (showConfigureGroup || canShowGroupWith, showConfigureGroup);
        }
    }
}
