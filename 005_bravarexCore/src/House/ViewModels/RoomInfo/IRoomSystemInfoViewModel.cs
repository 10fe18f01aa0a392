/*
 * Exposes read-only product details of one room for an info view, plus commands to close it and to
 * start and acknowledge a factory reset; the params interface identifies the system by SystemUdn.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.House.ViewModels.RoomInfo
{
    public interface IRoomSystemInfoViewModel : IBravarexViewModel
    {
        string RoomName { get; }
        string ModelName { get; }
        string ProductImageUri { get; }
        string MacAddress { get; }
        string ProductId { get; }
        string DavaarVersion { get; }
        bool IsUsingHighresImage { get; }
        IMvxCommand CommandCloseRoomActions { get; }
        int RemainingFactoryResetAcknowledges { get; }
        IMvxCommand CommandFactoryReset { get; }
        IMvxCommand CommandAcknowledgeFactoryReset { get; }
    }

    public interface IRoomSystemInfoViewModelParams : IBravarexViewModelParams
    {
        string SystemUdn { get; }
    }
}
