/*
 * Applies every account action to AccountState and always builds a new state object instead of
 * mutating the old one. Profile and token actions rebuild LinnAccountState. Feature actions
 * rebuild the enabled-feature set and may log out. Association actions copy the dictionary and
 * replace single entries. After each reduction, a reference comparison decides whether the account
 * part changed; if so, it is written back through IAccountSettings, which is also where
 * PrepareForStartup reads the saved tokens from. Toggling a cloud feature also shows a restart
 * notification, resolved from the IoC container.
 */
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.JalleNex.DeviceAssociation;
using Redux;
using Core.Common.Notifications;
using Core.Common.Redux;

namespace bravarex.Core.Account.Store
{
    /// <summary>
    /// The same IAccountSettings object is the source of saved tokens at startup and the
    /// destination of every change to LinnAccount.
    /// </summary>
    public class AccountReducer
    {
        private readonly IAccountSettings fallbackSettings;

        public AccountReducer(IAccountSettings fallbackSettings)
        {
            this.fallbackSettings = fallbackSettings;
        }

        /// <summary>
        /// An action that matches no case returns the incoming state instance unchanged.
        /// </summary>
        public AccountState Reduce(AccountState state, IAction action)
        {
            var nextState = state;

            switch (action)
            {
                case PrepareForStartup prepareForStartup:
                    nextState = PrepareForStartup(state, prepareForStartup, fallbackSettings);
                    break;

                case LinnAccountName linnAccountUserName:
                    nextState = LinnAccountName(state, linnAccountUserName);
                    break;

                case LinnAccountEmail linnAccountEmail:
                    nextState = LinnAccountEmail(state, linnAccountEmail);
                    break;

                case LinnAccountIsStaff linnAccountIsStaff:
                    nextState = LinnAccountIsStaff(state, linnAccountIsStaff);
                    break;

                case LinnAccountCountryCode linnAccountCountryCode:
                    nextState = LinnAccountCountryCode(state, linnAccountCountryCode);
                    break;

                case LinnAccountAreaCode linnAccountAreaCode:
                    nextState = LinnAccountAreaCode(state, linnAccountAreaCode);
                    break;

                case LinnAccountAccessToken linnAccountAccessToken:
                    nextState = LinnAccountAccessToken(state, linnAccountAccessToken);
                    break;

                case LinnAccountLogin linnAccountLogin:
                    nextState = LinnAccountLogin(state, linnAccountLogin);
                    break;

                case LinnAccountLogout linnAccountLogout:
                    nextState = LinnAccountLogout(state, linnAccountLogout);
                    break;
                
                case CloudFeatureEnable enableCloudFeature:
                    nextState = CloudFeatureEnable(state, enableCloudFeature);
                    break;

                case CloudFeatureDisable disableCloudFeature:
                    nextState = CloudFeatureDisable(state, disableCloudFeature);
                    break;
                    
                case CloudAssociationAdd cloudAssociationAdd:
                    nextState = CloudAssociationAdd(state, cloudAssociationAdd);
                    break;

                case CloudAssociationRemove cloudAssociationRemove:
                    nextState = CloudAssociationRemove(state, cloudAssociationRemove);
                    break;
                
                case CloudAssociationUpdateDeviceState cloudAssociationUpdateDeviceState:
                    nextState = CloudAssociationUpdateDeviceState(state, cloudAssociationUpdateDeviceState);
                    break;

                case CloudAssociationUpdateRoom cloudAssociationUpdateRoom:
                    nextState = CloudAssociationUpdateRoom(state, cloudAssociationUpdateRoom);
                    break;

                case CloudAssociationSetInProgress cloudAssociationSetInProgress:
                    nextState = CloudAssociationSetInProgress(state, cloudAssociationSetInProgress);
                    break;

                case CloudAssociationResetInProgress cloudAssociationResetInProgress:
                    nextState = CloudAssociationResetInProgress(state, cloudAssociationResetInProgress);
                    break;
            }

            // Persists only when a handler built a new LinnAccountState. Profile, token, login,
            // logout and startup handlers always build one. Feature handlers build one only when
            // ShouldLogOutOfLinnAccount is set. Association handlers reuse the existing instance
            // and never persist. Example: LinnAccountName gives a new LinnAccountState, so
            // UpdateSettings writes it.
            if (!ReferenceEquals(nextState.LinnAccount, state.LinnAccount))
            {
                UpdateSettings(nextState);
            }

            return nextState;
        }

