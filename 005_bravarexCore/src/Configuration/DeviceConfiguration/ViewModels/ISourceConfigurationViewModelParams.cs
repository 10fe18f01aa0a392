/*
 * Takes only the device Udn, the same key the source configuration view model exposes as
 * DeviceUdn.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    public interface ISourceConfigurationViewModelParams : IBravarexViewModelParams
    {
        string DeviceUdn { get; }
    }
}
