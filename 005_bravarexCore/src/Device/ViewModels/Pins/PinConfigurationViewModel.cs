/*
 * Lets a user view one room's pins and act on a multi-selection of them. The constructor builds
 * commands around a shared `selectedPins` set. `OnInitialized` watches the pins manager's
 * available controllers, and only while `RoomId` is among them does it subscribe to that room's
 * pin state. Each state update sets the pin counts, maps the status to a view state and refreshes
 * `pinsCollection`, after which the selection is trimmed to pins still present. Pin-changing
 * commands call the manager and then clear the selection, and `Dispose` releases both
 * subscriptions and the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using MvvmCross.Commands;

using meldaTo;

using CyreTro.Os.App;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Pins;

namespace bravarex.Core.Device.ViewModels.Pins
{
    public class PinConfigurationViewModel : BravarexViewModelBase<PinConfigurationViewModelParams>, IPinConfigurationViewModel
    {

        public PinConfigurationViewModel()
        {
            // The state starts at Waiting, and each transition calls `DidMoveToState` so the view
            // re-reads the state and its message.
            viewModelState = new ViewModelStateComponent<EPinConfigurationViewModelState>(EPinConfigurationViewModelState.Waiting, DidMoveToState);

            thread = MvvmCross.Mvx.IoCProvider.Resolve<IWatchableThread>();
            pinsManager = MvvmCross.Mvx.IoCProvider.Resolve<IPinsManager>();

            pinsComparer = new PinsComparer();
            // The selection and the collection share one comparer, so `Contains`, `Add` and the
            // later `IntersectWith` match pins by `PinsComparer` rather than by reference.
            selectedPins = new HashSet<IPin>(pinsComparer);

            // Collection updates are marshalled through `InvokeOnMainThreadAsync`, and the last
            // delegate passed here always returns true.
            pinsCollection = new PinCollection(pinsComparer, textProvider, a => InvokeOnMainThreadAsync(a), () => true);

            PageTitle = textProvider.Text("RoomActions.PinConfiguration", "Configure Pins");


            CommandClearSelection = new MvxCommand(() =>
            {
                selectedPins.Clear();
                // Every selection command ends with `WhenPinsSelectedChanges`, which refreshes the
                // counts and the enabled state of delete and shuffle.
                WhenPinsSelectedChanges();
            });
            CommandMultipleSelect = new MvxCommand<IPin>(entry =>
            {
                // Selecting a pin that is already in the set leaves the set unchanged but still
                // raises the notifications.
                selectedPins.Add(entry);
                WhenPinsSelectedChanges();
            });
            CommandMultipleDeselect = new MvxCommand<IPin>(entry =>
            {
                selectedPins.Remove(entry);
                WhenPinsSelectedChanges();
            });

            CommandDeleteSelected = new MvxCommand(() =>
            {
                // Only assigned pins contribute presets, so unassigned pins in the selection are
                // ignored; `CanExecute` needs at least one assigned pin.
                var presets = selectedPins.Where(x => x.IsAssigned).Select(x => x.MediaPreset).ToList();
                pinsManager.DeletePins(RoomId, presets);
                CommandClearSelection.Execute();

            }, () => selectedPins.Any(x => x.IsAssigned));

            CommandToggleShuffleSelected = new MvxCommand(() =>
            {
                // Each pin is written back with its own preset and the inverse of its own flag, so
                // a mixed selection swaps states rather than converging. For example, shuffled A
                // and unshuffled B end up with A unshuffled and B shuffled.
                foreach (var selectedPin in selectedPins.Where(x => x.IsAssigned && x.CanShuffle))
                {
                    var currentShuffleCondition = selectedPin.IsShuffled;
                    pinsManager.SetPin(RoomId, selectedPin.Index, selectedPin.MediaPreset, !currentShuffleCondition);
                }
                CommandClearSelection.Execute();
            }, () => selectedPins.Any(x => x.IsAssigned && x.CanShuffle));

            CommandSwap = new MvxCommand<(IPin, IPin)>(pins =>
            {
                var (pin1, pin2) = pins;
                // These asserts back up `CanExecute` below, which already rejects a pair with a
                // null pin.
                Do.Assert(pin1 != null, "Swap given a null pin entry.");
                Do.Assert(pin2 != null, "Swap given a null pin entry.");
                pinsManager.Swap(RoomId, new PinSwapPayload(pin1, pin2));
                CommandClearSelection.Execute();
            }, pins =>
            {
                var (pin1, pin2) = pins;
                return pin1 != null && pin2 != null && pinsManager.CanSwap(RoomId, new PinSwapPayload(pin1, pin2));
            });

            CommandCloseOpenActions = new MvxCommand(() =>
            {
                NavigationService.ClearOpenActions(SourceHandler);
            });
        }

        public override void OnInitialized()
        {
            // The subscription is kept so `Dispose` can end it.
            pinsManagerWatcher = pinsManager.AvailableControllers
                .Subscribe(OnAvailablePinControllersChanged);
        }


        public int NumberToDelete => selectedPins
            .Where(x => x.IsAssigned)
            .Count();

        /// <summary>
        /// This counts every shuffle-capable pin whether or not it is assigned, while the toggle
        /// command also requires `IsAssigned`.
        /// </summary>
        public int NumberToShuffle => selectedPins
            .Where(p => p.CanShuffle)
            .Count();

        private string RoomId => Parameters.RoomId;

        /// <summary>
        /// A fresh copy is returned on each read, so callers cannot change the selection through
        /// it.
        /// </summary>
        public IEnumerable<IPin> SelectedItems => new List<IPin>(selectedPins);

        public string ErrorMessageText => viewModelState.StateMessage;

        public EPinConfigurationViewModelState ViewModelState => viewModelState.CurrentState;

        /// <summary>
        /// The arguments are not used, because both properties read straight from `viewModelState`.
        /// </summary>
        private void DidMoveToState(EPinConfigurationViewModelState newState, string statusMessage)
        {
            RaisePropertyChanged(nameof(ViewModelState));
            RaisePropertyChanged(nameof(ErrorMessageText));
        }

        public ObservableCollection<IPin> PinCollection => pinsCollection;


        public uint DevicePinCount
        {
            get => devicePinCount;
            private set => SetProperty(ref devicePinCount, value);
        }

        public uint DevicePinMax
        {
            get => devicePinMax;
            private set => SetProperty(ref devicePinMax, value);
        }

        public IMvxCommand CommandReportIssue { get; }

        public IMvxCommand CommandDeleteSelected { get; private set; }

        public IMvxCommand CommandToggleShuffleSelected { get; private set; }

        public IMvxCommand<(IPin pin1, IPin pin2)> CommandSwap { get; private set; }

        public IMvxCommand CommandCloseOpenActions { get; }

        #region Multiple Selection

        public int NumberOfItemsSelected => selectedPins.Count;

        public IMvxCommand CommandClearSelection { get; }

        public IMvxCommand<IPin> CommandMultipleSelect { get; }

        public IMvxCommand<IPin> CommandMultipleDeselect { get; }

        /// <summary>
        /// This gives the same count as `NumberToShuffle` but goes through a copied list.
        /// </summary>
        public int NumberOfShuffleableItems => SelectedItems.Where(p => p.CanShuffle).Count();


        public bool IsItemSelected(IPin pin)
            => selectedPins.Contains(pin);

        #endregion

        /// <summary>
        /// Forwards to `store`, which is not assigned in this class.
        /// </summary>
        private void Dispatch(Redux.IAction action)
        {
            store.Dispatch(action);
        }

        private void WhenPinsSelectedChanges()
        {
            RaisePropertyChanged(nameof(NumberToDelete));
            RaisePropertyChanged(nameof(NumberToShuffle));

            RaisePropertyChanged(nameof(NumberOfItemsSelected));
            RaisePropertyChanged(nameof(SelectedItems));
            CommandDeleteSelected.RaiseCanExecuteChanged();
            CommandToggleShuffleSelected.RaiseCanExecuteChanged();
        }

        private void UpdateViewModel(PinsState state)
        {
            try
            {
                DevicePinMax = state.DevicePinMax;
                DevicePinCount = state.DevicePinCount;
                // The indexer throws for a status missing from the map. The catch below then logs
                // it, with the pin counts already set and the collection left as it was.
                var viewState = kStatusToViewModelStateMap[state.CurrentStatus];

                viewModelState.MoveToState(viewState, null);

                // Only the first `DevicePinMax` pins are shown; for example, 12 pins with a max of
                // 10 yields 10.
                var presets = state.ThePins.Take((int)DevicePinMax).ToArray();

                // The continuation logs a fault and trims the selection only when the update
                // reports true.
                pinsCollection.UpdateCollection(RoomId, presets).ContinueWith(t =>
                {
                    if(t.IsFaulted)
                    {
                        MvvmCross.Mvx.IoCProvider.Resolve<ILog>().With("PinsViewModel", nameof(UpdateViewModel)).Write("Failed to update pins collection.", t.Exception.GetBaseException());
                    }

                    // A cancelled or faulted task has no usable `Result`, so returning here avoids
                    // reading it.
                    if (t.IsCanceled || t.IsFaulted)
                    {
                        return;
                    }

                    if (t.Result)
                    {
                        UpdateSelectionOnCollectionChanged();
                    }
                });
            }
            catch (Exception e)
            {
                log.With("PinsViewModel", nameof(UpdateViewModel)).Write("Store subscription failed", e);
            }
        }


        /// <summary>
        /// Called after updating the pins collection where the set of selected entries
        /// should be updated to only include those entries that still exist after the collection
        /// has been changed.
        /// </summary>
        private void UpdateSelectionOnCollectionChanged()
        {
            // Pins that have left the collection drop out of the selection, so the counts and
            // commands never act on stale entries.
            selectedPins.IntersectWith(pinsCollection);
            WhenPinsSelectedChanges();
        }

        private void OnAvailablePinControllersChanged(IEnumerable<string> pinControllers)
        {
            // Without a room id there is nothing to match against, so the change is ignored.
            if (string.IsNullOrEmpty(RoomId))
            {
                return;
            }

            bool found = pinControllers.Contains(RoomId);

            // The code acts only when presence differs from whether a subscription exists. Found
            // while unsubscribed means subscribe; missing while subscribed means dispose the
            // subscription and push a WaitingForRoom state; no change means nothing happens.
            if (found != (pinStateSubscription != null))
            {
                pinStateSubscription?.Dispose();
                pinStateSubscription = null;

                if (found)
                {
                    pinStateSubscription = pinsManager.GetStateFor(RoomId)
                        .Subscribe(UpdateViewModel);
                }
                else
                {
                    // Feeding a synthetic state sends the view back to Waiting and runs the
                    // collection update with `PinsState.WaitingForRoom()`.
                    UpdateViewModel(PinsState.WaitingForRoom());
                }
            }
        }

        /// <summary>
        /// `UpdateViewModel` uses this table to turn each store status into the view state shown.
        /// </summary>
        private static readonly Dictionary<EPinsStatus, EPinConfigurationViewModelState> kStatusToViewModelStateMap = new Dictionary<EPinsStatus, EPinConfigurationViewModelState>
        {
            [EPinsStatus.WaitingForRoom] = EPinConfigurationViewModelState.Waiting,
            [EPinsStatus.Unsupported] = EPinConfigurationViewModelState.Unsupported,
            [EPinsStatus.Empty] = EPinConfigurationViewModelState.Empty,
            [EPinsStatus.Error] = EPinConfigurationViewModelState.Error,
            [EPinsStatus.HasPins] = EPinConfigurationViewModelState.PinsAvailable
        };

        private readonly IWatchableThread thread;

        private readonly IPinsManager pinsManager;

        private readonly HashSet<IPin> selectedPins;

        private readonly PinCollection pinsCollection;

        private readonly IViewModelStateComponent<EPinConfigurationViewModelState> viewModelState;

        private System.IDisposable pinsManagerWatcher;

        private System.IDisposable pinStateSubscription;

        private uint devicePinCount;

        private uint devicePinMax;

        private readonly IEqualityComparer<IPin> pinsComparer;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both subscriptions are disposed and nulled, so no further state arrives after
                // disposal.
                pinsManagerWatcher?.Dispose();
                pinsManagerWatcher = null;

                pinStateSubscription?.Dispose();
                pinStateSubscription = null;

                // The collection is disposed last, after its feeding subscriptions have stopped.
                pinsCollection.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
