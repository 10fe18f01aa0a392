/*
 * Lists room actions along with a load state, and CommandExecuteRoomAction takes the chosen
 * IRoomAction. ManageSystemsOpenerDelegate is set-only, so nothing on this interface reads it
 * back.
 */
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.House.ViewModels
{
    public interface IRoomActionsViewModel : IBravarexViewModel
    {
        IReadOnlyList<IRoomAction> RoomActions { get; }

        ERoomActionsViewModelState ViewModelState { get; }

        IMvxCommand<IRoomAction> CommandExecuteRoomAction { get; }

        IMvxCommand CommandCloseRoomActions { get; }

        IManageSystemsOpenerDelegate ManageSystemsOpenerDelegate { set; }
    }
}
