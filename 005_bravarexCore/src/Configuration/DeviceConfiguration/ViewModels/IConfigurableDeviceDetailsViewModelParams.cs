/*
 * The only input is the device's Udn string, which matches DeviceUdn on the view model.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    public interface IConfigurableDeviceDetailsViewModelParams : IBravarexViewModelParams
    {
        string DeviceUdn { get; }
    }
}
