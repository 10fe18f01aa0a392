/*
 * Unknown is first and so the default; the three Available members separate firmware, Exakt and
 * combined updates.
 */
namespace bravarex.Core.Configuration.DeviceUpdates.ViewModels
{
    public enum EUpdatableDeviceViewModelState
    {
        Unknown,
        FirmwareUpdateAvailable,
        ExaktUpdateAvailable,
        CombinedUpdateAvailable,
        Updating,
        UpdateSuccess,
        UpdateFailed,
        kShouldContactSupport
    }
}
