/*
 * Account screen: read-only settings menu sections, a command that receives the selected item, and
 * commands to log out and to open account deletion.
 */
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public interface IAccountViewModel : IBravarexViewModel, IMvxViewModel, IMvxNotifyPropertyChanged
    {
        IReadOnlyList<ISettingsMenuItem> Sections { get; }

        IMvxCommand<ISettingsMenuItem> CommandSelect { get; }

        IMvxCommand CommandLogout { get; }

        IMvxCommand CommandOpenAccountDeletion { get; }

        /// <summary>
        /// This property is write-only. The caller injects the delegate, and there is no getter to
        /// read it back.
        /// </summary>
        IManageSystemsOpenerDelegate ManageSystemsOpenerDelegate { set; }
    }
}
