/*
 * Room rename form for one device. RoomName is the stored name and NewRoomName the bound edit;
 * IsRoomNameValid and HasRoomNameChanged are reported separately, and the Minimum and Maximum
 * lengths are exposed for the view. ViewModelState chooses between form, busy, success, error and
 * not-supported displays, and the Retry, Cancel and Save commands take no parameters.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    public interface IConfigurableDeviceDetailsViewModel : IBravarexViewModel
    {
        string DeviceUdn { get; }
        
        string DeviceImageUrl { get; }
        bool IsUsingHighresImage { get; }

        string RoomName { get; }

        string NewRoomName { get; set; }

        bool IsRoomNameValid { get; }
        bool HasRoomNameChanged { get; }

        int MaximumRoomNameLength { get; }

        int MinimumRoomNameLength { get; }
        
        string StateMessage { get; }

        EConfigurableDeviceDetailsViewModelState ViewModelState { get; }

        IMvxCommand CommandRetry { get; }

        IMvxCommand CommandCancel { get; }

        IMvxCommand CommandSave { get; }
    }
}
