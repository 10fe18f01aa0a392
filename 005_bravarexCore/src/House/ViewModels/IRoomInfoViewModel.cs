/*
 * Adds standby to the grouping info; Standby here is a bool, whereas IRoomViewModel exposes an
 * EStandby.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.House.ViewModels
{
    public interface IRoomInfoViewModel : IGroupingInfoViewModel, IMvxViewModel
    {
        bool Standby { get; }

        bool ShouldShowStandbyControl { get; }

        IMvxCommand CommandToggleStandby { get; }
    }
}
