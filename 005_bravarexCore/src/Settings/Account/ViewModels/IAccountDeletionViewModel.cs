/*
 * Describes account deletion: a bindable, settable confirmation string that the user enters, and a
 * delete-account command.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public interface IAccountDeletionViewModel : IBravarexViewModel, IMvxViewModel, IMvxNotifyPropertyChanged
    {
        string ConfirmationString { get; set; }

        IMvxCommand CommandDeleteAccount { get; }
    }
}
