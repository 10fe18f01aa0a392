/*
 * Update page for a list of devices. DeviceList is an ObservableCollection, so the view is told
 * when items are added or removed. CommandUpdateDevice takes one IUpdatableDeviceViewModel, while
 * CommandUpdateAll takes none and has its own label text. HasDevices, HasDevicesToShow and the
 * Konfig flags are separate booleans for deciding what the page shows.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using System.Collections.ObjectModel;

namespace bravarex.Core.Configuration.DeviceUpdates.ViewModels
{
    public interface IDeviceUpdateViewModel : IBravarexViewModel
    {
        bool HasDevices { get; }

        bool HasDevicesToShow { get; }

        bool OnlyHasLegacyDevices { get; }
        
        bool MustUseKonfig { get; }
        
        bool ShouldShowKonfigFootnote { get; }

        ObservableCollection<IUpdatableDeviceViewModel> DeviceList { get; }

        IMvxCommand CommandUpdateAll { get; }

        IMvxCommand<IUpdatableDeviceViewModel> CommandUpdateDevice { get; }
        
        string CommandUpdateAllText { get; }

        IMvxCommand CommandCloseOpenActions { get; }
    }
}
