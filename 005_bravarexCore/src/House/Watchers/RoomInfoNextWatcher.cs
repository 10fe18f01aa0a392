/*
 * Tracks whether a room has next-item metadata and publishes that flag and the metadata to the
 * selected-room store. Each HasInfoNext change dispatches the flag and drops any previous metadata
 * subscription. If the flag is true, it subscribes to InfoNext. If it is false, it dispatches null
 * metadata.
 */
using System;
using System.Reactive.Linq;

using Redux;

using CyreTro.Os.App;

using bravarex.Core.SelectedRoom.Store;
using Core.Common.Support.Store;

namespace bravarex.Core.House.Watchers
{
    class RoomInfoNextWatcher : AsyncDispatchWatcher
    {
        IDisposable hasNextWatcher;
        IDisposable nextInfoWatcher;

        public RoomInfoNextWatcher(IStandardRoomController roomController, IStore<AppState> store) : base(store)
        {
            hasNextWatcher = roomController.HasInfoNext.CreateWatcher(hasNextMetadata =>
            {
                Dispatch(new SelectedRoomSetHasNextPlayingMetadata(hasNextMetadata));

                // Dropping the old subscription first means at most one InfoNext subscription is
                // live at a time.
                DisposeNextInfoWatcher();

                if (hasNextMetadata)
                {
                    // Items are compared by Uri, with a null item counted as an empty Uri. A null
                    // followed by an item whose Uri is empty is therefore not dispatched again.
                    nextInfoWatcher = roomController.InfoNext.ToObservable()
                        .DistinctUntilChanged(info => info?.Uri ?? string.Empty)
                        .Subscribe(nextInfoMetadata => Dispatch(new SelectedRoomSetNextPlayingMetadata(nextInfoMetadata)));
                }
                else
                {
                    Dispatch(new SelectedRoomSetNextPlayingMetadata(null));
                }

            });
        }

        void DisposeNextInfoWatcher()
        {
            nextInfoWatcher?.Dispose();
            nextInfoWatcher = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                hasNextWatcher?.Dispose();
                hasNextWatcher = null;

                DisposeNextInfoWatcher();
            }

            base.Dispose(disposing);
        }
    }
}
