/*
 * Drives one volume control for a room, acting as the master control, the selected room's control
 * or a listener's control. The constructor takes the store from the IoC container and subscribes
 * to it. Whenever the selected room's volume, grouping or listener state, or the house's current
 * room, changes, UpdateViewModel copies values into change-notifying properties, using master or
 * per-room fields depending on the role. The three commands dispatch Redux actions for the master
 * or for a single room, carrying RoomId, and the store's next state flows back through the same
 * subscription. Dispose ends the subscription.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using Redux;
using System;
using System.Reactive.Linq;
using meldaTo;

using bravarex.Core.House.ViewModels;
using bravarex.Core.SelectedRoom.Store;

namespace bravarex.Core.Common.Volume
{
    abstract class VolumeControllerViewModelBase : MvxViewModel, IVolumeControllerViewModel, IGroupingInfoViewModel
    {
        /// <summary>
        /// Fixed at construction; together with isSelectedRoom this picks the role used by
        /// UpdateViewModel and the commands.
        /// </summary>
        private readonly bool isMaster;       
        private readonly bool isSelectedRoom;
        private readonly IStore<AppState> store;

        private bool isSelectedVolumeController;
        private bool mute;
        private bool inStandby;
        private string roomId;
        private string roomName;
        private bool isStream;
        private bool isGroupMaster;
        private bool hasVolume;
        private string senderRoomId;
        private bool isGroupedStream;
        private bool isStaticZone;
        private uint numberOfListeners;
        private bool isZoneOfGroupedStream;
        private string controllerText;
        private uint volume;
        private uint volumeLimit;
        private IDisposable storeSubscription;

        private IWatchableThread thread = MvvmCross.Mvx.IoCProvider.Resolve<IWatchableThread>();

        public VolumeControllerViewModelBase(string roomId, bool isSelectedRoom, bool isMaster)
        {
            this.roomId = roomId;
            this.isMaster = isMaster;

            this.isSelectedRoom = isSelectedRoom;

            store = MvvmCross.Mvx.IoCProvider.Resolve<IStore<AppState>>();

            // Anonymous types compare member by member, so an update runs only when one of the
            // four values differs by Equals from the previous state. Since the subscription starts
            // here, an emission delivered synchronously reaches the virtual UpdateViewModel before
            // any derived constructor body runs.
            storeSubscription = store.DistinctUntilChanged(state => new { state.SelectedRoom.VolumeState, state.SelectedRoom.RoomGroupingState, state.SelectedRoom.Listeners, state.House.CurrentRoom })
                                      .Subscribe(state => UpdateViewModel(state));

            // Each command's can-execute check reads HasVolume, so a control without volume
            // reports its commands as not executable.
            CommandRoomVolumeInc = new MvxCommand(IncrementVolume, () => HasVolume);
            CommandRoomVolumeDec = new MvxCommand(DecrementVolume, () => HasVolume);
            CommandRoomVolumeMute = new MvxCommand(MuteVolume, () => HasVolume);
        }

        public string RoomId
        {
            get { return roomId; }
            private set { SetProperty(ref roomId, value); }
        }

        public string RoomName
        {
            get { return roomName; }
            private set { SetProperty(ref roomName, value); }
        }

        public uint NumberOfListeners
        {
            get { return numberOfListeners; }
            private set { SetProperty(ref numberOfListeners, value); }
        }

        public string ControllerText
        {
            get { return controllerText; }
            protected set { SetProperty(ref controllerText, value); }
        }

        public bool Mute
        {
            get { return mute; }
            private set { SetProperty(ref mute, value); }
        }

        public bool InStandby
        {
            get { return inStandby; }
            private set { SetProperty(ref inStandby, value); }
        }

        public uint Volume
        {
            get { return volume; }
            private set { SetProperty(ref volume, value); }
        }

        public bool HasVolume
        {
            get { return hasVolume; }
            private set { SetProperty(ref hasVolume, value); }
        }

        public uint VolumeLimit
        {
            get { return volumeLimit; }
            private set { SetProperty(ref volumeLimit, value); }
        }

        /// <summary>
        /// Computed from Mute and Volume with no backing field, so UpdateViewModel raises its
        /// change notification by hand after each update.
        /// </summary>
        public string VolumeText
        {
            get
            {
                if (Mute)
                {
                    var localisedText = MvvmCross.Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
                    // "Muted" is the fallback text used with the "Volume.Mute" key.
                    return localisedText.Text("Volume.Mute", "Muted");
                }

                return Volume.ToString();
            }
        }

        public bool IsMaster
        {
            get { return isMaster; }
        }

        public bool IsSelectedRoom
        {
            get { return isSelectedRoom; }
        }

        public bool IsSelectedVolumeController
        {
            get
            {
                return isSelectedVolumeController;
            }
            set
            {
                SetProperty(ref isSelectedVolumeController, value);                
            }
        }

        public bool IsListener
        {
            get
            {
                // A control is a listener exactly when it is neither master nor selected room.
                return !IsMaster && !IsSelectedRoom;
            }
        }

        public IMvxCommand CommandRoomVolumeInc { get; private set; }
        public IMvxCommand CommandRoomVolumeDec { get; private set; }
        public IMvxCommand CommandRoomVolumeMute { get; private set; }

        public bool IsZoneOfGroupedStream
        {
            get { return isZoneOfGroupedStream; }
            private set { SetProperty(ref isZoneOfGroupedStream, value); }
        }

        public bool IsGroupMaster
        {
            get { return isGroupMaster; }
            private set { SetProperty(ref isGroupMaster, value); }
        }

        public bool IsStream
        {
            get { return isStream; }
            private set { SetProperty(ref isStream, value); }
        }

        public bool IsGroupedStream
        {
            get { return isGroupedStream; }
            set { SetProperty(ref isGroupedStream, value); }
        }

        public string SenderRoomId
        {
            get { return senderRoomId; }
            private set { SetProperty(ref senderRoomId, value); }
        }

        public bool IsStaticZone 
        {
            get { return isStaticZone; }
            set { SetProperty(ref isStaticZone, value); }
        }

        /// <summary>
        /// Any exception is logged with the room id and ends the update, leaving properties already
        /// set in this pass at their new values.
        /// </summary>
        protected virtual void UpdateViewModel(AppState state)
        {
            try
            {
                // A room absent from the house cache leaves every property unchanged.
                if (!state.House.RoomCache.ContainsKey(roomId))
                {
                    return;
                }
                
                IsStream = state.House.RoomCache[roomId].GroupingState.IsStream;

                if(isMaster)
                {
                    if (!string.IsNullOrEmpty(state.House.CurrentRoom))
                    {
                        // RoomId shares its field with roomId, so this replaces the id used by the
                        // cache lookups that follow and by later dispatches.
                        RoomId = state.House.CurrentRoom;
                    }
                    RoomName = state.House.RoomCache[roomId].Name;
                    UpdateViewModelAsMaster(state.SelectedRoom.VolumeState);
                } 
                else if (isSelectedRoom)
                {
                    if (!string.IsNullOrEmpty(state.House.CurrentRoom))
                    {
                        RoomId = state.House.CurrentRoom;
                    }
                    RoomName = state.House.RoomCache[roomId].Name;
                    if (!string.IsNullOrEmpty(RoomId))
                    {
                        ControllerText = state.House.RoomCache[roomId].Name;
                    }

                    UpdateViewModelWithState(state.SelectedRoom.VolumeState);
                }
                else
                {
                    // Listeners are keyed by room id; a room not in that map keeps its previous
                    // values.
                    if (state.SelectedRoom.Listeners.ContainsKey(RoomId))
                    {
                        ControllerText = state.House.RoomCache[roomId].Name;
                        UpdateViewModelWithState(state.SelectedRoom.Listeners[RoomId]);
                    }                    
                }

                RaisePropertyChanged(() => VolumeText);
            }
            catch (Exception ex)
            {
                var log = MvvmCross.Mvx.IoCProvider.Resolve<meldaTo.ILog>().
                    With("VolumeControlViewModel", nameof(UpdateViewModel));
                
                log.Write("Store subscription failed for VolumeControllerViewModel: " + RoomId, ex);
            }
        }

        /// <summary>
        /// Per-room values; unlike the master path, this also sets the volume limit, static-zone
        /// and sender fields.
        /// </summary>
        private void UpdateViewModelWithState(SelectedRoomVolumeState state)
        {
            Mute = state.Mute;
            HasVolume = state.HasVolume;
            Volume = state.Volume;
            VolumeLimit = state.VolumeLimit;
            IsStaticZone = state.GroupingState.IsStaticZone;
            IsZoneOfGroupedStream = state.GroupingState.IsZoneOfGroupedStream;
            IsGroupMaster = state.GroupingState.IsGroupMaster;
            IsGroupedStream = state.GroupingState.IsGroupedStream;
            SenderRoomId = state.GroupingState.SenderRoomId;
            // Only EStandby.eOn counts as standby.
            InStandby = state.Standby == EStandby.eOn;
        }

        /// <summary>
        /// Master values; the limit is a fixed 100, and the listener count is set only here.
        /// </summary>
        private void UpdateViewModelAsMaster(SelectedRoomVolumeState state)
        {
            Mute = state.MasterMute;
            HasVolume = state.HasMasterVolume;
            Volume = state.MasterVolume;
            volumeLimit = 100;
            IsGroupMaster = state.GroupingState.IsGroupMaster;
            NumberOfListeners = state.GroupingState.NumberOfListeners;
            IsGroupedStream = state.GroupingState.IsGroupedStream;
            InStandby = state.Standby == EStandby.eOn;
        }

        internal void IncrementVolume()
        {
            if (IsMaster)
            {
                // RoomId may already be the current room's id rather than the constructor value,
                // after UpdateViewModel has run.
                store.Dispatch(new SelectedRoomMasterVolumeInc(RoomId));
            }
            else 
            {
                store.Dispatch(new SelectedRoomVolumeInc(RoomId));
            }
        }

        internal void DecrementVolume()
        {
            if (isMaster)
            {
                store.Dispatch(new SelectedRoomMasterVolumeDec(RoomId));
            }
            else
            {
                store.Dispatch(new SelectedRoomVolumeDec(RoomId));
            }
        }

        internal void MuteVolume()
        {
            if (isMaster)
            {
                // The dispatched value is the inverse of the last mute state seen from the store,
                // so the command toggles relative to that state.
                store.Dispatch(new SelectedRoomSetMasterMute(RoomId, !Mute));
            }
            else
            {
                store.Dispatch(new SelectedRoomSetMute(RoomId, !Mute));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Without disposal the store subscription stays live and keeps calling UpdateViewModel on
        /// this instance.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if( disposing )
            {
                storeSubscription?.Dispose();
                storeSubscription = null;
            }
        }
    }
}
