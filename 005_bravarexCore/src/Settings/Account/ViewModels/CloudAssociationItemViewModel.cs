/*
 * Presents one cloud-associable device, keyed by product id, as a bindable list item. Each time
 * the store's association entry for that id changes, UpdateViewModel recomputes every displayed
 * property through the Calculate/Determine helpers, refreshes the command's can-execute state and
 * then calls the owner's updated callback. AssociationCommand hands a tap back to the owner
 * through the associate or disassociate delegate, chosen from flags cached by the last update.
 * Dispose ends the store subscription.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

using bravarex.Core.Account.Store;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using CyreTro.Os.App;
using CyreTro.Os.JalleNex;

using Redux;
using System.Reactive.Linq;
using meldaTo;
using CyreTro.Os.JalleNex.DeviceAssociation;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public class CloudAssociationItemViewModel : MvxViewModel, ICloudAssociationItemViewModel
    {
        /// <summary>
        /// Product id used as the key into the store's CloudAssociations map and passed to the
        /// associate and disassociate delegates.
        /// </summary>
        readonly string id;
        readonly System.Action updatedAction;

        string name;
        string room;
        string imageUrl;

        /// <summary>
        /// Cached by UpdateViewModel for AssociationCommand, which reads them when it executes to
        /// pick the delegate; both stay false until the first update.
        /// </summary>
        bool isAssociated;
        bool isAssociatedWithCurrentUser;
        bool isSpinnerVisible;
        bool isActionAvailable;
        string associateMessage;
        ECloudAssociationItemAction permittedAction;
        bool isAssociationCommandAvailable;
        bool isCanNotAssociateMessageVisible;

        IDisposable storeSubscription;

        /// <summary>
        /// Resolved from the IoC container on first use, so the provider is looked up only once a
        /// message text is computed.
        /// </summary>
        Lazy<ILocalisedTextProvider> TextProvider { get; } = new Lazy<ILocalisedTextProvider>(() => Mvx.IoCProvider.Resolve<ILocalisedTextProvider>());

        public CloudAssociationItemViewModel(string productId, IStore<AppState> store, Action<string> associateAction, Action<string, bool> disassociateAction, Action updatedAction)
        {
            id = productId;
            this.updatedAction = updatedAction;
         

            // Associated devices go to disassociateAction together with whether the current user
            // holds the association; others go to associateAction. CanExecute mirrors
            // isAssociationCommandAvailable, which UpdateViewModel sets before raising
            // CanExecuteChanged.
            AssociationCommand = new MvxCommand(() =>
            {
                if (this.isAssociated)
                {
                    disassociateAction(this.Id, this.isAssociatedWithCurrentUser);
                }
                else
                {
                    associateAction(this.Id);
                }
            }, () => isAssociationCommandAvailable);

            // Emits only when the entry for this id differs from the previous one by default
            // equality; a missing entry maps to null, so consecutive states without this device
            // are filtered out.
            this.storeSubscription = store.DistinctUntilChanged(state => state.Account.CloudAssociations.ContainsKey(id)
                ? state.Account.CloudAssociations[id]
                : null).Subscribe(state =>
                {
                    // Refreshed only when the filtered entry changes, not on every onboarding
                    // change.
                    IsOnboarding = !state.Onboarding.HasFinished;   

                    try
                    {
                        // Skips emissions where the entry is absent, for example after it was
                        // removed; the view model then keeps its last values.
                        if (state.Account.CloudAssociations.ContainsKey(id))
                        {
                            UpdateViewModel(state.Account.CloudAssociations[id]);
                        }
                    }
                    catch(Exception ex)
                    {
                        // The error is logged and swallowed so an exception from the update does
                        // not escape the subscriber callback.
                        Mvx.IoCProvider.Resolve<ILog>().With("CloudAssociationItemViewModel", $"Store Subscription for {id}")
                        .Write("Store subscription failed" , ex);
                    }
                }
            );

        }

        public string Id {
            get { return id; }
        }

        public string Room
        {
            get => room;
            private set => SetProperty(ref room, value);
        }

        public string ProductName
        {
            get => name;
            private set => SetProperty(ref name, value);
        }

        public string ImageUrl
        {
            get => imageUrl;
            private set => SetProperty(ref imageUrl, value);
        }

        

        public bool IsAssociationCommandAvailable
        {
            get => isAssociationCommandAvailable;
            private set => SetProperty(ref isAssociationCommandAvailable, value);
        }

        public bool IsSpinnerVisible
        {
            get => isSpinnerVisible;
            private set => SetProperty(ref isSpinnerVisible, value);
        }

        public bool IsCanNotAssociateMessageVisible
        {
            get => isCanNotAssociateMessageVisible;
            private set => SetProperty(ref isCanNotAssociateMessageVisible, value);

        }

        public bool IsActionAvailable
        {
            get => isActionAvailable;
            private set => SetProperty(ref isActionAvailable, value);
        }

        public bool IsOnboarding { get; private set; }

        public string AssociateMessageText
        {
            get => associateMessage;
            private set => SetProperty(ref associateMessage, value);
        }

        public IMvxCommand AssociationCommand { get; private set; }

        public ECloudAssociationItemAction PermittedAction
        {
            get => permittedAction;
            private set => SetProperty(ref permittedAction, value);
        }

        /// <summary>
        /// Taps are blocked while an associate or disassociate request is in progress.
        /// </summary>
        private Boolean CalculateAssociationCommandAvailability(CloudAssociationState state)
        {
            return !state.InProgress;
        }

        /// <summary>
        /// Example: with InProgress false but a device state that is not ready, the spinner still
        /// shows.
        /// </summary>
        private Boolean CalculateSpinnerVisibility(CloudAssociationState state)
        {
            
            return state.InProgress || state.DeviceState.IsNotReady(); 
        }       

        /// <summary>
        /// An associated device shows the message only if another account holds the association.
        /// </summary>
        private Boolean CalculateAssociationMessageVisibility(CloudAssociationState state)
        {
            
            return state.DeviceState.IsUnsupported() ||
                   !state.DeviceState.IsDeviceAvailable() ||
                   (state.DeviceState.IsAssociated() && !state.DeviceState.IsAssociatedWithCurrentUser()) ||
                   state.HadError;
        }

        /// <summary>
        /// Conditions are checked in priority order, so a device both off the network and with an
        /// error shows only the not-on-network text; no match yields an empty string.
        /// </summary>
        private String CalculateAssociateMessage(CloudAssociationState state) 
        {
            if (!state.DeviceState.IsDeviceAvailable())
            {
                return TextProvider.Value.Text("Settings.Account.CloudAssociations.NotOnNetwork", "Device not found on current network");
            }
            else if (state.DeviceState.IsAssociated() && !state.DeviceState.IsAssociatedWithCurrentUser())
            {       
                return TextProvider.Value.Text("Settings.Account.CloudAssociations.Associated", "Device associated with another account");
            }
            else if (state.HadError)
            {
                return TextProvider.Value.Text("Settings.Account.CloudAssociations.GenericError", "Error during associating/disassociating");
            }

            return "";

        }

        /// <summary>
        /// InProgress is checked first, so an associated device mid-request yields None rather than
        /// Remove. Remove is offered for an associated device whichever account holds it; unclaimed
        /// or not-associated devices get Add.
        /// </summary>
        private static ECloudAssociationItemAction DeterminePermittedAction(CloudAssociationState state) 
        {
            if (state.InProgress)
            {
                return ECloudAssociationItemAction.None;
            }

            if (state.DeviceState.IsAssociated())
            {
                return ECloudAssociationItemAction.Remove;
            }

            if (state.DeviceState.IsUnclaimed() || state.DeviceState.IsNotAssociated()) 
            {
                return ECloudAssociationItemAction.Add;
            }

            return ECloudAssociationItemAction.None;            

        }

        private void UpdateViewModel(CloudAssociationState state)
        {
            ProductName = state.Name;
            Room = state.Room;
            ImageUrl = state.ImageUrl;
            this.isAssociated = state.DeviceState.IsAssociated();
            this.isAssociatedWithCurrentUser = state.DeviceState.IsAssociatedWithCurrentUser();
            IsCanNotAssociateMessageVisible = CalculateAssociationMessageVisibility(state);
            IsAssociationCommandAvailable = CalculateAssociationCommandAvailability(state);
            // Reads IsAssociationCommandAvailable set on the line above, so these two lines must
            // keep this order.
            this.IsActionAvailable = IsAssociationCommandAvailable || state.InProgress;
            AssociateMessageText = CalculateAssociateMessage(state);
            IsSpinnerVisible = CalculateSpinnerVisibility(state);
            PermittedAction = DeterminePermittedAction(state);

            // Raised after IsAssociationCommandAvailable is set so bound controls re-query
            // CanExecute with the new value.
            AssociationCommand.RaiseCanExecuteChanged();
            // Called last so the owner sees every property already updated.
            this.updatedAction();
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulling the field after disposing makes a repeated call harmless through the
        /// null-conditional dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.storeSubscription?.Dispose();
                this.storeSubscription = null;
            }
        }
        
    }

}
