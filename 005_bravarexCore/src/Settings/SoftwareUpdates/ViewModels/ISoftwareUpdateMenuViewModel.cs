/*
 * Software update menu: flags for whether app or device updates exist, and a command to show each
 * kind.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.SoftwareUpdates.ViewModels
{
    public interface ISoftwareUpdateMenuViewModel : IBravarexViewModel, IMvxViewModel
    {
        bool HasAppUpdates { get; }

        bool HasDeviceUpdates { get; }

        IMvxCommand CommandShowAppUpdates { get; }

        IMvxCommand CommandShowDeviceUpdates { get; }
    }
}
