/*
 * Backs the delete-account screen. The delete command is enabled only once the user has typed the
 * localised confirmation word. Running it dispatches an account-delete action to the store.
 */
using bravarex.Core.Account.Store;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public class AccountDeletionViewModel : MoreViewModelBase<DefaultViewModelParams>, IAccountDeletionViewModel
    {
        private readonly string requiredConfirmationString;
        private string confirmationString;

        public AccountDeletionViewModel()
        {
            // The default word is "delete"; the localised text can replace it.
            requiredConfirmationString = textProvider.Text("Settings.Account.Deletion.ConfirmationText", "delete");

            // CanExecute lowercases and trims the typed text before comparing. With the default
            // word, "  Delete " becomes "delete" and enables the command. A null entry leaves it
            // disabled.
            CommandDeleteAccount = new MvxCommand(() => { store.Dispatch(new LinnAccountDelete()); },
                                                                          () => ConfirmationString?.ToLower()?.Trim() == requiredConfirmationString);
        }

        public IMvxCommand CommandDeleteAccount { get; }

        public string ConfirmationString
        {
            get { return confirmationString; }
            set
            {
                // Re-evaluates the delete button only when the text actually changes, because
                // SetProperty returns false for an equal value.
                if (SetProperty(ref confirmationString, value))
                    CommandDeleteAccount.RaiseCanExecuteChanged();
            }
        }

        public override void OnInitialized()
        {
        }
    }
}
