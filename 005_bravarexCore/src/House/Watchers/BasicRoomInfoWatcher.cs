/*
 * Keeps a store up to date with a room's basic info, dispatching SetRoomBasicInfo while the room's
 * info controller is active. Each Active value starts a fresh pairing of metadata and metatext,
 * which is then joined with the latest standby and transport state. The subscription lives until
 * disposal.
 */
using System;
using System.Reactive.Linq;
using Core.Common.Support.Store;
using bravarex.Core.House.Store;
using CyreTro.Os.App;
using Redux;


namespace bravarex.Core.House.Watchers
{
    public class BasicRoomInfoWatcher : AsyncDispatchWatcher
    {
        private readonly IDisposable watcher;

        public BasicRoomInfoWatcher(string roomId, IStandardRoom room, IStandardRoomInfo infoController, IStandardRoomController roomController, IStore<AppState> store) : base(store)
        {
            var standby = room.Standby.ToObservable();
            var transportState = roomController.TransportState.ToObservable();
            
            // Switch drops the previous metadata/metatext pairing whenever Active emits again.
            // CombineLatest emits nothing until every source has produced a value.
            watcher = infoController.Active.ToObservable()
                .Select(active => {
                    var metadata = infoController.Metadata.ToObservable();
                    var metatext = infoController.Metatext.ToObservable();
                    return metadata.CombineLatest(metatext, (metadata, metatext) => new
                    {
                        Active = active,
                        Metadata = metadata,
                        Metatext = metatext
                    });
                })
                .Switch()
                .CombineLatest(standby, transportState, (meta, standby, transport) => new
                {
                    Active = meta.Active,
                    Metadata = meta.Metadata ?? null,
                    Metatext = meta.Metatext ?? null,
                    Standby = standby,
                    TransportState = transport
                })
                .Subscribe(basicRoomState =>
                {
                    // Updates that arrive while inactive are dropped, not queued.
                    if (basicRoomState.Active)
                    {
                        // If the metadata object is null, null is passed through.
                        Dispatch(new SetRoomBasicInfo(roomId, 
                            basicRoomState.Metadata?.Metadata, 
                            basicRoomState.Metatext, 
                            basicRoomState.Standby,
                            basicRoomState.TransportState));
                    }
                });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ending the subscription stops further dispatches for this room.
                watcher.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
