/*
 * NotSupported is first, so a default-initialised state reads as NotSupported.
 */
namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    public enum EConfigurableDeviceDetailsViewModelState
    {
        NotSupported,
        Form,
        Busy,
        Success,
        Error
    }
}
