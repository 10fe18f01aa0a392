/*
 * Extends IRoomsViewModel with a standby-all command and the text for its slider.
 */
using MvvmCross.Commands;

namespace bravarex.Core.House.ViewModels
{
    public interface IAllRoomsViewModel : IRoomsViewModel
    {
        IMvxCommand CommandAllRoomsStandby { get; }

        string AllRoomsStandbySliderText { get; }
    }
}
