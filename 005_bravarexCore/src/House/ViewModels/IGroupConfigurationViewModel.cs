using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using System.Collections.Generic;

namespace bravarex.Core.House.ViewModels
{
    /// <summary>
    /// Chooses which rooms listen to RoomToGroupId's room.
    /// </summary>
    public interface IGroupConfigurationViewModel : IBravarexViewModel
    {
        string RoomToGroupId { get; }

        bool SenderEnabled { get; }

        bool HasRoomsAvailable { get; }

        IReadOnlyList<IGroupableRoomViewModel> RoomList { get; }

        string HeaderText { get; }

        string ConfigureButtonText { get; }

        string SelectAllButtonText { get; }

        /// <summary>
        /// False when the room can't send (SenderEnabled), when the selection would not change the
        /// grouping or while IsConfiguring is true.
        /// </summary>
        bool CanApply { get; }

        bool IsConfiguring { get; }

        /// <summary>
        /// Rooms whose IsSelected is true.
        /// </summary>
        IEnumerable<IGroupableRoomViewModel> SelectedRooms { get; }

        IMvxCommand<IGroupableRoomViewModel> CommandToggleRoomSelected { get; }

        IMvxCommand CommandToggleSelectAll { get; }

        /// <summary>
        /// Applies SelectedRooms as the group.
        /// </summary>
        IMvxCommand CommandConfigure { get; }

        IMvxCommand CommandDismissModal { get; }
    }
}
