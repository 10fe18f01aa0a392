/*
 * Backs the rooms tab by turning the Redux store of AppState into bindable properties and
 * commands. Four store subscriptions drive it. One maps the current house state to
 * EHouseViewModelState. One reacts to House changes to track the selected room index and
 * SingleRoomHouse. One follows the selected room name for the header texts. A throttled one
 * rebuilds GroupedRooms from the listeners of the current room. Child pins and source-list view
 * models report back through events and a callback, the commands dispatch store actions or
 * navigate, and Dispose tears down the subscriptions, handlers and pending refresh delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Airable;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Core.Device.ViewModels.Sources;
using bravarex.Core.House.Store;
using static bravarex.Core.House.Store.HouseState;
using bravarex.Core.Navigation;
using bravarex.Core.Pins;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Settings;
using bravarex.Core.Settings.TorneLio;
using bravarex.Core.Settings.TorneLio.Store;
using bravarex.Core.Support;
using SydeLia;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using Redux;
using CyreTro.Net.Core;
using CyreTro.Net.ControlPoint;
using meldaTo;
using Core.Common.Notifications;
using CyreTro.MediaEndpoint;

namespace bravarex.Core.House.ViewModels
{
    public class HouseViewModel : BravarexViewModelBase<DefaultViewModelParams>, IRoomsViewModel
    {
        const uint kTimeout = 10 * 1000;

        readonly ITagManager tagManager;

        readonly IWatchableThread thread;

        readonly IDisposable roomsWatcher;
        readonly IDisposable currentRoomWatcher;
        readonly IDisposable groupWatcher;
        readonly IDisposable storeWatcher;
        readonly RoomListCollection roomList;
        /// <summary>
        /// Its token is passed to the delay started by DoRefreshDevices and is cancelled in
        /// Dispose, so a pending refresh delay does not outlive this view model.
        /// </summary>
        readonly CancellationTokenSource refreshDevicesToken = new CancellationTokenSource();
        readonly IDisposable startupRefreshWatcher;
        readonly ISupportInjectors supportInjectors;
        
        readonly IPinsViewModel pinsViewModelInternal;
        readonly INotificationManager notificationManager;

        readonly SourceListViewModel sourceListViewModelInternal;
        readonly ViewModelStateComponent<EHouseViewModelState> vmState;

        readonly string pinsText;
        readonly string sourcesText;

        IReadOnlyList<IRoomInfoViewModel> groupList;
        readonly RoomInfoViewModel masterRoomViewModel;
        readonly RoomInfoViewModel currentRoomViewModel;
        /// <summary>
        /// Keyed by listener id, one RoomInfoViewModel per listener of the current room. This
        /// dictionary owns those view models and disposes each one when its id leaves the listener
        /// set.
        /// </summary>
        readonly Dictionary<string, RoomInfoViewModel> currentListeners;
        /// <summary>
        /// Grouping state per RoomCache key as seen by the last UpdateGroupInfo call. A later call
        /// compares against it to tell whether any room's grouping changed.
        /// </summary>
        readonly IDictionary<string, RoomGroupingState> previousListenerRoomGroupingStates;
        /// <summary>
        /// Starts as a fresh RoomGroupingState, so the first group update compares the store's
        /// selected-room state against that default.
        /// </summary>
        private RoomGroupingState previousSelectedRoomGroupingState = new RoomGroupingState();

        private readonly RoomGroupingStateComparer groupingStateComparer = new RoomGroupingStateComparer(); 

        bool isRefreshing;
        bool hasSources;
        bool firstGroupingUpdate;
        bool anyListeners;
        string roomSelectionLabelText;
        bool singleRoomHouse;
        int currentlySelectedRoomIndex;
        string selectedRoomName;

        internal HouseViewModel(ILog log = null, IStore<AppState> store = null, ILocalisedTextProvider textProvider = null,
            IPinsManager pinsManager = null, INavigationService navService = null, IWatchableThread thread = null,
            IStandardRoomCache stdRoomCache = null, ISupportInjectors supportInjectors = null,
            INotificationManager notificationManager = null)
            :base(log, store, textProvider, navService)
        {
            PageTitle = this.textProvider.Text("TabBar.Rooms", "Rooms");

            // Each dependency left null by the caller is resolved from the MvvmCross IoC container
            // instead.
            this.thread = thread ?? Mvx.IoCProvider.Resolve<IWatchableThread>();
            this.supportInjectors = supportInjectors ?? Mvx.IoCProvider.Resolve<ISupportInjectors>();
            this.notificationManager = notificationManager ?? Mvx.IoCProvider.Resolve<INotificationManager>();

            tagManager = new TagManager();

            // The state machine starts in WaitingForRoom. Each move goes through
            // OnViewModelStateChanged, which raises ViewModelState for bindings.
            vmState = new ViewModelStateComponent<EHouseViewModelState>(EHouseViewModelState.WaitingForRoom, OnViewModelStateChanged);
            // The room list marshals its collection changes to the main thread through
            // InvokeOnMainThread and builds each entry through RoomViewModelFactory. It fills in after
            // the house state that listed the rooms, so each of its changes works out SingleRoomHouse
            // again. The app thread sets the cache's list in work queued while the app was built, so
            // the list is read there, after that work.
            IWatchableOrdered<IStandardRoom> rooms = null;
            this.thread.Execute(() => rooms = (stdRoomCache ?? Mvx.IoCProvider.Resolve<IStandardRoomCache>()).RoomsList);
            roomList = new RoomListCollection(rooms, a => InvokeOnMainThread(() =>
            {
                a();
                SingleRoomHouse = roomList.Count <= 1;
            }), RoomViewModelFactory);
            masterRoomViewModel = RoomInfoViewModel.ForMasterRoom(this.log, this.store, this.textProvider);
            currentRoomViewModel = RoomInfoViewModel.ForCurrentRoom(this.log, this.store, this.textProvider);
            // Empty until the first throttled group update fills it, so bindings never see null.
            GroupedRooms = new IRoomInfoViewModel[0];

            currentListeners = new Dictionary<string, RoomInfoViewModel>();
            previousListenerRoomGroupingStates = new Dictionary<string, RoomGroupingState>();

            // IsRefreshing follows the startup search while it runs. Its setter uses ?. on
            // CommandRefreshDevices because that command is only assigned further down this
            // constructor.
            startupRefreshWatcher = this.supportInjectors.ObservableStartupSearchActive.Subscribe(active => IsRefreshing = active);

            pinsViewModelInternal = new PinsViewModel(this.log, this.store, thread, pinsManager ?? Mvx.IoCProvider.Resolve<IPinsManager>(), this.textProvider, NavigationService);
            // Only DevicePinCount changes are forwarded, re-raised as NumberOfDevicePins. Dispose
            // removes this handler.
            pinsViewModelInternal.PropertyChanged += PinsViewModelInternalPropertyChanged;
            sourceListViewModelInternal = new SourceListViewModel(this.log, this.store, NavigationService, pinsManager ?? Mvx.IoCProvider.Resolve<IPinsManager>(), OnSourceStateChanged);
            // The source list reports only changes of its state, so its first state is taken here.
            OnSourceStateChanged(sourceListViewModelInternal.ViewModelState);

            // DistinctUntilChanged on the projected CurrentHouseState means
            // CalculateViewModelState runs only when that projection differs from the previous one
            // by its equality.
            storeWatcher = 
                this.store.Select(state => state.House.GetCurrentHouseState())
                    .DistinctUntilChanged()
                    .Subscribe(x => this.CalculateViewModelState(x));

            // Fires whenever state.House differs from the previous value, to refresh the selected
            // index and SingleRoomHouse.
            roomsWatcher = 
                this.store.DistinctUntilChanged(state => state.House)
                    .Subscribe(UpdateRoomsList);

            currentRoomWatcher = 
                this.store.DistinctUntilChanged(state => state.SelectedRoom.Name)
                    .Subscribe(state => 
                    {
                        try
                        {
                            SelectedRoomName = state.SelectedRoom.Name;
                        }
                        catch (Exception e)
                        {
                            Mvx.IoCProvider.Resolve<ILog>().With("HouseViewModel", "Update current room").Write("Store subscription failed", e);
                        }
                    });

            // The key is an anonymous type, which compares member by member, so a change to any of
            // the four values passes. Throttle then lets through only the last state after 100 ms
            // without a new one, so a burst of store updates leads to a single UpdateGroupInfo
            // call on the Rx default scheduler.
            groupWatcher = 
                this.store.DistinctUntilChanged(
                    state => new { selectedRoomGroupingState = state.SelectedRoom.RoomGroupingState, curr = state.House.CurrentRoom, listeners = state.House.Listeners, present = state.House.RoomsAvailable })
                    .Throttle(TimeSpan.FromMilliseconds(100))
                    .Subscribe(UpdateGroupInfo);

            HouseSetStandby = new MvxCommand(DoSetHouseInStandby);
            CommandOpenSettings = new MvxCommand(DoOpenSettings);
            CommandViewDeviceUpdates = new MvxCommand(DoShowDeviceUpdates);
            CommandOpenNetworkSettings = new MvxCommand(DoOpenNetworkSettings);
            CommandOpenTorneLio = new MvxCommand(DoOpenTorneLio);
            // The dispatch is scheduled on the app thread. The can-execute check rejects a null
            // room and any room whose Available is false.
            HouseSetCurrentRoom = new MvxCommand<IRoomViewModel>(
                room => this.thread.Schedule(() => this.store.Dispatch(new HouseSetCurrentRoom(room.RoomId))),
                room => room != null && room.Available);

            // Refresh is disabled while IsRefreshing is true, and the IsRefreshing setter
            // re-queries this check.
            CommandRefreshDevices = new MvxCommand(DoRefreshDevices, () => !IsRefreshing);
            CommandViewAllRooms = new MvxCommand(DoViewAllRooms);
            CommandViewAllPins = new MvxCommand(DoViewAllPins);

            pinsText = this.textProvider.Text("Pin.Header", "Pins");
            sourcesText = this.textProvider.Text("DeviceConfiguration.Sources.Header", "Sources");
        }


        void PinsViewModelInternalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IPinsViewModel.DevicePinCount))
            {
                RaisePropertyChanged(nameof(NumberOfDevicePins));
            }
        }
        

        public ObservableCollection<IRoomViewModel> RoomList => roomList;
        public IReadOnlyList<IRoomInfoViewModel> GroupedRooms { get => groupList; set => SetProperty(ref groupList, value); }

        public EHouseViewModelState ViewModelState => vmState.CurrentState;

        public bool SingleRoomHouse { get => singleRoomHouse; set => SetProperty(ref singleRoomHouse, value); }

        public int CurrentlySelectedRoomIndex { get => currentlySelectedRoomIndex; private set => SetProperty(ref currentlySelectedRoomIndex, value); }

        public string RoomSelectionLabelText { get => roomSelectionLabelText; set => SetProperty(ref roomSelectionLabelText, value); }
        
        /// <summary>
        /// Both headers prefix the localised word with the selected room name. For example,
        /// "Kitchen" with "Pins" gives "Kitchen Pins". Before any name arrives the null name
        /// interpolates as empty, giving " Pins".
        /// </summary>
        public string PinsHeaderText => $"{selectedRoomName} {pinsText}";

        public uint NumberOfDevicePins => pinsViewModelInternal.DevicePinCount;

        public string SourcesHeaderText => $"{selectedRoomName} {sourcesText}";

        public bool IsRefreshing
        {
            get => isRefreshing;
            // Besides raising the change, the setter re-evaluates CommandRefreshDevices so the
            // refresh button enables or disables with the flag.
            private set
            {
                SetProperty(ref isRefreshing, value);
                CommandRefreshDevices?.RaiseCanExecuteChanged();
            }
        }

        public IMvxCommand HouseSetStandby { get; }
        public IMvxCommand CommandOpenSettings { get; }
        public IMvxCommand CommandViewDeviceUpdates { get; }
        public IMvxCommand CommandOpenNetworkSettings { get; }
        public IMvxCommand CommandOpenTorneLio { get; }
        public IMvxCommand<IRoomViewModel> HouseSetCurrentRoom { get; }
        public IMvxCommand CommandRefreshDevices { get; }
        public IMvxCommand CommandViewAllRooms { get; }
        public IMvxCommand CommandViewAllPins { get; }

        private string SelectedRoomName
        {
            get => selectedRoomName;
            // There is no equality check, so every assignment raises both header properties, which
            // are derived from this name.
            set
            {
                selectedRoomName = value;
                RaisePropertyChanged(nameof(PinsHeaderText));
                RaisePropertyChanged(nameof(SourcesHeaderText));
            }
        }

        public override void OnInitialized()
        {
        }

        void OnSourceStateChanged(ESourceListViewModelState newViewModelState)
        {
            // Only Default and AllInvisible count as having sources. Every other state
            // clears HasSources.
            if (newViewModelState == ESourceListViewModelState.Default ||
                newViewModelState == ESourceListViewModelState.AllInvisible)
            {
                HasSources = true;
            }
            else HasSources = false;
        }

        public IPinsViewModel PinsViewModel => pinsViewModelInternal;
        public ISourceListViewModel SourceListViewModel => sourceListViewModelInternal;

        public bool HasSources

        {
            get => hasSources; 
            private set => SetProperty(ref hasSources, value);
        }

        public bool AnyListeners
        {
            get => anyListeners;
            private set => SetProperty(ref anyListeners, value);
        }

        /// <summary>
        /// The error message is not used here. Bindings only learn that ViewModelState changed.
        /// </summary>
        void OnViewModelStateChanged(EHouseViewModelState incomingState, string errorMessage)
        {
            RaisePropertyChanged(nameof(ViewModelState));
        }

        /// <summary>
        /// Called for each distinct House value. It records the index of the selected room in
        /// roomList and recomputes SingleRoomHouse, which is also recomputed on each room list
        /// change.
        /// </summary>
        void UpdateRoomsList(AppState state)
        {
            try
            {
                GetGroupedRooms(state);

                if (!String.IsNullOrEmpty(state.House.CurrentRoom))
                {
                    // Takes the first entry whose IsSelected is true. With rooms [A, B, C] and B
                    // selected, the index becomes 1. If no entry is selected, the previous index
                    // stays.
                    for (var i = 0; i < roomList.Count; i++)
                    {
                        var room = roomList[i];
                        if (room.IsSelected)
                        {
                            CurrentlySelectedRoomIndex = i;
                            break;
                        }
                    }
                }

                SingleRoomHouse = roomList.Count <= 1;
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILog>().With("HouseViewModel", nameof(UpdateRoomsList)).Write("Store subscription failed", e);
            }
        }

        /// <summary>
        /// Compares the throttled state with what this view model saw last time. The listener view
        /// models and the grouping list are rebuilt only when listeners were added or removed, or
        /// when any room's grouping state changed.
        /// </summary>
        private void UpdateGroupInfo(AppState state)
        {
            try
            {
                var activeListeners = GetListenerIds(state);

                // This is a live view of the dictionary's keys. Both differences are copied with
                // ToArray before UpdateCurrentListeners changes the dictionary, since enumerating
                // the key collection during those changes would throw. For example, with keys {x,
                // y} and active ids {y, z}, z is added and x is removed.
                var activeKeys = currentListeners.Keys;
                var addedListeners = activeListeners.Except(activeKeys).Where(id => !string.IsNullOrEmpty(id)).ToArray();
                var removedListeners = activeKeys.Except(activeListeners).ToArray();

                var groupingStateChanged = false;

                // A room key not seen before counts as a change. Each room's state is stored for
                // the next call, so only the differences between consecutive updates are caught.
                foreach (var room in state.House.RoomCache)
                {
                    if (previousListenerRoomGroupingStates.ContainsKey(room.Key))
                    {
                        groupingStateChanged |= !groupingStateComparer.Equals(room.Value.GroupingState, previousListenerRoomGroupingStates[room.Key]);
                    }
                    else
                    {
                        groupingStateChanged = true;
                    }

                    previousListenerRoomGroupingStates[room.Key] = room.Value.GroupingState;
                }

                groupingStateChanged |= !groupingStateComparer.Equals(previousSelectedRoomGroupingState, state.SelectedRoom.RoomGroupingState);
                previousSelectedRoomGroupingState = state.SelectedRoom.RoomGroupingState;

                // UpdateCurrentListeners comes first in the condition, so it runs on every call
                // and keeps the listener dictionary and AnyListeners current even when no grouping
                // state changed.
                if (UpdateCurrentListeners(addedListeners, removedListeners) || firstGroupingUpdate || groupingStateChanged)
                {
                    UpdateGroupsList();
                }
                firstGroupingUpdate = false;
            }
            catch (Exception e)
            {
                // Exceptions are logged here rather than thrown out of the store subscription
                // callback.
                log.With(nameof(HouseViewModel), nameof(UpdateGroupInfo)).Write("Store subscription failed", e);
            }
        }

        /// <summary>
        /// Returns the ids listed under the current room's id in House.Listeners. The list is empty
        /// when the current room has no id or no entry there.
        /// </summary>
        private List<string> GetListenerIds(AppState state)
        {
            List<string> activeListeners = new List<string>();

            if (!string.IsNullOrEmpty(currentRoomViewModel.RoomId) && state.House.Listeners.ContainsKey(currentRoomViewModel.RoomId))
            {
                activeListeners.AddRange(state.House.Listeners[currentRoomViewModel.RoomId].Select(itm => itm.Id));
            }

            return activeListeners;
        }

        /// <summary>
        /// Disposes and drops the view models of removed ids, then creates a listener-room view
        /// model for each added id. Except yields distinct ids, so Add never meets a duplicate key
        /// here. Returns true if either loop did anything.
        /// </summary>
        private bool UpdateCurrentListeners(IEnumerable<string> addedListeners, IEnumerable<string> removedListeners)
        {
            bool req = false;
            foreach (var removedId in removedListeners)
            {
                currentListeners[removedId].Dispose();
                currentListeners.Remove(removedId);
                req = true;
            }

            foreach (var addedId in addedListeners)
            {
                var roomVm = RoomInfoViewModel.ForListenerRoom(currentRoomViewModel.RoomId, addedId, log, store, textProvider);
                currentListeners.Add(addedId, roomVm);
                req = true;
            }

            AnyListeners = currentListeners.Any();

            return req;
        }

        /// <summary>
        /// Picks one of three layouts. A group master is sorted together with its listeners by
        /// SortRooms against masterRoomViewModel. A non-master lists the master view model first
        /// and then its listeners by RoomName. Without listeners, only the current room is listed.
        /// </summary>
        private void UpdateGroupsList()
        {
            List<IRoomInfoViewModel> displayListeners;
            if (currentListeners.Any())
            {
                if (currentRoomViewModel.IsGroupMaster)
                {
                    var toSort = new List<RoomInfoViewModel>(currentListeners.Count + 1);
                    toSort.Add(currentRoomViewModel);
                    foreach (var roomViewModel in currentListeners.Values)
                    {
                        toSort.Add(roomViewModel);
                    }

                    displayListeners = toSort.Select(room => (IGroupingInfoViewModel)room).SortRooms(masterRoomViewModel).Select(room => room as IRoomInfoViewModel).ToList();
                }
                else
                {
                    displayListeners = new List<IRoomInfoViewModel> { masterRoomViewModel };

                    // For example, listeners named "Study" and "Attic" give [master, Attic,
                    // Study].
                    foreach (var senderRoomGroup in currentListeners.Values.OrderBy(x => x.RoomName))
                    {
                        displayListeners.Add(senderRoomGroup);
                    }
                }
            }
            else
            {
                displayListeners = new List<IRoomInfoViewModel> { currentRoomViewModel };
            }

            GroupedRooms = displayListeners;
        }

        /// <summary>   Gets the grouped rooms. </summary>
        /// <param name="state">    The state. </param>
        /// <returns>   The grouped rooms. </returns>
        IEnumerable<string> GetGroupedRooms(AppState state)
        {
            // Flattens every room's listener list into one sequence of distinct ids. The query is
            // deferred and runs only when the result is enumerated.
            var gr = state.House.Listeners.Values.SelectMany(v => v)
                                                 .Select(itm => itm.Id).Distinct();
            return gr;
        }

        /// <summary>
        /// Maps the house state to one view state. With a selected room, the checks run in this
        /// order: available gives CurrentRoomAvailable, searching gives WaitingForRoom, rooms found
        /// gives SystemNotFound, otherwise NoRoomsFound. Without a selected room, searching or
        /// found rooms give WaitingForRoom, otherwise NoRoomsFound. For example, a selected room
        /// that is unavailable, with no search running and rooms found, yields SystemNotFound.
        /// </summary>
        void CalculateViewModelState(CurrentHouseState currentHouseState)
        {
            if (currentHouseState.HasSelectedRoom)
            {
                if (currentHouseState.SelectedRoomIsAvailable)
                {
                    vmState.MoveToState(EHouseViewModelState.CurrentRoomAvailable);
                }
                else if (currentHouseState.IsSearchingForRooms)
                {
                    vmState.MoveToState(EHouseViewModelState.WaitingForRoom);
                }
                else if (currentHouseState.HasFoundRooms)
                {
                    vmState.MoveToState(EHouseViewModelState.SystemNotFound);
                }
                else
                {
                    vmState.MoveToState(EHouseViewModelState.NoRoomsFound);
                }
            }
            else
            {
                if (currentHouseState.IsSearchingForRooms || currentHouseState.HasFoundRooms)
                {
                    vmState.MoveToState(EHouseViewModelState.WaitingForRoom);
                }
                else
                {
                    vmState.MoveToState(EHouseViewModelState.NoRoomsFound);
                }
            }
        }

        /// <summary>
        /// Dispatches the standby action first, then shows an info notification. The notification
        /// builder receives the store through a lambda rather than the store itself.
        /// </summary>
        void DoSetHouseInStandby()
        {
            store.Dispatch(new HouseSetStandby(true));
            var builder = new NotificationBuilder(this, textProvider.Text("House.StandbyAll.Info", "Putting systems into standby"),
                    () => store, ENotificationPriority.Info, ENotificationOptions.None);
            notificationManager.ShowNotification(builder.Build());
        }

        void DoOpenSettings()
        {
            // The root is reset to SourceHandler, then "More" is opened with "root". Complete
            // carries out the chained steps as one navigation.
            NavigationService.StartMultiNavigation()
                .NavigateRoot(SourceHandler)
                .NavigateInto("More", "root")
                .Complete();
        }

        void DoShowDeviceUpdates()
        {
            NavigationService.NavigateInto(SourceHandler, "device-updates");
        }

        void DoOpenNetworkSettings()
        {
            SettingsNavigationHandler.NavigateToCurrentSubnet(NavigationService);
        }

        void DoViewAllRooms()
        {
            NavigationService.NavigateInto(SourceHandler, "view-all-systems");
        }

        void DoViewAllPins()
        {
            NavigationService.NavigateInto(SourceHandler, "view-all-pins");
        }

        void DoOpenTorneLio()
        {
            // The message prefix goes into the store before navigating, so it is already set when
            // the TorneLio problem-solution screen opens.
            this.store.Dispatch(new TorneLioSetMessagePrefix($"[House~SystemDiscovery]"));
            SettingsNavigationHandler.NavigateToTorneLioProblemSolution(NavigationService);
        }

        /// <summary>
        /// Starts a device search, then keeps IsRefreshing true for SydeLiaClient.kSearchTime
        /// through a delay whose continuation clears the flag. The delay is tied to
        /// refreshDevicesToken so Dispose can cancel it.
        /// </summary>
        void DoRefreshDevices()
        {
            supportInjectors.Refresh(false, false);
            
            IsRefreshing = true;
            Task.Delay(SydeLiaClient.kSearchTime, refreshDevicesToken.Token).ContinueWith(_ => IsRefreshing = false);
        }

        /// <summary>
        /// Used by roomList to build each entry. Every room view model shares this view model's
        /// store, tagManager and notification manager, and gets this instance as a constructor
        /// argument.
        /// </summary>
        RoomViewModel RoomViewModelFactory(string roomId)
        {
            return new RoomViewModel(roomId, store, tagManager, this, textProvider, notificationManager);
        }

        RoomListCollection CreateRoomList()
        {
            return new RoomListCollection(Mvx.IoCProvider.Resolve<IStandardRoomCache>().RoomsList, a => InvokeOnMainThread(a), RoomViewModelFactory);
        }

        /// <summary>
        /// Releases the subscriptions first, so no store update reaches a half-disposed object. It
        /// then cancels the pending refresh delay before disposing its token, detaches from the
        /// pins view model so that child holds no handler into this one, and finally disposes the
        /// room list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                storeWatcher.Dispose();
                roomsWatcher.Dispose();
                currentRoomWatcher.Dispose();
                groupWatcher?.Dispose();
                startupRefreshWatcher?.Dispose();
                
                if (refreshDevicesToken != null)
                {
                    refreshDevicesToken.Cancel();
                    refreshDevicesToken.Dispose();
                }

                if (pinsViewModelInternal != null)
                {
                    pinsViewModelInternal.PropertyChanged -= PinsViewModelInternalPropertyChanged;
                }

                roomList.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