        /// <summary>
        /// Keeps the profile fields already in state, takes both tokens from the saved settings and
        /// starts with an empty association dictionary. Enabled features are carried over. Because
        /// this always creates a new LinnAccountState, startup also writes the account back to
        /// settings.
        /// </summary>
        private static AccountState PrepareForStartup(AccountState state, PrepareForStartup action, IAccountSettings fallbackSettings)
        {
            return new AccountState(
                new LinnAccountState(state.LinnAccount.Name, state.LinnAccount.Email, state.LinnAccount.CountryCode, state.LinnAccount.AreaCode, fallbackSettings.LinnAccount.AccessToken, fallbackSettings.LinnAccount.RefreshToken, state.LinnAccount.IsStaffAccount),
                new Dictionary<string, CloudAssociationState>(0),
                state.CloudEnabledFeatures);
        }

        /// <summary>
        /// Same pattern as the next four handlers: copy every field, replace the one from the
        /// action, and share the associations and features by reference.
        /// </summary>
        private static AccountState LinnAccountName(AccountState state, LinnAccountName action)
        {
            return new AccountState(
                new LinnAccountState(action.Name, state.LinnAccount.Email, state.LinnAccount.CountryCode, state.LinnAccount.AreaCode, state.LinnAccount.AccessToken, state.LinnAccount.RefreshToken, state.LinnAccount.IsStaffAccount),
                state.CloudAssociations,
                state.CloudEnabledFeatures);
        }

        private static AccountState LinnAccountEmail(AccountState state, LinnAccountEmail action)
        {
            return new AccountState(
                new LinnAccountState(state.LinnAccount.Name, action.Email, state.LinnAccount.CountryCode, state.LinnAccount.AreaCode, state.LinnAccount.AccessToken, state.LinnAccount.RefreshToken, state.LinnAccount.IsStaffAccount),
                state.CloudAssociations,
                state.CloudEnabledFeatures);
        }

        private static AccountState LinnAccountIsStaff(AccountState state, LinnAccountIsStaff action)
        {
            return new AccountState(new LinnAccountState(state.LinnAccount.Name, state.LinnAccount.Email, state.LinnAccount.CountryCode, state.LinnAccount.AreaCode, state.LinnAccount.AccessToken, state.LinnAccount.RefreshToken, action.IsStaffAccount),
                state.CloudAssociations,
                state.CloudEnabledFeatures);
        }

        private static AccountState LinnAccountCountryCode(AccountState state, LinnAccountCountryCode action)
        {
            return new AccountState(
                new LinnAccountState(state.LinnAccount.Name, state.LinnAccount.Email, action.CountryCode, state.LinnAccount.AreaCode, state.LinnAccount.AccessToken, state.LinnAccount.RefreshToken, state.LinnAccount.IsStaffAccount),
                state.CloudAssociations,
                state.CloudEnabledFeatures);
        }

        private static AccountState LinnAccountAreaCode(AccountState state, LinnAccountAreaCode action)
        {
            return new AccountState(
                new LinnAccountState(state.LinnAccount.Name, state.LinnAccount.Email, state.LinnAccount.CountryCode, action.AreaCode, state.LinnAccount.AccessToken, state.LinnAccount.RefreshToken, state.LinnAccount.IsStaffAccount),
                state.CloudAssociations,
                state.CloudEnabledFeatures);
        }

