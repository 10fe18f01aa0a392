/*
 * Keeps the list of volume controllers in step with the store's House and SelectedRoom state. Each
 * store emission goes to UpdateViewModel, which works out availability and, on the main thread,
 * adds, moves, removes and disposes controllers: a master controller at the front, the current
 * room's controller next, then one controller per listener room in SortRooms order. The master and
 * current-room controllers are kept in fields and reused across updates, and are only rebuilt
 * after ClearControllers has disposed them and set those fields to null. The selected controller's
 * IsSelectedVolumeController flag is kept in step by the SelectedVolumeController setter.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.Store;
using bravarex.Core.House.ViewModels;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Support;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;
using Redux;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace bravarex.Core.Common.Volume
{
    public class VolumeViewModel : BravarexViewModelBase<IVolumeViewModelParams>, IVolumeViewModel
    {
        /// <summary>
        /// Two controllers count as equal when their RoomId matches, so a lookup finds a room's
        /// position even when it is given a different controller instance.
        /// </summary>
        private class VolumeControllerViewModelComparer : IEqualityComparer<IVolumeControllerViewModel>
        {
            public bool Equals(IVolumeControllerViewModel x, IVolumeControllerViewModel y)
            {
                return x.RoomId == y.RoomId;
            }

            public int GetHashCode(IVolumeControllerViewModel obj)
            {
                return obj.RoomId.GetHashCode();
            }
        }

        private readonly ObservableCollection<IVolumeControllerViewModel> controllers;
        private bool isAvailable;
        private IVolumeControllerViewModel selectedVolumeController;
        private IDisposable storeSubscription;
        private IVolumeControllerViewModel masterControllerViewModel;
        private IVolumeControllerViewModel currentRoomControllerViewModel;
        private VolumeControllerViewModelComparer controllerComparer = new VolumeControllerViewModelComparer();

        public VolumeViewModel() : base()
        {
            isAvailable = false;
            selectedVolumeController = null;

            controllers = new ObservableCollection<IVolumeControllerViewModel>();

            SelectVolumeControllerCommand = new MvxCommand<IVolumeControllerViewModel>(controller => SelectedVolumeController = controller);
        }

        public override void OnInitialized()
        {
            // Each emission carries both slices together, so the controllers are always rebuilt
            // from one consistent pair of House and SelectedRoom states.
            storeSubscription = store.Select(state => new
            {
                SelectedRoom = state.SelectedRoom,
                House = state.House
            })
            .Subscribe(states =>
                {
                    UpdateViewModel(states.House, states.SelectedRoom);
                });

            PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("Volume.Title", "Volume");
        }


        public bool IsPresentedFullScreen => Parameters.IsPresentedFullscreen;

        protected override bool SubscribeToRoomChanges => false;

        #region IVolumeViewModel

        public bool IsAvailable
        {
            get => isAvailable;
            private set => SetProperty(ref isAvailable, value, nameof(IsAvailable));
        }

        public ObservableCollection<IVolumeControllerViewModel> VolumeControllers => controllers;

        public bool HasOnlyOneVolumeController => VolumeControllers.Count() == 1; 

        public IVolumeControllerViewModel SelectedVolumeController
        {
            get => selectedVolumeController;
            // The old controller's flag is cleared before the swap and the new one's is set after,
            // so at most one controller shows as selected; setting null leaves none selected.
            private set
            {
                if (selectedVolumeController != null)
                {
                    selectedVolumeController.IsSelectedVolumeController = false;
                }

                SetProperty(ref selectedVolumeController, value, nameof(SelectedVolumeController));

                if (selectedVolumeController != null)
                {
                    selectedVolumeController.IsSelectedVolumeController = true;
                }
            }
        }

        public IMvxCommand<IVolumeControllerViewModel> SelectVolumeControllerCommand { get; }

        #endregion

        private void UpdateViewModel(HouseState houseState, SelectedRoomState selectedRoomState)
        {
            try
            {
                // Volume is available only when the house has a current room that is also in
                // RoomsAvailable; an empty CurrentRoom makes it unavailable.
                IsAvailable = !string.IsNullOrEmpty(houseState.CurrentRoom) && houseState.RoomsAvailable.Contains(houseState.CurrentRoom);

                var selectedRoomId = selectedRoomState.Id;

                // With no selected room id, the house's current room is used, and only when the
                // master and current-room controllers are first created.
                if (string.IsNullOrEmpty(selectedRoomId)) selectedRoomId = houseState.CurrentRoom;

                if (masterControllerViewModel == null)
                {
                    masterControllerViewModel = new MasterVolumeControllerViewModel(selectedRoomId);
                }

                if (currentRoomControllerViewModel == null)
                {
                    currentRoomControllerViewModel = new CurrentRoomVolumeControllerViewModel(selectedRoomId);
                }

                InvokeOnMainThread(() =>
                {
                    // The two reused controllers are taken out before ClearControllers, so they
                    // are not disposed and their fields stay set for the next available update.
                    if (!IsAvailable)
                    {
                        controllers.Remove(masterControllerViewModel);
                        controllers.Remove(currentRoomControllerViewModel);
                        ClearControllers();
                        SelectedVolumeController = null;
                        return;
                    }

                    // only show master controller if at least one room is grouped
                    if (selectedRoomState.Listeners.Any())
                    {
                        // A master controller that is already listed is dropped when the selected
                        // room is neither a stream nor a group master; otherwise it is moved to,
                        // or inserted at, index 0.
                        if (controllers.Contains(masterControllerViewModel) && !selectedRoomState.RoomGroupingState.IsStream && !selectedRoomState.RoomGroupingState.IsGroupMaster)
                        {
                            controllers.Remove(masterControllerViewModel);
                        }
                        else if (controllers.Contains(masterControllerViewModel))
                        {
                            var index = controllers.IndexOf(masterControllerViewModel);

                            if(index != 0)
                            {
                                controllers.Move(index, 0);
                            }
                            
                        }
                        else
                        {
                            controllers.Insert(0, masterControllerViewModel);
                        }

                        if (controllers.Contains(currentRoomControllerViewModel))
                        {
                            // The current-room controller stays only while the selected room is
                            // group master, and is kept at index 1, right after the master.
                            if (!selectedRoomState.RoomGroupingState.IsGroupMaster)
                            {
                                controllers.Remove(currentRoomControllerViewModel);
                            } else
                            {
                                var index = controllers.IndexOf(currentRoomControllerViewModel);

                                if (index != 1)
                                {
                                    controllers.Move(index, 1);
                                }

                            }
                        }
                        else if (currentRoomControllerViewModel.IsGroupMaster)
                        {
                            controllers.Insert(1, currentRoomControllerViewModel);
                        }

                        // This query is deferred and is read below before any controller is
                        // removed. listenerRoomIds holds the listeners that do not yet have a
                        // controller.
                        var currentRoomIds = controllers.Where(v => v is ListenerVolumeControllerViewModel).Select(v => v.RoomId);
                        var listenerRoomIds = selectedRoomState.Listeners.Keys.Except(currentRoomIds).ToArray();

                        // Listener controllers whose room has left the listeners are snapshotted
                        // with ToArray, then removed and disposed; if one was selected, the
                        // selection is cleared so the first controller is picked again below.
                        var removed = currentRoomIds.Except(selectedRoomState.Listeners.Keys).ToArray();

                        foreach (var controllerToBeRemoved in controllers.Where(v => removed.Contains(v.RoomId)).ToArray())
                        {
                            controllers.Remove(controllerToBeRemoved);
                            controllerToBeRemoved.Dispose();

                            if (controllerToBeRemoved == SelectedVolumeController)
                            {
                                SelectedVolumeController = null;
                            }
                        }

                        var addedListenerControllers = listenerRoomIds.Select(v => new ListenerVolumeControllerViewModel(v));

                        var sortedControllerCollection = new List<IVolumeControllerViewModel>();

                        sortedControllerCollection.AddRange(controllers);
                        sortedControllerCollection.AddRange(addedListenerControllers);

                        // Existing and new controllers are merged and put in SortRooms order to
                        // find where each new listener belongs; this sorted list is only used for
                        // lookups and is never shown.
                        sortedControllerCollection =
                            sortedControllerCollection
                                    .Select(controller => controller as IGroupingInfoViewModel)
                                    .SortRooms()
                                    .Select(controller => controller as IVolumeControllerViewModel)
                                    .ToList();

                        // New listeners are inserted in ascending target index, so the slots
                        // before each one are filled first. For example, with [M, C, B] and a
                        // sorted order [M, C, A, B, D], A goes in at 2, giving [M, C, A, B], then
                        // D at 4.
                        addedListenerControllers = addedListenerControllers.OrderBy(vm => sortedControllerCollection.IndexOf(vm, controllerComparer));

                        foreach (var listeningController in addedListenerControllers)
                        {
                            var indexOfListeningController = sortedControllerCollection.IndexOf(listeningController, controllerComparer);

                            controllers.Insert(indexOfListeningController, listeningController);
                        }


                        // Only an empty selection is replaced, so a user's choice lasts across
                        // updates while its controller remains in the list.
                        if (SelectedVolumeController == null)
                        {
                            SelectedVolumeController = VolumeControllers.FirstOrDefault();
                        }


                    }
                    else
                    {
                        // remove master controller and all listeners if no rooms grouped

                        controllers.Remove(masterControllerViewModel);
                        controllers.Remove(currentRoomControllerViewModel);

                        ClearControllers();

                        // With no listeners, the current room's controller is the only one left
                        // and is selected.
                        controllers.Insert(0, currentRoomControllerViewModel);

                        SelectedVolumeController = VolumeControllers.FirstOrDefault();
                    }
                }, true);

                RaisePropertyChanged(() => HasOnlyOneVolumeController);

            }
            catch (Exception e)
            {
                // The ILog is resolved here from the IoC container, and any exception from the
                // update is logged rather than thrown.
                Mvx.IoCProvider.Resolve<ILog>().With(nameof(VolumeViewModel), nameof(UpdateViewModel)).Write("Store subscription failed", e);
            }
        }

        /// <summary>
        /// Every listed controller is disposed before the list is emptied. If the master or
        /// current-room controller is still in the list, its field is set to null so that
        /// UpdateViewModel creates a new one.
        /// </summary>
        private void ClearControllers()
        {
            foreach (IDisposable controller in controllers)
            {
                controller.Dispose();

                if (controller == masterControllerViewModel)
                {
                    masterControllerViewModel = null;
                }

                if (controller == currentRoomControllerViewModel)
                {
                    currentRoomControllerViewModel = null;
                }
            }

            controllers.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // storeSubscription is only set in OnInitialized.
                storeSubscription.Dispose(); storeSubscription = null;
                ClearControllers();
                // ClearControllers has already set these fields to null for controllers that were
                // in the list, so these calls only dispose the ones that had been taken out of it,
                // and nothing is disposed twice.
                masterControllerViewModel?.Dispose();
                masterControllerViewModel = null;
                currentRoomControllerViewModel?.Dispose();
                currentRoomControllerViewModel = null;
            }
            base.Dispose(disposing);
        }
    }
}
