/*
 * Mirrors a room controller's playback state into the store. It covers standby, source-control
 * availability, transport state, the pause, seek, stop, next and previous capabilities, play-mode
 * support, shuffle and repeat. Each controller property gets its own watcher whose callback
 * dispatches the matching SelectedRoom action tagged with roomId, all through the queued dispatch
 * of the base class. The eleven watchers are collected in one CompositeDisposable so they are
 * released together.
 */
using CyreTro.Os.App;
using Redux;
using System.Reactive.Disposables;

namespace bravarex.Core.House.Watchers
{
    internal class RoomWatcher : global::Core.Common.Support.Store.AsyncDispatchWatcher
    {
        private readonly CompositeDisposable disposables;

        /// <summary>
        /// roomId comes from the caller rather than the controller, so the caller decides which
        /// room every action names.
        /// </summary>
        public RoomWatcher(string roomId, IStandardRoomController controller, IStore<AppState> store) : base(store)
        {
            this.disposables = new CompositeDisposable();

            // Each watcher is independent, so actions for different properties carry no ordering
            // between them here.
            this.disposables.Add(controller.Standby.CreateWatcher(standby =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomStandby(roomId, standby));
            }));

            this.disposables.Add(controller.HasSourceControl.CreateWatcher(hasSourceControl =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomHasSourceControl(roomId, hasSourceControl));
            }));

            this.disposables.Add(controller.TransportState.CreateWatcher(state =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomTransportState(roomId, state));
            }));

            this.disposables.Add(controller.CanPause.CreateWatcher(canPause =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomCanPause(roomId, canPause));
            }));

            this.disposables.Add(controller.CanSeek.CreateWatcher(canSeek =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomCanSeek(roomId, canSeek));
            }));

            this.disposables.Add(controller.CanStop.CreateWatcher(canStop =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomCanStop(roomId, canStop));
            }));

            this.disposables.Add(controller.CanNext.CreateWatcher(canNext =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomCanNext(roomId, canNext));
            }));

            this.disposables.Add(controller.CanPrev.CreateWatcher(canPrev =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomCanPrev(roomId, canPrev));
            }));

            this.disposables.Add(controller.HasPlayMode.CreateWatcher(hasPlayMode =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomHasPlayMode(roomId, hasPlayMode));
            }));

            this.disposables.Add(controller.Shuffle.CreateWatcher(shuffle =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomShuffle(roomId, shuffle));
            }));

            this.disposables.Add(controller.Repeat.CreateWatcher(repeat =>
            {
                Dispatch(new SelectedRoom.Store.SelectedRoomRepeat(roomId, repeat));
            }));
        }

        /// <summary>
        /// Releases all eleven property watchers at once before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposables.Dispose();
            }

            base.Dispose(true);
        }
    }
}
