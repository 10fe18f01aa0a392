/*
 * Keeps an observable, sorted list of item view models in step with the store's cloud
 * associations. A store watcher reacts only when the associations or onboarding state change, then
 * marshals the diff onto the main thread. The diff compares the incoming keys with the keys it
 * remembered from the last run. It inserts items at their sorted position and disposes removed
 * ones. Each item can call back to dispatch associate or disassociate actions, or to ask to be
 * re-sorted when its data changes. The dictionary and the observable collection must always hold
 * the same items in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.DeviceAssociation;
using bravarex.Core.Account.Store;
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public class AssociateProductsViewModel : MoreViewModelBase<DefaultViewModelParams>, IAssociateProductsViewModel
    {
        private IDisposable storeWatcher;
        private IEnumerable<string> cloudAssociationItemKeys;
        /// <summary>
        /// Looks up an item by key. The observable collection holds the same items sorted for
        /// display.
        /// </summary>
        private Dictionary<string, CloudAssociationItemViewModel> cloudAssociationItems;
        private ObservableCollection<CloudAssociationItemViewModel> cloudAssociationCollection;

        public AssociateProductsViewModel()
        {
            cloudAssociationItemKeys = new string[0];
            cloudAssociationItems = new Dictionary<string, CloudAssociationItemViewModel>();
            cloudAssociationCollection = new ObservableCollection<CloudAssociationItemViewModel>();

            storeWatcher = store
                .DistinctUntilChanged(state => new { state.Account.CloudAssociations, state.Onboarding })
                .Subscribe(
                    state =>
                    {
                        IsOnboarding = !state.Onboarding.HasFinished;

                        // Failures while scheduling or running the update are logged, so the
                        // subscription is not torn down.
                        try
                        {
                            InvokeOnMainThread(() => UpdateCloudAssociationItems(state.Account.CloudAssociations), false);
                        }
                        catch (Exception e)
                        {
                            MvvmCross.Mvx.IoCProvider.Resolve<meldaTo.ILog>().With(nameof(AssociateProductsViewModel), "ctr()")
                                .Write($"Subscribe error {e}");
                        }
                    });

            var textProvider = MvvmCross.Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            PageTitle = textProvider.Text("Settings.Account.Add.Remove.Products", "Add/Remove Products");
            HeaderMessage = textProvider.Text("Settings.Account.CloudAssociations.HeaderMessage", "Please ensure your system is switched on and running Davaar 60 or later in order to add to your account.");
        }

        public IReadOnlyList<ICloudAssociationItemViewModel> CloudAssociations => cloudAssociationCollection;

        public override void OnInitialized()
        {
        }
        public string HeaderMessage { get; }

        /// <summary>
        /// Computes the items to add and remove by set difference. Example: previous keys {a,b} and
        /// new keys {b,c} give added {c} and removed {a}.
        /// </summary>
        private void UpdateCloudAssociationItems(IDictionary<string, CloudAssociationState> cloudAssociations)
        {
            var added = cloudAssociations.Keys
                            .Except(cloudAssociationItemKeys)
                            .ToArray();

            var removed = cloudAssociationItemKeys
                            .Except(cloudAssociations.Keys)
                            .ToArray();

            foreach (var id in added)
            {
                // Items whose device state is unsupported are skipped. Their keys are still
                // recorded at the end, so they are not reconsidered while they stay in the map.
                if (!cloudAssociations[id].DeviceState.IsUnsupported() && !cloudAssociationItems.ContainsKey(id))
                {
                    // Declared before construction so the re-sort callback can capture the item
                    // itself.
                    CloudAssociationItemViewModel vm = null;
                    vm = new CloudAssociationItemViewModel(id, store,
                        new Action<string>(Associate),
                        new Action<string, bool>(Disassociate),
                        () => InvokeOnMainThread(() =>
                        {
                            // Recomputes the item's sorted position by product name, then id. The
                            // item moves only if both positions exist and differ.
                            var index = cloudAssociationItems
                                .Values
                                .OrderBy(x => x.ProductName)
                                .ThenBy(x => x.Id)
                                .ToList()
                                .FindIndex(i => i == vm);
                            var currentIndex = cloudAssociationCollection.IndexOf(vm);
                            if (index > -1 && currentIndex > -1)
                            {
                                if (currentIndex != index)
                                    cloudAssociationCollection.Move(currentIndex, index);
                                // Assigning the item back to its slot raises a Replace
                                // notification, so bound views refresh the row even when it did
                                // not move.
                                cloudAssociationCollection[index] = vm;
                            }
                        }));

                    cloudAssociationItems.Add(id, vm);
                    // The item is already in the dictionary, so sorting every value gives its
                    // target slot. Example: existing names A and C plus new B gives index 1.
                    var insertIndex = cloudAssociationItems
                        .Values
                        .OrderBy(x => x.ProductName)
                        .ThenBy(x => x.Id)
                        .ToList()
                        .FindIndex(i => i == vm);

                    cloudAssociationCollection.Insert(insertIndex, vm);
                }
            }

            foreach (var id in removed)
            {
                if (cloudAssociationItems.TryGetValue(id, out var vm))
                {
                    // Disposes before removing from both stores, so a removed item no longer
                    // reacts to the store.
                    vm.Dispose();
                    cloudAssociationItems.Remove(id);
                    cloudAssociationCollection.Remove(vm);
                }
            }

            // Remembers the incoming key collection as the baseline for the next diff.
            cloudAssociationItemKeys = cloudAssociations.Keys;
        }

        void Associate(string productId)
        {
            store.Dispatch(new CloudAssociationAssociate(productId));
        }

        void Disassociate(string productId, bool requestFromDeviceOwner)
        {
            store.Dispatch(new CloudAssociationDisassociate(productId, requestFromDeviceOwner));
        }

        public bool IsOnboarding { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                storeWatcher?.Dispose();
                storeWatcher = null;

                // Disposes every item view model, including any not shown because they were
                // skipped. Only tracked items exist here.
                foreach (var item in cloudAssociationItems.Values)
                    item.Dispose();

                cloudAssociationItems.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
