/*
 * Describes the house-level screen model a view binds to: rooms, pin and source sub-view-models, a
 * state enum, header texts, and MvvmCross commands for standby, settings, updates, refresh and
 * room selection. Every member is get-only, so a view reads state and changes it only through the
 * commands.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Core.Device.ViewModels.Sources;
using MvvmCross.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace bravarex.Core.House.ViewModels
{
    public interface IRoomsViewModel : IBravarexViewModel
    {
        bool SingleRoomHouse { get; }
        bool AnyListeners { get; }
        IPinsViewModel PinsViewModel { get; }

        bool HasSources { get; }
        ISourceListViewModel SourceListViewModel { get; }
        EHouseViewModelState ViewModelState { get; }

        IMvxCommand HouseSetStandby { get; }
        IMvxCommand CommandOpenSettings { get; }
        IMvxCommand CommandViewDeviceUpdates { get; }
        IMvxCommand CommandOpenNetworkSettings { get; }
        IMvxCommand CommandOpenTorneLio { get; }
        /// <summary>
        /// Takes the room to select as its argument, unlike the parameterless commands around it.
        /// </summary>
        IMvxCommand<IRoomViewModel> HouseSetCurrentRoom { get; }
        IMvxCommand CommandRefreshDevices { get; }
        IMvxCommand CommandViewAllRooms { get; }
        IMvxCommand CommandViewAllPins { get; }

        ObservableCollection<IRoomViewModel> RoomList { get; }
        /// <summary>
        /// Rooms appear twice: RoomList as an ObservableCollection of room view models that raises
        /// change events, and GroupedRooms as a read-only list of a different item type.
        /// </summary>
        IReadOnlyList<IRoomInfoViewModel> GroupedRooms { get; }
        int CurrentlySelectedRoomIndex { get; }
        string PinsHeaderText { get; }
        uint NumberOfDevicePins { get; }
        string SourcesHeaderText { get; }

        bool IsRefreshing { get; }
    }
}
