/*
 * Intercepts account and association actions as they pass through the store and runs their side
 * effects on the account and association managers. During startup it forwards PrepareForStartup
 * first, so the reducer has loaded the saved tokens into state, and then dispatches a
 * startup-login action that logs in with those tokens. The startup-login and token-renewal actions
 * are consumed here and never reach later middleware. Every other intercepted action triggers a
 * manager call and then continues to the reducer. Account deletion runs asynchronously; when it
 * completes, the app navigates to a root page and shows a localised notification with the result.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using CyreTro.Os.App;
using Redux;
using Core.Common.Notifications;
using Core.Common.Redux;
using bravarex.Core.Navigation;

namespace bravarex.Core.Account.Store
{
    public class AccountMiddleware
    {
        /// <summary>
        /// Called each time state is needed, so LoginOnStartup and the deletion notification see
        /// the store as it is at that moment.
        /// </summary>
        private readonly Func<IStore<AppState>> storeFn;
        private readonly IAccountManager accountManager;
        private readonly ICloudAssociationsManager cloudAssociationsManager;

        public AccountMiddleware(IAccountManager accountManager, ICloudAssociationsManager cloudAssociationsManager, Func<IStore<AppState>> storeFn)
        {
            this.storeFn = storeFn;
            this.accountManager = accountManager;
            this.cloudAssociationsManager = cloudAssociationsManager;
        }

        /// <summary>
        /// Standard middleware shape: given the store, returns a function that wraps the next
        /// dispatcher and returns the dispatched action.
        /// </summary>
        public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
        {
            return next => action =>
            {
                switch (action)
                {
                    // next runs first so the reducer's PrepareForStartup handler has already
                    // copied the saved tokens into state. LoginOnStartup then reads them. If the
                    // order were reversed, it would read tokens from before startup.
                    case PrepareForStartup:
                        next(action);
                        return store.Dispatch(new LinnAccountLoginOnStartup());

                    // Returns without calling next, so this action (and LinnAccountTryRenewToken
                    // below) never reaches later middleware or the reducer.
                    case LinnAccountLoginOnStartup linnAccountLoginOnStartup:
                        LoginOnStartup(linnAccountLoginOnStartup);
                        return action;

                    // The manager call happens before next, so it runs before the reducer stores
                    // the new tokens or clears the account.
                    case LinnAccountLogin linnAccountLogin:
                        Login(linnAccountLogin);
                        break;

                    case LinnAccountLogout linnAccountLogout:
                        Logout(linnAccountLogout);
                        break;

                    case LinnAccountDelete linnAccountDelete:
                        DeleteAccount(linnAccountDelete, store);
                        break;

                    case LinnAccountTryRenewToken linnAccountTryRenewToken:
                        TryRenewToken(linnAccountTryRenewToken);
                        return action;

                    case CloudAssociationAssociate cloudAssociationAssociate:
                        AssociateDevice(cloudAssociationAssociate);
                        break;

                    case CloudAssociationDisassociate cloudAssociationDisassociate:
                        DisassociateDevice(cloudAssociationDisassociate);
                        break;
                }

                return next(action);
            };
        }

        private void LoginOnStartup(LinnAccountLoginOnStartup action)
        {
            var loginState = storeFn().GetState().Account.LinnAccount;

            // Logs in only when both tokens are non-empty. A missing save, or one whose tokens
            // failed to decrypt, gives empty or null tokens here, and login is skipped.
            if (!string.IsNullOrEmpty(loginState.AccessToken) && !string.IsNullOrEmpty(loginState.RefreshToken))
            {
                accountManager.Login(loginState.AccessToken, loginState.RefreshToken);
            }
        }

        private void Login(LinnAccountLogin action)
        {
            accountManager.Login(action.AccessToken, action.RefreshToken);
        }

        private void DeleteAccount(LinnAccountDelete action, IStore<AppState> store)
        {
            // The token is read before the asynchronous delete starts. The null-forgiving operator
            // only silences the nullable check.
            var accessToken = store.GetState().Account.LinnAccount.AccessToken!;
            
            accountManager.DeleteAccount(accessToken)
            .ContinueWith(t =>
            {
                // A faulted task counts as failure instead of rethrowing. Otherwise the manager's
                // bool result decides between the success and failure paths.
                var success = !t.IsFaulted && t.Result;

                //Navigate back to the first menu
                var navService = Mvx.IoCProvider.Resolve<INavigationService>();
                navService.NavigateRoot("More");

                var localisedProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

                // The same success flag picks both the text key and the notification priority
                // (Info or Error).
                var notificationMessage = success
                    ? localisedProvider.Text("Settings.Account.Deletion.Success", "Your Northwind account has been deleted.")
                    : localisedProvider.Text("Settings.Account.Deletion.Failed", "Failed to delete your Northwind account - please contact support if the issue persists.");

                var notification = new NotificationBuilder(this, notificationMessage, storeFn,
                        success ? ENotificationPriority.Info : ENotificationPriority.Error, ENotificationOptions.None)
                    .Build();

                var notificationManager = Mvx.IoCProvider.Resolve<global::Core.Common.Notifications.INotificationManager>();
                notificationManager.ShowNotification(notification);
            });
            
        }

        private void Logout(LinnAccountLogout action)
        {
            accountManager.Logout();
        }

        private void TryRenewToken(LinnAccountTryRenewToken action)
        {
            accountManager.TryRenewToken();
        }

        private Task AssociateDevice(CloudAssociationAssociate action)
        {
            return cloudAssociationsManager.AssociateDevice(action.Id);
        }

        private Task DisassociateDevice(CloudAssociationDisassociate action)
        {
            return cloudAssociationsManager.DisassociateDevice(action.Id, action.RequestFromDeviceOwner);
        }
    }
}