        private static AccountState LinnAccountAccessToken(AccountState state, LinnAccountAccessToken action)
        {
            return new AccountState(
                new LinnAccountState(state.LinnAccount.Name, state.LinnAccount.Email, state.LinnAccount.CountryCode, state.LinnAccount.AreaCode, action.AccessToken, action.RefreshToken, state.LinnAccount.IsStaffAccount),
                state.CloudAssociations,
                state.CloudEnabledFeatures);
        }

        /// <summary>
        /// Identical to the access-token handler. The difference is that AccountMiddleware also
        /// calls accountManager.Login for this action.
        /// </summary>
        private static AccountState LinnAccountLogin(AccountState state, LinnAccountLogin action)
        {
            return new AccountState(
                new LinnAccountState(state.LinnAccount.Name, state.LinnAccount.Email, state.LinnAccount.CountryCode, state.LinnAccount.AreaCode, action.AccessToken, action.RefreshToken, state.LinnAccount.IsStaffAccount),
                state.CloudAssociations,
                state.CloudEnabledFeatures);
        }

        private static AccountState LinnAccountLogout(AccountState state, LinnAccountLogout action)
        {
            // Replaces the account with an empty one whose fields are empty strings. Associations
            // are kept, and the enabled features are cleared.
            return new AccountState(new LinnAccountState(),
                state.CloudAssociations,
                new string[] { });
        }

        /// <summary>
        /// Adds the enabled feature to the current state's list of enabled features
        /// </summary>
        private static AccountState CloudFeatureEnable(AccountState state, CloudFeatureEnable action)
        {
            // The HashSet removes duplicates: enabling a key that is already present still leaves
            // one copy, and disabling an absent key leaves the set unchanged.
            var cloudFeatureState = new HashSet<string>(state.CloudEnabledFeatures);
            cloudFeatureState.Add(action.FeatureKey);

            // An empty account replaces the current one only when the action asks for it, and that
            // new reference makes Reduce persist the logout.
            var accountState = action.ShouldLogOutOfLinnAccount ? new LinnAccountState() : state.LinnAccount;

            // Shown on every such action, even when the feature set ends up unchanged, because it
            // runs inside the reducer before the new state is returned.
            ShowRestartPromptNotification();

            return new AccountState(accountState, state.CloudAssociations, cloudFeatureState.ToArray());
        }

        /// <summary>
        /// Removes the disabled feature from the current state's list of enabled features
        /// </summary>
        private static AccountState CloudFeatureDisable(AccountState state, CloudFeatureDisable action)
        {
            var cloudFeatureState = new HashSet<string>(state.CloudEnabledFeatures);
            cloudFeatureState.Remove(action.FeatureKey);

            var accountState = action.ShouldLogOutOfLinnAccount ? new LinnAccountState() : state.LinnAccount;

            ShowRestartPromptNotification();

            return new AccountState(accountState, state.CloudAssociations, cloudFeatureState.ToArray());
        }

        private static AccountState CloudAssociationAdd(AccountState state, CloudAssociationAdd action)
        {
            // The dictionary is copied so the previous state's dictionary stays unchanged for
            // anyone still holding it.
            var associations = new Dictionary<string, CloudAssociationState>(state.CloudAssociations);

            // Dictionary.Add throws ArgumentException if the Id already exists. The handler does
            // not guard against this.
            associations.Add(action.Id, new CloudAssociationState(action.Id, action.Name, action.ImageUrl, action.DeviceState, false, false, string.Empty));

            return new AccountState(state.LinnAccount, associations, state.CloudEnabledFeatures);
        }

        private static AccountState CloudAssociationRemove(AccountState state, CloudAssociationRemove action)
        {
            var associations = new Dictionary<string, CloudAssociationState>(state.CloudAssociations);

            // Removing an Id that is not present is a no-op, but a new AccountState is still
            // returned.
            associations.Remove(action.Id);

            return new AccountState(state.LinnAccount, associations, state.CloudEnabledFeatures);
        }

