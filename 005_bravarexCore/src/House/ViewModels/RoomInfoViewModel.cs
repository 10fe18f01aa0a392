/*
 * Presents one room's name, standby state and grouping flags to a view, and keeps them in step
 * with a Redux-style store of AppState. A static factory picks one of three roles: the selected
 * room as a master, the selected room as itself, or one listener of a selected room. The role
 * decides which slice of state is observed and how it is mapped onto properties. Each state change
 * passes through a DistinctUntilChanged subscription into an update method, which sets bindable
 * properties and decides whether the standby control is shown. The standby command turns the
 * current values back into dispatched actions, and Dispose ends the store subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using meldaTo;
using CyreTro.Os.App;
using Redux;
using bravarex.Core.House.Store;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.ValueConverters.House;

namespace bravarex.Core.House.ViewModels
{
    /// <summary>
    /// Bindable room summary whose behaviour depends on the role fixed at construction; the
    /// constructor is private, so only the static factories create instances.
    /// </summary>
    class RoomInfoViewModel : MvxViewModel,
                                 IRoomInfoViewModel
    {
        readonly ILog log;
        /// <summary>
        /// Id of the selected room whose entry in House.Listeners a listener-role instance reads
        /// and rejoins; empty for the master and current roles.
        /// </summary>
        readonly string parentId;
        readonly IStore<AppState> store;
        /// <summary>
        /// Role chosen by the factory and read by SubscribeToStore to pick the projection and the
        /// update method.
        /// </summary>
        readonly ERoomInfoViewModelType type;
        /// <summary>
        /// Handle returned by SubscribeToStore; Dispose releases it to stop further updates.
        /// </summary>
        readonly IDisposable storeSubscription;
        readonly ILocalisedTextProvider textProvider;

        string roomId;
        string roomName;
        bool standby;
        /// <summary>
        /// Set to true by the listener or master update method and never cleared; the standby
        /// command branches on these two flags.
        /// </summary>
        bool isListener;
        bool isMaster;
        /// <summary>
        /// Listener rooms of the selected room, assigned only by the master update; the master
        /// branch of the command iterates it.
        /// </summary>
        IEnumerable<ListeningRoomState> listeners;
        readonly RoomNameValueConverter roomNameValueConverter;
        uint numberOfListeners;
        bool isStream;
        bool isGroupMaster;
        bool isGroupedStream;
        bool isZoneOfGroupedStream;
        bool shouldShowStandbyControl;
        bool isStaticZone;
        string senderRoomId;

        private RoomInfoViewModel(string roomId,
                                  string parentId,
                                  ERoomInfoViewModelType type,
                                  ILog log,
                                  IStore<AppState> store,
                                  ILocalisedTextProvider textProvider)
        {
            this.roomId = roomId;
            this.parentId = parentId;
            this.type = type;
            this.textProvider = textProvider;
            this.log = log;
            this.store = store;
            this.storeSubscription = SubscribeToStore();
            CommandToggleStandby = new MvxCommand(() =>
            {
                // Master role: the room and each of its listeners are dispatched to the opposite
                // of the master's current Standby value.
                if (isMaster)
                {
                    store.Dispatch(new SelectedRoomSetStandby(RoomId, !Standby));
                    foreach (var listener in listeners)
                    {
                        // Taken from the listener's store state before its standby is changed; a
                        // listener that was in standby is then re-added to this room's group with
                        // SelectedRoomAddToGroup(RoomId, listener.Id).
                        var wasStandby = listener.Standby != EStandby.eOff;
                        store.Dispatch(new SelectedRoomSetStandby(listener.Id, !Standby));

                        if (wasStandby)
                        {
                            store.Dispatch(new SelectedRoomAddToGroup(this.RoomId, listener.Id));
                        }
                    }

                    return;
                }

                // Read before dispatching so it describes the state prior to the toggle. Example:
                // a listener with Standby true gives true, is dispatched to false, then rejoins
                // the group of parentId. A current-role room never rejoins because isListener is
                // false for it.
                var wasListenerStandby = isListener && Standby;
                store.Dispatch(new SelectedRoomSetStandby(RoomId, !Standby));

                if (wasListenerStandby)
                {
                    store.Dispatch(new SelectedRoomAddToGroup(this.parentId, RoomId));
                }
            });
        }

        /// <summary>
        /// RoomId, RoomName and Standby have private setters, so they change only through the store
        /// update methods.
        /// </summary>
        public string RoomId
        {
            get { return roomId; }
            private set { SetProperty(ref roomId, value, nameof(RoomId)); }
        }

        public string RoomName
        {
            get { return roomName; }
            private set { SetProperty(ref roomName, value, nameof(RoomName)); }
        }

        public bool Standby
        {
            get { return standby; }
            private set { SetProperty(ref standby, value, nameof(Standby)); }
        }

        public uint NumberOfListeners
        {
            get { return numberOfListeners; }
            // The setter also raises a RoomName change, so bindings re-read the name whenever the
            // listener count changes. The master role builds its name with a converter that
            // receives this view model.
            set
            {
                SetProperty(ref numberOfListeners, value, nameof(NumberOfListeners));
                RaisePropertyChanged(nameof(RoomName));
            }
        }

        public IMvxCommand CommandToggleStandby { get; }

        public bool IsStream
        {
            get => isStream;
            set => SetProperty(ref isStream, value, nameof(IsStream));
        }

        public bool IsGroupMaster
        {
            get => isGroupMaster;
            set => SetProperty(ref isGroupMaster, value, nameof(IsGroupMaster));
        }

        public bool IsGroupedStream
        {
            get => isGroupedStream;
            set => SetProperty(ref isGroupedStream, value, nameof(IsGroupedStream));
        }

        public bool IsZoneOfGroupedStream
        {
            get => isZoneOfGroupedStream;
            set => SetProperty(ref isZoneOfGroupedStream, value, nameof(IsZoneOfGroupedStream));
        }

        public bool ShouldShowStandbyControl
        {
            get => shouldShowStandbyControl;
            set => SetProperty(ref shouldShowStandbyControl, value, nameof(ShouldShowStandbyControl));
        }

        public bool IsStaticZone
        {
            get => isStaticZone;
            set => SetProperty(ref isStaticZone, value, nameof(IsStaticZone));
        }

        public string SenderRoomId
        {
            get => senderRoomId;
            set => SetProperty(ref senderRoomId, value, nameof(SenderRoomId));
        }

        IDisposable SubscribeToStore()
        {
            // Each role observes its own projection of the state, and DistinctUntilChanged drops
            // any emission equal to the previous one.
            switch (type)
            {
                case ERoomInfoViewModelType.Master:
                    // Anonymous types compare their members by value, so a change in either the
                    // selected room or the listener map triggers an update.
                    return store
                        .Select(state => new
                        {
                            state.SelectedRoom,
                            state.House.Listeners,
                        })
                        .DistinctUntilChanged()
                        .Subscribe(state =>
                        {
                            UpdateViewModelAsMasterRoom(state.SelectedRoom, state.Listeners);
                        });

                case ERoomInfoViewModelType.Current:
                    return store
                        .Select(state => state.SelectedRoom)
                        .DistinctUntilChanged()
                        .Subscribe(UpdateViewModelAsCurrentRoom);

                case ERoomInfoViewModelType.Listener:
                    return store
                        .Select(state =>
                        {
                            // A selected room with no entry in the listener map yields an empty
                            // sequence, so the update finds no matching listener.
                            if (!state.House.Listeners.ContainsKey(this.parentId)) return Enumerable.Empty<ListeningRoomState>();

                            IEnumerable<ListeningRoomState> listeners = state.House.Listeners[this.parentId];
                            return listeners;

                        })
                        .DistinctUntilChanged()
                        .Subscribe(UpdateViewModelAsListenerRoom);

                default:
                    // Reached only for a value outside the three roles, in which case the
                    // constructor throws.
                    throw new Exception("Unknown ViewModel type.");
            }
        }

        void UpdateViewModelAsMasterRoom(SelectedRoomState state,
                                         IReadOnlyDictionary<string, IReadOnlyCollection<ListeningRoomState>> listeners)
        {
            // Exceptions are logged here rather than thrown out of the subscription callback.
            try
            {
                // Grouping is applied before the name, so the converter, which receives this view
                // model, sees the current grouping values.
                UpdateGroupingInfoProperties(state.RoomGroupingState);
                this.RoomId = state.Id;
                this.RoomName = RoomNameValueConverter.ConvertUnboxed(state.Name, true, this, textProvider);
                this.Standby = state.Standby != EStandby.eOff;
                // Enables the master branch of the command. Under the visibility rule below, a
                // stream room with one listener hides the control (1 > 1 is false), a stream room
                // with two listeners shows it, and a non-stream room always shows it.
                this.isMaster = true;
                // A missing key gives an empty sequence, so the command's loop dispatches nothing
                // for listeners.
                this.listeners = listeners.ContainsKey(state.Id)
                    ? listeners[state.Id]
                    : Enumerable.Empty<ListeningRoomState>();

                // Don't show this control within VMs representing media stream rooms unless Selected
                // Room has one or more listeners
                ShouldShowStandbyControl = !IsStream || NumberOfListeners > 1;
            }
            catch (Exception e)
            {
                this.log.With(nameof(RoomInfoViewModel), nameof(UpdateViewModelAsMasterRoom))
                         .Write("Store subscription failed.", e);
            }
        }

        void UpdateViewModelAsCurrentRoom(SelectedRoomState state)
        {
            try
            {
                // Unlike the master role, the raw store name is used without conversion. Under the
                // rule below, NumberOfListeners of 1 with IsGroupMaster false shows the control,
                // while 2 hides it.
                this.RoomId = state.Id;
                this.RoomName = state.Name;
                this.Standby = state.Standby != EStandby.eOff;

                UpdateGroupingInfoProperties(state.RoomGroupingState);

                // Don't show this control within VM representing Selected Room if Selected Room has any
                // listeners, or is the master for a media stream grouping
                ShouldShowStandbyControl = !IsGroupMaster && NumberOfListeners <= 1;
            }
            catch (Exception e)
            {
                this.log.With(nameof(RoomInfoViewModel), nameof(UpdateViewModelAsCurrentRoom))
                         .Write("Store subscription failed.", e);
            }
        }

        void UpdateViewModelAsListenerRoom(IEnumerable<ListeningRoomState> listeners)
        {
            try
            {
                // Marks the listener branch for the standby command.
                this.isListener = true;
                // Takes the first entry whose Id matches this room; any later duplicates are
                // ignored.
                var listener = listeners.Where(itm => itm.Id == RoomId).FirstOrDefault();
                // A room absent from the list is treated as in standby with a null name, and its
                // grouping properties keep their previous values.
                this.Standby = listener != null ? listener.Standby != EStandby.eOff : true;
                this.RoomName = listener?.Name;
                if (listener != null) UpdateGroupingInfoProperties(listener.RoomGroupingInfo);

                // Don't show this control within Listener VMs for Selected Room that has listeners,
                // or media stream master and grouped media stream
                ShouldShowStandbyControl = !IsGroupMaster && !IsGroupedStream;
            }
            catch (Exception e)
            {
                this.log.With(nameof(RoomInfoViewModel), nameof(UpdateViewModelAsListenerRoom))
                         .Write("Store subscription failed.", e);
            }
        }

        /// <summary>
        /// Copies every grouping flag from the state; setting NumberOfListeners also raises a
        /// RoomName change.
        /// </summary>
        void UpdateGroupingInfoProperties(RoomGroupingState groupingInfo)
        {
            IsGroupedStream = groupingInfo.IsGroupedStream;
            IsZoneOfGroupedStream = groupingInfo.IsZoneOfGroupedStream;
            IsStream = groupingInfo.IsStream;
            IsGroupMaster = groupingInfo.IsGroupMaster;
            NumberOfListeners = groupingInfo.NumberOfListeners;
            SenderRoomId = groupingInfo.SenderRoomId;
            IsStaticZone = groupingInfo.IsStaticZone;
        }

        public void Dispose()
        {
            // Standard dispose pattern, so a finalizer is not needed after explicit disposal.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the store subscription so no further state changes reach this instance.
                this.storeSubscription.Dispose();
            }
        }

        /// <summary>
        /// The master and current roles start with empty ids; RoomId is filled from the selected
        /// room on the first store update.
        /// </summary>
        public static RoomInfoViewModel ForMasterRoom(ILog log,
                                                      IStore<AppState> store,
                                                      ILocalisedTextProvider textProvider) =>
                                                           new RoomInfoViewModel(string.Empty,
                                                                                 string.Empty,
                                                                                 ERoomInfoViewModelType.Master,
                                                                                 log,
                                                                                 store,
                                                                                 textProvider);

        public static RoomInfoViewModel ForCurrentRoom(ILog log,
                                                       IStore<AppState> store,
                                                       ILocalisedTextProvider textProvider) =>
                                                            new RoomInfoViewModel(string.Empty,
                                                                                  string.Empty,
                                                                                  ERoomInfoViewModelType.Current,
                                                                                  log,
                                                                                  store,
                                                                                  textProvider);

        /// <summary>
        /// The listener room's id becomes RoomId, and the selected room's id becomes parentId, the
        /// key into House.Listeners.
        /// </summary>
        public static RoomInfoViewModel ForListenerRoom(string selectedRoomId,
                                                        string listenerRoomId,
                                                        ILog log,
                                                        IStore<AppState> store,
                                                        ILocalisedTextProvider textProvider) =>
                                                            new RoomInfoViewModel(listenerRoomId,
                                                                                  selectedRoomId,
                                                                                  ERoomInfoViewModelType.Listener,
                                                                                  log,
                                                                                  store,
                                                                                  textProvider);
    }
}
