/*
 * Lets the user choose which other rooms to group with one target room, then dispatches the group
 * and ungroup actions to the store. OnInitialized subscribes to the store, and each relevant
 * change runs UpdateViewModel. That method matches a dictionary of per-room view models to the
 * store's listeners and rooms, rebuilds the sorted list and refreshes sender availability. The
 * toggle commands change selection, and OnGroupedRoomSelectionChanged then compares each room's
 * selection with its grouped state to set the change flag, header, button text and whether Apply
 * is enabled. Applying dispatches actions and returns to Rooms after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.Store;
using bravarex.Core.SelectedRoom.Store;

using MvvmCross;
using MvvmCross.Commands;

using meldaTo;

using CyreTro.Os.App;

using Redux;

namespace bravarex.Core.House.ViewModels
{
    public class GroupConfigurationViewModel : BravarexViewModelBase<ConfigurationViewModelParams>, IGroupConfigurationViewModel
    {
        /// <summary>
        /// Localisation keys for the apply button and the header; every lookup also passes an
        /// English fallback.
        /// </summary>
        internal const string kUpdatingLocalisationKey = "House.GroupConfiguration.GroupButton.Updating";
        internal const string kAllGroupLocalisationKey = "House.GroupConfiguration.GroupButton.AllGrouping";
        internal const string kAllUngroupLocalisationKey = "House.GroupConfiguration.GroupButton.AllUngrouping";
        internal const string kDeviceHeaderLocalisationKey = "House.GroupConfiguration.Header.Main";
        internal const string kDeviceSingleLocalisationKey = "House.GroupConfiguration.Header.Singular";
        internal const string kDeviceMultipleLocalisationKey = "House.GroupConfiguration.Header.Plural";

        /// <summary>
        /// Created in OnInitialized and released in Dispose; every refresh of this view model comes
        /// through it.
        /// </summary>
        private IDisposable? storeSubscription;

        /// <summary>
        /// Per-room view models keyed by room id. They are matched to the store on each update, so
        /// existing instances and their selection survive refreshes.
        /// </summary>
        private readonly Dictionary<string, IGroupableRoomViewModel> currentRooms;
        /// <summary>
        /// Cancels the delayed navigation queued by ConfigureRoomGrouping if this view model is
        /// disposed before the delay ends.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Rooms that were already grouped when the first store update arrived. It is set once and
        /// keeps Apply enabled for ungrouping after every room has been deselected.
        /// </summary>
        private HashSet<IGroupableRoomViewModel>? initialSelectedRoomsInternal;

        private bool hasRooms;
        private string? headerText;
        private bool isConfiguring;
        private bool senderAvailable;
        private string roomToGroupId;
        private string roomToGroupName;
        private string? configureButtonText;
        private string? selectAllButtonText;
        /// <summary>
        /// True when at least one room's selection differs from its grouped state. When it is
        /// false, ConfigureRoomGrouping ungroups every grouped room.
        /// </summary>
        private bool hasRoomGroupingChanges;
        private IReadOnlyList<IGroupableRoomViewModel> roomList;

        public GroupConfigurationViewModel()
        {
            hasRoomGroupingChanges = false;
            roomList = new List<IGroupableRoomViewModel>();
            currentRooms = new Dictionary<string, IGroupableRoomViewModel>();

            // Apply is enabled from CanApply, so any code that changes its inputs must call
            // RaiseCanExecuteChanged.
            CommandConfigure = new MvxCommand(ConfigureRoomGrouping, () => CanApply);
            // Leaves without dispatching anything, so selections made here are thrown away.
            CommandDismissModal = new MvxCommand(() => NavigationService.NavigateRoot("Rooms"));
            CommandToggleRoomSelected = new MvxCommand<IGroupableRoomViewModel>(room =>
            {
                room.IsSelected = !room.IsSelected;
                OnGroupedRoomSelectionChanged();
                // SelectAllButtonText is computed from the selection and has no setter, so its
                // change has to be raised by hand after each toggle.
                RaisePropertyChanged(nameof(SelectAllButtonText));
            });
            CommandToggleSelectAll = new MvxCommand(() =>
            {
                // If any room is selected, this clears every selection; only when none is selected
                // does it select all. For example, three rooms with one selected end with none
                // selected.
                var wasAnySelected = roomList.Any(room => room.IsSelected);

                foreach (var room in roomList)
                    room.IsSelected = !wasAnySelected;

                OnGroupedRoomSelectionChanged();
                RaisePropertyChanged(nameof(SelectAllButtonText));
            });

            PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("RoomActions.GroupConfigration", "Room Grouping");
        }

        protected override bool SubscribeToRoomChanges => false;

        public string RoomToGroupId
        {
            get => roomToGroupId;
            private set => SetProperty(ref roomToGroupId, value);
        }

        private string RoomToGroupName
        {
            get => roomToGroupName;
            // The header includes this name, so it is rebuilt whenever the name is set.
            set
            {
                SetProperty(ref roomToGroupName, value);
                SetNewHeaderText();
            }
        }

        /// <summary>
        /// Only a room that can send can group others with it. Apply stays enabled when nothing is
        /// selected but something was grouped at the start, so that everything can be ungrouped. It
        /// throws if it is read before the first store update has set the initial selection.
        /// </summary>
        public bool CanApply => SenderEnabled && (SelectedRooms.Count() > 0 || initialSelectedRoomsInternal!.Count() > 0);

        public bool IsConfiguring
        {
            get => isConfiguring;
            private set
            {
                SetProperty(ref isConfiguring, value);
                SetNewHeaderText();
            }
        }

        public bool SenderEnabled
        {
            get => senderAvailable;
            private set
            {
                // Notifies CanApply and the apply command only when the value actually changes.
                if (SetProperty(ref senderAvailable, value))
                {
                    RaisePropertyChanged(nameof(CanApply));
                    CommandConfigure.RaiseCanExecuteChanged();
                }
            }
        }

        public bool HasRoomsAvailable
        {
            get => hasRooms;
            private set => SetProperty(ref hasRooms, value);
        }

        public IReadOnlyList<IGroupableRoomViewModel> RoomList
        {
            get => roomList;
            private set => SetProperty(ref roomList, value);
        }

        public string? HeaderText
        {
            get => headerText;
            private set => SetProperty(ref headerText, value);
        }

        public string? ConfigureButtonText
        {
            get => configureButtonText;
            private set => SetProperty(ref configureButtonText, value);
        }

        public string? SelectAllButtonText
        {
            get
            {
                if (roomList.Any(room => room.IsSelected))
                    return textProvider.Text("General.DeselectAll", "Deselect All");

                return textProvider.Text("General.SelectAll", "Select All");
            }
        }

        /// <summary>
        /// Looks at grouping in the store rather than at the current selection; the apply button
        /// label depends on it.
        /// </summary>
        public bool AnyGroupsSet => roomList.Any(r => r.IsGrouped);

        public IEnumerable<IGroupableRoomViewModel> SelectedRooms => roomList.Where(room => room.IsSelected);
        public IMvxCommand<IGroupableRoomViewModel> CommandToggleRoomSelected { get; }

        public IMvxCommand CommandToggleSelectAll { get; }
        public IMvxCommand CommandConfigure { get; }
        public IMvxCommand CommandDismissModal { get; }

        private void CheckForAddedOrRemovedRooms(AppState state)
        {
            // The candidates are the rooms listening to the target, except static zone receivers,
            // plus every available room and every unavailable room still cached, other than the
            // target. Listeners are kept even when they are in neither room list.
            IEnumerable<string?> listeningRooms = state.House.Listeners.ContainsKey(RoomToGroupId)
                ? state.House.Listeners[RoomToGroupId].Where(l => !l.IsStaticZoneReceiver).Select(l => l.Id)
                : Enumerable.Empty<string>();

            IEnumerable<string> availableRooms = state.House.RoomsAvailable
                .Concat(state.House.RoomsUnavailable.Where(id => state.House.RoomCache.ContainsKey(id)))
                .Where(r => r != RoomToGroupId);

            var roomIds = listeningRooms
                .Concat(availableRooms)
                .Distinct();

            // The old keys are copied before the dictionary changes, so both set differences are
            // taken against the rooms from before this update.
            var previousRooms = new HashSet<string?>(currentRooms.Keys);

            var roomsAdded = roomIds
                .Except(previousRooms)
                .ToArray();

            var roomsRemoved = previousRooms
                .Except(roomIds)
                .ToArray();

            // Removed rooms are taken out of the dictionary first and then disposed.
            foreach (var roomId in roomsRemoved)
            {
                var removeRoom = currentRooms[roomId!];
                currentRooms.Remove(roomId!);
                removeRoom.Dispose();
            }

            // New rooms start selected when they are already grouped, so the first selection
            // matches the store's existing groups.
            foreach (var roomId in roomsAdded)
            {
                var addRoom = new GroupableRoomViewModel(roomId!, log, store);
                currentRooms.Add(roomId!, addRoom);
                if (addRoom.IsGrouped)
                    addRoom.IsSelected = true;
            }

            // Recorded only on the first call, from whichever rooms were preselected then; later
            // updates never change it.
            if (initialSelectedRoomsInternal == null)
            {
                initialSelectedRoomsInternal = new HashSet<IGroupableRoomViewModel>(currentRooms.Where(room => room.Value.IsSelected).Select(room => room.Value));
            }

            // The list and the state that depends on selection are rebuilt only when rooms were
            // added or removed.
            if (roomsRemoved.Any() || roomsAdded.Any())
            {
                UpdateRoomList();
                OnGroupedRoomSelectionChanged();
            }
        }

        private void UpdateSongcastSenderAvailable(AppState state)
        {
            // If the target room is not in the cache, SenderEnabled keeps its previous value.
            var roomState = state.House.RoomCache.FirstOrDefault(r => r.Key == RoomToGroupId).Value;
            if (roomState != null)
                SenderEnabled = roomState.SenderEnabled;
        }

        private void UpdateRoomList()
        {
            // A new list sorted by room name replaces the old one instead of changing it in place.
            var newRoomList = currentRooms.Values.OrderBy(x => x.Name).ToList();

            // Force the Collection View to refresh
            RaisePropertyChanged(nameof(SelectedRooms));
            CommandToggleRoomSelected.RaiseCanExecuteChanged();

            RoomList = newRoomList;
            HasRoomsAvailable = newRoomList.Count > 0;
        }

        private void UpdateViewModel(AppState state)
        {
            try
            {
                // Nothing updates until the parameters carry a room id. The name lookup is skipped
                // when the room isn't cached, but rooms and sender state are still refreshed.
                if (Parameters?.RoomId != null)
                {
                    if (state?.House?.RoomCache?.ContainsKey(Parameters?.RoomId) == true)
                    {
                        RoomToGroupName = state.House.RoomCache[Parameters.RoomId].Name;
                        CurrentRoomName = roomToGroupName; // Need to set this explicitly because changing room groups doesn't change the CurrentRoom in store.
                    }
                    CheckForAddedOrRemovedRooms(state);
                    UpdateSongcastSenderAvailable(state);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so a failed update does not escape the
                // subscription callback, and later store changes are still handled.
                log.With(nameof(GroupConfigurationViewModel), nameof(UpdateViewModel)).Write("Store subscription failed", e);
            }
        }

        private void ConfigureRoomGrouping()
        {
            IsConfiguring = true;

            // With no pending selection changes the button reads Ungroup, and applying removes
            // every currently grouped room from its group.
            if (!hasRoomGroupingChanges)
            {
                RoomList.Where(r => r.IsGrouped).ToList().ForEach(r => store.Dispatch(new SelectedRoomRemoveFromGroup(roomId: r.Id)));
            }
            else
            {
                // All actions are worked out before any is dispatched, so each decision uses the
                // selection as it stood when Apply was pressed.
                List<IAction> actions = new List<IAction>();
                foreach (var room in RoomList)
                {
                    // A room that is not grouped but selected gives an add to the target room. A
                    // grouped room that is deselected gives a remove. Unchanged rooms give
                    // nothing.
                    var (added, removed) = CalculateGroupChanges(room);

                    if (added)
                    {
                        actions.Add(new SelectedRoomAddToGroup(roomToGroupId, room.Id));
                    }
                    else if (removed)
                    {
                        actions.Add(new SelectedRoomRemoveFromGroup(roomId: room.Id));
                    }
                }

                foreach (var action in actions)
                {
                    store.Dispatch(action);
                }
            }

            // Allow a small period of time for any device grouping that might be be in progress
            Task.Delay(500).ContinueWith(_ => NavigationService.NavigateRoot("Rooms"), cancellationTokenSource.Token);
        }

        private void OnGroupedRoomSelectionChanged()
        {
            var groupedOthersChanged = false;
            var addAndGroupOthers = RoomList.Count > 0;
            var removeAndUngroupOthers = RoomList.Count > 0;

            // The change flag is set if any room's selection disagrees with its grouped state. For
            // example, a grouped room that was deselected counts as removed and sets it.
            foreach (var room in RoomList)
            {
                var (added, removed) = CalculateGroupChanges(room);
                var groupChangesMade = added || removed;
                groupedOthersChanged |= groupChangesMade;
                if (groupChangesMade)
                {
                    addAndGroupOthers &= added;
                    removeAndUngroupOthers &= removed;
                }
            }

            hasRoomGroupingChanges = groupedOthersChanged;
            SetNewHeaderText();
            SetNewCommandConfigureText();

            // CanApply depends on the selection, so its binding and the command's enabled state
            // are refreshed after every selection change.
            RaisePropertyChanged(nameof(CanApply));
            CommandConfigure.RaiseCanExecuteChanged();
        }

        private (bool, bool) CalculateGroupChanges(IGroupableRoomViewModel? viewModel)
        {
            // A null view model counts as neither grouped nor selected, so it produces no change.
            var wasGrouped = viewModel?.IsGrouped ?? false;
            var isSelected = viewModel?.IsSelected ?? false;
            var added = !wasGrouped && isSelected;
            var removed = wasGrouped && !isSelected;

            return (added, removed);
        }

        private void SetNewCommandConfigureText()
        {
            // If nothing is grouped the label is Group. If there are groups but no pending change
            // or no selection, it is Ungroup; otherwise it is Update. For example, one grouped
            // room plus one newly selected room gives Update.
            if (!AnyGroupsSet)
            {
                ConfigureButtonText = textProvider.Text(kAllGroupLocalisationKey, "Group");
                return;
            }

            if (!hasRoomGroupingChanges || !SelectedRooms.Any())
            {
                ConfigureButtonText = textProvider.Text(kAllUngroupLocalisationKey, "Ungroup");
                return;
            }

            ConfigureButtonText = textProvider.Text(kUpdatingLocalisationKey, "Update");
        }

        private void SetNewHeaderText()
        {
            // With the fallback strings and a target named Lounge, two selected rooms give "Group
            // Lounge With: 2 Devices", one gives "1 Device", and none gives "Group Lounge With:".
            var deviceCount = SelectedRooms.Count();
            string device = deviceCount == 1
                ? textProvider.Text(kDeviceSingleLocalisationKey, "Device")
                : textProvider.Text(kDeviceMultipleLocalisationKey, "Devices");

            string subHeader = string.Format(textProvider.Text(kDeviceHeaderLocalisationKey, "Group {0} With"), roomToGroupName);

            if (SelectedRooms?.Any() == true)
                HeaderText = $"{subHeader}: {deviceCount} {device}";
            else
                HeaderText = $"{subHeader}:";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscription is created in OnInitialized, so disposal expects that to have
                // run. Cancelling the token afterwards stops any navigation still waiting on its
                // delay.
                storeSubscription!.Dispose();
                foreach (IGroupableRoomViewModel currentRoom in currentRooms.Values)
                {
                    currentRoom.Dispose();
                }
                currentRooms.Clear();

                cancellationTokenSource?.Cancel();
                cancellationTokenSource?.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void OnInitialized()
        {
            // The room id has to be set before the subscription starts, because every update
            // filters rooms against it.
            RoomToGroupId = Parameters!.RoomId;

            // Anonymous types compare member by member with Equals, so an update arrives only when
            // one of these five store values differs from the one in the previous state.
            storeSubscription = store.DistinctUntilChanged(state => new
            {
                state.House.CurrentRoom,

                // Watch for changes to available or unavailable rooms (only need update if rooms are added or removed).
                state.House.RoomsAvailable,
                state.House.RoomsUnavailable,

                // If something changes on one of the room states, this subscription is notified.
                state.House.RoomCache,
                state.House.Listeners,
            })
            .Subscribe(state =>
            {
                UpdateViewModel(state);
            });
        }
    }
}
