/*
 * Wraps one IPinsViewModel and adds OpenPinsConfiguration as a plain method rather than a command.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Device.ViewModels.Pins;

namespace bravarex.Core.House.ViewModels
{
    public interface IAllPinsViewModel : IBravarexViewModel
    {
        IPinsViewModel PinsViewModel { get; }

        void OpenPinsConfiguration();
    }
}