        private static AccountState CloudAssociationUpdateDeviceState(AccountState state, CloudAssociationUpdateDeviceState action)
        {
            var associations = new Dictionary<string, CloudAssociationState>(state.CloudAssociations);

            // Recreate the association object inline here to avoid a new action to create a new object
            // and a more complex adapter for the view state to call less basic actions (remove / add)
            if (associations.TryGetValue(action.Id, out var existingAssociation))
            {
                // If the Id is unknown, the dictionary is copied unchanged. The new AccountState
                // still shares the old LinnAccount, so nothing is persisted.
                existingAssociation = new CloudAssociationState(
                    existingAssociation.Id, existingAssociation.Name, existingAssociation.ImageUrl, action.DeviceState,
                    existingAssociation.InProgress, existingAssociation.HadError, existingAssociation.Room);

                associations[action.Id] = existingAssociation;
            }

            return new AccountState(state.LinnAccount, associations, state.CloudEnabledFeatures);
        }
        
        private static AccountState CloudAssociationUpdateRoom(AccountState state, CloudAssociationUpdateRoom action)
        {
            var associations = new Dictionary<string, CloudAssociationState>(state.CloudAssociations);

            if (associations.TryGetValue(action.Id, out var existingAssociation))
            {
                existingAssociation = new CloudAssociationState(
                    existingAssociation.Id, existingAssociation.Name, existingAssociation.ImageUrl, existingAssociation.DeviceState,
                    existingAssociation.InProgress, existingAssociation.HadError, action.Room);
                
                associations[action.Id] = existingAssociation;
            }

            return new AccountState(state.LinnAccount, associations, state.CloudEnabledFeatures);
        }

        private static AccountState CloudAssociationSetInProgress(AccountState state, CloudAssociationSetInProgress action)
        {
            var associations = new Dictionary<string, CloudAssociationState>(state.CloudAssociations);

            if (associations.TryGetValue(action.Id, out var existingAssociation))
            {
                // Starting an operation sets InProgress and clears any earlier HadError in the
                // same step.
                existingAssociation = new CloudAssociationState(
                    existingAssociation.Id, existingAssociation.Name, existingAssociation.ImageUrl, existingAssociation.DeviceState,
                    true, false, existingAssociation.Room);

                associations[action.Id] = existingAssociation;
            }

            return new AccountState(state.LinnAccount, associations, state.CloudEnabledFeatures);
        }

        private static AccountState CloudAssociationResetInProgress(AccountState state, CloudAssociationResetInProgress action)
        {
            var associations = new Dictionary<string, CloudAssociationState>(state.CloudAssociations);

            if (associations.TryGetValue(action.Id, out var existingAssociation))
            {
                // Ends the operation: InProgress goes false, and HadError takes the action's
                // value. Device state and room are kept.
                existingAssociation = new CloudAssociationState(
                    existingAssociation.Id, existingAssociation.Name, existingAssociation.ImageUrl, existingAssociation.DeviceState,
                    false, action.HadError, existingAssociation.Room);

                associations[action.Id] = existingAssociation;
            }

            return new AccountState(state.LinnAccount, associations, state.CloudEnabledFeatures);
        }

        private void UpdateSettings(AccountState accountState)
        {
            // Runs synchronously inside Reduce. On AccountSettings this setter encrypts the tokens
            // and writes the settings entry before the new state is returned.
            fallbackSettings.LinnAccount = accountState.LinnAccount;
        }

        private static void ShowRestartPromptNotification()
        {
            // Uses a fresh object as the publisher and passes the container's Resolve method as
            // the store function, not a resolved store.
            var notifiactionBuilder =
                new NotificationBuilder(new object(), "Restart app for changes to take effect",
                    MvvmCross.Mvx.IoCProvider.Resolve<IStore<AppState>>, ENotificationPriority.Warning,
                    ENotificationOptions.None);

            var notificationManager = MvvmCross.Mvx.IoCProvider.Resolve<global::Core.Common.Notifications.INotificationManager>();
            
            notificationManager.ShowNotification(notifiactionBuilder.Build());
        }
    }
}
