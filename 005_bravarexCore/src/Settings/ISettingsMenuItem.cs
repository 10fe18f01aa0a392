/*
 * One bindable settings row: its title, item type, command, badge count and warning-image flag.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings
{
    public interface ISettingsMenuItem : IMvxNotifyPropertyChanged
    {
        string Title { get; }
        ESettingsMenuItemType ItemType { get; }
        IMvxCommand Command { get; }
        uint BadgeCount { get; }
        bool ShowWarningImage { get; }
    }
}
